/*
 * Builds the main page's view tree in code: a title view and an info toolbar item, then a grid
 * with logo, location search, favourites list and action buttons, layered under three full-screen
 * dialogs in an absolute layout. Controls bind to view-model properties and commands by name, and
 * busy behaviors dim buttons to half opacity while a bound flag is true.
 */
using ObraLor.Controls;
using ObraLor.Resources.Localization;
using ObraLor.ViewModels;
using ObraLor.Views.Base;
using RenraLin.Behaviors;
using RenraLin.Controls;
using RenraLin.Extensions;
using Syncfusion.SfAutoComplete.XForms;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views
{
	public partial class MainView : SynoRioBaseView<MainViewModel>
	{
		private CustomAutocomplete autocomplete;
		private ScrollView favsScroll;
		private StackLayout favs;
		private Button nextButton;
		private ImageButton calculatorButton;
		private ImageButton virtualCardButton;
		private RichDialog infoDialog;
		private RichDialog favDialog;
		private RichDialog loadingDialog;

		private void InitializeComponent()
		{
			var negate = (IValueConverter)FindResource("Negate");

			var titleLabel = new Label
			{
				Style = (Style)FindResource("ScreenTitleStyle"),
				Text = AppResources.AppTitle
			};
			NavigationPage.SetTitleView(this, titleLabel);

			var infoItem = new ToolbarItem
			{
				Text = AppResources.InfoToolbarItem
			};
			infoItem.SetBinding(MenuItem.CommandProperty, new Binding("InfoCommand"));
			infoItem.SetValue(MenuItem.IconProperty, (FileImageSource)"info_icon");
			ToolbarItems.Add(infoItem);

			var mainGrid = new Grid
			{
				Margin = new Thickness(10)
			};
			AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var logo = new Image
			{
				Margin = new Thickness(0, 0, 0, 10),
				Aspect = Aspect.AspectFit,
				HeightRequest = OnIdiom(180d, 220d),
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageResource("ObraLor.Resources.Images.synoRioAlpha.png")
			};
			Grid.SetRow(logo, 1);
			Grid.SetColumnSpan(logo, 4);
			var logoTap = new TapGestureRecognizer();
			logoTap.Tapped += Logo_Tapped;
			logo.GestureRecognizers.Add(logoTap);
			mainGrid.Children.Add(logo);

			var locationButton = new ImageButton
			{
				Style = (Style)FindResource("LocationIconButtonStyle")
			};
			Grid.SetRow(locationButton, 2);
			Grid.SetColumn(locationButton, 0);
			locationButton.SetBinding(ImageButton.CommandProperty, new Binding("UseCurrentLocationCommand"));
			AddBusyBehavior(locationButton, new Binding("IsLoading"));
			mainGrid.Children.Add(locationButton);

			autocomplete = new CustomAutocomplete();
			Grid.SetRow(autocomplete, 2);
			Grid.SetColumn(autocomplete, 1);
			Grid.SetColumnSpan(autocomplete, 2);
			autocomplete.ClearButtonColor = (Color)FindResource("AccentColor");
			autocomplete.Completed += SfAutoComplete_Completed;
			autocomplete.SetBinding(SfAutoComplete.DataSourceProperty, new Binding("LocationList"));
			autocomplete.DisplayMemberPath = "City";
			autocomplete.DropDownBorderColor = (Color)FindResource("AccentColor");
			autocomplete.DropDownItemHeight = OnIdiom(50d, 60d);
			autocomplete.DropDownTextSize = OnIdiom(Device.GetNamedSize(NamedSize.Medium, autocomplete), Device.GetNamedSize(NamedSize.Large, autocomplete));
			autocomplete.HeightRequest = OnIdiom(50d, 60d);
			autocomplete.HighlightedTextColor = (Color)FindResource("AccentColor");
			autocomplete.HighlightedTextFontAttributes = FontAttributes.None;
			autocomplete.IgnoreDiacritic = false;
			autocomplete.SetBinding(VisualElement.IsEnabledProperty, new Binding("CityDisabled", converter: negate));
			autocomplete.MaximumDropDownHeight = OnIdiom(250, 350);
			autocomplete.SetBinding(SfAutoComplete.SelectedItemProperty, new Binding("SelectedLocation", BindingMode.OneWayToSource));
			autocomplete.ShowClearButton = true;
			autocomplete.SuggestionBoxPlacement = SuggestionBoxPlacement.Auto;
			autocomplete.SuggestionMode = SuggestionMode.Contains;
			autocomplete.TextHighlightMode = OccurrenceMode.MultipleOccurrence;
			autocomplete.TextSize = OnIdiom(Device.GetNamedSize(NamedSize.Medium, autocomplete), Device.GetNamedSize(NamedSize.Large, autocomplete));
			autocomplete.ValueChanged += autocomplete_ValueChanged;
			autocomplete.SetBinding(SfAutoComplete.WatermarkProperty, new Binding("CityWatermark"));
			mainGrid.Children.Add(autocomplete);

			var addFavButton = new ImageButton
			{
				Source = ImageResource("ObraLor.Resources.Images.Fav.png"),
				Style = (Style)FindResource("IconButtonStyle")
			};
			Grid.SetRow(addFavButton, 2);
			Grid.SetColumn(addFavButton, 3);
			addFavButton.SetBinding(ImageButton.CommandProperty, new Binding("AddFavCommand"));
			AddBusyBehavior(addFavButton, new Binding("AddFavEnabled", converter: negate));
			mainGrid.Children.Add(addFavButton);

			var favouritesLabel = new Label
			{
				FontSize = OnIdiom(Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Device.GetNamedSize(NamedSize.Large, typeof(Label))),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = AppResources.FavouritesLabel,
				TextColor = (Color)FindResource("AccentColor"),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(favouritesLabel, 3);
			Grid.SetColumn(favouritesLabel, 0);
			Grid.SetColumnSpan(favouritesLabel, 4);
			mainGrid.Children.Add(favouritesLabel);

			favsScroll = new ScrollView
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Always
			};
			Grid.SetRow(favsScroll, 4);
			Grid.SetColumn(favsScroll, 0);
			Grid.SetColumnSpan(favsScroll, 4);

			var favsGrid = new Grid();

			favs = new StackLayout
			{
				Margin = new Thickness(4)
			};
			favs.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FavItems"));
			favs.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmptyFavVisible", converter: negate));
			BindableLayout.SetItemTemplate(favs, new DataTemplate(CreateFavItemView));
			favsGrid.Children.Add(favs);

			var emptyFavsLabel = new Label
			{
				Margin = new Thickness(12),
				FontSize = OnIdiom(15d, 18d),
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)FindResource("DescriptionStyle"),
				Text = AppResources.EmptyFavouritesLabel,
				VerticalTextAlignment = TextAlignment.Start
			};
			emptyFavsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmptyFavVisible"));
			favsGrid.Children.Add(emptyFavsLabel);

			favsScroll.Content = favsGrid;
			mainGrid.Children.Add(favsScroll);

			var cameraButton = new ImageButton
			{
				Source = ImageResource("ObraLor.Resources.Images.Camera.png"),
				Style = (Style)FindResource("IconButtonStyle")
			};
			Grid.SetRow(cameraButton, 5);
			Grid.SetColumn(cameraButton, 0);
			cameraButton.SetBinding(ImageButton.CommandProperty, new Binding("FastModeCommand"));
			AddBusyBehavior(cameraButton, new Binding("IsLoading"));
			mainGrid.Children.Add(cameraButton);

			nextButton = new Button
			{
				Text = AppResources.NextButton
			};
			Grid.SetRow(nextButton, 5);
			Grid.SetColumn(nextButton, 1);
			Grid.SetColumnSpan(nextButton, 1);
			nextButton.SetBinding(Button.CommandProperty, new Binding("NextCommand"));
			var nextBehavior = new BusyButtonBehavior();
			nextBehavior.SetBinding(BusyGenericVisualElemenBehavior<Button>.IsBusyProperty, new Binding("NextEnabled", converter: negate));
			nextBehavior.SetValue(BusyGenericVisualElemenBehavior<Button>.OpacityProperty, 0.5);
			nextButton.Behaviors.Add(nextBehavior);
			mainGrid.Children.Add(nextButton);

			calculatorButton = new ImageButton
			{
				Source = ImageResource("ObraLor.Resources.Images.Calculator.png"),
				Style = (Style)FindResource("IconButtonStyle")
			};
			Grid.SetRow(calculatorButton, 5);
			Grid.SetColumn(calculatorButton, 2);
			calculatorButton.SetBinding(ImageButton.CommandProperty, new Binding("OpenCO2CalculatorCommand"));
			AddBusyBehavior(calculatorButton, new Binding("IsLoading"));
			mainGrid.Children.Add(calculatorButton);

			virtualCardButton = new ImageButton
			{
				Source = ImageResource("ObraLor.Resources.Images.VirtualCard.png"),
				Style = (Style)FindResource("IconButtonStyle")
			};
			Grid.SetRow(virtualCardButton, 5);
			Grid.SetColumn(virtualCardButton, 3);
			virtualCardButton.SetBinding(ImageButton.CommandProperty, new Binding("OpenVirtualCardCommand"));
			AddBusyBehavior(virtualCardButton, new Binding("IsLoading"));
			mainGrid.Children.Add(virtualCardButton);

			var rootLayout = new AbsoluteLayout();
			rootLayout.Children.Add(mainGrid);

			infoDialog = new RichDialog();
			AbsoluteLayout.SetLayoutBounds(infoDialog, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(infoDialog, AbsoluteLayoutFlags.All);
			infoDialog.SetValue(RichDialog.BodyAlignmentProperty, TextAlignment.Center);
			infoDialog.SetValue(RichDialog.ImageUrlProperty, "resource://ObraLor.Resources.Images.synoRioAlpha.png");
			infoDialog.SetValue(RichDialog.DurationProperty, "500");
			rootLayout.Children.Add(infoDialog);

			favDialog = new RichDialog();
			AbsoluteLayout.SetLayoutBounds(favDialog, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(favDialog, AbsoluteLayoutFlags.All);
			favDialog.SetValue(RichDialog.BodyAlignmentProperty, TextAlignment.Center);
			rootLayout.Children.Add(favDialog);

			loadingDialog = new RichDialog();
			AbsoluteLayout.SetLayoutBounds(loadingDialog, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(loadingDialog, AbsoluteLayoutFlags.All);
			loadingDialog.SetValue(RichDialog.DialogImageLoadingProperty, ImageSource.FromUri(new Uri("resource://ObraLor.Resources.Images.synoRioLoading.gif")));
			rootLayout.Children.Add(loadingDialog);

			LoadingDialog = loadingDialog;

			Content = rootLayout;
		}

		/// <summary>
		/// Each favourite row gets its own template instance, which holds a reference back to this
		/// page.
		/// </summary>
		private object CreateFavItemView() => new FavItemTemplate { root = this }.LoadDataTemplate();

		private object FindResource(string key)
		{
			// Resources on the page win; otherwise the key is looked up in the application-wide
			// resources.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		private static T OnIdiom<T>(T phone, T tablet)
		{
			// Any idiom other than Tablet, such as Desktop, gets the phone value.
			return Device.Idiom == TargetIdiom.Tablet ? tablet : phone;
		}

		private static ImageSource ImageResource(string source)
		{
			var extension = new ImageResourceExtension { Source = source };
			// The extension is called directly with no service provider.
			return (ImageSource)((IMarkupExtension)extension).ProvideValue(null);
		}

		private static void AddBusyBehavior(ImageButton button, Binding isBusy)
		{
			var behavior = new BusyImageButtonBehavior();
			behavior.SetBinding(BusyGenericVisualElemenBehavior<ImageButton>.IsBusyProperty, isBusy);
			behavior.SetValue(BusyGenericVisualElemenBehavior<ImageButton>.OpacityProperty, 0.5);
			button.Behaviors.Add(behavior);
		}
	}
}
