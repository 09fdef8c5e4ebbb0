/*
 * Barcode symbologies numbered 1 to 5, from Ean8 to Code128B.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxBarcodeSymbology
	{
		Ean8 = 1,
		Ean13,
		Code39,
		Code128C,
		Code128B
	}
}
