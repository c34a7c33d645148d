/*
 * Runs a current measurement on the shared servo amplifier and plots the real and command current
 * it returns against time. The start command checks preconditions, asks the user to confirm, and
 * runs ExecuteMeasuring on a worker thread behind an overlay. After a successful run,
 * ExecuteMeasuringAfter rebuilds the plot from amp.WaveGraphics. GraphLineDataList holds line data
 * in real/command pairs per wave index, GraphYaxisDataList holds the two Y axes shared by every
 * pair, and PlotGraph finds its axes and series by the tag strings these entries carry. Handlers
 * hooked in the constructor re-raise bound properties and recolour axes and lines when the
 * amplifier, parameter or manager state changes.
 */
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using MotorAutoSetup.ViewModel.Items;
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static MotorAutoSetup.Model.LinearAutoSetupParameter;

namespace MotorAutoSetup.ViewModel.Pages
{
    public class Step2GraphPageVm : ViewModelBase
    {
        #region == フィールド ==
        /// <summary>
        /// Minimum time the measuring overlay stays up: a run that returns in 120 ms is padded with
        /// a 380 ms sleep, so the overlay never just flickers.
        /// </summary>
        private const int WaitReadWriteTime = 500; //read/write待ちms
        /// <summary>
        /// Scales raw channel values before plotting, e.g. a channel value of 120 is drawn as 120 ×
        /// 1/60 = 2.0.
        /// </summary>
        private const double GraphChRate = 1.0 / 60.0; // グラフ表示用の換算係数
        private ServoAmp amp;  // サーボアンプ制御クラス
        private bool isOverlay;
        private string overshoot = string.Empty;  // 計測値の動画状態[情報表示]
        #endregion フィールド

        #region == プロパティ ==
        /// <summary>
        /// Single plot that owns every axis and series; lines and axes are added, recoloured and
        /// deleted through it by tag strings.
        /// </summary>
        public CurrentPlotGraph PlotGraph { get; } = new CurrentPlotGraph();
        /// <summary>
        /// The setter raises no notification, so ExecuteMeasuringAfter raises GraphDisplayFlag by
        /// hand after switching it to "Visible".
        /// </summary>
        public string GraphDisplayFlag { get; set; } = "Collapsed";  // 電流モニタ グラフ表示フラグ
        /// <summary>
        /// Entries come in pairs, the real-current entry first and its command-current entry right
        /// after it; several lookups read index + 1 and rely on this order.
        /// </summary>
        private List<CurrentGraphLineData> GraphLineDataList { get; set; } = new List<CurrentGraphLineData>();
        /// <summary>
        /// Holds the two shared Y-axis entries (real, then command) tagged with index -1; it is
        /// filled once by GraphYAxisCreate and never cleared here.
        /// </summary>
        private List<CurrentGraphLineData> GraphYaxisDataList { get; set; } = new List<CurrentGraphLineData>();
        public ParametersConfig MotorTypeParametersConfig { get; set; }  // 原理選択[Pr9.00]
        public LinearAutoSetupParameter LinearAutoSetupParameter { get; set; }
        public bool IsVisibleStartMeasurementButton { get; set; }
        /// <summary>
        /// Computed on each read from the parameter object; UpdatedMotorTypeParametersConfig_Pr9_00
        /// re-raises it when Pr9.00 changes.
        /// </summary>
        public string ThrustCommandChangeTimeName { get { return LinearAutoSetupParameter.ChangeThrustCommandChangeTimeName; } }
        public string Overshoot  // 計測値の動画状態[情報表示]
        {
            get
            {
                return overshoot;
            }
            set
            {
                overshoot = value;
                OnPropertyChanged(() => Overshoot);
            }
        }
        /// <summary>
        /// Reads and writes the shared parameter object directly, so the notification for
        /// LinearAutoSetupParameter is raised as well for bindings that go through it.
        /// </summary>
        public bool WaveTwoPhaseLockValidFlag
        {
            get { return LinearAutoSetupParameter.TwoPhaseLockFlag; }
            set
            {
                LinearAutoSetupParameter.TwoPhaseLockFlag = value;
                OnPropertyChanged(() => LinearAutoSetupParameter);
                OnPropertyChanged(() => WaveTwoPhaseLockValidFlag);
            }
        }
        public bool MechanicalEndCollisionWaveFlag
        {
            get { return LinearAutoSetupParameter.MechanicalEndState; }
            set
            {
                LinearAutoSetupParameter.MechanicalEndState = value;
                OnPropertyChanged(() => LinearAutoSetupParameter);
                OnPropertyChanged(() => MechanicalEndCollisionWaveFlag);
            }
        }
        public bool IsOverlay
        {
            get { return isOverlay;}
            set
            {
                isOverlay = value;
                OnPropertyChanged(() => IsOverlay);
            }
        }
        public StopPulseSelects StopPulseConfig
        {
            get { return LinearAutoSetupParameter.StopPulseSelect; }
            set
            {
                LinearAutoSetupParameter.StopPulseSelect = value;
                OnPropertyChanged(() => LinearAutoSetupParameter);
                OnPropertyChanged(() => StopPulseConfig);
            }
        }
        /// <summary>
        /// False only when the Pr9.00 display value is 3, true for every other value.
        /// MotorTypeParametersConfig stays null until the constructor assigns it, so this must not
        /// be read earlier.
        /// </summary>
        public bool WaveTwoPhaseLockDisplayState
        {
            get
            {
                // 位相推定[Pr9.00]35401.vcm速度感応速度偏差検出
                if (MotorTypeParametersConfig.DisplayValue == 0x03)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Built on every read from the current threshold; UpdatedLinearAutoSetupParameter
        /// re-raises it when the parameter object reports a change.
        /// </summary>
        public string CurrentDifferenceExceedOvershoot
        {
            get
            {
                // "指令と実電流の乖離が{0:0.0}%を超えました。\nグラフを確認してください。"
                return string.Format(Resources.MsgActualCurrentError,
                                    LinearAutoSetupParameter.DetectQvoltageOvershootThreshold);
            }
        }
        /// <summary>
        /// Read live from the amplifier with no cached copy; ReceiveAutoTuningEvent and
        /// ReceiveMeasuringEvent raise the notifications for these two properties.
        /// </summary>
        public bool IsStep2Tuning { get { return amp.IsStep2Tuning; } }
        public bool IsMeasuring { get { return amp.IsMeasuring; } }
        public DelegateCommand StartMeasurementCommand { get; private set; }
        public DelegateCommand StopMeasurementCommand { get; private set; }
        public DelegateCommand ZoomResetCommand { get; private set; }
        #endregion プロパティ

        #region == コンストラクタ(Step2GraphPageVm) ==
        /// <summary>
        /// Takes the amplifier from the manager singleton and shares its parameter object, so edits
        /// made through this page's properties go straight to the amplifier's settings.
        /// </summary>
        public Step2GraphPageVm(bool isVisibleStartMeasurementButton)
        {
            amp = MotorAutoSetupManager.Instance.ServoAmp;
            StartMeasurementCommand = new DelegateCommand(StartMeasurementCommandExecute);
            StopMeasurementCommand = new DelegateCommand(StopMeasurementCommandExecute);
            ZoomResetCommand = new DelegateCommand(ZoomResetCommandExecute);
            LinearAutoSetupParameter = amp.LinearAutoSetupParameterCoCuRsp;
            IsVisibleStartMeasurementButton = isVisibleStartMeasurementButton;
            OnPropertyChanged(() => IsVisibleStartMeasurementButton);
            // Initializes the plot before any event handler is hooked, so no line can be added to
            // an uninitialized plot.
            InitializeGraph();
            // Each handler is removed before it is added, so building this view model again does
            // not subscribe the same method twice to the long-lived amplifier, parameter and
            // manager objects.
            amp.ReceiveAutoTuningEventHandler -= ReceiveAutoTuningEvent;
            amp.ReceiveAutoTuningEventHandler += ReceiveAutoTuningEvent;
            amp.ReceiveMeasuringEventHandler -= ReceiveMeasuringEvent;
            amp.ReceiveMeasuringEventHandler += ReceiveMeasuringEvent;
            // Pr9.00 is taken from the amplifier's parameter table; WaveTwoPhaseLockDisplayState
            // and the start command read its display value.
            MotorTypeParametersConfig = amp.Parameters.GetParameter(9, 0);
            MotorTypeParametersConfig.ParameterValueChangeEventHandler -= this.UpdatedMotorTypeParametersConfig_Pr9_00;
            MotorTypeParametersConfig.ParameterValueChangeEventHandler += this.UpdatedMotorTypeParametersConfig_Pr9_00;
            LinearAutoSetupParameter.LinearAutoSetupParameterChangeEventHandler -= this.UpdatedLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterChangeEventHandler += this.UpdatedLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler -= this.UpdatedSelectLinearAutoSetupParameter;
            LinearAutoSetupParameter.LinearAutoSetupParameterSelectChangeEventHandler += this.UpdatedSelectLinearAutoSetupParameter;

            MotorAutoSetupManager.Instance.LineColorChangeDataEventHandler -= ChangeLineColorEvent;
            MotorAutoSetupManager.Instance.LineColorChangeDataEventHandler += ChangeLineColorEvent;
            MotorAutoSetupManager.Instance.YaxisColorChangeDataEventHandler -= ChangeYAxisColorEvent;
            MotorAutoSetupManager.Instance.YaxisColorChangeDataEventHandler += ChangeYAxisColorEvent;
        }
        #endregion コンストラクタ

        #region == グラフ操作 ==

        /// <summary>
        /// グラフデータの切り替え
        /// </summary>
        public void ChangeGraphData(WaveGraphics waveGraphics)
        {
            // RecreateGraphData removes the old lines even when the new data is empty, so an empty
            // wave leaves a blank plot; the axis range is only recalculated when there is data to
            // fit.
            RecreateGraphData(waveGraphics);
            if (waveGraphics.MeasurementDataList != null && waveGraphics.MeasurementDataList.Count != 0)
            {
                UpdateAxisRange();
            }
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// X軸の範囲更新
        /// </summary>
        public void UpdateAxisRange()
        {
            // Fixes the X axis to [0, longest time in the plot] and derives the zoom limit and
            // tick spacing from that maximum.
            Axis axisX = PlotGraph.GetAxisX();
            if (axisX == null)
            {
                return;
            }
            double xMax = PlotGraph.GetXAxisMax();
            // A maximum that rounds to zero at five decimals leaves the previous absolute bounds
            // in place, so an empty plot does not collapse the axis.
            if (Math.Abs(Math.Round(xMax, 5, MidpointRounding.AwayFromZero)) > 0.00001)
            {
                axisX.AbsoluteMaximum = xMax;
                axisX.AbsoluteMinimum = 0;
            }
            // With AbsoluteMaximum 40 ms: zooming stops at a 0.4 ms span, and major and minor
            // ticks are both 5 ms apart.
            axisX.MinimumRange = axisX.AbsoluteMaximum / 100;
            axisX.MajorStep = axisX.AbsoluteMaximum / 8;
            axisX.MinorStep = axisX.AbsoluteMaximum / 8;
            if (!axisX.IsZoomEnabled)
            {
                axisX.IsZoomEnabled = true;
            }
        }

        /// <summary>
        /// グラフ線データの作成
        /// </summary>
        public void CreateGraph(WaveGraphics waveGraphics)
        {
            // The count is taken before the two entries are added, so count and count + 1 are the
            // indices of the new real and command entries.
            int count = GraphLineDataList.Count;

            var yReal = new CurrentGraphLineData();
            // Each entry carries an axis tag and a line tag, both keyed by the wave index; GetTag
            // later returns them as tag[0] and tag[1].
            yReal.SetTag(CurrentGraphLineData.Code.Yreal, waveGraphics.Index);
            yReal.SetTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index);
            yReal.Title = Resources.YAxisRealCurrent;
            yReal.AxisColor = waveGraphics.RealColor;
            yReal.LineColor = waveGraphics.RealColor;

            var yCommand = new CurrentGraphLineData();
            yCommand.SetTag(CurrentGraphLineData.Code.Ycommand, waveGraphics.Index);
            yCommand.SetTag(CurrentGraphLineData.Code.Lcommand, waveGraphics.Index);
            yCommand.Title = Resources.YAxisCommandCurrent;
            yCommand.AxisColor = waveGraphics.CommandColor;
            yCommand.LineColor = waveGraphics.CommandColor;

            GraphLineDataList.Add(yReal);
            GraphLineDataList.Add(yCommand);
            foreach (var data in waveGraphics.MeasurementDataList)
            {
                // The X value is sample number × sampling cycle, e.g. sample 10 at 0.5 ms is
                // plotted at 5 ms; Ch0 feeds the real line and Ch1 the command line.
                var graphPointReal = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * data.Index, data.Ch0Value * GraphChRate);
                var graphPointCommand = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * data.Index, data.Ch1Value * GraphChRate);
                GraphLineDataList[count].CurrentGraphPointList.Add(graphPointReal);
                GraphLineDataList[count + 1].CurrentGraphPointList.Add(graphPointCommand);
            }
        }

        /// <summary>
        /// グラフ線の追加
        /// </summary>
        public void AddGraphLine(WaveGraphics waveGraphics)
        {
            // Adds one wave's real/command pair to the plot without removing other lines, reusing
            // cached line data for that wave index when it exists.
            if (waveGraphics.MeasurementDataList == null || waveGraphics.MeasurementDataList.Count == 0)
            {
                return;
            }
            CurrentGraphLineData yReal = null, lReal = null;
            // Makes sure the two shared Y axes exist before any line refers to them.
            GraphYAxisCreate(waveGraphics);
            var query = GraphLineDataList.Select((value, index) => new { value, index });
            foreach (var item in query)
            {
                if (item.value.CompTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index))
                {
                    yReal = GraphLineDataList[item.index];
                    // Relies on the pair order: the entry after the matching real-current entry is
                    // its command-current entry.
                    lReal = GraphLineDataList[item.index + 1];
                    break;
                }
            }
            // No cached pair for this wave index, so the line data is built now; CreateGraph
            // appends it, which makes the pair the last two entries.
            if (yReal == null && lReal == null)
            {
                CreateGraph(waveGraphics);
                yReal = GraphLineDataList[GraphLineDataList.Count - 2];
                lReal = GraphLineDataList[GraphLineDataList.Count - 1];
            }

            // Adds the shared Y axes to the plot again before the lines that use them.
            var tag = new string[2];
            foreach (var value in GraphYaxisDataList)
            {
                tag = value.GetTag();
                PlotGraph.AddAxisY(tag[0], value.Title, value.AxisColor);
            }

            tag = yReal.GetTag();
            // A null series means the plot did not add the line; the method then returns without
            // fitting the axis or redrawing.
            var series = PlotGraph.AddLine(tag[0], tag[1], yReal.LineColor, false);
            if (series == null)
            {
                return;
            }
            foreach (var graphPoint in yReal.CurrentGraphPointList)
            {
                ((OxyPlot.Series.DataPointSeries)series).Points.Add(new DataPoint(graphPoint.Time, graphPoint.Value));
            }

            tag = lReal.GetTag();
            series = PlotGraph.AddLine(tag[0], tag[1], lReal.LineColor, false);
            if (series == null)
            {
                return;
            }
            foreach (var graphPoint in lReal.CurrentGraphPointList)
            {
                ((OxyPlot.Series.DataPointSeries)series).Points.Add(new DataPoint(graphPoint.Time, graphPoint.Value));
            }
            // The axis is fitted to the longest line now in the plot, which may belong to a
            // different wave.
            UpdateAxisRange();
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// グラフ線の削除
        /// </summary>
        public void DeleteGraphLine(WaveGraphics waveGraphics)
        {
            // Removes both series of the pair for this wave index from the plot. The entries stay
            // in GraphLineDataList, so a later AddGraphLine for the same index redraws from the
            // cached points.
            var tag = new string[2];
            var query = GraphLineDataList.Select((value, index) => new { value, index });
            foreach (var item in query)
            {
                // Only the first pair found is removed; the next entry is taken as its command
                // line.
                if (item.value.CompTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index))
                {
                    tag = item.value.GetTag();
                    PlotGraph.DeleteLine(tag[0], tag[1]);
                    tag = GraphLineDataList[item.index + 1].GetTag();
                    PlotGraph.DeleteLine(tag[0], tag[1]);
                    break;
                }
            }
            // Redraws even when no pair matched.
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        #endregion グラフ操作

        #region == イベント処理 ==

        /// <summary>
        /// 自動チューニングイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="tuningStatus"></param>
        private void ReceiveAutoTuningEvent(object sender, ServoAmp.TuningStatus tuningStatus)
        {
            // The tuning status is not used; the event only tells bindings to read IsStep2Tuning
            // again.
            OnPropertyChanged(() => IsStep2Tuning);
        }

        /// <summary>
        /// 計測イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="measuringStatus"></param>
        private void ReceiveMeasuringEvent(object sender, ServoAmp.MeasuringStatus measuringStatus)
        {
            // The measuring status is not used; the event only tells bindings to read IsMeasuring
            // again.
            OnPropertyChanged(() => IsMeasuring);
        }

        private void ChangeYAxisColorEvent()
        {
            // The manager supplies one colour per Y axis, in the same order as GraphYaxisDataList;
            // a null result leaves the colours unchanged.
            var chanColors = MotorAutoSetupManager.Instance.GetYAxisColor();
            if (chanColors == null)
            {
                return;
            }
            ChangeYAxisColor(chanColors);
        }

        private void ChangeLineColorEvent()
        {
            // Takes the wave data from the manager; ChangeLineColor then acts only on wave index
            // 0.
            var waveGraphics = MotorAutoSetupManager.Instance.GetColumnWaveData();
            if (waveGraphics != null)
            {
                ChangeLineColor(waveGraphics);
            }
        }

        #endregion イベント処理

        #region == 計測開始/停止 ==

        /// <summary>
        /// 電流モニタ表示ボタン（開始）クリック
        /// </summary>
        private async void StartMeasurementCommandExecute()
        {
            // Runs on the UI thread up to the await. Any check that fails shows an error and
            // returns before the overlay is shown, so nothing has to be undone.
            bool result = false;
            // A non-empty message from the amplifier means measurement cannot start, and that
            // message is shown as the error.
            string msg = amp.MeasurementStartFailedMsg();
            if (msg != string.Empty)
            {
                ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.Error, msg, System.Windows.Application.Current.MainWindow);
                return;
            }

            //停止方法の値設定
            if (StopPulseConfig == StopPulseSelects.Auto)
            {
                // Any stop-pulse value other than Auto is written back as Fixed, so the amplifier
                // only sees one of these two values.
                LinearAutoSetupParameter.StopPulseSelect = StopPulseSelects.Auto;
            }
            else
            {
                LinearAutoSetupParameter.StopPulseSelect = StopPulseSelects.Fixed;
            }

            // 位相推定[Pr9.00]の取得
            ParametersConfig motorType = amp.Parameters.GetParameter(9, 0);

            // 位相推定[Pr9.00]35401.vcm速度感応速度偏差検出 or 本チェックボックスが無効の場合
            if (motorType.DisplayValue == 0x03 || !WaveTwoPhaseLockValidFlag)
            {
                // "ボイスコイルモータの動作中に警告が発生します。\nモータは負荷を接続せずに軸が自由に動く状態にしてください。\nゲインチューニングは実施しません。\nアプリメータの一部のパラメータが以下の通り変更されます。\n\n一軸速度制御、一軸位置制御：速度フィードフォーワード、トルクフィードフォーワードは無効に設定、慣性比は推定値のまま固定\n一軸位置制御：1パルス相当速度は、速度/710000に設定\n調整補助機能：計測中はゲイン設定不可\n%TUNING%を開始しますか？";
                msg = Resources.MsgVCMOperationCaution + "\n" +
                      Resources.MsgMotorNoLoadCaution + "\n" +
                      Resources.MsgNotGainTuning + "\n" +
                      Resources.MsgCheckParameterChange + "\n" +
                      Resources.MsgLinearAutoSetupStart;
                // The two branches differ only in the first caution line; both replace the
                // placeholder with the measurement wording.
                msg = msg.Replace("%TUNING%", Resources.MsgMeasurement);
            }
            else
            {
                // "リニアモータの動作中に警告が発生します。\nモータは負荷を接続せずに軸が自由に動く状態にしてください。\nゲインチューニングは実施しません。\nアプリメータの一部のパラメータが以下の通り変更されます。\n\n一軸速度制御、一軸位置制御：速度フィードフォーワード、トルクフィードフォーワードは無効に設定、慣性比は推定値のまま固定\n一軸位置制御：1パルス相当速度は、速度/710000に設定\n調整補助機能：計測中はゲイン設定不可\n%TUNING%を開始しますか？";
                msg = Resources.MsgLinearMotorOperationCaution + "\n" +
                      Resources.MsgMotorNoLoadCaution + "\n" +
                      Resources.MsgNotGainTuning + "\n" +
                      Resources.MsgCheckParameterChange + "\n" +
                      Resources.MsgLinearAutoSetupStart;
                msg = msg.Replace("%TUNING%", Resources.MsgMeasurement);
            }
            // Any answer other than Yes cancels before a parameter is changed.
            if (ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.Question, msg, System.Windows.Application.Current.MainWindow) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }
            
            // 位相推定[Pr9.00]35401.vcm速度感応速度偏差検出の場合
            if (MotorTypeParametersConfig.DisplayValue == 0x03)
            {
                // APリニアオートセットアップ.[位相推定尺度A系列]のチェックマークを外して以下を実行する
                WaveTwoPhaseLockValidFlag = false;
            }

            // The message is cleared so that it only carries the limit error or, later, the
            // message returned by the measurement.
            msg = string.Empty;
            // 推力指令率[Pr0.13]の取得
            ParametersConfig thrustLimit = amp.Parameters.GetParameter(0, 13);
            // 推力/トルク指令率 > リミット内の対象[Pr0.13]場合
            if (amp.LinearAutoSetupParameterCoCuRsp.CommandCurrentPercentOpeSet > thrustLimit.DisplayValue)
            {
                //% LIMIT %を上回っているため抑制されます。\nグラフ表示範囲は%LIMIT%以下での動作となります。
                msg = Resources.MsgErrorLimitOverCommandCurrent;
                // 位相推定[Pr9.00]の設定値が2以外の場合
                if (motorType.SettingValue != 2) 
                {
                    msg = msg.Replace("%LIMIT%", Resources.MsgThrustLimit);
                }
                else 
                {
                    msg = msg.Replace("%LIMIT%", Resources.MsgTorqueLimit);
                }
                ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.Error, msg, System.Windows.Application.Current.MainWindow);
                return;
            }

            // オーバーレイ表示
            MotorAutoSetupManager.Instance.ShowOverlay(true, Resources.MsgMeasuring);

            // 非同期に実行
            await Task.Run(() =>
            {
                // The start time is taken on the worker thread, so the padding below covers the
                // measurement itself.
                var dt = DateTime.Now;

                // The out parameter writes the msg local captured by the lambda; it is read after
                // the await returns.
                result = ExecuteMeasuring(out msg);

                var t = DateTime.Now - dt;
                // Runs of 500 ms or more get no extra wait.
                if (t.TotalMilliseconds < WaitReadWriteTime)
                {
                    Thread.Sleep(WaitReadWriteTime - (int)t.TotalMilliseconds);
                }
            });
            //オーバーレイ非表示
            MotorAutoSetupManager.Instance.ShowOverlay(false, Resources.MsgMeasuring);

            // 計測結果が[FALSE]の場合は終了する
            if (result == false)
            {
                // A failed run with an empty message ends without a dialog.
                if (msg != string.Empty)
                {
                    ConetUI.MessageDialog.ShowDialog(ConetUI.MessageDialog.MessageTypes.Error, msg, System.Windows.Application.Current.MainWindow);
                }
                return;
            }

            // Runs back on the UI thread after the await, where the plot and bindings can be
            // updated.
            ExecuteMeasuringAfter();
        }

        /// <summary>
        /// 計測実プロセス
        /// </summary>
        /// <returns></returns>
        private bool ExecuteMeasuring(out string msg)
        {
            // Runs on the worker thread: the electrical angle base is computed before the waveform
            // is requested.
            amp.CalcElectricalAnglePulseBase();
            bool result = amp.WaveGraphicResponse(out msg);
            // Clears the stop request set by StopMeasurementCommandExecute once the measurement
            // has returned.
            amp.IsStep2StopMeasuringClick = false;
            return result;
        }

        /// <summary>
        /// 計測後の処理
        /// </summary>
        private void ExecuteMeasuringAfter()
        {
            //計測完了
            GraphDisplayFlag = "Visible";
            OnPropertyChanged(() => GraphDisplayFlag);

            // The new result is stored as wave index 0, the only index ChangeLineColor acts on, so
            // its line tags take that index.
            amp.WaveGraphics.Index = 0;
            RecreateGraphData(amp.WaveGraphics);
            UpdateAxisRange();
            PlotGraph.PlotModel.InvalidatePlot(true);

            // The tuning-result graph is refreshed only when the first column entry is selected.
            var columnWaveData = MotorAutoSetupManager.Instance.ColumnDataSourceList[0];
            if (columnWaveData.IsSelected == true)
            {
                MotorAutoSetupManager.Instance.UpdateTuningResultGraph();
            }
        }

        /// <summary>
        /// 電流モニタ表示ボタン（停止）クリック
        /// </summary>
        private void StopMeasurementCommandExecute()
        {
            // Only sets the amplifier's flag; it neither waits for the task nor hides the overlay.
            amp.IsStep2StopMeasuringClick = true;
        }

        #endregion 計測開始/停止

        /// <summary>
        /// Clears any zoom or pan; the absolute bounds set by UpdateAxisRange still limit the view.
        /// </summary>
        private void ZoomResetCommandExecute()
        {
            // 目盛の初期化
            PlotGraph.PlotModel.ResetAllAxes();
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        private void InitializeGraph()
        {
            PlotGraph.Initialize();
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Colours are matched by position: color[0] goes to the real-current axis and color[1] to
        /// the command-current axis, so the array needs at least as many entries as
        /// GraphYaxisDataList.
        /// </summary>
        private void ChangeYAxisColor(OxyColor[] color)
        {
            var tag = new string[2];
            var query = GraphYaxisDataList.Select((value, index) => new { value, index });
            foreach (var item in query)
            {
                tag = item.value.GetTag();

                PlotGraph.ChangeYAxisColor(tag[0], color[item.index]);
            }
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Only the line pair of wave index 0 is recoloured; other indices and empty waves return
        /// at once.
        /// </summary>
        private void ChangeLineColor(WaveGraphics waveGraphics)
        {
            if (waveGraphics.Index != 0)
            {
                return;
            }
            if (waveGraphics.MeasurementDataList == null || waveGraphics.MeasurementDataList.Count == 0)
            {
                return;
            }
            var tag = new string[2];
            CurrentGraphLineData yReal = null, lReal = null;
            var query = GraphLineDataList.Select((value, index) => new { value, index });
            foreach (var item in query)
            {
                if (item.value.CompTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index))
                {
                    yReal = GraphLineDataList[item.index];
                    lReal = GraphLineDataList[item.index + 1];
                    break;
                }
            }
            // No pair for index 0 exists yet, so there is nothing to recolour.
            if (yReal == null || lReal == null)
            {
                return;
            }

            tag = yReal.GetTag();
            PlotGraph.ChangeLineColor(tag[0], tag[1], waveGraphics.RealColor);
            tag = lReal.GetTag();
            PlotGraph.ChangeLineColor(tag[0], tag[1], waveGraphics.CommandColor);
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// The axes are created once and then shared by every wave; later calls return at once, so
        /// the axis colours come from the first wave that created them.
        /// </summary>
        private void GraphYAxisCreate(WaveGraphics waveGraphics)
        {
            if (GraphYaxisDataList != null && GraphYaxisDataList.Count != 0)
            {
                return;
            }
            var yReal = new CurrentGraphLineData();
            // Index -1 keeps the axis entries apart from the per-wave entries, which use the wave
            // index.
            yReal.SetTag(CurrentGraphLineData.Code.Yreal, -1);
            yReal.SetTag(CurrentGraphLineData.Code.Lreal, -1);
            yReal.Title = Resources.YAxisRealCurrent;
            yReal.AxisColor = waveGraphics.RealColor;
            yReal.LineColor = waveGraphics.RealColor;
            var yCommand = new CurrentGraphLineData();
            yCommand.SetTag(CurrentGraphLineData.Code.Ycommand, -1);
            yCommand.SetTag(CurrentGraphLineData.Code.Lcommand, -1);
            yCommand.Title = Resources.YAxisCommandCurrent;
            yCommand.AxisColor = waveGraphics.CommandColor;
            yCommand.LineColor = waveGraphics.CommandColor;
            GraphYaxisDataList.Add(yReal);
            GraphYaxisDataList.Add(yCommand);
        }

        /// <summary>
        /// Replaces every drawn line with the single pair from this wave. DeleteGraphData reads the
        /// old tags from GraphLineDataList, so it must run before the list is cleared.
        /// </summary>
        private void RecreateGraphData(WaveGraphics waveGraphics)
        {
            DeleteGraphData();

            // Empty data leaves the plot without lines but keeps the old entries in
            // GraphLineDataList.
            if (waveGraphics.MeasurementDataList == null || waveGraphics.MeasurementDataList.Count == 0)
            {
                return;
            }
            // After clearing, the new pair sits at indices 0 and 1, which the point loop below
            // writes to directly.
            GraphLineDataList.Clear();
            GraphYAxisCreate(waveGraphics);

            var yReal = new CurrentGraphLineData();
            yReal.SetTag(CurrentGraphLineData.Code.Yreal, waveGraphics.Index);
            yReal.SetTag(CurrentGraphLineData.Code.Lreal, waveGraphics.Index);
            yReal.Title = Resources.YAxisRealCurrent;
            yReal.AxisColor = waveGraphics.RealColor;
            yReal.LineColor = waveGraphics.RealColor;

            var yCommand = new CurrentGraphLineData();
            yCommand.SetTag(CurrentGraphLineData.Code.Ycommand, waveGraphics.Index);
            yCommand.SetTag(CurrentGraphLineData.Code.Lcommand, waveGraphics.Index);
            yCommand.Title = Resources.YAxisCommandCurrent;
            yCommand.AxisColor = waveGraphics.CommandColor;
            yCommand.LineColor = waveGraphics.CommandColor;

            GraphLineDataList.Add(yReal);
            GraphLineDataList.Add(yCommand);
            foreach (var data in waveGraphics.MeasurementDataList)
            {
                var graphPointReal = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * data.Index, data.Ch0Value * GraphChRate);
                var graphPointCommand = new CurrentGraphPoint(waveGraphics.SamplingCycleMsec * data.Index, data.Ch1Value * GraphChRate);
                GraphLineDataList[0].CurrentGraphPointList.Add(graphPointReal);
                GraphLineDataList[1].CurrentGraphPointList.Add(graphPointCommand);
            }
            // Draws the axes and the new pair and updates the displayed overshoot.
            AddGraphData();
        }

        /// <summary>
        /// Adds the shared Y axes, then draws the first pair whose real line the plot accepts,
        /// together with the entry after it, and stops.
        /// </summary>
        private void AddGraphData()
        {
            var tag = new string[2];
            foreach (var value in GraphYaxisDataList)
            {
                tag = value.GetTag();
                PlotGraph.AddAxisY(tag[0], value.Title, value.AxisColor);
            }
            var query = GraphLineDataList.Select((value, index) => new { value, index });
            foreach (var item in query)
            {
                tag = item.value.GetTag();
                var series = PlotGraph.AddLine(tag[0],
                                               tag[1],
                                               item.value.LineColor, false);
                if (series != null)
                {
                    foreach (var graphPoint in item.value.CurrentGraphPointList)
                    {
                        ((OxyPlot.Series.DataPointSeries)series).Points.Add(new DataPoint(graphPoint.Time, graphPoint.Value));
                    }

                    // The command line is the entry right after the real line, by the pair order.
                    tag = GraphLineDataList[item.index + 1].GetTag();
                    series = PlotGraph.AddLine(tag[0],
                                               tag[1],
                                               GraphLineDataList[item.index + 1].LineColor, false);
                    if (series == null)
                    {
                        return;
                    }
                    foreach (var graphPoint in GraphLineDataList[item.index + 1].CurrentGraphPointList)
                    {
                        ((OxyPlot.Series.DataPointSeries)series).Points.Add(new DataPoint(graphPoint.Time, graphPoint.Value));
                    }
                    // The overshoot text is taken from the amplifier's current wave data, not from
                    // the line data being drawn.
                    Overshoot = amp.WaveGraphics.OvershootValue;
                    break;
                }
            }
        }

        /// <summary>
        /// Removes from the plot every series named in GraphLineDataList; the list itself is left
        /// unchanged.
        /// </summary>
        private void DeleteGraphData()
        {
            var tag = new string[2];
            foreach (var value in GraphLineDataList)
            {
                tag = value.GetTag();
                PlotGraph.DeleteLine(tag[0], tag[1]);
            }
            PlotGraph.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Only the threshold message depends on this event; the changed parameter object is not
        /// read.
        /// </summary>
        private void UpdatedLinearAutoSetupParameter(LinearAutoSetupParameter param)
        {
            OnPropertyChanged(() => CurrentDifferenceExceedOvershoot);
        }

        /// <summary>
        /// Copies the amplifier's values through the property setters so that each setter raises
        /// its notifications for the bound views.
        /// </summary>
        private void UpdatedSelectLinearAutoSetupParameter()
        {
            MechanicalEndCollisionWaveFlag = amp.LinearAutoSetupParameterCoCuRsp.MechanicalEndState;
            StopPulseConfig = amp.LinearAutoSetupParameterCoCuRsp.StopPulseSelect;
            WaveTwoPhaseLockValidFlag = amp.LinearAutoSetupParameterCoCuRsp.TwoPhaseLockFlag;
        }
         
        /// <summary>
        /// Pr9.00 affects the display state, the lock flag's binding and the thrust time label, so
        /// all three are raised again.
        /// </summary>
        private void UpdatedMotorTypeParametersConfig_Pr9_00(ParametersConfig param)
        {
            OnPropertyChanged(() => WaveTwoPhaseLockValidFlag);
            OnPropertyChanged(() => WaveTwoPhaseLockDisplayState);
            // 推力指令変化時間[sec]
            OnPropertyChanged(() => ThrustCommandChangeTimeName);
        }

    }
}
