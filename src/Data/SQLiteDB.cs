/*
 * Keeps the app's local data in two SQLite tables, CONFIG key-value pairs and PROFILE rows, behind
 * one sqlite-net async connection. The constructor blocks until both tables exist. Saves replace
 * any row with the same primary key, and the three profile lists share one paging step that orders
 * by ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using M.Common;
using M.Models;
using SQLite;

namespace M.Data
{
    // The app's local database. The tasks come straight from sqlite-net, so callers may wait on
    // them with .Result.
    public class SQLiteDB
    {
        readonly SQLiteAsyncConnection database;

        public SQLiteDB(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Each table is created before the constructor returns, so a query made just after
            // construction finds it.
            database.CreateTableAsync<CONFIG>().Wait();
            database.CreateTableAsync<PROFILE>().Wait();
        }

        public Task<CONFIG> GetConfigByKeyAsync(string key) => database.FindAsync<CONFIG>(key);

        public Task<int> SaveConfigAsync(CONFIG config) => database.InsertOrReplaceAsync(config);

        public Task<int> SaveProfileAsync(PROFILE profile) => database.InsertOrReplaceAsync(profile);

        public Task<PROFILE> GetProfileByIDAsync(int id) => database.FindAsync<PROFILE>(id);

        public Task<List<PROFILE>> GetProfileListAsync(int page, string text)
        {
            // Profiles with the INACTIVE status are left out; the name filter applies only when
            // text has non-blank characters.
            var query = database.Table<PROFILE>().Where(p => p.STATUS != (int)STATUS.INACTIVE);
            if (!string.IsNullOrWhiteSpace(text))
                query = query.Where(p => p.NAME.Contains(text));
            return Page(query, page);
        }

        public Task<List<PROFILE>> GetProposeListAsync(int page) =>
            Page(database.Table<PROFILE>().Where(p => p.STATUS == (int)STATUS.PROPOSALSENT), page);

        public Task<List<PROFILE>> GetFavouriteListAsync(int page) =>
            Page(database.Table<PROFILE>().Where(p => p.STATUS == (int)STATUS.FAVOURITE), page);

        /// <summary>
        /// Pages count from 0 and are ordered by ID, so pages do not overlap: page 2 skips 2 ×
        /// PAGE_SIZE rows and takes the next PAGE_SIZE.
        /// </summary>
        static Task<List<PROFILE>> Page(AsyncTableQuery<PROFILE> query, int page) =>
            query.OrderBy(p => p.ID).Skip(page * CONS.PAGE_SIZE).Take(CONS.PAGE_SIZE).ToListAsync();
    }
}
