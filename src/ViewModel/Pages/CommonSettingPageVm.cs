/*
 * View model for a settings page with five commands: open a data file, save, comment, read
 * parameters from the servo amp, and write. Opening a file shows a splash, loads the file on a
 * worker thread for at least 500 ms, then adds the result to
 * MotorAutoSetupManager.Instance.MASFileList or shows an error message. CommentCommand is enabled
 * only while that list has items, so it is re-queried after each successful load. The host wires
 * the three Action callbacks; each one is null-checked, so an unset callback is skipped. Save,
 * write and the comment dialog are handed off to the manager singleton.
 */
using ConetUI;
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DelegateCommand = MotorAutoSetup.Common.DelegateCommand;

namespace MotorAutoSetup.ViewModel.Pages
{
    public class CommonSettingPageVm : ViewModelBase
    {
        /// <summary>
        /// OpenFileDialog filter in "description|pattern" form, so the dialog lists only *.lms
        /// files.
        /// </summary>
        static readonly String DataFileFilter = "Motor Auto Setup  File|*.lms;";

        /// <summary>
        /// Minimum time in milliseconds the splash stays up during a load; a 120 ms load is
        /// followed by a 380 ms sleep.
        /// </summary>
        private const int WaitReadWriteTime = 500;

        private bool isOverlay;

        public CommonSettingPageVm()
        {
            OpenCommand = new DelegateCommand(OpenCommandExec, CanOpenCommandExec);
            SaveCommand = new DelegateCommand(SaveCommandExec, CanSaveCommandExec);
            CommentCommand = new DelegateCommand(CommentCommandExec, CanCommentCommandExec);
            ReadCommand = new DelegateCommand(ReadCommandExec, CanReadCommandExec);
            WriteCommand = new DelegateCommand(WriteCommandExec, CanWriteCommandExec);
        }

        /// <summary>
        /// The change notification is raised on every set, even when the value is the same.
        /// </summary>
        public bool IsOverlay
        {
            get { return isOverlay; }
            set
            {
                isOverlay = value;
                OnPropertyChanged(() => IsOverlay);
            }
        }

        /// <summary>
        /// Raised after a file load, a comment dialog or a parameter read so the host can refresh
        /// what it shows.
        /// </summary>
        public Action MasDataChanged { get; set; }

        /// <summary>
        /// Shows the splash with the given message; OpenCommandExec closes it with
        /// MainWindowCloseSplashDialog after the load.
        /// </summary>
        public Action<string> MainWindowShowSplashDialog { get; set; }

        public Action MainWindowCloseSplashDialog { get; set; }

        public DelegateCommand OpenCommand { get; private set; }

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand CommentCommand { get; private set; }

        public DelegateCommand ReadCommand { get; private set; }

        public DelegateCommand WriteCommand { get; private set; }

        /// <summary>
        /// Async void because it runs as a command handler; the code after the await resumes on the
        /// UI thread, where the list, the callbacks and the dialog are used.
        /// </summary>
        private async void OpenCommandExec()
        {
            // An empty initial directory skips the directory check in GetOpenFilePath; an empty
            // result means the user cancelled, and nothing happens.
            string filePath = GetOpenFilePath(string.Empty, DataFileFilter);
            if (!string.IsNullOrEmpty(filePath))
            {
                MainWindowShowSplashDialog?.Invoke(Properties.Resources.MsgFileReading);

                // Starts as Success and is overwritten inside the task, then read only after the
                // await completes.
                MASFileIO.FileLoadResult loadResult = MASFileIO.FileLoadResult.Success;
                MASFileData masFileData = new MASFileData();

                await Task.Run(() =>
                {
                    DateTime startTime = DateTime.Now;

                    lock (masFileData)
                    {
                        loadResult = MASFileIO.LoadMASFile(filePath, masFileData);
                    }

                    TimeSpan timeSpan = DateTime.Now - startTime;
                    // Pads short loads to WaitReadWriteTime so the splash does not just flash;
                    // loads longer than 500 ms are not delayed.
                    if (timeSpan.TotalMilliseconds < WaitReadWriteTime)
                    {
                        Thread.Sleep(WaitReadWriteTime - (int)timeSpan.TotalMilliseconds);
                    }
                });

                MainWindowCloseSplashDialog?.Invoke();

                string message = null;

                if (loadResult == MASFileIO.FileLoadResult.Success)
                {
                    // Adding to the list changes what CanCommentCommandExec returns, so
                    // RaiseCanExecuteChanged follows to re-enable CommentCommand.
                    MotorAutoSetupManager.Instance.MASFileList.Add(masFileData);

                    MasDataChanged?.Invoke();

                    CommentCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    // Maps each load result to a resource message; Nothing leaves message null so
                    // no dialog appears, and unlisted values fall back to the generic read error.
                    switch (loadResult)
                    {
                        case MASFileIO.FileLoadResult.DataBlankError:
                            message = Properties.Resources.MsgErrNotSupportExtensionFile;
                            break;
                        case MASFileIO.FileLoadResult.NonProductNoError:
                            message = Properties.Resources.MsgErrorCannotReadFileForProductNoError;
                            break;
                        case MASFileIO.FileLoadResult.AccessDeniedError:
                            message = Properties.Resources.MsgErrorCannotReadFileForAccessDeniedError;
                            break;
                        case MASFileIO.FileLoadResult.OutOfRangeError:
                            message = Properties.Resources.MsgErrParameterOutRangeErr;
                            break;
                        case MASFileIO.FileLoadResult.AnotherError:
                            message = Properties.Resources.MsgErrorCannotRead;
                            break;
                        case MASFileIO.FileLoadResult.NotSupportExtension:
                            message = Properties.Resources.MsgErrNotSupportExtensionFile;
                            break;
                        case MASFileIO.FileLoadResult.Nothing:
                            break;
                        default:
                            message = Properties.Resources.MsgErrorCannotRead;
                            break;
                    }
                }

                // The error dialog opens only after the splash has been closed.
                if (message != null)
                    MessageDialog.ShowDialog(MessageDialog.MessageTypes.OK, message, Application.Current.MainWindow);
            }

        }

        private void SaveCommandExec()
        {
            MotorAutoSetupManager.Instance.SaveCommandExec();
        }

        private void CommentCommandExec()
        {
            MotorAutoSetupManager.Instance.StartCopyMASDataDialog();
            // Notifies the host after the manager's copy dialog returns.
            MasDataChanged?.Invoke();
        }

        /// <summary>
        /// Checks for pending edits (DisplayValue differing from SettingValue) and asks before a
        /// read replaces them; No or closing the dialog aborts without reading. A failed read shows
        /// an error, and MasDataChanged is raised either way.
        /// </summary>
        private void ReadCommandExec()
        {
            List<ParametersConfig> parameters = MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetAllParameter();
            bool isChange = false;
            // Stops at the first differing parameter; one pending edit is enough to ask.
            foreach (ParametersConfig param in parameters)
            {
                if (param.DisplayValue != param.SettingValue)
                {
                    isChange = true;
                    break;
                }
            }

            if (isChange)
            {
                MessageBoxResult result = MessageDialog.ShowDialog(MessageDialog.MessageTypes.YesNo, Properties.Resources.MsgIsUnsendParaReadParameter, Application.Current.MainWindow);

                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                // Only a pending edit on this one parameter triggers InitLinearAutoSetupParameter
                // before the read.
                ParametersConfig param = MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetParameter(0x09, 0x00);
                if (param.DisplayValue != param.SettingValue)
                    MotorAutoSetupManager.Instance.ServoAmp.InitLinearAutoSetupParameter();
            }

            bool bRet = MotorAutoSetupManager.Instance.ServoAmp.ReadParameters();
            if (!bRet)
            {
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.OK, Properties.Resources.MsgErrorFailedReadParameter, Application.Current.MainWindow);
            }

            MasDataChanged?.Invoke();
        }

        private void WriteCommandExec()
        {
            MotorAutoSetupManager.Instance.WriteCommandExec();
        }

        private bool CanOpenCommandExec()
        {
            return true;
        }

        private bool CanSaveCommandExec()
        {
            return true;
        }

        /// <summary>
        /// Enabled only once at least one file is loaded; OpenCommandExec re-queries it after each
        /// successful load.
        /// </summary>
        private bool CanCommentCommandExec()
        {
            if (MotorAutoSetupManager.Instance.MASFileList.Count > 0)
            {
                return true;
            }

            return false;
        }

        private bool CanReadCommandExec()
        {
            return true;
        }

        private bool CanWriteCommandExec()
        {
            return true;
        }

        /// <summary>
        /// Returns the chosen full path, or an empty string when defaultPath is non-blank and does
        /// not exist, or when the dialog is cancelled. defaultPath must not be null, because Trim
        /// is called on it.
        /// </summary>
        private string GetOpenFilePath(string defaultPath, string filter)
        {
            if (defaultPath.Trim() != string.Empty && !System.IO.Directory.Exists(defaultPath))
            {
                return string.Empty;
            }

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = defaultPath,
                Filter = filter
            };

            var dialogResult = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; false means the user cancelled.
            if (dialogResult == false)
                return string.Empty;

            return dialog.FileName;
        }
    }
}
