/*
 * Where barcode text prints: DoNotPrint = 1, Above = 2, Below = 3.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxBarcodeTextPosition
	{
		DoNotPrint = 1,
		Above,
		Below
	}
}
