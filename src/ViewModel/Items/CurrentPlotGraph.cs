/*
 * Builds an OxyPlot model with one shared time axis along the bottom and any number of Y axes and
 * lines. Callers run `Initialize` first, add a Y axis under a tag, then add lines that refer to
 * that tag and fill the returned series. Lines and axes are found again by their tag strings for
 * deletion or recolouring.
 */
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace MotorAutoSetup.ViewModel.Items
{
    /// <summary>
    /// 電流グラフ（X軸:時間、Y軸:実電流・指令電流）
    /// </summary>
    public class CurrentPlotGraph
    {
        /// <summary>
        /// Every line's `XAxisKey` refers to this key, so `Initialize` must have added this axis.
        /// </summary>
        private const string AxisXKey = "X";

        /// <summary>
        /// プロットモデル
        /// </summary>
        public PlotModel PlotModel { get; } = new PlotModel();

        /// <summary>
        /// 線と軸をすべて消し、X軸だけにする
        /// </summary>
        public void Initialize()
        {
            // Clearing series and axes first leaves exactly one axis, the time axis, after each
            // call.
            PlotModel.Series.Clear();
            PlotModel.Axes.Clear();
            PlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Key = AxisXKey, Title = "[ms]" });
        }

        public Axis GetAxisX()
        {
            // Returns null until `Initialize` has added the X axis.
            return PlotModel.Axes.FirstOrDefault(a => a.Key == AxisXKey);
        }

        /// <summary>
        /// 全線の時間の最大値（線がなければ0）
        /// </summary>
        public double GetXAxisMax()
        {
            // `DefaultIfEmpty(0)` makes the result 0 when there are no points, because `Max` would
            // throw on an empty sequence.
            return PlotModel.Series.OfType<LineSeries>().SelectMany(s => s.Points).Select(p => p.X).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// Y軸を追加する（同じタグの軸があれば何もしない）
        /// </summary>
        public void AddAxisY(string axisTag, string title, OxyColor color)
        {
            if (PlotModel.Axes.Any(a => a.Key == axisTag))
            {
                return;
            }
            // The tier is the number of left axes already present, so the first Y axis gets tier 0
            // and the second gets tier 1, stacking them outward.
            int tier = PlotModel.Axes.Count(a => a.Position == AxisPosition.Left);
            PlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, PositionTier = tier, Key = axisTag, Title = title, TitleColor = color, TextColor = color, AxislineColor = color });
        }

        /// <summary>
        /// 線を追加する（同じタグの線があるか、軸がない場合はnull）
        /// </summary>
        public LineSeries AddLine(string axisTag, string lineTag, OxyColor color, bool isDash)
        {
            // The `(string)` casts assume every series tag is a string, as every series added here
            // is.
            if (PlotModel.Series.Any(s => (string)s.Tag == lineTag) || !PlotModel.Axes.Any(a => a.Key == axisTag))
            {
                return null;
            }
            // The series starts with no points. The caller adds them to the returned object.
            var series = new LineSeries { YAxisKey = axisTag, XAxisKey = AxisXKey, Tag = lineTag, Color = color, LineStyle = isDash ? LineStyle.Dash : LineStyle.Solid };
            PlotModel.Series.Add(series);
            return series;
        }

        public void DeleteLine(string axisTag, string lineTag)
        {
            // `ToList` takes a snapshot first, because removing from `Series` while enumerating it
            // would throw. Series are matched by line tag alone.
            foreach (var series in PlotModel.Series.Where(s => (string)s.Tag == lineTag).ToList())
            {
                PlotModel.Series.Remove(series);
            }
        }

        public void ChangeLineColor(string axisTag, string lineTag, OxyColor color)
        {
            // Matches on the line tag alone, recolouring every series that carries it.
            foreach (var series in PlotModel.Series.OfType<LineSeries>().Where(s => (string)s.Tag == lineTag))
            {
                series.Color = color;
            }
        }

        public void ChangeYAxisColor(string axisTag, OxyColor color)
        {
            foreach (var axis in PlotModel.Axes.Where(a => a.Key == axisTag))
            {
                // The axis title, tick labels and axis line all take the same colour, matching
                // `AddAxisY`.
                axis.TitleColor = color;
                axis.TextColor = color;
                axis.AxislineColor = color;
            }
        }
    }
}
