namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// The state of a fiscal receipt's transaction. Response layout: "transactionId\tstate", the
	/// transaction id and its EFoxTransactionState as a number.
	/// </summary>
	public sealed class EFoxTransactionInfo
	{
		public string TransactionId {
			get;
		}

		public EFoxTransactionState State {
			get;
		}

		internal EFoxTransactionInfo(string transactionId, EFoxTransactionState state)
		{
			this.TransactionId = transactionId;
			this.State = state;
		}

		internal static bool TryParse(string response, out EFoxTransactionInfo info)
		{
			info = null;
			if (string.IsNullOrEmpty(response)) {
				return false;
			}
			string[] fields = response.Split('\t');
			int? value;
			if (!VariantParse.TryParseFromArray(fields, 1, out value)) {
				return false;
			}
			info = new EFoxTransactionInfo(fields[0], (EFoxTransactionState)value.Value);
			return true;
		}
	}
}
