using System;

namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// The last registered receipt. Response layout: the four fields of RegisteredDocumentInfo,
	/// then "number\tid\tokp": the receipt number, its id ("O-" and 32 hex digits) and its OKP
	/// (five groups of 8 hex digits joined by hyphens), each a form that
	/// EFoxItemValues.OriginalDocumentReference accepts.
	/// </summary>
	public sealed class EFoxRegisteredReceiptInfo : RegisteredDocumentInfo
	{
		public int ReceiptNumber {
			get;
		}

		public string ReceiptId {
			get;
		}

		public string Okp {
			get;
		}

		internal EFoxRegisteredReceiptInfo(RegisteredDocumentInfo document, int receiptNumber, string receiptId, string okp) : base(document.CreatedDateTime, document.RegistrationStatus, document.ServerErrorCode, document.ServerErrorMessage)
		{
			this.ReceiptNumber = receiptNumber;
			this.ReceiptId = receiptId;
			this.Okp = okp;
		}

		internal static bool TryParse(string response, out EFoxRegisteredReceiptInfo info)
		{
			info = null;
			if (string.IsNullOrEmpty(response)) {
				return false;
			}
			string[] fields = response.Split('\t');
			int? receiptNumber;
			// Seven fields are needed: fewer would make RegisteredDocumentInfo.TryParse throw.
			if (fields.Length < 7 || !VariantParse.TryParseFromArray(fields, 4, out receiptNumber)) {
				return false;
			}
			info = new EFoxRegisteredReceiptInfo(RegisteredDocumentInfo.TryParse(response), receiptNumber.Value, fields[5], fields[6]);
			return true;
		}
	}
}
