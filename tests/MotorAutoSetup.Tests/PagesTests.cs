/*
 * Drives the view models of the tuning result, Step1 and Step2 pages against the manager singleton
 * and a connected simulator. The tuning result tests build two saved files with flat waves at
 * known levels. Checking their columns on the result page adds their lines to the separately built
 * graph page, so the two pages are coupled only through the manager. The Step1 test checks how the
 * support pitch entry sets Pr9.30 within its limits, and the Step2 test checks that resetting the
 * auto-setup sets notifies the page.
 */
using System.Linq;
using MotorAutoSetup.Model;
using MotorAutoSetup.ViewModel.Pages;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace MotorAutoSetup.Tests
{
    public class PagesTests
    {
        private static MASFileData File(string name, double level)
        {
            // Each file carries the full parameter definitions and ten samples at one level on
            // both channels. Every point of its lines then sits at level / 60.
            var file = new MASFileData { FileName = name, Parameters = ServoAmp.LoadParameterDefinitions() };
            file.WaveGraphics.MeasurementDataList = Enumerable.Range(0, 10).Select(i => new MeasurementData { Index = i, Ch0Value = level, Ch1Value = level }).ToList();
            return file;
        }

        [Fact]
        public void CheckedFileColumnsPutTheirLinesOnTheTuningResultGraph()
        {
            TestAmp.Connect();
            var manager = MotorAutoSetupManager.Instance;
            manager.MASFileList = new System.Collections.Generic.List<MASFileData> { File("a", 600), File("b", 1200) };
            manager.ColumnDataSourceList = new System.Collections.Generic.List<TuningResultColumnData>();
            var page = new MotorAutoSetupTuningResultPageVm();
            var graph = new TuningResultGraphPageVm(false);
            // The first column is the connected amplifier, and the saved files follow in list
            // order.
            Assert.Equal(new[] { Properties.Resources.MsgConnecting, "a", "b" }, page.ViewColumns.Select(c => c.ColumnName));

            page.ViewColumns[2].IsSelected = true;
            page.ViewColumns[1].IsSelected = true;
            var lines = graph.PlotGraph.PlotModel.Series.Cast<LineSeries>().ToList();
            Assert.Equal(4, lines.Count);
            // Two checked columns give a real and a command line each. Their real lines sit at 600
            // / 60 = 10 and 1200 / 60 = 20.
            Assert.Equal(new[] { 10.0, 20.0 }, lines.Where(l => ((string)l.Tag).StartsWith("Lreal")).Select(l => l.Points[0].Y).OrderBy(y => y));

            page.ViewColumns[1].IsSelected = false;
            lines = graph.PlotGraph.PlotModel.Series.Cast<LineSeries>().ToList();
            Assert.Equal(2, lines.Count);
            // Only column "b" is left, so both of its lines sit at 1200 / 60 = 20.
            Assert.All(lines, l => Assert.Equal(20.0, l.Points[0].Y));

            // A colour change recolours that column's lines only.
            page.ViewColumns[2].RealColorName = "緑";
            // The list was read before the colour change, so the change recolours the existing
            // series instead of replacing them.
            Assert.Equal(OxyColors.Green, lines.Single(l => ((string)l.Tag).StartsWith("Lreal")).Color);
            Assert.Equal(OxyColors.Blue, lines.Single(l => ((string)l.Tag).StartsWith("Lcommand")).Color);

            // A refresh of the page redraws the checked column by its wave index, not its place.
            manager.UpdateTuningResultGraph();
            lines = graph.PlotGraph.PlotModel.Series.Cast<LineSeries>().ToList();
            Assert.Equal(2, lines.Count);
            Assert.All(lines, l => Assert.Equal(20.0, l.Points[0].Y));
            // A binding may set the two-phase lock's enabled state; it stays taken from Pr9.00.
            graph.WaveTwoPhaseLockDisplayState = false;
            Assert.True(graph.WaveTwoPhaseLockDisplayState);

            // A reloaded list keeps the columns and their checks.
            manager.MASFileList.Add(File("c", 300));
            page.NotifyMasDataChanged();
            Assert.Equal(4, page.ViewColumns.Count);
            // The added file becomes a fourth column, and the check on "b" survives the rebuild.
            Assert.True(page.ViewColumns[2].IsSelected);
            page.ViewColumns[2].IsSelected = false;
        }

        [Fact]
        public void TheSupportInputPitchSetsPr930WithinItsLimits()
        {
            TestAmp.Connect();
            var manager = MotorAutoSetupManager.Instance;
            var page = new MotorAutoSetupStep1PageVm();
            Assert.Contains(page.Parameters, p => p.Assort == 9 && p.No == 30);
            // The pitch entry is capped at 200000, while Pr9.30 has a cap of its own.
            Assert.Equal(200000, page.SupportInputMagneticPolePitchMaxValue);

            page.SupportInputMagneticPolePitch = 30;
            // At the 100 nm resolution, a pitch of 30 gives 30 mm / 100 nm = 300000 pulses. The
            // same value is written into Pr9.30's display value.
            Assert.Equal(300000, manager.CalcSupportInputPulsePerMagneticPole());
            Assert.Equal(300000, manager.ServoAmp.Parameters.GetParameter(9, 30).DisplayValue);

            page.SupportInputMagneticPolePitch = 200001;
            // A value past the entry's maximum is refused, and the previous value 30 remains.
            Assert.Equal(30, page.SupportInputMagneticPolePitch);
            // Within the pitch limit but past Pr9.30's maximum at this resolution.
            page.SupportInputMagneticPolePitch = 300;
            // A pitch of 300 would give 3000000 pulses, more than Pr9.30 allows. It is refused as
            // well, and Pr9.30 keeps 300000.
            Assert.Equal(30, page.SupportInputMagneticPolePitch);
            Assert.Equal(300000, manager.ServoAmp.Parameters.GetParameter(9, 30).DisplayValue);
            // Reset on the shared manager, because the pitch lives there and not on the page.
            manager.SupportInputMagneticPolePitch = 0;
        }

        [Fact]
        public void AResetOfTheSetsRefreshesStep2sTuningBox()
        {
            TestAmp.Connect();
            var amp = MotorAutoSetupManager.Instance.ServoAmp;
            var page = new MotorAutoSetupStep2PageVm();
            amp.LinearAutoSetupParameterStep2.CommandCurrentPercentOpeSet = 40;
            var changed = new System.Collections.Generic.List<string>();
            page.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Resetting the sets on the ServoAmp raises PropertyChanged on the page. The command
            // current returns from 40 to 100.
            amp.InitLinearAutoSetupParameter();
            Assert.Contains(nameof(page.LinearAutoSetupParameter), changed);
            Assert.Equal(100, page.LinearAutoSetupParameter.CommandCurrentPercentOpeSet);
        }
    }
}
