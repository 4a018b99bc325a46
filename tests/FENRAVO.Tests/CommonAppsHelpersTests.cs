/*
 * Exercises shared helpers: token expansion in FormatWith, hashing while copying streams, reading
 * a stream as text, the LCS diff, the lookup of a translation format for the default server, and
 * the purge of old rows by the SQLite translation history container. Each test builds its own
 * inputs. Only the history test touches disk, in a fresh temporary folder that it deletes at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common;
using FENRAVO.Common.Apps;
using FENRAVO.Common.Apps.TokenExpansionHelpers;
using FENRAVO.HistoryManagement;
using FENRAVO.TranslationAPI;
using Microsoft.Data.Sqlite;
using Xunit;
using static FENRAVO.Common.LCSDiff;

namespace FENRAVO.Tests
{
    public class CommonAppsHelpersTests
    {
        private const string AbcSha256 = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

        /// <summary>
        /// Renders a digest as two lowercase hex digits per byte, the form of AbcSha256, so
        /// computed hashes can be compared as strings.
        /// </summary>
        private static string Hex(byte[] hash) => string.Concat(hash.Select(b => b.ToString("x2")));

        /// <summary>
        /// Returns a new stream at position 0 on each call, so every hashing or reading path starts
        /// from the first byte.
        /// </summary>
        private static MemoryStream Abc() => new MemoryStream(Encoding.ASCII.GetBytes("abc"));

        [Fact]
        public void FormatWithExpandsLanguageDateAndFileNameTokens()
        {
            var sources = new Dictionary<string, object>
            {
                ["lang"] = new LanguageCodeFormattable("fr"),
                ["date"] = new DateTimeFormattable(new DateTime(2024, 1, 31)),
                ["none"] = new DateTimeFormattable(null),
                ["name"] = "a/b".AsValidFilename(),
            };

            // Traced: {lang:code,upper} gives FR and {lang:lower,code} gives fr, so the option
            // order does not matter here. The date comes out as 2024_01_31, with the slashes of
            // the format as underscores. {none:yyyy} on a null date gives nothing, "a/b" made a
            // valid file name gives a_b, and the unknown {missing} stays as written.
            Assert.Equal("FR-fr_2024_01_31_a_b_{missing}",
                "{lang:code,upper}-{lang:lower,code}_{date:yyyy/MM/dd}{none:yyyy}_{name}_{missing}"
                    .FormatWith(sources, CultureInfo.InvariantCulture));
            // With nullAsEmpty set, an unknown token expands to nothing instead of staying as
            // written.
            Assert.Equal("x", "x{missing}".FormatWith(sources, CultureInfo.InvariantCulture, nullAsEmpty: true));
        }

        [Fact]
        public async Task HashesMatchTheKnownDigestWhileCopying()
        {
            Assert.Equal(AbcSha256, Hex(await SHA256.Create().ComputeHashAsync(Abc(), CancellationToken.None)));

            var copy = new MemoryStream();
            // CopyToAndComputeHash must give the same digest as hashing directly, while also
            // writing every byte to the destination.
            Assert.Equal(AbcSha256, Hex(Abc().CopyToAndComputeHash(copy, SHA256.Create())));
            Assert.Equal("abc", Encoding.ASCII.GetString(copy.ToArray()));

            var asyncCopy = new MemoryStream();
            Assert.Equal(AbcSha256, Hex(await Abc().CopyToAndComputeHashAsync(asyncCopy, SHA256.Create())));
            Assert.Equal("abc", Encoding.ASCII.GetString(asyncCopy.ToArray()));
        }

        [Fact]
        public async Task StreamIsReadAsTextAndStaysOpenOnlyWhenAsked()
        {
            var stream = Abc();
            // Passing true keeps the stream open, so its position can be rewound and it can be
            // read again.
            Assert.Equal("abc", stream.ToString(true));
            stream.Position = 0;
            Assert.Equal("abc", await stream.ToStringAsync(true));
            stream.Position = 0;
            Assert.Equal("abc", await stream.ToStringAsync(false));
            // After false the stream is closed, which shows up as CanRead being false.
            Assert.False(stream.CanRead);
        }

        [Fact]
        public void LCSDiffGivesEqualDeleteAndAddRunsOfASmallEdit()
        {
            var before = "the cat sat".ToList();
            var after = "the bat sat!".ToList();
            // Diffs the whole of both character lists and prints each run as its type followed by
            // its length.
            string Runs(int minEqualLength) => string.Join(" ",
                Diff(before, 0, before.Count, after, 0, after.Count, EqualityComparer<char>.Default, minEqualLength)
                    .Select(s => $"{s.Type}{s.Length}"));

            // Traced: "the " is equal (4), "c" is deleted and "b" added (1 each), "at sat" is
            // equal (6), and "!" is added (1). With a minimum of 7, both equal runs (4 and 6) are
            // too short, which leaves one delete of all 11 characters and one add of all 12.
            Assert.Equal("Equal4 Delete1 Add1 Equal6 Add1", Runs(1));
            // Common runs shorter than the minimum count as changed.
            Assert.Equal("Delete11 Add12", Runs(7));
        }

        [Fact]
        public void SupportedTranslationFormatNeedsTheServerToTranslateIt()
        {
            var behavior = new DesktopBehaviorBase<CommonSettings>("en", "tests");
            var capability = new TranslationFormatCapability { Format = "text/plain", Extensions = new[] { ".text" } };
            // The capability is attached to the server named by DefaultServerName; the assertions
            // below depend on that server being found.
            behavior.CurrentSettings = new CommonSettings
            {
                DefaultServerName = "main",
                Servers = new Dictionary<string, ServerSettings>
                {
                    ["main"] = new ServerSettings { TranslationFormatCapabilities = new[] { capability } }
                },
            };

            // .TXT through the default known formats, .text through the server's own extensions.
            Assert.Equal("text/plain", behavior.GetSupportedTranslationFormat(".TXT").Format);
            Assert.Equal("text/plain", behavior.GetSupportedTranslationFormat(".text").Format);
            // An extension found neither among the known formats nor among the server's extensions
            // gives null.
            Assert.Null(behavior.GetSupportedTranslationFormat(".docx"));
        }

        [Fact]
        public async Task HistoryPurgeRemovesOnlyItemsOlderThanTheDelay()
        {
            // The GUID folder does not exist yet; the File.Exists check after OpenAsync shows that
            // opening creates the database file where none existed.
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "TranslationHistoryItems.db");
            // 30 is the purge delay in days: PurgeAsync removes rows older than that.
            var container = new SQLiteAsyncTranslationHistoryContainer(30);
            await container.OpenAsync(fileName);
            Assert.True(File.Exists(fileName));

            using (var connection = new SqliteConnection("Data Source=" + fileName))
            {
                connection.Open();
                // One row is 40 days old, past the 30-day delay, and one is a day old, within it.
                foreach (var age in new[] { 40, 1 })
                {
                    var insert = connection.CreateCommand();
                    insert.CommandText = "INSERT INTO TranslationHistoryItems (Date, SourceText) VALUES ($date, $text)";
                    insert.Parameters.AddWithValue("$date", DateTime.UtcNow.AddDays(-age));
                    insert.Parameters.AddWithValue("$text", $"{age} days old");
                    insert.ExecuteNonQuery();
                }

                await container.PurgeAsync();

                var select = connection.CreateCommand();
                select.CommandText = "SELECT SourceText FROM TranslationHistoryItems";
                // ExecuteScalar returns the first row's column. Together with the count of 1
                // below, this shows that only the recent row was kept.
                Assert.Equal("1 days old", select.ExecuteScalar());
                Assert.Equal(1L, (long)new SqliteCommand("SELECT COUNT(*) FROM TranslationHistoryItems", connection).ExecuteScalar());
            }
            // Pooled connections may still hold the database file open; clearing the pools lets
            // the folder be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Path.GetDirectoryName(fileName), true);
        }
    }
}
