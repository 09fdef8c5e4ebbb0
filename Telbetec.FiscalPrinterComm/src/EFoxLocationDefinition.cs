namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// A business location to register: an address, or any other place by one free description.
	/// Sent as "1\tstreet\tbuildingNumber\tmunicipality\tpostalCode" or "2\tdescription".
	/// </summary>
	public sealed class EFoxLocationDefinition
	{
		private readonly EFoxLocationType type;

		private readonly string[] data;

		public EFoxLocationDefinition(string street, string buildingNumber, string municipality, string postalCode)
		{
			this.type = EFoxLocationType.Address;
			this.data = new string[] { street, buildingNumber, municipality, postalCode };
		}

		public EFoxLocationDefinition(string description)
		{
			this.type = EFoxLocationType.Other;
			this.data = new string[] { description };
		}

		internal string GetCommandParameters()
		{
			return ((int)this.type).ToString(EFoxCulture.Numbers) + "\t" + string.Join("\t", this.data);
		}
	}
}
