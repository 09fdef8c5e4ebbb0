using System;

namespace Telbetec.FiscalPrinterComm
{
	public class RegisteredDocumentInfo
	{
		/// <summary>
		/// Fourteen digits with no separators, parsed exactly.
		/// </summary>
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

		internal static RegisteredDocumentInfo TryParse(string response)
		{
			if (string.IsNullOrEmpty(response)) {
				return null;
			}
			int num = 0;
			// The response must hold at least four tab-separated fields. Fewer make the indexing
			// below throw.
			string[] array = response.Split('\t');
			// An unparsable time gives null. An unparsable status or code falls back to 0.
			DateTime? createdDateTime = VariantParse.TryParseDateTime(array[num++], "ddMMyyyyHHmmss");
			ServerRegistrationStatus registrationStatus = (ServerRegistrationStatus)VariantParse.TryParseInt(array[num++], 0);
			int serverErrorCode = VariantParse.TryParseInt(array[num++], 0);
			// The fourth field is the message. Any fields after it are dropped.
			return new RegisteredDocumentInfo(createdDateTime, registrationStatus, serverErrorCode, array[num]);
		}
	}
}
