using System.Linq;
using ObraLor.Host;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Accordion;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.Stubs
{
    public class SyncfusionTests
    {
        public class Town
        {
            public string City { get; set; }
            public int Quantity { get; set; }
            public object Picked { get; set; }
        }

        static HeadlessPlatform Show(View view)
        {
            var platform = new HeadlessPlatform();
            platform.Start(() => new Application { MainPage = new ContentPage { Content = view } });
            return platform;
        }

        [Fact]
        public void AutoComplete_FiltersWithFilter_PicksAndCompletes()
        {
            var towns = new[] { new Town { City = "Madrid" }, new Town { City = "Malaga" }, new Town { City = "Amarante" } };
            var form = new Town();
            int completed = 0, changes = 0;
            var autocomplete = new SfAutoComplete { DataSource = towns, DisplayMemberPath = "City", BindingContext = form };
            autocomplete.Filter = (search, item) => search?.Length >= 2 && ((Town)item).City.StartsWith(search);
            autocomplete.SetBinding(SfAutoComplete.SelectedItemProperty, new Binding(nameof(Town.Picked), BindingMode.OneWayToSource));
            autocomplete.Completed += (s, e) => completed++;
            autocomplete.ValueChanged += (s, e) => changes++;
            using var platform = Show(autocomplete);
            var entry = platform.Tree().Select(x => x.Element).OfType<Entry>().Single();

            entry.SetValueFromRenderer(InputView.TextProperty, "Ma");   // typed, as the platform does
            Assert.Equal(new[] { "Madrid", "Malaga" }, autocomplete.FilteredItems.Cast<Town>().Select(t => t.City));
            platform.Tap("Malaga");                                    // a suggestion
            Assert.Same(towns[1], form.Picked);
            Assert.Equal("Malaga", autocomplete.Text);
            Assert.False(autocomplete.IsDropDownOpen);

            entry.SetValueFromRenderer(InputView.TextProperty, "M");
            Assert.Empty(autocomplete.FilteredItems);
            entry.SendCompleted();
            Assert.Equal(1, completed);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void NumericUpDown_StepsWithinItsRange()
        {
            var row = new Town { Quantity = 3 };
            var numeric = new SfNumericUpDown { Minimum = 0, Maximum = 4, BindingContext = row };
            numeric.SetBinding(SfNumericUpDown.ValueProperty, nameof(Town.Quantity));
            using var platform = Show(numeric);

            platform.Tap("+");
            platform.Tap("+");
            Assert.Equal(4, row.Quantity);
            for (var i = 0; i < 5; i++) platform.Tap("-");
            Assert.Equal(0, row.Quantity);
            numeric.Value = 3;
            numeric.Maximum = 1;
            Assert.Equal(1d, numeric.Value);
            Assert.Equal(1, row.Quantity);
        }

        [Fact]
        public void Accordion_HeaderTapTogglesContent()
        {
            var accordion = new SfAccordion();
            BindableLayout.SetItemTemplate(accordion, new DataTemplate(() =>
            {
                var header = new Label();
                header.SetBinding(Label.TextProperty, nameof(Town.City));
                return new AccordionItem { Header = header, Content = new Label { Text = "details" } };
            }));
            BindableLayout.SetItemsSource(accordion, new[] { new Town { City = "Madrid" } });
            using var platform = Show(accordion);

            Assert.Null(platform.Find("details"));
            platform.Tap("Madrid");
            Assert.NotNull(platform.Find("details"));
            platform.Tap("Madrid");
            Assert.Null(platform.Find("details"));
        }
    }
}
