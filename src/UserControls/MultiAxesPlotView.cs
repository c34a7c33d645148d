/*
 * Changes the mouse wheel of an OxyPlot PlotView so that one wheel step zooms every zoom-enabled
 * axis together. On Initialized, the unmodified wheel is bound to a command that builds a
 * MultipleAxesZoomStepManipulator from the wheel delta and calls its Started method directly.
 * Started then zooms each axis around the pointer position and asks the plot to redraw without
 * updating its data.
 */
using System;
using System.Windows.Automation.Peers;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;

namespace MotorAutoSetup.UserControls
{
    public class MultiAxesPlotView : PlotView
    {
        public class MultipleAxesZoomStepManipulator : MouseManipulator
        {
            /// <summary>
            /// Relative zoom amount for one call. Started turns it into a zoom factor of 1 + Step.
            /// </summary>
            public double Step { get; set; }

            public MultipleAxesZoomStepManipulator(IPlotView plotView) : base(plotView) { }

            public override void Started(OxyMouseEventArgs e)
            {
                base.Started(e);

                // 全てのAxisがZoom操作不可な場合、処理を抜ける
                var isExec = false;
                foreach (var axis in base.PlotView.ActualModel.Axes)
                { 
                    // isExec ends true when at least one non-null axis allows zooming.
                    isExec = isExec || axis != null && axis.IsZoomEnabled;
                }
                
                if (isExec == false)
                { 
                    return; 
                }

                // Example: a wheel delta of 120 gives Step 0.12 and factor 1.12, while -120 gives
                // 0.88. A factor below 0.1 is raised to 0.1, so a large negative step can never
                // reach zero or a negative zoom.
                var factor = 1 + this.Step;
                if (factor < 0.1) { factor = 0.1; }

                if (base.PlotView.ActualModel.PlotArea.Contains(e.Position))
                {
                    // 全てのAxisに対して、拡大縮小処理を実施する
                    foreach (var axis in base.PlotView.ActualModel.Axes)
                    {
                        ZoomAxisAt(axis, factor, e.Position);
                    }
                }
                else
                {
                    // Outside the plot area, only this manipulator's XAxis and YAxis are zoomed
                    // instead of every axis.
                    ZoomAxisAt(this.XAxis, factor, e.Position);
                    ZoomAxisAt(this.YAxis, factor, e.Position);
                }
                this.PlotView.InvalidatePlot(false);
                e.Handled = true;
            }

            private static void ZoomAxisAt(Axis axis, double factor, ScreenPoint position)
            {
                if (axis is null) { return; }
                if (!axis.IsZoomEnabled) { return; }
                // Each axis converts the screen coordinate along its own direction into a data
                // value and zooms around it, so the value under the pointer stays in place.
                if (axis.IsHorizontal())
                {
                    var xr = axis.InverseTransform(position.X);
                    axis.ZoomAt(factor, xr);
                }
                else if (axis.IsVertical())
                {
                    var yr = axis.InverseTransform(position.Y);
                    axis.ZoomAt(factor, yr);
                }
            }
        }

        public MultiAxesPlotView()
        {
            this.Initialized += this.MultiAxesPlotView_Initialized;
        }

        static void HandleMultipleAxesZoomByWheel(IPlotView view, OxyMouseWheelEventArgs args, double factor = 1.0)
        {
            // The wheel delta is scaled by 0.001 and by the optional factor. The manipulator is
            // created just for this single call.
            var delta = args.Delta * 0.001 * factor;
            var manipulator = new MultipleAxesZoomStepManipulator(view) { Step = delta };
            manipulator.Started(args);
        }

        private void MultiAxesPlotView_Initialized(object sender, EventArgs e)
        {
            // Unmodified wheel events on ActualController go to this command. Wheel input with
            // modifier keys keeps whatever binding the controller already had.
            this.ActualController.BindMouseWheel(OxyModifierKeys.None, new DelegatePlotCommand<OxyMouseWheelEventArgs>(
                (view, controller, args) =>
                {
                    HandleMultipleAxesZoomByWheel(view, args, 1);
                }
            ));
        }
    }
}
