namespace MotorAutoSetup.ViewModel.Items
{
    /// <summary>
    /// 電流グラフの点
    /// </summary>
    public class CurrentGraphPoint
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="time">時間 [ms]</param>
        /// <param name="value">値</param>
        public CurrentGraphPoint(double time, double value)
        {
            this.Time = time;
            this.Value = value;
        }

        /// <summary>
        /// 時間 [ms]
        /// </summary>
        public double Time { get; }

        /// <summary>
        /// 値
        /// </summary>
        public double Value { get; }
    }
}
