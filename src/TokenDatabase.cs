/*
 * Wraps an async SQLite connection. The constructor creates the UserItem table and blocks until
 * that is done. Rows are found by Id, the primary key, and are inserted or deleted whole.
 */
using System.Threading.Tasks;
using SQLite;

namespace QuariDex
{
    /// <summary>
    /// The device's SQLite store of UserItem tokens, one per user id.
    /// </summary>
    public class TokenDatabase
    {
        readonly SQLiteAsyncConnection database;

        public TokenDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<UserItem>().Wait();
        }

        public Task<UserItem> GetItemAsync(string id)
        {
            // Returns null when no row has this id.
            return database.Table<UserItem>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        public Task<int> InsertItemAsync(UserItem item)
        {
            // Inserting an Id that is already stored breaks the primary key, so the insert fails
            // rather than replacing the row.
            return database.InsertAsync(item);
        }

        public Task<int> DeleteItemAsync(UserItem item)
        {
            return database.DeleteAsync(item);
        }
    }
}
