/*
 * Top-level licence document that joins the grid, licence and machine parts with flags, and moves
 * it to and from XML text. Validation asks each of the three parts in turn and collects their
 * reasons in one StringBuilder. The offline-activation flag is stored as a string and exposed as a
 * bool.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using LorneLix.Licence.InstalledSoftwareLicensing_v2;

namespace LorneLix.Licence
{
    [Serializable]
    public class LicenceInformation
    {
        /// <summary>
        /// XmlSerializer calls this constructor before it fills properties, so any element missing
        /// from the XML keeps these defaults, such as an ActivatedOfflineString of "FALSE".
        /// </summary>
        public LicenceInformation()
        {
            ActivatedOffline = false;
            grID = new GridInfo();
            Licence = new LicenceInfo();
            Machine = new MachineInfo();
        }

        /// <summary>
        /// True/False string.
        /// </summary>
        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "ActivatedOffline")]
        public string ActivatedOfflineString { get; set; }

        [XmlElement (Form = XmlSchemaForm.Unqualified)]
        public GridInfo grID { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public LicenceInfo Licence { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public MachineInfo Machine { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool IsMultiUser { get; set; }

        #region Deprecated

        #region Public

        [XmlIgnore]
        public bool ActivatedOffline {
            // bool.TryParse ignores case, so the upper-case "TRUE" written by the setter reads
            // back as true. A missing or unreadable string yields false.
            get => bool.TryParse(ActivatedOfflineString, out var activated)
                   && activated;
            set => ActivatedOfflineString = value.ToString().ToUpper();
        }

        #endregion

        #endregion

        #region Public methods
        
        public bool IsValid(StringBuilder reason, ProgramInfo programInfo)
        {
            // The non-short-circuit &= makes all three validators run and append their reasons
            // even after one fails.
            var valid = grID.IsValid(reason);
            valid &= Licence.IsValid(reason);
            valid &= Machine.IsValid(reason, programInfo);

            // The header is added whenever reason holds any text, including text the caller put
            // there before the call.
            if (reason.Length > 0)
            {
                reason.Insert(0, "Your current licence is no longer valid." + Environment.NewLine + Environment.NewLine);
            }

            return valid;
        }

        public static LicenceInformation Deserialize(string contents)
        {
            var reader = new StringReader (contents);
            var serializer = new XmlSerializer (typeof (LicenceInformation));
            // Throws InvalidOperationException when the text is not valid XML for this type.
            return (LicenceInformation)serializer.Deserialize(reader);
        }

        public static string Serialize(LicenceInformation licence)
        {
            var sb = new StringBuilder();
            using (var writer = new StringWriter (sb))
            {
                var serializer = new XmlSerializer(typeof(LicenceInformation));
                serializer.Serialize(writer, licence);
                // The XML declaration names UTF-16, because that is the encoding a StringWriter
                // reports.
                return writer.ToString();
            }
        }
        
        #endregion
    }
}
