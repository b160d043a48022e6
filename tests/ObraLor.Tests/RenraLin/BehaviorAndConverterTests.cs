/*
 * Exercises three RenraLin UI helpers under a HeadlessPlatform. The first is an entry behavior
 * that rolls text back when it stops matching a pattern. The second is a search picker that
 * filters its source by the search bar's text. The third is a set of converters and a style looked
 * up by key in BaseResourceDictionary. Each test opens its own platform in a using, so it is
 * disposed when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ObraLor.Host;
using RenraLin.Behaviors;
using RenraLin.Controls;
using RenraLin.Converters;
using RenraLin.Resources;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.RenraLinCore
{
    public class BehaviorAndConverterTests
    {
        [Fact]
        public void RegexOnlyEntryBehavior_RevertsTextThatDoesNotMatch()
        {
            using var platform = new HeadlessPlatform();
            var entry = new Entry();
            entry.Behaviors.Add(new RegexOnlyEntryBehavior { Pattern = "^[0-9]*$" });

            entry.Text = "123";
            // "123a" fails "^[0-9]*$", so the behavior puts back "123", the last text that
            // matched.
            entry.Text = "123a";
            Assert.Equal("123", entry.Text);

            // With the behavior removed the same text stays, so the rollback comes from the
            // behavior alone.
            entry.Behaviors.Clear();
            entry.Text = "123a";
            Assert.Equal("123a", entry.Text);

            // A first wrong character, and an old text that fails too, clear the entry.
            var empty = new Entry();
            empty.Behaviors.Add(new RegexOnlyEntryBehavior { Pattern = "^[0-9]*$" });
            empty.Text = "a";
            Assert.Null(empty.Text);
            // The entry now holds "123a", which itself fails the pattern, so after "123ab" there
            // is no matching text to roll back to.
            entry.Behaviors.Add(new RegexOnlyEntryBehavior { Pattern = "^[0-9]*$" });
            entry.Text = "123ab";
            Assert.Null(entry.Text);
        }

        [Fact]
        public void SearchPicker_TakesValueTypesAndSkipsItemsWithNoText()
        {
            using var platform = new HeadlessPlatform();
            var picker = new SearchPicker { Source = new List<int> { 1234, 5678 } };
            var search = (SearchBar)picker.FindByName("searchBar");
            var list = (CollectionView)picker.FindByName("autocompleteList");
            // "123" is found in 1234 and not in 5678, so int items are matched through their text.
            search.Text = "123";
            Assert.Single((IEnumerable<object>)list.ItemsSource);

            // The test expects "cafe" to find "Café" while the null item is skipped, so the match
            // ignores the accent.
            picker.Source = new[] { "Café", null };
            search.Text = "cafe";
            Assert.Single((IEnumerable<object>)list.ItemsSource);
        }

        [Fact]
        public void Converters_OfTheBaseResourceDictionary()
        {
            using var platform = new HeadlessPlatform();
            var resources = new BaseResourceDictionary();
            // Looks a converter up by its resource key and calls Convert with an object target and
            // the invariant culture.
            object Convert(string key, object value, object parameter = null) =>
                ((IValueConverter)resources[key]).Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

            Assert.Equal(false, Convert("Negate", true));
            Assert.Equal(true, ((IValueConverter)resources["Negate"]).ConvertBack(false, typeof(bool), null, CultureInfo.InvariantCulture));
            // The parameter inverts the result: "" is empty, true, kept by "False"; "x" is not
            // empty, false, flipped by "True".
            Assert.Equal(true, Convert("IsNullOrEmpty", "", "False"));
            Assert.Equal(true, Convert("IsNullOrEmpty", "x", "True"));
            Assert.Equal("none", Convert("Null", null, "none"));
            Assert.Equal("x", Convert("Null", "x", "none"));
            // Markup characters are escaped, and an empty string gives null rather than "".
            Assert.Equal("&lt;b&gt; &amp;", Convert("HtmlSource", "<b> &"));
            Assert.Null(Convert("HtmlSource", ""));

            var concat = new TextConcatConverter { Prefix = "(", Suffix = ")", Default = "-" };
            Assert.Equal("(7)", concat.Convert(7, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("(-)", concat.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            // With NotVisibleIfEmpty set, an empty value gives "" with no prefix, suffix or
            // default.
            concat.NotVisibleIfEmpty = true;
            Assert.Equal("", concat.Convert("", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.IsType<Style>(resources["CoreButtonStyle"]);
        }
    }
}
