namespace MotorAutoSetup.Model
{
    /// <summary>
    /// 計測データ（1サンプル分）
    /// </summary>
    public class MeasurementData
    {
        /// <summary>
        /// サンプル番号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// CH0の値（実電流）
        /// </summary>
        public double Ch0Value { get; set; }

        /// <summary>
        /// CH1の値（指令電流）
        /// </summary>
        public double Ch1Value { get; set; }
    }
}
