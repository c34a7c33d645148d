/*
 * Holds one set of linear auto setup settings, bound to the screen and stored in the setup file.
 * Each tracked setter raises the change event with the instance; InputType and
 * ElectricalAnglePulseBase are plain properties that raise nothing. A copy writes the fields
 * directly and then raises one change event and one set-replaced event. The motor type, given
 * through SetMotorType, only switches between torque and thrust wording and the speed unit.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// リニアオートセットアップの設定（1組分）
    /// </summary>
    public class LinearAutoSetupParameter
    {
        #region 定数

        /// <summary>
        /// CS変化量の選択肢 [deg]（インデックス0,1,2）
        /// </summary>
        private static readonly int[] AmountOfCSChangeItems = { 450, 360, 180 };

        /// <summary>
        /// CS変化量の下限値 [deg]
        /// </summary>
        public const int AmountOfCSChangeMin = 90;

        /// <summary>
        /// CS変化量の上限値 [deg]
        /// </summary>
        public const int AmountOfCSChangeMax = 720;

        #endregion

        #region 列挙体

        /// <summary>
        /// 停止パルスの選択
        /// </summary>
        public enum StopPulseSelects
        {
            /// <summary>
            /// Sent as its number in the frame: Auto as 0, Fixed as 1.
            /// </summary>
            Auto = 0,
            Fixed = 1,
        }

        /// <summary>
        /// 制御方式（Pr9.00の値）
        /// </summary>
        public enum ControlMethodDirect
        {
            Linear = 1,
            Rotary = 2,
            VCM = 3,
        }

        /// <summary>
        /// CS変化量の入力方法
        /// </summary>
        public enum InputTypes
        {
            ENUM,
            INT,
        }

        #endregion

        #region メンバー変数

        private StopPulseSelects stopPulseSelect = StopPulseSelects.Auto;
        private bool twoPhaseLockFlag = true;
        private bool mechanicalEndState = true;
        /// <summary>
        /// The default of 450 is the amount at index 0 of the choice table, matching
        /// selectedIndex's default of 0.
        /// </summary>
        private int amountOfCSChange = 450;
        private int selectedIndex;
        /// <summary>
        /// ServoAmp compares this with the Pr0.13 display value; for example, 120 against a limit
        /// of 100 makes IsOverThrustLimit true.
        /// </summary>
        private int commandCurrentPercentOpeSet = 100;
        private int thrustCommandChangeTime = 100;
        private int csSpeed = 10;
        private double detectQvoltageOvershootThreshold = 10.0;
        /// <summary>
        /// Uses the same numbers as Pr9.00. Because it starts as Linear, thrust wording shows until
        /// SetMotorType is called.
        /// </summary>
        private long motorType = (long)ControlMethodDirect.Linear;

        #endregion

        #region イベント

        /// <summary>
        /// 設定値変更イベント
        /// </summary>
        public event Action<LinearAutoSetupParameter> LinearAutoSetupParameterChangeEventHandler;

        /// <summary>
        /// 設定の組ごとの入れ替えイベント（コピー・初期化）
        /// </summary>
        public event Action LinearAutoSetupParameterSelectChangeEventHandler;

        #endregion

        #region プロパティ

        /// <summary>
        /// 停止パルスの選択
        /// </summary>
        public StopPulseSelects StopPulseSelect
        {
            get { return stopPulseSelect; }
            set { stopPulseSelect = value; Changed(); }
        }

        /// <summary>
        /// 二相拘束を行うか
        /// </summary>
        public bool TwoPhaseLockFlag
        {
            get { return twoPhaseLockFlag; }
            set { twoPhaseLockFlag = value; Changed(); }
        }

        /// <summary>
        /// 機械端衝突を検出するか
        /// </summary>
        public bool MechanicalEndState
        {
            get { return mechanicalEndState; }
            set { mechanicalEndState = value; Changed(); }
        }

        /// <summary>
        /// CS変化量の入力方法
        /// </summary>
        public InputTypes InputType { get; set; } = InputTypes.ENUM;

        /// <summary>
        /// CS変化量の選択肢インデックス（ENUM入力時はCS変化量も変わる）
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                // Only ENUM input with an index from 0 to 2 changes the amount, through its setter
                // and so with a change event; for example, index 2 sets 180. Any other index, and
                // every index in INT input, is only stored and raises nothing.
                if (InputType == InputTypes.ENUM && value >= 0 && value < AmountOfCSChangeItems.Length)
                {
                    AmountOfCSChange = AmountOfCSChangeItems[value];
                }
            }
        }

        /// <summary>
        /// CS変化量 [deg]
        /// </summary>
        public int AmountOfCSChange
        {
            get { return amountOfCSChange; }
            set { amountOfCSChange = value; Changed(); }
        }

        /// <summary>
        /// 指令電流 [%]
        /// </summary>
        public int CommandCurrentPercentOpeSet
        {
            get { return commandCurrentPercentOpeSet; }
            set { commandCurrentPercentOpeSet = value; Changed(); }
        }

        /// <summary>
        /// 推力指令変化時間 [ms]
        /// </summary>
        public int ThrustCommandChangeTime
        {
            get { return thrustCommandChangeTime; }
            set { thrustCommandChangeTime = value; Changed(); }
        }

        /// <summary>
        /// CS速度
        /// </summary>
        public int CSSpeed
        {
            get { return csSpeed; }
            set { csSpeed = value; Changed(); }
        }

        /// <summary>
        /// Q電圧検出のオーバーシュートしきい値 [%]
        /// </summary>
        public double DetectQvoltageOvershootThreshold
        {
            get { return detectQvoltageOvershootThreshold; }
            set { detectQvoltageOvershootThreshold = value; Changed(); }
        }

        /// <summary>
        /// 電気角1周期あたりのパルス数
        /// </summary>
        public long ElectricalAnglePulseBase { get; set; }

        /// <summary>
        /// CS変化量の選択肢（表示用）
        /// </summary>
        [XmlIgnore]
        public string[] DisplayItems { get; private set; }

        /// <summary>
        /// 推力（トルク）指令値の名称
        /// </summary>
        public string ChangeThrustCommandValueName => IsRotary ? "トルク指令値 [%]" : "推力指令値 [%]";

        /// <summary>
        /// 推力（トルク）指令変化時間の名称
        /// </summary>
        public string ChangeThrustCommandChangeTimeName => IsRotary ? "トルク指令変化時間 [ms]" : "推力指令変化時間 [ms]";

        /// <summary>
        /// CS速度の単位
        /// </summary>
        public string ChangeCSSpeedUnit => IsRotary ? "r/min" : "mm/s";

        /// <summary>
        /// Only the rotary value 2 gives torque wording and r/min. Linear, VCM and an unselected 0
        /// all give thrust wording and mm/s.
        /// </summary>
        private bool IsRotary => motorType == (long)ControlMethodDirect.Rotary;

        #endregion

        #region メソッド

        /// <summary>
        /// CS変化量の表示用選択肢を作る
        /// </summary>
        public void MakeDisplayItems()
        {
            // Builds "450 deg", "360 deg" and "180 deg" in index order, so a list position equals
            // SelectedIndex. DisplayItems stays null until this runs and is left out of the XML.
            DisplayItems = AmountOfCSChangeItems.Select(x => x + " deg").ToArray();
        }

        /// <summary>
        /// 設定をコピーする
        /// </summary>
        /// <param name="source">コピー元</param>
        public void CopyLinearAutoSetupParameter(LinearAutoSetupParameter source)
        {
            // Fields are written directly so that the setters do not each raise the change event;
            // the single Changed call below covers all of them.
            stopPulseSelect = source.StopPulseSelect;
            twoPhaseLockFlag = source.TwoPhaseLockFlag;
            mechanicalEndState = source.MechanicalEndState;
            InputType = source.InputType;
            // The index and amount are copied as stored, without remapping, so an INT amount such
            // as 275 survives even when the index points elsewhere.
            selectedIndex = source.SelectedIndex;
            amountOfCSChange = source.AmountOfCSChange;
            commandCurrentPercentOpeSet = source.CommandCurrentPercentOpeSet;
            thrustCommandChangeTime = source.ThrustCommandChangeTime;
            csSpeed = source.CSSpeed;
            detectQvoltageOvershootThreshold = source.DetectQvoltageOvershootThreshold;
            // ElectricalAnglePulseBase and the motor type are not copied, so the receiving set
            // keeps its own. Resetting a set by copying a new instance therefore keeps both
            // values.
            Changed();
            // Raised after Changed, so listeners that rebuild for the replaced set already see the
            // new values.
            LinearAutoSetupParameterSelectChangeEventHandler?.Invoke();
        }

        /// <summary>
        /// モータタイプ（Pr9.00）に合わせて名称・単位を切り替える
        /// </summary>
        internal void SetMotorType(long type)
        {
            // Raises the change event so bound names and units refresh; ServoAmp calls this on
            // every set when Pr9.00 changes.
            motorType = type;
            Changed();
        }

        private void Changed()
        {
            LinearAutoSetupParameterChangeEventHandler?.Invoke(this);
        }

        #endregion
    }
}
