/*
 * Holds the main window's toolbar and page view models and keeps them in step. A data change in
 * the toolbar is forwarded to the pages. Splash requests use the manager's main-window delegates.
 * `SetOverlay` pushes one overlay state to the window, the toolbar and the pages together.
 */
using System.Windows;
using ConetUI;
using ConetUI.ViewModel;
using MotorAutoSetup.Model;
using MotorAutoSetup.Properties;
using MotorAutoSetup.ViewModel.Pages;

namespace MotorAutoSetup.ViewModel
{
    /// <summary>
    /// MotorAutoSetupウィンドウのビューモデル：ツールバー、ページ、オーバーレイ
    /// </summary>
    public class MotorAutoSetupWindowVm : ViewModelBase
    {
        private bool isOverlay;

        private string overlayText;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MotorAutoSetupWindowVm()
        {
            // The property initializers have already created `Toolbar` and `Pages` by the time
            // this body runs, so the wiring refers to live objects.
            Toolbar.MasDataChanged = Pages.NotifyMasDataChanged;
            // These copy whatever delegates the manager holds at construction time. Later
            // reassignments on the manager are not seen here.
            Toolbar.MainWindowShowSplashDialog = MotorAutoSetupManager.Instance.MainWindowShowSplashDialog;
            Toolbar.MainWindowCloseSplashDialog = MotorAutoSetupManager.Instance.MainWindowCloseSplashDialog;
        }

        /// <summary>
        /// ツールバー
        /// </summary>
        public CommonSettingPageVm Toolbar { get; } = new CommonSettingPageVm();

        /// <summary>
        /// ページ
        /// </summary>
        public MotorAutoSetupPageVm Pages { get; } = new MotorAutoSetupPageVm();

        public bool IsOverlay
        {
            get { return isOverlay; }
            set
            {
                isOverlay = value;
                OnPropertyChanged(() => IsOverlay);
            }
        }

        public string OverlayText
        {
            get { return overlayText; }
            set
            {
                overlayText = value;
                OnPropertyChanged(() => OverlayText);
            }
        }

        /// <summary>
        /// オーバーレイを表示する
        /// </summary>
        public void SetOverlay(bool isOverlay, string text)
        {
            // Setting the window state first and then passing it down keeps the toolbar and the
            // pages showing the same overlay.
            IsOverlay = isOverlay;
            OverlayText = text;
            Toolbar.IsOverlay = isOverlay;
            Pages.SetOverlay(isOverlay, text);
        }

        /// <summary>
        /// ファイルデータを保存し、結果を表示する
        /// </summary>
        public void SetSaveFileData(string folderPath, MASFileData fileData)
        {
            // Only `Success` gets the "saved" text. Every other result shows the write-failure
            // text, with the main window as owner.
            var result = MASFileIO.SaveMASFile(folderPath, fileData);
            MessageDialog.ShowDialog(MessageDialog.MessageTypes.Info,
                result == MASFileIO.FileSaveResult.Success ? Resources.MsgFileSaved : Resources.MsgFailedFileWrite,
                Application.Current.MainWindow);
        }
    }
}
