/*
 * Holds the fields of one receipt item and validates each value as it is set. Bad input throws
 * ArgumentNullException or ArgumentOutOfRangeException instead of being stored. The constructor
 * takes the required name, price and VAT index, and defaults quantity to 1 and special regulation
 * to NotUsed. The optional texts, reference, unit and unit price can be set afterwards.
 */
using System;
using System.Text.RegularExpressions;

namespace Telbetec.FiscalPrinterComm
{
	public sealed class EFoxItemValues
	{
		private const int maxPrice = 1000000;

		private const int maxQuantity = 1000000;

		private const int maxTextLength = 80;

		private const int maxUnitLength = 3;

		private const int minNameLength = 1;

		private const int noTextAllowedMinimum = 0;

		private string name;

		private string reference;

		private decimal totalPrice;

		private decimal quantity;

		private SpecialRegulationType specialRegulation;

		private string unitName;

		private decimal unitPrice;

		private int vatId;

		private string postLine;

		private string preLine;

		/// <summary>
		/// Required: 1 to 80 characters with no control characters. Null throws
		/// ArgumentNullException; empty throws ArgumentOutOfRangeException.
		/// </summary>
		public string Name {
			get {
				return this.name;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				if (!EFoxItemValues.IsValidText(value, minNameLength, maxTextLength)) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.name = value;
			}
		}

		/// <summary>
		/// Null or empty clears the reference. Any other value must match IsValidReferenceNumber.
		/// </summary>
		public string OriginalDocumentReference {
			get {
				return this.reference;
			}
			set {
				if (!string.IsNullOrEmpty(value) && !EFoxItemValues.IsValidReferenceNumber(value)) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.reference = value;
			}
		}

		/// <summary>
		/// Optional: null or empty is accepted; otherwise up to 80 characters with no control
		/// characters.
		/// </summary>
		public string PostLine {
			get {
				return this.postLine;
			}
			set {
				if (!EFoxItemValues.IsValidText(value, noTextAllowedMinimum, maxTextLength)) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.postLine = value;
			}
		}

		/// <summary>
		/// Same limits as PostLine.
		/// </summary>
		public string PreLine {
			get {
				return this.preLine;
			}
			set {
				if (!EFoxItemValues.IsValidText(value, noTextAllowedMinimum, maxTextLength)) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.preLine = value;
			}
		}

		/// <summary>
		/// Both bounds are exclusive: 0.01 and 999999.99 pass, while 0 and 1000000 throw.
		/// </summary>
		public decimal Price {
			get {
				return this.totalPrice;
			}
			set {
				if (value <= 0m || value >= maxPrice) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.totalPrice = value;
			}
		}

		public decimal Quantity {
			get {
				return this.quantity;
			}
			set {
				if (value <= 0m || value >= maxQuantity) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.quantity = value;
			}
		}

		/// <summary>
		/// Checked on the underlying integer, so only -1 to 6 inclusive can be stored.
		/// </summary>
		public SpecialRegulationType SpecialRegulation {
			get {
				return this.specialRegulation;
			}
			set {
				if ((int)value < -1 || (int)value > 6) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.specialRegulation = value;
			}
		}

		/// <summary>
		/// Up to 3 characters, for example "pcs"; null or empty is allowed.
		/// </summary>
		public string UnitName {
			get {
				return this.unitName;
			}
			set {
				if (!EFoxItemValues.IsValidText(value, noTextAllowedMinimum, maxUnitLength)) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.unitName = value;
			}
		}

		/// <summary>
		/// Unlike Price, exactly 1000000 is accepted; only larger values are rejected.
		/// </summary>
		public decimal UnitPrice {
			get {
				return this.unitPrice;
			}
			set {
				if (value <= 0m || value > maxPrice) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.unitPrice = value;
			}
		}

		/// <summary>
		/// Accepts 1 to FiscalPrinter.MaximalVatRateIndex, inclusive.
		/// </summary>
		public int VatId {
			get {
				return this.vatId;
			}
			set {
				if (value <= 0 || value > FiscalPrinter.MaximalVatRateIndex) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.vatId = value;
			}
		}

		public EFoxItemValues(string name, decimal price, int vatId)
		{
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			if (!EFoxItemValues.IsValidText(name, minNameLength, maxTextLength)) {
				throw new ArgumentOutOfRangeException("name");
			}
			if (price <= 0m || price >= maxPrice) {
				throw new ArgumentOutOfRangeException("price");
			}
			if (vatId <= 0 || vatId > FiscalPrinter.MaximalVatRateIndex) {
				throw new ArgumentOutOfRangeException("vatId");
			}
			this.name = name;
			this.totalPrice = price;
			// Assigned through the VatId property, which repeats the range check.
			this.VatId = vatId;
			this.specialRegulation = SpecialRegulationType.NotUsed;
			this.quantity = 1m;
		}

		/// <summary>
		/// Accepts three shapes. The first is a number of 1 to 9 digits with no leading zero, for
		/// example 123. The second is O- or V- followed by either 32 hex digits, or 27 hex digits
		/// and -TEST. The third is five groups of 8 hex digits joined by hyphens.
		/// </summary>
		private static bool IsValidReferenceNumber(string referenceNumber)
		{
			if (string.IsNullOrEmpty(referenceNumber)) {
				return false;
			}
			return Regex.IsMatch(referenceNumber, "^(?:(?:[1-9][0-9]{0,8})|(?:[OV]\\-(?:[0-9a-fA-F]{32}|[0-9a-fA-F]{27}\\-TEST))|(?:(?:[0-9a-fA-F]{8}\\-){4}[0-9a-fA-F]{8}))$");
		}

		/// <summary>
		/// Null or empty passes only when minLength is 0. Otherwise length is counted in UTF-16
		/// chars, and any control character, such as a tab or newline, fails.
		/// </summary>
		private static bool IsValidText(string text, int minLength, int maxLength)
		{
			if (string.IsNullOrEmpty(text)) {
				return minLength == 0;
			}
			if (text.Length > maxLength) {
				return false;
			}
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				if (char.IsControl(c)) {
					return false;
				}
			}
			return true;
		}
	}
}
