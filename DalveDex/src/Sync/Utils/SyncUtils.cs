/*
 * Helpers for sync code that build unique temp file paths with a given extension, write a vCard
 * out as text in the standard format, and pull a calendar identifier out of an href.
 */
using System;
using System.IO;
using System.Text;
using Thought.vCards;
using ZenleRo.Base;

namespace DalveDex.Sync.Utils
{
    public static class SyncUtils
    {
        public static string GenerateTempIcsFilename()
        {
            return GenerateTempFilename("ics");
        }

        public static string GenerateTempJpegFilename()
        {
            return GenerateTempFilename("jpg");
        }

        public static string GenerateTempBmpFilename()
        {
            return GenerateTempFilename("bmp");
        }

        public static string XDavContactToString(vCard card)
        {
            Precondition.NotNull(card, "card");

            var stringBuilder = new StringBuilder();
            var stringWriter = new StringWriter(stringBuilder);

            var cardWriter = new vCardStandardWriter();
            cardWriter.Write(card, stringWriter);

            return stringWriter.ToString();
        }

        public static string ExtractCalendarIdFromHref(string href)
        {
            href = href.TrimEnd('/');
            // Takes the last path segment after trailing slashes are trimmed. For example,
            // "/cal/abc_def/" gives "abc_def", then "abcdef"; with no slash LastIndexOf is -1, so
            // the whole string is kept.
            var identifier = href.Substring(href.LastIndexOf('/') + 1, href.Length - (href.LastIndexOf('/') + 1));
            return identifier.Replace("_", "");
        }

        private static string GenerateTempFilename(string extension)
        {
            // GetTempPath already ends with a directory separator, and the new Guid keeps each
            // name distinct.
            return string.Format("{0}{1}.{2}", Path.GetTempPath(), Guid.NewGuid(), extension);
        }
    }
}
