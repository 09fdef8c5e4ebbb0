/*
 * Helpers that parse fields split out of responses. Bad or missing text is reported through a
 * false return, a null, or a default value.
 */
using System;
using System.Globalization;

namespace Telbetec.FiscalPrinterComm
{
	internal static class VariantParse
	{
		/// <summary>
		/// True only when index is below data.Length; otherwise value is null.
		/// </summary>
		internal static bool TryGetValueFromArray(string[] data, int index, out string value)
		{
			if (data.Length > index) {
				value = data[index];
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Accepts digits only (NumberStyles.None), so -1 never parses and Fired cannot come from
		/// here. Returns true only for 1 or 2; a parsed 0 sets None and returns false.
		/// </summary>
		internal static bool TryParse(string[] data, int index, out InspectionRequestType value)
		{
			string s;
			if (!VariantParse.TryGetValueFromArray(data, index, out s)) {
				value = InspectionRequestType.None;
				return false;
			}
			int result;
			if (!int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out result)) {
				value = InspectionRequestType.None;
				return false;
			}
			value = (InspectionRequestType)result;
			return value == InspectionRequestType.LowBackupBatteryPower || value == InspectionRequestType.ScheduledCheckup;
		}

		/// <summary>
		/// "1" gives true and "0" gives false, both with a true result. Anything else sets false
		/// and reports failure.
		/// </summary>
		internal static bool TryParse(string[] data, int index, out bool value)
		{
			string text;
			if (!VariantParse.TryGetValueFromArray(data, index, out text)) {
				value = false;
				return false;
			}
			value = (text == "1");
			return value || text == "0";
		}

		/// <summary>
		/// The text must match the format exactly under EFoxCulture's date settings; any mismatch
		/// returns null.
		/// </summary>
		internal static DateTime? TryParseDateTime(string dateTimeString, string format)
		{
			DateTime value;
			if (!DateTime.TryParseExact(dateTimeString, format, EFoxCulture.DateTimeFormat, DateTimeStyles.AssumeLocal, out value)) {
				return null;
			}
			return value;
		}

		/// <summary>
		/// With allowEmptyValue, an empty field is a successful null. Otherwise the text must match
		/// the format exactly in the invariant culture.
		/// </summary>
		internal static bool TryParseFromArray(string[] data, int index, out DateTime? value, string format, bool allowEmptyValue)
		{
			string text;
			if (!VariantParse.TryGetValueFromArray(data, index, out text)) {
				value = null;
				return false;
			}
			if (allowEmptyValue && string.IsNullOrEmpty(text)) {
				value = null;
				return true;
			}
			DateTime parsed;
			if (!DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed)) {
				value = null;
				return false;
			}
			value = parsed;
			return true;
		}

		/// <summary>
		/// Plain digits only: "42" parses, while "-1", " 42" and "1,000" fail.
		/// </summary>
		internal static bool TryParseFromArray(string[] data, int index, out int? value)
		{
			string text;
			if (!VariantParse.TryGetValueFromArray(data, index, out text)) {
				value = null;
				return false;
			}
			int parsed;
			if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out parsed)) {
				value = null;
				return false;
			}
			value = parsed;
			return true;
		}

		/// <summary>
		/// NumberStyles.Number allows a sign, surrounding spaces, group separators and a decimal
		/// point, as EFoxCulture.Numbers defines them. Any fraction must be zero to fit in an int.
		/// Failure returns defaultValue.
		/// </summary>
		internal static int TryParseInt(string value, int defaultValue)
		{
			int result;
			if (!int.TryParse(value, NumberStyles.Number, EFoxCulture.Numbers, out result)) {
				return defaultValue;
			}
			return result;
		}
	}
}
