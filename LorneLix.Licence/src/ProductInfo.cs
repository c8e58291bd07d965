/*
 * Product name and group, serialised as "PIN" and "PIPG", with explicit casts both ways to the
 * InstalledSoftwareLicensing_v2 type.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LorneLix.Licence
{
    [Serializable]
    public class ProductInfo
    {
        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "PIN")]
        public string Name { get; set; }

        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "PIPG")]
        public ProductGroupInfo ProductGroup { get; set; }

        public static explicit operator InstalledSoftwareLicensing_v2.ProductInfo(ProductInfo productInfo)
        {
            // The group goes through ProductGroupInfo's cast, which reads its argument's Name, so
            // ProductGroup must be non-null in either direction.
            return new InstalledSoftwareLicensing_v2.ProductInfo {Name = productInfo.Name, ProductGroup = (InstalledSoftwareLicensing_v2.ProductGroupInfo)productInfo.ProductGroup};
        }

        public static explicit operator ProductInfo(InstalledSoftwareLicensing_v2.ProductInfo productInfo)
        {
            return new ProductInfo { Name = productInfo.Name, ProductGroup = (ProductGroupInfo)productInfo.ProductGroup };
        }
    }
}
