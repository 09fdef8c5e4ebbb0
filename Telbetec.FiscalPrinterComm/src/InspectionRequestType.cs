/*
 * Inspection request codes, where Fired is -1 and None is 0, the default.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum InspectionRequestType
	{
		Fired = -1,
		None = 0,
		LowBackupBatteryPower = 1,
		ScheduledCheckup = 2
	}
}
