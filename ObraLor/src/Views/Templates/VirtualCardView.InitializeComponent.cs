/*
 * Builds a pull-to-refresh card view in code, with every binding resolved against the templated
 * parent's BindingContext.
 */
using ObraLor.Resources.Localization;
using RenraLin.Controls;
using RenraLin.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace ObraLor.Views.Templates
{
	public partial class VirtualCardView : ContentView
	{
		/// <summary>
		/// Tablets get a 400 rather than 300 QR code, plus larger icons and fonts; the points list
		/// shows when EmptyAccumulatedPointsVisible is false, and the empty-points label when it is
		/// true.
		/// </summary>
		private void InitializeComponent()
		{
			var refreshView = new RefreshView();
			refreshView.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
			refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));
			refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
			refreshView.RefreshColor = (Color)Application.Current.Resources["AccentColor"];

			var scrollView = new ScrollView();

			var cardLayout = new StackLayout
			{
				Margin = new Thickness(0d, 10d, 0d, 10d)
			};

			var cardNameLabel = new Label
			{
				Style = (Style)Application.Current.Resources["TitleStyle"]
			};
			cardNameLabel.SetBinding(Label.TextProperty, new Binding("CardName"));
			cardLayout.Children.Add(cardNameLabel);

			var isTablet = Device.Idiom == TargetIdiom.Tablet;
			var barcodeSize = isTablet ? 400 : 300;
			var barcodeImageView = new ZXingBarcodeImageView
			{
				BarcodeFormat = BarcodeFormat.QR_CODE,
				HeightRequest = barcodeSize,
				WidthRequest = barcodeSize,
				BarcodeOptions = new EncodingOptions
				{
					Width = barcodeSize,
					Height = barcodeSize
				}
			};
			barcodeImageView.SetBinding(ZXingBarcodeImageView.BarcodeValueProperty, new Binding("BarcodeValue"));
			cardLayout.Children.Add(barcodeImageView);

			var cardIdLabel = new Label
			{
				Style = (Style)Application.Current.Resources["TitleStyle"]
			};
			cardIdLabel.SetBinding(Label.TextProperty, new Binding("CardId"));
			cardLayout.Children.Add(cardIdLabel);

			var logoutLabel = new Label
			{
				Style = (Style)Application.Current.Resources["HyperlinkStyle"],
				Text = AppResources.VirtualCardLogoutLabel
			};
			var logoutTapGestureRecognizer = new TapGestureRecognizer();
			logoutTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("LogoutCommand"));
			logoutLabel.GestureRecognizers.Add(logoutTapGestureRecognizer);
			cardLayout.Children.Add(logoutLabel);

			var pointsHeaderLayout = new StackLayout
			{
				Padding = new Thickness(15d, 5d, 15d, 5d),
				BackgroundColor = (Color)Application.Current.Resources["AccentBackgroundColor"],
				Orientation = StackOrientation.Horizontal
			};

			var pointsIconSize = isTablet ? 50d : 40d;
			var pointsImage = new Image
			{
				HeightRequest = pointsIconSize,
				HorizontalOptions = LayoutOptions.Start,
				Source = (ImageSource)new ImageResourceExtension
				{
					Source = "ObraLor.Resources.Images.VirtualCardPoints.png"
				}.ProvideValue(null),
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = pointsIconSize
			};
			pointsHeaderLayout.Children.Add(pointsImage);

			var pointsLabel = new Label
			{
				Margin = isTablet ? new Thickness(10d, 0d, 0d, 0d) : new Thickness(0d),
				FontSize = isTablet ? 22d : 20d,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = AppResources.VirtualCardPointsLabel,
				TextColor = (Color)Application.Current.Resources["AccentColor"],
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			pointsHeaderLayout.Children.Add(pointsLabel);

			var addPointsButtonSize = isTablet ? 40d : 30d;
			var addPointsButton = new ToogleImageButton
			{
				Aspect = Aspect.AspectFit,
				BackgroundColor = Color.Transparent,
				HeightRequest = addPointsButtonSize,
				HorizontalOptions = LayoutOptions.Center,
				Source = (ImageSource)new ImageResourceExtension
				{
					Source = "ObraLor.Resources.Images.AddPointsProvider.png"
				}.ProvideValue(null),
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = addPointsButtonSize
			};
			addPointsButton.SetBinding(ToogleImageButton.CommandProperty, new Binding("OpenAddPointsProviderCommand"));
			addPointsButton.SetValue(ToogleImageButton.DisableToggleProperty, true);
			pointsHeaderLayout.Children.Add(addPointsButton);

			cardLayout.Children.Add(pointsHeaderLayout);

			var pointsContainer = new StackLayout
			{
				Margin = new Thickness(0d, 0d, 0d, 10d)
			};

			var pointsGrid = new Grid();

			var accumulatedPointsLayout = new StackLayout();
			accumulatedPointsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AccumulatedPoints"));
			accumulatedPointsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmptyAccumulatedPointsVisible", converter: (IValueConverter)Application.Current.Resources["Negate"]));

			var accumulatedPointTemplate = new DataTemplate();
			((IDataTemplate)accumulatedPointTemplate).LoadTemplate = new AccumulatedPointTemplate
			{
				parentValues = new object[] { accumulatedPointTemplate, accumulatedPointsLayout, pointsGrid, pointsContainer, cardLayout, scrollView, refreshView, this },
				root = this
			}.LoadDataTemplate;
			accumulatedPointsLayout.SetValue(BindableLayout.ItemTemplateProperty, accumulatedPointTemplate);
			pointsGrid.Children.Add(accumulatedPointsLayout);

			var emptyPointsLabel = new Label
			{
				Margin = new Thickness(12d),
				FontSize = isTablet ? 18d : 16d,
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)Application.Current.Resources["DescriptionStyle"],
				Text = AppResources.VirtualCardEmptyAccumulatedPointsLabel,
				VerticalTextAlignment = TextAlignment.Start
			};
			emptyPointsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmptyAccumulatedPointsVisible"));
			pointsGrid.Children.Add(emptyPointsLabel);

			pointsContainer.Children.Add(pointsGrid);
			cardLayout.Children.Add(pointsContainer);

			scrollView.Content = cardLayout;
			refreshView.Content = scrollView;
			Content = refreshView;
		}
	}
}
