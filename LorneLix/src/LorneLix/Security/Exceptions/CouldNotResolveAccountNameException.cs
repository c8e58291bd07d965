/*
 * Reports that an account name could not be resolved, keeping the name in AccountName and carrying
 * it through serialization under the key "AccountName".
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace lornelix.Security.Exceptions {
  [Serializable]
  [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
  public class CouldNotResolveAccountNameException : Exception {
    /// <summary>
    /// Builds a current-culture message that quotes the account name; the inner exception carries
    /// the resolution failure.
    /// </summary>
    public CouldNotResolveAccountNameException(Exception inner, string accountName) : base(string.Format(CultureInfo.CurrentCulture, "Could not find resolve account name '{0}'", accountName), inner) {
      AccountName = accountName;
    }

    public CouldNotResolveAccountNameException(string message, Exception inner, string accountName) : base(message, inner) {
      AccountName = accountName;
    }


    protected CouldNotResolveAccountNameException(SerializationInfo info, StreamingContext context)
      : base(info, context) {
      if ( info == null ) {
        throw new ArgumentNullException("info");
      }
      // The key must match the one written in GetObjectData, or deserialization will not find the
      // value.
      AccountName = info.GetString("AccountName");
    }

    public string AccountName { get; private set; }

    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      if ( info == null ) {
        throw new ArgumentNullException("info");
      }
      // Base data is written first so the message and inner exception are kept alongside
      // AccountName.
      base.GetObjectData(info, context);

      info.AddValue("AccountName", AccountName);
    }
  }
}
