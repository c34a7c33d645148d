// Stand-in for the host program's link to the servo amplifier (namespace Conet.Manager), which
// comes with the host and cannot be had here. Behind it stands a simulated amplifier. Only the
// members ServoAmp calls, plus Connect/Disconnect and FailNextAnswer for the host and the tests.
namespace Conet.Manager
{
    /// <summary>
    /// サーボアンプとの接続
    /// </summary>
    public class AmpConnection
    {
        public static AmpConnection Instance { get; } = new AmpConnection();

        /// <summary>接続先のアンプ（シミュレーション）</summary>
        public SimulatedAmplifier Amplifier { get; set; } = new SimulatedAmplifier();

        public bool IsConnected { get; private set; }

        /// <summary>次の応答を失敗させる</summary>
        public bool FailNextAnswer { get; set; }

        public void Connect()
        {
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public string ProductNumber => Amplifier.ProductNumber;

        public long InputVoltageCode => Amplifier.InputVoltageCode;

        public long CarrierFrequencyCode => Amplifier.CarrierFrequencyCode;

        public bool ReadRam(int assort, int no, out long value)
        {
            value = Amplifier.Ram(assort, no);
            return Answer();
        }

        public bool WriteRam(int assort, int no, long value)
        {
            if (!Answer())
            {
                return false;
            }
            Amplifier.SetRam(assort, no, value);
            return true;
        }

        public bool ReadEeprom(int assort, int no, out long value)
        {
            value = Amplifier.Eeprom(assort, no);
            return Answer();
        }

        /// <summary>RAMの値をEEPROMへ保存する</summary>
        public bool WriteEeprom(int assort, int no)
        {
            if (!Answer())
            {
                return false;
            }
            Amplifier.StoreEeprom(assort, no);
            return true;
        }

        /// <summary>リニアオートセットアップの1フレームを送受信する</summary>
        public bool LinearAutoSetup(int[] request, out int[] response)
        {
            response = null;
            if (!Answer())
            {
                return false;
            }
            response = Amplifier.LinearAutoSetup(request);
            return true;
        }

        /// <summary>直前の計測の波形（CH0:実電流、CH1:指令電流）を読み出す</summary>
        public bool ReadWaveform(int count, out double[] ch0, out double[] ch1)
        {
            Amplifier.Waveform(count, out ch0, out ch1);
            return Answer();
        }

        /// <summary>FFT測定の入力・出力サンプルを読み出す</summary>
        public bool ReadFftData(int amplitude, int dataNum, double samplePeriod, out double[] input, out double[] output)
        {
            Amplifier.FftData(amplitude, dataNum, samplePeriod, out input, out output);
            return Answer();
        }

        private bool Answer()
        {
            if (!IsConnected || FailNextAnswer)
            {
                FailNextAnswer = false;
                return false;
            }
            return true;
        }
    }
}
