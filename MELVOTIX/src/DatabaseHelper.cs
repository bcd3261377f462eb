/*
 * Stores text entries in a local SQLite table keyed by string id, and each entry expires 30 days
 * after its last save. Reads that filter on ExpiresAt hide stale rows but leave them in the table.
 * CleanExpiredDataAsync removes those rows, and GetAllDataAsync still returns them.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace MELVOTIX
{
    public class TimedTextData
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Content { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
    public class DatabaseService
    {
        private readonly SQLiteAsyncConnection _database;

        public DatabaseService()
        {
            // The database file lives in the app's local data folder, so entries persist between
            // launches.
            var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cache3.db3");
            _database = new SQLiteAsyncConnection(dbPath);
            // Wait() blocks the calling thread until the table exists, so every method can query
            // it as soon as the constructor returns.
            _database.CreateTableAsync<TimedTextData>().Wait();
        }

        // 插入或更新時間軸資料
        public async Task SaveOrUpdateTextAsync(string id, string content)
        {
            // The lookup ignores expiry, so saving an expired id revives that row instead of
            // inserting a duplicate key.
            var existing = await _database.Table<TimedTextData>().Where(d => d.Id == id).FirstOrDefaultAsync();
            if (existing != null)
            {
                existing.Content = content;
                // Re-saving renews the expiry but keeps CreatedAt. For example, an entry saved on
                // day 1 and again on day 20 expires on day 50.
                existing.ExpiresAt = DateTime.Now.AddDays(30);
                await _database.UpdateAsync(existing);
            }
            else
            {
                var newData = new TimedTextData
                {
                    Id = id,
                    Content = content,
                    CreatedAt = DateTime.Now,
                    ExpiresAt = DateTime.Now.AddDays(30)
                };
                await _database.InsertAsync(newData);
            }
        }

        // 查詢時間軸資料
        public async Task<TimedTextData> GetTextByIdAsync(string id)
        {
            var now = DateTime.Now;
            // Returns null both for unknown ids and for expired rows that are still stored.
            return await _database.Table<TimedTextData>().Where(d => d.Id == id && d.ExpiresAt > now).FirstOrDefaultAsync();
        }

        // 刪除時間軸資料
        public async Task DeleteTextAsync(string id)
        {
            // A missing id is ignored rather than raising an error.
            var item = await _database.Table<TimedTextData>().Where(d => d.Id == id).FirstOrDefaultAsync();
            if (item != null)
            {
                await _database.DeleteAsync(item);
            }
        }

        // 查詢所有有效資料
        public async Task<List<TimedTextData>> GetValidDataAsync()
        {
            var now = DateTime.Now;
            return await _database.Table<TimedTextData>().Where(d => d.ExpiresAt > now).ToListAsync();
        }

        // 清理過期資料
        public async Task CleanExpiredDataAsync()
        {
            var now = DateTime.Now;
            // Uses <= now, the exact complement of the reads' > now filter, so each row is either
            // readable or eligible for deletion.
            await _database.Table<TimedTextData>().DeleteAsync(d => d.ExpiresAt <= now);
        }

        // 查詢所有資料（含過期）
        public async Task<List<TimedTextData>> GetAllDataAsync()
        {
            return await _database.Table<TimedTextData>().ToListAsync();
        }
    }

}
