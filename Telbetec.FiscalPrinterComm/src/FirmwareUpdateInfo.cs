using System;

namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// A firmware update the printer has pending. Response layout: "1\tversion\tddMMyyyyHHmmss",
	/// a flag that an update is pending, the new version and the date and time by which the update
	/// is mandatory. A flag of "0" means no update is pending.
	/// </summary>
	public sealed class FirmwareUpdateInfo
	{
		public string Version {
			get;
		}

		public DateTime MandatoryDateTime {
			get;
		}

		internal FirmwareUpdateInfo(string version, DateTime mandatoryDateTime)
		{
			this.Version = version;
			this.MandatoryDateTime = mandatoryDateTime;
		}

		internal static FirmwareUpdateInfo TryParse(string response)
		{
			if (string.IsNullOrEmpty(response)) {
				return null;
			}
			string[] fields = response.Split('\t');
			bool pending;
			string version;
			DateTime? mandatoryDateTime;
			// No pending update and a response that does not parse both give null.
			if (!VariantParse.TryParse(fields, 0, out pending) || !pending || !VariantParse.TryGetValueFromArray(fields, 1, out version) || !VariantParse.TryParseFromArray(fields, 2, out mandatoryDateTime, RegisteredDocumentInfo.DateTimeFormat, false)) {
				return null;
			}
			return new FirmwareUpdateInfo(version, mandatoryDateTime.Value);
		}
	}
}
