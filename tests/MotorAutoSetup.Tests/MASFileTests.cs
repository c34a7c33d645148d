/*
 * Saves the amplifier's parameters, wave and auto-setup sets to a .lms file in a temporary folder,
 * loads the file back and compares the values. It also checks the load result that each kind of
 * broken file gives, and the save result for a missing folder. xUnit builds a new class instance
 * for each test, so every test gets its own folder. Dispose deletes that folder with its contents.
 */
using System;
using System.IO;
using System.Linq;
using MotorAutoSetup.Model;
using Xunit;

namespace MotorAutoSetup.Tests
{
    public class MASFileTests : IDisposable
    {
        /// <summary>
        /// Created when the instance is built, so the folder exists before any test body runs.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("mas").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The file data as MotorAutoSetupManager.SaveCommandExec assembles it.
        /// </summary>
        private static MASFileData FromAmp(string name)
        {
            var amp = TestAmp.Amp;
            var fileData = new MASFileData
            {
                FileName = name,
                AmpData = amp.AmpData,
                TimeStamp = new DateTime(2026, 12, 1, 10, 30, 0),
                Parameters = amp.Parameters,
                WaveGraphics = amp.WaveGraphics,
            };
            // The order Step2, CoCuRsp, Step3 is the order the loaded list is indexed by below,
            // with CoCuRsp at 1 and Step3 at 2.
            fileData.LinearAutoSetupParameter.Add(amp.LinearAutoSetupParameterStep2);
            fileData.LinearAutoSetupParameter.Add(amp.LinearAutoSetupParameterCoCuRsp);
            fileData.LinearAutoSetupParameter.Add(amp.LinearAutoSetupParameterStep3);
            return fileData;
        }

        [Fact]
        public void ASavedFileLoadsBackWithItsValuesWaveAndSets()
        {
            TestAmp.Connect();
            var amp = TestAmp.Amp;
            amp.WaveGraphicResponse(out _);
            amp.Parameters.GetParameter(9, 7).NumericValue = 777;
            amp.LinearAutoSetupParameterCoCuRsp.CommandCurrentPercentOpeSet = 42;
            amp.LinearAutoSetupParameterStep3.InputType = LinearAutoSetupParameter.InputTypes.INT;
            amp.LinearAutoSetupParameterStep3.AmountOfCSChange = 270;
            // SaveMASFile adds the .lms extension to the file name, which is why the load path
            // below is run1.lms.
            Assert.Equal(MASFileIO.FileSaveResult.Success, MASFileIO.SaveMASFile(folder, FromAmp("run1")));

            var loaded = new MASFileData();
            Assert.Equal(MASFileIO.FileLoadResult.Success, MASFileIO.LoadMASFile(Path.Combine(folder, "run1.lms"), loaded));
            Assert.Equal("run1", loaded.FileName);
            Assert.Equal("SIM-200A", loaded.AmpData.ProductNo);
            Assert.Equal(768, loaded.AmpData.InputVoltage);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), loaded.TimeStamp);
            Assert.Equal(777, loaded.Parameters.GetParameter(9, 7).SettingValue);
            Assert.Equal(777, loaded.Parameters.GetParameter(9, 7).DisplayValue);
            Assert.Equal(amp.Parameters.GetAllParameter().Select(p => p.DisplayValue), loaded.Parameters.GetAllParameter().Select(p => p.DisplayValue));
            Assert.Equal(amp.WaveGraphics.MeasurementDataList.Select(m => m.Ch0Value), loaded.WaveGraphics.MeasurementDataList.Select(m => m.Ch0Value));
            // A loaded wave reports Index -1, while the samples themselves match the saved ones.
            Assert.Equal(-1, loaded.WaveGraphics.Index);
            Assert.Equal(3, loaded.LinearAutoSetupParameter.Count);
            Assert.Equal(42, loaded.LinearAutoSetupParameter[1].CommandCurrentPercentOpeSet);
            Assert.Equal(270, loaded.LinearAutoSetupParameter[2].AmountOfCSChange);
        }

        /// <summary>
        /// Writes the given text to a file in the test folder and loads it into an empty
        /// MASFileData, so each case differs from the good file only in its name or content.
        /// </summary>
        private MASFileIO.FileLoadResult Load(string name, string content)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return MASFileIO.LoadMASFile(path, new MASFileData());
        }

        [Fact]
        public void EachBadFileGivesItsLoadResult()
        {
            TestAmp.Connect();
            MASFileIO.SaveMASFile(folder, FromAmp("good"));
            string good = File.ReadAllText(Path.Combine(folder, "good.lms"));

            Assert.Equal(MASFileIO.FileLoadResult.NotSupportExtension, Load("good.txt", good));
            Assert.Equal(MASFileIO.FileLoadResult.DataBlankError, Load("blank.lms", string.Empty));
            // Removing the product number element is enough to reject an otherwise valid file.
            Assert.Equal(MASFileIO.FileLoadResult.NonProductNoError, Load("noproduct.lms", good.Replace("<ProductNo>SIM-200A</ProductNo>", string.Empty)));
            // Every <Value>500</Value> element becomes 99999. Pr9.07 is 500 in the simulator, so
            // at least one parameter leaves its range.
            Assert.Equal(MASFileIO.FileLoadResult.OutOfRangeError, Load("range.lms", good.Replace("<Value>500</Value>", "<Value>99999</Value>")));
            // A file cut off half way cannot be parsed. That falls under the catch-all result, not
            // under one of the specific errors.
            Assert.Equal(MASFileIO.FileLoadResult.AnotherError, Load("broken.lms", good.Substring(0, good.Length / 2)));
            // A path with no file behind it gives Nothing instead of an error.
            Assert.Equal(MASFileIO.FileLoadResult.Nothing, MASFileIO.LoadMASFile(Path.Combine(folder, "missing.lms"), new MASFileData()));
        }

        [Fact]
        public void SavingIntoAFolderThatIsNotThereFails()
        {
            TestAmp.Connect();
            Assert.Equal(MASFileIO.FileSaveResult.AnotherError, MASFileIO.SaveMASFile(Path.Combine(folder, "none"), FromAmp("x")));
        }
    }
}
