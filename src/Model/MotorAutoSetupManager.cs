/*
 * Keeps one shared instance that links the motor auto-setup window, the servo amplifier model and
 * the loaded data files. Start creates and shows the window and attaches its Closing and Closed
 * handlers. Closed resets the amplifier, the lists and the counters so that the next Start begins
 * empty. Column selections on the tuning-result screen arrive through RefreshGraph,
 * ChangeColorGraph and UpdateTuningResultGraph, which set selectGridNum and then raise the
 * parameterless graph events; GetColumnWaveData finds the wave by that field. The save, write and
 * EEPROM commands open their own dialogs, and CloseDialog shuts any open dialogs before a
 * reconnect or a close is handled. Members that use the window need Start to have run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ConetUI;
using MotorAutoSetup.Properties;
using MotorAutoSetup.View;
using MotorAutoSetup.View.Dialogs;
using MotorAutoSetup.ViewModel;
using MotorAutoSetup.ViewModel.Dialogs;
using MotorAutoSetup.ViewModel.Pages;
using static ConetUI.MessageDialog;

namespace MotorAutoSetup.Model
{
    /// <summary>
    /// MotorAutoSetup 管理クラス
    /// </summary>
    public class MotorAutoSetupManager
    {
        #region シングルトンインスタンス

        /// <summary>
        /// シングルトン インスタンス
        /// </summary>
        public static MotorAutoSetupManager Instance { get; } = new MotorAutoSetupManager();

        #endregion

        #region デリゲート

        /// <summary>
        /// グラフデータ追加イベント
        /// </summary>
        public delegate void ReceiveAddGraphDataEvent();

        /// <summary>
        /// グラフデータ変更イベント
        /// </summary>
        public delegate void ReceiveChangeGraphDataEvent();

        /// <summary>
        /// グラフデータ削除イベント
        /// </summary>
        public delegate void ReceiveDeleteGraphDataEvent();

        /// <summary>
        /// グラフデータ更新イベント
        /// </summary>
        public delegate void UpdateGraphDataEvent();

        #endregion

        #region メンバー変数

        /// <summary>
        /// Holds the (assort, no) pairs that a valid parameter set must contain;
        /// AreAllCombinationsPresent rebuilds it on every call.
        /// </summary>
        private List<Tuple<int, int>> requiredParameterList;

        /// <summary>
        /// The window is null until Start runs and is null again after Closed, so IsWindowVisible
        /// tests only this reference.
        /// </summary>
        private MotorAutoSetupWindow motorAutoSetupWindow;

        /// <summary>
        /// Backing field for the pitch that CalcSupportInputPulsePerMagneticPole divides by
        /// parameter 9-1.
        /// </summary>
        private long supportInputMagneticPolePitch;

        /// <summary>
        /// Wave Index of the column being acted on. It is set before each graph event is raised,
        /// and GetColumnWaveData matches against it.
        /// </summary>
        private int selectGridNum;

        /// <summary>
        /// Number of currently checked columns. RefreshGraph adds one for each check and removes
        /// one for each uncheck.
        /// </summary>
        private int nowCheckNum;

        /// <summary>
        /// Checked count after the previous RefreshGraph call, used to spot the step from no
        /// checked columns to one.
        /// </summary>
        private int oldCheckNum;

        /// <summary>
        /// True from the start of Closing until the close is cancelled or Closed resets it, so
        /// Close does not ask the window to close a second time.
        /// </summary>
        private bool isCloseWindow;

        /// <summary>
        /// Kept after opening so that CloseDialog can close it on reconnect or window close; it
        /// stays null until first opened.
        /// </summary>
        private CopyMASDataDialog copyMASDataDialog;

        /// <summary>
        /// Set from outside through the EditMASDataColumnDialog property and closed by CloseDialog
        /// like the other dialogs.
        /// </summary>
        private EditMASDataColumnDialog editMASDataColumnDialog;

        /// <summary>
        /// Created anew by every WriteCommandExec call that passes validation; CloseDialog closes
        /// the latest one.
        /// </summary>
        private ParameterWriteDialog parameterWriteDialog;

        /// <summary>
        /// Created anew by every WriteEEPROMCommandExec call; CloseDialog closes the latest one.
        /// </summary>
        private WriteEepromDialog writeEepromDialog;

        /// <summary>
        /// Backing field for IsDecimal, read by CalcSupportInputMagneticPolePitchMaxValue to choose
        /// between its two formulas.
        /// </summary>
        private bool isDecimal;

        /// <summary>
        /// Next wave Index handed to a column whose wave has none (-1). It starts at 1 and counts
        /// up, and Closed resets it to 1.
        /// </summary>
        private int waveIndex = 1;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private MotorAutoSetupManager()
        {
        }

        #endregion

        #region イベント

        /// <summary>
        /// グラフデータ変更イベントハンドラ
        /// </summary>
        public event ReceiveChangeGraphDataEvent ReceiveChangeGraphDataEventHandler;

        /// <summary>
        /// グラフデータ追加イベントハンドラ
        /// </summary>
        public event ReceiveAddGraphDataEvent ReceiveAddGraphDataEventHandler;

        /// <summary>
        /// グラフデータ削除イベントハンドラ
        /// </summary>
        public event ReceiveDeleteGraphDataEvent ReceiveDeleteGraphDataEventHandler;

        /// <summary>
        /// Y軸色変更イベントハンドラ
        /// </summary>
        public event ReceiveDeleteGraphDataEvent YaxisColorChangeDataEventHandler;

        /// <summary>
        /// 線色変更イベントハンドラ
        /// </summary>
        public event ReceiveDeleteGraphDataEvent LineColorChangeDataEventHandler;

        /// <summary>
        /// グラフデータ更新イベントハンドラ
        /// </summary>
        public event UpdateGraphDataEvent UpdateGraphDataEventHandler;

        #endregion

        #region プロパティ

        /// <summary>
        /// サーボアンプ
        /// </summary>
        public ServoAmp ServoAmp { get; set; } = new ServoAmp();

        /// <summary>
        /// MASファイルデータのリスト
        /// </summary>
        public List<MASFileData> MASFileList { get; set; } = new List<MASFileData>();

        /// <summary>
        /// Tuning Result画面のカラムデータのリスト
        /// </summary>
        public List<TuningResultColumnData> ColumnDataSourceList { get; set; } = new List<TuningResultColumnData>();

        /// <summary>
        /// カラムデータ更新イベント
        /// </summary>
        public EventHandler UpdateColumnDataEvent { get; set; }

        /// <summary>
        /// 選択中の波形データインデックス
        /// </summary>
        public int SelectWaveDataIndex { get; set; }

        /// <summary>
        /// ウィンドウが表示されているか
        /// </summary>
        public bool IsWindowVisible
        {
            get
            {
                // This is true even while the window is hidden by Hide, because only Closed clears
                // the reference.
                return motorAutoSetupWindow != null;
            }
        }

        /// <summary>
        /// ウィンドウがアクティブか
        /// </summary>
        public bool IsWindowActive
        {
            get
            {
                // There is no null check, so reading this before Start or after Closed throws
                // NullReferenceException.
                return motorAutoSetupWindow.IsActive;
            }
        }

        /// <summary>
        /// メインウィンドウのスプラッシュダイアログ表示処理
        /// </summary>
        public Action<string> MainWindowShowSplashDialog { get; set; }

        /// <summary>
        /// メインウィンドウのスプラッシュダイアログ終了処理
        /// </summary>
        public Action MainWindowCloseSplashDialog { get; set; }

        /// <summary>
        /// サポート入力磁極ピッチ
        /// </summary>
        public long SupportInputMagneticPolePitch
        {
            get
            {
                return supportInputMagneticPolePitch;
            }
            set
            {
                supportInputMagneticPolePitch = value;
            }
        }

        /// <summary>
        /// Edit MASDataColumn Dialog
        /// </summary>
        public EditMASDataColumnDialog EditMASDataColumnDialog
        {
            get
            {
                return editMASDataColumnDialog;
            }
            set
            {
                editMASDataColumnDialog = value;
            }
        }

        /// <summary>
        /// 小数点表示か
        /// </summary>
        public bool IsDecimal
        {
            get
            {
                return isDecimal;
            }
            set
            {
                isDecimal = value;
                // The live amplifier parameters and every loaded file's parameters are refreshed,
                // so all displays follow the new flag together.
                ServoAmp.Parameters.UpdateParameterDecimalDisplay();
                foreach (var fileData in MASFileList)
                {
                    fileData.Parameters.UpdateParameterDecimalDisplay();
                }
            }
        }

        #endregion

        /// <summary>
        /// 選択中のカラムの波形データを取得する
        /// </summary>
        /// <returns>波形データ 該当がない場合はnull</returns>
        public WaveGraphics GetColumnWaveData()
        {
            // Returns the first column whose wave Index equals selectGridNum. It returns null when
            // none matches, including when the list is empty.
            foreach (var item in ColumnDataSourceList)
            {
                if (item.MASFileData.WaveGraphics.Index == selectGridNum)
                {
                    return item.MASFileData.WaveGraphics;
                }
            }
            return null;
        }

        /// <summary>
        /// Y軸の色を取得する
        /// </summary>
        /// <returns>実測値と指令値の色 選択中のカラムがない場合はnull</returns>
        public OxyPlot.OxyColor[] GetYAxisColor()
        {
            // Element 0 is the measured colour and element 1 the command colour, both taken from
            // the first selected column.
            var colors = new OxyPlot.OxyColor[2];
            foreach (var item in ColumnDataSourceList)
            {
                if (item.IsSelected)
                {
                    colors[0] = item.MASFileData.WaveGraphics.RealColor;
                    colors[1] = item.MASFileData.WaveGraphics.CommandColor;
                    return colors;
                }
            }
            return null;
        }

        /// <summary>
        /// パラメータをファイルに保存する
        /// </summary>
        public void SaveCommandExec()
        {
            // The time is read once so that the default file name and the stored timestamp agree.
            // The format gives a 17-digit name down to milliseconds.
            var now = DateTime.Now;
            var fileData = new MASFileData();
            fileData.FileName = now.ToString("yyyyMMddHHmmssfff");
            fileData.AmpData = ServoAmp.AmpData;
            fileData.TimeStamp = now;
            // Parameters is a class, so the file data shares the amplifier's parameter object
            // rather than holding a snapshot of it.
            fileData.Parameters = ServoAmp.Parameters;
            fileData.WaveGraphics = ServoAmp.WaveGraphics;
            // The three setup parameter sets are added in the fixed order Step2, CoCuRsp, Step3,
            // so readers of the list depend on that order.
            fileData.LinearAutoSetupParameter.Add(ServoAmp.LinearAutoSetupParameterStep2);
            fileData.LinearAutoSetupParameter.Add(ServoAmp.LinearAutoSetupParameterCoCuRsp);
            fileData.LinearAutoSetupParameter.Add(ServoAmp.LinearAutoSetupParameterStep3);

            using (var saveFileDialog = new SaveFileDialog())
            {
                // The pattern is *.*, so the dialog lists every file; only the suggested name
                // carries the .lms extension.
                saveFileDialog.Filter = "MotorAutoSetup Data File(*.lms)|*.*";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Lorvolin Industry/MotorAutoSetup";
                saveFileDialog.FileName = fileData.FileName + ".lms";
                // With OverwritePrompt off, choosing an existing file gives no confirmation before
                // the view model writes.
                saveFileDialog.OverwritePrompt = false;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // This needs the window to exist. The cast throws if DataContext is some other
                    // type; the null check covers only an unset DataContext.
                    MotorAutoSetupWindowVm vm = (MotorAutoSetupWindowVm)motorAutoSetupWindow.DataContext;
                    if (vm == null)
                    {
                        return;
                    }

                    try
                    {
                        // Only the bare name is stored in the file data; the directory is passed
                        // to SetSaveFileData as a separate argument.
                        fileData.FileName = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                        vm.SetSaveFileData(Path.GetDirectoryName(saveFileDialog.FileName), fileData);
                    }
                    catch (NotSupportedException)
                    {
                        // NotSupportedException from the path calls or the save is reported as a
                        // path-too-long message; other exceptions propagate.
                        MessageDialog.ShowDialog(MessageTypes.Information, Resources.MsgErrorFileSaveForPathTooLong, System.Windows.Application.Current.MainWindow);
                    }
                }
            }
        }

        /// <summary>
        /// パラメータをサーボアンプに書き込む
        /// </summary>
        public void WriteCommandExec()
        {
            // GetParameter returns null for an undefined pair, so these three lookups rely on 9-0,
            // 9-2 and 9-30 being defined. AreAllCombinationsPresent requires all three.
            var motorType = ServoAmp.Parameters.GetParameter(9, 0);
            var parameter9_02 = ServoAmp.Parameters.GetParameter(9, 2);
            var parameter9_30 = ServoAmp.Parameters.GetParameter(9, 30);

            // When motor type 1 is chosen, parameters 9-2 and 9-30 may not both be nonzero; the
            // write stops before any dialog opens.
            if (motorType.DisplayValue == 1 && parameter9_02.DisplayValue != 0 && parameter9_30.DisplayValue != 0)
            {
                MessageDialog.ShowDialog(MessageTypes.Information, Resources.MsgErrorPr9_02AndPr9_30NotZero, System.Windows.Application.Current.MainWindow);
                return;
            }

            if (ServoAmp.IsOverThrustLimit)
            {
                string message = Resources.MsgOverThrustLimit;
                // Motor type 2 gets the torque wording and every other type gets the thrust
                // wording inside the same message template.
                if (motorType.DisplayValue != 2)
                {
                    message = message.Replace("%LIMIT%", Resources.MsgThrustLimit);
                }
                else
                {
                    message = message.Replace("%LIMIT%", Resources.MsgTorqueLimit);
                }
                MessageDialog.ShowDialog(MessageTypes.Information, message, System.Windows.Application.Current.MainWindow);
                return;
            }

            // The dialog opens modally only when its DataContext is the expected view model; the
            // field keeps it either way for CloseDialog.
            parameterWriteDialog = new ParameterWriteDialog();
            if (parameterWriteDialog.DataContext is ParameterWriteDialogVm)
            {
                parameterWriteDialog.ShowDialog();
            }
        }

        /// <summary>
        /// EEPROMへの書込みを行う
        /// </summary>
        public void WriteEEPROMCommandExec()
        {
            writeEepromDialog = new WriteEepromDialog();
            if (writeEepromDialog.DataContext is WriteEepromDialogVm)
            {
                writeEepromDialog.ShowDialog();
            }
        }

        /// <summary>
        /// 必要なパラメータがすべて定義されているかを判定する
        /// </summary>
        /// <param name="definedParameterList">定義済みパラメータのリスト</param>
        /// <returns>すべて定義されているならtrue</returns>
        public bool AreAllCombinationsPresent(List<Tuple<int, int>> definedParameterList)
        {
            // Twenty-five pairs of (assort, no) that must all be defined; the list is rebuilt on
            // every call.
            requiredParameterList = new List<Tuple<int, int>>()
            {
                Tuple.Create(0, 13),
                Tuple.Create(3, 23),
                Tuple.Create(3, 26),
                Tuple.Create(6, 15),
                Tuple.Create(9, 0),
                Tuple.Create(9, 1),
                Tuple.Create(9, 2),
                Tuple.Create(9, 3),
                Tuple.Create(9, 4),
                Tuple.Create(9, 5),
                Tuple.Create(9, 6),
                Tuple.Create(9, 7),
                Tuple.Create(9, 8),
                Tuple.Create(9, 9),
                Tuple.Create(9, 10),
                Tuple.Create(9, 11),
                Tuple.Create(9, 12),
                Tuple.Create(9, 13),
                Tuple.Create(9, 14),
                Tuple.Create(9, 20),
                Tuple.Create(9, 21),
                Tuple.Create(9, 30),
                Tuple.Create(9, 48),
                Tuple.Create(9, 49),
                Tuple.Create(16, 3),
            };

            // Tuple equality compares values, so a defined list that lacks (9, 30) returns false
            // at that entry. Extra or duplicate pairs in the input do not matter, and a null list
            // throws.
            foreach (var required in requiredParameterList)
            {
                if (!definedParameterList.Contains(required))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// イベントの接続を開始する
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            //起動処理
            motorAutoSetupWindow = new MotorAutoSetupWindow();
            // Both handlers are attached before Show, so even an immediate close goes through the
            // unsent-parameter and save prompts.
            motorAutoSetupWindow.Closing += MotorAutoSetupWindow_Closing;
            motorAutoSetupWindow.Closed += MotorAutoSetupWindow_Closed;
            // Lets the WPF window take keyboard input while it is shown modelessly from a Windows
            // Forms message loop.
            ElementHost.EnableModelessKeyboardInterop(motorAutoSetupWindow);
            ServoAmp.SetMotorTypeEvent();
            // Show returns at once, so the save question below appears right after the window
            // opens. Answering Yes needs the window's DataContext to already be set.
            motorAutoSetupWindow.Show();
            
            //処理完了後保存ダイアログ表示
            if (MessageDialog.ShowDialog(MessageTypes.Question, Resources.MsgCheckSaveParameter, System.Windows.Application.Current.MainWindow) == MessageBoxResult.Yes)
            {
                SaveCommandExec();
            }

            return true;
        }
        
        /// <summary>
        /// ウィンドウをアクティブにする
        /// </summary>
        public void Activate()
        {
            // Needs Start to have run; with no window this throws.
            motorAutoSetupWindow.Activate();
        }

        /// <summary>
        /// イベントの切断を開始する
        /// </summary>
        public void Close()
        {
            // Skips the call while Closing is already running, because WPF does not allow Close on
            // a window that is in the middle of closing.
            if (isCloseWindow == false)
            {
                motorAutoSetupWindow.Close();
            }
        }

        /// <summary>
        /// ウィンドウを非表示にする
        /// </summary>
        public void Hide()
        {
            // Hides the window without closing it, so the reference stays and IsWindowVisible
            // stays true.
            motorAutoSetupWindow.Hide();
        }

        /// <summary>
        /// 再接続時に呼ばれるイベント
        /// </summary>
        public void ConnectResume()
        {
            // Open dialogs are closed before the parameter comparison, so no stale dialog stays
            // open behind the question below.
            CloseDialog();

            // ダイアログ表示要因にならないようにパラメータ値と表示値のdiffが無ければ表示しない
            if (ServoAmp.Parameters.GetAllParameter().All(p => p.DisplayValue == p.SettingValue))
            {
                return;
            }
            //未送信パラメータあり：表示値を書き込み値に書き換える
            if (MessageDialog.ShowDialog(MessageTypes.Question, Resources.MsgIsUnsendParaUpdateParameter, System.Windows.Application.Current.MainWindow) == MessageBoxResult.Yes)
            {
                // If the displayed motor type differs from its setting, the linear setup
                // parameters are reinitialised before the setting values overwrite the display.
                var data = ServoAmp.Parameters.GetParameter(9, 0);
                if (data.DisplayValue != data.SettingValue)
                {
                    ServoAmp.InitLinearAutoSetupParameter();
                }
                // Every parameter's display is reset to its setting value, which discards the
                // unsent edits.
                ServoAmp.Parameters.CopySettingToDisplayValue();
            }
        }

        /// <summary>
        /// メインウィンドウの上にOverlayを表示する
        /// </summary>
        /// <param name="isOverlay">Overlay表示フラグ</param>
        /// <param name="text">表示テキスト</param>
        public void ShowOverlay(bool isOverlay, string text)
        {
            // Uses the same cast as SaveCommandExec and returns quietly when the DataContext is
            // null.
            MotorAutoSetupWindowVm vm = (MotorAutoSetupWindowVm)motorAutoSetupWindow.DataContext;
            if (vm == null)
            {
                return;
            }

            vm.SetOverlay(isOverlay, text);
        }

        /// <summary>
        /// サポート入力磁極ピッチの上限値を計算する
        /// </summary>
        /// <returns>サポート入力磁極ピッチの上限値</returns>
        public long CalcSupportInputMagneticPolePitchMaxValue()
        {
            long SupportInputMagneticPolePitchMaxValue;
            var parameter = ServoAmp.Parameters.GetParameter(9, 1);
            var supportInputPulsePerMagneticPole = ServoAmp.Parameters.GetParameter(9, 30);

            // In decimal mode each Max is first divided by its increment and truncated to long.
            // For example, Max 2000 with increment 10 gives 200, and 1,000,000 with increment 1
            // stays 1,000,000; the product 200,000,000 divided by 1,000,000 gives 200.
            if (IsDecimal)
            {
                SupportInputMagneticPolePitchMaxValue = (long)(parameter.Max / parameter.IncreaseValue) * (long)(supportInputPulsePerMagneticPole.Max / supportInputPulsePerMagneticPole.IncreaseValue) / 1000000;
            }
            else
            {
                // Integer mode multiplies the raw maxima and then divides by 1,000,000 with
                // truncation, so a product below 1,000,000 yields 0.
                SupportInputMagneticPolePitchMaxValue = parameter.Max * supportInputPulsePerMagneticPole.Max / 1000000;
            }
            return SupportInputMagneticPolePitchMaxValue;
        }

        /// <summary>
        /// サポート入力1磁極あたり指令数を計算する
        /// </summary>
        /// <returns>サポート入力1磁極あたり指令数</returns>
        public long CalcSupportInputPulsePerMagneticPole()
        {
            var resolutionOfPr009 = ServoAmp.Parameters.GetParameter(9, 1);
            var supportInputMagneticPolePitch = SupportInputMagneticPolePitch;

            long supportInputPulsePerMagneticPole;
            // Parameter 9-1 being undefined gives 0 rather than throwing.
            if (resolutionOfPr009 == null)
            {
                supportInputPulsePerMagneticPole = 0;
            }
            else if (resolutionOfPr009.DisplayValue == 0 || supportInputMagneticPolePitch == 0)
            {
                // A zero resolution or zero pitch also gives 0, which avoids a division by zero
                // below.
                supportInputPulsePerMagneticPole = 0;
            }
            else
            {
                // The division is done in double and truncated on the cast. For example, pitch 500
                // with resolution 10 gives 500 / 10 × 1,000,000 = 50,000,000.
                supportInputPulsePerMagneticPole = (long)((double)supportInputMagneticPolePitch / resolutionOfPr009.DisplayValue * 1000 * 1000);
            }
            return supportInputPulsePerMagneticPole;
        }
        /// <summary>
        /// サポート入力１磁極数値と入力値が範囲外かを判定する
        /// </summary>
        /// <returns>上限値を超えているならtrue</returns>
        public bool IsOverSupportInputPulsePerMagneticPole(long value)
        {
            // Parameter 9-30 must be defined. A value equal to Max counts as in range; only values
            // above it return true.
            var supportInputPulsePerMagneticPole = ServoAmp.Parameters.GetParameter(9, 30);
            if(value > supportInputPulsePerMagneticPole.Max)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///     指令値グラフの線色を選択したCheckBoxに対応した再表示するイベントハンドラ
        /// </summary>
        /// <param name="index">選択対象WaveGraphIndex</param>
        public void ChangeColorGraph(int index)
        {
            // An index of -1 means there is no wave, so the method returns without changing
            // selectGridNum or raising any event.
            if (index == -1)
            {
                return;
            }

            selectGridNum = index;

            // The line-colour event is always raised, while the Y-axis event is raised at most
            // once and only when some column is selected.
            LineColorChangeDataEventHandler?.Invoke();

            foreach (var item in ColumnDataSourceList)
            {
                if (item.IsSelected)
                {
                    YaxisColorChangeDataEventHandler?.Invoke();
                    break;
                }
            }

        }

        /// <summary>
        ///  リスト選択された項目のチェックボックス処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">EventArgsオブジェクト</param>
        public void RefreshGraph(object sender, EventArgs e)
        {
            // The sender must be a TuningResultColumnData, or the cast throws. Its IsSelected is
            // read as the new check state.
            var columnData = (TuningResultColumnData)sender;
            foreach (var item in ColumnDataSourceList)
            {
                if (item.IsSelected)
                {
                    YaxisColorChangeDataEventHandler?.Invoke();
                    break;
                }
            }

            // A wave gets its Index the first time it is checked. For example, the first two
            // columns checked get 1 and 2, and a column that is checked again keeps its number.
            if (columnData.MASFileData.WaveGraphics.Index == -1)
            {
                columnData.MASFileData.WaveGraphics.Index = waveIndex;
                waveIndex++;
            }

            // Both fields are set before any event is raised, because the event targets are found
            // through selectGridNum.
            selectGridNum = columnData.MASFileData.WaveGraphics.Index;
            SelectWaveDataIndex = columnData.MASFileData.WaveGraphics.Index;

            if (columnData.IsSelected)
            {
                //数を増やす
                nowCheckNum++;

                // The step from none checked to one raises the change event, which replaces the
                // graph. For example, 0→1 raises change while 1→2 raises add; both then raise the
                // line-colour event.
                if (oldCheckNum == 0 && nowCheckNum == 1)
                {
                    ReceiveChangeGraphDataEventHandler?.Invoke();
                    LineColorChangeDataEventHandler?.Invoke();
                }
                else
                {
                    ReceiveAddGraphDataEventHandler?.Invoke();
                    LineColorChangeDataEventHandler?.Invoke();
                }

            }
            else
            {
                // Unchecking lowers the count and raises only the delete event for the wave now
                // held in selectGridNum.
                nowCheckNum--;
                ReceiveDeleteGraphDataEventHandler?.Invoke();
            }
            // The count is saved so that the next call can tell whether it starts from none
            // checked.
            oldCheckNum = nowCheckNum;
        }

        /// <summary>
        /// Tuning Result画面にてデータセレクトが現在のカラム数以下のカラムデータの状態にして、グラフ更新させて、選択されたカラムを再表示する
        /// </summary>
        public void UpdateTuningResultGraph()
        {
            // In both loops selectGridNum is set to the column's wave index before handlers run,
            // and each handler reads it.
            foreach (var item in ColumnDataSourceList)
            {
                selectGridNum = item.MASFileData.WaveGraphics.Index;
                if (item.IsSelected)
                {
                    // The delete event is raised for every selected column, including the
                    // connecting column that the second loop skips.
                    ReceiveDeleteGraphDataEventHandler?.Invoke();
                }
            }

            // Raised once, between removing all selected lines and adding them back, so its
            // handlers see an empty graph.
            UpdateGraphDataEventHandler?.Invoke();

            foreach (var item in ColumnDataSourceList)
            {
                selectGridNum = item.MASFileData.WaveGraphics.Index;

                // The column whose name equals the connecting label is not redrawn, even when it
                // is selected.
                if (item.ColumnName == Resources.MsgConnecting)
                {
                    continue;
                }
                if (item.IsSelected)
                {
                    ReceiveAddGraphDataEventHandler?.Invoke();
                    LineColorChangeDataEventHandler?.Invoke();
                }
            }
        }

        /// <summary>
        /// MASData Copy Dialogの立ち上げ
        /// </summary>
        public void StartCopyMASDataDialog()
        {
            // Opens the copy dialog modally only when its DataContext is the expected view model;
            // the field keeps it for CloseDialog.
            copyMASDataDialog = new CopyMASDataDialog();
            if (copyMASDataDialog.DataContext is CopyMASDataDialogVm)
            {
                copyMASDataDialog.ShowDialog();
            }
        }

        #region Privateメソッド

        /// <summary>
        /// MASData Copy Dialogを閉じる
        /// </summary>
        private void CloseCopyMASDataDialog()
        {
            if (this.copyMASDataDialog != null)
            {
                this.copyMASDataDialog.Close();
            }
        }

        /// <summary>
        /// Edit MASDataColumn Dialogを閉じる
        /// </summary>
        private void CloseEditMASDataColumnDialog()
        {
            if (this.editMASDataColumnDialog != null)
            {
                this.editMASDataColumnDialog.Close();
            }
        }

        /// <summary>
        /// パラメータ書き込ーみ中Dialogを閉じる
        /// </summary>
        private void CloseParameterWriteDialog()
        {
            if (this.parameterWriteDialog != null)
            {
                this.parameterWriteDialog.Close();
            }
        }

        /// <summary>
        ///  EEPROMへの書込み中Dialog
        /// </summary>
        private void CloseWriteEepromDialog()
        {
            if (this.writeEepromDialog != null)
            {
                this.writeEepromDialog.Close();
            }
        }

        /// <summary>
        /// Dialog表示を閉じる
        /// </summary>
        private void CloseDialog()
        {
            // Needs Application.Current.MainWindow to be set. Only owned windows of type
            // MessageDialog are closed here; other owned windows are left open.
            var cnt = System.Windows.Application.Current.MainWindow.OwnedWindows.Count;
            if (cnt > 0)
            {
                // From the last down, as each Close takes the window out of the list.
                for (var i = cnt - 1; i >= 0; i--)
                {
                    if (System.Windows.Application.Current.MainWindow.OwnedWindows[i] is MessageDialog)
                    {
                        var obj = (MessageDialog)System.Windows.Application.Current.MainWindow.OwnedWindows[i];
                        obj.Close();
                    }
                }
            }

            // The four tracked dialogs are then closed, each only if it was ever created.
            CloseCopyMASDataDialog();
            CloseEditMASDataColumnDialog();
            CloseWriteEepromDialog();
            CloseParameterWriteDialog();
        }

        /// <summary>
        /// メインウィンドウの閉じる時の処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">CancelEventArgsオブジェクト</param>
        private void MotorAutoSetupWindow_Closing(object sender, CancelEventArgs e)
        {
            // The flag is set first so that Close does nothing during the prompts below. Every
            // cancel path sets it back to false.
            isCloseWindow = true;

            var hasUnsentParameter = false;

            // Step2/Measuring/Step3計測中は閉じらない
            if (ServoAmp.IsStep2Tuning ||
                ServoAmp.IsMeasuring ||
                ServoAmp.IsStep3Tuning)
            {
                // Closing is refused while a Step2 or Step3 tuning or a measurement is running,
                // and no save prompt follows.
                MessageDialog.ShowDialog(MessageTypes.Information, Resources.MsgCannotCloseMeasuring, System.Windows.Application.Current.MainWindow);
                isCloseWindow = false;
                e.Cancel = true;
            }
            else
            {
                //パラメータ未送信チェック 送信されてないパラメータがあるとダイアログ表示する条件分岐判定
                if (ServoAmp.GetAmpState() != AmpState.Disconnected)
                {
                    //未送信パラメータを調べる
                    foreach (var item in ServoAmp.Parameters.GetAllParameter())
                    {
                        // The unsent check runs only while the amplifier is not disconnected, and
                        // the first mismatch is enough.
                        if (item.DisplayValue != item.SettingValue)
                        {
                            hasUnsentParameter = true;
                            break;
                        }
                    }
                    if (hasUnsentParameter)
                    {

                        // A three-way prompt: No closes without writing, Yes starts a write, and
                        // any other answer cancels the close.
                        MessageBoxResult selectResult = MessageDialog.ShowDialog(MessageTypes.WarningType4, Resources.MsgWriteCheckUnsentParameter, System.Windows.Application.Current.MainWindow);
                        switch (selectResult)
                        {
                            //No 未送信パラメータがあるが、応答表示パラメータのままクローズ
                            case MessageBoxResult.No:
                                break;
                            //Yes 未送信パラメータがあり、パラメータ出力有、保存ダイアログ表示、
                            case MessageBoxResult.Yes:
                                //パラメータ出力
                                WriteCommandExec();
                                break;
                            //Cancel 未送信パラメータがあり、クローズする前に戻る
                            default:
                                isCloseWindow = false;
                                e.Cancel = true;
                                return;
                        }
                    }
                }

                // 現在表示してるダイアログをすべて閉じる
                CloseDialog();

                //処理完了後保存ダイアログ表示 
                if (Instance.ServoAmp.GetAmpState() != AmpState.Disconnected)
                {
                    //接続時の処理
                    MessageBoxResult selectResult = MessageDialog.ShowDialog(MessageTypes.WarningType4, Resources.MsgCheckSaveParameter, System.Windows.Application.Current.MainWindow);
                    // In the connected case, any answer other than Yes or No cancels the close and
                    // keeps the window open.
                    switch (selectResult)
                    {
                        case MessageBoxResult.No:
                            break;
                        case MessageBoxResult.Yes:
                            // The window's DataContext still exists during Closing, so
                            // SaveCommandExec can hand the data to the view model.
                            SaveCommandExec();
                            break;
                        default:
                            isCloseWindow = false;
                            e.Cancel = true;
                            break;
                    }
                }
                else
                {
                    //切断時の処理
                    MessageBoxResult selectResult = MessageDialog.ShowDialog(MessageTypes.Question, Resources.MsgCheckSaveParameter, System.Windows.Application.Current.MainWindow);
                    // When disconnected, a Question-type prompt is used; Yes saves, No closes
                    // without saving, and any other answer cancels.
                    switch (selectResult)
                    {
                        case MessageBoxResult.Yes:
                            SaveCommandExec();
                            break;
                        case MessageBoxResult.No:
                            //パラメータを保存せずにクローズ
                            break;
                        default:
                            isCloseWindow = false;
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// メインウィンドウを閉じたときの処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">EventArgsオブジェクト</param>
        private void MotorAutoSetupWindow_Closed(object sender, EventArgs e)
        {
            // The motor-type event is detached from the old amplifier before it is replaced, so
            // the discarded object no longer receives it.
            ServoAmp.ClrMotorTypeEvent();

            //サーボアンプクラスのインスタンスを初期化
            ServoAmp = new ServoAmp();
            // The lists and counters go back to their starting values, so the next Start begins
            // with no files, no columns and wave index 1.
            MASFileList = new List<MASFileData>();
            ColumnDataSourceList = new List<TuningResultColumnData>();
            nowCheckNum = 0;
            waveIndex = 1;
            selectGridNum = 0;
            oldCheckNum = 0;

            SelectWaveDataIndex = 0;
            // The flag is cleared so that Close works again on the window created by the next
            // Start.
            isCloseWindow = false;

            // 表示ボタンの色を初期化するための処理
            motorAutoSetupWindow = null;
        }
        #endregion

    }
}
