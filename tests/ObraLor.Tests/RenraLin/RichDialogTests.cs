/*
 * Shows a RichDialog laid over a page and supplies its parameter through an async factory. It then
 * taps the dialog's controls through the headless platform. ShowDialog's task completes with true
 * once the dialog is visible and opaque. Tapping the close image hides it and brings the opacity
 * to 0. The test ends by checking BodyHtml.
 */
using System;
using System.Threading.Tasks;
using ObraLor.Host;
using RenraLin.Controls;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.RenraLinCore
{
    public class RichDialogTests
    {
        [Fact]
        public void OpensOnAPageWithTheParameterRunsAButtonActionAndCloses()
        {
            using var platform = new HeadlessPlatform();
            var page = new ContentPage();
            platform.Start(() => new Application { MainPage = new NavigationPage(page) });
            var dialog = new RichDialog { Duration = "100" };
            // Rectangle(0, 0, 1, 1) with AbsoluteLayoutFlags.All makes the dialog cover the whole
            // layout proportionally.
            page.Content = new AbsoluteLayout { Children = { { dialog, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All } } };
            var clicked = 0;

            var shown = dialog.ShowDialog(page, () => Task.FromResult(new RichDialogParameter
            {
                Title = "Hello",
                BodyTitle = "About",
                Body = new FormattedString { Spans = { new Span { Text = "Some body" } } },
                TextActionButtons = new[] { new TextActionButton { Text = "OK", Action = () => clicked++ }, new TextActionButton { Text = "Later" } },
            }));
            // Showing completes on the loop, so the loop is pumped before the result is read.
            Assert.True(platform.Loop.RunUntil(() => shown.IsCompleted, TimeSpan.FromSeconds(5)));
            Assert.True(shown.Result);
            Assert.True(dialog.IsVisible);
            Assert.Equal(1, dialog.Opacity);
            Assert.Equal("Hello", HeadlessPlatform.TextOf(platform.Find("titleLabel")));
            Assert.Equal("About", HeadlessPlatform.TextOf(platform.Find("bodyTitle")));
            Assert.Equal("Some body", HeadlessPlatform.TextOf(platform.Find("bodyLabel")));
            Assert.NotNull(platform.Find("Later"));
            Assert.Null(platform.Find("editorEntry"));   // hidden: the parameter asks for no editor

            // Tapping "OK" runs its action once; "Later" has none.
            platform.Tap("OK");
            Assert.Equal(1, clicked);

            platform.Tap("dialogCloseImage");
            // Closing finishes on the loop; after that the opacity is 0.
            Assert.True(platform.Loop.RunUntil(() => !dialog.IsVisible, TimeSpan.FromSeconds(5)));
            Assert.Equal(0, dialog.Opacity);

            // BodyHtml is a property of its own, apart from Body.
            var body = dialog.Body;
            dialog.BodyHtml = "<b>Hi</b>";
            Assert.Equal(("<b>Hi</b>", "BodyHtml"), (dialog.BodyHtml.ToString(), RichDialog.BodyHtmlProperty.PropertyName));
            // Body is still the same object, so setting BodyHtml does not replace it.
            Assert.Same(body, dialog.Body);
        }
    }
}
