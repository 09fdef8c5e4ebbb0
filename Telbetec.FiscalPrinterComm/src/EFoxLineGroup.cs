/*
 * Receipt line groups: Header is 1, then 4 to 19, 21, and 23 to 26. Each implicit member is one
 * above the member before it.
 */
using System;

namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxLineGroup
	{
		Header = 1,
		TransactionId = 4,
		ReceiptSaleItem,
		ReceiptRefundItem,
		Adjustment,
		PackageAdjustment,
		Message,
		Void,
		Subtotal,
		ReceiptVoid,
		Payment,
		Change,
		VatSummary,
		Total,
		DateTime,
		Trailer,
		CashInOut,
		NonFiscalLine = 21,
		Correction = 23,
		IdentityData,
		SinglePurposeVoucher,
		AdvancePaymentDeduct
	}
}
