/*
 * View model for a four-page setup wizard: a tuning result page at index 0 and steps 1 to 3. The
 * pages sit in a fixed list, and stepNo holds the index of CurrentPageVm. Each show command sets
 * four radio-style IsChecked flags so that only its own is true. It then calls Closing on the
 * outgoing page and Shown on the incoming one, and raises the CurrentPageVm change. Steps 2 and 3
 * require ServoAmp.MotorTypeSelected; without it they uncheck their own button, show an error and
 * leave the current page in place.
 */
using System.Collections.Generic;
using ConetUI;
using ConetUI.ViewModel;
using MotorAutoSetup.Common;
using MotorAutoSetup.Model;

using System.Windows;

namespace MotorAutoSetup.ViewModel.Pages
{
    public class MotorAutoSetupPageVm : ViewModelBase
    {
        /// <summary>
        /// Captured once from the manager at construction; MotorTypeSelected reads its flag on
        /// every call.
        /// </summary>
        ServoAmp amp;
        /// <summary>
        /// The order matters: a page's list index is the stepNo value its show command uses.
        /// </summary>
        readonly List<MotorAutoSetupStepPageBase> setupPages = new List<MotorAutoSetupStepPageBase>();
        /// <summary>
        /// Lets a command skip the Closing/Shown cycle when its page is already current.
        /// </summary>
        int stepNo;
        private bool isOverlay;
        /// <summary>
        /// Starts true because page 0 is shown by the constructor.
        /// </summary>
        public bool IsCheckedTuningResultCommand { get; set; } = true;

        public MotorAutoSetupPageVm()
        {
            amp = MotorAutoSetupManager.Instance.ServoAmp;
            setupPages.Add(new MotorAutoSetupTuningResultPageVm());
            setupPages.Add(new MotorAutoSetupStep1PageVm());
            setupPages.Add(new MotorAutoSetupStep2PageVm());
            setupPages.Add(new MotorAutoSetupStep3PageVm());

            stepNo = 0;
            CurrentPageVm = setupPages[0];
            // The first page gets Shown without a Closing, since no page was current before it.
            CurrentPageVm.Shown();
            OnPropertyChanged(() => CurrentPageVm);

            ShowMotorAutoSetupStep1Command = new DelegateCommand(ShowMotorAutoSetupStep1CommandExecute);
            ShowMotorAutoSetupStep2Command = new DelegateCommand(ShowMotorAutoSetupStep2CommandExecute);
            ShowMotorAutoSetupStep3Command = new DelegateCommand(ShowMotorAutoSetupStep3CommandExecute);
            ShowMotorAutoSetupTuningResultCommand = new DelegateCommand(ShowMotorAutoSetupTuningResultCommandExecute);
        }

        /// <summary>
        /// The commands set this together with stepNo; assigning it elsewhere leaves stepNo at the
        /// old index, so a later switch to that index would be skipped.
        /// </summary>
        public MotorAutoSetupStepPageBase CurrentPageVm { get; set; }

        public bool IsOverlay
        {
            get { return isOverlay; }
            set
            {
                isOverlay = value;
                OnPropertyChanged(() => IsOverlay);
            }
        }

        public DelegateCommand ShowMotorAutoSetupTuningResultCommand { get; }
        public DelegateCommand ShowMotorAutoSetupStep1Command { get; }
        public DelegateCommand ShowMotorAutoSetupStep2Command { get; }
        public DelegateCommand ShowMotorAutoSetupStep3Command { get; }

        /// <summary>
        /// These auto-properties raise no notification themselves; the commands call
        /// OnPropertyChanged after each set.
        /// </summary>
        public bool IsCheckedStep1Command { get; set; }
        public bool IsCheckedStep2Command { get; set; }
        public bool IsCheckedStep3Command { get; set; }

        public bool MotorTypeSelected { get { return amp.MotorTypeSelected; } }

        /// <summary>
        /// Forwards only to the visible page; hidden pages are not notified.
        /// </summary>
        public void NotifyMasDataChanged()
        {
            CurrentPageVm?.NotifyMasDataChanged();
        }

        /// <summary>
        /// Applies the same flag and text to this view model and to all four pages, including
        /// hidden ones.
        /// </summary>
        public void SetOverlay(bool isOverlay, string text)
        {
            IsOverlay = isOverlay; 
            foreach(var item in setupPages)
            {
                item.IsOverlay = isOverlay;
                item.OverlayText = text;
            }
        }

        private void ShowMotorAutoSetupTuningResultCommandExecute()
        {
            // The flags are reset even when page 0 is already current, so the buttons always match
            // the selection.
            IsCheckedTuningResultCommand = true;
            OnPropertyChanged(() => IsCheckedTuningResultCommand);
            IsCheckedStep1Command = false;
            OnPropertyChanged(() => IsCheckedStep1Command);
            IsCheckedStep2Command = false;
            OnPropertyChanged(() => IsCheckedStep2Command);
            IsCheckedStep3Command = false;
            OnPropertyChanged(() => IsCheckedStep3Command);

            if (stepNo != 0)
            {
                stepNo = 0;
                // Order: the outgoing page's Closing, then the swap, then the new page's Shown,
                // then the notification so the view binds the new page.
                CurrentPageVm.Closing();
                CurrentPageVm = setupPages[0];
                CurrentPageVm.Shown();
                OnPropertyChanged(() => CurrentPageVm);
            }
        }

        private void ShowMotorAutoSetupStep1CommandExecute()
        {
            IsCheckedTuningResultCommand = false;
            OnPropertyChanged(() => IsCheckedTuningResultCommand);
            IsCheckedStep1Command = true;
            OnPropertyChanged(() => IsCheckedStep1Command);
            IsCheckedStep2Command = false;
            OnPropertyChanged(() => IsCheckedStep2Command);
            IsCheckedStep3Command = false;
            OnPropertyChanged(() => IsCheckedStep3Command);

            if (stepNo != 1)
            {
                stepNo = 1;
                CurrentPageVm.Closing();
                CurrentPageVm = setupPages[1];
                CurrentPageVm.Shown();
                OnPropertyChanged(() => CurrentPageVm);
            }
        }

        private void ShowMotorAutoSetupStep2CommandExecute()
        {
            // Without a selected motor type, the step 2 page is not shown.
            if (!MotorTypeSelected)
            {
                // Resetting and notifying this flag undoes the check the click set in the view;
                // the other flags and the current page keep their previous state.
                IsCheckedStep2Command = false;
                OnPropertyChanged(() => IsCheckedStep2Command);
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.OK, Properties.Resources.MsgErrorSelectMotorType, Application.Current.MainWindow);
                return;
            }
            IsCheckedTuningResultCommand = false;
            OnPropertyChanged(() => IsCheckedTuningResultCommand);
            IsCheckedStep1Command = false;
            OnPropertyChanged(() => IsCheckedStep1Command);
            IsCheckedStep2Command = true;
            OnPropertyChanged(() => IsCheckedStep2Command);
            IsCheckedStep3Command = false;
            OnPropertyChanged(() => IsCheckedStep3Command);
           
            if (stepNo != 2)
            {
                stepNo = 2;
                CurrentPageVm.Closing();
                CurrentPageVm = setupPages[2];
                CurrentPageVm.Shown();
                OnPropertyChanged(() => CurrentPageVm);
            }
        }

        private void ShowMotorAutoSetupStep3CommandExecute()
        {
            // Same guard as step 2, for the page at index 3.
            if (!MotorTypeSelected)
            {
                IsCheckedStep3Command = false;
                OnPropertyChanged(() => IsCheckedStep3Command);
                MessageDialog.ShowDialog(MessageDialog.MessageTypes.OK, Properties.Resources.MsgErrorSelectMotorType, Application.Current.MainWindow);
                return;
            }
            IsCheckedTuningResultCommand = false;
            OnPropertyChanged(() => IsCheckedTuningResultCommand);
            IsCheckedStep1Command = false;
            OnPropertyChanged(() => IsCheckedStep1Command);
            IsCheckedStep2Command = false;
            OnPropertyChanged(() => IsCheckedStep2Command);
            IsCheckedStep3Command = true;
            OnPropertyChanged(() => IsCheckedStep3Command);

            if (stepNo != 3)
            {
                stepNo = 3;
                CurrentPageVm.Closing();
                CurrentPageVm = setupPages[3];
                CurrentPageVm.Shown();
                OnPropertyChanged(() => CurrentPageVm);
            }
        }
    }
}
