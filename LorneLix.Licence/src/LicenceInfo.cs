/*
 * Holds one licence record (id, name, expiry and product) that XmlSerializer reads and writes
 * under short element names. It checks the record with IsValid and converts to and from the
 * InstalledSoftwareLicensing_v2 types. The expiry is kept only as a string in the "yyyy-MM-dd
 * HH:mm:ss" form: the ExpiryString setter rewrites any other accepted input into that form, and
 * ExpiryDate parses it back on every read. Equality compares id, name, expiry string and product,
 * while the hash uses only Id, so equal records always hash alike.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;
using System.Xml.Schema;
using Serilog;

namespace LorneLix.Licence
{
    [Serializable]
    public class LicenceInfo : IEquatable<LicenceInfo>
    {
        /// <summary>
        /// Used only when an expiry string has to fall back to culture-dependent parsing.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<LicenceInfo>();

        #region Constants

        /// <summary>
        /// Each message is appended as its own line by IsValid, so one call can report several of
        /// them.
        /// </summary>
        private const string invalid_str_ID = "The licence ID is not defined.";
        private const string invalid_str_ExpiryTime = "The licence has expired.";
        private const string invalid_str_LicenceName = "The licence has an undefined name.";
        
        // Expiry dates are stored as "yyyy-MM-dd HH:mm:ss"; the older formats
        // "dd/MM/yyyy HH:mm:ss" and "dd MMMM yyyy HH:mm:ss" are still accepted on input.
        private const string FormatExpiryTime = "yyyy-MM-dd HH:mm:ss";
        private string[] FormatExpiryTime_OldFormats = new[] { "dd/MM/yyyy HH:mm:ss", "dd MMMM yyyy HH:mm:ss" };

        #endregion

        #region Public properties

        /// <summary>
        /// The licence ID.
        /// </summary>
        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "LIID")]
        public Int64 Id { get; set; }

        private string _ExpiryString;
        /// <summary>
        /// The expiry date and time formatted as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "LIET")]
        public string ExpiryString {
            get => _ExpiryString;
            set
            {
                // Input already in the storage format is stored exactly as given; only other
                // inputs are re-formatted below.
                if (!DateTime.TryParseExact(value, FormatExpiryTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                {
                    // This overload tries each pattern of the array in turn, with the invariant
                    // culture, so "dd MMMM" needs English month names.
                    if (!DateTime.TryParseExact(value, FormatExpiryTime_OldFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        _logger.Warning("Expiry date string '{0}' does not match expected format.  Attempting to parse as datetime.", value);
                        // This uses the current culture and throws FormatException on text it
                        // cannot read, so an unreadable value never reaches the field.
                        dt = DateTime.Parse(value);
                    }
                    // Normalises the parsed value, so a "dd/MM/yyyy" input is stored with the year
                    // first and the day last.
                    value = dt.ToString(FormatExpiryTime, CultureInfo.InvariantCulture);
                }
                _ExpiryString = value;
            }
        }

        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "LIN")]
        public string Name { get; set; }

        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "LIPI")]
        public ProductInfo Product { get; set; }

        /// <summary>
        /// Gets and sets the DateTime representation of the licence expiry.
        /// </summary>
        [XmlIgnore]
        public DateTime ExpiryDate { 
            // Throws if ExpiryString was never set, because ParseExact needs a non-null string.
            // The parsed value has an unspecified DateTimeKind.
            get => DateTime.ParseExact(ExpiryString, FormatExpiryTime, CultureInfo.InvariantCulture, DateTimeStyles.None);
            set => ExpiryString = value.ToString(FormatExpiryTime, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs every check without stopping at the first failure, so reason collects all problems,
        /// and returns true only when none fail. An Id of 0 passes, and only negative ids are
        /// rejected.
        /// </summary>
        public bool IsValid(StringBuilder reason)
        {
            var valid = true;
            // An expiry equal to DateTimeProvider.UtcNow already counts as expired.
            if (ExpiryDate <= DateTimeProvider.UtcNow)
            {
                reason.AppendLine(invalid_str_ExpiryTime);
                valid = false;
            }

            if (Id <= -1)
            {
                reason.AppendLine(invalid_str_ID);
                valid = false;
            }

            if (string.IsNullOrEmpty(Name))
            {
                reason.AppendLine(invalid_str_LicenceName);
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Product goes through ProductInfo's explicit operator, which reads its argument's Name,
        /// so Product must be non-null here.
        /// </summary>
        public static explicit operator InstalledSoftwareLicensing_v2.LicenceInfo(LicenceInfo licenceInfo)
        {
            var info = new InstalledSoftwareLicensing_v2.LicenceInfo
                       {
                           ID = licenceInfo.Id,
                           ExpiryTime = licenceInfo.ExpiryDate, 
                           Name = licenceInfo.Name,
                           Product = (InstalledSoftwareLicensing_v2.ProductInfo)licenceInfo.Product
                       };

            return info;
        }

        /// <summary>
        /// Setting ExpiryDate routes the value through the ExpiryString setter, so the stored
        /// string is already in the storage format.
        /// </summary>
        public static implicit operator LicenceInfo(InstalledSoftwareLicensing_v2.LicenceInfo licenceInfo)
        {
            var info = new LicenceInfo
                       {
                           Id = licenceInfo.ID,
                           ExpiryDate = licenceInfo.ExpiryTime,
                           Name = licenceInfo.Name,
                           Product = (ProductInfo)licenceInfo.Product
                       };

            return info;
        }

        #endregion

        #region Equals and GetHashCode

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            // The exact runtime types must match, so an instance of a derived type never equals a
            // base LicenceInfo.
            if (GetType() != obj.GetType()) return false;
            LicenceInfo other = (LicenceInfo)obj;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Equal records share an Id, which keeps this hash consistent with the equality
            // operator.
            return Id.GetHashCode();
        }

        public bool Equals(LicenceInfo other)
        {
            return this == other;
        }

        public static bool operator ==(LicenceInfo a, LicenceInfo b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;

            if (!a.Id.Equals(b.Id)) return false;
            // Name, ExpiryString and Product of the left operand are dereferenced, so each must be
            // non-null once the Ids match.
            if (!a.Name.Equals(b.Name)) return false;
            if (!a.ExpiryString.Equals(b.ExpiryString)) return false;
            if (!a.Product.Equals(b.Product)) return false;
            return true;
        }

        public static bool operator !=(LicenceInfo a, LicenceInfo b)
        {
            return !(a == b);
        }
        
        #endregion
    }
}
