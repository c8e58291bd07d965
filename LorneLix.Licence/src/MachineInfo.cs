/*
 * Describes the machine a licence is bound to, using the machine name supplied by a replaceable
 * delegate. IsValid treats the stored Description as a regular expression and matches it against
 * the current machine's description. ToCode serialises the object to XML under the root "MI" and
 * encrypts it for transfer.
 */
using System;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace LorneLix.Licence
{
    [Serializable]
    [XmlRoot ("MI")]
    public class MachineInfo
    {
        public MachineInfo()
        {
            Description = GetLocalMachineDescription ();
        }

        #region Constants

        private const string invalid_str_Description = "Machine name doesn't match this machine.";
        private const string invalid_str_ProgramName = "Program names don't match.";

        private const string grDataTransferEncryptionKey = "<data-transfer-encryption-key>";

        #endregion

        #region Public properties

        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "MID")]
        public string Description { get; set; }

        [XmlElement (Form = XmlSchemaForm.Unqualified, ElementName = "MIP")]
        public ProgramInfo Program { get; set; }

        #endregion

        #region Public Methods

        public void ResetDescription()
        {
        }

        public bool IsValid(StringBuilder reason, ProgramInfo programInfo)
        {
            var valid = true;
            // The pattern is unanchored, so a Description of "PC-0[1-3]" matches "PC-02" and also
            // any longer name that contains such text. A null or malformed pattern makes the Regex
            // constructor throw.
            var regEx = new Regex(Description);
            if (!regEx.IsMatch(GetLocalMachineDescription()))
            {
                reason.AppendLine(invalid_str_Description);
                valid = false;
            }
            return valid;
        }

        public string ToCode()
        {
            string machineInfoXml;

            var sb = new StringBuilder();
            using (var writer = new System.IO.StringWriter(sb))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(MachineInfo));
                serializer.Serialize(writer, this);
                machineInfoXml = writer.ToString();
            }

            // Serialising with the local machine name already set in Description puts that name
            // inside the encrypted code.
            return Encryption.Encrypt(machineInfoXml, grDataTransferEncryptionKey);
        }

        #endregion

        #region Private events

        /// <summary>
        /// Both the constructor default and the check in IsValid call this delegate, so replacing
        /// it changes both.
        /// </summary>
        internal static GetLocalMachineDescriptionDelegate GetLocalMachineDescription = () => Environment.MachineName;

        #endregion

        #region Nested type: GetLocalMachineDescriptionDelegate

        internal delegate string GetLocalMachineDescriptionDelegate();

        #endregion
    }
}
