/*
 * Builds the application's whole resource dictionary in code: it merges a base dictionary,
 * registers named colors, then builds styles that read those colors back by key and choose phone
 * or tablet sizes through OnPhoneOrTablet. The order of steps matters, because each indexer lookup
 * such as resources["AccentColor"] only succeeds once that key has been added or is supplied by
 * the merged base dictionary. Keyless styles become implicit styles for their target type, while
 * keyed styles must be referenced explicitly. The method ends by storing a banner wired to
 * BannerService.Instance and a control template built from CreateBannerPageTemplate.
 */
using ObraLor.Services;
using RenraLin.Controls;
using RenraLin.Extensions;
using RenraLin.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor {
	public partial class App : Xamarin.Forms.Application {
		/// <summary>
		/// Returns the tablet value only when the idiom is exactly Tablet, so phones, desktops and
		/// every other idiom get the phone value. For example, OnPhoneOrTablet (16d, 18d) yields 18
		/// on a tablet and 16 elsewhere. The choice is made once, while the resources are built,
		/// and is not re-evaluated later.
		/// </summary>
		private static T OnPhoneOrTablet<T> (T phone, T tablet)
		{
			return Device.Idiom == TargetIdiom.Tablet ? tablet : phone;
		}

		/// <summary>
		/// Runs the image markup extension directly from code by calling ProvideValue with a null
		/// service provider, and returns whatever value it produces so that the value can be placed
		/// in a Setter.
		/// </summary>
		private static object ImageResource (string source)
		{
			return ((IMarkupExtension)new ImageResourceExtension { Source = source }).ProvideValue (null);
		}

		private void InitializeComponent () {
			var resources = new ResourceDictionary ();
			Resources = resources;
			// The base dictionary is merged before any style is built, because CoreButtonStyle and
			// CoreIconButtonStyle are looked up below but never added in this method. The indexer
			// falls through to the merged dictionaries to find them.
			resources.MergedDictionaries.Add (new BaseResourceDictionary ());
			// Colors are given as red, green, blue and alpha bytes, with alpha 255 for fully
			// opaque. Adding a key that already exists in this dictionary throws, so every key
			// here must be unique.
			resources.Add ("AccentColor", Color.FromRgba (32, 108, 73, 255));
			resources.Add ("AccentBackgroundColor", Color.FromRgba (232, 240, 236, 255));
			resources.Add ("WhiteColor", Color.FromRgba (255, 255, 255, 255));
			resources.Add ("Gray-200", Color.FromRgba (235, 236, 239, 255));
			resources.Add ("PointsRedeemBackgroundColor", Color.FromRgba (8, 96, 173, 255));
			resources.Add ("PointsRemoveBackgroundColor", Color.FromRgba (158, 67, 50, 255));
			resources.Add ("PointsRankingBackgroundColor", Color.FromRgba (222, 184, 135, 255));
			resources.Add ("PointsHistoryBackgroundColor", Color.FromRgba (57, 75, 65, 255));
			resources.Add ("MapBackgroundColor", Color.FromRgba (85, 88, 163, 255));
			resources.Add ("GoogleButtonBackgroundColor", Color.FromRgba (219, 68, 55, 255));

			// Setters copy each Color value at build time, so replacing "AccentColor" in the
			// dictionary later would not change this style. The cast to Style fails if the base
			// entry holds anything else.
			var buttonStyle = new Style (typeof (Button)) {
				BasedOn = (Style)resources["CoreButtonStyle"],
				Setters = {
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["AccentColor"] },
					new Setter { Property = Button.TextColorProperty, Value = resources["WhiteColor"] },
					new Setter { Property = Button.FontSizeProperty, Value = OnPhoneOrTablet (16d, 18d) }
				}
			};
			// Added without a key, so this becomes the implicit style for every Button that has no
			// explicit Style. A second keyless Button style would clash with it.
			resources.Add (buttonStyle);

			var iconButtonStyle = new Style (typeof (ImageButton)) {
				BasedOn = (Style)resources["CoreIconButtonStyle"],
				Setters = {
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["AccentColor"] }
				}
			};
			// This style is keyed, so it must be added before LocationIconButtonStyle reads it as
			// its BasedOn.
			resources.Add ("IconButtonStyle", iconButtonStyle);

			var screenTitleStyle = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = OnPhoneOrTablet (18d, 20d) },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.TextColorProperty, Value = resources["WhiteColor"] }
				}
			};
			resources.Add ("ScreenTitleStyle", screenTitleStyle);

			var descriptionStyle = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = OnPhoneOrTablet (Device.GetNamedSize (NamedSize.Small, typeof (Label)), Device.GetNamedSize (NamedSize.Medium, typeof (Label))) },
					new Setter { Property = Label.TextColorProperty, Value = Color.Gray }
				}
			};
			resources.Add ("DescriptionStyle", descriptionStyle);

			var descriptionAccentStyle = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = OnPhoneOrTablet (16d, 20d) },
					new Setter { Property = Label.TextColorProperty, Value = resources["AccentColor"] }
				}
			};
			resources.Add ("DescriptionAccentStyle", descriptionAccentStyle);

			// Inherits the accent background from IconButtonStyle and adds only the image source.
			var locationIconButtonStyle = new Style (typeof (ImageButton)) {
				BasedOn = (Style)resources["IconButtonStyle"],
				Setters = {
					new Setter { Property = ImageButton.SourceProperty, Value = ImageResource ("ObraLor.Resources.Images.Location.png") }
				}
			};
			resources.Add ("LocationIconButtonStyle", locationIconButtonStyle);

			var entryStyle = new Style (typeof (Entry)) {
				Setters = {
					new Setter { Property = VisualElement.HeightRequestProperty, Value = OnPhoneOrTablet (50d, 60d) },
					new Setter { Property = Entry.FontSizeProperty, Value = OnPhoneOrTablet (Device.GetNamedSize (NamedSize.Default, typeof (Entry)), Device.GetNamedSize (NamedSize.Large, typeof (Entry))) }
				}
			};
			// Entry and Picker both receive implicit styles that share the same 50/60 height,
			// keeping the two kinds of input control the same size on each idiom.
			resources.Add (entryStyle);

			var pickerStyle = new Style (typeof (Picker)) {
				Setters = {
					new Setter { Property = VisualElement.HeightRequestProperty, Value = OnPhoneOrTablet (50d, 60d) },
					new Setter { Property = Picker.FontSizeProperty, Value = OnPhoneOrTablet (Device.GetNamedSize (NamedSize.Default, typeof (Picker)), Device.GetNamedSize (NamedSize.Large, typeof (Picker))) }
				}
			};
			resources.Add (pickerStyle);

			var mapStyle = new Style (typeof (Xamarin.Forms.Maps.Map)) {
				Setters = {
					new Setter { Property = Xamarin.Forms.Maps.Map.MapTypeProperty, Value = Xamarin.Forms.Maps.MapType.Street }
				}
			};
			resources.Add ("MapStyle", mapStyle);

			// The target type is Layout, but the setters use View properties, which Layout
			// inherits, so this style can be applied to any layout.
			var virtualCardLayoutStyle = new Style (typeof (Layout)) {
				Setters = {
					new Setter { Property = View.MarginProperty, Value = new Thickness (20) },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
				}
			};
			resources.Add ("VirtualCardLayoutStyle", virtualCardLayoutStyle);

			var titleStyle = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = OnPhoneOrTablet (20d, 22d) },
					new Setter { Property = Label.TextColorProperty, Value = resources["AccentColor"] },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
				}
			};
			resources.Add ("TitleStyle", titleStyle);

			var entryLabelStyle = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = Label.TextColorProperty, Value = resources["AccentColor"] },
					new Setter { Property = Label.FontSizeProperty, Value = OnPhoneOrTablet (15d, 17d) }
				}
			};
			resources.Add ("EntryLabelStyle", entryLabelStyle);

			var hyperlinkStyle = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = View.MarginProperty, Value = new Thickness (6) },
					new Setter { Property = Label.TextColorProperty, Value = resources["AccentColor"] },
					new Setter { Property = Label.FontSizeProperty, Value = OnPhoneOrTablet (17d, 20d) },
					new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Underline },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
				}
			};
			resources.Add ("HyperlinkStyle", hyperlinkStyle);

			var richDialogStyle = new Style (typeof (RichDialog)) {
				Setters = {
					new Setter { Property = RichDialog.AccentColorProperty, Value = resources["AccentColor"] },
					new Setter { Property = RichDialog.DurationProperty, Value = "250" },
					new Setter { Property = RichDialog.ImageWidthProperty, Value = 200d },
					new Setter { Property = RichDialog.DialogMarginProperty, Value = OnPhoneOrTablet (30d, 60d) },
					new Setter { Property = RichDialog.BodyFontSizeProperty, Value = OnPhoneOrTablet (14d, 16d) },
					new Setter { Property = RichDialog.BodyTitleFontSizeProperty, Value = OnPhoneOrTablet (15d, 18d) },
					new Setter { Property = RichDialog.ImageHeightProperty, Value = OnPhoneOrTablet (60d, 100d) },
					new Setter { Property = RichDialog.DialogCloseImageProperty, Value = ImageResource ("ObraLor.Resources.Images.CloseDialog.png") },
					new Setter { Property = RichDialog.ImageUrlErrorProperty, Value = new ImageSourceConverter ().ConvertFromInvariantString ("resource://ObraLor.Resources.Images.ImageError.png") },
					new Setter { Property = RichDialog.ImageUrlLoadingProperty, Value = new ImageSourceConverter ().ConvertFromInvariantString ("resource://ObraLor.Resources.Images.ImageLoading.png") }
				}
			};
			// This is the implicit style for every RichDialog. Its loading and error images use
			// the same resource strings as the banner below.
			resources.Add (richDialogStyle);

			// One banner instance is stored as a resource, so every lookup of "SynoRioBanner"
			// returns this same view.
			var banner = new RenraLin.Banner.Control.Banner ();
			// Both command bindings name an explicit source, so they read from the BannerService
			// singleton whatever BindingContext the banner later receives.
			banner.SetBinding (RenraLin.Banner.Control.Banner.BannerItemClickedCommandProperty, new Binding ("BannerItemClickedCommand", source: BannerService.Instance));
			banner.SetBinding (RenraLin.Banner.Control.Banner.BannerItemDisplayedCommandProperty, new Binding ("BannerItemDisplayedCommand", source: BannerService.Instance));
			// The cast unboxes the stored Color and throws if the entry is not a Color.
			banner.RSSAuthorColor = (Color)resources["AccentColor"];
			// Setting the bindable property directly stores the boxed integer 2 as the line limit
			// for descriptions. Titles get 1 further down.
			banner.SetValue (RenraLin.Banner.Control.Banner.RSSDescriptionMaxLinesProperty, 2);
			banner.SetValue (RenraLin.Banner.Control.Banner.RSSImageUrlErrorProperty, new ImageSourceConverter ().ConvertFromInvariantString ("resource://ObraLor.Resources.Images.ImageError.png"));
			banner.SetValue (RenraLin.Banner.Control.Banner.RSSImageUrlLoadingProperty, new ImageSourceConverter ().ConvertFromInvariantString ("resource://ObraLor.Resources.Images.ImageLoading.png"));
			banner.RSSThumbnailWidth = OnPhoneOrTablet (100d, 120d);
			banner.RSSTitleColor = (Color)resources["AccentColor"];
			banner.SetValue (RenraLin.Banner.Control.Banner.RSSTitleMaxLinesProperty, 1);
			resources.Add ("SynoRioBanner", banner);

			// ControlTemplate takes the builder method as a factory and calls it each time the
			// template is applied, not at construction.
			var synoRioTemplate = new ControlTemplate (CreateBannerPageTemplate);
			// Pages that use this key share a single ControlTemplate object, which runs its
			// factory each time it is applied.
			resources.Add ("SynoRioTemplate", synoRioTemplate);

			Resources = resources;
		}
	}
}
