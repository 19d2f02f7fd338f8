// Stands in for the Thought.vCards library (not served): the card the contact sync reads and fills,
// read from vCard 3.0 text (folded lines, escaped text, TYPE parameters, base64 PHOTO).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Thought.vCards
{
    /// <summary>
    /// A contact card. Lines the sync has no member for are kept as read and written back unchanged;
    /// empty values read as null.
    /// </summary>
    public class vCard
    {
        /// <summary>N: family; given; additional; prefix; suffix.</summary>
        internal readonly string[] NameParts = new string[5];
        internal readonly List<string> OtherLines = new List<string>();

        public vCard()
        {
        }

        /// <summary>Reads the first card of the text (up to END:VCARD).</summary>
        public vCard(TextReader reader)
        {
            var lines = new List<string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && lines.Count > 0)
                    lines[lines.Count - 1] += line.Substring(1);
                else
                    lines.Add(line);
            }

            foreach (var unfolded in lines)
            {
                if (unfolded.Trim().Equals("END:VCARD", StringComparison.OrdinalIgnoreCase))
                    break;
                ReadLine(unfolded);
            }
        }

        /// <summary>
        /// The library's card also has AdditionalNames and NameSuffix properties, but this stub has
        /// none for them: the additional name and suffix sit only in NameParts, at indexes 2 and 4,
        /// where an N line fills them and the writer writes them back.
        /// </summary>
        public string FamilyName { get { return NameParts[0]; } set { NameParts[0] = value; } }
        public string GivenName { get { return NameParts[1]; } set { NameParts[1] = value; } }
        public string NamePrefix { get { return NameParts[3]; } set { NameParts[3] = value; } }
        public string FormattedName { get; set; }
        public string Organization { get; set; }
        public string Title { get; set; }
        public DateTime? BirthDate { get; set; }
        public DateTime? AnniversaryDate { get; set; }

        public vCardNoteCollection Notes { get; } = new vCardNoteCollection();
        public List<vCardPhoto> Photos { get; } = new List<vCardPhoto>();
        public List<vCardDeliveryAddress> DeliveryAddresses { get; } = new List<vCardDeliveryAddress>();
        public List<vCardEmailAddress> EmailAddresses { get; } = new List<vCardEmailAddress>();
        public List<vCardWebsite> Websites { get; } = new List<vCardWebsite>();
        public List<vCardPhone> Phones { get; } = new List<vCardPhone>();

        private void ReadLine(string line)
        {
            // The value starts at the first colon outside a quoted parameter value.
            var colon = -1;
            var quoted = false;
            for (var i = 0; i < line.Length && colon < 0; i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else if (line[i] == ':' && !quoted) colon = i;
            }
            if (colon < 0)
                return;

            var head = line.Substring(0, colon).Split(';');
            var value = line.Substring(colon + 1);
            var name = head[0].Substring(head[0].LastIndexOf('.') + 1).ToUpperInvariant();
            var types = new HashSet<string>();
            var encoding = "";
            foreach (var parameter in head.Skip(1))
            {
                var eq = parameter.IndexOf('=');
                var key = eq < 0 ? "TYPE" : parameter.Substring(0, eq).ToUpperInvariant();
                var values = parameter.Substring(eq + 1).Trim('"').ToUpperInvariant();
                if (key == "TYPE")
                    types.UnionWith(values.Split(','));
                else if (key == "ENCODING")
                    encoding = values;
            }
            var homeWork = types.Contains("HOME") ? 1 : types.Contains("WORK") ? 2 : 0;

            switch (name)
            {
                case "BEGIN":
                case "VERSION":
                    break;
                case "N":
                    var parts = Split(value, true);
                    for (var i = 0; i < NameParts.Length; i++)
                        NameParts[i] = i < parts.Length ? parts[i] : null;
                    break;
                case "FN":
                    FormattedName = Split(value, false)[0];
                    break;
                case "ORG":
                    Organization = Split(value, true)[0];
                    break;
                case "TITLE":
                    Title = Split(value, false)[0];
                    break;
                case "BDAY":
                    BirthDate = ReadDate(value);
                    break;
                case "X-ANNIVERSARY":
                case "ANNIVERSARY":
                    AnniversaryDate = ReadDate(value);
                    break;
                case "NOTE":
                    Notes.Add(Split(value, false)[0]);
                    break;
                case "PHOTO" when encoding == "B" || encoding == "BASE64":
                    Photos.Add(new vCardPhoto(Convert.FromBase64String(value.Trim()), types.FirstOrDefault()));
                    break;
                case "ADR":
                    var adr = Split(value, true).Concat(new string[7]).ToArray();
                    DeliveryAddresses.Add(new vCardDeliveryAddress
                    {
                        AddressType = (vCardDeliveryAddressTypes) homeWork,
                        Street = adr[2],
                        City = adr[3],
                        Region = adr[4],
                        PostalCode = adr[5],
                        Country = adr[6]
                    });
                    break;
                case "EMAIL":
                    EmailAddresses.Add(new vCardEmailAddress {EmailType = (vCardEmailAddressType) homeWork, Address = Split(value, false)[0]});
                    break;
                case "URL":
                    Websites.Add(new vCardWebsite {WebsiteType = (vCardWebsiteTypes) homeWork, Url = value});
                    break;
                case "TEL":
                    var phoneType = vCardPhone.TypeNames.Where(t => types.Contains(t.Name)).Aggregate(vCardPhoneTypes.None, (all, t) => all | t.Flag);
                    Phones.Add(new vCardPhone {PhoneType = phoneType, FullNumber = value});
                    break;
                default:
                    OtherLines.Add(line);
                    break;
            }
        }

        /// <summary>
        /// Undoes the text escapes (\\ \; \, \n); a structured value is split at unescaped semicolons.
        /// Empty parts give null.
        /// </summary>
        private static string[] Split(string value, bool structured)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    c = value[++i];
                    part.Append(c == 'n' || c == 'N' ? Environment.NewLine : c.ToString());
                }
                else if (c == ';' && structured)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                    part.Append(c);
            }
            parts.Add(part.ToString());
            return parts.Select(p => p.Length == 0 ? null : p).ToArray();
        }

        /// <summary>Reads the date part of 1980-05-17, 19800517 or 1980-05-17T10:00:00Z; null if none.</summary>
        private static DateTime? ReadDate(string value)
        {
            var date = value.Trim().Split('T')[0];
            DateTime result;
            return DateTime.TryParseExact(date, new[] {"yyyy-MM-dd", "yyyyMMdd"}, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                ? result
                : (DateTime?) null;
        }
    }
}
