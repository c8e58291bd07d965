/*
 * Exception type for licence failures. Holds the message constants that LicenceManager throws
 * with. When it is built from a service response, it keeps that response's status. UpdateSession
 * uses this status to tell a multi-user LicenceSessionLoggedOut apart from other check-in
 * failures.
 */
using System;
using System.Linq;
using LorneLix.Licence.InstalledSoftwareLicensing_v2;

namespace LorneLix.Licence
{
    [global::System.Serializable]
    public class LicenceException : ApplicationException
    {
        public const string error_NotStarted = "Licence not intitialised (requires a call to Startup).";
        public const string error_AlreadyStarted = "Licence already started.  Startup() has previously been called.";
        public const string error_NotStartedUp = "BELRAVELLicence object not yet started.  Please call Startup() successfully first.";
        public const string error_UserCancelled = "The user cancelled the licence startup.";
        public const string error_LoadingXML = "Invalid licence file. Unable to load XML. Decryption may have failed.";
        public const string error_HeaderNotExist = "Header does not exist.";
        public const string error_GetURLFileFailed = "Unable to create file for output.";
        /// <summary>
        /// Used as a prefix, with the program name appended to form the full message.
        /// </summary>
        public const string error_str_NoLicenceFile = "This machine does not have a licence for ";
        public const string error_str_Unexpected = "An unexpected error has occurred.";
        public const string error_str_PropertyGetFailure = "Licence information unavailable. Licence not initialised (requires a call to Startup).";
        public const string error_str_RetreivingLicenceInfo = "Unable to retrieve licence information from file : ";
        public const string error_str_LastModifiedFailed = "Unable to get the Last-Modified date.";
        public const string error_str_ContentLengthFailed = "Unable to get the Content-Length.";
        public const string error_str_GetHeaderFailed = "Unable to get the HTTP Header.";
        public const string error_str_GetURLStringFailed = "Unable to get the URL.";
        public const string error_str_GetURLFileFailed = "Unable to get the URL as a file.";
        public const string error_str_SetLicenceInformation = "Unable to write the licence information to file : ";

        public LicenceException(string message) : base(message) { }
        /// <summary>
        /// Uses the response's Description as the message through the string constructor, then
        /// records the response status.
        /// </summary>
        public LicenceException(IServiceResponse serviceResponse) : this(serviceResponse.Description) 
        {
            ServiceResponseStatus = serviceResponse.Status;
        }

        /// <summary>
        /// Null when the exception was built from a plain message, so callers test HasValue before
        /// comparing.
        /// </summary>
        public ServiceResponseStatus? ServiceResponseStatus { get; private set; }
    }
}
