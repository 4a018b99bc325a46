using System.Threading.Tasks;

namespace FENRAVO.HistoryManagement
{
    public interface ITranslationHistoryContainer
    {
        /// <summary>
        /// Opens the store, creating the database file and its table when missing.
        /// </summary>
        Task OpenAsync(string databaseFileName);

        /// <summary>
        /// Deletes the items older than the purge delay.
        /// </summary>
        Task PurgeAsync();
    }
}
