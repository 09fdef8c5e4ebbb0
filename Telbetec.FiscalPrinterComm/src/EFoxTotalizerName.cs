/*
 * Totalizer names with gapped values. Implicit members follow the member before them, so NetTotal
 * is 2, InvoiceTotal is 16 and RoundingTotal is 24.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxTotalizerName
	{
		GrossTotal = 1,
		NetTotal,
		DiscountTotal,
		ItemTotal = 5,
		RefundTotal = 7,
		SubtotalDiscountTotal = 9,
		SubtotalSurchargeTotal = 11,
		SurchargeTotal = 13,
		VatTotal = 15,
		InvoiceTotal,
		InvoiceRefundTotal = 18,
		ItemCorrectionTotal = 20,
		RefundCorrectionTotal,
		SinglePurposeVoucherTotal,
		AdvancePaymentDeductTotal,
		RoundingTotal
	}
}
