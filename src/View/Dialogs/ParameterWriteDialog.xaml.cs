/*
 * Creates the parameter-write view model and links it to this window and to the main window's
 * splash delegates. The view model can close this window, show and close the splash, and bring
 * this window back to the front.
 */
using System.Windows;
using MotorAutoSetup.Model;
using MotorAutoSetup.ViewModel.Dialogs;

namespace MotorAutoSetup.View.Dialogs
{
    /// <summary>
    /// アンプ情報書込ダイアログ
    /// </summary>
    public partial class ParameterWriteDialog : Window
    {
        public ParameterWriteDialog()
        {
            InitializeComponent();
            var vm = new ParameterWriteDialogVm();
            vm.CloseWindowEvent += (s, e) => Close();
            vm.ShowSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowShowSplashDialog?.Invoke(e.Message);
            vm.CloseSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowCloseSplashDialog?.Invoke();
            // Brings this dialog to the front again, for example after a splash on the main window
            // has taken focus.
            vm.ActiveDialogEvent += (s, e) => Activate();
            DataContext = vm;
        }
    }
}
