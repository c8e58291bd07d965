using System;

namespace LorneLix.Licence
{
    /// <summary>
    /// Starts and keeps the licence of a program; LicenceFailure is raised when a started licence is lost.
    /// </summary>
    public interface ILicenceManager
    {
        bool Startup();

        void AssertHasValidLocalLicence();

        ILicence Licence { get; }

        event EventHandler LicenceFailure;
    }
}
