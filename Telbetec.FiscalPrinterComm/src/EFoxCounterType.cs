/*
 * Two counter scopes, Daily = 1 and Receipt = 2; zero names neither.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxCounterType
	{
		Daily = 1,
		Receipt
	}
}
