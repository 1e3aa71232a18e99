/*
 * Opens a camera scanner with the library's default overlay and instruction text, limits decoding
 * to one-dimensional barcodes and QR codes, and returns the decoded text.
 */
using System.Threading.Tasks;
using NormeTix.Services;
using ZXing;
using ZXing.Mobile;

namespace NormeTix.Droid.Services
{
	public class BarcodeScannerService : IBarcodeScannerService
    {
        public BarcodeScannerService()
        {
        }

        public async Task<string> ScanBarcode()
        {
            var scanner = new MobileBarcodeScanner
            {
                UseCustomOverlay = false,
                TopText = "Hold camera up to barcode to scan",
                BottomText = "Barcode will automatically scan"
            };

            var options = new MobileBarcodeScanningOptions()
            {
                PossibleFormats = new System.Collections.Generic.List<BarcodeFormat>() { BarcodeFormat.All_1D, BarcodeFormat.QR_CODE }

            };

            var scanResult = await scanner.Scan(options);
            // When the scanner yields no result, null is returned instead of text.
            return scanResult?.Text;
        }
    }
}
