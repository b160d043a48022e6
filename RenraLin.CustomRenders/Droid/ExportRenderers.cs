// What an Android head declares so that Xamarin.Forms creates this renderer for every CustomMap.
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(RenraLin.CustomRenders.Map.CustomMap), typeof(RenraLin.CustomRenders.Map.Droid.CustomMap))]
