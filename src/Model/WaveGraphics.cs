/*
 * Holds the settings and results of one waveform capture: run status, sampling settings, the two
 * measured channel selections, two trigger conditions, plot colors and the captured samples.
 * Samples live in MeasurementDataList and are addressed by their own Index rather than by list
 * position. Lookups and overwrites therefore search the list and act on the first match.
 * OvershootValue summarizes the captured maxima for display.
 */
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// グラフデータを保持するクラス
    /// </summary>
    public class WaveGraphics
    {
        /// <summary>
        /// 実行状態
        /// </summary>
        public enum Status : int
        {
            /// <summary>初期化した状態</summary>
            Init = 0,
            /// <summary>波形観測中</summary>
            Waiting,
            /// <summary>データ取得前（リクエスト最中）</summary>
            Running,
            /// <summary>データ取得中（CH0）</summary>
            GetDataCh0,
            /// <summary>データ取得中（CH1）</summary>
            GetDataCh1,
            /// <summary>波形観測正常終了</summary>
            Success,
            /// <summary>波形観測エラー終了</summary>
            Error
        };

        /// <summary>
        /// 計測起動トリガ条件（A/B）
        /// </summary>
        public class TriggerParameter
        {
            public byte Target { get; set; }
            public byte Filter { get; set; }
            public int Level { get; set; }
            public byte Slope { get; set; }
            public byte Delay { get; set; }
        }

        /// <summary>
        /// グラフ描画位置（横方向）[1,-1,....] 
        /// </summary>
        public int Index { get; set; } = -1;
        /// <summary>
        /// 状態管理
        /// </summary>
        public Status NowStatus { get; set; }
        /// <summary>
        /// データ取得開始日時
        /// </summary>
        public DateTime? MeasurementTime { get; set; }
        /// <summary>
        /// 計測データリスト
        /// </summary>
        public List<MeasurementData> MeasurementDataList { get; set; }
        /// <summary>
        /// サンプリング周期
        /// </summary>
        public Int64 SamplingCycle { get; set; }
        /// <summary>
        /// 表示時間
        /// </summary>
        public Int16 SamplingTime { get; set; }
        /// <summary>
        /// 計測入力（BASIC)
        /// </summary>
        public byte Ch0 { get; set; }
        /// <summary>
        /// 計測入力（BASIC)
        /// </summary>
        public byte Ch1 { get; set; }
        /// <summary>
        /// 計測起動トリガ位置
        /// </summary>
        public byte TriggerPosition { get; set; }
        /// <summary>
        /// 計測起動トリガ条件（A/B入力の組み合わせ）
        /// </summary>
        public byte TriggerCombination { get; set; }
        /// <summary>
        /// 計測起動トリガ条件（AまたはBのCH0またはCH1どれか）
        /// </summary>
        public TriggerParameter TriggerA { get; set; }
        /// <summary>
        /// 計測起動トリガ条件（AまたはBのCH0またはCH1どれか）
        /// </summary>
        public TriggerParameter TriggerB { get; set; }
        /// <summary>
        /// 潜在色
        /// </summary>
        public OxyColor RealColor { get; set; }
        /// <summary>
        /// 目標色
        /// </summary>
        public OxyColor CommandColor { get; set; }
        /// <summary>
        /// エラー要因
        /// </summary>
        public byte ErrorCode { get; set; }

        /// <summary>
        /// 初期値を設定する
        /// </summary>
        public WaveGraphics()
        {
            // Starts in Init with an empty sample list and fixed default sampling, channel and
            // trigger settings. MeasurementTime is filled with the current time although the
            // property allows null.
            NowStatus = Status.Init;
            MeasurementTime = DateTime.Now;
            MeasurementDataList = new List<MeasurementData>();
            SamplingCycle = 125000;
            SamplingTime = 1;
            Ch0 = 53;
            Ch1 = 50;
            TriggerPosition = 1;
            TriggerCombination = 4;

            // Each trigger gets its own instance, so editing TriggerA never changes TriggerB.
            TriggerA = new TriggerParameter();
            TriggerB = new TriggerParameter();

            TriggerA.Target = 50;
            TriggerA.Filter = 0;
            TriggerA.Level = 1;
            TriggerA.Slope = 4;
            TriggerA.Delay = 0;

            TriggerB.Target = 50;
            TriggerB.Filter = 0;
            TriggerB.Level = -1;
            TriggerB.Slope = 5;
            TriggerB.Delay = 0;

            // Opaque red for RealColor and opaque blue for CommandColor.
            RealColor = OxyColor.FromArgb(255, 255, 0, 0);
            CommandColor = OxyColor.FromArgb(255, 0, 0, 255);
        }

        public string OvershootValue
        {
            get
            {
                // オーバーシュート値 = (CH0最大値 - CH1最大値) / 60 を求める
                if (this.MeasurementDataList.Count == 0)
                    return "-";

                // The two maxima are taken independently and may come from different samples. For
                // example maxima of 130 and 100 give (130 - 100) / 60 = 0.5, formatted as "0.5".
                // An empty list shows "-" instead of reaching Max, which would throw on an empty
                // sequence.
                var SampleData0 = MeasurementDataList.Max(x => x.Ch0Value);
                var SampleData1 = MeasurementDataList.Max(x => x.Ch1Value);

                return ((SampleData0 - SampleData1) * (1.0 / 60.0)).ToString("0.0");
            }
        }
        /// <summary>
        /// サンプリング周期の長さ（ms）
        /// </summary>
        internal double SamplingCycleMsec
        {
            get
            {
                // Divides by 1000 twice, so the default 125000 gives 0.125.
                return this.SamplingCycle / 1000.0 / 1000.0;
            }
        }
        /// <summary>
        /// インデックスを元に計測データを取得する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public MeasurementData GetMeasurementData(int index)
        {
            // Returns the first sample whose Index matches, or null when none does; later samples
            // with the same Index are never reached.
            var wave = MeasurementDataList.Where(m => m.Index == index).FirstOrDefault();

            return wave;
        }
        /// <summary>
        /// インデックスを元に計測データを上書きする
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="ch">[0|1]CH0|CH1</param>
        /// <param name="value">計測値</param>
        public void SetMeasurementValue(int index, int ch, double value)
        {
            var wave = MeasurementDataList.Where(m => m.Index == index).FirstOrDefault();

            // An index with no matching sample is skipped without error.
            if (wave != null)
            {
                // Channel 0 writes Ch0Value and any other number writes Ch1Value.
                if (ch == 0)
                {
                    wave.Ch0Value = value;
                }
                else
                {
                    wave.Ch1Value = value;
                }
            }
        }
    }
}
