/*
 * Turns the activation code from the licensing service back into an object. The code is base-64
 * decoded, XORed with the machine description, and parsed as XML rooted at "LA" with "UN" and "LI"
 * elements.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LorneLix.Licence
{
    [global::System.Serializable]
    [XmlRoot("LA")]
    public class LicenceActivation
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName = "UN")]
        public string Username { get; set; }
        public MachineInfo Machine { get; set; }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName = "LI")]
        public LicenceInfo Licence { get; set; }

        public static LicenceActivation FromCode(string code, MachineInfo machine)
        {
            // The key must be the same Description that was set before the machine code was sent,
            // or the XOR yields text that is not XML and Deserialize throws.
            var xml = Encryption.Decrypt(code, machine.Description);
            var stringReader = new StringReader(xml);
            
            var deserialiser = new XmlSerializer(typeof(LicenceActivation));
            var result = (LicenceActivation)deserialiser.Deserialize(stringReader);

            // Replaces any deserialised machine with the caller's instance.
            result.Machine = machine;

            return result;
        }
    }
}
