/*
 * Tests the banner library against a local HTTP server that serves a fixed RSS document at /rss
 * and a fixed Atom document at /atom, and an empty body with status 200 on any other path. The
 * first test parses both formats and checks how RSSDataBannerItem maps feed fields onto banner
 * fields: entity decoding, thumbnail resolution, link selection and date parsing. The second test
 * runs the Banner control on a headless platform. It checks that items are shown in turn and
 * reported through BannerItemDisplayedCommand, that a tap passes the shown item to
 * BannerItemClickedCommand, and that a stop followed at once by a start keeps the rotation going.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObraLor.Host;
using ObraLor.Tests.Support;
using RenraLin.Banner.Models;
using RenraLin.Banner.Services;
using RenraLin.Cache;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.Banner
{
    public class BannerTests
    {
        /// <summary>
        /// The first item's title is entity-encoded twice, so the XML reader leaves "&amp;amp;" in
        /// the text; the expected "Recycling &amp; you" needs a second decode during parsing. The
        /// second item has no thumbnail element, only an img tag with a relative path inside a
        /// CDATA description.
        /// </summary>
        const string Rss = @"<?xml version=""1.0""?>
<rss version=""2.0"" xmlns:media=""http://search.yahoo.com/mrss/""><channel><title>News</title>
<item><title>Recycling &amp;amp; you</title><link>http://news.example/1</link><guid>n1</guid><author>Ana</author>
<pubDate>Mon, 01 Jan 2024 10:00:00 GMT</pubDate><description>Glass goes green</description><media:thumbnail url=""http://news.example/1.jpg""/></item>
<item><title>No summary</title><link>http://news.example/2</link><description><![CDATA[<p><img src=""/img/2.png""/></p>]]></description></item>
</channel></rss>";

        /// <summary>
        /// The Atom entry carries no image, so the test expects ThumbnailVisible to be false; its
        /// link is taken from the href of the rel="alternate" link element.
        /// </summary>
        const string Atom = @"<?xml version=""1.0""?>
<feed xmlns=""http://www.w3.org/2005/Atom""><title>Blog</title>
<entry><title>Second news</title><link rel=""alternate"" href=""http://blog.example/2""/><id>urn:b2</id><updated>2024-02-03T04:05:06Z</updated>
<author><name>Bo</name></author><summary>New spots</summary></entry>
</feed>";

        /// <summary>
        /// The request body is ignored; any path other than the two feeds gets an empty body, which
        /// Parse is expected to turn into an empty list rather than an error.
        /// </summary>
        static TestHttpServer Feeds() => new TestHttpServer((request, body) => (200, request.Url.AbsolutePath == "/rss" ? Rss : request.Url.AbsolutePath == "/atom" ? Atom : ""));

        [Fact]
        public void RSSParserService_TurnsRssAndAtomIntoBannerItems()
        {
            using var server = Feeds();
            // The second argument names the text encoding; the Atom call further down leaves it
            // out.
            var rss = RSSParserService.Parse(server.Url + "rss", "utf-8").Result;
            // LoadRSSDataBannerItem returns the banner item it was called on, which lets the
            // construction chain; LinkUrl is then expected to hold the feed item's link.
            var item = new BannerItem { Id = "r", Type = BannerItem.BannerItemType.RSS }
                .LoadRSSDataBannerItem(new RSSDataBannerItem(rss[0], isSecured: true));
            Assert.Equal(("Recycling & you", "Glass goes green", "Ana", "n1"), (item.RSSDataBannerItem.Title, item.RSSDataBannerItem.Description, item.RSSDataBannerItem.Author, item.RSSDataBannerItem.Guid));
            // With isSecured set, the expected thumbnail switches from http to https, while
            // LinkUrl keeps the http scheme of the feed link. The GMT pubDate is expected as a
            // DateTime with the same clock time.
            Assert.Equal(("https://news.example/1.jpg", "http://news.example/1", new DateTime(2024, 1, 1, 10, 0, 0)), (item.RSSDataBannerItem.Thumbnail, item.LinkUrl, item.RSSDataBannerItem.PubDate));
            var second = new RSSDataBannerItem(rss[1], thumbnailBaseUrl: "http://news.example");
            Assert.Equal(("http://news.example/img/2.png", "No summary"), (second.Thumbnail, second.Title));

            var atom = new RSSDataBannerItem(RSSParserService.Parse(server.Url + "atom").Result.Single());
            Assert.Equal(("Second news", "New spots", "Bo", "urn:b2", "http://blog.example/2", false), (atom.Title, atom.Description, atom.Author, atom.Guid, atom.FeedUrl, atom.ThumbnailVisible));
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6), atom.PubDate);
            Assert.Empty(RSSParserService.Parse(server.Url + "empty").Result);
        }

        [Fact]
        public void Banner_ShowsItemsInTurnAndRunsItemCommandOnTap()
        {
            using var server = Feeds();
            using var p = new HeadlessPlatform();
            var banner = new RenraLin.Banner.Control.Banner();
            BannerItem clicked = null;
            var displayed = new List<string>();
            banner.BannerItemDisplayedCommand = new Command<BannerItem>(i => displayed.Add(i.Id));
            banner.BannerItemClickedCommand = new Command<BannerItem>(i => clicked = i);
            // The cache gets a name made unique by a fresh GUID, so this run does not share cached
            // feeds with other runs. The image item points at a file that does not exist and has a
            // short interval, so the news item follows it quickly.
            banner.Init(new[]
            {
                new BannerItem { Id = "image", Type = BannerItem.BannerItemType.Image, SourceUrl = "missing.png", Interval = 1, Priority = 2 },
                new BannerItem { Id = "news", Type = BannerItem.BannerItemType.RSS, SourceUrl = server.Url + "atom", Interval = 60 },
            }, new CacheService("ObraLor.Tests." + Guid.NewGuid().ToString("N"), TimeSpan.FromMinutes(5)));
            p.Start(() => new Application { MainPage = new ContentPage { Content = banner } });

            // Start returns a task that is discarded; the rotation then runs on the platform loop
            // that RunUntil pumps.
            _ = banner.Start();
            banner.ItemCommand.Execute(null);   // nothing shown yet: nothing to open
            Assert.Null(clicked);
            // The first display is awaited before the tree is inspected, because Start does not
            // render synchronously.
            Assert.True(p.Loop.RunUntil(() => displayed.Count == 1, TimeSpan.FromSeconds(5)));
            // The StackLayout styled "banner" holds exactly one child, and for an image item that
            // child is a CachedImage even though its source file cannot be loaded.
            Assert.IsType<FFImageLoading.Forms.CachedImage>(p.Tree().Select(x => x.Element).OfType<StackLayout>().Single(s => s.StyleId == "banner").Children.Single());
            // The Atom item is rendered with its entry title as text, which is how the test finds
            // it.
            Assert.True(p.Loop.RunUntil(() => p.Find("Second news") != null, TimeSpan.FromSeconds(5)));
            Assert.Equal(new[] { "image", "news" }, displayed);

            // The tap goes through the banner and ends in BannerItemClickedCommand with the news
            // item, whose LinkUrl is the Atom entry's alternate link.
            p.Tap("Second news");
            p.Loop.RunUntil(() => clicked != null, TimeSpan.FromSeconds(2));
            Assert.Equal("http://blog.example/2", clicked?.LinkUrl);

            // Stopped and started again at once, as a page that disappears and reappears does.
            banner.Stop();
            _ = banner.Start();
            // A third display after the restart shows the rotation continues; a count stuck at two
            // would mean Stop left the banner unable to start again.
            Assert.True(p.Loop.RunUntil(() => displayed.Count == 3, TimeSpan.FromSeconds(5)));
            banner.Stop();
        }
    }
}
