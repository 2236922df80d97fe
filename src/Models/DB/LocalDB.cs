/*
 * Wraps one SQLite file that holds a table of T and creates the table lazily. Each public method
 * awaits that creation before it reads, clears or inserts.
 */
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraveRen.Models.DB
{
    // Database sqlite locale con una tabella per T
    public class LocalDB<T> where T : new()
    {
        readonly SQLiteAsyncConnection _database;
        /// <summary>
        /// Caches the table-creation task so CREATE TABLE runs once per instance. A failed creation
        /// stays cached and is raised again on later calls.
        /// </summary>
        Task _tableTask;

        public LocalDB(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
        }

        Task EnsureTableAsync()
        {
            if (_tableTask == null)
                _tableTask = _database.CreateTableAsync<T>();
            return _tableTask;
        }

        public async Task<List<T>> GetItemsAsync()
        {
            await EnsureTableAsync();
            return await _database.Table<T>().ToListAsync();
        }

        public async Task<int> ClearAsync()
        {
            await EnsureTableAsync();
            // Returns the number of rows deleted.
            return await _database.DeleteAllAsync<T>();
        }

        public async Task<int> SaveItemAsync(T item)
        {
            await EnsureTableAsync();
            // Only inserts, never updates; the result is the number of rows added.
            return await _database.InsertAsync(item);
        }
    }
}
