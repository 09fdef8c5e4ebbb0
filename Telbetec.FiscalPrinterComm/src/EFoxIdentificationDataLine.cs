/*
 * Identification data lines numbered 1 to 10 with no gaps, from OrganizationBusinessName to
 * PortableCashRegisterLabel.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxIdentificationDataLine
	{
		OrganizationBusinessName = 1,
		OrganizationHeadquartersAddress,
		SalesPointName,
		SalesPointAddress,
		IdentificationDataDic,
		IdentificationDataIcdph,
		IdentificationDataIco,
		FiscalPrinterIdentificationCode,
		SalesPointIdentificationLabel,
		PortableCashRegisterLabel
	}
}
