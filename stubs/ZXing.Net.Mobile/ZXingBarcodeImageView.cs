// Stand-in for ZXing.Net.Mobile.Forms' barcode image view: ZXing.Net encodes BarcodeValue in
// BarcodeFormat at the size BarcodeOptions gives, and the pixels become the view's Source as a
// 32-bit top-down BMP.
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
                propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Draw());

        public BarcodeFormat BarcodeFormat { get; set; } = BarcodeFormat.QR_CODE;

        public EncodingOptions BarcodeOptions { get; set; } = new EncodingOptions();

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        void Draw()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                Source = null;
                return;
            }
            var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat, Options = BarcodeOptions }.Write(BarcodeValue);
            var bmp = new MemoryStream();
            using (var w = new BinaryWriter(bmp))
            {
                // File header, then a BITMAPINFOHEADER; a negative height puts the top row first.
                w.Write((byte)'B'); w.Write((byte)'M');
                w.Write(54 + pixels.Pixels.Length); w.Write(0); w.Write(54);
                w.Write(40); w.Write(pixels.Width); w.Write(-pixels.Height);
                w.Write((short)1); w.Write((short)32); w.Write(0); w.Write(pixels.Pixels.Length);
                w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
                w.Write(pixels.Pixels);
            }
            var bytes = bmp.ToArray();
            Source = ImageSource.FromStream(() => new MemoryStream(bytes));
        }
    }
}
