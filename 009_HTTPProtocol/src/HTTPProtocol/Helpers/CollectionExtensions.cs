using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HTTPProtocol.Helpers
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// A hash of the installed versions (app path to versions): equal while nothing is installed or removed.
        /// </summary>
        public static string ToHashString(this Dictionary<string, List<string>> versions)
        {
            var text = string.Join(";", versions.OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => p.Key + ":" + string.Join(",", p.Value ?? new List<string>())));
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// The items that every list holds.
        /// </summary>
        public static IEnumerable<string> IntersectAll(this List<List<string>> lists)
        {
            if (lists.Count == 0)
                return Enumerable.Empty<string>();
            return lists.Skip(1).Aggregate((IEnumerable<string>)lists[0], (all, list) => all.Intersect(list ?? new List<string>()));
        }
    }
}
