/*
 * Creates the copy dialog's view model and maps its close and splash requests to this window and
 * to the main window's splash delegates, then binds it as the data context.
 */
using System.Windows;
using MotorAutoSetup.Model;
using MotorAutoSetup.ViewModel.Dialogs;

namespace MotorAutoSetup.View.Dialogs
{
    /// <summary>
    /// ファイルデータのコピーダイアログ
    /// </summary>
    public partial class CopyMASDataDialog : Window
    {
        public CopyMASDataDialog()
        {
            InitializeComponent();
            var vm = new CopyMASDataDialogVm();
            vm.CloseWindowEvent += (s, e) => Close();
            // The `?.` makes a splash request a no-op when the manager's delegate is unset.
            vm.ShowSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowShowSplashDialog?.Invoke(e.Message);
            vm.CloseSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowCloseSplashDialog?.Invoke();
            DataContext = vm;
        }
    }
}
