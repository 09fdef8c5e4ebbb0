using System;

namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// One licence record. Response layout: "name\tstate\tddMMyyyy", the licence's name, its
	/// LicenceStateOnCloud as a number and the date it is valid to, empty when it has none.
	/// </summary>
	public sealed class EFoxLicenceData
	{
		private const string ValidToFormat = "ddMMyyyy";

		public int Index {
			get;
		}

		public string Name {
			get;
		}

		public LicenceStateOnCloud State {
			get;
		}

		public DateTime? ValidTo {
			get;
		}

		/// <summary>
		/// True when the response did not parse. The other values are then empty.
		/// </summary>
		public bool Invalid {
			get;
		}

		private EFoxLicenceData(int index, string name, LicenceStateOnCloud state, DateTime? validTo, bool invalid)
		{
			this.Index = index;
			this.Name = name;
			this.State = state;
			this.ValidTo = validTo;
			this.Invalid = invalid;
		}

		internal static EFoxLicenceData Parse(int index, string response)
		{
			// A null response splits into one empty field, which does not parse either.
			string[] fields = (response ?? "").Split('\t');
			int? state;
			DateTime? validTo;
			if (!VariantParse.TryParseFromArray(fields, 1, out state) || !VariantParse.TryParseFromArray(fields, 2, out validTo, ValidToFormat, true)) {
				return new EFoxLicenceData(index, null, LicenceStateOnCloud.Unknown, null, true);
			}
			return new EFoxLicenceData(index, fields[0], (LicenceStateOnCloud)state.Value, validTo, false);
		}
	}
}
