/*
 * Creates the EEPROM-write view model and maps its close, splash and re-activate requests to this
 * window or the main window's splash delegates. Every handler is attached before the view model
 * becomes the data context.
 */
using System.Windows;
using MotorAutoSetup.Model;
using MotorAutoSetup.ViewModel.Dialogs;

namespace MotorAutoSetup.View.Dialogs
{
    /// <summary>
    /// EEPROM書込ダイアログ
    /// </summary>
    public partial class WriteEepromDialog : Window
    {
        public WriteEepromDialog()
        {
            InitializeComponent();
            var vm = new WriteEepromDialogVm();
            vm.CloseWindowEvent += (s, e) => Close();
            vm.ShowSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowShowSplashDialog?.Invoke(e.Message);
            vm.CloseSplashDialogEvent += (s, e) => MotorAutoSetupManager.Instance.MainWindowCloseSplashDialog?.Invoke();
            vm.ActiveDialogEvent += (s, e) => Activate();
            DataContext = vm;
        }
    }
}
