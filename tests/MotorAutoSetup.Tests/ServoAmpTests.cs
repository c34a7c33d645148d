/*
 * Checks the ServoAmp's reading from, writing to and storing on the simulated amplifier. A read
 * copies RAM values into both setting and display values. A send writes edited display values to
 * RAM and makes them the new setting. A write stores the selected RAM-versus-EEPROM differences
 * and reports whether a reboot is needed. The tests also cover the refusals of a disconnected or
 * failing link, the renaming of texts by motor type, and the thrust-limit check against the Step3
 * command current.
 */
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
            // Connect has already read the amplifier, so Pr9.02's 3000 is present without an
            // explicit read.
            Assert.Equal(3000, TestAmp.Amp.Parameters.GetParameter(9, 2).SettingValue);
            sim.SetRam(9, 7, 1234);
            Assert.True(TestAmp.Amp.ReadParameters());
            var gain = TestAmp.Amp.Parameters.GetParameter(9, 7);
            Assert.Equal(1234, gain.SettingValue);
            Assert.Equal(1234, gain.DisplayValue);
            Assert.Equal("SIM-200A", TestAmp.Amp.AmpData.ProductNo);
            Assert.Equal(AmpState.Ready, TestAmp.Amp.GetAmpState());
        }

        [Fact]
        public void AnEditedValueIsWrittenToRamAndLeavesTheWriteList()
        {
            var sim = TestAmp.Connect();
            var amp = TestAmp.Amp;
            amp.Parameters.GetParameter(9, 7).NumericValue = 800;
            // An edit makes the write-difference list non-empty and returns true. The list holds
            // only the edited Pr9.07.
            Assert.True(amp.DifferenceParameters.UpdateWriteDifferenceParameterList());
            var diff = Assert.Single(amp.DifferenceParameters.WriteDifferenceParameterList);
            Assert.Equal("Pr9.07", diff.DisplayParameterNo);

            Assert.True(amp.SendParameters(new List<ParametersConfig> { amp.Parameters.GetParameter(9, 7) }));
            Assert.Equal(800, sim.Ram(9, 7));
            Assert.Equal(800, amp.Parameters.GetParameter(9, 7).SettingValue);
            // After the send, setting and display agree, so the list update reports false and
            // leaves the list empty.
            Assert.False(amp.DifferenceParameters.UpdateWriteDifferenceParameterList());
            Assert.Empty(amp.DifferenceParameters.WriteDifferenceParameterList);
        }

        [Fact]
        public void RamValuesDifferingFromEepromAreStoredAndTellWhetherToReboot()
        {
            var sim = TestAmp.Connect();
            var amp = TestAmp.Amp;
            sim.SetRam(9, 7, 700);
            // The simulator's EEPROM holds 500 for Pr9.07. The difference entry shows RAM, 700, as
            // its display value and EEPROM, 500, as its setting value.
            Assert.True(amp.DifferenceParameters.UpdateEepDifferenceParameterList());
            var diff = Assert.Single(amp.DifferenceParameters.EepDifferenceParameterList);
            Assert.Equal(700, diff.DisplayParameterValue);
            Assert.Equal(500, diff.SettingParameterValue);
            Assert.True(amp.WriteParameters());
            // Storing Pr9.07 alone needs no reboot.
            Assert.False(amp.DifferenceParameters.RebootFlag);
            Assert.Equal(700, sim.Eeprom(9, 7));
            Assert.False(amp.DifferenceParameters.UpdateEepDifferenceParameterList());

            // Pr9.02 needs a reboot; an unselected entry is not written.
            sim.SetRam(9, 2, 2500);
            sim.SetRam(9, 8, 150);
            amp.DifferenceParameters.UpdateEepDifferenceParameterList();
            amp.DifferenceParameters.EepDifferenceParameterList.Single(d => d.No == 8).IsSelected = false;
            Assert.True(amp.WriteParameters());
            Assert.True(amp.DifferenceParameters.RebootFlag);
            Assert.Equal(2500, sim.Eeprom(9, 2));
            // Pr9.08 was unselected, so its EEPROM keeps 100 although RAM holds 150. Pr9.02, which
            // was stored, is the one that raises the reboot flag.
            Assert.Equal(100, sim.Eeprom(9, 8));
        }

        [Fact]
        public void ADisconnectedOrFailingAmplifierRefusesReadAndSend()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            var gain = amp.Parameters.GetParameter(9, 7);
            gain.NumericValue = 900;
            AmpConnection.Instance.FailNextAnswer = true;
            Assert.False(amp.SendParameters(new List<ParametersConfig> { gain }));
            // A failed send leaves the setting value at the amplifier's 500 instead of the edited
            // 900.
            Assert.Equal(500, gain.SettingValue);

            AmpConnection.Instance.Disconnect();
            Assert.Equal(AmpState.Disconnected, amp.GetAmpState());
            Assert.False(amp.ReadParameters());
            Assert.False(amp.SendParameters(new List<ParametersConfig> { gain }));
            // After the disconnect, every amplifier call returns false instead of acting on stale
            // data.
            Assert.False(amp.DifferenceParameters.UpdateEepDifferenceParameterList());
        }

        [Fact]
        public void TheMotorTypeRenamesParametersAndAutoSetupTexts()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            Assert.Equal("第1推力リミット", amp.Parameters.GetParameter(0, 13).Name);
            // The Step3 texts follow Pr9.00 only while this handler is attached. The Pr0.13 and
            // Pr9.02 renames are asserted alongside them.
            amp.SetMotorTypeEvent();
            amp.Parameters.GetParameter(9, 0).DisplayValue = 2;
            Assert.Equal("第1トルクリミット", amp.Parameters.GetParameter(0, 13).Name);
            Assert.Equal("極対数", amp.Parameters.GetParameter(9, 2).Name);
            Assert.Equal("r/min", amp.LinearAutoSetupParameterStep3.ChangeCSSpeedUnit);
            Assert.True(amp.MotorTypeSelected);

            amp.ClrMotorTypeEvent();
            amp.Parameters.GetParameter(9, 0).DisplayValue = 1;
            Assert.Equal("第1推力リミット", amp.Parameters.GetParameter(0, 13).Name);
            // The speed unit stays r/min after Pr9.00 returns to 1, which shows the Step3 texts no
            // longer follow the motor type once the handler is cleared.
            Assert.Equal("r/min", amp.LinearAutoSetupParameterStep3.ChangeCSSpeedUnit);
        }

        [Fact]
        public void ACommandCurrentAboveTheThrustLimitIsOver()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            amp.Parameters.GetParameter(0, 13).NumericValue = 150;
            amp.LinearAutoSetupParameterStep3.CommandCurrentPercentOpeSet = 150;
            // The limit is inclusive: a command current of 150 against a Pr0.13 of 150 is not
            // over, and 151 is.
            Assert.False(amp.IsOverThrustLimit);
            amp.LinearAutoSetupParameterStep3.CommandCurrentPercentOpeSet = 151;
            Assert.True(amp.IsOverThrustLimit);
            amp.InitLinearAutoSetupParameter();
            // Resetting the sets brings the command current back to its default, which is within
            // the limit.
            Assert.False(amp.IsOverThrustLimit);
        }
    }
}
