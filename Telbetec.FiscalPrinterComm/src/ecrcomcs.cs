/*
 * Declares the value sets a caller uses to describe fiscal printer states, receipt lines,
 * payments, taxes and commands, and the native entry points into eKasaEFoxComm.dll that carry out
 * those operations. Each native function takes and returns plain integers and byte arrays. An
 * integer handle is passed first to every call except the connect functions, so callers need a
 * handle before working with receipts, payments or logos. Enum values have to be converted to int
 * before they can be passed to these parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Telbetec.FiscalPrinterComm
{
/// <summary>
/// Fiscal printer state
/// </summary>
public enum PrinterState
{
	/// <summary>
	/// Unknown is zero, so it is the value of an uninitialised PrinterState field or a
	/// default(PrinterState) expression.
	/// </summary>
	Unknown = 0,
	Monitor = 1,
	FiscalReceipt = 2,
	FiscalReceiptTotal = 3,
	FiscalReceiptEnding = 4,
	NonFiscal = 5,
	Report = 6,
	Locked = 7,
	Progress = 8
}

/// <summary>
/// Receipt message type
/// </summary>
public enum ReceiptMessageType
{
	/// <summary>
	/// Numbering starts at 1, so default(ReceiptMessageType) is 0 and matches none of the named
	/// members.
	/// </summary>
	FreeText1 = 1,
	FreeText2 = 2,
	EmptyLine = 3,
	DashLine = 4,
	DotLine = 5
}

/// <summary>
/// Receipt item type
/// </summary>
public enum ReceiptItemType
{
	/// <summary>
	/// Only odd numbers are used. Casting an even number such as 2 to this enum compiles but yields
	/// an unnamed value, so check any integer read back into this type with Enum.IsDefined.
	/// </summary>
	Sale = 1,
	Refund = 3,
	SaleCorrection = 5,
	RefundCorrection = 7
}

/// <summary>
/// Payment type
/// </summary>
public enum PaymentType
{
	/// <summary>
	/// NotUsed is zero, so a PaymentType field that is never assigned reads as NotUsed rather than
	/// as a real payment kind.
	/// </summary>
	NotUsed = 0,
	Other = 1,
	Cash = 2,
	PaymentCard = 3,
	Cheque = 4
}

/// <summary>
/// Price adjustment type
/// </summary>
public enum PriceAdjustmentType
{
	Discount = 1,
	Surcharge = 2
}

/// <summary>
/// Special regulation type
/// </summary>
public enum SpecialRegulationType
{
	// Special regulation type is set to the line so it must be "Not used" when line is not for VAT tax
	NotUsed = -1,
	/// <summary>
	/// NotGiven is zero and therefore the default value, which is separate from the negative
	/// NotUsed marker above.
	/// </summary>
	NotGiven = 0,
	Delegated = 1,
	TaxFree = 2,
	TravelAgency = 3,
	PreOwned = 4,
	Artistic = 5,
	AntiqueCollectible = 6
}

/// <summary>
/// Tax type
/// </summary>
public enum TaxType
{
	Vat = 1,
	Nontaxable = 2,
	Container = 3,
	NotUsed = 4,
	SimpleInvoice = 5
}

/// <summary>
/// Server registration status
/// </summary>
public enum ServerRegistrationStatus
{
	Registered = 1,
	RegistrationNotStarted = 2,
	RegistrationInProgress = 3,
	Offline = 4,
	NoAccess = 5,
	TimedOut = 6,
	Rejected = 7,
	Unknown = 8,
	InternalError = 9
}

/// <summary>
/// Text logo type
/// </summary>
public enum TextLogoType
{
	Header = 1,
	Trailer = 2
}

/// <summary>
/// Simple comand with no additional information
/// </summary>
public enum SimpleCommand
{
	/// <summary>
	/// No values are given explicitly, so members number from 0 in declaration order (ResetPrinter
	/// = 0 up to SendCloudMessages = 13). Inserting or reordering members changes the number of
	/// every member after that point.
	/// </summary>
	ResetPrinter,
	BeginTraining,
	EndTraining,
	PrintZReport,
	PrintXReport,
	PrintDuplicateReceipt,
	SoundImmediate,
	CutPaper,
	CancelRest,
	SetFiscalMode,
	UpdateFirmware,
	StoreAllBitmaps,
	RegisterUnsentDataMessages,
	SendCloudMessages
}

/// <summary>
/// Native methods used for accessing eKasaEFox library functions
/// </summary>
internal static class NativeMethods
{
	/// <summary>
	/// Every import uses StdCall, so the calling convention here must match the native exports. On
	/// 32-bit processes a mismatch corrupts the stack after the call returns.
	/// </summary>
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int BeginReceipt(int handle, int type, int settings, [MarshalAs(UnmanagedType.LPArray)] byte[] transactionID);
	/// <summary>
	/// linkAddress is a byte, so it can only carry values from 0 to 255. The port name is passed as
	/// raw bytes, so the caller chooses the text encoding.
	/// </summary>
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int ConnectRS232([MarshalAs(UnmanagedType.LPArray)] byte[] port, int speed, byte linkAddress);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int ConnectTCP([MarshalAs(UnmanagedType.LPArray)] byte[] szErrorText);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int ConnectUSB([MarshalAs(UnmanagedType.LPArray)] byte[] port);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int Disconnect(int handle);
	/// <summary>
	/// Passing a byte[] as LPArray sends only a pointer, so nBufferLen is the only way the native
	/// side learns the capacity. Byte arrays are blittable and are pinned during the call, so text
	/// written by the native code is visible in the caller's array afterwards.
	/// </summary>
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int GetErrorText(int handle, int languageCode, int hErrorCode, [MarshalAs(UnmanagedType.LPArray)] byte[] szErrorText, int nBufferLen);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int GetLastComError(int handle);
	/// <summary>
	/// Works like GetErrorText. The caller allocates szCommandResponse and passes its length in
	/// nBufferLen.
	/// </summary>
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int GetLastCommandResponse(int handle, [MarshalAs(UnmanagedType.LPArray)] byte[] szCommandResponse, int nBufferLen);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int ItemAdjustNum(int handle, int type, [MarshalAs(UnmanagedType.LPArray)] byte[] description, int value, int vatId, int specialRegulation, [MarshalAs(UnmanagedType.LPArray)] byte[] preLine, [MarshalAs(UnmanagedType.LPArray)] byte[] postLine);
	/// <summary>
	/// Takes eight separate integer values in fixed positions instead of an array, so the caller
	/// must supply all eight arguments.
	/// </summary>
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int PackAdjust8Num(int handle, int type, [MarshalAs(UnmanagedType.LPArray)] byte[] description, int value1, int value2, int value3, int value4, int value5, int value6, int value7, int value8, [MarshalAs(UnmanagedType.LPArray)] byte[] preLine, [MarshalAs(UnmanagedType.LPArray)] byte[] postLine);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int PaymentChangeIdNum(int handle, int totalValue, int paymentValue, int paymentId, [MarshalAs(UnmanagedType.LPArray)] byte[] preLine, [MarshalAs(UnmanagedType.LPArray)] byte[] postLine);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int PaymentIdNum(int handle, int totalValue, int paymentValue, int paymentId, [MarshalAs(UnmanagedType.LPArray)] byte[] preLine, [MarshalAs(UnmanagedType.LPArray)] byte[] postLine);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int PaymentNum(int handle, int totalValue, int paymentValue, [MarshalAs(UnmanagedType.LPArray)] byte[] paymentDescription, [MarshalAs(UnmanagedType.LPArray)] byte[] preLine, [MarshalAs(UnmanagedType.LPArray)] byte[] postLine);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int SaleItemNum(int handle, int type, [MarshalAs(UnmanagedType.LPArray)] byte[] itemName, int price, int quantity, int vatId, int specialRegulation, int unitPrice, [MarshalAs(UnmanagedType.LPArray)] byte[] unitName, [MarshalAs(UnmanagedType.LPArray)] byte[] originalDocumentReference, [MarshalAs(UnmanagedType.LPArray)] byte[] preLine, [MarshalAs(UnmanagedType.LPArray)] byte[] postLine);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int SendCommand(int handle, [MarshalAs(UnmanagedType.LPArray)] byte[] szCommandName, [MarshalAs(UnmanagedType.LPArray)] byte[] szCommandParams);
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int SendTextLogo(int handle, int type, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine1, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine2, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine3, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine4, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine5, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine6, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine7, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine8, [MarshalAs(UnmanagedType.LPArray)] byte[] logoLine9);
	/// <summary>
	/// Like the other line functions, this takes optional preLine and postLine byte arrays beside
	/// its numeric arguments. Integer parameters map directly to 32-bit native ints with no
	/// conversion.
	/// </summary>
	[DllImport("eKasaEFoxComm.dll", CallingConvention = CallingConvention.StdCall)]
	internal static extern int SinglePurposeVoucherNum(int handle, [MarshalAs(UnmanagedType.LPArray)] byte[] voucherId, int value, int vatId, int specialRegulation, [MarshalAs(UnmanagedType.LPArray)] byte[] preLine, [MarshalAs(UnmanagedType.LPArray)] byte[] postLine);
}
}
