/*
 * Chooses which result columns are shown, by moving TuningResultColumnData items between a shown
 * list and a hidden list. The caller hands over both collections through InitializeList, and all
 * moves act on those same collections. Only one list has a selection at a time: setting either
 * selection clears the other, and the delete command is enabled only while a shown-list item is
 * selected. Adding is refused once 20 columns are shown. OK and Cancel both close the window
 * through CloseWindowEvent, and IsOk records which one was pressed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.ViewModel.Pages;

namespace MotorAutoSetup.ViewModel.Dialogs
{
    /// <summary>
    /// 表示列の編集機能のViewModelクラス
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class EditMASDataColumnDialogVm : ViewModelBase
    {
        #region イベント

        /// <summary>ウインドウを閉じるイベント</summary>
        public event EventHandler<EventArgs> CloseWindowEvent;

        /// <summary>メッセージダイアログを表示するイベント</summary>
        public event EventHandler<ShowMessageArgs> ShowMessageDialogEvent;

        #endregion

        #region プロパティ

        /// <summary>OKクリックされたか</summary>
        public bool IsOk { get; private set; }

        /// <summary>表示側リストを管理するプロパティ</summary>
        public ObservableCollection<TuningResultColumnData> ViewList { get; private set; } = new ObservableCollection<TuningResultColumnData>();

        /// <summary>非表示側リストを管理するプロパティ</summary>
        public ObservableCollection<TuningResultColumnData> HiddenList { get; private set; } = new ObservableCollection<TuningResultColumnData>();

        /// <summary>OKボタン押下処理を保持するコマンド</summary>
        public DelegateCommand OkCommand { get; private set; }

        /// <summary>キャンセルボタン押下処理を保持するコマンド</summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>削除ボタン押下処理を保持するコマンド</summary>
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>追加リストダブルクリックを保持するコマンド</summary>
        public DelegateCommand AddDoubleClickCommand { get; private set; }

        /// <summary>削除リストダブルクリックを保持するコマンド</summary>
        public DelegateCommand DeleteDoubleClickCommand { get; private set; }

        /// <summary>追加側リストの選択項目</summary>
        private TuningResultColumnData selectedAddSubject;
        /// <summary>
        /// Each setter writes the other selection's backing field directly, so clearing it does not
        /// re-enter the other setter. It then raises both properties and re-queries the delete
        /// command's CanExecute.
        /// </summary>
        public TuningResultColumnData SelectedAddSubject
        {
            get { return this.selectedAddSubject; }
            set
            {
                this.selectedAddSubject = value;
                this.selectedDeleteSubject = null;
                OnPropertyChanged(() => this.SelectedAddSubject);
                OnPropertyChanged(() => this.SelectedDeleteSubject);
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>削除側リストの選択項目</summary>
        private TuningResultColumnData selectedDeleteSubject;
        public TuningResultColumnData SelectedDeleteSubject
        {
            get { return this.selectedDeleteSubject; }
            set
            {
                this.selectedAddSubject = null;
                this.selectedDeleteSubject = value;
                OnPropertyChanged(() => this.SelectedAddSubject);
                OnPropertyChanged(() => this.SelectedDeleteSubject);
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>表示側リストにデータがあるかどうかのフラグ</summary>
        public bool IsEnableDelete
        {
            get
            {
                // Changes to ViewList do not raise this property by themselves, so it is raised
                // again after each move and after InitializeList.
                return (this.ViewList.Count > 0) ? true : false;
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditMASDataColumnDialogVm()
        {
            this.DeleteCommand = new DelegateCommand(this.ExecuteDeleteCommand, this.CanDeleteSubjectItem);
            this.AddDoubleClickCommand = new DelegateCommand(this.ExecuteAddDoubleClickCommand);
            this.DeleteDoubleClickCommand = new DelegateCommand(this.ExecuteDeleteDoubleClickCommand);
            this.OkCommand = new DelegateCommand(this.ExecuteOkCommand);
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand);
        }
        #endregion

        #region メソッド

        /// <summary>
        /// リストの初期化
        /// </summary>
        /// <param name="viewList">表示側リスト</param>
        /// <param name="hiddenList">非表示側リスト</param>
        public void InitializeList(ObservableCollection<TuningResultColumnData> viewList, ObservableCollection<TuningResultColumnData> hiddenList)
        {
            // The collections are taken by reference, so moves made here change the caller's
            // collections directly, before OK or Cancel is pressed; IsOk only records which button
            // closed the window.
            this.ViewList = viewList;
            this.HiddenList = hiddenList;
            OnPropertyChanged(() => this.ViewList);
            OnPropertyChanged(() => this.HiddenList);
            OnPropertyChanged(() => this.IsEnableDelete);
        }

        /// <summary>
        /// メッセージボックスを表示する
        /// </summary>
        /// <param name="message">表示するメッセージ</param>
        /// <param name="type">メッセージのタイプ</param>
        /// <returns>メッセージボックスの結果</returns>
        public MessageBoxResult ShowMessageDialog(string message, ConetUI.MessageDialog.MessageTypes type = ConetUI.MessageDialog.MessageTypes.Error)
        {
            // The handler runs synchronously, so anything it stores in args.Result is in place
            // when this method returns; with no subscriber, the result is the value
            // ShowMessageArgs starts with.
            ShowMessageArgs args = new ShowMessageArgs()
            {
                Message = message,
                Type = type
            };

            this.ShowMessageDialogEvent?.Invoke(this, args);

            return args.Result;
        }

        #endregion

        #region コマンド関連

        /// <summary>
        /// 削除ボタンクリック時の処理
        /// </summary>
        /// <param name="obj">コマンドの引数</param>
        private void ExecuteDeleteCommand(object obj)
        {
            // Nothing is moved without a shown-list selection or when the shown list is empty.
            if (this.SelectedDeleteSubject == null || this.ViewList.Count == 0)
            {
                return;
            }

            this.HiddenList.Add(this.SelectedDeleteSubject);
            this.ViewList.Remove(this.SelectedDeleteSubject);
            OnPropertyChanged(() => this.IsEnableDelete);
        }

        /// <summary>
        /// コマンドが実行可能か判定する
        /// </summary>
        /// <param name="arg">判定に使用する引数</param>
        /// <returns>実行可能状態はtrue</returns>
        private bool CanDeleteSubjectItem(object arg)
        {
            // Kept current because both selection setters call RaiseCanExecuteChanged.
            return this.SelectedDeleteSubject == null ? false : true;
        }

        /// <summary>
        /// 非表示側リストのダブルクリックを実行する
        /// </summary>
        private void ExecuteAddDoubleClickCommand()
        {
            if (this.SelectedAddSubject == null || this.HiddenList.Count == 0)
            {
                return;
            }

            // Example: with 20 columns already shown, a 21st is refused with the MsgNotDisplay
            // error and both lists stay unchanged; at 19 the add goes through and the count
            // becomes 20.
            if (this.ViewList.Count >= 20)
            {
                // The active window owns the error dialog; SingleOrDefault yields null when no
                // window is active and throws if more than one reports IsActive.
                Window targetWindow = Application.Current.Windows
                                            .OfType<Window>()
                                            .SingleOrDefault(w => w.IsActive);
                ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.Error,
                                                Properties.Resources.MsgNotDisplay,
                                                targetWindow);

                return;
            }

            this.ViewList.Add(this.SelectedAddSubject);
            this.HiddenList.Remove(this.SelectedAddSubject);
            OnPropertyChanged(() => this.IsEnableDelete);
        }

        /// <summary>
        /// 表示側リストのダブルクリックを実行する
        /// </summary>
        /// <param name="arg">ダブルクリックされたオブジェクト</param>
        private void ExecuteDeleteDoubleClickCommand(object arg)
        {
            // A double-click on a shown column takes the same checks and move as the delete
            // button.
            this.ExecuteDeleteCommand(arg);
        }

        /// <summary>
        /// OKボタンクリック時の処理
        /// </summary>
        private void ExecuteOkCommand()
        {
            this.IsOk = true;
            this.CloseWindowEvent?.Invoke(this, null);
        }

        /// <summary>
        /// キャンセルボタンクリック時の処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.IsOk = false;
            this.CloseWindowEvent?.Invoke(this, null);
        }
        #endregion
    }
}
