// Stand-in for PlotView of the OxyPlot.Wpf package, which the registry here does not serve: a
// plain control that holds the plot model and the controller. The renderer is not rebuilt.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel => Model;

        public IController ActualController { get; } = new PlotController();

        Model IView.ActualModel => Model;

        IController IView.ActualController => ActualController;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        public void HideTracker() { }

        public void HideZoomRectangle() { }

        public void InvalidatePlot(bool updateData = true) { }

        public void SetClipboardText(string text) { }

        public void SetCursorType(CursorType cursorType) { }

        public void ShowTracker(TrackerHitResult trackerHitResult) { }

        public void ShowZoomRectangle(OxyRect rectangle) { }
    }
}
