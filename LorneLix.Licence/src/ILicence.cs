using System;

namespace LorneLix.Licence
{
    /// <summary>
    /// The licence a started <see cref="ILicenceManager"/> holds, as the programs read it.
    /// </summary>
    public interface ILicence
    {
        DateTime ExpiryDate { get; }
        Int64 LicenceId { get; }
        string LicenceName { get; }
        string Product { get; }
        string ProductGroup { get; }
        string RegisteredTo { get; }
        string ProgramName { get; }
        string ProgramVersion { get; }
    }
}
