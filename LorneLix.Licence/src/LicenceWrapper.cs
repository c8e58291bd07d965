/*
 * Read-only ILicence view returned by LicenceManager.Licence. Each property reads through the
 * wrapped LicenceInformation when accessed, so later changes to that same object show up. This
 * includes UpdateSession replacing its Licence.
 */
using System;
using System.Xml.Serialization;

namespace LorneLix.Licence
{
    public class LicenceWrapper : ILicence
    {
        private readonly LicenceInformation _licenceInformation;

        /// <summary>
        /// Rejects null at construction so that the property getters can dereference the field
        /// directly.
        /// </summary>
        public LicenceWrapper(LicenceInformation licenceInformation)
        {
            if (licenceInformation == null)
            {
                throw new ArgumentNullException(nameof(licenceInformation));
            }
            _licenceInformation = licenceInformation;
        }

        public DateTime ExpiryDate => _licenceInformation.Licence.ExpiryDate;
        public Int64 LicenceId => _licenceInformation.Licence.Id;
        public string LicenceName => _licenceInformation.Licence.Name;
        public string Product => _licenceInformation.Licence.Product.Name;
        public string ProductGroup => _licenceInformation.Licence.Product.ProductGroup.Name;
        public string RegisteredTo => _licenceInformation.grID.UserName;
        public string ProgramName => _licenceInformation.Machine.Program.Name;
        public string ProgramVersion => _licenceInformation.Machine.Program.Version;
    }
}
