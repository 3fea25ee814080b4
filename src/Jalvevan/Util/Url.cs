/*
 * Parses "host:port" into a pair. For example, "example:8080" gives ("example", 8080), while input
 * without exactly one colon or with a non-numeric port gives null.
 */
using System;

namespace Jalvevan.Util
{
    public static class Url
    {
        public static Pair<String, int> getUrlPort(String input)
        {
            String[] arr = input.Split(':');
            int port = -1;
            if (arr == null || arr.Length != 2 || !int.TryParse(arr[1], out port)) {
                return null;
            }
            return new Pair<string, int>(arr[0], port);
        }
    }
}
