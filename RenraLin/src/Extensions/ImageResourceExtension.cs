/*
 * XAML markup extension that turns Source, settable as the extension's positional content, into an
 * image loaded from an embedded resource.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLin.Extensions
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            // GetCallingAssembly gives the assembly whose code called ProvideValue; the resource
            // is looked up there.
            var assembly = Assembly.GetCallingAssembly();
            
            return Xamarin.Forms.ImageSource.FromResource(Source, assembly);
        }
    }
}
