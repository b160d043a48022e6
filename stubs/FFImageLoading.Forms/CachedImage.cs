// Stand-in for FFImageLoading.Forms' CachedImage (package not served): an Image that loads its Source
// when it is set, reports IsLoading meanwhile and raises Error when the image can't be had.
// "resource://Name.Of.Resource.png" sources are read from the app assembly's embedded resources.
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using FFImageLoading;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        const string ResourceScheme = "resource://";
        static readonly HttpClient DefaultClient = new HttpClient();

        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != SourceProperty.PropertyName || Source == null)
                return;

            if (Source is UriImageSource uri && uri.Uri.OriginalString.StartsWith(ResourceScheme))
                Source = ImageSource.FromResource(uri.Uri.OriginalString.Substring(ResourceScheme.Length), Application.Current?.GetType().Assembly);
            else
                Load(Source);
        }

        async void Load(ImageSource source)
        {
            var controller = (IImageController)this;
            controller.SetIsLoading(true);
            try
            {
                Stream stream = null;
                if (source is UriImageSource uri)
                    stream = await (ImageService.Instance.Config?.HttpClient ?? DefaultClient).GetStreamAsync(uri.Uri);
                else if (source is FileImageSource file)
                    stream = File.OpenRead(file.File);
                else if (source is IStreamImageSource streamSource)
                    stream = await streamSource.GetStreamAsync();

                // The stream is only opened and then disposed, so nothing is decoded, shown or
                // cached, whereas FFImageLoading's CachedImage decodes the image and keeps it in
                // its caches.
                using (stream)
                    if (stream == null)
                        throw new FileNotFoundException("image not found: " + source);
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(ex));
            }
            controller.SetIsLoading(false);
        }
    }

    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }
}
