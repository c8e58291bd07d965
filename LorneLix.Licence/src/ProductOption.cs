/*
 * Product option made of an id and a name, with no XML attributes. It converts implicitly from
 * InstalledSoftwareLicensing_v2.ProductOptionInfo and needs an explicit cast to go back.
 */
using System;

namespace LorneLix.Licence
{
    public class ProductOption
    {
        #region Public properties

        public Int64 ID { get; set; }
        public string Name { get; set; }

        #endregion

        #region Public operators

        public static explicit operator InstalledSoftwareLicensing_v2.ProductOptionInfo(ProductOption productOption)
        {
            // Copies both fields, so an option keeps its ID and Name through a round trip in
            // either direction.
            return new InstalledSoftwareLicensing_v2.ProductOptionInfo {Name = productOption.Name, ID = productOption.ID};
        }

        public static implicit operator ProductOption(InstalledSoftwareLicensing_v2.ProductOptionInfo productOption)
        {
            return new ProductOption { Name = productOption.Name, ID = productOption.ID };
        }

        #endregion
    }
}
