/*
 * Carries a document's server registration result, parsed from a tab-separated response.
 */
using System;

namespace Telbetec.FiscalPrinterComm
{
	public class RegisteredDocumentInfo
	{
		internal const string DateTimeFormat = "ddMMyyyyHHmmss";

		public DateTime? CreatedDateTime {
			get;
		}

		public ServerRegistrationStatus RegistrationStatus {
			get;
		}

		public int ServerErrorCode {
			get;
		}

		public string ServerErrorMessage {
			get;
		}

		internal RegisteredDocumentInfo(DateTime? createdDateTime, ServerRegistrationStatus registrationStatus, int serverErrorCode, string errorMessage)
		{
			this.CreatedDateTime = createdDateTime;
			this.RegistrationStatus = registrationStatus;
			this.ServerErrorCode = serverErrorCode;
			this.ServerErrorMessage = errorMessage;
		}

		/// <summary>
		/// Expects four tab-separated fields: creation time (ddMMyyyyHHmmss), status number, error
		/// code and message. An unparsable time becomes null and unparsable numbers become 0.
		/// Fields after the fourth are ignored, and null or empty input returns null.
		/// </summary>
		internal static RegisteredDocumentInfo TryParse(string response)
		{
			if (string.IsNullOrEmpty(response)) {
				return null;
			}
			int index = 0;
			string[] fields = response.Split('\t');
			DateTime? createdDateTime = VariantParse.TryParseDateTime(fields[index++], DateTimeFormat);
			ServerRegistrationStatus registrationStatus = (ServerRegistrationStatus)VariantParse.TryParseInt(fields[index++], 0);
			int serverErrorCode = VariantParse.TryParseInt(fields[index++], 0);
			return new RegisteredDocumentInfo(createdDateTime, registrationStatus, serverErrorCode, fields[index]);
		}
	}
}
