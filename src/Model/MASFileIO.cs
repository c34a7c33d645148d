/*
 * Saves and loads setup files as XML through one shared XmlSerializer of the MASFile shape. Saving
 * flattens the parameter table into Assort, No and display-value triples. Loading checks the file,
 * deserializes it and validates it, then rebuilds a fresh parameter table from the embedded
 * definitions. The target is written only after every check passes, so any failure result leaves
 * it as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// MotorAutoSetupファイル（*.lms、XML）の読み書き
    /// </summary>
    public static class MASFileIO
    {
        /// <summary>
        /// 拡張子
        /// </summary>
        private const string FileExtension = ".lms";

        /// <summary>
        /// 読み込み結果
        /// </summary>
        public enum FileLoadResult
        {
            Success,
            DataBlankError,
            NonProductNoError,
            AccessDeniedError,
            OutOfRangeError,
            AnotherError,
            NotSupportExtension,
            Nothing,
        }

        /// <summary>
        /// 保存結果
        /// </summary>
        public enum FileSaveResult
        {
            Success,
            AccessDeniedError,
            AnotherError,
        }

        /// <summary>
        /// ファイルの内容
        /// </summary>
        public class MASFile
        {
            public string FileName { get; set; }

            public DateTime TimeStamp { get; set; }

            public AmpData AmpData { get; set; }

            /// <summary>
            /// The lists start empty, so a file that omits one of these elements still yields an
            /// empty list rather than null.
            /// </summary>
            public List<ParameterValue> Parameters { get; set; } = new List<ParameterValue>();

            public long SamplingCycle { get; set; }

            public List<MeasurementData> Wave { get; set; } = new List<MeasurementData>();

            public List<LinearAutoSetupParameter> LinearAutoSetupParameter { get; set; } = new List<LinearAutoSetupParameter>();
        }

        /// <summary>
        /// パラメータ1つ分の値
        /// </summary>
        public class ParameterValue
        {
            public int Assort { get; set; }

            public int No { get; set; }

            public long Value { get; set; }
        }

        /// <summary>
        /// Built once and reused for every load and save.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(MASFile));

        /// <summary>
        /// ファイルを読み込み、対象のファイルデータに反映する
        /// </summary>
        public static FileLoadResult LoadMASFile(string filePath, MASFileData target)
        {
            // Checks run from cheapest to most costly. A missing path returns Nothing before the
            // extension is examined, and an extension such as .LMS passes because the comparison
            // ignores case.
            if (!File.Exists(filePath))
            {
                return FileLoadResult.Nothing;
            }
            if (!string.Equals(Path.GetExtension(filePath), FileExtension, StringComparison.OrdinalIgnoreCase))
            {
                return FileLoadResult.NotSupportExtension;
            }

            MASFile file;
            try
            {
                // A zero-length file is reported as blank before the XML reader would fail on it.
                if (new FileInfo(filePath).Length == 0)
                {
                    return FileLoadResult.DataBlankError;
                }
                using (var stream = File.OpenRead(filePath))
                {
                    file = (MASFile)Serializer.Deserialize(stream);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return FileLoadResult.AccessDeniedError;
            }
            catch (Exception)
            {
                // Any other failure, including malformed XML that the serializer rejects, maps to
                // AnotherError.
                return FileLoadResult.AnotherError;
            }

            if (string.IsNullOrEmpty(file.AmpData?.ProductNo))
            {
                return FileLoadResult.NonProductNoError;
            }
            // Exactly three sets are required, in Step2, CoCuRsp and Step3 order; a file with two
            // sets, for example, is reported as AnotherError.
            if (file.LinearAutoSetupParameter.Count != 3)
            {
                return FileLoadResult.AnotherError;
            }

            // A fresh table is built for each load, so values from the file never touch the table
            // of a running ServoAmp.
            var parameters = ServoAmp.LoadParameterDefinitions();
            foreach (var value in file.Parameters)
            {
                var param = parameters.GetParameter(value.Assort, value.No);
                // Entries the current definitions do not know are skipped without error.
                if (param == null)
                {
                    continue;
                }
                // Bounds are inclusive: with Min 0 and Max 100, a value of 100 loads but 101
                // aborts the whole load with OutOfRangeError.
                if (value.Value < param.Min || value.Value > param.Max)
                {
                    return FileLoadResult.OutOfRangeError;
                }
                parameters.SetValue(value.Assort, value.No, value.Value);
            }
            parameters.CopySettingToDisplayValue();

            target.FileName = file.FileName;
            target.TimeStamp = file.TimeStamp;
            target.AmpData = file.AmpData;
            target.Parameters = parameters;
            target.WaveGraphics = new WaveGraphics { SamplingCycle = file.SamplingCycle, MeasurementDataList = file.Wave };
            // The sets are appended, so a target that already holds sets ends up with more than
            // three.
            target.LinearAutoSetupParameter.AddRange(file.LinearAutoSetupParameter);
            return FileLoadResult.Success;
        }

        /// <summary>
        /// ファイルデータを「フォルダ/ファイル名.lms」に保存する
        /// </summary>
        public static FileSaveResult SaveMASFile(string folderPath, MASFileData data)
        {
            var file = new MASFile
            {
                FileName = data.FileName,
                TimeStamp = data.TimeStamp,
                AmpData = data.AmpData,
                Parameters = data.Parameters.GetAllParameter().Select(p => new ParameterValue { Assort = p.Assort, No = p.No, Value = p.DisplayValue }).ToList(),
                SamplingCycle = data.WaveGraphics.SamplingCycle,
                Wave = data.WaveGraphics.MeasurementDataList,
                LinearAutoSetupParameter = data.LinearAutoSetupParameter,
            };
            try
            {
                // File.Create overwrites an existing file of the same name, which is data.FileName
                // followed by .lms inside the folder.
                using (var stream = File.Create(Path.Combine(folderPath, data.FileName + FileExtension)))
                {
                    Serializer.Serialize(stream, file);
                }
                return FileSaveResult.Success;
            }
            catch (UnauthorizedAccessException)
            {
                return FileSaveResult.AccessDeniedError;
            }
            catch (IOException)
            {
                // Exceptions of other types are not caught here and reach the caller.
                return FileSaveResult.AnotherError;
            }
        }
    }
}
