// Stand-in for Microsoft.Toolkit.Parsers.Rss (not served): reads RSS 2.0 items and Atom entries
// into RssSchema with System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Toolkit.Parsers.Rss
{
    public class RssSchema
    {
        public string Title { get; set; }
        public string Summary { get; set; }
        public string ImageUrl { get; set; }
        public string FeedUrl { get; set; }
        public string Author { get; set; }
        public string InternalID { get; set; }
        public DateTime PublishDate { get; set; }
    }

    public class RssParser
    {
        public IEnumerable<RssSchema> Parse(string data)
        {
            // Null or empty data throws here, where the toolkit's parser returns null.
            var root = XDocument.Parse(data).Root;
            if (root.Name.LocalName == "feed")
            {
                XNamespace a = root.Name.Namespace;
                return root.Elements(a + "entry").Select(e => new RssSchema
                {
                    Title = Text(e, "title"),
                    Summary = Text(e, "summary") ?? Text(e, "content"),
                    FeedUrl = e.Elements(a + "link").FirstOrDefault(l => ((string)l.Attribute("rel") ?? "alternate") == "alternate")?.Attribute("href")?.Value,
                    Author = Text(e.Element(a + "author"), "name"),
                    InternalID = Text(e, "id"),
                    PublishDate = Date(Text(e, "published") ?? Text(e, "updated")),
                    ImageUrl = Image(e, Text(e, "content") ?? Text(e, "summary")),
                }).ToList();
            }
            return root.Descendants().Where(e => e.Name.LocalName == "item").Select(e => new RssSchema
            {
                Title = Text(e, "title"),
                Summary = Text(e, "description"),
                FeedUrl = Text(e, "link"),
                Author = Text(e, "author") ?? Text(e, "creator"),
                InternalID = Text(e, "guid"),
                PublishDate = Date(Text(e, "pubDate") ?? Text(e, "date")),
                ImageUrl = Image(e, Text(e, "encoded") ?? Text(e, "description")),
            }).ToList();
        }

        // The child's text found by local name, so namespaced elements (dc:creator, content:encoded) match too.
        static string Text(XElement e, string name) => e?.Elements().FirstOrDefault(c => c.Name.LocalName == name)?.Value.Trim();

        static DateTime Date(string text) => DateTimeOffset.TryParse(text, out var date) ? date.UtcDateTime : default;

        // enclosure, media:thumbnail or media:content, else the first <img> in the HTML.
        static string Image(XElement e, string html)
        {
            var media = e.Elements().FirstOrDefault(c => c.Attribute("url") != null && (c.Name.LocalName == "thumbnail" || c.Name.LocalName == "content"
                || c.Name.LocalName == "enclosure" && ((string)c.Attribute("type") ?? "image").StartsWith("image")));
            var img = Regex.Match(html ?? "", "<img[^>]+src\\s*=\\s*[\"']([^\"']+)");
            return (string)media?.Attribute("url") ?? (img.Success ? img.Groups[1].Value : null);
        }
    }
}
