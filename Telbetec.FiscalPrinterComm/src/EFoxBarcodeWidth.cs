/*
 * Five barcode widths numbered 1 to 5, narrowest name first.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxBarcodeWidth
	{
		Barcode282um = 1,
		Barcode423um,
		Barcode564um,
		Barcode706um,
		Barcode847um
	}
}
