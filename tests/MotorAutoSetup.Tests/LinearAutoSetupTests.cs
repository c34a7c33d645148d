/*
 * Runs the linear auto-setup against the simulated amplifier and checks what each run leaves
 * behind. The wave measurement, the scale-direction run and the low-level LinearAutoSetup state
 * machine are each driven through the ServoAmp that TestAmp.Connect puts on the manager singleton.
 * The tests also cover the refusal paths: amplifier errors, a stop flag, a failed answer, and the
 * start checks for connection, motor type and unsent edits. Each test calls Connect first, so it
 * starts from a fresh amplifier and a fresh ServoAmp.
 */
using System.Linq;
using Conet.Manager;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using MotorAutoSetup.ViewModel.Pages;
using OxyPlot.Series;
using Xunit;

namespace MotorAutoSetup.Tests
{
    public class LinearAutoSetupTests
    {
        /// <summary>
        /// Sets the command current on the CoCuRsp set, runs one wave measurement and returns the
        /// peak of channel 0. A failed run fails the test with the amplifier's message, and a
        /// successful run must leave that message empty.
        /// </summary>
        private static double Measure(int commandPercent)
        {
            var amp = TestAmp.Amp;
            amp.LinearAutoSetupParameterCoCuRsp.CommandCurrentPercentOpeSet = commandPercent;
            Assert.True(amp.WaveGraphicResponse(out string msg), msg);
            Assert.Equal(string.Empty, msg);
            return amp.WaveGraphics.MeasurementDataList.Max(m => m.Ch0Value);
        }

        [Fact]
        public void AMeasurementFillsTheWaveThatTheStep2GraphShows()
        {
            TestAmp.Connect();
            // Measured twice, at 50 and 100 percent, so that the comparison shows the command
            // current reaches the simulated response.
            double small = Measure(50);
            double large = Measure(100);
            Assert.True(large > small);
            var wave = TestAmp.Amp.WaveGraphics;
            // Channel 1 peaks at 6000 here, and the graph's second line peaks at 100 below. The
            // graph therefore divides both channels by 60, and channel 0 is compared against large
            // / 60 for the same reason.
            Assert.Equal(6000, wave.MeasurementDataList.Max(m => m.Ch1Value));
            Assert.False(TestAmp.Amp.IsMeasuring);

            // The graph is filled from the same WaveGraphics object that the run filled, so both
            // lines must have one point per sample.
            var page = new Step2GraphPageVm(true);
            page.ChangeGraphData(wave);
            var lines = page.PlotGraph.PlotModel.Series.Cast<LineSeries>().ToList();
            Assert.Equal(2, lines.Count);
            Assert.Equal(wave.MeasurementDataList.Count, lines[0].Points.Count);
            Assert.Equal(large / 60, lines[0].Points.Max(p => p.Y), 6);
            Assert.Equal(100, lines[1].Points.Max(p => p.Y), 6);
        }

        [Fact]
        public void AHigherCurrentGainGivesAFasterResponse()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            amp.WaveGraphicResponse(out _);
            // Sample 102 is read before and after the gain change. At a fixed point on the rising
            // edge, a faster response shows as a larger value.
            double slow = amp.WaveGraphics.GetMeasurementData(102).Ch0Value;
            var gain = amp.Parameters.GetParameter(9, 7);
            // Pr9.07 starts at 500 in the simulator. It is raised to 2000 and sent to RAM so that
            // the next run uses it.
            gain.NumericValue = 2000;
            amp.SendParameters(new System.Collections.Generic.List<ParametersConfig> { gain });
            amp.WaveGraphicResponse(out _);
            Assert.True(amp.WaveGraphics.GetMeasurementData(102).Ch0Value > slow);
        }

        [Fact]
        public void ARunTheAmplifierEndsInErrorFailsWithAMessage()
        {
            var sim = TestAmp.Connect();
            var amp = TestAmp.Amp;
            bool measuringDuringRun = false;
            // The event only shows what IsMeasuring is while the Start status is raised. The flag
            // then proves the run was marked as measuring mid-way, and the later assertion proves
            // the mark is cleared after a failure.
            amp.ReceiveMeasuringEventHandler += (s, status) => measuringDuringRun |= status == ServoAmp.MeasuringStatus.Start && amp.IsMeasuring;
            sim.NextRunError = (int)LinearAutoSetupData.TwoPhaseLockInfo.MechanicalEndZero;
            Assert.False(amp.WaveGraphicResponse(out string msg));
            Assert.Equal(Resources.MsgMechanicalEndError, msg);
            Assert.True(measuringDuringRun);
            Assert.False(amp.IsMeasuring);

            // A Q voltage detection knows no stop-pulse codes: its error names the codes.
            amp.LinearAutoSetupParameterCoCuRsp.TwoPhaseLockFlag = false;
            sim.NextRunError = 9;
            Assert.False(amp.WaveGraphicResponse(out msg));
            // The two numbers are formatted into the generic failure text as given, with the
            // amplifier's code 9 as the second.
            Assert.Equal(string.Format(Resources.MsgLinearAutoSetupFailed, 128, 9), msg);

            // A failed answer from the link also fails the run. Only a non-empty message is
            // required here, not a particular text.
            AmpConnection.Instance.FailNextAnswer = true;
            Assert.False(amp.WaveGraphicResponse(out msg));
            Assert.NotEqual(string.Empty, msg);
        }

        [Fact]
        public void TheStopFlagEndsARunWithoutAMessage()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            // With the flag set before the run, the run returns false with no message and leaves
            // no samples. That separates a user stop from a failure.
            amp.IsStep2StopMeasuringClick = true;
            Assert.False(amp.WaveGraphicResponse(out string msg));
            Assert.Equal(string.Empty, msg);
            Assert.Empty(amp.WaveGraphics.MeasurementDataList);
            // Cleared so that only the Step3 flag is in play for the scale-direction check that
            // follows.
            amp.IsStep2StopMeasuringClick = false;

            amp.IsStep3StopTuningClick = true;
            Assert.False(amp.ScaleDirectionResponse(out msg));
            Assert.Equal(string.Empty, msg);
        }

        [Fact]
        public void TheScaleDirectionRunReadsBackTheDirectionAndPhase()
        {
            var sim = TestAmp.Connect();
            var amp = TestAmp.Amp;
            // The simulator reports a phase of 240. A successful run writes the direction to
            // Pr3.26 and the phase to Pr9.21, in both setting and display, and then drops
            // IsStep3Tuning.
            sim.CsPhase = 240;
            Assert.True(amp.ScaleDirectionResponse(out string msg));
            Assert.Equal(1, amp.Parameters.GetParameter(3, 26).DisplayValue);
            Assert.Equal(1, amp.Parameters.GetParameter(3, 26).SettingValue);
            Assert.Equal(240, amp.Parameters.GetParameter(9, 21).DisplayValue);
            Assert.False(amp.IsStep3Tuning);

            sim.NextRunError = (int)LinearAutoSetupData.ScaleDirectionInfo.StopZero;
            sim.CsPhase = 60;
            Assert.False(amp.ScaleDirectionResponse(out msg));
            Assert.Equal(Resources.MsgStopPulseError, msg);
            // The failed run reported a phase of 60, but Pr9.21 still holds 240, so a failed run
            // writes nothing back.
            Assert.Equal(240, amp.Parameters.GetParameter(9, 21).DisplayValue);
        }

        [Fact]
        public void ARunMayStartOnlyConnectedWithAMotorTypeAndNothingUnsent()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            // Checks happen in a fixed order. After the disconnect, the motor type is still 0, yet
            // the message is the not-connected one, so the connection is checked first.
            Assert.Equal(string.Empty, amp.MeasurementStartFailedMsg());
            amp.Parameters.GetParameter(9, 7).NumericValue = 1;
            Assert.Equal(Resources.MsgUnsentParameter, amp.ScalingStartFailedMsg());
            // Reverts the Pr9.07 edit so that the unsent check passes and the motor-type check is
            // reached.
            amp.Parameters.CopySettingToDisplayValue();
            amp.Parameters.GetParameter(9, 0).SettingValue = 0;
            amp.Parameters.GetParameter(9, 0).DisplayValue = 0;
            Assert.Equal(Resources.MsgErrorSelectMotorType, amp.MeasurementStartFailedMsg());
            AmpConnection.Instance.Disconnect();
            Assert.Equal(Resources.MsgNotConnected, amp.MeasurementStartFailedMsg());
        }

        [Fact]
        public void TheStateStepsFromWaitingThroughExecuteToSuccessOrError()
        {
            var sim = TestAmp.Connect();
            var set = TestAmp.Amp.LinearAutoSetupParameterStep3;
            // Each call advances the run by one poll. The simulator's RunPolls of 2 makes it take
            // two polls in Execute before it reports the end.
            var run = new LinearAutoSetup();
            run.ScaleDirection(set);
            Assert.Equal(LinearAutoSetup.Status.Waiting, run.NowStatus);
            // The first call sends the run and records the mode it sent. The status is still
            // Waiting until the next poll sees the amplifier running.
            Assert.Equal((byte)LinearAutoSetupData.Mode.ScaleDirection, run.SendMode);
            run.ScaleDirection(set);
            Assert.Equal(LinearAutoSetup.Status.Execute, run.NowStatus);
            run.ScaleDirection(set);
            run.ScaleDirection(set);
            Assert.Equal(LinearAutoSetup.Status.Success, run.NowStatus);

            // The amplifier drops the run: Execute then sees Waiting.
            run = new LinearAutoSetup();
            run.DetectQvoltage(set);
            run.DetectQvoltage(set);
            Assert.Equal(LinearAutoSetup.Status.Execute, run.NowStatus);
            sim.Abort();
            run.DetectQvoltage(set);
            Assert.Equal(LinearAutoSetup.Status.Error, run.NowStatus);
            // Stopping an errored run reports Error again instead of clearing it.
            Assert.Equal(LinearAutoSetup.Status.Error, run.StopLinearAutoSetup());
        }

        [Fact]
        public void ThePulseBaseFollowsPolePitchAndResolution()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            // Pr9.02 is 3000 in the simulator, which is 30.00 mm at 0.01 mm per count.
            amp.CalcElectricalAnglePulseBase();
            // 30.00 mm over 100 nm.
            Assert.Equal(300000, amp.LinearAutoSetupParameterStep2.ElectricalAnglePulseBase);
            // With the pole pitch at 0, the Step3 base is taken from Pr9.30 as it stands.
            amp.Parameters.GetParameter(9, 2).NumericValue = 0;
            amp.Parameters.GetParameter(9, 30).NumericValue = 4096;
            amp.CalcElectricalAnglePulseBase();
            Assert.Equal(4096, amp.LinearAutoSetupParameterStep3.ElectricalAnglePulseBase);
        }
    }
}
