using System;
using System.IO;
using System.Threading;
using ObraLor.Host;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;
using Xunit;

namespace ObraLor.Tests.Stubs
{
    public class QrCodeTests
    {
        [Fact]
        public void QrView_ImageDecodesBackToItsValue()
        {
            using var platform = new HeadlessPlatform();
            // Built as VirtualCardView.2 builds the card's code, its value coming through the binding.
            var view = new ZXingBarcodeImageView { BarcodeFormat = BarcodeFormat.QR_CODE, BarcodeOptions = new EncodingOptions { Width = 300, Height = 300 } };
            view.SetBinding(ZXingBarcodeImageView.BarcodeValueProperty, new Binding("BarcodeValue"));
            view.BindingContext = new { BarcodeValue = "CARD-0042|ana@example.com" };

            var image = new MemoryStream();
            ((StreamImageSource)view.Source).Stream(CancellationToken.None).Result.CopyTo(image);
            var bmp = image.ToArray();
            int width = BitConverter.ToInt32(bmp, 18), height = -BitConverter.ToInt32(bmp, 22), offset = BitConverter.ToInt32(bmp, 10);
            var pixels = new byte[width * height * 4];
            Array.Copy(bmp, offset, pixels, 0, pixels.Length);

            var result = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGRA32));
            Assert.Equal((300, 300), (width, height));
            Assert.Equal("CARD-0042|ana@example.com", result?.Text);
        }
    }
}
