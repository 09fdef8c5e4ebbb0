/*
 * Message language codes; Default is 0, the value of an unset field.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum MessageLanguage
	{
		Default = 0,
		Slovak = 1051,
		English = 2057
	}
}
