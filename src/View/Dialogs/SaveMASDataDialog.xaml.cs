/*
 * Creates the save dialog's view model and maps its close and splash requests to this window and
 * to the manager's main-window splash delegates, then binds it as the data context.
 */
using System.Windows;
using MotorAutoSetup.Model;
using MotorAutoSetup.ViewModel.Dialogs;

namespace MotorAutoSetup.View.Dialogs
{
    /// <summary>
    /// 読み込んだファイルの保存ダイアログ
    /// </summary>
    public partial class SaveMASDataDialog : Window
    {
        public SaveMASDataDialog()
        {
            InitializeComponent();
            var vm = new SaveMASDataDialogVm();
            vm.CloseWindowEvent += (s, e) => Close();
            vm.ShowSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowShowSplashDialog?.Invoke(e.Message);
            vm.CloseSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowCloseSplashDialog?.Invoke();
            DataContext = vm;
        }
    }
}
