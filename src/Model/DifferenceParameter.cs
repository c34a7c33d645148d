/*
 * Holds one parameter as a row that pairs its displayed value with its setting value. The
 * constructor copies the number, name and both raw values from a ParametersConfig and turns each
 * value into text once. Rows start selected, and IsSelected is the only property with a public
 * setter.
 */
using Conet.Manager;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// 差分情報のパラメータクラス
    /// </summary>
    public class DifferenceParameter
    {
        public DifferenceParameter(ParametersConfig parameter)
        {
            this.IsSelected = true;
            this.Assort = parameter.Assort;
            this.No = parameter.No;
            this.ParameterName = parameter.Name;
            this.DisplayParameterValue = parameter.DisplayValue;
            this.SettingParameterValue = parameter.SettingValue;
            // The text is fixed at construction, so later changes to the ParametersConfig do not
            // show up in these strings.
            this.DisplayParameterString = this.ValueToDisplayString(parameter);
            this.SettingParameterString = this.ValueToSettingString(parameter);
            this.DisplayParameterNo = parameter.ParameterDisplayCode;
        }

        /// <summary>
        /// 選択フラグ取得・設定
        /// </summary>
        public bool IsSelected
        { get; set; }

        /// <summary>
        /// パラメータ番号（クラス）
        /// </summary>
        public int Assort
        { get; private set; }

        /// <summary>
        /// パラメータ番号（Param番号）
        /// </summary>
        public int No
        { get; private set; }

        /// <summary>
        /// 表示用パラメータ番号
        /// </summary>
        public string DisplayParameterNo
        { get; }

        /// <summary>
        /// パラメータ名
        /// </summary>
        public string ParameterName
        { get; }

        /// <summary>
        /// 表示値
        /// </summary>
        public long DisplayParameterValue
        { get; }

        /// <summary>
        /// 設定値
        /// </summary>
        public long SettingParameterValue
        { get; }

        /// <summary>
        /// 表示文字列
        /// </summary>
        public string DisplayParameterString
        { get; }

        /// <summary>
        /// 設定文字列
        /// </summary>
        public string SettingParameterString
        { get; }

        /// <summary>
        /// 表示値 → 表示文字列
        /// </summary>
        private string ValueToDisplayString(ParametersConfig param)
        {
            switch (param.InputType)
            {
                case ParametersConfig.InputTypes.INT:
                    return param.DisplayValue.ToString();

                case ParametersConfig.InputTypes.ENUM:
                    // An ENUM value becomes a zero-based index by subtracting Min. With Min 1 and
                    // a value of 3 the text is SelectItems[2]. A value of 0 gives offset -1, so
                    // the text falls back to the number "0".
                    long offset = (param.DisplayValue - param.Min);
                    return (offset >= 0 && offset < param.SelectItems.Length) ? param.SelectItems[offset] : param.DisplayValue.ToString();

                default:
                    // Input types other than INT and ENUM produce an empty string rather than a
                    // number.
                    return string.Empty;
            }
        }

        /// <summary>
        /// 設定値 → 設定文字列
        /// </summary>
        private string ValueToSettingString(ParametersConfig param)
        {
            switch (param.InputType)
            {
                case ParametersConfig.InputTypes.INT:
                    return param.SettingValue.ToString();

                case ParametersConfig.InputTypes.ENUM:
                    // Same mapping as the display conversion, applied to SettingValue, so a
                    // setting value below Min or past the last item also comes back as plain
                    // digits.
                    long offset = (param.SettingValue - param.Min);
                    return (offset >= 0 && offset < param.SelectItems.Length) ? param.SelectItems[offset] : param.SettingValue.ToString();

                default:
                    return string.Empty;
            }
        }
    }
}
