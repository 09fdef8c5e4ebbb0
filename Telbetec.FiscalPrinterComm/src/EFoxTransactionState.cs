/*
 * Transaction states numbered 1 to 6, from Unknown to Started; zero is undefined.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxTransactionState
	{
		Unknown = 1,
		Done,
		Aborted,
		Voided,
		Failed,
		Started
	}
}
