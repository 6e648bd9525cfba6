// Stands in for ZXing.Net.Mobile's camera scanner (namespace ZXing.Mobile). What the camera reads
// comes from the device: DeviceState.ScanText is the text of the code in front of the camera; null
// means the user cancels the scan, and Scan returns null.
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public static class DeviceState
    {
        public static string ScanText { get; set; }
    }

    public class MobileBarcodeScanningOptions
    {
    }

    public class MobileBarcodeScanner
    {
        /// <summary>Text shown above the camera view.</summary>
        public string TopText { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            string text = DeviceState.ScanText;
            return Task.FromResult(text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
