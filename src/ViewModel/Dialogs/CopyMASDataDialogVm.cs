/*
 * Copies parameter values from one loaded MAS file into the connected servo amp's parameter set.
 * The combo box lists the file names of MotorAutoSetupManager.Instance.MASFileList, and its index
 * picks the source file when the copy runs. Target-amp check items are split into two halves of up
 * to 16 items each, and a tri-state select-all flag is kept in step with them through
 * ChangeCopyTargetAmpSelectEvent. The copy runs on a worker task behind a splash window held for
 * at least 500 ms. Afterwards the user is offered the parameter write dialog, or shown a failure
 * message if the copy threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using MotorAutoSetup.View.Dialogs;
using MotorAutoSetup.ViewModel.Items;

namespace MotorAutoSetup.ViewModel.Dialogs
{
    public class CopyMASDataDialogVm : ViewModelBase
    {
        #region イベント

        /// <summary>ウインドウを閉じるイベント</summary>
        public event EventHandler<EventArgs> CloseWindowEvent;

        /// <summary>スプラッシュウィンドウ表示イベント</summary>
        public event EventHandler<ShowMessageArgs> ShowSplashDialogEvent;

        /// <summary>スプラッシュウィンドウを閉じるイベント</summary>
        public event EventHandler<EventArgs> CloseSplashDialogEvent;
        #endregion

        #region 定数定義

        /// <summary>
        /// 最小表示時間
        /// </summary>
        private const int MinSplashTime = 500;  // 0.5秒

        #endregion

        #region プロパティ

        /// <summary>タイトルプロパティ</summary>
        public string Title { get { return Properties.Resources.MsgFileDialogTitle; } }

        /// <summary>コンボボックス(コピー元ファイル)項目</summary>
        public List<string> OriginalFileItems
        {
            get
            {
                // A new list is built on every read, in MASFileList order, so
                // OriginalFileItemsIndex selects the same entry of MASFileList that
                // ExecuteCopyCommand reads later.
                var retStringList = new List<string>();
                foreach (var masFileData in MotorAutoSetupManager.Instance.MASFileList)
                {
                    retStringList.Add(masFileData.FileName);
                }
                return retStringList;
            }
        }

        /// <summary>コンボボックス(コピー元ファイル)選択位置</summary>
        private int originalFileItemsIndex;
        /// <summary>
        /// Index of the chosen source file in MASFileList. The backing field starts at 0, so the
        /// first file counts as chosen until the view sets another value; a negative value makes
        /// CanExecuteCopyCommand false.
        /// </summary>
        public int OriginalFileItemsIndex
        {
            get { return this.originalFileItemsIndex; }
            set
            {
                this.originalFileItemsIndex = value;
                OnPropertyChanged(() => OriginalFileItemsIndex);
            }
        }

        /// <summary>コピー対象アンプ選択項目</summary>
        private List<AssortmentItem> copyTargetAmpItems = new List<AssortmentItem>();
        public List<AssortmentItem> CopyTargetAmpItems
        {
            get { return this.copyTargetAmpItems; }
            set
            {
                this.copyTargetAmpItems = value;
                OnPropertyChanged(() => CopyTargetAmpItems);
            }
        }

        /// <summary>コピー対象アンプ選択項目設定値(先頭16件)</summary>
        private List<AssortmentItem> copyTargetAmpFirstHalfItems = new List<AssortmentItem>();
        public List<AssortmentItem> CopyTargetAmpFirstHalfItems
        {
            get { return this.copyTargetAmpFirstHalfItems; }
            set
            {
                this.copyTargetAmpFirstHalfItems = value;
                OnPropertyChanged(() => CopyTargetAmpFirstHalfItems);
            }
        }

        /// <summary>コピー対象アンプ選択項目設定値(17件目～32件目)</summary>
        private List<AssortmentItem> copyTargetAmpLatterHalfItems = new List<AssortmentItem>();
        public List<AssortmentItem> CopyTargetAmpLatterHalfItems
        {
            get { return this.copyTargetAmpLatterHalfItems; }
            set
            {
                this.copyTargetAmpLatterHalfItems = value;
                OnPropertyChanged(() => CopyTargetAmpLatterHalfItems);
            }
        }

        /// <summary>
        /// コピー対象アンプは16個を超えたか
        /// </summary>
        public bool IsTargetAmpsOverHalfMaximum
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// [コピー] ボタン活性制御
        /// </summary>
        public bool CanExecuteCopyCommand
        {
            get
            {
                // Counts checked items across the halves. Example: with 20 items, none checked in
                // the first half and 2 in the second, the count is 2, so the result is true while
                // the source index is 0 or more; with 16 items or fewer the second half is not
                // counted.
                int selectCount = 0;
                //16件超は後半の選択も見るので、そちらの件数も加算する
                foreach (var item in this.CopyTargetAmpFirstHalfItems)
                {
                    if (item.IsSelected)
                    {
                        selectCount++;
                    }
                }
                if (this.CopyTargetAmpItems.Count > 16)
                {
                    foreach (var item in this.CopyTargetAmpLatterHalfItems)
                    {
                        if (item.IsSelected)
                        {
                            selectCount++;
                        }
                    }
                }
                return selectCount > 0 && this.OriginalFileItemsIndex >= 0;
            }
        }

        /// <summary>
        /// プロパティ「チェック」
        /// </summary>
        private bool? isAllCopyTargetAmpSelect;
        /// <summary>
        /// A true or false value is pushed onto every item of both halves, while null (a mixed
        /// state) leaves the items as they are.
        /// </summary>
        public bool? IsAllCopyTargetAmpSelect
        {
            get { return this.isAllCopyTargetAmpSelect; }
            set
            {
                if (this.isAllCopyTargetAmpSelect != value)
                {
                    // This field is set before the items change, so the two fields differ during
                    // the update. If an item's change calls back into
                    // ChangeCopyTargetAmpSelectEvent, the callback returns early instead of
                    // writing this property back mid-update. The fields become equal again when
                    // the new value is stored below.
                    this.isNextAllCopyTargetAmpSelect = value;
                    if (value != null)
                    {
                        // コピー対象のアンプ全てのチェック状況を更新する
                        this.CopyTargetAmpFirstHalfItems.ForEach(x => x.IsSelected = (bool)value);
                        this.CopyTargetAmpLatterHalfItems.ForEach(x => x.IsSelected = (bool)value);
                    }
                    this.isAllCopyTargetAmpSelect = value;
                    OnPropertyChanged(() => IsAllCopyTargetAmpSelect);
                }
                // Raised even when the value is unchanged, so the copy button state is re-read
                // after every item check that passes through here.
                OnPropertyChanged(() => CanExecuteCopyCommand);
            }
        }
        /// <summary>
        /// Value being applied by the select-all setter; it differs from isAllCopyTargetAmpSelect
        /// only between its assignment in that setter and the store of the new value.
        /// </summary>
        private bool? isNextAllCopyTargetAmpSelect;

        /// <summary>[コピー] ボタン押下時の動作指定</summary>
        public DelegateCommand CopyCommand { get; private set; }

        /// <summary>[キャンセル] ボタン押下時の動作指定</summary>
        public DelegateCommand CancelCommand { get; private set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクター
        /// </summary>
        public CopyMASDataDialogVm()
        {
            this.CopyCommand = new DelegateCommand(this.ExecuteCopyCommand);
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand);
            this.InitCopyTargetAmpItems();
        }
        #endregion

        #region メソッド

        /// <summary>
        /// コピー対象アンプ選択項目設定
        /// </summary>
        public void InitCopyTargetAmpItems()
        {
            // Only one placeholder item, labelled with the connecting message, is created, so the
            // first half gets that item and the second half stays empty; its ChangeSelectEvent
            // points back to this class.
            List<AssortmentItem> items = new List<AssortmentItem>();
            items.Add(new AssortmentItem(
                         Properties.Resources.MsgConnecting)
            { ChangeSelectEvent = this.ChangeCopyTargetAmpSelectEvent });
            this.CopyTargetAmpItems = items;

            List<AssortmentItem> tmpItems = new List<AssortmentItem>();
            // Items 0 to 15 go to the first half and 16 to 31 to the second; an item past index 31
            // lands in neither list.
            for (int assort = 0; assort < 16; assort++)
            {
                if (this.CopyTargetAmpItems.Count > assort)
                {
                    tmpItems.Add(this.CopyTargetAmpItems[assort]);
                }
            }
            this.CopyTargetAmpFirstHalfItems = tmpItems;

            tmpItems = new List<AssortmentItem>();
            for (int assort = 16; assort < 32; assort++)
            {
                if (this.CopyTargetAmpItems.Count > assort)
                {
                    tmpItems.Add(this.CopyTargetAmpItems[assort]);
                }
            }
            this.CopyTargetAmpLatterHalfItems = tmpItems;

            this.ChangeCopyTargetAmpSelectEvent();
        }

        /// <summary>
        /// コピー対象アンプ選択項目設定値チェック時イベント
        /// </summary>
        private void ChangeCopyTargetAmpSelectEvent()
        {
            if (this.isNextAllCopyTargetAmpSelect != this.isAllCopyTargetAmpSelect)
            {
                // 全て変更した場合はイベント側の「IsAllCopyTargetAmpSelect」だけ更新する
                return;
            }

            // isSelect stays true only if every item is checked, and noSelect only if none is.
            // Example: checked, checked, unchecked gives both false, so the flag becomes null.
            // With no items both stay true, and the first branch sets true.
            bool isSelect = true;
            bool noSelect = true;
            foreach (var item in this.CopyTargetAmpFirstHalfItems)
            {
                isSelect &= item.IsSelected;
                noSelect &= !item.IsSelected;
            }
            foreach (var item in this.CopyTargetAmpLatterHalfItems)
            {
                isSelect &= item.IsSelected;
                noSelect &= !item.IsSelected;
            }

            // 全選択・全解除・一部選択に応じて全選択チェックを更新する
            if (isSelect)
            {
                // Going through the setter also raises CanExecuteCopyCommand; for true or false it
                // reassigns the state that every item already holds.
                this.IsAllCopyTargetAmpSelect = true;
            }
            else if (noSelect)
            {
                this.IsAllCopyTargetAmpSelect = false;
            }
            else
            {
                this.IsAllCopyTargetAmpSelect = null;
            }
        }

        /// <summary>
        /// コマンドを実行する(実行)
        /// </summary>
        private async void ExecuteCopyCommand()
        {
            // Stays true unless awaiting the copy task throws. The method is async void, so the
            // command returns at the first await while the splash window covers the copy.
            bool copyResult = true;

            // スプラッシュ画面表示イベント(コピー中)
            ShowMessageArgs eventArgs = new ShowMessageArgs()
            {
                Message = Resources.MsgFileCopying,
            };
            this.ShowSplashDialogEvent?.Invoke(this, eventArgs);

            // コピー実行
            var copyTask = Task.Run(() =>
            {
                // 開始時刻から最小表示時間以上表示するように表示時間を計測
                DateTime startTime = DateTime.Now;

                // Reads the index at the time the task runs; an index outside MASFileList throws
                // here and reaches the failure message through the catch below.
                var sourceMASData = MotorAutoSetupManager.Instance.MASFileList[this.originalFileItemsIndex];

                // Each source parameter is matched to the amp parameter with the same Assort and
                // No. Source parameters whose Assort is above 15 never match, so only Assort
                // values up to 15 are copied, and a parameter with no match is skipped.
                foreach (var copySourceParam in sourceMASData.Parameters.GetAllParameter())
                {
                    var copyTargetParam = MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetAllParameter().
                        Where(x => 15 >= copySourceParam.Assort && x.Assort == copySourceParam.Assort && x.No == copySourceParam.No).
                        FirstOrDefault();
                    if (copyTargetParam != null)
                    {
                        if (copyTargetParam.InputType == ParametersConfig.InputTypes.INT)
                        {
                            copyTargetParam.NumericValue = copySourceParam.DisplayValue;
                        }
                        else
                        {
                            copyTargetParam.DisplayValue = copySourceParam.DisplayValue;
                        }
                    }
                }
                // リニアオートセットアップ用パラメータコピー
                MotorAutoSetupManager.Instance.ServoAmp.LinearAutoSetupParameterStep2.CopyLinearAutoSetupParameter(sourceMASData.LinearAutoSetupParameter[0]);
                MotorAutoSetupManager.Instance.ServoAmp.LinearAutoSetupParameterCoCuRsp.CopyLinearAutoSetupParameter(sourceMASData.LinearAutoSetupParameter[1]);
                MotorAutoSetupManager.Instance.ServoAmp.LinearAutoSetupParameterStep3.CopyLinearAutoSetupParameter(sourceMASData.LinearAutoSetupParameter[2]);

                // 以降のメッセージボックス表示時、
                // スプラッシュ画面と同じメッセージがポップアップするので
                // 0.5秒間スリープ
                TimeSpan sleepTime = DateTime.Now - startTime;
                // Pads the worker to at least MinSplashTime. Example: a copy of 120 ms sleeps 380
                // ms more; one of 600 ms does not sleep.
                if (sleepTime.TotalMilliseconds < MinSplashTime)
                {
                    Thread.Sleep(MinSplashTime - (int)sleepTime.TotalMilliseconds);
                }

            });
            try
            {
                // Awaiting rethrows an exception from the worker here; execution then resumes on
                // the captured synchronization context, where the dialogs below are shown.
                await copyTask;
            }
            catch (Exception)
            {
                // An error in the copy, such as a source with fewer than three sets, fails it.
                copyResult = false;
            }

            // スプラッシュ画面を終了する
            this.CloseSplashDialogEvent?.Invoke(this, null);

            // copyResult is false only when the copy threw; then the failure message is shown.
            if (copyResult == true)
            {
                //[はい]ボタンが押された場合、「アンプ情報書込」ダイアログへ遷移する。
                //「アンプ情報書込」ダイアログは、表示ファイルで編集したパラメータをアンプ不揮発性メモリへ書込ができる。
                if (ConetUI.MessageDialog.ShowDialog(
                    ConetUI.MessageDialog.MessageTypes.Warning,
                    Resources.MsgCopyWriteEEPROM,
                    Application.Current.MainWindow,
                    ConetUI.MessageDialog.DefaultButton.Button1) == MessageBoxResult.Yes)
                {
                    // The write dialog is shown modally only if its DataContext is a
                    // ParameterWriteDialogVm; otherwise nothing is shown.
                    ParameterWriteDialog dialog = new ParameterWriteDialog();
                    if (dialog.DataContext is ParameterWriteDialogVm)
                    {
                        dialog.ShowDialog();
                    }
                }
            }
            else
            {
                //コピー失敗
                ConetUI.MessageDialog.ShowDialog(
                    ConetUI.MessageDialog.MessageTypes.Error,
                    Resources.MsgFailedCopy,
                    Application.Current.MainWindow,
                    ConetUI.MessageDialog.DefaultButton.Button1);
            }
        }

        /// <summary>
        /// コマンドを実行する(キャンセル)
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // [キャンセル] が押されたらウィンドウを閉じる
            this.CloseWindowEvent?.Invoke(this, null);
        }
        #endregion
    }
}
