/*
 * Product group holding only a name, serialised as "PIPN", with casts both ways to the
 * InstalledSoftwareLicensing_v2 equivalent.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LorneLix.Licence
{
    [Serializable]
    public class ProductGroupInfo
    {
        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "PIPN")]
        public string Name { get; set; }

        /// <summary>
        /// Both directions copy only Name and read it from their argument, so a null argument
        /// throws NullReferenceException.
        /// </summary>
        public static explicit operator InstalledSoftwareLicensing_v2.ProductGroupInfo(ProductGroupInfo productGroupInfo)
        {
            return new InstalledSoftwareLicensing_v2.ProductGroupInfo {Name = productGroupInfo.Name};
        }

        public static explicit operator ProductGroupInfo(InstalledSoftwareLicensing_v2.ProductGroupInfo productGroupInfo)
        {
            return new ProductGroupInfo { Name = productGroupInfo.Name };
        }
    }
}
