using System;
using System.Collections.Generic;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// MotorAutoSetupのファイルデータ
    /// </summary>
    public class MASFileData
    {
        /// <summary>
        /// ファイル名（拡張子なし）
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 保存日時
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// アンプ情報
        /// </summary>
        public AmpData AmpData { get; set; } = new AmpData();

        /// <summary>
        /// パラメータ
        /// </summary>
        public Parameters Parameters { get; set; } = new Parameters();

        /// <summary>
        /// 計測波形
        /// </summary>
        public WaveGraphics WaveGraphics { get; set; } = new WaveGraphics();

        /// <summary>
        /// リニアオートセットアップの設定（Step2, CoCuRsp, Step3の順）
        /// </summary>
        public List<LinearAutoSetupParameter> LinearAutoSetupParameter { get; } = new List<LinearAutoSetupParameter>();
    }
}
