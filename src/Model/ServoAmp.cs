/*
 * Drives one servo amplifier through the shared connection. It loads the parameter definitions
 * embedded in the assembly, copies the amplifier's RAM values into them, sends edits and writes
 * selected values to EEPROM. Each of the three run methods drives one or two amplifier procedures
 * through a polling loop with its own settings set and stop flag, and raises its Start event after
 * setting its busy flag and its End event in finally after clearing it. Step2 tuning also turns
 * read samples into a frequency response and sends the resulting current gains. The Pr9.00 motor
 * type drives the wording of all three sets, the pulse-base formula and the choice of Q-voltage
 * detection mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Conet.Manager;
using MotorAutoSetup.Properties;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// サーボアンプ（パラメータとリニアオートセットアップの実行）
    /// </summary>
    public class ServoAmp
    {
        #region 定数

        /// <summary>実行中のポーリング間隔 [ms]</summary>
        private const int PollInterval = 10;

        /// <summary>計測波形のサンプル数</summary>
        private const int WaveSampleCount = 800;

        /// <summary>FFT結果の平均処理の前後サンプル数</summary>
        private const int SmoothingNum = 2;

        #endregion

        #region デリゲート・列挙体

        public delegate void ReceiveAutoTuningEvent(object sender, TuningStatus status);

        public delegate void ReceiveMeasuringEvent(object sender, MeasuringStatus status);

        public delegate void ReceiveScalingEvent(object sender, ScalingStatus status);

        /// <summary>電流ループオートチューニングの状態</summary>
        public enum TuningStatus
        {
            Start,
            End,
        }

        /// <summary>電流計測の状態</summary>
        public enum MeasuringStatus
        {
            Start,
            End,
        }

        /// <summary>スケール方向推定の状態</summary>
        public enum ScalingStatus
        {
            Start,
            End,
        }

        #endregion

        #region メンバー変数

        /// <summary>
        /// The same singleton the host connects and disconnects, so IsConnected is read afresh at
        /// every check.
        /// </summary>
        private readonly AmpConnection link = AmpConnection.Instance;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// パラメータ定義を読み込み、接続中ならアンプの値を読み出す
        /// </summary>
        public ServoAmp()
        {
            // Parameters is created once and handed to DifferenceParameters, so both work on the
            // same table.
            Parameters = LoadParameterDefinitions();
            DifferenceParameters = new DifferenceParameters(Parameters);
            // When not connected, the parameters keep their definition values and AmpData stays
            // empty until ReadParameters succeeds.
            if (link.IsConnected)
            {
                ReadParameters();
            }
        }

        #endregion

        #region イベント

        public event ReceiveAutoTuningEvent ReceiveAutoTuningEventHandler;

        public event ReceiveMeasuringEvent ReceiveMeasuringEventHandler;

        public event ReceiveScalingEvent ReceiveScalingEventHandler;

        #endregion

        #region プロパティ

        public Parameters Parameters { get; }

        public DifferenceParameters DifferenceParameters { get; }

        /// <summary>
        /// Replaced rather than edited by ReadParameters, so a reference taken earlier keeps the
        /// old product number and codes.
        /// </summary>
        public AmpData AmpData { get; private set; } = new AmpData();

        public WaveGraphics WaveGraphics { get; } = new WaveGraphics();

        /// <summary>
        /// Step2 feeds AutoTuningResponse, CoCuRsp feeds WaveGraphicResponse and Step3 feeds
        /// ScaleDirectionResponse.
        /// </summary>
        public LinearAutoSetupParameter LinearAutoSetupParameterStep2 { get; } = new LinearAutoSetupParameter();

        public LinearAutoSetupParameter LinearAutoSetupParameterCoCuRsp { get; } = new LinearAutoSetupParameter();

        public LinearAutoSetupParameter LinearAutoSetupParameterStep3 { get; } = new LinearAutoSetupParameter();

        /// <summary>
        /// True only while its response method runs; StartFailedMsg refuses a new run while any of
        /// the three is set.
        /// </summary>
        public bool IsStep2Tuning { get; private set; }

        public bool IsMeasuring { get; private set; }

        public bool IsStep3Tuning { get; private set; }

        /// <summary>
        /// Read at every poll but never cleared in this class, so a flag left true stops the next
        /// run of that step at its first poll.
        /// </summary>
        public bool IsStep2StopTuningClick { get; set; }

        public bool IsStep2StopMeasuringClick { get; set; }

        public bool IsStep3StopTuningClick { get; set; }

        /// <summary>
        /// モータタイプ(Pr9.00)が選択されているか
        /// </summary>
        public bool MotorTypeSelected => Parameters.GetParameter(9, 0).DisplayValue != 0;

        /// <summary>
        /// いずれかの組の指令電流が推力リミット(Pr0.13)を超えているか
        /// </summary>
        public bool IsOverThrustLimit => LinearAutoSetupParameters().Any(p => p.CommandCurrentPercentOpeSet > Parameters.GetParameter(0, 13).DisplayValue);

        /// <summary>
        /// Step3のCS変化量が範囲外か
        /// </summary>
        public bool IsMoveValueOutOfRange => LinearAutoSetupParameterStep3.AmountOfCSChange < LinearAutoSetupParameter.AmountOfCSChangeMin
            || LinearAutoSetupParameterStep3.AmountOfCSChange > LinearAutoSetupParameter.AmountOfCSChangeMax;

        #endregion

        #region パラメータ

        /// <summary>
        /// パラメータ定義ファイルを読み込む
        /// </summary>
        internal static Parameters LoadParameterDefinitions()
        {
            var parameters = new Parameters();
            XDocument doc;
            // Each call builds a new table; MASFileIO calls this too, so a loaded file never
            // shares parameter objects with this instance. The resource name must match the
            // manifest resource name exactly.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ParameterDefinitions.xml"))
            {
                doc = XDocument.Load(stream);
            }
            foreach (var e in doc.Root.Elements("Parameter"))
            {
                // Assort, No, Value, Max, Min and Attrib use required casts that throw when the
                // attribute is missing. Missing optional values fall back: Unit to empty,
                // IncreaseValue to 1 and DecimalPlaces to 0.
                var param = new ParametersConfig(
                    (int)e.Attribute("Assort"), (int)e.Attribute("No"), (string)e.Attribute("Name"),
                    Enum.Parse<ParametersConfig.InputTypes>((string)e.Attribute("InputType")), (string)e.Attribute("Unit") ?? string.Empty,
                    (long)e.Attribute("Value"), (long)e.Attribute("Max"), (long)e.Attribute("Min"),
                    ((string)e.Attribute("Items"))?.Split(','), (double?)e.Attribute("IncreaseValue") ?? 1, (int?)e.Attribute("DecimalPlaces") ?? 0,
                    (long)e.Attribute("Attrib"));
                var parts = e.Elements("Parts").Select(p => new ConvertibleParameterParts
                {
                    Name = (string)p.Attribute("Name"),
                    Unit = (string)p.Attribute("Unit"),
                    IncreaseValue = (double)p.Attribute("IncreaseValue"),
                    DecimalPlaces = (int)p.Attribute("DecimalPlaces"),
                }).ToList();
                // A parameter with Parts children becomes convertible, with its parts kept in file
                // order.
                if (parts.Count == 0)
                {
                    parameters.SetParameters(param);
                }
                else
                {
                    parameters.SetConvertibleParameter(param, parts, ConvertibleParameter.ConvertibleType.MotorType);
                }
            }
            // Runs after the loop, so Pr9.00 exists wherever it appears in the file; convertible
            // parameters then show the parts for its initial value.
            parameters.ChangeShowTypeForConvertibleParameters(parameters.GetParameter(9, 0));
            return parameters;
        }

        /// <summary>
        /// 接続状態を取得する
        /// </summary>
        public AmpState GetAmpState()
        {
            return link.IsConnected ? AmpState.Ready : AmpState.Disconnected;
        }

        /// <summary>
        /// アンプの全パラメータを設定値・表示値に読み出す
        /// </summary>
        public bool ReadParameters()
        {
            if (!link.IsConnected)
            {
                return false;
            }
            // AmpData is replaced before any parameter is read. A failure partway therefore leaves
            // the new amplifier data with only the earlier parameters refreshed.
            AmpData = new AmpData { ProductNo = link.ProductNumber, InputVoltage = link.InputVoltageCode, CarrierFrequency = link.CarrierFrequencyCode };
            foreach (var param in Parameters.GetAllParameter())
            {
                if (!ReadParameter(param))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 表示値をアンプのRAMへ送信し、成功したものは設定値に反映する
        /// </summary>
        public bool SendParameters(List<ParametersConfig> parameters)
        {
            foreach (var param in parameters)
            {
                // Stops at the first failed write. The parameters before it are already written
                // and marked as sent, so a retry through the difference list covers only the rest.
                if (!link.WriteRam(param.Assort, param.No, param.DisplayValue))
                {
                    return false;
                }
                param.SettingValue = param.DisplayValue;
            }
            return true;
        }

        /// <summary>
        /// EEPROM差分一覧で選択されたパラメータをEEPROMへ書き込む
        /// </summary>
        public bool WriteParameters()
        {
            // Only selected entries are written, and WriteEeprom receives just Assort and No, with
            // no value.
            var targets = DifferenceParameters.EepDifferenceParameterList.Where(x => x.IsSelected).ToList();
            // Cleared before the loop so that the flag describes this write alone. It stays true
            // if any written parameter carries the reboot bit, even when a later write fails.
            DifferenceParameters.RebootFlag = false;
            foreach (var diff in targets)
            {
                if (!link.WriteEeprom(diff.Assort, diff.No))
                {
                    return false;
                }
                if ((Parameters.GetParameter(diff.Assort, diff.No).Attrib & DifferenceParameters.AttribReboot) != 0)
                {
                    DifferenceParameters.RebootFlag = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Pr9.00の変更でリニアオートセットアップの名称を切り替えるイベントを登録する
        /// </summary>
        public void SetMotorTypeEvent()
        {
            var motorType = Parameters.GetParameter(9, 0);
            // Removing the handler first keeps exactly one subscription however often this runs;
            // the direct call then brings all three sets in line with the current value.
            motorType.ParameterValueChangeEventHandler -= ChangeMotorType;
            motorType.ParameterValueChangeEventHandler += ChangeMotorType;
            ChangeMotorType(motorType);
        }

        /// <summary>
        /// Pr9.00の変更イベントを解除する
        /// </summary>
        public void ClrMotorTypeEvent()
        {
            Parameters.GetParameter(9, 0).ParameterValueChangeEventHandler -= ChangeMotorType;
        }

        /// <summary>
        /// リニアオートセットアップの設定を初期値に戻す
        /// </summary>
        public void InitLinearAutoSetupParameter()
        {
            foreach (var set in LinearAutoSetupParameters())
            {
                // Copying a fresh instance restores the defaults and raises the change events,
                // while each set keeps its motor type and pulse base.
                set.CopyLinearAutoSetupParameter(new LinearAutoSetupParameter());
            }
        }

        /// <summary>
        /// 電気角1周期あたりのパルス数を計算し、各組に設定する
        /// </summary>
        public void CalcElectricalAnglePulseBase()
        {
            // Examples: a linear motor with pitch 3000 and resolution 1000 gives 3000 * 10000 /
            // 1000 = 30000. A rotary motor with 10000 and 4 gives 2500, and 10001 also gives 2500
            // because integer division drops the remainder.
            long resolution = Parameters.GetParameter(9, 1).DisplayValue;
            long pitch = Parameters.GetParameter(9, 2).DisplayValue;
            long pulseBase;
            if (pitch == 0)
            {
                // No pole pitch: the pulses per magnetic pole are given directly.
                pulseBase = Parameters.GetParameter(9, 30).DisplayValue;
            }
            else if (Parameters.GetParameter(9, 0).DisplayValue == (long)ConvertibleParameter.MotorType.Rotary)
            {
                // Rotary: pulses per revolution divided by the pole pairs.
                pulseBase = resolution / pitch;
            }
            else
            {
                // Linear and VCM: pole pitch [0.01 mm] over the scale resolution [nm].
                pulseBase = resolution == 0 ? 0 : pitch * 10000 / resolution;
            }
            foreach (var set in LinearAutoSetupParameters())
            {
                // Setting this raises no change event; the value travels as the last entry of each
                // auto setup frame.
                set.ElectricalAnglePulseBase = pulseBase;
            }
        }

        #endregion

        #region リニアオートセットアップ

        /// <summary>
        /// リニアオートセットアップの1フレームを送受信する
        /// </summary>
        public bool ExeLinearAutoSetup(LinearAutoSetupData data)
        {
            // On failure the data keeps its previous status and codes, because the reply is
            // applied only after a successful exchange.
            if (!link.LinearAutoSetup(data.GetSendFrame(), out int[] response))
            {
                return false;
            }
            data.SetReceiveFrame(response);
            return true;
        }

        /// <summary>
        /// 計測を開始できない理由（開始できる場合は空文字）
        /// </summary>
        public string MeasurementStartFailedMsg()
        {
            return StartFailedMsg();
        }

        /// <summary>
        /// スケール方向推定を開始できない理由（開始できる場合は空文字）
        /// </summary>
        public string ScalingStartFailedMsg()
        {
            return StartFailedMsg();
        }

        /// <summary>
        /// Step2の電流計測（二相拘束とQ電圧検出）を行い、波形を読み出す
        /// </summary>
        public bool WaveGraphicResponse(out string msg)
        {
            // Set before the Start event, so handlers already see the measurement as running.
            IsMeasuring = true;
            ReceiveMeasuringEventHandler?.Invoke(this, MeasuringStatus.Start);
            try
            {
                var set = LinearAutoSetupParameterCoCuRsp;
                // Two-phase lock runs only when the CoCuRsp set enables it; Q-voltage detection
                // then always follows, with the same set and stop flag.
                if (set.TwoPhaseLockFlag)
                {
                    // Each step gets a new LinearAutoSetup, so no status carries over from an
                    // earlier step.
                    var lockRun = new LinearAutoSetup();
                    if (!RunLinearAutoSetup(lockRun, lockRun.TwoPhaseLock, set, () => IsStep2StopMeasuringClick, out msg))
                    {
                        return false;
                    }
                }
                if (!DetectQvoltage(set, () => IsStep2StopMeasuringClick, out msg, out _))
                {
                    return false;
                }
                // 800 samples per channel are requested after detection; both arrays must hold at
                // least that many for the list below.
                if (!link.ReadWaveform(WaveSampleCount, out double[] ch0, out double[] ch1))
                {
                    msg = Resources.ConnectFailedWriteEeprom;
                    return false;
                }
                // Time, samples and status are written only after a successful read, so a failed
                // measurement leaves the previous waveform in place.
                WaveGraphics.MeasurementTime = DateTime.Now;
                WaveGraphics.MeasurementDataList = Enumerable.Range(0, WaveSampleCount)
                    .Select(i => new MeasurementData { Index = i, Ch0Value = ch0[i], Ch1Value = ch1[i] }).ToList();
                WaveGraphics.NowStatus = WaveGraphics.Status.Success;
                return true;
            }
            finally
            {
                IsMeasuring = false;
                ReceiveMeasuringEventHandler?.Invoke(this, MeasuringStatus.End);
            }
        }

        /// <summary>
        /// Step3のスケール方向推定を行い、成功したらPr3.26とPr9.21を読み出す
        /// </summary>
        public bool ScaleDirectionResponse(out string msg)
        {
            IsStep3Tuning = true;
            ReceiveScalingEventHandler?.Invoke(this, ScalingStatus.Start);
            try
            {
                var run = new LinearAutoSetup();
                if (!RunLinearAutoSetup(run, run.ScaleDirection, LinearAutoSetupParameterStep3, () => IsStep3StopTuningClick, out msg))
                {
                    return false;
                }
                // After success, Pr3.26 and Pr9.21 are read again from RAM, so their local values
                // follow the amplifier.
                if (!ReadParameter(Parameters.GetParameter(3, 26)) || !ReadParameter(Parameters.GetParameter(9, 21)))
                {
                    msg = Resources.MsgErrorFailedReadParameter;
                    return false;
                }
                return true;
            }
            finally
            {
                IsStep3Tuning = false;
                ReceiveScalingEventHandler?.Invoke(this, ScalingStatus.End);
            }
        }

        /// <summary>
        /// Step2の電流ループオートチューニング：Q電圧を検出し、FFT測定の結果から電流比例ゲイン(Pr9.07)と
        /// 電流積分ゲイン(Pr9.08)を求めてアンプへ送信する
        /// </summary>
        public bool AutoTuningResponse(out string msg)
        {
            IsStep2Tuning = true;
            ReceiveAutoTuningEventHandler?.Invoke(this, TuningStatus.Start);
            try
            {
                // The Q voltage from the Step2 detection becomes the FFT setup's PNvoltage.
                if (!DetectQvoltage(LinearAutoSetupParameterStep2, () => IsStep2StopTuningClick, out msg, out int qvoltage))
                {
                    return false;
                }

                var fft = new FFTParameter { PNvoltage = qvoltage };
                fft.SetCarrierFrequency(AmpData.CarrierFrequency);
                // Example: carrier code 2 gives 16000 Hz, so one sample period is 1/16000 s, or
                // 62.5 µs.
                double samplingCycle = 1.0 / CarrierFrequencyHz(AmpData.CarrierFrequency);
                fft.DataInit(samplingCycle);
                fft.SetFFTGainConf(AmpData.InputVoltage);
                // The span passed is the sample period times SamplingRate + 1; for example, 62.5
                // µs * 4 = 250 µs when SamplingRate is 3.
                if (!link.ReadFftData(fft.Amplitude, fft.DataNum, samplingCycle * (fft.SamplingRate + 1), out double[] input, out double[] output))
                {
                    msg = Resources.ConnectFailedWriteEeprom;
                    return false;
                }
                // Both arrays must hold at least DataNum samples, and each pair becomes one
                // FFTData entry before the response is computed.
                for (int i = 0; i < fft.DataNum; i++)
                {
                    fft.FFTdatas.Add(new FFTData(i, 0));
                    fft.SetInputOutputData(i, input[i], output[i]);
                }
                // Computed in this order: the raw response, then smoothing with SmoothingNum 2,
                // then FrequencyCalc.
                CalcFrequencyResponse(fft);
                fft.SetSmoothing(SmoothingNum);
                fft.FrequencyCalc();

                var propGain = Parameters.GetParameter(9, 7);
                var inteGain = Parameters.GetParameter(9, 8);
                // The current gains are passed by reference and FFTMeasure overwrites them; a
                // false result is reported as a response too small to use.
                double curPropGain = propGain.DisplayValue;
                double curInteGain = inteGain.DisplayValue;
                if (!fft.FFTMeasure(ref curPropGain, ref curInteGain))
                {
                    msg = Resources.MsgResponseTooSmall;
                    return false;
                }
                // The casts truncate toward zero, so a computed 123.9 becomes 123.
                propGain.NumericValue = (long)curPropGain;
                inteGain.NumericValue = (long)curInteGain;
                // Both gains go to RAM in one call; if the first write fails, the second is not
                // sent.
                if (!SendParameters(new List<ParametersConfig> { propGain, inteGain }))
                {
                    msg = Resources.MsgErrorFailedSendParameter;
                    return false;
                }
                return true;
            }
            finally
            {
                IsStep2Tuning = false;
                ReceiveAutoTuningEventHandler?.Invoke(this, TuningStatus.End);
            }
        }

        #endregion

        #region Privateメソッド

        private IEnumerable<LinearAutoSetupParameter> LinearAutoSetupParameters()
        {
            return new[] { LinearAutoSetupParameterStep2, LinearAutoSetupParameterCoCuRsp, LinearAutoSetupParameterStep3 };
        }

        private void ChangeMotorType(ParametersConfig motorType)
        {
            foreach (var set in LinearAutoSetupParameters())
            {
                set.SetMotorType(motorType.DisplayValue);
            }
        }

        private bool ReadParameter(ParametersConfig param)
        {
            if (!link.ReadRam(param.Assort, param.No, out long value))
            {
                return false;
            }
            param.SettingValue = value;
            // The RAM value becomes the setting value and is passed on through NumericValue for
            // INT parameters and through DisplayValue for all others.
            if (param.InputType == ParametersConfig.InputTypes.INT)
            {
                param.NumericValue = value;
            }
            else
            {
                param.DisplayValue = value;
            }
            return true;
        }

        private string StartFailedMsg()
        {
            // Checks run in this order and the first failure wins; for example, an amplifier that
            // is disconnected and also busy reports not connected.
            if (!link.IsConnected)
            {
                return Resources.MsgNotConnected;
            }
            // A Pr9.00 display value of 0 counts as no motor type selected.
            if (!MotorTypeSelected)
            {
                return Resources.MsgErrorSelectMotorType;
            }
            if (Parameters.UnSentParametersCheck())
            {
                return Resources.MsgUnsentParameter;
            }
            if (IsStep2Tuning || IsMeasuring || IsStep3Tuning)
            {
                return Resources.MsgRunInProgress;
            }
            return string.Empty;
        }

        /// <summary>
        /// Q電圧検出（VCMはVCM用）を実行する
        /// </summary>
        private bool DetectQvoltage(LinearAutoSetupParameter set, Func<bool> isStopClick, out string msg, out int qvoltage)
        {
            var run = new LinearAutoSetup();
            // Only VCM uses the VCM detection mode; linear, rotary and an unselected type use the
            // normal one.
            bool isVcm = Parameters.GetParameter(9, 0).DisplayValue == (long)LinearAutoSetupParameter.ControlMethodDirect.VCM;
            bool ret = RunLinearAutoSetup(run, isVcm ? run.DetectQvoltageVCM : run.DetectQvoltage, set, isStopClick, out msg);
            // Read even after a failure or stop; callers use it only when the result is true.
            qvoltage = run.GetQvoltage();
            return ret;
        }

        /// <summary>
        /// 成功・エラー・停止要求まで実行要求をポーリングする
        /// </summary>
        private bool RunLinearAutoSetup(LinearAutoSetup run, Action<LinearAutoSetupParameter> step, LinearAutoSetupParameter set, Func<bool> isStopClick, out string msg)
        {
            msg = string.Empty;
            while (true)
            {
                if (isStopClick())
                {
                    // The initial frame releases the amplifier's run; a stop ends without a message.
                    run.AmpCheckLinearAutoSetup();
                    return false;
                }
                step(set);
                if (run.NowStatus == LinearAutoSetup.Status.Success)
                {
                    return true;
                }
                if (run.NowStatus == LinearAutoSetup.Status.Error)
                {
                    // Error texts are chosen in this order: stop pulse, then mechanical end, then
                    // a generic text formatted with the received error and information codes.
                    if (run.StopPulseError)
                    {
                        msg = Resources.MsgStopPulseError;
                    }
                    else if (run.MechanicalEndError)
                    {
                        msg = Resources.MsgMechanicalEndError;
                    }
                    else
                    {
                        msg = string.Format(Resources.MsgLinearAutoSetupFailed, run.RecvErrorCode, run.RecvInformation);
                    }
                    return false;
                }
                // Waits 10 ms between polls. The loop has no limit of its own, so it ends only on
                // success, on error or through the stop flag.
                Thread.Sleep(PollInterval);
            }
        }

        /// <summary>
        /// 入出力サンプルのフーリエ変換から、振幅差分[dB]・位相差分[deg]と出力を求める
        /// </summary>
        private static void CalcFrequencyResponse(FFTParameter fft)
        {
            int n = fft.DataNum;
            // The twiddle factors e^(-2πij/n) are computed once, making this a direct O(n²)
            // transform.
            var twiddle = Enumerable.Range(0, n).Select(j => Complex.FromPolarCoordinates(1, -2 * Math.PI * j / n)).ToArray();
            for (int k = 0; k < n; k++)
            {
                Complex input = Complex.Zero;
                Complex output = Complex.Zero;
                for (int i = 0; i < n; i++)
                {
                    // The product k * i is formed as long before the modulo so it cannot overflow
                    // for large n; for example, n = 65536 gives products up to about 4.3e9.
                    var w = twiddle[(int)((long)k * i % n)];
                    input += fft.FFTdatas[i].Input * w;
                    output += fft.FFTdatas[i].Output * w;
                }
                var ratio = output / input;
                // Gain is in dB, so a ratio magnitude of 0.5 gives about -6.02 dB; phase is in
                // degrees, so -π/2 gives -90.
                fft.DiffAmplitude[k] = 20 * Math.Log10(ratio.Magnitude);
                fft.DiffPhase[k] = ratio.Phase * 180 / Math.PI;
                // OriginalOutput holds the raw output sample at index k, not its transform.
                fft.OriginalOutput[k] = fft.FFTdatas[k].Output;
            }
        }

        /// <summary>
        /// キャリア周波数コードの周波数 [Hz]
        /// </summary>
        private static double CarrierFrequencyHz(long code)
        {
            switch (code)
            {
                // Codes 1, 2 and 3 map to 12, 16 and 24 kHz; any other code, including 0, gives 6
                // kHz.
                case 1: return 12000;
                case 2: return 16000;
                case 3: return 24000;
                default: return 6000;
            }
        }

        #endregion
    }
}
