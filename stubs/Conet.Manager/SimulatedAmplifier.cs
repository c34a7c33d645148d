// Simulated servo amplifier behind the stand-in link (a device is not rebuilt). It keeps RAM and
// EEPROM values, tells its identity, answers the linear auto-setup frames with a small state
// machine and computes its waveforms and FFT samples from what it was sent and from its own
// parameter values and motor model.
using System;
using System.Collections.Generic;

namespace Conet.Manager
{
    /// <summary>
    /// シミュレーションのサーボアンプ
    /// </summary>
    public class SimulatedAmplifier
    {
        // Frame layout shared with LinearAutoSetupData: request [mode, command current %, change
        // time, stop pulse, mechanical end, CS change amount, CS speed, pulse base]; response
        // [status, error code, information code, Q voltage].
        private const int StatusWaiting = 0;
        private const int StatusExecute = 1;
        private const int StatusSuccess = 2;
        private const int StatusError = 3;
        private const int ModeScaleDirection = 2;

        private readonly Dictionary<(int, int), long> ram = new Dictionary<(int, int), long>();
        private readonly Dictionary<(int, int), long> eeprom = new Dictionary<(int, int), long>();
        private int status = StatusWaiting;
        private int mode;
        private int pollsLeft;
        private int information;
        private int commandPercent;
        private bool lastWasInitial;

        public SimulatedAmplifier()
        {
            // Values the amplifier holds when it is delivered: a linear motor with a 30.00 mm pole
            // pitch, a 100 nm scale and the current loop gains.
            foreach (var (assort, no, value) in new[] { (0, 13, 300L), (9, 0, 1L), (9, 1, 100L), (9, 2, 3000L), (9, 3, 30L), (9, 6, 10L), (9, 7, 500L), (9, 8, 100L) })
            {
                ram[(assort, no)] = value;
                eeprom[(assort, no)] = value;
            }
        }

        public string ProductNumber { get; } = "SIM-200A";

        /// <summary>入力電圧コード（768: 200V系）</summary>
        public long InputVoltageCode { get; } = 768;

        /// <summary>キャリア周波数コード（1: 12kHz）</summary>
        public long CarrierFrequencyCode { get; } = 1;

        /// <summary>モータ巻線抵抗 [Ω]</summary>
        public double Resistance { get; set; } = 2.0;

        /// <summary>モータインダクタンス [mH]</summary>
        public double Inductance { get; set; } = 5.0;

        /// <summary>スケール方向が逆か（スケール方向推定の結果）</summary>
        public bool ScaleReversed { get; } = true;

        /// <summary>CS相（スケール方向推定の結果）</summary>
        public long CsPhase { get; set; } = 120;

        /// <summary>次の実行をこの情報コードでエラー終了させる（0:なし）</summary>
        public int NextRunError { get; set; }

        /// <summary>実行要求から完了までのポーリング数</summary>
        public int RunPolls { get; set; } = 3;

        public long Ram(int assort, int no) => ram.TryGetValue((assort, no), out var v) ? v : 0;

        public long Eeprom(int assort, int no) => eeprom.TryGetValue((assort, no), out var v) ? v : 0;

        public void SetRam(int assort, int no, long value) => ram[(assort, no)] = value;

        public void StoreEeprom(int assort, int no) => eeprom[(assort, no)] = Ram(assort, no);

        public int[] LinearAutoSetup(int[] request)
        {
            if (request[0] == 0)
            {
                // The initial frame releases any run and leaves the amplifier waiting; only the
                // request right after it starts a run.
                status = StatusWaiting;
                information = 0;
                lastWasInitial = true;
                return Answer();
            }
            if (status == StatusWaiting && lastWasInitial)
            {
                status = StatusExecute;
                mode = request[0];
                commandPercent = request[1];
                pollsLeft = RunPolls;
            }
            else if (status == StatusExecute && --pollsLeft <= 0)
            {
                information = NextRunError;
                NextRunError = 0;
                status = information != 0 ? StatusError : StatusSuccess;
                if (status == StatusSuccess && mode == ModeScaleDirection)
                {
                    ram[(3, 26)] = ScaleReversed ? 1 : 0;
                    ram[(9, 21)] = CsPhase;
                }
            }
            lastWasInitial = false;
            return Answer();
        }

        /// <summary>
        /// 実行中の動作を中断して待機に戻る（サーボオフなど）
        /// </summary>
        public void Abort()
        {
            status = StatusWaiting;
        }

        private int[] Answer()
        {
            int errCode = status == StatusError ? 128 : 0;
            return new[] { status, errCode, information, (int)Math.Round(BusVoltage() - CommandCurrent() * Resistance) };
        }

        /// <summary>
        /// 指令電流のステップと、電流比例ゲイン(Pr9.07)で速さが決まる一次遅れの実電流
        /// </summary>
        public void Waveform(int count, out double[] ch0, out double[] ch1)
        {
            ch0 = new double[count];
            ch1 = new double[count];
            double tau = Inductance * 400.0 / Math.Max(1, Ram(9, 7));
            int start = count / 8;
            for (int i = start; i < count; i++)
            {
                ch1[i] = commandPercent * 60.0;
                ch0[i] = ch1[i] * (1 - Math.Exp(-(i - start) / tau));
            }
        }

        /// <summary>
        /// 疑似ランダムの電圧入力[0.01V]と、モータ巻線（抵抗とインダクタンス）を流れる電流[0.01A]の出力
        /// </summary>
        public void FftData(int amplitude, int dataNum, double samplePeriod, out double[] input, out double[] output)
        {
            input = new double[dataNum];
            output = new double[dataNum];
            double current = 0;
            double detected = 0;
            uint lfsr = 0xACE1u;
            for (int i = 0; i < dataNum; i++)
            {
                lfsr = (lfsr >> 1) ^ (uint)(-(int)(lfsr & 1u) & 0xB400u);
                double voltage = ((lfsr & 1u) == 0 ? -1 : 1) * amplitude * BusVoltage() / 100.0;
                input[i] = voltage * 100.0;
                // The current is detected one sample late, so the output lags the input by two
                // samples in all.
                output[i] = detected * 100.0;
                detected = current;
                current += samplePeriod / (Inductance / 1000.0) * (voltage - Resistance * current);
            }
        }

        private double BusVoltage()
        {
            switch (InputVoltageCode)
            {
                case 1536: return 48;
                case 1280: return 24;
                case 1024: return 566;
                case 256: return 141;
                default: return 282;
            }
        }

        /// <summary>定格電流(Pr9.03, 0.1A単位)に対する指令電流 [A]</summary>
        private double CommandCurrent() => Ram(9, 3) / 10.0 * commandPercent / 100.0;
    }
}
