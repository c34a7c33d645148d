using System;
using System.Collections.Generic;
using System.Linq;
using ConetUI.ViewModel;
using MotorAutoSetup.Model;
using OxyPlot;

namespace MotorAutoSetup.ViewModel.Pages
{
    /// <summary>
    /// Tuning Result画面のカラム（接続中のアンプまたは読み込んだファイル1つ分）
    /// </summary>
    public class TuningResultColumnData : ViewModelBase
    {
        /// <summary>
        /// 線の色の選択肢
        /// </summary>
        private static readonly Dictionary<string, OxyColor> Colors = new Dictionary<string, OxyColor>
        {
            { "赤", OxyColors.Red },
            { "青", OxyColors.Blue },
            { "緑", OxyColors.Green },
            { "橙", OxyColors.Orange },
            { "紫", OxyColors.Purple },
            { "黒", OxyColors.Black },
        };

        private bool isSelected;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TuningResultColumnData(string columnName, MASFileData masFileData)
        {
            this.ColumnName = columnName;
            this.MASFileData = masFileData;
        }

        /// <summary>
        /// カラム名
        /// </summary>
        public string ColumnName { get; }

        /// <summary>
        /// ファイルデータ
        /// </summary>
        public MASFileData MASFileData { get; }

        /// <summary>
        /// 表示するパラメータ
        /// </summary>
        public List<ParametersConfig> ParameterList => MASFileData.Parameters.GetAllParameter();

        /// <summary>
        /// 色の選択肢
        /// </summary>
        public IEnumerable<string> ColorItems => Colors.Keys;

        /// <summary>
        /// グラフに表示するか（変更はUpdateColumnDataEventで通知する）
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(() => IsSelected);
                MotorAutoSetupManager.Instance.UpdateColumnDataEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 実電流の線の色
        /// </summary>
        public string RealColorName
        {
            get { return ColorName(MASFileData.WaveGraphics.RealColor); }
            set
            {
                MASFileData.WaveGraphics.RealColor = Colors[value];
                MotorAutoSetupManager.Instance.ChangeColorGraph(MASFileData.WaveGraphics.Index);
            }
        }

        /// <summary>
        /// 指令電流の線の色
        /// </summary>
        public string CommandColorName
        {
            get { return ColorName(MASFileData.WaveGraphics.CommandColor); }
            set
            {
                MASFileData.WaveGraphics.CommandColor = Colors[value];
                MotorAutoSetupManager.Instance.ChangeColorGraph(MASFileData.WaveGraphics.Index);
            }
        }

        private static string ColorName(OxyColor color)
        {
            return Colors.FirstOrDefault(c => c.Value == color).Key;
        }
    }
}
