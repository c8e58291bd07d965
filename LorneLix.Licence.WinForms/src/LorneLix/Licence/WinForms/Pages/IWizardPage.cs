using System.ComponentModel;

namespace LorneLix.Licence.WinForms.Pages
{
    /// <summary>
    /// A step of the ActivationDialog: a Control that tells the dialog which buttons it allows and what they say.
    /// NextPage and PrepareToShow run on the dialog's transition thread, not on the UI thread.
    /// </summary>
    public interface IWizardPage : INotifyPropertyChanged
    {
        string PageName { get; }

        bool CanMoveNext { get; }

        bool CanMovePrevious { get; }

        bool CanCancel { get; }

        /// <summary>Caption of the Next button; null or empty hides it.</summary>
        string NextStepName { get; }

        /// <summary>Caption of the Back button; null or empty hides it.</summary>
        string PreviousStepName { get; }

        /// <summary>Does the work of this step; false stays on the page.</summary>
        bool NextPage();

        /// <summary>Takes what the previous page gathered; false stays on the previous page.</summary>
        bool PrepareToShow(IWizardPage previousPage);

        void Shown();
    }
}
