/*
 * Binds radio buttons to an enum. A button is checked when the value equals ConverterParameter by
 * object.Equals, so the parameter must be the enum value itself, not its name.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MotorAutoSetup.Common
{
    /// <summary>
    /// 列挙値とラジオボタンのチェック状態の変換（パラメータの値のときにチェック）
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? parameter : Binding.DoNothing;
        }
    }
}
