/*
 * Describes a parameter whose name and unit depend on the motor type. It keeps its Assort and No
 * plus a list with one ConvertibleParameterParts per motor type, holding the name, unit, step and
 * decimal places to show.
 */
using System.Collections.Generic;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// 変換型パラメータ（モータタイプにより名称・単位が変わるパラメータ）
    /// </summary>
    public class ConvertibleParameter
    {
        /// <summary>
        /// モータタイプ（Pr9.00の値）
        /// </summary>
        public enum MotorType
        {
            /// <summary>
            /// These numbers match the Pr9.00 values that ServoAmp compares against, such as 2 for
            /// the rotary branch of the pulse-base calculation.
            /// </summary>
            Linear = 1,
            Rotary = 2,
            VCM = 3,
        }

        /// <summary>
        /// 変換型パラメータの種類
        /// </summary>
        public enum ConvertibleType
        {
            MotorType,
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConvertibleParameter(int assort, int no, List<ConvertibleParameterParts> partsList, ConvertibleType type)
        {
            this.Assort = assort;
            this.No = no;
            this.PartsList = partsList;
        }

        /// <summary>
        /// 部会
        /// </summary>
        public int Assort { get; }

        /// <summary>
        /// 番号
        /// </summary>
        public int No { get; }

        /// <summary>
        /// モータタイプ順のパーツリスト
        /// </summary>
        public List<ConvertibleParameterParts> PartsList { get; }
    }

    /// <summary>
    /// 変換型パラメータのモータタイプ別の名称・単位
    /// </summary>
    public class ConvertibleParameterParts
    {
        public string Name { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// IncreaseValue and DecimalPlaces come from required attributes of a Parts element in the
        /// definition file, so a Parts element without them fails the load.
        /// </summary>
        public double IncreaseValue { get; set; }

        public int DecimalPlaces { get; set; }
    }
}
