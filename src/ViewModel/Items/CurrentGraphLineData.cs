/*
 * Holds one current-graph line: its title, axis and line colours, its points, and the two tags
 * that place it on a plot.
 */
using System.Collections.Generic;
using OxyPlot;

namespace MotorAutoSetup.ViewModel.Items
{
    /// <summary>
    /// 電流グラフの線データ（Y軸タグと線タグの組）
    /// </summary>
    public class CurrentGraphLineData
    {
        /// <summary>
        /// タグの種類（Y*:軸、L*:線）
        /// </summary>
        public enum Code
        {
            Yreal,
            Lreal,
            Ycommand,
            Lcommand,
        }

        /// <summary>
        /// Slot 0 holds the axis tag and slot 1 the line tag. Both stay null until `SetTag` fills
        /// them.
        /// </summary>
        private readonly string[] tag = new string[2];

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 軸の色
        /// </summary>
        public OxyColor AxisColor { get; set; }

        /// <summary>
        /// 線の色
        /// </summary>
        public OxyColor LineColor { get; set; }

        /// <summary>
        /// 線の点のリスト
        /// </summary>
        public List<CurrentGraphPoint> CurrentGraphPointList { get; } = new List<CurrentGraphPoint>();

        /// <summary>
        /// タグを設定する（軸タグは全波形で共通、線タグは波形のインデックスごと）
        /// </summary>
        public void SetTag(Code code, int index)
        {
            // Axis codes are stored without the index, so every waveform with the same code shares
            // one axis tag.
            if (code == Code.Yreal || code == Code.Ycommand)
            {
                tag[0] = code.ToString();
            }
            else
            {
                // A line code gets its index appended: `(Lreal, 2)` becomes "Lreal2", which keeps
                // each waveform's line separate.
                tag[1] = code.ToString() + index;
            }
        }

        /// <summary>
        /// タグを取得する（[0]:軸タグ、[1]:線タグ）
        /// </summary>
        public string[] GetTag()
        {
            return tag;
        }

        /// <summary>
        /// 線タグが一致するか
        /// </summary>
        public bool CompTag(Code code, int index)
        {
            // Only the line tag is compared. `CompTag(Lcommand, 0)` is true only when slot 1 is
            // "Lcommand0".
            return tag[1] == code.ToString() + index;
        }
    }
}
