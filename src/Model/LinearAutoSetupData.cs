/*
 * Packs one request frame for the amplifier's linear auto setup and unpacks its reply. Each Set
 * method chooses the mode and takes a snapshot of seven values from a LinearAutoSetupParameter.
 * GetSendFrame puts the mode in front of them, and SetReceiveFrame stores the status, error code,
 * information code and Q voltage for the getters. The information byte is a single field read
 * through two enums, so which getter applies depends on the mode that was sent.
 */
namespace MotorAutoSetup.Model
{
    /// <summary>
    /// リニアオートセットアップの通信フレーム
    /// </summary>
    public class LinearAutoSetupData
    {
        /// <summary>
        /// 実行モード
        /// </summary>
        public enum Mode : byte
        {
            Initial = 0,
            TwoPhaseLock = 1,
            ScaleDirection = 2,
            DetectQvoltage = 3,
            DetectQvoltageVCM = 4,
        }

        /// <summary>
        /// アンプの実行状態
        /// </summary>
        public enum Status
        {
            Waiting = 0,
            Execute = 1,
            Success = 2,
            Error = 3,
        }

        /// <summary>
        /// 二相拘束の情報コード
        /// </summary>
        public enum TwoPhaseLockInfo : byte
        {
            None = 0,
            StopNinety = 1,
            StopZero = 2,
            StopScaleDirection = 3,
            StopStartPosition = 4,
            MechanicalEndZero = 5,
            MechanicalEndOpenControl = 6,
        }

        /// <summary>
        /// スケール方向推定の情報コード
        /// </summary>
        public enum ScaleDirectionInfo : byte
        {
            None = 0,
            StopNinety = 1,
            StopZero = 2,
            StopScaleDirection = 3,
            StopStartPosition = 4,
        }

        /// <summary>
        /// Always seven entries. SetInitial resets them to zeros, so an initial frame is mode 0
        /// followed by seven zeros.
        /// </summary>
        private int[] sendValues = new int[7];
        private Status status = Status.Waiting;
        private int qvoltage;

        /// <summary>
        /// 送信モード
        /// </summary>
        public Mode SendMode { get; private set; }

        /// <summary>
        /// エラーコード
        /// </summary>
        public byte ErrCode { get; private set; }

        /// <summary>
        /// 情報コード
        /// </summary>
        public byte InformationData { get; private set; }

        public void SetInitial()
        {
            SendMode = Mode.Initial;
            sendValues = new int[7];
        }

        public void SetTwoPhaseLock(LinearAutoSetupParameter p) => Set(Mode.TwoPhaseLock, p);

        public void SetScaleDirection(LinearAutoSetupParameter p) => Set(Mode.ScaleDirection, p);

        public void SetDetectQvoltage(LinearAutoSetupParameter p) => Set(Mode.DetectQvoltage, p);

        public void SetDetectQvoltageVCM(LinearAutoSetupParameter p) => Set(Mode.DetectQvoltageVCM, p);

        public Status GetStatus() => status;

        public int GetQvoltage() => qvoltage;

        public TwoPhaseLockInfo GetTwoPhaseLockInfo() => (TwoPhaseLockInfo)InformationData;

        public ScaleDirectionInfo GetScaleDirectionInfo() => (ScaleDirectionInfo)InformationData;

        /// <summary>
        /// 送信フレーム [モード, 設定値...]
        /// </summary>
        internal int[] GetSendFrame()
        {
            // Example: after SetScaleDirection with default settings the frame is [2, 100, 100, 0,
            // 1, 450, 10, 0], with the pulse base last.
            var frame = new int[sendValues.Length + 1];
            frame[0] = (int)SendMode;
            sendValues.CopyTo(frame, 1);
            return frame;
        }

        /// <summary>
        /// 受信フレーム [状態, エラーコード, 情報コード, Q電圧] を反映する
        /// </summary>
        internal void SetReceiveFrame(int[] frame)
        {
            // The reply must hold at least four entries. ErrCode and InformationData keep only the
            // low eight bits of their entries.
            status = (Status)frame[0];
            ErrCode = (byte)frame[1];
            InformationData = (byte)frame[2];
            qvoltage = frame[3];
        }

        /// <summary>
        /// Values are copied once, so a later edit to the parameter set needs another Set call
        /// before the next frame carries it. The order of this array fixes the frame layout, and
        /// the mechanical-end flag travels as 1 or 0.
        /// </summary>
        private void Set(Mode mode, LinearAutoSetupParameter p)
        {
            SendMode = mode;
            sendValues = new[]
            {
                p.CommandCurrentPercentOpeSet, p.ThrustCommandChangeTime, (int)p.StopPulseSelect,
                p.MechanicalEndState ? 1 : 0, p.AmountOfCSChange, p.CSSpeed, (int)p.ElectricalAnglePulseBase,
            };
        }
    }
}
