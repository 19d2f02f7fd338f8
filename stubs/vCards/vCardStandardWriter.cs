// Stands in for the Thought.vCards library (not served): writes a card as vCard 3.0 text that the
// vCard(TextReader) constructor reads back.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Thought.vCards
{
    /// <summary>
    /// The library's writer also has settings such as EmbedInternetImages, EmbedLocalImages and
    /// Options, but this stub has none of them: a card is always written the same way.
    /// </summary>
    public class vCardStandardWriter
    {
        private const int MaxLineLength = 75;

        public void Write(vCard card, TextWriter output)
        {
            WriteLine(output, "BEGIN:VCARD");
            WriteLine(output, "VERSION:3.0");
            WriteLine(output, "N:" + string.Join(";", card.NameParts.Select(Escape)));
            WriteLine(output, "FN:" + Escape(card.FormattedName));
            if (!string.IsNullOrEmpty(card.Organization))
                WriteLine(output, "ORG:" + Escape(card.Organization));
            if (!string.IsNullOrEmpty(card.Title))
                WriteLine(output, "TITLE:" + Escape(card.Title));
            if (card.BirthDate.HasValue)
                WriteLine(output, "BDAY:" + card.BirthDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            if (card.AnniversaryDate.HasValue)
                WriteLine(output, "X-ANNIVERSARY:" + card.AnniversaryDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            foreach (var note in card.Notes.Where(n => !string.IsNullOrEmpty(n.Text)))
                WriteLine(output, "NOTE:" + Escape(note.Text));
            foreach (var photo in card.Photos)
                WriteLine(output, "PHOTO;ENCODING=b" + (photo.ImageType == null ? "" : ";TYPE=" + photo.ImageType) + ":" + Convert.ToBase64String(photo.GetBytes()));
            foreach (var a in card.DeliveryAddresses)
                WriteLine(output, "ADR" + HomeWork((int) a.AddressType) + ":;;" + string.Join(";", new[] {a.Street, a.City, a.Region, a.PostalCode, a.Country}.Select(Escape)));
            foreach (var email in card.EmailAddresses)
                WriteLine(output, "EMAIL" + HomeWork((int) email.EmailType) + ":" + Escape(email.Address));
            foreach (var website in card.Websites)
                WriteLine(output, "URL" + HomeWork((int) website.WebsiteType) + ":" + website.Url);
            foreach (var phone in card.Phones)
            {
                var names = vCardPhone.TypeNames.Where(t => (phone.PhoneType & t.Flag) != 0).Select(t => t.Name).ToArray();
                WriteLine(output, "TEL" + (names.Length == 0 ? "" : ";TYPE=" + string.Join(",", names)) + ":" + phone.FullNumber);
            }
            foreach (var line in card.OtherLines)
                WriteLine(output, line);
            WriteLine(output, "END:VCARD");
        }

        private static string HomeWork(int type)
        {
            return type == 1 ? ";TYPE=HOME" : type == 2 ? ";TYPE=WORK" : "";
        }

        private static string Escape(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
                .Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>Folds lines longer than 75 characters: each continuation starts with a space.</summary>
        private static void WriteLine(TextWriter output, string line)
        {
            var limit = MaxLineLength;
            while (line.Length > limit)
            {
                var cut = char.IsHighSurrogate(line[limit - 1]) ? limit - 1 : limit;
                output.Write(line.Substring(0, cut) + "\r\n ");
                line = line.Substring(cut);
                limit = MaxLineLength - 1;
            }
            output.Write(line + "\r\n");
        }
    }
}
