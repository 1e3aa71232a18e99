/*
 * Scans a barcode asynchronously and returns its text.
 */
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IBarcodeScannerService
    {
        Task<string> ScanBarcode();
    }
}
