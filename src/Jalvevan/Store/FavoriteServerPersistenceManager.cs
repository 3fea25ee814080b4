using System.Collections.Generic;
using System.Linq;
using SQLite;
using Jalvevan.Store.DataModel;

namespace Jalvevan.Store
{
    /// <summary>
    /// Stores the favourite server: at most one row.
    /// </summary>
    public class FavoriteServerPersistenceManager
    {
        private readonly SQLiteConnection connection;

        public FavoriteServerPersistenceManager(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// At most max favourites, the latest saved first.
        /// </summary>
        public IEnumerable<FavoriteServer> LoadResults(int max)
        {
            lock (connection)
            {
                return connection.Table<FavoriteServer>().OrderByDescending(f => f.Id).Take(max).ToList();
            }
        }

        /// <summary>
        /// Makes server the only stored favourite.
        /// </summary>
        public void SaveResult(FavoriteServer server)
        {
            lock (connection)
            {
                connection.RunInTransaction(() =>
                {
                    connection.DeleteAll<FavoriteServer>();
                    connection.Insert(server);
                });
            }
        }

        public void DeleteAll()
        {
            lock (connection)
            {
                connection.DeleteAll<FavoriteServer>();
            }
        }
    }
}
