/*
 * Object pairs a raw int with an ObjectsConfig row and formats it through that row's ExchgDecType.
 * Objects holds Object entries in a dictionary keyed by int. ExchgDecType turns negative values
 * into their unsigned form for U8, U16 and U32, widening the range when the magnitude does not fit
 * the stated width; other types print as signed decimals.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// オブジェクトビューの値クラス
    /// </summary>
    public class Object
    {
        /// <summary>
        /// 値
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// 表示用文字列
        /// </summary>
        public string DisplayValue
        {
            get
            {
                // Config defaults to null, so it must be assigned before this property is read, or
                // a NullReferenceException follows.
                return Config.ExchgDecType(Value);
            }
        }

        /// <summary>
        /// オブジェクト定義
        /// </summary>
        public ObjectsConfig Config { get; set; } = null;
    }

    /// <summary>
    /// オブジェクトビューのメインクラス
    /// </summary>
    public class Objects
    {
        /// <summary>
        /// オブジェクト定義および値のディクショナリ
        /// </summary>
        public Dictionary<int, Object> ObjectsDic { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Objects()
        {
            ObjectsDic = new Dictionary<int, Object>();
        }

        /// <summary>
        /// オブジェクト定義および値をコンフィグ情報からディクショナリに変換する
        /// </summary>
        internal void ObjectsToDic()
        {
        }
    }

    /// <summary>
    /// オブジェクト１行分のクラス
    /// </summary>
    public class ObjectsConfig
    {
        /// <summary>
        /// 型識別列挙体
        /// </summary>
        public enum ValueTypes : byte
        {
            /// <summary>
            /// 列挙体
            /// </summary>
            ENUM = 0,
            /// <summary>
            /// 数値
            /// </summary>
            INT = 1,
        }

        /// <summary>
        /// オブジェクト番号 上位
        /// </summary>
        public int ObjectMainNo { get; set; }
        /// <summary>
        /// オブジェクト番号 下位
        /// </summary>
        public int ObjectSubNo { get; set; }
        /// <summary>
        /// 部門
        /// </summary>
        public int Assort { get; set; }
        /// <summary>
        /// 番号
        /// </summary>
        public int No { get; set; }
        /// <summary>
        /// 型識別
        /// </summary>
        public ValueTypes ParameterType { get; set; }
        /// <summary>
        /// 数値 MAX値
        /// </summary>
        public long NumericMax { get; set; }
        /// <summary>
        /// 数値 MIN値
        /// </summary>
        public long NumericMin { get; set; }
        /// <summary>
        /// 値
        /// </summary>
        public int Value { get; set; }
        /// <summary>
        /// オブジェクト名
        /// </summary>
        public string ObjectName { get; set; }
        /// <summary>
        /// 単位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 列挙体 選択肢
        /// </summary>
        public List<string> ParameterSelectionItems { get; set; } = new List<string>();
        /// <summary>
        /// 列挙体 選択肢値
        /// </summary>
        public List<int> ParameterSelectionItemsValue { get; set; } = new List<int>();
        /// <summary>
        /// 比較対象フラグ
        /// </summary>
        public bool ShouldCompare { get; set; }
        /// <summary>
        /// タイプ
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 表示用取得
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>表示用文字列</returns>
        public string ExchgDecType(int value)
        {
            // Type is matched exactly and case-sensitively. A null or unknown Type falls to
            // default and prints the signed value.
            switch (this.Type)
            {
                case "BOOL":
                    // Any nonzero value prints "1"; only zero prints "0".
                    if (value != 0)
                    {
                        return "1";
                    }
                    else
                    {
                        return "0";
                    }
                case "U8":
                    // The int widens to long here, so the unsigned results below, up to
                    // 4294967295, fit.
                    return ToUValue(value, 8).ToString();
                case "U16":
                    return ToUValue(value, 16).ToString();
                case "U32":
                    return ToUValue(value, 32).ToString();
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// 表示用取得
        /// </summary>
        /// <param name="val">値</param>
        /// <param name="bitNum">ビット数</param>
        /// <returns>表示用文字列</returns>
        private static long ToUValue(long val, int bitNum)
        {
            // Non-negative values are returned unchanged at every width.
            if (val > -1)
            {
                ChkValueSizeUn(val, ref bitNum);
                return val;
            }

            switch (bitNum)
            {
                case 8:
                    // Negative U8 values pick their width by magnitude. For example, -1 gives 255,
                    // -300 gives 65536 - 300 = 65236, and -70000 gives 4294967296 - 70000 =
                    // 4294897296.
                    if (val + 65535 < 0)
                    {
                        return 4294967295 + val + 1;
                    }
                    else if (val + 255 < 0)
                    {
                        return 65535 + val + 1;
                    }
                    return 255 + val + 1;
                case 16:
                    // A U16 value below -65535 is treated as 32-bit; otherwise -1 gives 65535.
                    if (val + 65535 < 0)
                    {
                        return 4294967295 + val + 1;
                    }
                    return 65535 + val + 1;
                case 32:
                    // Adds 2^32. For example, -1 gives 4294967295 and int.MinValue gives
                    // 2147483648.
                    return 4294967295 + val + 1;
                default:
                    // Widths other than 8, 16 and 32 leave a negative value as it is.
                    return val;
            }
        }

        /// <summary>
        /// サイズチェック
        /// </summary>
        /// <param name="val">値</param>
        /// <param name="bitNum">ビット数</param>
        private static void ChkValueSizeUn(long val, ref int bitNum)
        {
            // Raises the width to fit a non-negative value. For example, 300 at width 8 becomes
            // 16, and 70000 at width 8 or 16 becomes 32.
            switch (bitNum)
            {
                case 8:
                    if (val > 65535)
                    {
                        bitNum = 32;
                    }
                    else if (val > 255)
                    {
                        bitNum = 16;
                    }
                    break;
                case 16:
                    if (val > 65535)
                    {
                        bitNum = 32;
                    }
                    break;
            }
        }
    }
}
