/*
 * Writes the connected servo amp's changed parameters to its EEPROM. On construction it takes the
 * amp from MotorAutoSetupManager.Instance and its EEPROM difference list, then refreshes that list
 * through UpdateParameterList. Confirm runs the write on a worker task behind a splash window held
 * for at least 500 ms. It then shows a power-cycle notice or a failure message, depending on the
 * result and the amp's connection state. A successful write refreshes the difference list again,
 * and the window closes itself after success only when the amp reports Disconnected.
 */
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MotorAutoSetup.ViewModel.Dialogs
{
    #region クラス

    /// <summary>
    /// EEPROM書き込みダイアログのViewModelクラス
    /// </summary>
    public class WriteEepromDialogVm : ViewModelBase
    {
        #region 定数定義

        /// <summary>
        /// 最小表示時間
        /// </summary>
        private const int MinSplashTime = 500;  // 0.5秒

        #endregion

        #region メンバ変数

        /// <summary>アンプクラスのインスタンス</summary>
        private ServoAmp amp;

        /// <summary>確定ボタン活性可否</summary>
        private bool isEnableConfirm = true;

        #endregion


        #region プロパティ

        /// <summary>差分パラメータリスト</summary>
        public List<DifferenceParameter> DifferenceParameters { get; set; } = new List<DifferenceParameter>();

        #endregion

        #region コマンド

        /// <summary>確定コマンド</summary>
        public ICommand ConfirmCommand { get; set; }

        /// <summary>キャンセルコマンド</summary>
        public ICommand CancelCommand { get; set; }

        #endregion

        #region イベント

        /// <summary>
        /// 画面を閉じるイベントハンドラ
        /// </summary>
        public event EventHandler<EventArgs> CloseWindowEvent;

        /// <summary>
        /// スプラッシュウインドウ表示イベントハンドラ
        /// </summary>
        public event EventHandler<ShowMessageArgs> ShowSplashDialogEvent;

        /// <summary>
        /// スプラッシュウインドウを閉じるイベントハンドラ
        /// </summary>
        public event EventHandler<EventArgs> CloseSplashDialogEvent;

        /// <summary>
        /// スプラッシュウィンドウの前にダイアログを表示させるためのイベントハンドラ
        /// </summary>
        public event EventHandler<EventArgs> ActiveDialogEvent;

        #endregion

        #region プロパティ

        /// <summary>
        /// タイトルプロパティ
        /// </summary>
        public string Title
        {
            get
            {
                // モーター・アンプ共通のタイトルを選択
                return Properties.Resources.ParameterWriteDialogRomOnly;
            }
        }


        /// <summary>
        /// EEPROM書き込みを終了させるか
        /// </summary>
        public bool IsExitWriteParameter { get; set; }

        /// <summary>
        /// EEPROM書き込みを中止させるか
        /// </summary>
        public bool IsAbortWriteParameter { get; set; }

        /// <summary>
        /// 確定ボタン活性可否
        /// </summary>
        public bool IsEnableConfirm
        {
            get
            {
                return this.isEnableConfirm;
            }
            set
            {
                this.isEnableConfirm = value;
                OnPropertyChanged(() => this.IsEnableConfirm);
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WriteEepromDialogVm()
        {
            this.ConfirmCommand = new DelegateCommand(ConfirmCommandExecute);
            this.CancelCommand = new DelegateCommand(CancelCommandExecute);

            this.amp = MotorAutoSetupManager.Instance.ServoAmp;

            // Assigned here and again inside UpdateParameterList, which re-reads the list after
            // asking the amp to rebuild it.
            this.DifferenceParameters = this.amp.DifferenceParameters.EepDifferenceParameterList;

            this.UpdateParameterList();
        }

        #endregion

        #region コマンド実行ロジック

        /// <summary>
        /// 確定ボタン押下時の処理
        /// </summary>
        public async void ConfirmCommandExecute()
        {
            // The bool result of the write is discarded, and the method is async void, so the
            // command returns before the write finishes.
            await this.WriteEEPROMCommandExecute();
        }

        /// <summary>
        /// キャンセルボタン押下時の処理
        /// </summary>
        public void CancelCommandExecute()
        {
            this.CloseWindowEvent?.Invoke(this, null);
        }


        /// <summary>
        /// パラメータの内容を更新
        /// </summary>
        public void UpdateParameterList()
        {
            // IsExitWriteParameter follows the bool returned by UpdateEepDifferenceParameterList
            // on every refresh, including the one after each successful write.
            if (this.amp.DifferenceParameters.UpdateEepDifferenceParameterList())
            {
                // パラメータカウント合致
                IsExitWriteParameter = true;
            }
            else
            {
                // パラメータカウント不一致
                IsExitWriteParameter = false;
            }

            // Re-read after the update call so the property refers to the list the amp holds now;
            // the notification below makes the view read it again.
            this.DifferenceParameters = this.amp.DifferenceParameters.EepDifferenceParameterList;

            this.OnPropertyChanged(() => this.DifferenceParameters);

            this.OnPropertyChanged(() => this.IsExitWriteParameter);
        }

        /// <summary>
        /// EEPROMパラメータ書き込みコマンド
        /// </summary>
        /// <returns>書き込み成否</returns>
        private async Task<bool> WriteEEPROMCommandExecute()
        {
            // スプラッシュ画面表示イベント(EEPROM書込中)
            ShowMessageArgs eventArgs = new ShowMessageArgs()
            {
                Message = Properties.Resources.MsgWritingEEPROM,
            };
            this.ShowSplashDialogEvent?.Invoke(this, eventArgs);

            // EEPROMパラメータ書き込み実行
            bool ret = false;
            // ret is assigned inside the worker and read only after this await, which completes
            // when the worker ends.
            await Task.Run(() =>
            {
                DateTime startTime = DateTime.Now;

                ret = MotorAutoSetupManager.Instance.ServoAmp.WriteParameters();

                // 以降のメッセージボックス表示時、
                // スプラッシュ画面と同じメッセージがポップアップするので
                // 0.5秒間スリープ

                TimeSpan sleepTime = DateTime.Now - startTime;
                // Example: a write of 200 ms sleeps another 300 ms; one of 700 ms does not sleep.
                if (sleepTime.TotalMilliseconds < MinSplashTime)
                {
                    Thread.Sleep(MinSplashTime - (int)sleepTime.TotalMilliseconds);
                }
            });

            // アンプ状態が非接続の場合のみスプラッシュ画面を終了する
            if (this.amp.GetAmpState() == AmpState.Disconnected)
            {
                // While the amp is still connected, this method raises no splash-close event.
                this.CloseSplashDialogEvent?.Invoke(this, null);
            }


            MessageBoxResult boxResult = MessageBoxResult.None;
            // EEPROMパラメータ書き込み成功時
            if (ret)
            {
                // 保存前と保存後で差異があったパラメータに電源再投入が必要なものがある時
                if (amp.DifferenceParameters.RebootFlag)
                {
                    // 電源再投入を求めるパラメータの変更ありとしてメッセージを表示
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Dispatcher.Invoke runs the dialog on the UI thread and waits, so
                        // boxResult is set before it is tested below.
                        boxResult = ConetUI.MessageDialog.ShowDialog(
                            ConetUI.MessageDialog.MessageTypes.Error,
                            Properties.Resources.MsgNeedReintroductionPowerSupply,
                            Application.Current.MainWindow,
                            ConetUI.MessageDialog.DefaultButton.Button1);
                    });

                    // Any answer other than OK returns false before the disconnected check and
                    // before the difference list is refreshed.
                    if (boxResult != MessageBoxResult.OK)
                    {
                        return false;
                    }
                }
                // アンプ切断時
                if (this.amp.GetAmpState() == AmpState.Disconnected)
                {
                    // 画面を閉じる
                    this.CloseWindowEvent?.Invoke(this, null);
                }
            }
            else
            {
                // EEPROMパラメータ書き込み失敗時

                string msg;
                // アンプ状態により失敗メッセージの表示を変更
                if (this.amp.GetAmpState() != AmpState.Disconnected)
                {
                    // 切断以外の場合「通信に失敗しました」表示
                    msg = Properties.Resources.ConnectFailedWriteEeprom;
                }
                else
                {
                    // 切断時はEEPROM書き込み失敗を表示
                    msg = Properties.Resources.FailedWriteEeprom;
                }

                // The dialog is shown and answered before the window is activated and false is
                // returned; a failed write leaves the difference list unrefreshed.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    boxResult = ConetUI.MessageDialog.ShowDialog(
                        ConetUI.MessageDialog.MessageTypes.Error,
                        msg,
                        Application.Current.MainWindow,
                        ConetUI.MessageDialog.DefaultButton.Button1);
                });

                // スプラッシュダイアログのタスクバーに表示されなくするので、
                // スプラッシュウィンドウの後ろにこのダイアログを表示しようとするため、
                // ダイアログを表示させるために、アクティブにする
                this.ActiveDialogEvent?.Invoke(this, null);

                return false;
            }

            // パラメータの更新
            UpdateParameterList();

            // Reached only after a successful write, once any power-cycle notice has been answered
            // with OK.
            return true;
        }

        #endregion
    }

    #endregion
}
