/*
 * Location kinds: Address = 1, Other = 2; zero is not a member.
 */
namespace Telbetec.FiscalPrinterComm
{
	public enum EFoxLocationType
	{
		Address = 1,
		Other
	}
}
