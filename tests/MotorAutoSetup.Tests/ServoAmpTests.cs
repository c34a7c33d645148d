using System.Collections.Generic;
using System.Linq;
using Conet.Manager;
using MotorAutoSetup.Model;
using Xunit;

namespace MotorAutoSetup.Tests
{
    public class ServoAmpTests
    {
        [Fact]
        public void ReadBringsTheAmplifierValuesIntoSettingAndDisplay()
        {
            var sim = TestAmp.Connect();
            sim.SetRam(9, 7, 1234);
            Assert.True(TestAmp.Amp.ReadParameters());
            var gain = TestAmp.Amp.Parameters.GetParameter(9, 7);
            Assert.Equal(1234, gain.SettingValue);
            Assert.Equal(1234, gain.DisplayValue);
            Assert.Equal("SIM-200A", TestAmp.Amp.AmpData.ProductNo);
        }
    }
}
