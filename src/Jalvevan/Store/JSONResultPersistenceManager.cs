using System.Collections.Generic;
using System.Linq;
using SQLite;
using Jalvevan.Store.DataModel;

namespace Jalvevan.Store
{
    /// <summary>
    /// Stores the detailed record (JSONResult) of each test. Calls may come from any thread.
    /// </summary>
    public class JSONResultPersistenceManager
    {
        private readonly SQLiteConnection connection;

        public JSONResultPersistenceManager(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Inserts the record and sets its Id.
        /// </summary>
        public void SaveResult(JSONResult result)
        {
            lock (connection)
            {
                connection.Insert(result);
            }
        }

        /// <summary>
        /// Writes all fields of a record saved before (found by Id).
        /// </summary>
        public void UpdateResult(JSONResult result)
        {
            lock (connection)
            {
                connection.Update(result);
            }
        }

        /// <summary>
        /// At most max records, newest (highest Id) first.
        /// </summary>
        public IEnumerable<JSONResult> LoadResults(int max)
        {
            lock (connection)
            {
                return connection.Table<JSONResult>().OrderByDescending(r => r.Id).Take(max).ToList();
            }
        }
    }
}
