using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ConetUI;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;

namespace MotorAutoSetup.ViewModel.Pages
{
    /// <summary>
    /// Step2画面：電流計測のグラフと電流ループオートチューニング
    /// </summary>
    public class MotorAutoSetupStep2PageVm : MotorAutoSetupStepPageBase
    {
        /// <summary>
        /// Minimum time in milliseconds the tuning overlay stays up.
        /// </summary>
        const int WaitReadWriteTime = 500;

        private readonly ServoAmp amp;

        private bool isOverlay;

        private string overlayText;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MotorAutoSetupStep2PageVm()
        {
            amp = MotorAutoSetupManager.Instance.ServoAmp;
            GraphPageVm = new Step2GraphPageVm(true);
            LinearAutoSetupParameter = amp.LinearAutoSetupParameterStep2;
            StartTuningCommand = new DelegateCommand(StartTuningCommandExecute);
            StopTuningCommand = new DelegateCommand(StopTuningCommandExecute);
            amp.ReceiveAutoTuningEventHandler -= ReceiveAutoTuningEvent;
            // The shared amp holds a reference to this handler, which keeps this view model alive
            // as long as the amp is.
            amp.ReceiveAutoTuningEventHandler += ReceiveAutoTuningEvent;
            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler -= UpdatedSelectLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler += UpdatedSelectLinearAutoSetupParameter;
        }

        /// <summary>
        /// 電流計測のグラフ
        /// </summary>
        public Step2GraphPageVm GraphPageVm { get; }

        /// <summary>
        /// オートチューニングの設定
        /// </summary>
        public LinearAutoSetupParameter LinearAutoSetupParameter { get; }

        public DelegateCommand StartTuningCommand { get; }

        public DelegateCommand StopTuningCommand { get; }

        /// <summary>
        /// オートチューニング中か
        /// </summary>
        public bool IsTuning => amp.IsStep2Tuning;

        /// <summary>
        /// The overlay state is also passed on to the graph page.
        /// </summary>
        public override bool IsOverlay
        {
            get { return isOverlay; }
            set
            {
                isOverlay = value;
                GraphPageVm.IsOverlay = value;
                OnPropertyChanged(() => IsOverlay);
            }
        }

        public override string OverlayText
        {
            get { return overlayText; }
            set
            {
                overlayText = value;
                OnPropertyChanged(() => OverlayText);
            }
        }

        private void ReceiveAutoTuningEvent(object sender, ServoAmp.TuningStatus tuningStatus)
        {
            // Any status refreshes IsTuning; the status value itself is not used.
            OnPropertyChanged(() => IsTuning);
        }

        private void UpdatedSelectLinearAutoSetupParameter()
        {
            OnPropertyChanged(() => LinearAutoSetupParameter);
        }

        /// <summary>
        /// Runs two confirmations before tuning. The amp call then runs on a worker thread while
        /// the overlay is shown.
        /// </summary>
        private async void StartTuningCommandExecute()
        {
            bool ret = false;
            string msg = amp.MeasurementStartFailedMsg();
            // An empty message means measurement can start.
            if (msg != string.Empty)
            {
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.Error, msg, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1);
                return;
            }

            msg = Resources.MsgChangeParameterCaution + "\n"
               + Resources.MsgLinearMotorOperationCaution + "\n"
               + Resources.MsgVCMOperationCaution + "\n"
               + Resources.MsgMotorNoLoadCaution + "\n"
               + Resources.MsgCheckParameterChange + "\n"
               + Resources.MsgLinearAutoSetupStart;
            // Fills the %TUNING% placeholder in the combined caution text.
            msg = msg.Replace("%TUNING%", Resources.MsgTune);
            if (MessageBoxResult.Yes != MessageDialog.ShowDialog(MessageDialog.MessageTypes.Warning, msg, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1))
            {
                return;
            }
            // A second confirmation, about writing the EEPROM, must also be answered Yes.
            if (MessageBoxResult.Yes != MessageDialog.ShowDialog(MessageDialog.MessageTypes.Warning, Resources.MsgCheckWriteEEP, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1))
            {
                return;
            }

            MotorAutoSetupManager.Instance.ShowOverlay(true, Resources.MsgTuning);
            await Task.Run(() =>
            {
                DateTime tStart = DateTime.Now;
                ret = amp.AutoTuningResponse(out msg);
                // The stop request is cleared so it does not carry into the next run.
                amp.IsStep2StopTuningClick = false;
                TimeSpan tProc = DateTime.Now - tStart;
                // Short runs are padded to WaitReadWriteTime. A 120 ms run sleeps 380 ms more, so
                // the overlay stays up at least 500 ms.
                if (tProc.TotalMilliseconds < WaitReadWriteTime)
                {
                    Thread.Sleep(WaitReadWriteTime - (int)tProc.TotalMilliseconds);
                }
            });
            MotorAutoSetupManager.Instance.ShowOverlay(false, Resources.MsgTuning);

            // A failure that returns an empty message shows no dialog.
            if (ret == false && msg != string.Empty)
            {
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.Error, msg, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1);
            }
        }

        private void StopTuningCommandExecute()
        {
            // Only sets a request flag. The flag is cleared when the running tuning call returns.
            amp.IsStep2StopTuningClick = true;
        }
    }
}
