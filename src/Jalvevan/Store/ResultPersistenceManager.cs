using System.Collections.Generic;
using System.Linq;
using SQLite;
using Jalvevan.Store.DataModel;

namespace Jalvevan.Store
{
    /// <summary>
    /// Stores the JalvevanResult of each test. Calls may come from any thread; each one holds the
    /// connection's lock.
    /// </summary>
    public class ResultPersistenceManager
    {
        /// <summary>
        /// Totals over all stored results; Highest and Average are download speeds in bytes/s.
        /// </summary>
        public class Summary
        {
            public int Count { get; set; }
            public long Highest { get; set; }
            public long Average { get; set; }
        }

        private readonly SQLiteConnection connection;

        public ResultPersistenceManager(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// At most max results, newest first (by StartedDate, then Id).
        /// </summary>
        public IEnumerable<JalvevanResult> LoadResults(int max)
        {
            lock (connection)
            {
                return connection.Table<JalvevanResult>()
                    .OrderByDescending(r => r.StartedDate)
                    .ThenByDescending(r => r.Id)
                    .Take(max)
                    .ToList();
            }
        }

        public Summary GetSummary()
        {
            lock (connection)
            {
                return new Summary
                {
                    Count = connection.Table<JalvevanResult>().Count(),
                    Highest = connection.ExecuteScalar<long>("select ifnull(max(Download), 0) from JalvevanResult"),
                    Average = (long)connection.ExecuteScalar<double>("select ifnull(avg(Download), 0) from JalvevanResult")
                };
            }
        }

        /// <summary>
        /// Inserts the result and sets its Id.
        /// </summary>
        public void SaveResult(JalvevanResult result)
        {
            lock (connection)
            {
                connection.Insert(result);
            }
        }

        public void DeleteResult(JalvevanResult result)
        {
            lock (connection)
            {
                connection.Delete(result);
            }
        }
    }
}
