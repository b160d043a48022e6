// Stand-in for ZXing.Net.Mobile's camera scanner: a scan reads the text that OBRALOR_SCAN holds;
// when it is unset the scan is cancelled and gives no result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var text = Environment.GetEnvironmentVariable("OBRALOR_SCAN");
            var format = options?.PossibleFormats?.FirstOrDefault() ?? BarcodeFormat.QR_CODE;
            return Task.FromResult(string.IsNullOrEmpty(text) ? null : new Result(text, null, null, format));
        }
    }
}
