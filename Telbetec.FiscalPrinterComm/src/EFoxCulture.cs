using System;
using System.Globalization;

namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// Number and date formats the firmware reads and writes: invariant, with '.' as decimal
	/// separator and no group separator. For example, "N2" of 1234.5 gives "1234.50".
	/// </summary>
	internal sealed class EFoxCulture : IFormatProvider
	{
		internal static DateTimeFormatInfo DateTimeFormat {
			get;
		} = DateTimeFormatInfo.InvariantInfo;

		internal static NumberFormatInfo Numbers {
			get;
		} = EFoxCulture.CreateNumbers();

		public object GetFormat(Type formatType)
		{
			if (formatType == typeof(NumberFormatInfo)) {
				return EFoxCulture.Numbers;
			}
			if (formatType == typeof(DateTimeFormatInfo)) {
				return EFoxCulture.DateTimeFormat;
			}
			return null;
		}

		private static NumberFormatInfo CreateNumbers()
		{
			NumberFormatInfo numberFormatInfo = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();
			numberFormatInfo.NumberGroupSeparator = "";
			return NumberFormatInfo.ReadOnly(numberFormatInfo);
		}
	}
}
