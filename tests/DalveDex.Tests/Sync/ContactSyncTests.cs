/*
 * Runs contact sync end to end against an in-process DAV server and Outlook, both set up afresh
 * for each test by TrayProgram. Tests write vCards straight into the server's address-book folder,
 * build an engine, call Synchronize, and then read Outlook items through OutlookView or the .vcf
 * files on disk. Changes made on either side between two Synchronize calls must show up on the
 * other side after the second call.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DalveDex.Tests.Sync
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time. This matters because every TrayProgram
    /// resets the static Outlook state through OutlookStandIn.Reset.
    /// </summary>
    [Collection(Setup.SetupCollection.Name)]
    public class ContactSyncTests : IDisposable
    {
        /// <summary>
        /// The Outlook folder that the sync fills with the server's contacts. Contact and the item
        /// counts read from it.
        /// </summary>
        private const string Folder = "Brirenix Kontakte";
        /// <summary>
        /// A small fixed byte array. It is sent base64-encoded in the PHOTO line and must come back
        /// byte for byte as the Outlook contact picture.
        /// </summary>
        private static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        private readonly TrayProgram _tray = new TrayProgram();

        /// <summary>
        /// Contact sync must be on before an engine is built, because BuildSyncEngine only logs in
        /// and assembles the engine.
        /// </summary>
        public ContactSyncTests()
        {
            _tray.ConfigurationManager.EnableContactSync();
        }

        public void Dispose() => _tray.Dispose();

        /// <summary>
        /// The folder on disk behind the server's default address book; a .vcf written here is a
        /// card on the server.
        /// </summary>
        private string AddressBook => Path.Combine(_tray.Server.UserFolder, "addressBooks", "default");

        private string Card(string name) => Path.Combine(AddressBook, name + ".vcf");

        /// <summary>
        /// Writes a vCard 3.0 with CRLF line ends, N set to name;Erika and FN set to "Erika name",
        /// followed by the given lines. For example, ServerCard("Weg") holds only N and FN. The
        /// name is both the file name and the LastName that Contact looks up.
        /// </summary>
        private void ServerCard(string name, params string[] lines) =>
            File.WriteAllText(Card(name), "BEGIN:VCARD\r\nVERSION:3.0\r\nN:" + name + ";Erika;;;\r\nFN:Erika " + name + "\r\n" + string.Concat(lines.Select(l => l + "\r\n")) + "END:VCARD\r\n");

        /// <summary>
        /// Single throws unless exactly one contact has that last name, so a duplicate created by a
        /// sync also fails the test.
        /// </summary>
        private static dynamic Contact(string lastName) => OutlookView.Items(Folder).Single(c => c.LastName == lastName);

        [Fact]
        public void ServerCardsBecomeOutlookContactsAndAnOutlookContactIsPushed()
        {
            ServerCard("Muster", "TITLE:Leiterin", "ORG:Brirenix", "EMAIL;TYPE=HOME:erika@example.org", "EMAIL;TYPE=WORK:erika@brirenix.example",
                "TEL;TYPE=HOME,VOICE:030 1111", "TEL;TYPE=WORK,VOICE:030 2222", "TEL;TYPE=CELL,VOICE:0170 3333",
                "ADR;TYPE=HOME:;;Hauptstr. 1;Berlin;;10115;Deutschland", "ADR;TYPE=WORK:;;Werkweg 2;Potsdam;;14467;Deutschland",
                "URL;TYPE=HOME:https://erika.example.org", "BDAY:1980-05-17", "PHOTO;ENCODING=b;TYPE=JPEG:" + Convert.ToBase64String(Photo));
            var engine = _tray.BuildSyncEngine();
            engine.Synchronize();
            // 2 is the contact item type, as OutlookView.NewItem documents. The contact is created
            // between the two syncs so that the second sync pushes it.
            var own = OutlookView.NewItem(Folder, 2);
            own.FirstName = "Max";
            own.LastName = "Neu";
            own.Email1Address = "max@example.org";
            own.Save();
            engine.Synchronize();

            var erika = Contact("Muster");
            // In this mapping, EMAIL;TYPE=WORK lands in Email3Address, not Email2Address.
            Assert.Equal(new object[] { "Erika", "Erika Muster", "Brirenix", "Leiterin", "erika@example.org", "erika@brirenix.example" },
                new object[] { erika.FirstName, erika.FullName, erika.CompanyName, erika.JobTitle, erika.Email1Address, erika.Email3Address });
            Assert.Equal(new object[] { "030 1111", "030 2222", "0170 3333" },
                new object[] { erika.HomeTelephoneNumber, erika.BusinessTelephoneNumber, erika.MobileTelephoneNumber });
            Assert.Equal(new object[] { "Hauptstr. 1", "Berlin", "10115", "Werkweg 2", "Potsdam", "Deutschland" },
                new object[] { erika.HomeAddressStreet, erika.HomeAddressCity, erika.HomeAddressPostalCode, erika.BusinessAddressStreet, erika.BusinessAddressCity, erika.BusinessAddressCountry });
            Assert.Equal("https://erika.example.org", erika.WebPage);
            Assert.Equal(new DateTime(1980, 5, 17), erika.Birthday);
            // The picture is read through OutlookConnector rather than the dynamic view.
            Assert.Equal(Photo, _tray.OutlookConnector.FetchOutlookContacts().Single(c => c.Surname == "Muster").ContactPicture);
            // The pushed card is found as the one .vcf that is not Muster's, so the push must
            // create exactly one new file.
            var pushed = File.ReadAllText(Directory.GetFiles(AddressBook, "*.vcf").Single(f => f != Card("Muster")));
            Assert.Contains("N:Neu;Max;", pushed);
            Assert.Contains("EMAIL;TYPE=HOME:max@example.org", pushed);
        }

        [Fact]
        public void EditsAndDeletionsAreCarriedOverBothWays()
        {
            // Four cards for four cases: edited on the server, edited in Outlook, deleted on the
            // server and deleted in Outlook.
            ServerCard("Alt", "EMAIL;TYPE=HOME:alt@example.org");
            ServerCard("Mobil", "TEL;TYPE=CELL,VOICE:0170 1111");
            ServerCard("Weg");
            ServerCard("Geloescht");
            var engine = _tray.BuildSyncEngine();
            engine.Synchronize();

            // Edited on the server (dated a minute on: getlastmodified has whole seconds), edited
            // in Outlook, deleted on either side.
            ServerCard("Alt", "EMAIL;TYPE=HOME:neu@example.org");
            File.SetLastWriteTimeUtc(Card("Alt"), DateTime.UtcNow.AddMinutes(1));
            var mobile = Contact("Mobil");
            mobile.MobileTelephoneNumber = "0170 2222";
            mobile.Save();
            File.Delete(Card("Weg"));
            Contact("Geloescht").Delete();
            engine.Synchronize();

            Assert.Equal("neu@example.org", Contact("Alt").Email1Address);
            Assert.Contains("0170 2222", File.ReadAllText(Card("Mobil")));
            Assert.Equal("0170 2222", Contact("Mobil").MobileTelephoneNumber);
            // Only Alt and Mobil remain: Weg was deleted on the server and Geloescht in Outlook,
            // and neither may come back.
            Assert.Equal(new[] { "Alt", "Mobil" }, OutlookView.Items(Folder).Select(c => (string)c.LastName).OrderBy(n => n).ToArray());
            Assert.False(File.Exists(Card("Geloescht")));
        }
    }
}
