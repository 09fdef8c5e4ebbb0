/*
 * Property selectors. Implicit members count up from the last explicit value, giving the bands 1
 * to 24, 27 to 38, 40, 50, 61 to 62 and 71 to 90.
 */
using System;

namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxProperty
	{
		PrinterState = 1,
		FiscalState,
		DayOpened,
		TrainingModeActive,
		FiscalReceiptType,
		VatIncluded,
		ManufacturerName,
		ProtocolVersion,
		FiscalPrinterFirmwareVersion,
		ProductModelDescription,
		SerialNumber,
		CoverOpen,
		RecEmpty,
		RecNearEnd,
		FontALineLength,
		FontBLineLength,
		ErrorString,
		NumHeaderLines,
		NumTrailerLines,
		NumVatRates,
		ChangeDue,
		FormatProfile,
		CurrSymbol,
		CurrSymbolPosition,
		ErrorExtension = 27,
		HeaderBitmap,
		TrailerBitmap,
		BitmapMemoryFreeSpace,
		BitmapMemorySize,
		BitmapWidth,
		PrinterVariant,
		VatSummaryPrinting,
		[Obsolete("No longer used by communication protocol from version 3.x")]
		PaymentsRegistration,
		NumPayments,
		ChangeType,
		TransactionIdPrinting,
		BuildDateTime = 40,
		MediumCoverOpened = 50,
		DisplayColumns = 61,
		DisplayRows,
		/// <summary>
		/// The members after this count on from 71, ending with UnsentCloudMessagesCount at 90.
		/// </summary>
		AutomaticDrawerOpening = 71,
		DrawerOpened,
		Ssid,
		SignalLevel,
		Ico,
		Dic,
		Icdph,
		UniqueNum,
		IcmFirmwareVersion,
		NumDataMsgItems,
		IcmIpv4Address,
		PortableCashRegister,
		ProtectedStorageUsage,
		MandatoryFirmwareUpdateDateTime,
		CashRoundPlace,
		CashRoundType,
		InternetAccess,
		UnsentDataMessagesCount,
		LicenceCount,
		UnsentCloudMessagesCount
	}
}
