/*
 * Models one configurable parameter for data binding, keeping two values: SettingValue, the
 * committed value, and DisplayValue, the value being edited. The setters of NumericValue,
 * DoubleNumericValue and SelectedIndex all lead into DisplayValue. Those setters turn BgColor to
 * "Yellow" when the edited value differs from SettingValue. ParameterValueChangeEventHandler is
 * invoked whenever either value actually changes. For ENUM entries the choice index is the value
 * minus Min. Decimal presentation depends on the shared MotorAutoSetupManager.Instance.IsDecimal
 * flag, which the instance does not watch, so UpdateDecimal has to be called after that flag
 * changes to refresh the bindings.
 */
using ConetUI.ViewModel;
using MotorAutoSetup.Properties;
using System;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// 指令設定パラメータクラス
    /// </summary>
    public class ParametersConfig : ViewModelBase
    {
        /// <summary>
        /// Callback signature for value changes; the argument is the instance whose SettingValue or
        /// DisplayValue changed.
        /// </summary>
        public delegate void ParameterValueChangeEvent(ParametersConfig param);

        #region *** Bind用フィールド ***
        private int decimalPlaces;
        private long displayValue;
        private long settingValue;
        private long max;
        private long min;
        private double increaseValue;
        private string name;
        private string unit;
        private string[] displayItems;
        private string[] settingItems;
        private string bgColor;
        /// <summary>
        /// Stays -1 for INT entries. For ENUM it is set from DisplayValue - Min, either by the
        /// DisplayValue setter or directly by InitDisplayProperties.
        /// </summary>
        private int selectedIndex = -1;
        #endregion

        #region *** 公開プロパティ ***
        public int Assort { get; set; }
        public int No { get; set; }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Label embeds Name, so both notifications are raised.
                OnPropertyChanged(() => Name);
                OnPropertyChanged(() => Label);
            }
        }
        public InputTypes InputType { get; set; }
        public string Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
                OnPropertyChanged(() => Unit);
                // DisplayUnit and Label are both derived from Unit, so their bindings are
                // refreshed too.
                OnPropertyChanged(() => DisplayUnit);
                OnPropertyChanged(() => Label);
            }
        }
        /// <summary>
        /// 入力増減値
        /// </summary>
        public double IncreaseValue
        {
            get
            {
                return increaseValue;
            }
            set
            {
                increaseValue = value;
                OnPropertyChanged(() => Label);
                OnPropertyChanged(() => DoubleNumericValue);
                OnPropertyChanged(() => DoubleMax);
                OnPropertyChanged(() => DoubleMin);
            }
        }
        /// <summary>
        /// 小数点位置数値
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return decimalPlaces;
            }
            set
            {
                decimalPlaces = value;
                OnPropertyChanged(() => DecimalPlaces);
                OnPropertyChanged(() => Label);
                OnPropertyChanged(() => DoubleNumericValue);
            }
        }
        /// <summary>
        /// 単位（表示用）
        /// </summary>
        public string DisplayUnit
        {
            get
            {
                if (string.IsNullOrEmpty(Unit))
                {
                    return string.Empty;
                }
                else
                {
                    // The increment is shown with the unit only when values appear as raw counts
                    // and DecimalPlaces is nonzero. For example IncreaseValue 0.01, DecimalPlaces
                    // 2 and Unit "mm" give "0.01mm", the size of one count. In decimal mode the
                    // value itself is already scaled, so the bare unit is used.
                    if (DecimalPlaces != 0 && MotorAutoSetupManager.Instance.IsDecimal == false)
                    {
                        //小数点表示の場合
                        return IncreaseValue.ToString(string.Format("F{0}", DecimalPlaces)) + Unit;
                    }
                    else
                    {
                        //整数表示の場合
                        return Unit;
                    }
                }
            }
        }
        public string Label
        {
            get
            {
                if (string.IsNullOrEmpty(DisplayUnit))
                {
                    // For example Assort 1, No 5 and Name "Gain" give "Pr1.05 Gain", or "Pr1.05
                    // Gain [0.01mm]" when DisplayUnit is not empty.
                    return $"Pr{Assort}." + No.ToString("D2") + " " + Name;
                }
                else
                {
                    return $"Pr{Assort}." + No.ToString("D2") + " " + Name + " [" + DisplayUnit + "]";
                }
            }
        }
        /// <summary>
        /// 設定値（未保存表示用）
        /// </summary>
        public long SettingValue
        {
            get
            {
                return settingValue;
            }
            set
            {
                // The equality guard keeps a repeated assignment from firing the event. A new
                // setting value resets the background to "Transparent" without comparing it
                // against DisplayValue.
                if (settingValue != value)
                {
                    settingValue = value;
                    OnPropertyChanged(() => SettingValue);
                    BgColor = "Transparent";
                    ParameterValueChangeEventHandler?.Invoke(this);
                }
            }
        }
        /// <summary>
        /// 表示値
        /// </summary>
        public long DisplayValue
        {
            get
            {
                return displayValue;
            }
            set
            {
                // The equality guard also ends the round trip with SelectedIndex. For ENUM the
                // index setter writes selectedIndex + Min back here, which equals the value just
                // stored, so nothing fires twice.
                if (displayValue != value)
                {
                    displayValue = value;
                    OnPropertyChanged(() => DisplayValue);
                    OnPropertyChanged(() => NumericValue);

                    switch (InputType)
                    {
                        case InputTypes.INT:
                            OnPropertyChanged(() => DoubleNumericValue);
                            break;

                        case InputTypes.ENUM:
                            // Maps the value to a zero-based choice index; with Min 1, a value of
                            // 3 selects index 2.
                            SelectedIndex = (int)(displayValue - Min);
                            break;
                    }
                    ParameterValueChangeEventHandler?.Invoke(this);
                }
            }
        }
        /// <summary>
        /// 数値
        /// </summary>
        public long NumericValue
        {
            get
            {
                return DisplayValue;
            }
            set
            {
                // BgColor is recomputed even when DisplayValue did not change, so assigning the
                // committed value again clears the yellow mark.
                DisplayValue = value;

                //値色判定
                if (DisplayValue != SettingValue )
                {
                    BgColor = "Yellow";
                }
                else
                {
                    BgColor = "Transparent";
                }
            }
        }
        /// <summary>
        /// double 値
        /// </summary>
        public double DoubleNumericValue
        {
            get
            {
                // 入力値表示形式を判定
                if (MotorAutoSetupManager.Instance.IsDecimal)
                {
                    // Scales the stored count by the increment, then rounds by formatting to
                    // DecimalPlaces digits and parsing back, which removes floating-point residue
                    // from the product. For example DisplayValue 123, IncreaseValue 0.01 and
                    // DecimalPlaces 2 give 1.23.
                    return double.Parse((DisplayValue * IncreaseValue).ToString(string.Format("F{0}", DecimalPlaces)));
                }
                else
                {
                    // Without decimal mode the raw count is returned unchanged.
                    return NumericValue;
                }
            }
            set
            {
                // In decimal display this reverses the scaling from display units back to the
                // stored count; for example 1.23 / 0.01 rounds to 123. Math.Round uses banker's
                // rounding, so a value lying exactly halfway goes to the even count. Otherwise the
                // entry is the count itself.
                if (MotorAutoSetupManager.Instance.IsDecimal)
                {
                    NumericValue = (long)Math.Round(value / IncreaseValue, 0);
                }
                else
                {
                    NumericValue = (long)value;
                }
            }
        }
        /// <summary>
        /// 値（文字列）
        /// </summary>
        public string DisplayValueString
        {
            get
            {
                switch (InputType)
                {
                    case InputTypes.INT:
                        // 入力値表示形式を判定
                        if (MotorAutoSetupManager.Instance.IsDecimal)
                        {
                            // Formats the scaled value with exactly DecimalPlaces digits, so 1.5
                            // with DecimalPlaces 2 becomes "1.50".
                            return DoubleNumericValue.ToString(string.Format("F{0}", DecimalPlaces));
                        }
                        else
                        {
                            return NumericValue.ToString();
                        }

                    case InputTypes.ENUM:
                        // Shows the text of the current choice from the padded list built by
                        // MakeDisplayItems. This requires selectedIndex to lie inside that array.
                        return SelectItems[selectedIndex];

                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// 値（表示用）
        /// </summary>
        public long Value
        {
            get
            {
                // Reading returns the edited DisplayValue, while writing commits to SettingValue
                // instead, so a write followed by a read can return a different number.
                return DisplayValue;
            }
            set
            {
                SettingValue = value;
            }
        }
        public long Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
                OnPropertyChanged(() => Max);
            }
        }
        /// <summary>
        /// Max 表示値
        /// </summary>
        public double DoubleMax
        {
            get
            {
                // Converts the limit from counts to display units without rounding; Max 1000 with
                // IncreaseValue 0.01 gives 10.
                return Max * IncreaseValue;
            }
        }
        public long Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
                OnPropertyChanged(() => Min);
            }
        }
        /// <summary>
        /// Min 表示値
        /// </summary>
        public double DoubleMin
        {
            get
            {
                return Min * IncreaseValue;
            }
        }
        /// <summary>
        /// 選択肢（文字列）
        /// </summary>
        public string[] SelectItems
        {
            get
            {
                // The getter returns the padded display list while the setter stores the raw list.
                // Assigning null leaves any display list built earlier in place.
                return displayItems;
            }
            set
            {
                settingItems = value;
                if (value != null)
                {
                    // Max and Min must already be set here, because the list length comes from
                    // them; the constructor assigns them before SelectItems.
                    MakeDisplayItems();
                }
            }
        }
        /// <summary>
        /// 選択肢インデックス
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    OnPropertyChanged(() => SelectedIndex);

                    //値色判定
                    if(selectedIndex != (settingValue - Min))
                    {
                        BgColor = "Yellow";
                    }
                    else
                    {
                        BgColor = "Transparent";
                    }
                    // Converts back to a value. The DisplayValue setter then sets SelectedIndex to
                    // the same number, which the guard above ignores, and raises the change event.
                    DisplayValue = selectedIndex + Min;
                }
            }
        }
        /// <summary>
        /// Valueセルの背景色（黄色で変更前）
        /// </summary>
        public string BgColor
        {
            get
            {
                return bgColor;
            }
            set
            {
                bgColor = value;
                OnPropertyChanged(() => BgColor);
            }
        }
        public long Attrib { get; set; }
        /// <summary>
        /// 指令設定表示コードを返す
        /// </summary>
        public string ParameterDisplayCode
        {
            get
            {
                // Same prefix as Label without the name, e.g. "Pr1.05".
                return "Pr" + this.Assort.ToString() + "." + this.No.ToString("00");
            }
        }
        /// <summary>
        /// 値変更イベント
        /// </summary>
        public ParameterValueChangeEvent ParameterValueChangeEventHandler { get; set; }
        #endregion

        /// <summary>
        /// 指令設定データを生成する
        /// </summary>
        /// <param name="assort"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="inputType"></param>
        /// <param name="unit"></param>
        /// <param name="value"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <param name="selectItems"></param>
        /// <param name="increaseValue"></param>
        /// <param name="decimalPlaces"></param>
        /// <param name="attrib"></param>
        public ParametersConfig(
            int assort, int no, string name, InputTypes inputType, string unit,
            long value, long max, long min, string[] selectItems,
            double increaseValue, int decimalPlaces, long attrib)
        {
            Assort = assort;
            No = no;
            Name = name;
            InputType = inputType;
            Unit = unit;
            IncreaseValue = increaseValue;
            DecimalPlaces = decimalPlaces;
            // The handler is not yet assigned, so none of these setters raise the change event.
            // SettingValue and DisplayValue are set while Min is still 0, so for ENUM the
            // DisplayValue setter computes SelectedIndex from the unadjusted value, and a value of
            // 0 changes nothing at all. InitDisplayProperties afterwards sets selectedIndex once
            // Min is known.
            SettingValue = value;
            DisplayValue = value;
            Max = max;
            Min = min;
            SelectItems = selectItems;
            BgColor = "Transparent";
            Attrib = attrib;

            //プロパティを初期化
            InitDisplayProperties();
        }
        public enum InputTypes : byte
        {
            INT = 0,
            ENUM = 2
        }
        /// <summary>
        /// 表示プロパティを初期化
        /// </summary>
        private void InitDisplayProperties()
        {
            // Writes the field directly, without PropertyChanged or recoloring; value 3 with Min 1
            // gives index 2. INT entries keep -1.
            switch (InputType)
            {
                case InputTypes.ENUM:
                    selectedIndex = (int)(DisplayValue - Min);
                    break;
            }
        }
        /// <summary>
        /// 表示用の文字列を作る
        /// </summary>
        private void MakeDisplayItems()
        {
            // One slot per value in Min..Max, so Min 0 and Max 3 give four slots. With two
            // supplied texts "a" and "b", the result is "a", "b", then "2:" and "3:", each
            // followed by the UnknownParameter resource text. Supplied texts beyond the slot count
            // are dropped.
            int MaxSize = (int)(Max - Min + 1);
            int SettingSize = settingItems.Length;

            displayItems = new string[MaxSize];

            for (int i = 0; i < MaxSize; i++)
            {
                if (i < SettingSize)
                {
                    displayItems[i] = settingItems[i];
                }
                else
                {
                    displayItems[i] = $"{i}:" + Resources.UnknownParameter;
                }
            }
        }
        /// <summary>
        /// 指令設定を更新
        /// </summary>
        public void UpdateDecimal()
        {
            // Only notifications are raised and no stored value changes, because the decimal mode
            // affects presentation alone.
            OnPropertyChanged(() => Label);
            OnPropertyChanged(() => DoubleNumericValue);
            OnPropertyChanged(() => DisplayValueString);
        }
    }
}
