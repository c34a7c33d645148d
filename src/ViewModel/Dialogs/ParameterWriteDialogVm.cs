/*
 * View model for a dialog that sends the servo amplifier parameters the user selects from a
 * difference list, to RAM, to EEPROM, or to both. The constructor takes the amplifier from
 * MotorAutoSetupManager and builds DifferenceParameters. ConfirmCommandExecute branches on
 * WriteMode. It sends the selected parameters on a worker task while the view shows a splash
 * through the splash events, and may then ask the manager to write EEPROM. After a completed send,
 * the difference list is rebuilt through UpdateParameterList. Opening and closing windows is left
 * to the handlers of the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using ConetUI;
using ConetUI.ViewModel;
using MotorAutoSetup.Common;

using MotorAutoSetup.Model;

namespace MotorAutoSetup.ViewModel.Dialogs
{
    public class ParameterWriteDialogVm : ViewModelBase
    {
        /// <summary>
        /// Selects which memory ConfirmCommandExecute writes to. The writeMode field starts at
        /// RamAndRom.
        /// </summary>
        public enum WriteModeType : byte
        {
            RamAndRom = 0,
            RamOnly = 1,
            RomOnly = 2,
        }

        #region "定数定義"
        /// <summary>
        /// Minimum time in milliseconds that the writing splash stays up, so a fast send does not
        /// just flash it.
        /// </summary>
        const int MinSplashTime = 500;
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
        /// <summary>
        /// 表示画面クローズイベント
        /// </summary>
        public event EventHandler<EventArgs> ActiveDialogEvent;
        #endregion


        #region "コンストラクタ"
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ParameterWriteDialogVm()
        {
            this.ConfirmCommand = new DelegateCommand(this.ConfirmCommandExecute);
            this.CancelCommand = new DelegateCommand(this.CancelCommandExecute);

            // The amp field must be set before UpdateParameterList runs, because that method reads
            // the amplifier's difference data.
            this.amp = MotorAutoSetupManager.Instance.ServoAmp;
            // 異なるパラメータの一覧を取得
            DifferenceParameters = this.amp.DifferenceParameters.WriteDifferenceParameterList;

            // UpdateParameterList refreshes the amplifier's list and assigns DifferenceParameters
            // again. The property therefore ends up holding the refreshed list and raises change
            // notifications.
            UpdateParameterList();
        }
        #endregion

        #region "プロパティ"
        /// <summary>
        /// 表示タイトル
        /// </summary>
        public string Title
        {
            get
            {
                return Properties.Resources.MsgParameterWriteDialogTitle;
            }
        }

        /// <summary>
        /// 更新ボタンコマンド
        /// </summary>
        public ICommand ConfirmCommand { get; set; }

        /// <summary>
        /// 終了ボタンコマンド
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// 書き込みモード
        /// </summary>
        public WriteModeType WriteMode
        {
            get
            {
                return this.writeMode;
            }

            set
            {
                writeMode = value;
                this.OnPropertyChanged(() => this.WriteMode);
            }
        }
        private WriteModeType writeMode = WriteModeType.RamAndRom;

        /// <summary>
        /// 異なるパラメータの一覧
        /// </summary>
        public List<DifferenceParameter> DifferenceParameters
        {
            get; set;
        } = new List<DifferenceParameter>();

        /// <summary>
        /// 取り込んだ一覧に書き込み可能なパラメータが含まれている場合はTrue
        /// </summary>
        public bool IsExitWriteParameter { get; set; }

        /// <summary>
        /// 書き込みモニタ期間中に取り消しボタンを押下した場合はTrue
        /// </summary>
        public bool IsAbortWriteParameter { get; set; }

        /// <summary>
        /// Bindable enable state for the confirm action. It starts true, and setting it raises
        /// PropertyChanged.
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
                this.OnPropertyChanged(() => this.IsEnableConfirm);
            }
        }
        private bool isEnableConfirm = true;

        /// <summary>
        /// サーボアンプのインスタンス
        /// </summary>
        private ServoAmp amp = null;
        #endregion

        #region "メソッド"
        /// <summary>
        /// 確認ボタン押下時の動作
        /// </summary>
        public async void ConfirmCommandExecute()
        {
            // EEPROMのみの場合
            if (WriteMode == WriteModeType.RomOnly)
            {
                // EEPROMへ書き込みを実施
                this.WriteEEPROMCommandExecute();
            }
            // RAMおよびEEPROM書き込みを実施
            else if (this.WriteMode == WriteModeType.RamAndRom)
            {
                // In RamAndRom mode, the EEPROM write runs only after the send returns true.
                // Having nothing selected, a failed send, or a dialog not closed with OK all
                // return false and stop here. RomOnly writes EEPROM without looking at the
                // selection.
                var isSendParameter = await this.WriteParameterDiffCommandExecute();
                if (isSendParameter == false)
                {
                    return;
                }

                this.WriteEEPROMCommandExecute();
            }
            // RAMのみの場合
            else if (this.WriteMode == WriteModeType.RamOnly)
            {
                // パラメータ書込みの実施
                var ret = await this.WriteParameterDiffCommandExecute();
            }
        }

        /// <summary>
        /// キャンセルボタン押下時の動作
        /// </summary>
        public void CancelCommandExecute()
        {
            // Raises the close event with null arguments. Closing the window is up to whoever
            // handles CloseWindowEvent.
            this.CloseWindowEvent?.Invoke(this, null);
        }

        /// <summary>
        /// 異なるパラメータ一覧のデータを更新
        /// </summary>
        public void UpdateParameterList()
        {
            // 変更されているパラメータを取得
            var isExistWritableParam = amp.DifferenceParameters.UpdateWriteDifferenceParameterList();
            // IsExitWriteParameter simply mirrors the value that
            // UpdateWriteDifferenceParameterList returns.
            if (isExistWritableParam)
            {
                this.IsExitWriteParameter = true;
            }
            else
            {
                this.IsExitWriteParameter = false;
            }
            // The list is read again after the update, and both properties are announced so that
            // bound views show the new rows and flag.
            DifferenceParameters = amp.DifferenceParameters.WriteDifferenceParameterList;
            this.OnPropertyChanged(() => this.DifferenceParameters);
            this.OnPropertyChanged(() => this.IsExitWriteParameter);
        }
        #endregion

        #region "プライベートメソッド"
        /// <summary>
        /// パラメータ書込処理
        /// </summary>
        private async Task<bool> WriteParameterDiffCommandExecute()
        {
            // 送信対象パラメータをリスト化する（選択しているもの）
            var differenceParameters = this.DifferenceParameters.Where(x => x.IsSelected).ToList();

            // With nothing selected, the user is told and false is returned before any splash is
            // shown, so no splash needs closing.
            if (differenceParameters.Count == 0)
            {
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.Info, Properties.Resources.MsgErrNotSelectedWriteTargetParameter, Application.Current.MainWindow);
                return false;
            }

            this.ShowSplashDialogEvent?.Invoke(this, new ShowMessageArgs() { Message = Properties.Resources.MsgParameterWriting });

            bool ret = false;
            // アンプに送信するパラメータ配列を作成
            List<ParametersConfig> sendParamList = new List<ParametersConfig>();
            // Lookup and sending run on a worker thread. sendParamList and ret are only read after
            // the await, so they are complete by then.
            await Task.Run(() =>
            {
                var startTime = DateTime.Now;
                // 送信用のパラメータを作成
                foreach (var diff in differenceParameters)
                {
                    // 送信対象のパラメータを抜き出し
                    var paramConf = MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetAllParameter()
                            .Where(x => x.Assort == diff.Assort && x.No == diff.No).FirstOrDefault();

                    sendParamList.Add(paramConf);
                }

                ret = MotorAutoSetupManager.Instance.ServoAmp.SendParameters(sendParamList);

                // Example: a send taking 120 ms sleeps another 380 ms, so the splash stays up at
                // least 500 ms. Sends of 500 ms or more add no delay.
                TimeSpan sendParamTime = DateTime.Now - startTime;
                if (sendParamTime.TotalMilliseconds < MinSplashTime)
                {
                    System.Threading.Thread.Sleep(MinSplashTime - (int)sendParamTime.TotalMilliseconds);
                }
            });

            // The splash closes whatever the amplifier's state, before the result dialogs.
            CloseSplashDialogEvent?.Invoke(this, null);

            if (ret)
            {
                // In RamOnly mode, the success message must be closed with OK, and any other
                // result returns false before the list update. In RamAndRom mode no message is
                // shown here, because the EEPROM step follows.
                if (this.writeMode == WriteModeType.RamOnly)
                {
                    var result = MessageBoxResult.None;
                    // Dispatcher.Invoke runs the dialog on the UI thread and waits for it, so
                    // result is set when it is read below.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        result = MessageDialog.ShowDialog(MessageDialog.MessageTypes.Info, Properties.Resources.MsgSuccessSendParameter, Application.Current.MainWindow);
                    }));

                    if (result != MessageBoxResult.OK)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // On a failed send, the failure message is shown and false is returned.
                // ConfirmCommandExecute therefore skips the EEPROM write, and the list is not
                // rebuilt.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowDialog(MessageDialog.MessageTypes.Info, Properties.Resources.MsgErrorFailedSendParameter, Application.Current.MainWindow);
                }));
                return false;
            }

            // RAMのみの設定の場合はEEPROM書き込み確認の表示
            if (this.writeMode == WriteModeType.RamOnly)
            {
                bool isExistWritableParam = false;
                // Example: as soon as one sent parameter has every bit of AttribEeprom set in its
                // Attrib, the loop stops and the EEPROM notice is shown. That notice must also be
                // closed with OK.
                foreach (var paramConf in sendParamList)
                {
                    // 異なるパラメータのアトリビュートが書き込み可能な場合はフラグを立てる
                    if ((paramConf.Attrib & Model.DifferenceParameters.AttribEeprom) == Model.DifferenceParameters.AttribEeprom)
                    {
                        isExistWritableParam = true;
                        break;
                    }
                }

                // 不揮発メモリに値を書込み可能な異なるパラメータが1つでも存在した場合、ダイアログ表示
                if (isExistWritableParam)
                {
                    string msg = Properties.Resources.MsgNeedWriteEEPROM;

                    var result = MessageBoxResult.None;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        result = MessageDialog.ShowDialog(MessageDialog.MessageTypes.Info, msg, Application.Current.MainWindow);
                    }));

                    if (result != MessageBoxResult.OK)
                    {
                        return false;
                    }
                }
            }

            // Only a send that got this far rebuilds the difference list from the amplifier and
            // notifies the view.
            this.UpdateParameterList();
            return true;
        }

        /// <summary>
        /// 不揮発メモリ書込処理
        /// </summary>
        private bool WriteEEPROMCommandExecute()
        {
            // EEPROM書込みの実施
            MotorAutoSetupManager.Instance.WriteEEPROMCommandExec();

            // After the manager's EEPROM write, ActiveDialogEvent is raised. The method always
            // returns true, and ConfirmCommandExecute ignores that value.
            this.ActiveDialogEvent?.Invoke(this, null);
            return true;
        }
        #endregion
    }
}
