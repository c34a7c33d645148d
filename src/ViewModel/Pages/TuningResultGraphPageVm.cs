/*
 * Draws real and command current against time for measurement results, and starts a measurement
 * after the user confirms it. The constructor takes the amp from the MotorAutoSetupManager
 * singleton and subscribes to amp, parameter and manager events; the manager events rebuild,
 * extend, recolor or remove plot series. Sample data is first turned into CurrentGraphLineData
 * entries kept in pairs, real current at an even index and command current right after it, and
 * then copied into OxyPlot series through PlotGraph. A measurement runs on a worker task while an
 * overlay is shown, and each dialog or plot change made from that task goes through the
 * application dispatcher.
 */
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using MotorAutoSetup.ViewModel.Items;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static MotorAutoSetup.Model.LinearAutoSetupParameter;
using static MotorAutoSetup.Model.ServoAmp;
using Application = System.Windows.Application;

namespace MotorAutoSetup.ViewModel.Pages
{
    /// <summary>
    /// チューニング結果グラフページビューモデル
    /// </summary>
    public class TuningResultGraphPageVm : ViewModelBase
    {
        #region メンバー定数
        /// <summary>
        /// Minimum time in milliseconds that the measuring overlay stays up;
        /// StartMeasurementCommandExecute sleeps for the remainder when ExecuteMeasuring returns
        /// sooner.
        /// </summary>
        const int WaitReadWriteTime = 500;
        #endregion
        #region メンバー変数

        /// <summary>
        /// モータ制御
        /// </summary>
        private ServoAmp amp;
        private bool isOverlay;
        /// <summary>
        /// Both start true; the setters of the matching properties copy them into
        /// LinearAutoSetupParameter, and StartMeasurementCommandExecute copies them again before
        /// measuring.
        /// </summary>
        private bool mechanicalEndCollisionWaveFlag = true;
        private bool waveTwoPhaseLockValidFlag = true;
        #endregion

        /// <summary>
        /// 現在値チャートモデル
        /// </summary>
        public CurrentPlotGraph PlotGraph { get; } = new CurrentPlotGraph();

        /// <summary>
        /// Line entries kept in pairs, real current at an even index and command current at the
        /// next; AddGraphLine, DeleteGraphLine and ChangeLineColor find a pair by its real-current
        /// tag and take index + 1 for the command line.
        /// </summary>
        private List<CurrentGraphLineData> GraphLineDataList { get; set; } = new List<CurrentGraphLineData>();

        /// <summary>
        /// Y axis definitions, built once by GraphYAxisCreate and added to the plot again each time
        /// lines are added; ChangeYAxisColor maps its color array onto this list by position.
        /// </summary>
        private List<CurrentGraphLineData> GraphYaxisDataList { get; set; } = new List<CurrentGraphLineData>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TuningResultGraphPageVm(bool isVisibleStartMeasurementButton)
        {
            // インスタンス作成などの初期化処理
            amp = MotorAutoSetupManager.Instance.ServoAmp;

            // コマンド設定
            this.StartMeasurementCommand = new DelegateCommand(this.StartMeasurementCommandExecute);
            this.StopMeasurementCommand = new DelegateCommand(this.StopMeasurementCommandExecute);
            this.ZoomResetCommand = new DelegateCommand(this.ZoomResetCommandExecute);

            // The parameter object is taken once here; the flag properties and StopPulseConfig
            // write straight into it, and the two parameter event subscriptions below are made on
            // this instance.
            LinearAutoSetupParameter = amp.LinearAutoSetupParameterCoCuRsp;

            this.IsVisibleStartMeasurementButton = isVisibleStartMeasurementButton;
            // The auto-property raises no notification of its own, so the constructor raises it
            // after the assignment.
            OnPropertyChanged(() => IsVisibleStartMeasurementButton);
            //グラフ設定初期化
            InitializeGraph();

            // 追従時オートチューニングイベント登録
            amp.ReceiveAutoTuningEventHandler -= ReceiveAutoTuningEvent;
            // Each subscription first removes the same handler, so this instance is registered at
            // most once per event.
            amp.ReceiveAutoTuningEventHandler += ReceiveAutoTuningEvent;

            // 計測完了イベント登録
            amp.ReceiveMeasuringEventHandler -= ReceiveMeasuringEvent;
            amp.ReceiveMeasuringEventHandler += ReceiveMeasuringEvent;

            // Parameter change events refresh the overshoot message; selection change events
            // reload the three measurement options from the amp.
            LinearAutoSetupParameter.LinearAutoSetupParameterChangeEventHandler -= UpdatedLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterChangeEventHandler += UpdatedLinearAutoSetupParameter;

            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler -= UpdatedSelectLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler += UpdatedSelectLinearAutoSetupParameter;

            //登録処理
            MotorAutoSetupManager.Instance.ReceiveAddGraphDataEventHandler -= ReceiveAddGraphDataEvent;
            // The manager's graph events carry no arguments; each handler fetches the current wave
            // with GetColumnWaveData, or the colors with GetYAxisColor.
            MotorAutoSetupManager.Instance.ReceiveAddGraphDataEventHandler += ReceiveAddGraphDataEvent;

            MotorAutoSetupManager.Instance.ReceiveChangeGraphDataEventHandler -= ReceiveChangeGraphDataEvent;
            MotorAutoSetupManager.Instance.ReceiveChangeGraphDataEventHandler += ReceiveChangeGraphDataEvent;

            MotorAutoSetupManager.Instance.ReceiveDeleteGraphDataEventHandler -= ReceiveDeleteGraphDataEvent;
            MotorAutoSetupManager.Instance.ReceiveDeleteGraphDataEventHandler += ReceiveDeleteGraphDataEvent;

            MotorAutoSetupManager.Instance.LineColorChangeDataEventHandler -= ChangeLineColorEvent;
            MotorAutoSetupManager.Instance.LineColorChangeDataEventHandler += ChangeLineColorEvent;

            MotorAutoSetupManager.Instance.YaxisColorChangeDataEventHandler -= ChangeYAxisColorEvent;
            MotorAutoSetupManager.Instance.YaxisColorChangeDataEventHandler += ChangeYAxisColorEvent;

            MotorAutoSetupManager.Instance.UpdateGraphDataEventHandler -= UpdateWaveGraphDataEvent;
            MotorAutoSetupManager.Instance.UpdateGraphDataEventHandler += UpdateWaveGraphDataEvent;
        }

        /// <summary>
        /// Replacing this after construction would leave the two parameter event subscriptions on
        /// the object that was read in the constructor.
        /// </summary>
        public LinearAutoSetupParameter LinearAutoSetupParameter { get; set; }

        public bool IsVisibleStartMeasurementButton { get; set; }


        /// <summary>
        /// Writing this also writes TwoPhaseLockFlag on the parameter object, so a change from the
        /// view reaches the amp's parameter set immediately.
        /// </summary>
        public bool WaveTwoPhaseLockValidFlag
        {
            get => waveTwoPhaseLockValidFlag;
            set
            {
                waveTwoPhaseLockValidFlag = value;
                LinearAutoSetupParameter.TwoPhaseLockFlag = waveTwoPhaseLockValidFlag;
                OnPropertyChanged(() => WaveTwoPhaseLockValidFlag);
            }
        }
        /// <summary>
        /// Mirrored into MechanicalEndState in the same way as the two-phase lock flag.
        /// </summary>
        public bool MechanicalEndCollisionWaveFlag
        {
            get => mechanicalEndCollisionWaveFlag;
            set
            {
                mechanicalEndCollisionWaveFlag = value;
                LinearAutoSetupParameter.MechanicalEndState = mechanicalEndCollisionWaveFlag;
                OnPropertyChanged(() => MechanicalEndCollisionWaveFlag);
            }
        }

        public bool IsOverlay
        {
            get => isOverlay;
            set
            {
                isOverlay = value;
                OnPropertyChanged(() => IsOverlay);

            }
        }
        /// <summary>
        /// Has no backing field: reads and writes go to LinearAutoSetupParameter.StopPulseSelect,
        /// and the whole parameter object is also announced as changed so that bindings through it
        /// refresh too.
        /// </summary>
        public StopPulseSelects StopPulseConfig
        {
            get => LinearAutoSetupParameter.StopPulseSelect;
            set
            {
                LinearAutoSetupParameter.StopPulseSelect = value;
                OnPropertyChanged( () => LinearAutoSetupParameter);
                OnPropertyChanged(() => StopPulseConfig);
            }
        }
        /// <summary>
        /// Recomputed on every read from the display value of parameter (9, 0). When it equals VCM,
        /// the getter returns false and also forces WaveTwoPhaseLockValidFlag to false, which
        /// writes TwoPhaseLockFlag, so merely reading this property can change the parameters.
        /// </summary>
        public bool WaveTwoPhaseLockDisplayState
        {
            get 
            {
                if (amp.Parameters.GetParameter(9, 0).DisplayValue == (long)LinearAutoSetupParameter.ControlMethodDirect.VCM)
                {
                    WaveTwoPhaseLockValidFlag = false;
                    OnPropertyChanged(() => WaveTwoPhaseLockValidFlag);
                    return false;
                }
                return true;
            }
            set
            {
                // The state is always computed from Pr9.00, so an assignment only asks the view to
                // read it again.
                OnPropertyChanged(() => WaveTwoPhaseLockDisplayState);
            }
        }
        /// <summary>
        /// Formats MsgActualCurrentError with the current DetectQvoltageOvershootThreshold on each
        /// read; UpdatedLinearAutoSetupParameter raises its change so that the text follows the
        /// threshold.
        /// </summary>
        public  string CurrentDifferenceExceedOvershoot
        {
            get
            {
                return string.Format(Resources.MsgActualCurrentError, LinearAutoSetupParameter.DetectQvoltageOvershootThreshold) ;
            }
        }
        /// <summary>
        /// オートチューニングのフェーズ2中かどうか
        /// </summary>
        public bool IsStep2Tuning => amp.IsStep2Tuning;

        /// <summary>
        /// Read straight from the amp; ReceiveMeasuringEvent raises the notification, because the
        /// amp value changes without this class setting it.
        /// </summary>
        public bool IsMeasuring => amp.IsMeasuring;




        /// <summary>
        /// 測定開始コマンド
        /// </summary>
        public DelegateCommand StartMeasurementCommand { get; private set; } = null;

        /// <summary>
        /// 測定停止コマンド
        /// </summary>
        public DelegateCommand StopMeasurementCommand { get; private set; } = null;

        /// <summary>
        /// グラフズームリセットコマンド
        /// </summary>
        public DelegateCommand ZoomResetCommand { get; private set; } = null;

        /// <summary>
        /// Full redraw for one wave: RecreateGraphData removes the stored series and rebuilds a
        /// single pair, axis limits are recomputed only when there are samples, and the plot is
        /// invalidated in every case, so an empty wave leaves the chart without lines.
        /// </summary>
        public void ChangeGraphData(WaveGraphics waveGraphics)
        {
            //グラフ線作成
            RecreateGraphData(waveGraphics);
            //グラフ軸調整
            if (waveGraphics.MeasurementDataList != null && waveGraphics.MeasurementDataList.Count != 0)
            {
                UpdateAxisRange();
            }
            PlotGraph.PlotModel.InvalidatePlot(updateData: true);
        }

        /// <summary>
        /// Takes the X limit from PlotGraph and derives the zoom range and grid from
        /// AbsoluteMaximum; for example, a maximum of 80 gives AbsoluteMaximum 80, MinimumRange 0.8
        /// and major and minor steps of 10.
        /// </summary>
        public void UpdateAxisRange()
        {
            Axis xaxis = PlotGraph.GetAxisX();
            if (xaxis is null)
            {
                return;
            }

            //メインページであれば使用、先頭近接ページであれば0を使用
            double xmaxNum = PlotGraph.GetXAxisMax();
            // A maximum that rounds to zero at five decimals, or to 0.00001 (such as 0.000012), is
            // not applied; the axis keeps its earlier absolute limits, and the lines below still
            // use them.
            if (Math.Abs(Math.Round(xmaxNum, 5, MidpointRounding.AwayFromZero)) > 0.00001)
            {
                xaxis.AbsoluteMaximum = xmaxNum;
                xaxis.AbsoluteMinimum = 0;
            }
            //plotの拡大を抑止
            xaxis.MinimumRange = xaxis.AbsoluteMaximum / 100;

            xaxis.MajorStep = xaxis.AbsoluteMaximum / 8;
            xaxis.MinorStep = xaxis.AbsoluteMaximum / 8;

            if (!xaxis.IsZoomEnabled)
            {
                //再計測した場合、表示軸拡張してるので再度有効にする
                xaxis.IsZoomEnabled = true;
            }
        }


        //グラフ線をチャートへ作成
        public void CreateGraph(WaveGraphics waveGraphics)
        {
            //インデクサ
            int index = GraphLineDataList.Count;
            //線の作成、X軸はIndex番目で指定

            CurrentGraphLineData LineDataReal = new CurrentGraphLineData();
            // Both tags of each entry carry waveGraphics.Index; CompTag with the Lreal code later
            // uses it to find this pair.
            LineDataReal.SetTag(CurrentGraphLineData.Code.Yreal,waveGraphics.Index);
            LineDataReal.SetTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index);
            LineDataReal.Title = MotorAutoSetup.Properties.Resources.YAxisRealCurrent;
            LineDataReal.AxisColor = waveGraphics.RealColor;
            LineDataReal.LineColor = waveGraphics.RealColor;

            CurrentGraphLineData LineDataCommand = new CurrentGraphLineData();
            LineDataCommand.SetTag(CurrentGraphLineData.Code.Ycommand, waveGraphics.Index);
            LineDataCommand.SetTag(CurrentGraphLineData.Code.Lcommand, waveGraphics.Index);
            LineDataCommand.Title = MotorAutoSetup.Properties.Resources.YAxisCommandCurrent;
            LineDataCommand.AxisColor = waveGraphics.CommandColor;
            LineDataCommand.LineColor = waveGraphics.CommandColor;

            //線に付けるデータ取得
            GraphLineDataList.Add(LineDataReal);
            GraphLineDataList.Add(LineDataCommand);

            // The loop fills the pair just appended: index was read before the two adds, so it
            // points at the real line and index + 1 at the command line.
            foreach (MeasurementData measurementData in waveGraphics.MeasurementDataList)
            {
                //1msに相当する割るNumbers.Itoruは60
                CurrentGraphPoint PointReal = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * measurementData.Index, measurementData.Ch0Value * (1.0 / 60));
                // Both points share one time, the sample index times SamplingCycleMsec, and each
                // value is the channel reading divided by 60; for example, cycle 0.5 and index 10
                // give time 5, and a Ch0Value of 120 gives 2.0 on the real line.
                CurrentGraphPoint PointCommand = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * measurementData.Index, measurementData.Ch1Value * (1.0 / 60));

                //線に値を追加
                GraphLineDataList[index].CurrentGraphPointList.Add(PointReal);
                GraphLineDataList[index+1].CurrentGraphPointList.Add(PointCommand);

            }

        }

        /// <summary>
        /// Adds or redisplays one wave without touching the others. An empty wave does nothing, the
        /// Y axis definitions are made on first use, and a stored pair with the same Index is
        /// reused with its stored points; otherwise CreateGraph appends a new pair.
        /// </summary>
        public void AddGraphLine(WaveGraphics waveGraphics)
        {
            if (waveGraphics.MeasurementDataList == null || waveGraphics.MeasurementDataList.Count == 0)
            {
                return;
            }

            CurrentGraphLineData LineDataReal = null;
            CurrentGraphLineData LineDataCommand = null;
            //Y軸設定
            GraphYAxisCreate(waveGraphics);
            //すでにある線か確認
            foreach (var collect in GraphLineDataList.Select((value, index) => new { value, index }))
            {
                if (collect.value.CompTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index))
                {
                    LineDataReal = GraphLineDataList[collect.index];
                    LineDataCommand = GraphLineDataList[collect.index + 1];
                    break;
                }
            }

            // The lookup above sets both entries together, so both being null means no pair with
            // this Index exists yet.
            if(LineDataReal is null && LineDataCommand is null)
            {
                //無ければ作成
                CreateGraph(waveGraphics);
                // CreateGraph appended the pair last, so it sits at Count - 2 and Count - 1.
                LineDataReal = GraphLineDataList[GraphLineDataList.Count - 2];
                LineDataCommand = GraphLineDataList[GraphLineDataList.Count - 1];
            }
            string[] tag;

            //実行電流
            tag = new string[2];
            // Every Y axis definition is passed to AddAxisY on each call. Each GetTag result
            // replaces the array allocated above, and tag[0] is passed as the axis key, while for
            // lines tag[1] is passed along with it.
            foreach (var lineData in GraphYaxisDataList)
            {
                tag = lineData.GetTag();
                PlotGraph.AddAxisY(tag[0], lineData.Title, lineData.AxisColor);
            }
            tag = LineDataReal.GetTag();
            LineSeries lineSeries = PlotGraph.AddLine(tag[0], tag[1], LineDataReal.LineColor, false);
            // A null series ends the method here, so the command line, the axis update and the
            // redraw are all skipped.
            if (lineSeries is null)
            {
                return;
            }
            foreach (CurrentGraphPoint currentPoint in LineDataReal.CurrentGraphPointList)
            {
                lineSeries.Points.Add(new DataPoint(currentPoint.Time, currentPoint.Value));
            }

            //指令電流
            tag = LineDataCommand.GetTag();
            lineSeries = PlotGraph.AddLine(tag[0], tag[1], LineDataCommand.LineColor, false);
            if (lineSeries is null)
            {
                return;
            }
            foreach (CurrentGraphPoint currentPoint in LineDataCommand.CurrentGraphPointList)
            {
                lineSeries.Points.Add(new DataPoint(currentPoint.Time, currentPoint.Value));
            }

            //軸調整
            UpdateAxisRange();

            PlotGraph.PlotModel.InvalidatePlot(updateData: true);
        }

        /// <summary>
        /// Removes the two plot series of the pair whose real tag matches waveGraphics.Index. The
        /// pair stays in GraphLineDataList with its points, so a later AddGraphLine for the same
        /// Index reuses it; with no match, the method only redraws.
        /// </summary>
        public void DeleteGraphLine(WaveGraphics waveGraphics)
        {
            string[] tag = new string[2];
            foreach (var collect in GraphLineDataList.Select((value, index) => new { value, index }))
            {
                if (collect.value.CompTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index))
                {
                    tag = collect.value.GetTag();
                    PlotGraph.DeleteLine(tag[0], tag[1]);

                    // A pair's command entry sits directly after its real entry.
                    tag = GraphLineDataList[collect.index + 1].GetTag();
                    PlotGraph.DeleteLine(tag[0], tag[1]);
                    break;
                }
            }

            //チャート再描画
            PlotGraph.PlotModel.InvalidatePlot(updateData: true);

        }

        #region event関数

        /// <summary>
        /// 測定用オートチューニング受信イベント
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="tuningStatus">オートチューニング状態</param>
        private void ReceiveAutoTuningEvent(object sender, TuningStatus tuningStatus)
        {
            // Only announces IsStep2Tuning, so bindings read it again from the amp.
            OnPropertyChanged(() => IsStep2Tuning);
            
        }

        /// <summary>
        /// 計測完了イベント受信
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="measuringStatus">計測状態</param>
        private void ReceiveMeasuringEvent(object sender, MeasuringStatus measuringStatus)
        {
            OnPropertyChanged(() => IsMeasuring);
        }


        private void ReceiveAddGraphDataEvent()
        {
            //波形追加
            WaveGraphics waveGraphics = MotorAutoSetupManager.Instance.GetColumnWaveData();
            if (waveGraphics is not null)
            {
                // UpdateAxisRange runs again after this call, so the limits are applied even when
                // AddGraphLine returned early because of an empty wave or a null series.
                AddGraphLine(waveGraphics);
                //グラフ軸調整
                UpdateAxisRange();
            }
        }

        private void ReceiveDeleteGraphDataEvent()
        {
            //波形削除
            WaveGraphics waveGraphics = MotorAutoSetupManager.Instance.GetColumnWaveData();
            if (waveGraphics is not null)
            {
                // After the delete, the axis range is recomputed from PlotGraph's X maximum.
                DeleteGraphLine(waveGraphics);
                //グラフ軸調整
                UpdateAxisRange();

            }
        }

        private void ReceiveChangeGraphDataEvent()
        {
            //全体再描画
            WaveGraphics waveGraphics = MotorAutoSetupManager.Instance.GetColumnWaveData();
            if (waveGraphics is not null)
            {
                // Rebuilds the chart from this single wave, replacing whatever pairs were stored
                // before.
                ChangeGraphData(waveGraphics);
            }
            

        }

        //Y軸色変更
        private void ChangeYAxisColorEvent()
        {
            //色変更
            OxyColor[] color = MotorAutoSetupManager.Instance.GetYAxisColor();
            // A null color array leaves the axes unchanged and the chart is not redrawn.
            if (color is null)
            {
                return;
            }
            // The array is applied by position to the Y axis list: the real axis first, then the
            // command axis.
            ChangeYAxisColor(color);

        }

        //ラインの色変更
        private void ChangeLineColorEvent()
        {
            //色変更
            WaveGraphics waveGraphics = MotorAutoSetupManager.Instance.GetColumnWaveData();
            if (waveGraphics is not null)
            {
                // A wave with no samples, or with no stored pair, is ignored inside
                // ChangeLineColor.
                ChangeLineColor(waveGraphics);
            }

        }

        /// <summary>
        /// パラメータ変更イベント受信
        /// </summary>
        /// <param name="param">変更されたパラメータ</param>
        private void UpdatedLinearAutoSetupParameter(LinearAutoSetupParameter param)
        {
            OnPropertyChanged(() => CurrentDifferenceExceedOvershoot);
        }

        /// <summary>
        /// パラメータ選択変更イベント受信
        /// </summary>
        private void UpdatedSelectLinearAutoSetupParameter()
        {
            // Each assignment goes through the property setter, which writes the value back into
            // LinearAutoSetupParameter and raises the change notification; StopPulseConfig also
            // announces the parameter object.
            MechanicalEndCollisionWaveFlag = amp.LinearAutoSetupParameterCoCuRsp.MechanicalEndState;
            StopPulseConfig = amp.LinearAutoSetupParameterCoCuRsp.StopPulseSelect;
            WaveTwoPhaseLockValidFlag = amp.LinearAutoSetupParameterCoCuRsp.TwoPhaseLockFlag;
        }
        #region コマンド

        /// <summary>
        /// 測定開始コマンド実行
        /// </summary>
        private async void StartMeasurementCommandExecute()
        {
            // A non-empty message from the amp means the measurement cannot start; the message is
            // shown and the method returns before the overlay appears.
            string msg = amp.MeasurementStartFailedMsg();
            if ( msg != string.Empty)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.Normal, msg,
                        Application.Current.MainWindow,
                        ConetUI.MessageDialog.DefaultButton.Focus1, "",
                        ConetUI.MessageDialog.MessageBoxIcon.None, 0);
                }));
                return;
            }

            // The page's current choices are written into the parameter object before the worker
            // task starts.
            LinearAutoSetupParameter.TwoPhaseLockFlag = WaveTwoPhaseLockValidFlag;

            // Any setting other than Auto becomes Fixed.
            if (StopPulseConfig == StopPulseSelects.Auto)
            {
                LinearAutoSetupParameter.StopPulseSelect = StopPulseSelects.Auto;

            }
            else
            {
                LinearAutoSetupParameter.StopPulseSelect = StopPulseSelects.Fixed;
            }

            LinearAutoSetupParameter.MechanicalEndState = MechanicalEndCollisionWaveFlag;

            // The overlay is shown on the calling thread before the task starts and hidden after
            // the task completes, including when the user cancels inside ExecuteMeasuring.
            MotorAutoSetupManager.Instance.ShowOverlay(true, Resources.MsgMeasuring);

            await Task.Run(() =>
            {
                DateTime baseTime = DateTime.Now;

                ExecuteMeasuring();

                TimeSpan span = DateTime.Now - baseTime;

                // Pads the task to WaitReadWriteTime: a run of 120 ms sleeps another 380 ms, and a
                // run of 500 ms or more does not sleep.
                if (span.TotalMilliseconds < WaitReadWriteTime)
                {
                    Thread.Sleep(WaitReadWriteTime - (int)span.TotalMilliseconds);
                }
            });

            MotorAutoSetupManager.Instance.ShowOverlay(false, Resources.MsgMeasuring);
        }

        /// <summary>
        /// Runs on the worker task. It reads the command current setting and parameter (0, 13),
        /// calls CalcElectricalAnglePulseBase, asks for confirmation, checks the limit, and then
        /// resets the wave index and redraws from amp.WaveGraphics. Each dialog goes through
        /// Dispatcher.Invoke, which blocks this thread until the dialog closes.
        /// </summary>
        private void ExecuteMeasuring()
        {
            int commandCurrentPercentOpeSet = amp.LinearAutoSetupParameterCoCuRsp.CommandCurrentPercentOpeSet;

            ParametersConfig Limit = amp.Parameters.GetParameter(0, 13);
            // This call comes before the confirmation dialog, so it runs even when the user then
            // cancels.
            amp.CalcElectricalAnglePulseBase();

            ParametersConfig ControlMethod = amp.Parameters.GetParameter(9, 0);
            string msg = string.Empty;
            MessageBoxResult result = MessageBoxResult.No;
            // The VCM caution is used when parameter (9, 0) shows VCM or two-phase lock is off;
            // otherwise the linear motor caution is used. Both messages replace %TUNING% with the
            // measurement wording.
            if ((ControlMethod.DisplayValue == (long)LinearAutoSetupParameter.ControlMethodDirect.VCM) || !WaveTwoPhaseLockValidFlag)
            {
                msg = MotorAutoSetup.Properties.Resources.MsgVCMOperationCaution + "\n"
                    + MotorAutoSetup.Properties.Resources.MsgMotorNoLoadCaution + "\n"
                    + MotorAutoSetup.Properties.Resources.MsgNotGainTuning + "\n"
                    + MotorAutoSetup.Properties.Resources.MsgLinearAutoSetupStart;
                msg = msg.Replace("%TUNING%", MotorAutoSetup.Properties.Resources.MsgMeasurement);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    //確認ダイアログ表示
                    result = ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.OkCancel, msg,
                                                                Application.Current.MainWindow,
                                                              ConetUI.MessageDialog.DefaultButton.Focus1, "",
                                                              ConetUI.MessageDialog.MessageBoxIcon.None, 0);

                }));


            }
            else
            {
                msg = MotorAutoSetup.Properties.Resources.MsgLinearMotorOperationCaution + "\n"
                + MotorAutoSetup.Properties.Resources.MsgMotorNoLoadCaution + "\n"
                + MotorAutoSetup.Properties.Resources.MsgNotGainTuning + "\n"
                + MotorAutoSetup.Properties.Resources.MsgLinearAutoSetupStart;
                msg = msg.Replace("%TUNING%", MotorAutoSetup.Properties.Resources.MsgMeasurement);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    result = ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.OkCancel, msg,
                                                                Application.Current.MainWindow,
                                                              ConetUI.MessageDialog.DefaultButton.Focus1, "",
                                                              ConetUI.MessageDialog.MessageBoxIcon.None, 0);

                }));

            }
            // result starts as No and is set inside the synchronous Invoke; any value other than
            // Yes ends the method without measuring.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            //リミットオーバーにて計測できない場合がある
            if (commandCurrentPercentOpeSet> Limit.DisplayValue)
            {
                // Stops when the command current setting exceeds the display value of parameter
                // (0, 13), for example 120 against 100. A setting value of 2 for parameter (9, 0)
                // selects the torque limit wording, and any other value selects the thrust limit
                // wording.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    msg =  MotorAutoSetup.Properties.Resources.MsgErrorLimitOverCommandCurrent;
                    if (amp.Parameters.GetParameter(9, 0).SettingValue != 2)
                    {
                        msg = msg.Replace("%LIMIT%", MotorAutoSetup.Properties.Resources.MsgThrustLimit);
                    }
                    else
                    {
                        msg = msg.Replace("%LIMIT%", MotorAutoSetup.Properties.Resources.MsgTorqueLimit);
                    }
                    ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.Normal, msg,
                        Application.Current.MainWindow,
                        ConetUI.MessageDialog.DefaultButton.Focus1, "",
                        ConetUI.MessageDialog.MessageBoxIcon.None, 0);
                }));
                return;

            }
            // With Index 0, RecreateGraphData tags its single pair with 0.
            amp.WaveGraphics.Index = 0;
            // Plot and list changes go through the dispatcher, on the thread the graph events use.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                RecreateGraphData(amp.WaveGraphics);
                //グラフ軸調整
                UpdateAxisRange();
                PlotGraph.PlotModel.InvalidatePlot(updateData: true);
            }));
            return;
        }

        private void UpdateWaveGraphDataEvent()
        {
            // The same rebuild as at the end of ExecuteMeasuring, but run on whichever thread
            // raises the manager event, without the dispatcher.
            amp.WaveGraphics.Index = 0;
            RecreateGraphData(amp.WaveGraphics);
            //グラフ軸調整
            UpdateAxisRange();
            PlotGraph.PlotModel.InvalidatePlot(updateData: true);
        }

        //計測停止ボタンクリック
        private void StopMeasurementCommandExecute()
        {
            // Only sets the flag on the amp; this method neither waits for the measurement to stop
            // nor changes the graph.
            amp.IsStep2StopMeasuringClick = true;
        }

        /// <summary>
        /// ResetAllAxes clears the zoom, and UpdateAxisRange then applies the absolute limits and
        /// steps again before the redraw.
        /// </summary>
        private void ZoomResetCommandExecute()
        {
            //グラフのズームリセット
            PlotGraph.PlotModel.ResetAllAxes();
            //軸調整
            UpdateAxisRange();
            PlotGraph.PlotModel.InvalidatePlot(updateData: true);
        }
        #endregion
        #endregion

        #region private関数
        /// <summary>
        /// グラフ初期化処理
        /// </summary>
        private void InitializeGraph()
        {
            //グラフ初期化
            PlotGraph.Initialize();
            // Runs from the constructor before any event subscription, so no lines or axes from
            // this class exist yet.
            PlotGraph.PlotModel.InvalidatePlot(updateData: true);

        }

        /// <summary>
        /// Y軸色修正
        /// </summary>
        private void ChangeYAxisColor(OxyColor[] color)
        {
            //新しく作る必要はないため変更のみ
            //色情報の取得
            string[] tag = new string[2];
            // color must have at least as many entries as GraphYaxisDataList, which holds two once
            // any wave has been added; with an empty list, only the redraw happens.
            foreach (var collect in GraphYaxisDataList.Select((value, index) => new { value, index }))
            {
                tag = collect.value.GetTag();
                PlotGraph.ChangeYAxisColor(tag[0], color[collect.index]);
            }

            PlotGraph.PlotModel.InvalidatePlot(updateData: true);

        }

        /// <summary>
        /// Lineの色を修正
        /// </summary>
        /// <param name="waveGraphics"></param>
        private void ChangeLineColor(WaveGraphics waveGraphics)
        {
            // An empty wave is skipped before the lookup, and a wave whose pair is not stored is
            // skipped after it.
            if (waveGraphics.MeasurementDataList == null || waveGraphics.MeasurementDataList.Count == 0)
            {
                return;
            }

            string[] tag;
            CurrentGraphLineData LineDataReal = null;
            CurrentGraphLineData LineDataCommand = null;
            foreach (var collect in GraphLineDataList.Select((value, index) => new { value, index }))
            {
                if (collect.value.CompTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index))
                {
                    LineDataReal = GraphLineDataList[collect.index];
                    LineDataCommand = GraphLineDataList[collect.index + 1];
                    break;
                }
            }
            if(LineDataReal is null || LineDataCommand is null)
            {
                return;
            }

            //実
            tag = LineDataReal.GetTag();
            // The new colors come from waveGraphics and are applied to the plot series by tag,
            // real first and then command.
            PlotGraph.ChangeLineColor(tag[0], tag[1], waveGraphics.RealColor);

            //指令
            tag = LineDataCommand.GetTag();
            PlotGraph.ChangeLineColor(tag[0], tag[1], waveGraphics.CommandColor);


            PlotGraph.PlotModel.InvalidatePlot(updateData: true);
        }

        //初回用Y軸の取得
        private void GraphYAxisCreate(WaveGraphics waveGraphics)
        {
            // Builds the axis pair only once; later calls return, so the colors stored here stay
            // those of the first wave, and ChangeYAxisColor recolors the plot axes.
            if (GraphYaxisDataList is not null && GraphYaxisDataList.Count != 0)
            {
                return;
            }
            //追加線のタグ保存
            //現在電流
            CurrentGraphLineData YAxisReal = new CurrentGraphLineData();
            YAxisReal.SetTag(CurrentGraphLineData.Code.Yreal, -1);
            YAxisReal.SetTag(CurrentGraphLineData.Code.Lreal, -1);
            YAxisReal.Title = MotorAutoSetup.Properties.Resources.YAxisRealCurrent;
            YAxisReal.AxisColor = waveGraphics.RealColor;
            YAxisReal.LineColor = waveGraphics.RealColor;

            CurrentGraphLineData YAxisCommand = new CurrentGraphLineData();
            YAxisCommand.SetTag(CurrentGraphLineData.Code.Ycommand, -1);
            YAxisCommand.SetTag(CurrentGraphLineData.Code.Lcommand, -1);
            YAxisCommand.Title = MotorAutoSetup.Properties.Resources.YAxisCommandCurrent;
            YAxisCommand.AxisColor = waveGraphics.CommandColor;
            YAxisCommand.LineColor = waveGraphics.CommandColor;

            // Real axis first, command axis second; ChangeYAxisColor relies on this order for its
            // color array.
            GraphYaxisDataList.Add(YAxisReal);
            GraphYaxisDataList.Add(YAxisCommand);
        }


        /// <summary>
        /// グラフ線の再作成
        /// </summary>
        /// <param name="waveGraphics">グラフ情報</param>
        private void RecreateGraphData(WaveGraphics waveGraphics)
        {
            //ないものはつくらない
            DeleteGraphData();

            // DeleteGraphData has already removed the series of every stored entry; for an empty
            // wave the list is left as it was, and the chart shows no lines.
            if (waveGraphics.MeasurementDataList == null || waveGraphics.MeasurementDataList.Count == 0)
            {
                return;
            }

            //リストクリア
            GraphLineDataList.Clear();

            //Y軸設定
            GraphYAxisCreate(waveGraphics);

            //グラフ線作成
            //実電流
            CurrentGraphLineData LineDataReal = new CurrentGraphLineData();
            LineDataReal.SetTag(CurrentGraphLineData.Code.Yreal, waveGraphics.Index);
            LineDataReal.SetTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index);
            LineDataReal.Title = MotorAutoSetup.Properties.Resources.YAxisRealCurrent;
            LineDataReal.AxisColor = waveGraphics.RealColor;
            LineDataReal.LineColor = waveGraphics.RealColor;

            CurrentGraphLineData LineDataCommand = new CurrentGraphLineData();
            LineDataCommand.SetTag(CurrentGraphLineData.Code.Ycommand, waveGraphics.Index);
            LineDataCommand.SetTag(CurrentGraphLineData.Code.Lcommand, waveGraphics.Index);
            LineDataCommand.Title = MotorAutoSetup.Properties.Resources.YAxisCommandCurrent;
            LineDataCommand.AxisColor = waveGraphics.CommandColor;
            LineDataCommand.LineColor = waveGraphics.CommandColor;

            //線に付けるデータ取得
            GraphLineDataList.Add(LineDataReal);
            GraphLineDataList.Add(LineDataCommand);

            // After the clear, the new pair always sits at positions 0 and 1, so the loop writes
            // to those fixed indexes.
            foreach (MeasurementData measurementData in waveGraphics.MeasurementDataList)
            {
                //1msに相当する割るNumbers.Itoruは60
                CurrentGraphPoint PointReal = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * measurementData.Index, measurementData.Ch0Value * (1.0 / 60));
                // Same scaling as in CreateGraph: the sample index times SamplingCycleMsec gives
                // the time, and the channel value divided by 60 gives the point value.
                CurrentGraphPoint PointCommand = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * measurementData.Index, measurementData.Ch1Value * (1.0 / 60));

                //線に値を追加
                GraphLineDataList[0].CurrentGraphPointList.Add(PointReal);
                GraphLineDataList[1].CurrentGraphPointList.Add(PointCommand);

            }
            //グラフ作成
            AddGraphData();
        }

        /// <summary>
        /// グラフ線の再作成(単体)
        /// </summary>
        private void AddGraphData()
        {
            // Adds every Y axis definition again, then draws the first entry for which AddLine
            // returns a series, together with the entry after it, and returns; with the list as
            // RecreateGraphData leaves it, that is the pair at positions 0 and 1.
            string[] tag = new string[2];
            foreach (var lineData in GraphYaxisDataList)
            {
                tag = lineData.GetTag();
                PlotGraph.AddAxisY(tag[0], lineData.Title, lineData.AxisColor);
            }

            foreach (var value in GraphLineDataList.Select((value, index) => new { value, index }))
            {
                tag = value.value.GetTag();
                LineSeries lineSeries = PlotGraph.AddLine(tag[0], tag[1], value.value.LineColor, false);
                // When AddLine returns null, this entry is skipped and the loop moves on to the
                // next one.
                if (lineSeries is not null)
                {
                    foreach (CurrentGraphPoint currentPoint in value.value.CurrentGraphPointList)
                    {
                        lineSeries.Points.Add(new DataPoint(currentPoint.Time, currentPoint.Value));
                    }


                    tag = GraphLineDataList[value.index+1].GetTag();
                    lineSeries = PlotGraph.AddLine(tag[0], tag[1], GraphLineDataList[value.index + 1].LineColor, false);
                    if (lineSeries is null)
                    {
                        // A null command series stops the method with only the real line drawn.
                        return;
                    }
                    foreach (CurrentGraphPoint currentPoint in GraphLineDataList[value.index + 1].CurrentGraphPointList)
                    {
                        lineSeries.Points.Add(new DataPoint(currentPoint.Time, currentPoint.Value));
                    }
                    // Returns after one pair, so no entry beyond the first drawn pair is added
                    // here.
                    return;
                }
            }
        }

        /// <summary>
        /// グラフ線削除
        /// </summary>
        private void DeleteGraphData()
        {
            // Removes the series for every stored entry but leaves GraphLineDataList unchanged;
            // RecreateGraphData clears the list afterwards when the wave has samples.
            string[] tag = new string[2];
            foreach (var lineData in GraphLineDataList)
            {
                tag = lineData.GetTag();
                PlotGraph.DeleteLine(tag[0],tag[1]);
            }
            //チャート再描画
            PlotGraph.PlotModel.InvalidatePlot(updateData: true);
        }
        #endregion

    }
}
