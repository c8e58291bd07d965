/*
 * Tests LicenceInformation.IsValid, machine-bound activation codes and the conversion of
 * ProgramInfo to the licensing service's own type. Each IsValid case starts from a licence that
 * would pass and breaks one thing, then checks the exact message text. Activation codes are
 * encrypted with the machine description and must open only with the same description.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using LorneLix.Licence;
using Xunit;

namespace LorneLix.Tests.Licence
{
    public class LicenceRulesTests
    {
        private readonly ProgramInfo program = new ProgramInfo { Name = "LicenceTest", Version = "1.0" };

        [Theory]
        [InlineData("expired", "The licence has expired.")]
        [InlineData("other machine", "Machine name doesn't match this machine.")]
        [InlineData("empty user", "The grID username is empty.")]
        [InlineData("bad id", "The licence ID is not defined.")]
        public void IsValidNamesTheFault(string fault, string reason)
        {
            var licence = new LicenceInformation { grID = new GridInfo { UserName = "someone" } };
            licence.Licence.Id = 1;
            licence.Licence.Name = "Licence";
            // Expiry is one day in the past for the expired case and one day ahead for the others,
            // so only the chosen fault fails.
            licence.Licence.ExpiryDate = DateTime.UtcNow.AddDays(fault == "expired" ? -1 : 1);
            // Prefixing the description makes it differ from the one this machine reports.
            if (fault == "other machine") licence.Machine.Description = "^#" + licence.Machine.Description;
            if (fault == "empty user") licence.grID.UserName = "";
            if (fault == "bad id") licence.Licence.Id = -1;

            var text = new StringBuilder();
            Assert.False(licence.IsValid(text, program));
            var nl = Environment.NewLine;
            // With one fault the text is the header line, a blank line, then the single reason,
            // each ending in Environment.NewLine.
            Assert.Equal("Your current licence is no longer valid." + nl + nl + reason + nl, text.ToString());
        }

        [Fact]
        public void AnActivationCodeOpensOnlyOnTheMachineItWasMadeFor()
        {
            var machine = new MachineInfo();
            var xml = new StringWriter();
            new XmlSerializer(typeof(LicenceActivation)).Serialize(xml, new LicenceActivation { Username = "someone", Licence = new LicenceInfo { Id = 7, Name = "Licence" } });
            // The machine description is the key, so only a MachineInfo with the same description
            // can decrypt the code.
            var code = Encryption.Encrypt(xml.ToString(), machine.Description);

            var activation = LicenceActivation.FromCode(code, machine);
            Assert.Equal(("someone", 7L, "Licence"), (activation.Username, activation.Licence.Id, activation.Licence.Name));
            // FromCode keeps the MachineInfo it was given rather than building a new one.
            Assert.Same(machine, activation.Machine);

            // ThrowsAny accepts InvalidOperationException or any subtype from a decryption with
            // the wrong description.
            Assert.ThrowsAny<InvalidOperationException>(() => LicenceActivation.FromCode(code, new MachineInfo { Description = "#" + machine.Description }));
        }

        [Fact]
        public void ProgramInfoGoesToTheServiceAsItsOwnTypeAndBack()
        {
            // An implicit conversion produces the service type; the explicit cast back must give a
            // ProgramInfo equal under ==.
            LorneLix.Licence.InstalledSoftwareLicensing_v2.ProgramInfo sent = program;
            Assert.Equal(("LicenceTest", "1.0"), (sent.Name, sent.Version));
            Assert.True(program == (ProgramInfo)sent);
        }
    }
}
