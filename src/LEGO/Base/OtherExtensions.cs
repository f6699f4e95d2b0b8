using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace LEGO.Base
{
    public static class OtherExtensions
    {
        private static readonly Random _random = new Random();

        public static XmlDocument GetXmlDocument(this string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// The stream holds the string's UTF-8 bytes and is positioned at its start.
        /// </summary>
        public static Stream GenerateStreamFromString(this string s)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// Adds path segments to the URI, with exactly one '/' between each.
        /// </summary>
        public static Uri Append(this Uri uri, params string[] paths)
        {
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => current.TrimEnd('/') + "/" + path.TrimStart('/')));
        }

        public static T RandomFromList<T>(this List<T> list)
        {
            return list[_random.Next(list.Count)];
        }
    }
}
