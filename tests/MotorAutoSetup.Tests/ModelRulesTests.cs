/*
 * Checks the model rules that need no amplifier run. These cover how a parameter's edited value,
 * setting value and highlight relate, and how enum, decimal and motor-type-dependent display
 * works. They also check how a difference entry shows values outside its choices, how object
 * values widen by type, the FFT smoothing, the overshoot figure and the check for required
 * parameter numbers. The decimal test changes IsDecimal on the manager singleton and restores it
 * in finally, so later tests see the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MotorAutoSetup.Model;
using Xunit;

namespace MotorAutoSetup.Tests
{
    public class ModelRulesTests
    {
        /// <summary>
        /// Builds an INT parameter, Pr9.02, with range 0 to 32767, an increase of 0.01 per count
        /// and 2 decimal places.
        /// </summary>
        private static ParametersConfig Int(long value) =>
            new ParametersConfig(9, 2, "磁極ピッチ", ParametersConfig.InputTypes.INT, "mm", value, 32767, 0, null, 0.01, 2, 16);

        /// <summary>
        /// Builds an ENUM parameter, Pr9.00, with range 1 to 3. Its three choices map to the values
        /// 1, 2 and 3.
        /// </summary>
        private static ParametersConfig Enum(long value) =>
            new ParametersConfig(9, 0, "モータタイプ", ParametersConfig.InputTypes.ENUM, "", value, 3, 1, new[] { "A", "B", "C" }, 1, 0, 16);

        [Fact]
        public void AnEditedValueIsUnsentAndHighlightedUntilItIsSet()
        {
            var param = Int(100);
            var parameters = new Parameters(new List<ParametersConfig> { param });
            // An edit changes only the display value. A display value that differs from the
            // setting value is shown yellow and counts as unsent.
            param.NumericValue = 150;
            Assert.Equal("Yellow", param.BgColor);
            Assert.True(parameters.UnSentParametersCheck());

            param.SettingValue = 150;
            Assert.Equal("Transparent", param.BgColor);
            Assert.False(parameters.UnSentParametersCheck());

            param.NumericValue = 120;
            // Copying back restores the display value to the setting value, 120 back to 150, so
            // nothing is unsent.
            parameters.CopySettingToDisplayValue();
            Assert.Equal(150, param.DisplayValue);
            Assert.False(parameters.UnSentParametersCheck());
        }

        [Fact]
        public void AnEnumValueSelectsTheChoiceAboveMinAndBack()
        {
            var param = Enum(1);
            param.DisplayValue = 3;
            // The choice index is the value minus the minimum, so value 3 with minimum 1 gives
            // index 2, which is "C".
            Assert.Equal(2, param.SelectedIndex);
            Assert.Equal("C", param.DisplayValueString);
            Assert.Equal("Yellow", param.BgColor);

            param.SelectedIndex = 0;
            Assert.Equal(1, param.DisplayValue);
            Assert.Equal("Transparent", param.BgColor);
        }

        [Fact]
        public void DecimalDisplayScalesByTheIncreaseAndRoundsBack()
        {
            var param = Int(123);
            try
            {
                MotorAutoSetupManager.Instance.IsDecimal = true;
                // The raw count times the increase: 123 × 0.01 = 1.23.
                Assert.Equal(1.23, param.DoubleNumericValue);
                Assert.Equal("1.23", param.DisplayValueString);
                Assert.Equal("Pr9.02 磁極ピッチ [mm]", param.Label);
                param.DoubleNumericValue = 4.56;
                // Going the other way, 4.56 / 0.01 is 455.99999999999994 in floating point. It
                // must be rounded, not truncated, to give 456.
                Assert.Equal(456, param.DisplayValue);
            }
            finally
            {
                MotorAutoSetupManager.Instance.IsDecimal = false;
            }
            Assert.Equal("456", param.DisplayValueString);
            // Without decimal display the label shows the increase in front of the unit, so [mm]
            // becomes [0.01mm].
            Assert.Equal("Pr9.02 磁極ピッチ [0.01mm]", param.Label);
            // Without decimal display the entry is the raw count.
            param.DoubleNumericValue = 789;
            Assert.Equal(789, param.DisplayValue);
        }

        [Fact]
        public void TheMotorTypeRenamesConvertibleParameters()
        {
            var parameters = new Parameters();
            var motorType = Enum(0);
            parameters.SetParameters(motorType);
            var pitch = Int(0);
            parameters.SetConvertibleParameter(pitch, new List<ConvertibleParameterParts>
            {
                new ConvertibleParameterParts { Name = "磁極ピッチ", Unit = "mm", IncreaseValue = 0.01, DecimalPlaces = 2 },
                new ConvertibleParameterParts { Name = "極対数", Unit = "", IncreaseValue = 1, DecimalPlaces = 0 },
                new ConvertibleParameterParts { Name = "磁極ピッチ(VCM)", Unit = "mm", IncreaseValue = 0.01, DecimalPlaces = 2 },
            }, ConvertibleParameter.ConvertibleType.MotorType);

            // No event is hooked up, yet setting the motor type renames the parameter registered
            // against it. Value n takes the n-th parts entry, so 2 gives the second entry and its
            // 0 decimal places.
            motorType.DisplayValue = 2;
            Assert.Equal("極対数", pitch.Name);
            Assert.Equal(0, pitch.DecimalPlaces);
            motorType.DisplayValue = 3;
            Assert.Equal("磁極ピッチ(VCM)", pitch.Name);
            // Zero (no motor selected) is shown with the linear names.
            parameters.ChangeShowTypeForConvertibleParameters(Int(0));
            Assert.Equal("磁極ピッチ", pitch.Name);
        }

        [Fact]
        public void AnEnumDifferenceOutsideItsChoicesShowsTheNumber()
        {
            var param = Enum(1);
            param.SettingValue = 9;
            var diff = new DifferenceParameter(param);
            // The display value 1 shows its choice. The setting value 9 has no choice and falls
            // back to the number itself.
            Assert.Equal("A", diff.DisplayParameterString);
            Assert.Equal("9", diff.SettingParameterString);
            Assert.Equal("Pr9.00", diff.DisplayParameterNo);
        }

        [Theory]
        [InlineData("BOOL", 5, "1")]
        [InlineData("BOOL", 0, "0")]
        [InlineData("U8", -1, "255")]
        [InlineData("U8", -300, "65236")]
        [InlineData("U8", -70000, "4294897296")]
        [InlineData("U16", -1, "65535")]
        [InlineData("U32", -1, "4294967295")]
        [InlineData("U8", 300, "300")]
        [InlineData("S16", -5, "-5")]
        public void ObjectValuesShowByTheirType(string type, int value, string expected)
        {
            // A negative value of an unsigned type is shown as its unsigned form in 8, 16 or 32
            // bits, the narrowest that holds it. So -300 under U8 gives 65536 - 300 = 65236, while
            // positive and signed values are shown unchanged.
            Assert.Equal(expected, new ObjectsConfig { Type = type }.ExchgDecType(value));
        }

        [Fact]
        public void SmoothingDropsTheLargestAndSmallestOfEachWindow()
        {
            var fft = new FFTParameter { DataNum = 5 };
            // Allocates the amplitude and phase arrays for DataNum samples at the given interval,
            // before the values are copied into them.
            fft.DataInit(1.0 / 12000);
            new double[] { 1, 2, 3, 100, 5 }.CopyTo(fft.DiffAmplitude, 0);
            new double[] { -1, -2, -3, -100, -5 }.CopyTo(fft.DiffPhase, 0);
            Assert.True(fft.SetSmoothing(1));
            // At index 3, the window 3, 100, 5 loses 100 and 3 and keeps 5. The first and last
            // values stay as they were.
            Assert.Equal(new double[] { 1, 2, 3, 5, 5 }, fft.DiffAmplitude);
            Assert.Equal(new double[] { -1, -2, -3, -5, -5 }, fft.DiffPhase);
        }

        [Fact]
        public void OvershootIsTheDifferenceOfThePeaksOverSixty()
        {
            var wave = new WaveGraphics();
            // An empty wave shows "-" instead of a number.
            Assert.Equal("-", wave.OvershootValue);
            wave.MeasurementDataList.Add(new MeasurementData { Index = 0, Ch0Value = 100, Ch1Value = 3000 });
            wave.MeasurementDataList.Add(new MeasurementData { Index = 1, Ch0Value = 0, Ch1Value = 0 });
            // The arguments are index, channel and value. This puts 3060 on channel 0 at index 1,
            // giving peaks of 3060 and 3000, and (3060 - 3000) / 60 = 1.0. The index 7 call falls
            // outside the two samples and changes nothing.
            wave.SetMeasurementValue(1, 0, 3060);
            wave.SetMeasurementValue(7, 0, 9999);
            Assert.Equal("1.0", wave.OvershootValue);
            // Raising channel 1's peak to 3120 turns the difference negative: (3060 - 3120) / 60 =
            // -1.0.
            wave.SetMeasurementValue(0, 1, 3120);
            Assert.Equal("-1.0", wave.OvershootValue);
        }

        [Fact]
        public void AllRequiredParametersMustBeDefined()
        {
            var manager = MotorAutoSetupManager.Instance;
            var defined = manager.ServoAmp.Parameters.GetAllParameter().Select(p => Tuple.Create(p.Assort, p.No)).ToList();
            // The definitions the manager's own ServoAmp loads must cover every required pair.
            // Dropping a single one, Pr16.03, is enough to fail, and so is an empty list.
            Assert.True(manager.AreAllCombinationsPresent(defined));
            defined.Remove(Tuple.Create(16, 3));
            Assert.False(manager.AreAllCombinationsPresent(defined));
            Assert.False(manager.AreAllCombinationsPresent(new List<Tuple<int, int>>()));
        }
    }
}
