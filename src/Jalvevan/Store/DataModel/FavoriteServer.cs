using SQLite;
using Jalvevan.Server.Config.Generated;

namespace Jalvevan.Store.DataModel
{
    /// <summary>
    /// The stored favourite server: the config's server entry under its own row id.
    /// </summary>
    public class FavoriteServer
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// The server's id in the config (a column named "id" would clash with Id in SQLite).
        /// </summary>
        public string ServerId { get; set; }

        public string Name { get; set; }

        public string Sponsor { get; set; }

        public string Lat { get; set; }

        public string Lon { get; set; }

        public string Host { get; set; }

        public string Url { get; set; }

        public static FavoriteServer FromSettingsServer(settingsServersServer server)
        {
            return new FavoriteServer
            {
                ServerId = server.id,
                Name = server.name,
                Sponsor = server.sponsor,
                Lat = server.lat,
                Lon = server.lon,
                Host = server.host,
                Url = server.url
            };
        }
    }
}
