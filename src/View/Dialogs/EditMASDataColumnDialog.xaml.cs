/*
 * Creates the column-editing view model and hooks its close and message requests to this window
 * before binding it as the data context.
 */
using System.Windows;
using ConetUI;
using MotorAutoSetup.ViewModel.Dialogs;

namespace MotorAutoSetup.View.Dialogs
{
    /// <summary>
    /// 表示列の編集ダイアログ
    /// </summary>
    public partial class EditMASDataColumnDialog : Window
    {
        public EditMASDataColumnDialog()
        {
            InitializeComponent();
            var vm = new EditMASDataColumnDialogVm();
            vm.CloseWindowEvent += (s, e) => Close();
            // The user's answer is written back into the event args, so the view model reads it
            // right after raising the event.
            vm.ShowMessageDialogEvent += (s, e) => e.Result = MessageDialog.ShowDialog(e.Type, e.Message, this);
            DataContext = vm;
        }
    }
}
