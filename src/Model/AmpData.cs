namespace MotorAutoSetup.Model
{
    /// <summary>
    /// アンプ情報
    /// </summary>
    public class AmpData
    {
        /// <summary>
        /// 品番
        /// </summary>
        public string ProductNo { get; set; }

        /// <summary>
        /// 入力電圧コード
        /// </summary>
        public long InputVoltage { get; set; }

        /// <summary>
        /// キャリア周波数コード
        /// </summary>
        public long CarrierFrequency { get; set; }
    }

    /// <summary>
    /// アンプの接続状態
    /// </summary>
    public enum AmpState
    {
        Disconnected,
        Ready,
    }
}
