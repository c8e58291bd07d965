/*
 * Flags enum of setting rights where broader rights carry the bits of narrower ones, so a mask
 * check for ReadValue also passes for ChangeValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using System.Security.Principal;

namespace lornelix.Security.Windows
{
    [SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags")]
    [Flags]
    public enum SettingRights
    {
        None = 0x0000,
        ReadValue = 0x0001,
        ChangeValue = 0x0002 | ReadValue,
        ReadSecurityInformation = 0x0004,
        ChangeSecurityInformation = 0x0008 | ReadSecurityInformation,
        Delete = 0x0012 | ReadSecurityInformation,
        TakeOwnership = 0x0032,

        Read = ReadValue | ReadSecurityInformation,
        /// <summary>
        /// Change is 0x0003 | 0x000C = 0x000F, so it includes both read rights; All is -1, with
        /// every bit set.
        /// </summary>
        Change = ChangeValue | ChangeSecurityInformation,
        All = -1
    }
}
