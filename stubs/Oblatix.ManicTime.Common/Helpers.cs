// Stands in for ManicTime's helpers that the plug-ins call: string and collection extensions,
// work on the thread pool, an HTTP GET, XML text and the Atom feed's title.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Serialization;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class Extensions
    {
        /// <summary>The text before and after the first separator (all of it and "" when there is none).</summary>
        public static Tuple<string, string> SplitFirst(this string text, string separator)
        {
            var index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? Tuple.Create(text, "") : Tuple.Create(text.Substring(0, index), text.Substring(index + separator.Length));
        }

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }
}

namespace Oblatix.ManicTime.Common.Http
{
    /// <summary>The response to a GET of an address (http, https or file).</summary>
    public class HttpStream : IDisposable
    {
        private readonly WebResponse _response;

        public HttpStream(string url)
        {
            _response = WebRequest.Create(url).GetResponse();
        }

        public string GetAllText()
        {
            using (var reader = new StreamReader(_response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public void Dispose() => _response.Close();
    }
}

namespace Oblatix.ManicTime.Shared.Xml
{
    public class MemoryXmlSerializer<T>
    {
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        public T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)_serializer.Deserialize(reader);
        }

        public string Serialize(T value)
        {
            using (var writer = new StringWriter())
            {
                _serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}

namespace Oblatix.ManicTime.Client.Plugins.AtomFeed
{
    [XmlRoot("feed", Namespace = "http://www.w3.org/2005/Atom")]
    public class FeedDto
    {
        [XmlElement("title")]
        public string Title { get; set; }
    }
}
