/*
 * Parameters keeps a list of ParametersConfig entries, found by their (Assort, No) pair with the
 * first match winning and null when absent. Each entry holds a display value and a setting value;
 * a difference between the two marks an unsent edit. Convertible parameters also keep
 * per-motor-type parts. Registering parameter 9-0 hooks its change event, so changing the motor
 * type rewrites the name, unit, increment and decimal places of every convertible parameter.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using System.Linq;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// パラメータ設定
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// パラメータのリスト
        /// </summary>
        private List<ParametersConfig> parametersConfigList;

        /// <summary>
        /// 変換型パラメータのリスト
        /// </summary>
        private List<ConvertibleParameter> convertibleParameterList = new List<ConvertibleParameter>();

        /// <summary>
        /// リブートが必要なパラメータを設定したか
        /// </summary>
        public bool ValidReboot { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Parameters()
        {
            // Starts empty; SetParameters and SetConvertibleParameter fill it.
            this.parametersConfigList = new List<ParametersConfig>();
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Parameters(List<ParametersConfig> paramList)
        {
            // The caller's list is stored directly, so later additions through either reference
            // change both.
            parametersConfigList = paramList;
        }

        /// <summary>
        ///  ParametersのメンバにparametersConfigをセットする
        /// </summary>
        /// <param name="parametersConfig">PrutParametersのメンバ</param>
        public void SetParameters(ParametersConfig parametersConfig)
        {
            this.parametersConfigList.Add(parametersConfig);
            // Removing the handler before adding it keeps a single subscription even if the same
            // 9-0 config is registered twice.
            if (parametersConfig.Assort == 9 && parametersConfig.No == 0)
            {
                parametersConfig.ParameterValueChangeEventHandler -= this.ChangeShowTypeForConvertibleParameters;
                parametersConfig.ParameterValueChangeEventHandler += this.ChangeShowTypeForConvertibleParameters;
            }
        }

        /// <summary>
        /// 変換型パラメータのパーツリストをセットする
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="partsList">パーツリスト</param>
        /// <param name="type">変換型パラメータの種類</param>
        public void SetConvertibleParameter(ParametersConfig param, List<ConvertibleParameterParts> partsList, ConvertibleParameter.ConvertibleType type)
        {
            // A convertible parameter is also added as an ordinary parameter, so the (Assort, No)
            // lookups find it.
            this.SetParameters(param);
            // Only Assort and No are stored with the parts; the matching config is found again on
            // each motor-type change.
            this.convertibleParameterList.Add(new ConvertibleParameter(param.Assort, param.No, partsList, type));
        }

        /// <summary>
        ///  Parametersのメンバからパラメータを取得する
        ///  取得対象がない場合はnull
        /// </summary>
        /// <param name="assortment">部会</param>
        /// <param name="no">番号</param>
        /// <returns>該当のPrutParameters</returns>
        public ParametersConfig GetParameter(int assortment, int no)
        {
            // Returns the first entry with the pair, or null if there is none; a duplicate pair is
            // never reached.
            return this.parametersConfigList.Where(p => p.Assort == assortment && p.No == no).FirstOrDefault();
        }

        /// <summary>
        /// 全パラメータを取得する
        /// </summary>
        /// <returns></returns>
        public List<ParametersConfig> GetAllParameter()
        {
            // Returns the internal list itself, so callers see later additions and their changes
            // to it affect this object.
            return this.parametersConfigList;
        }

        /// <summary>
        /// 変換型パラメータを取得する
        /// </summary>
        /// <param name="assortment">部会</param>
        /// <param name="no">番号</param>
        /// <returns>該当のConvertibleParameter</returns>
        public ConvertibleParameter GetConvertibleParameter(int assortment, int no)
        {
            return this.convertibleParameterList.Where(p => p.Assort == assortment && p.No == no).FirstOrDefault();
        }

        /// <summary>
        ///  Parametersのメンバの表示値をセットする
        ///  取得対象がない場合は設定値をセットしない
        /// </summary>
        /// <param name="assortment">部会</param>
        /// <param name="no">番号</param>
        /// <param name="value">値</param>
        public void SetDisplayValue(int assortment, int no, long value)
        {
            // A missing pair is ignored silently, as in SetValue below.
            ParametersConfig paramData = this.parametersConfigList.Where(p => p.Assort == assortment && p.No == no).FirstOrDefault();
            if (paramData != null)
            {
                paramData.DisplayValue = value;
            }
        }

        /// <summary>
        ///  Parametersのメンバの設定値をセットする
        ///  取得対象がない場合は設定値をセットしない
        /// </summary>
        /// <param name="assortment">部会</param>
        /// <param name="no">番号</param>
        /// <param name="value">値</param>
        public void SetValue(int assortment, int no, long value)
        {
            ParametersConfig paramData = this.parametersConfigList.Where(p => p.Assort == assortment && p.No == no).FirstOrDefault();
            if (paramData != null)
            {
                paramData.SettingValue = value;
            }
        }

    /// <summary>
    /// 変換型パラメータ 機器形式変更
    /// </summary>
    public void ChangeShowTypeForConvertibleParameters(ParametersConfig param)
    {
        // A display value of 0 is treated as Linear; any other value is cast straight to the enum.
        ConvertibleParameter.MotorType showType = ConvertibleParameter.MotorType.Linear;
        if (param.DisplayValue != 0)
        {
            showType = (ConvertibleParameter.MotorType)param.DisplayValue;
        }
        this.ChangeShowTypeForConvertibleParameters(showType);
    }

        /// <summary>
        /// 変換型パラメータ 機器形式変更
        /// </summary>
        /// <param name="showType">機器形式</param>
        public void ChangeShowTypeForConvertibleParameters(ConvertibleParameter.MotorType showType)
        {
            foreach (var convertibleParam in this.convertibleParameterList)
            {
                ParametersConfig target = this.parametersConfigList.Where(p => p.Assort == convertibleParam.Assort && p.No == convertibleParam.No).FirstOrDefault();
                if (target != null)
                {
                    // The parts are indexed by (int)showType - 1; for example, type 2 reads
                    // PartsList[1]. Each parts list must hold an entry for every type used, or the
                    // indexer throws.
                    target.Name = convertibleParam.PartsList[(int)showType - 1].Name;
                    target.Unit = convertibleParam.PartsList[(int)showType - 1].Unit;
                    target.IncreaseValue = convertibleParam.PartsList[(int)showType - 1].IncreaseValue;
                    target.DecimalPlaces = convertibleParam.PartsList[(int)showType - 1].DecimalPlaces;
                }
            }
        }

        /// <summary>
        /// 設定値をDisplayValueにコピー
        /// </summary>
        public void CopySettingToDisplayValue()
        {
            foreach(ParametersConfig pc in this.parametersConfigList)
            {
                // INT-type inputs are set through NumericValue instead of DisplayValue.
                if (pc.InputType == ParametersConfig.InputTypes.INT)
                {
                    pc.NumericValue = pc.SettingValue;
                }
                else
                {
                    pc.DisplayValue = pc.SettingValue;
                }
            }
        }

        /// <summary>
        /// 未送信パラメータがあるかのチェック
        /// </summary>
        /// <returns>未送信パラメータがあるか</returns>
        public bool UnSentParametersCheck()
        {
            // True when any display value differs from its setting; an empty list gives false.
            return this.parametersConfigList.Any(x => x.DisplayValue != x.SettingValue);
        }

        /// <summary>
        /// 小数点表示切替時に値を更新する
        /// </summary>
        internal void UpdateParameterDecimalDisplay()
        {
            foreach (ParametersConfig pc in this.parametersConfigList)
            {
                if (pc.InputType == ParametersConfig.InputTypes.INT)
                {
                    // Only INT-type inputs are refreshed when the decimal display flag changes.
                    pc.UpdateDecimal();
                }
            }
        }
    }
}
