/*
 * Base for the wizard step view models: the overlay state and the Shown, Closing and
 * NotifyMasDataChanged hooks are virtual, and the default hooks do nothing.
 */
using System.Runtime.CompilerServices;
using ConetUI.ViewModel;

namespace MotorAutoSetup.ViewModel.Pages
{
    public class MotorAutoSetupStepPageBase : ViewModelBase
    {
        public virtual bool IsOverlay { get; set; }
        public virtual string OverlayText { get; set; }
        public virtual void Shown()
        {
        }
        public virtual void Closing()
        {
        }

        public virtual void NotifyMasDataChanged()
        {

        }
    }
}
