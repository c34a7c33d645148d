using System.Linq;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using Xunit;

namespace MotorAutoSetup.Tests
{
    public class AutoTuningTests
    {
        /// <summary>
        /// A made response of 64 bins: -9 dB and a phase falling 15 degrees a bin.
        /// </summary>
        private static FFTParameter MadeCurve(int pnVoltage, double phaseStep, double output)
        {
            TestAmp.Connect();
            var fft = new FFTParameter { DataNum = 64, PNvoltage = pnVoltage };
            fft.SetCarrierFrequency(1);
            fft.DataInit(1.0 / 12000);
            fft.SetFFTGainConf(768);
            for (int i = 0; i < fft.DataNum; i++)
            {
                fft.DiffAmplitude[i] = -9;
                fft.DiffPhase[i] = -phaseStep * i;
                fft.OriginalOutput[i] = output;
            }
            return fft;
        }

        [Fact]
        public void TheGainsComeFromTheMinus45DegreePointWithinThePNVoltage()
        {
            double kp = 500, ki = 100;
            Assert.True(MadeCurve(1000, 0, 1000).FFTMeasure(ref kp, ref ki));
            Assert.Equal((500, 100), (kp, ki));

            Assert.True(MadeCurve(1000, 15, 1000).FFTMeasure(ref kp, ref ki));
            Assert.True(kp > 0 && kp <= 32767 && ki > 0 && ki <= 32767, $"{kp} {ki}");
            Assert.Equal((double)(long)kp, kp);

            // A low PN voltage shrinks the current response magnification, and the gains with it.
            double limitedKp = 0, limitedKi = 0;
            Assert.True(MadeCurve(3, 15, 1000).FFTMeasure(ref limitedKp, ref limitedKi));
            Assert.True(limitedKp < kp && limitedKi < ki, $"{limitedKp} {limitedKi}");

            Assert.False(MadeCurve(1000, 15, 100).FFTMeasure(ref kp, ref ki));
            Assert.Equal((0, 0), (kp, ki));
        }

        private static (long, long) Tune(double resistance, double inductance)
        {
            var sim = TestAmp.Connect();
            sim.Resistance = resistance;
            sim.Inductance = inductance;
            var amp = TestAmp.Amp;
            Assert.True(amp.AutoTuningResponse(out string msg), msg);
            long kp = amp.Parameters.GetParameter(9, 7).DisplayValue;
            long ki = amp.Parameters.GetParameter(9, 8).DisplayValue;
            Assert.Equal((kp, ki), (sim.Ram(9, 7), sim.Ram(9, 8)));
            Assert.False(amp.Parameters.UnSentParametersCheck());
            return (kp, ki);
        }

        [Fact]
        public void ATuningRunSendsGainsThatFollowTheMotor()
        {
            var gains = Tune(2, 5);
            Assert.NotEqual((500L, 100L), gains);
            var moreInductance = Tune(2, 10);
            Assert.True(moreInductance.Item1 > gains.Item1);
            var moreResistance = Tune(4, 5);
            Assert.True(moreResistance.Item2 > gains.Item2);
        }

        [Fact]
        public void ATooSmallResponseEndsTheRunAndKeepsTheGains()
        {
            var sim = TestAmp.Connect();
            sim.Resistance = 100;
            sim.Inductance = 250;
            var amp = TestAmp.Amp;
            bool tuningDuringRun = false;
            amp.ReceiveAutoTuningEventHandler += (s, status) => tuningDuringRun |= status == ServoAmp.TuningStatus.Start && amp.IsStep2Tuning;
            Assert.False(amp.AutoTuningResponse(out string msg));
            Assert.Equal(Resources.MsgResponseTooSmall, msg);
            Assert.Equal(500, sim.Ram(9, 7));
            Assert.Equal(500, amp.Parameters.GetParameter(9, 7).DisplayValue);
            Assert.True(tuningDuringRun);
            Assert.False(amp.IsStep2Tuning);

            sim.NextRunError = 3;
            Assert.False(amp.AutoTuningResponse(out msg));
            Assert.Equal(string.Format(Resources.MsgLinearAutoSetupFailed, 128, 3), msg);
        }
    }
}
