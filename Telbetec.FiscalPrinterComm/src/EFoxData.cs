/*
 * Data item selectors in numbered bands: 1 to 17, 26, 31, 34 to 36, 41 to 42, 45 to 50 and 61 to
 * 67.
 */
using System;

namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxData
	{
		CurrentTotal = 1,
		DailyTotal,
		GrandTotal,
		DailyVoidTotal,
		AccPaymentTotal,
		TrainingTotal,
		TrainingVoidTotal,
		CashInTotal,
		CashOutTotal,
		RecPaymentTotal,
		DayPaymentTotal,
		RecChangeTotal,
		DayChangeTotal,
		RecCashInTotal,
		RecCashOutTotal,
		RecRoundingTotal,
		DayRoundingTotal,
		[Obsolete("No longer used by communication protocol from version 3.x")]
		TenderName = 26,
		FiscalPrinterFirmwareVersion = 31,
		PosId = 34,
		/// <summary>
		/// Implicit members count up from the explicit value before them, so CashierId is 35 and
		/// IcmFirmwareVersion is 36.
		/// </summary>
		CashierId,
		IcmFirmwareVersion,
		CashInCount = 41,
		CashOutCount,
		NonFiscalRecCount = 45,
		FiscalRecCount,
		FiscalRecVoidCount,
		TrainingCount,
		TrainingVoidCount,
		SimpInvoiceCount,
		TransPaymentCount = 61,
		PaymentCount,
		TransChangeCount,
		ChangeCount,
		ReportCount,
		RecRoundingCount,
		DayRoundingCount
	}
}
