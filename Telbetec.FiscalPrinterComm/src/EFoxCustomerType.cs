/*
 * Customer identifier kinds numbered 1 to 4; a default zero matches none of them.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxCustomerType
	{
		Ico = 1,
		Dic,
		Icdph,
		Other
	}
}
