/*
 * Rebuilds a config server entry from a stored FavoriteServer, field for field, the inverse of
 * FavoriteServer.FromSettingsServer; since server equality compares only ids, the result equals
 * the config entry with that ServerId.
 */
using Jalvevan.Server.Config.Generated;

namespace Jalvevan.Store.DataModel.Converter
{
    public static class FavoriteServerConverter
    {
        /// <summary>
        /// The config's server entry that the favourite was stored from.
        /// </summary>
        public static settingsServersServer ToSettingsServer(this FavoriteServer favorite)
        {
            return new settingsServersServer
            {
                id = favorite.ServerId,
                name = favorite.Name,
                sponsor = favorite.Sponsor,
                lat = favorite.Lat,
                lon = favorite.Lon,
                host = favorite.Host,
                url = favorite.Url
            };
        }
    }
}
