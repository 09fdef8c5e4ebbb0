/*
 * Flag set whose None value is marked obsolete; its only other member is PrintedForm = 1.
 */
using System;

namespace Telbetec.FiscalPrinterComm
{
	[Flags]
	public enum FiscalReceiptSettings
	{
		[Obsolete("Do not use this value")]
		None = 0,
		PrintedForm = 1
	}
}
