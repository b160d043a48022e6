// Stand-in for Xamarin.Forms.GoogleMaps' marker icons: a descriptor only holds the colour of a
// default marker or the bytes of an image; nothing draws it.
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(Color color, byte[] bytes)
        {
            Color = color;
            Bytes = bytes;
        }

        public Color Color { get; }
        public byte[] Bytes { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(color, null);

        public static BitmapDescriptor FromStream(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new BitmapDescriptor(Color.Default, copy.ToArray());
            }
        }
    }
}
