using System.Collections.ObjectModel;
using System.Linq;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using MotorAutoSetup.View.Dialogs;
using MotorAutoSetup.ViewModel.Dialogs;

namespace MotorAutoSetup.ViewModel.Pages
{
    /// <summary>
    /// Tuning Result画面：接続中のアンプと読み込んだファイルのカラム、グラフ
    /// </summary>
    public class MotorAutoSetupTuningResultPageVm : MotorAutoSetupStepPageBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MotorAutoSetupTuningResultPageVm()
        {
            // A column's check reaches the graph through the manager.
            MotorAutoSetupManager.Instance.UpdateColumnDataEvent = MotorAutoSetupManager.Instance.RefreshGraph;
            EditColumnCommand = new DelegateCommand(EditColumnCommandExecute);
            SaveFilesCommand = new DelegateCommand(SaveFilesCommandExecute);
            NotifyMasDataChanged();
        }

        /// <summary>
        /// 表示するカラム
        /// </summary>
        public ObservableCollection<TuningResultColumnData> ViewColumns { get; private set; } = new ObservableCollection<TuningResultColumnData>();

        /// <summary>
        /// 非表示のカラム
        /// </summary>
        public ObservableCollection<TuningResultColumnData> HiddenColumns { get; private set; } = new ObservableCollection<TuningResultColumnData>();

        public DelegateCommand EditColumnCommand { get; }

        public DelegateCommand SaveFilesCommand { get; }

        public override void Shown()
        {
            NotifyMasDataChanged();
        }

        /// <summary>
        /// アンプのカラムと読み込んだファイルごとのカラムを作り直す（既存のカラムは選択状態ごと残す）
        /// </summary>
        public override void NotifyMasDataChanged()
        {
            var manager = MotorAutoSetupManager.Instance;
            var amp = manager.ServoAmp;
            var columns = manager.ColumnDataSourceList;
            var ampColumn = columns.FirstOrDefault(c => c.MASFileData.Parameters == amp.Parameters)
                ?? new TuningResultColumnData(Resources.MsgConnecting, new MASFileData { FileName = Resources.MsgConnecting, Parameters = amp.Parameters, WaveGraphics = amp.WaveGraphics });
            var newColumns = manager.MASFileList
                .Select(file => columns.FirstOrDefault(c => c.MASFileData == file) ?? new TuningResultColumnData(file.FileName, file))
                .Prepend(ampColumn).ToList();
            manager.ColumnDataSourceList = newColumns;

            ViewColumns = new ObservableCollection<TuningResultColumnData>(newColumns.Where(c => !HiddenColumns.Contains(c)));
            HiddenColumns = new ObservableCollection<TuningResultColumnData>(newColumns.Where(c => HiddenColumns.Contains(c)));
            OnPropertyChanged(() => ViewColumns);
            OnPropertyChanged(() => HiddenColumns);
        }

        /// <summary>
        /// 表示列の編集ダイアログ
        /// </summary>
        private void EditColumnCommandExecute()
        {
            var dialog = new EditMASDataColumnDialog();
            MotorAutoSetupManager.Instance.EditMASDataColumnDialog = dialog;
            var vm = (EditMASDataColumnDialogVm)dialog.DataContext;
            vm.InitializeList(new ObservableCollection<TuningResultColumnData>(ViewColumns), new ObservableCollection<TuningResultColumnData>(HiddenColumns));
            dialog.ShowDialog();
            if (vm.IsOk)
            {
                ViewColumns = vm.ViewList;
                HiddenColumns = vm.HiddenList;
                // A hidden column leaves the graph as well.
                foreach (var column in HiddenColumns.Where(c => c.IsSelected))
                {
                    column.IsSelected = false;
                }
                OnPropertyChanged(() => ViewColumns);
                OnPropertyChanged(() => HiddenColumns);
            }
        }

        /// <summary>
        /// 読み込んだファイルの保存ダイアログ
        /// </summary>
        private void SaveFilesCommandExecute()
        {
            var dialog = new SaveMASDataDialog();
            ((SaveMASDataDialogVm)dialog.DataContext).Initialize(MotorAutoSetupManager.Instance.MASFileList);
            dialog.ShowDialog();
        }
    }
}
