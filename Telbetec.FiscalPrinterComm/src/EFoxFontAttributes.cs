/*
 * Combinable font flags, each on its own bit; for example, Bold | Underline is 24.
 */
using System;

namespace Telbetec.FiscalPrinterComm
{
	[Flags]
	public enum EFoxFontAttributes
	{
		None = 0,
		AlternativeFont = 1,
		DoubleWidth = 2,
		DoubleHeight = 4,
		Bold = 8,
		Underline = 16,
		AlternativeColor = 32
	}
}
