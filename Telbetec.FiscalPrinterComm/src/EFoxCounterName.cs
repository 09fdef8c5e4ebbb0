/*
 * Counter names with explicit, gapped values: odd numbers 1 to 13, then 14 to 16, 18 and 20 to 24.
 * Keep each number exactly as written.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxCounterName
	{
		DiscountCount = 1,
		ItemCount = 3,
		RefundCount = 5,
		SubtotalDiscountCount = 7,
		SubtotalSurchargeCount = 9,
		SurchargeCount = 11,
		CommentCount = 13,
		SubtotalCount = 14,
		PaymentCount = 15,
		InvoiceCount = 16,
		InvoiceRefundCount = 18,
		ItemCorrectionCount = 20,
		RefundCorrectionCount = 21,
		SinglePurposeVoucherCount = 22,
		AdvancePaymentDeductCount = 23,
		RoundingCount = 24
	}
}
