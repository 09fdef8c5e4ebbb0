/*
 * Date selectors with gaps: StartOfDay is 6, LastReceipt is 7, SettingLimit is 10.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxDate
	{
		InitialisationTime = 1,
		LastReport,
		Reset,
		CurrentTime,
		StartOfDay = 6,
		LastReceipt,
		SettingLimit = 10
	}
}
