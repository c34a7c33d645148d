/*
 * Holds one sample of the measurement: its index, an input value, an output value and an integer
 * data value. The first constructor leaves Input and Output at 0.0.
 * FFTParameter.SetInputOutputData fills them in later, but only for entries already present in its
 * FFTdatas list.
 */
namespace MotorAutoSetup.Model
{
    /// <summary>
    /// FFTデータ
    /// </summary>
    public class FFTData
    {
        public FFTData(int index, int data)
        {
            this.Index = index;
            this.Input = 0.0;
            this.Output = 0.0;
            this.Data = data;
        }

        public FFTData(int index, double input, double output, int data)
        {
            this.Index = index;
            this.Input = input;
            this.Output = output;
            this.Data = data;
        }

        /// <summary>
        /// インデックス
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// 入力値
        /// </summary>
        public double Input
        {
            get;
            set;
        }

        /// <summary>
        /// 出力値
        /// </summary>
        public double Output
        {
            get;
            set;
        }

        /// <summary>
        /// データ
        /// </summary>
        public int Data
        {
            get;
            set;
        }
    }
}
