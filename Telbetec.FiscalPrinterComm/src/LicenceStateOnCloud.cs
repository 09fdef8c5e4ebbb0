/*
 * Licence states with Unknown = 0, so an unset value reads as Unknown.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum LicenceStateOnCloud
	{
		Unknown = 0,
		Active = 1,
		Inactive = 2,
		Available = 3
	}
}
