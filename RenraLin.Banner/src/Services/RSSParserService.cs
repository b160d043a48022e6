/*
 * Downloads a feed URL with one shared HttpClient and decodes the bytes with the named encoding or
 * Encoding.Default. It strips a leading byte order mark and white space, then parses the text into
 * RSS entries. Blank content yields an empty list. Download, encoding and parse errors reach the
 * caller, where Banner logs them.
 */
using Microsoft.Toolkit.Parsers.Rss;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace RenraLin.Banner.Services
{
	public static class RSSParserService
	{
		private static HttpClientHandler _clientHandler;
		private static HttpClient _client;

		static RSSParserService ()
		{
			_clientHandler = new HttpClientHandler ();
			_client = new HttpClient (_clientHandler);
			_client.DefaultRequestHeaders.UserAgent.TryParseAdd ("RSSParserService");
		}

		public async static Task<List<RssSchema>> Parse (string url, string encoding = null)
		{
			var urlBytes = await _client.GetByteArrayAsync (url);
			// The name goes to Encoding.GetEncoding, which throws for an unknown encoding name.
			var urlEncoding = encoding != null ? Encoding.GetEncoding (encoding) : Encoding.Default;
			var feedContent = urlEncoding.GetString (urlBytes);

			// Remove BOM if exists in content to prevent parsing errors
			var preamble = urlEncoding.GetString (urlEncoding.GetPreamble ());
			if (!string.IsNullOrEmpty (preamble) && feedContent.StartsWith (preamble, StringComparison.Ordinal)) {
				feedContent = feedContent.Remove (0, preamble.Length);
			}

			// An empty char array makes TrimStart remove leading white space.
			feedContent = feedContent.TrimStart (new char[0]);

			if (!string.IsNullOrEmpty (feedContent) && char.IsWhiteSpace (feedContent, 0)) {
				// Remove first invalid character if exists in content to prevent parsing errors
				feedContent = feedContent.Remove (0, 1);
			}

			if (string.IsNullOrWhiteSpace (feedContent)) {
				return new List<RssSchema> ();
			}

			return new RssParser ().Parse (feedContent).ToList ();
		}
	}
}
