/*
 * Receipt kinds numbered 1 to 6, from Sale to SinglePurposeVoucher.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum FiscalReceiptType
	{
		Sale = 1,
		Refund,
		CashIn,
		CashOut,
		SimpleInvoice,
		SinglePurposeVoucher
	}
}
