/*
 * View model for a dialog where the user ticks which data files to save and then writes the ticked
 * ones into one chosen folder. Initialize wraps each MASFileData in a SaveMASFileData row and
 * subscribes to that row's selection event. Each row change recomputes the three-state
 * IsAllChecked and refreshes IsEnableSave. Setting IsAllChecked pushes the value to every row
 * while skipEvent is raised, so those row events are ignored. Choosing a folder saves on a worker
 * task behind a splash kept up for at least WaitReadWriteTime, then reports one overall result.
 */
using ConetUI;
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace MotorAutoSetup.ViewModel.Dialogs
{
    public class SaveMASDataDialogVm:ViewModelBase
    {
        /// <summary>
        /// One row of the list, wrapping a single MASFileData. FileName reads and writes through to
        /// the wrapped object. IsSaveTarget raises ChangedSaveTargetEventHandler after its own
        /// property notification.
        /// </summary>
        public class SaveMASFileData : ViewModelBase
        {
            public delegate void ChangedSaveTargetEvent(object sender, EventArgs e);
            public event ChangedSaveTargetEvent ChangedSaveTargetEventHandler;

            private bool isSaveTarget;

            // コンストラクタ
            public SaveMASFileData(MASFileData masFileData)
            {
                MASFileData = masFileData;
            }

            public MASFileData MASFileData { get; private set; }

            /// <summary>
            /// 保存対象を選らんでいるかどうか
            /// </summary>
            public bool IsSaveTarget
            {
                get
                {
                    return this.isSaveTarget;
                }

                set
                {
                    this.isSaveTarget = value;
                    this.OnPropertyChanged(() => this.IsSaveTarget);

                    // 選択状況の変化通知
                    ChangedSaveTargetEventHandler?.Invoke(this, null);
                }
            }

            /// <summary>
            /// ファイル名
            /// </summary>
            public string FileName
            {
                get
                {
                    return this.MASFileData.FileName;
                }

                // Setting FileName changes the wrapped MASFileData itself. The object later passed
                // to MASFileIO.SaveMASFile therefore carries the edited name.
                set
                {
                    this.MASFileData.FileName = value;
                    this.OnPropertyChanged(() => this.FileName);
                }
            }

            /// <summary>
            /// The same resource text is returned for every row.
            /// </summary>
            public string AmpName
            {
                get
                {
                    return Properties.Resources.MsgAmpName;
                }
            }


        }

        #region "定数定義"
        /// <summary>
        /// 読出し・保存時の待ち時間
        /// </summary>
        private const int WaitReadWriteTime = 500;
        /// <summary>
        /// 拡張子の定義
        /// </summary>
        private const string FileExtension = ".lms";
        #endregion

        #region "イベント定義"
        /// <summary>
        /// ウィンドウ閉じるイベント
        /// </summary>
        public event EventHandler<EventArgs> CloseWindowEvent;
        /// <summary>
        /// スプラッシュ表示
        /// </summary>
        public event EventHandler<ShowMessageArgs> ShowSplashDialogEvent;
        /// <summary>
        /// スプラッシュクローズ
        /// </summary>
        public event EventHandler<EventArgs> CloseSplashDialogEvent;
        #endregion

        // コンストラクタ
        public SaveMASDataDialogVm()
        {
            this.SelectFolderCommand = new DelegateCommand(ExecuteSelectFolderCommand);
            this.CancelCommand = new DelegateCommand(ExecuteCancelCommand);

            // Title is a fixed resource string. This notification only prompts bindings to read
            // it.
            OnPropertyChanged(() => this.Title);
        }

        /// <summary>
        /// 表示タイトル
        /// </summary>
        public string Title
        {
            get
            {
                return Properties.Resources.MsgFileSaveDialog;
            }
        }

        /// <summary>
        /// 編集対象ファイルリスト
        /// </summary>
        public ObservableCollection<SaveMASFileData> SaveMASFileDataList
        {
            get; set;
        } = new ObservableCollection<SaveMASFileData>();

        /// <summary>
        /// 選択ボタンコマンド
        /// </summary>
        public DelegateCommand SelectFolderCommand { get; set; }

        /// <summary>
        /// 取消ボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Set while the IsAllChecked setter pushes its value to the rows, so the per-row handler
        /// does not recompute and reassign IsAllChecked in the middle of that loop.
        /// </summary>
        private bool skipEvent = false;
        /// <summary>
        /// 全設定ファイル選択状態
        /// </summary>
        public bool? IsAllChecked
        {
            get
            {
                return this.isAllChecked;
            }

            set
            {
                // null is the mixed state set by ChangedSaveTargetEvent, and it is only stored,
                // not pushed to rows. Example: setting true ticks every row. With an empty list
                // nothing is ticked, and IsEnableSave stays false.
                if (value.HasValue)
                {
                    // イベント処理に入らないように設定
                    skipEvent = true;

                    foreach (var sgm in SaveMASFileDataList)
                    {
                        sgm.IsSaveTarget = value.Value;
                    }

                    skipEvent = false;
                }

                this.isAllChecked = value;
                this.OnPropertyChanged(() => this.IsAllChecked);

                // 保存対象がない場合、保存ボタンの状態を変化させるため、プロパティ通知する
                this.OnPropertyChanged(() => this.IsEnableSave);
            }
        }
        private bool? isAllChecked = false;

        /// <summary>
        /// いずれかのファイルが保存対象になっているか
        /// </summary>
        public bool IsEnableSave
        {
            get
            {
                // Returns true as soon as one row is ticked. An empty list gives false.
                foreach (var sgm in SaveMASFileDataList)
                {
                    if (sgm.IsSaveTarget)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// データの初期化
        /// </summary>
        /// <param name="masFileDataList">ファイルデータリスト</param>
        public void Initialize(List<MASFileData> masFileDataList)
        {
            // Rows are appended to SaveMASFileDataList, so each call to Initialize adds its files
            // on top of the existing rows.
            CreateDataList(masFileDataList);
        }

        /// <summary>
        /// 保存先選択ボタン押下処理
        /// </summary>
        private async void ExecuteSelectFolderCommand()
        {
            // 保存先フォルダのパスを決定する
            string baseFolderPath = string.Empty;
            // The folder dialog opens at the desktop. Cancelling it returns before any splash or
            // save happens.
            string defaultFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            using (FolderBrowserDialog fd = new FolderBrowserDialog())
            {
                fd.Description = Properties.Resources.MsgFolderSelect;   // ダイアログのタイトル
                fd.SelectedPath = defaultFolderPath;
                fd.ShowNewFolderButton = true;
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    baseFolderPath = fd.SelectedPath;
                }
                else
                {
                    return;
                }
            }

            // 保存結果（Success:保存成功、失敗：それ以外）
            MASFileIO.FileSaveResult writeResult = MASFileIO.FileSaveResult.Success;

            ShowSplashDialogEvent?.Invoke(this, new ShowMessageArgs() { Message = Properties.Resources.MsgFileSaving });

            // Every ticked row is saved even after a failure. writeResult keeps the last
            // non-success result, and stays Success when nothing fails or nothing is ticked.
            await Task.Run(() =>
            {
                var startTime = DateTime.Now;
                foreach (var data in this.SaveMASFileDataList)
                {
                    if(data.IsSaveTarget == false)
                    {
                        continue;
                    }

                    var result = MASFileIO.SaveMASFile(baseFolderPath, data.MASFileData);
                    if (result != MASFileIO.FileSaveResult.Success)
                    {
                        writeResult = result;
                    }
                }

                TimeSpan sendParamTime = DateTime.Now - startTime;
                if (sendParamTime.TotalMilliseconds < WaitReadWriteTime)
                {
                    // Example: if saving takes 200 ms, the task sleeps 300 ms more, so the splash
                    // stays up for at least 500 ms.
                    System.Threading.Thread.Sleep(WaitReadWriteTime - (int)sendParamTime.TotalMilliseconds);
                }
            });

            // The splash closes before a single message reports success or failure for all the
            // ticked files together.
            CloseSplashDialogEvent?.Invoke(this, null);

            if (writeResult == MASFileIO.FileSaveResult.Success)
            { 
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.Info, Properties.Resources.MsgFileSaved, System.Windows.Application.Current.MainWindow);
            }
            else
            {
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.Info, Properties.Resources.MsgFailedFileWrite, System.Windows.Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// 取消ボタン押下処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.CloseWindowEvent?.Invoke(this, null);
        }

        /// <summary>
        /// データリストの作成
        /// </summary>
        /// <param name="masFileDataList">読出しファイルデータ</param>
        private void CreateDataList(List<MASFileData> masFileDataList)
        {
            // 読出データリストの先頭から先頭から順次表示用リストに追加
            foreach (var masFileData in masFileDataList)
            {
                var data = new SaveMASFileData(masFileData);

                // イベントハンドラを設定
                data.ChangedSaveTargetEventHandler -= ChangedSaveTargetEvent;
                // Removing the handler before adding it keeps exactly one subscription per row.
                data.ChangedSaveTargetEventHandler += ChangedSaveTargetEvent;

                // リストに追加
                this.SaveMASFileDataList.Add(data);
            }

            // Notifies bindings that the list property changed after all rows have been added.
            OnPropertyChanged(() => this.SaveMASFileDataList);
        }

        /// <summary>
        /// １つでも選択状態なら保存ボタンが活性化するように制御
        /// </summary>
        /// <param name="sender">SaveFileData</param>
        private void ChangedSaveTargetEvent(object sender, System.EventArgs args)
        {
            // While the IsAllChecked setter is assigning every row, each row event returns here,
            // so IsAllChecked keeps the value being assigned.
            if (skipEvent)
            {
                return;
            }

            var isAllChecked = true;
            var isAllUnChecked = true;
            // すべて選択されているかを検索
            foreach (var data in this.SaveMASFileDataList)
            {
                if (data.IsSaveTarget)
                {
                    isAllUnChecked = false;
                }
                else
                {
                    isAllChecked = false;
                }
            }

            // Example: rows ticked, unticked and ticked are neither all checked nor all unchecked,
            // so IsAllChecked becomes null, the mixed state.
            if (isAllChecked)
            {
                // Assigning true or false runs the IsAllChecked setter, which writes the same
                // value back to every row with skipEvent set. No further recomputation follows.
                IsAllChecked = true;
            }
            else if (isAllUnChecked)
            {
                IsAllChecked = false;
            }
            else
            {
                IsAllChecked = null;
            }

            OnPropertyChanged(() => this.IsEnableSave);
        }
    }
}
