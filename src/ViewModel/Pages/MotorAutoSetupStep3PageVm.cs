/*
 * Backs the third page of the motor auto-setup wizard. It binds parameter entries taken from the
 * shared servo amplifier and the amplifier's step-3 linear setup parameter object, and it starts
 * or stops tuning. The constructor subscribes to change events on parameter 9-0, on the linear
 * setup parameter and on the amplifier's scaling event. Each handler mostly re-raises property
 * notifications so that bound texts, visibility flags and the tuning state are read again from the
 * amplifier. Starting tuning checks the amplifier's start condition and asks for two
 * confirmations. It then runs the amplifier calls on a worker thread under an overlay, while
 * stopping only sets a flag on the amplifier.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using System.Threading;
using ConetUI;
using ConetUI.ViewModel;
using MotorAutoSetup.Common;

namespace MotorAutoSetup.ViewModel.Pages
{
    public class MotorAutoSetupStep3PageVm : MotorAutoSetupStepPageBase
    {
        /// <summary>
        /// Minimum length in milliseconds of a tuning run. Shorter runs are padded with a sleep, so
        /// the overlay stays up at least this long.
        /// </summary>
        const int WaitReadWriteTime = 500;

        private ServoAmp amp;

        private string overlayText;

        private bool isOverlay;

        private InputType inputType;

        private TuningMethodType tuningMethodType;

        /// <summary>
        /// Starts true and is changed only through UsesAdvancedSetting.
        /// </summary>
        private bool usesAdvancedSetting = true;

        public enum InputType
        {
            ComboBox,

            NumericBox
        }

        public enum TuningMethodType
        {
            ManualTuning,

            AutoTuning
        }

        public enum StopPulseConfigType
        {
            Auto,

            Fixed
        }

        /// <summary>
        /// Fixed and star column widths for the page grid: the label and control columns split the
        /// remaining width 2:3.
        /// </summary>
        public GridLength GridPrevMargin { get; } = new GridLength(8);

        public GridLength GridLabelMargin { get; } = new GridLength(2, GridUnitType.Star);

        public GridLength GridControlMargin { get; } = new GridLength(3, GridUnitType.Star);

        public GridLength GridAfterMargin { get; } = new GridLength(50);




        /// <summary>
        /// LinearAutoSetupParameter must be assigned before Input is set, because the Input setter
        /// reads and writes it.
        /// </summary>
        public MotorAutoSetupStep3PageVm()
        {
            amp = MotorAutoSetupManager.Instance.ServoAmp;
            StartTuningCommand = new DelegateCommand(StartTuningCommandExecute);
            StopTuningCommand = new DelegateCommand(StopTuningCommandExecute);
            ChangeRadioTuningMethod = new DelegateCommand(ChangeTuningMethod);
            MotorTypeParametersConfig = amp.Parameters.GetParameter(9, 0);
            FeedbackScaleAndCSDirectionParamConfig = amp.Parameters.GetParameter(3, 26);
            CSPhaseSettingParamConfig = amp.Parameters.GetParameter(9, 21);
            FirstThrustLimitParamConfig = amp.Parameters.GetParameter(0, 13);
            SecondOverSpeedLevelSetupParamConfig = amp.Parameters.GetParameter(6, 15);
            OverSpeedLevelSetupParamConfig = amp.Parameters.GetParameter(9, 10);

            LinearAutoSetupParameter = MotorAutoSetupManager.Instance.ServoAmp.LinearAutoSetupParameterStep3;
            Input = InputType.ComboBox;
            OnPropertyChanged(() => FeedbackScaleAndCSDirectionParamConfig);
            OnPropertyChanged(() => CSPhaseSettingParamConfig);
            ParametersConfig pr9_00 = amp.Parameters.GetParameter(9, 0);
            ParametersConfig pr9_20 = amp.Parameters.GetParameter(9, 20);
            // Each handler is removed before it is added, so a handler of this instance is never
            // registered twice on the same event.
            MotorTypeParametersConfig.ParameterValueChangeEventHandler -= UpdatedMotorTypeParametersConfig_Pr9_00;
            MotorTypeParametersConfig.ParameterValueChangeEventHandler += UpdatedMotorTypeParametersConfig_Pr9_00;
            LinearAutoSetupParameter.LinearAutoSetupParameterChangeEventHandler -= UpdatedLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterChangeEventHandler += UpdatedLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler -= UpdatedSelectLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler += UpdatedSelectLinearAutoSetupParameter;
            amp.ReceiveScalingEventHandler -= new ServoAmp.ReceiveScalingEvent(ReceiveScalingEvent);
            amp.ReceiveScalingEventHandler += new ServoAmp.ReceiveScalingEvent(ReceiveScalingEvent);
            LinearAutoSetupParameter.MakeDisplayItems();
            // Whatever amount the Input setter chose is overwritten with 450, and the first list
            // entry is selected, which matches that setter's default branch.
            MoveValue = 450;
            LinearAutoSetupParameter.SelectedIndex = 0;
            OnPropertyChanged(() => LinearAutoSetupParameter);
            OnPropertyChanged(() => FirstThrustLimitParamConfig);
            OnPropertyChanged(() => SecondOverSpeedLevelSetupParamConfig);
            OnPropertyChanged(() => OverSpeedLevelSetupParamConfig);

        }

        /// <summary>
        /// Returns visibility names as strings for binding, based on the amplifier's range check.
        /// Input, Shown and the linear-parameter change handler re-notify it.
        /// </summary>
        public string WarningFlag
        {
            get
            {
                if (amp.IsMoveValueOutOfRange)
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }

            }
        }

        public TuningMethodType TuningMethod
        {
            get
            {
                return tuningMethodType;
            }
            set
            {
                tuningMethodType = value;
                OnPropertyChanged(() => TuningMethod);
            }
        }

        /// <summary>
        /// Switching to ComboBox maps the current amount to a list index: 180 gives index 2 and 360
        /// gives index 1. Any other amount resets to index 0 with amount 450. Switching to
        /// NumericBox keeps the amount and writes it back through MoveValue, which raises its
        /// notifications.
        /// </summary>
        public InputType Input
        {
            get
            {
                return inputType;
            }
            set
            {
                inputType = value;
                switch (inputType)
                {
                    case InputType.ComboBox:
                        LinearAutoSetupParameter.InputType = LinearAutoSetupParameter.InputTypes.ENUM;
                        if (LinearAutoSetupParameter.AmountOfCSChange == 180)
                        {
                            LinearAutoSetupParameter.SelectedIndex = 2;
                        }
                        else if (LinearAutoSetupParameter.AmountOfCSChange == 360)
                        {
                            LinearAutoSetupParameter.SelectedIndex = 1;
                        }
                        else
                        {
                            //default
                            LinearAutoSetupParameter.SelectedIndex = 0;
                            LinearAutoSetupParameter.AmountOfCSChange = 450;
                        }
                        break;
                    case InputType.NumericBox:
                        LinearAutoSetupParameter.InputType = LinearAutoSetupParameter.InputTypes.INT;
                        this.MoveValue = LinearAutoSetupParameter.AmountOfCSChange;
                        break;
                }
                // Raised after either branch, since both can change the amount and the values
                // derived from it.
                OnPropertyChanged(() => MoveValue);
                OnPropertyChanged(() => CalcMovement);
                OnPropertyChanged(() => LinearFlag);
                OnPropertyChanged(() => WarningFlag);
            }
        }





        /// <summary>
        /// Reads and writes straight through to the linear setup parameter. The setter also
        /// re-notifies the whole parameter object so that bindings into it refresh.
        /// </summary>
        public LinearAutoSetupParameter.StopPulseSelects StopPulseConfig
        {
            get
            {
                return LinearAutoSetupParameter.StopPulseSelect;
            }
            set
            {
                LinearAutoSetupParameter.StopPulseSelect = value;
                OnPropertyChanged(() => LinearAutoSetupParameter);
                OnPropertyChanged(() => StopPulseConfig);
            }
        }

        public ParametersConfig MotorTypeParametersConfig { get; set; }

        public ParametersConfig FirstThrustLimitParamConfig { get; set; }

        public ParametersConfig SecondOverSpeedLevelSetupParamConfig { get; set; }

        public ParametersConfig OverSpeedLevelSetupParamConfig { get; set; }

        public ParametersConfig FeedbackScaleAndCSDirectionParamConfig { get; set; }

        /// <summary>
        /// These texts come from the linear setup parameter and change with motor type;
        /// UpdatedMotorTypeParametersConfig_Pr9_00 re-notifies them when parameter 9-0 changes.
        /// </summary>
        public string ThrustCommandValueName
        {
            get { return LinearAutoSetupParameter.ChangeThrustCommandValueName; }
        }

        public string ThrustCommandChangeTimeName
        {
            get { return LinearAutoSetupParameter.ChangeThrustCommandChangeTimeName; }
        }

        public string CSSpeedUnit
        {
            get { return LinearAutoSetupParameter.ChangeCSSpeedUnit; }
        }


        public string InfoPr3_26EnableCondition
        {
            get { return Resources.MsgPr3_26Info; }
        }

        public string InfoPr9_21EnableCondition
        {
            get { return Resources.MsgPr9_21Info; }
        }

        public ParametersConfig CSPhaseSettingParamConfig { get; set; }


        public LinearAutoSetupParameter LinearAutoSetupParameter { get; set; }
        /// <summary>
        /// Has no backing field of its own: the amount lives in
        /// LinearAutoSetupParameter.AmountOfCSChange, so a value set elsewhere shows here once
        /// notified.
        /// </summary>
        public int MoveValue
        {
            get
            {

                return LinearAutoSetupParameter.AmountOfCSChange;
            }
            set
            {
                LinearAutoSetupParameter.AmountOfCSChange = value;
                OnPropertyChanged(() => MoveValue);
                OnPropertyChanged(() => LinearAutoSetupParameter);
            }
        }

        /// <summary>
        /// Uses the pulse wording when parameter 9-2 reads 0 and 9-30 is non-zero, and the
        /// millimetre wording otherwise. Both format the movement and the pole count to two
        /// decimals. Example: amount 720 with 9-2 at 3000 gives a pole count of 2.00 and a movement
        /// of 30 × 2 = 60.00.
        /// </summary>
        public string CalcMovement
        {
            get
            {
                string polePitchCount = CalcMagneticPolePitch.ToString("0.00");

                string str;
                ParametersConfig magneticPolePitch = amp.Parameters.GetParameter(9, 2);
                ParametersConfig pulsePerMagneticPole = amp.Parameters.GetParameter(9, 30);
                if (magneticPolePitch.DisplayValue == 0 && pulsePerMagneticPole.DisplayValue != 0)
                {
                    string movementpulse = CalcMovementpulse.ToString("0.00");
                    str = string.Format(Resources.MsgPolePulse, movementpulse, polePitchCount);
                }
                else
                {
                    string movementmm = CalcMovementmm.ToString("0.00");
                    str = string.Format(Resources.MsgPolePitch, movementmm, polePitchCount);
                }

                return str;

            }
        }
        /// <summary>
        /// Converts the amount to pole pitches at 360 per pitch, so 450 gives 1.25 and 180 gives
        /// 0.5. An amount of 0 also gives 1.25, the same as the default 450.
        /// </summary>
        private double CalcMagneticPolePitch
        {
            get
            {
                if (LinearAutoSetupParameter.AmountOfCSChange == 0)
                {
                    return 1.25;
                }
                else
                {
                    return LinearAutoSetupParameter.AmountOfCSChange / 360.0;
                }
            }
        }
        /// <summary>
        /// Parameter 9-2's display value divided by 100, times the pole count. Example: 1200 with
        /// amount 450 gives 12 × 1.25 = 15.
        /// </summary>
        private double CalcMovementmm
        {
            get
            {
                ParametersConfig magneticPolePitch = amp.Parameters.GetParameter(9, 2);
                return ((double)magneticPolePitch.DisplayValue / 100) * CalcMagneticPolePitch;

            }
        }

        /// <summary>
        /// Parameter 9-30's display value times the pole count. Example: 1000 with amount 360 gives
        /// 1000.
        /// </summary>
        private double CalcMovementpulse
        {
            get
            {
                ParametersConfig pulsePerMagneticPole = amp.Parameters.GetParameter(9, 30);
                return pulsePerMagneticPole.DisplayValue * CalcMagneticPolePitch;

            }

        }
        /// <summary>
        /// Visible only when parameter 9-0 reads 1; it is read fresh from the amplifier on each
        /// get.
        /// </summary>
        public string LinearFlag
        {
            get
            {
                ParametersConfig motorType = amp.Parameters.GetParameter(9, 0);
                if (motorType.DisplayValue == 1)
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }
            }
        }

        public bool UsesAdvancedSetting
        {
            get { return this.usesAdvancedSetting; }

            set
            {

                this.usesAdvancedSetting = value;
                this.OnPropertyChanged(() => this.UsesAdvancedSetting);
            }
        }


        /// <summary>
        /// Overridden so that a change raises a notification, which the base class's auto-property
        /// does not do.
        /// </summary>
        public override bool IsOverlay
        {
            get { return isOverlay; }
            set
            {
                this.isOverlay = value;
                this.OnPropertyChanged(() => this.IsOverlay);
            }
        }

        public override string OverlayText
        {
            get { return overlayText; }

            set
            {
                this.overlayText = value;
                this.OnPropertyChanged(() => this.OverlayText);
            }
        }

        /// <summary>
        /// Rebuilds the display items and re-notifies the values that are computed from amplifier
        /// parameters, since these may have changed after the page was built.
        /// </summary>
        public override void Shown()
        {
            LinearAutoSetupParameter.MakeDisplayItems();
            OnPropertyChanged(() => MoveValue);
            OnPropertyChanged(() => CSSpeedUnit);
            OnPropertyChanged(() => CalcMovement);
            OnPropertyChanged(() => WarningFlag);
            OnPropertyChanged(() => LinearFlag);
        }

        /// <summary>
        /// Only re-notifies IsTuning, which reads the amplifier's flag; the scaling status argument
        /// is not used.
        /// </summary>
        private void ReceiveScalingEvent(object sender, ServoAmp.ScalingStatus scalingStatus)
        {
            OnPropertyChanged(() => IsTuning);
        }


        /// <summary>
        /// Runs as an async void command handler. If the amplifier returns a non-empty
        /// start-failure message, that message is shown and nothing else happens. Otherwise the
        /// user must answer Yes to both the caution list and the second prompt before the overlay
        /// appears.
        /// </summary>
        private async void StartTuningCommandExecute()
        {
            bool ret = false;



            string msg = amp.ScalingStartFailedMsg();
            if (msg != string.Empty)
            {
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.Error, msg, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1);
                return;
            }



            msg = Resources.MsgChangeParameterCaution + "\n"
               + Resources.MsgLinearMotorOperationCaution + "\n"
               + Resources.MsgVCMOperationCaution + "\n"
               + Resources.MsgMotorNoLoadCaution + "\n"
               + Resources.MsgNotGainTuning + "\n"
               + Resources.MsgCheckParameterChange + "\n"
                + Resources.MsgLinearAutoSetupStart;
            // Any %TUNING% placeholder in the joined texts is replaced with the tuning wording.
            msg = msg.Replace("%TUNING%", Resources.MsgTune);

            if (MessageBoxResult.Yes != MessageDialog.ShowDialog(MessageDialog.MessageTypes.Warning, msg, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1))
            {
                return;
            }
            if (MessageBoxResult.Yes != MessageDialog.ShowDialog(MessageDialog.MessageTypes.Warning, Resources.MsgCheckWriteEEP, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1))
            {
                return;
            }

            MotorAutoSetupManager.Instance.ShowOverlay(true, Resources.MsgTuning);

            // The lambda captures ret and msg, which are read again after the await. Example: if
            // tuning takes 120 ms, the thread sleeps 380 ms more; runs of 500 ms or more are not
            // padded.
            await Task.Run(() =>
            {
                DateTime tStart = DateTime.Now;
                ret = ExecuteTuning(out msg);
                TimeSpan tProc = DateTime.Now - tStart;
                if (tProc.TotalMilliseconds < WaitReadWriteTime)
                {
                    Thread.Sleep(WaitReadWriteTime - (int)tProc.TotalMilliseconds);
                }
            });


            MotorAutoSetupManager.Instance.ShowOverlay(false, Resources.MsgTuning);


            // An error appears only when tuning failed and left a message; a failure with an empty
            // message shows nothing.
            if (ret == false && msg != string.Empty)
            {
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.Error, msg, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1);
            }
        }

        /// <summary>
        /// Runs on the worker thread and calls CalcElectricalAnglePulseBase before
        /// ScaleDirectionResponse, whose result and message it returns. It then clears the stop
        /// flag so that the next run starts unstopped.
        /// </summary>
        private bool ExecuteTuning(out string msg)
        {
            amp.CalcElectricalAnglePulseBase();
            bool ret = amp.ScaleDirectionResponse(out msg);
            amp.IsStep3StopTuningClick = false;
            return ret;
        }

        /// <summary>
        /// Only sets the amplifier's flag; ExecuteTuning clears it again after each run.
        /// </summary>
        private void StopTuningCommandExecute()
        {
            amp.IsStep3StopTuningClick = true;
        }

        public DelegateCommand ChangeRadioTuningMethod { private set; get; }

        public DelegateCommand StartTuningCommand { private set; get; }

        public DelegateCommand StopTuningCommand { private set; get; }

        private void UpdatedMotorTypeParametersConfig_Pr9_00(ParametersConfig param)
        {
            // Motor type 3 forces manual tuning, and the unit and name texts and the linear-only
            // visibility that depend on motor type are refreshed.
            if (param.DisplayValue == 3)
            {
                this.TuningMethod = TuningMethodType.ManualTuning;
            }
            this.OnPropertyChanged("CSSpeedUnit");
            this.OnPropertyChanged("ThrustCommandChangeTimeName");
            this.OnPropertyChanged("ThrustCommandValueName");
            this.OnPropertyChanged("LinearFlag");
        }
        /// <summary>
        /// When parameter 9-0 reads 3, it shows the error on the UI thread through the dispatcher,
        /// waits for the dialog to close, and sets TuningMethod back to ManualTuning. Any other
        /// value leaves the choice unchanged.
        /// </summary>
        private void ChangeTuningMethod()
        {
            if (MotorTypeParametersConfig.DisplayValue == 3)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowDialog(MessageDialog.MessageTypes.Error, Resources.MsgCannotChangeTuningMethodVCM, Application.Current.MainWindow, MessageDialog.DefaultButton.Button1);
                }));
                this.TuningMethod = TuningMethodType.ManualTuning;
            }
        }

        /// <summary>
        /// Re-notifies the values that depend on the amount and the motor type whenever the linear
        /// setup parameter reports a change.
        /// </summary>
        private void UpdatedLinearAutoSetupParameter(LinearAutoSetupParameter param)
        {
            OnPropertyChanged(() => CalcMovement);
            OnPropertyChanged(() => LinearFlag);
            OnPropertyChanged(() => WarningFlag);
        }

        /// <summary>
        /// Goes through the StopPulseConfig setter so its notifications fire. It reads the
        /// amplifier's step-3 object, which is the same one the constructor assigned to
        /// LinearAutoSetupParameter.
        /// </summary>
        private void UpdatedSelectLinearAutoSetupParameter()
        {
            StopPulseConfig = amp.LinearAutoSetupParameterStep3.StopPulseSelect;
        }

        /// <summary>
        /// Change notifications for this value come only from ReceiveScalingEvent.
        /// </summary>
        public bool IsTuning
        {
            get { return amp.IsStep3Tuning; }
        }
    }

}
