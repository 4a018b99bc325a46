/*
 * OpenAsync must run before PurgeAsync, because it alone sets the connection string they share. It
 * also creates the folder and the table. Each statement in ExecuteAsync opens and closes its own
 * connection. PurgeAsync removes rows dated before now minus the configured number of days.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace FENRAVO.HistoryManagement
{
    /// <summary>
    /// Translation history in a SQLite file: one row per translation, dated in UTC.
    /// </summary>
    public class SQLiteAsyncTranslationHistoryContainer : ITranslationHistoryContainer
    {
        private readonly int mDelayBeforePurgeInDays;
        private string mConnectionString;

        public SQLiteAsyncTranslationHistoryContainer(int delayBeforePurgeInDays)
        {
            mDelayBeforePurgeInDays = delayBeforePurgeInDays;
        }

        public async Task OpenAsync(string databaseFileName)
        {
            // GetFullPath lets a bare file name resolve to the current directory instead of an
            // empty directory name. CreateDirectory does nothing when the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFileName)));
            mConnectionString = new SqliteConnectionStringBuilder { DataSource = databaseFileName }.ToString();
            await ExecuteAsync(@"CREATE TABLE IF NOT EXISTS TranslationHistoryItems (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date TEXT NOT NULL,
    SourceLanguage TEXT,
    TargetLanguage TEXT,
    SourceText TEXT,
    TargetText TEXT)", null);
        }

        public Task PurgeAsync()
        {
            // With a delay of 30, rows dated before the current UTC time minus 30 days are
            // deleted; a delay of 0 deletes every row dated before now.
            return ExecuteAsync("DELETE FROM TranslationHistoryItems WHERE Date < $limit",
                DateTime.UtcNow.AddDays(-mDelayBeforePurgeInDays));
        }

        /// <summary>
        /// A null limit adds no parameter, as for the table creation.
        /// </summary>
        private async Task ExecuteAsync(string sql, DateTime? limit)
        {
            using (var connection = new SqliteConnection(mConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (limit.HasValue)
                        command.Parameters.AddWithValue("$limit", limit.Value);
                    await command.ExecuteNonQueryAsync();
                }
            }
        }
    }
}
