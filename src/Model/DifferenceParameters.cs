/*
 * Builds two lists of parameters whose values differ. One holds parameters whose display value no
 * longer matches their setting value; the other holds parameters whose RAM and EEPROM values on
 * the amplifier disagree. Each update builds a new list and replaces the previous list object, so
 * a caller holding the old list keeps its old contents. The live parameters are not changed here,
 * because the EEPROM list is built from copies.
 */
using System.Collections.Generic;
using Conet.Manager;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// 書き込み対象の差分パラメータ一覧
    /// </summary>
    public class DifferenceParameters
    {
        /// <summary>EEPROMへ書き込み可能な属性</summary>
        internal const long AttribEeprom = 16;

        /// <summary>電源再投入が必要な属性</summary>
        internal const long AttribReboot = 32;

        private readonly Parameters parameters;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DifferenceParameters(Parameters parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// 未送信（表示値と設定値が異なる）パラメータの一覧
        /// </summary>
        public List<DifferenceParameter> WriteDifferenceParameterList { get; private set; } = new List<DifferenceParameter>();

        /// <summary>
        /// RAMとEEPROMの値が異なるパラメータの一覧（表示値:RAM、設定値:EEPROM）
        /// </summary>
        public List<DifferenceParameter> EepDifferenceParameterList { get; private set; } = new List<DifferenceParameter>();

        /// <summary>
        /// 直前のEEPROM書き込みに電源再投入が必要なパラメータが含まれていたか
        /// </summary>
        public bool RebootFlag { get; internal set; }

        /// <summary>
        /// 未送信パラメータの一覧を更新する
        /// </summary>
        /// <returns>未送信パラメータがあるならtrue</returns>
        public bool UpdateWriteDifferenceParameterList()
        {
            var list = new List<DifferenceParameter>();
            foreach (var param in parameters.GetAllParameter())
            {
                // An edited value that has not been sent yet. SendParameters copies DisplayValue
                // into SettingValue on success, which drops the entry at the next update.
                if (param.DisplayValue != param.SettingValue)
                {
                    list.Add(new DifferenceParameter(param));
                }
            }
            WriteDifferenceParameterList = list;
            return list.Count > 0;
        }

        /// <summary>
        /// アンプのRAMとEEPROMの値が異なるパラメータの一覧を更新する
        /// </summary>
        /// <returns>差分があるならtrue</returns>
        public bool UpdateEepDifferenceParameterList()
        {
            var link = AmpConnection.Instance;
            var list = new List<DifferenceParameter>();
            foreach (var param in parameters.GetAllParameter())
            {
                // AttribEeprom is a bit flag tested with a bitwise AND, so only parameters whose
                // Attrib has that bit set are compared.
                if ((param.Attrib & AttribEeprom) != AttribEeprom)
                {
                    continue;
                }
                // Any failed read discards what was gathered so far. A false result therefore
                // means either that there is no difference or that a read failed.
                if (!link.ReadRam(param.Assort, param.No, out long ram) || !link.ReadEeprom(param.Assort, param.No, out long eep))
                {
                    EepDifferenceParameterList = new List<DifferenceParameter>();
                    return false;
                }
                if (ram != eep)
                {
                    // A copy built with the EEPROM value as its value argument and the RAM value
                    // as DisplayValue, so the live parameter stays untouched.
                    var diff = new ParametersConfig(param.Assort, param.No, param.Name, param.InputType, param.Unit,
                        eep, param.Max, param.Min, param.SelectItems, param.IncreaseValue, param.DecimalPlaces, param.Attrib);
                    diff.DisplayValue = ram;
                    list.Add(new DifferenceParameter(diff));
                }
            }
            EepDifferenceParameterList = list;
            return list.Count > 0;
        }
    }
}
