/*
 * Barcode alignment choices numbered from 1, so the default 0 is not a member.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxBarcodeAlignment
	{
		Left = 1,
		Centre,
		Right
	}
}
