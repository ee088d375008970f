/*
 * Beep kinds as int values, all non-negative except SimpleBeep at -1.
 */
namespace Beldator.Helpers
{
	public enum BeepType : int
	{
		Ok = 0x00000000,
		SimpleBeep = -1,
		IconAsterisk = 0x00000040,
		IconExclamation = 0x00000030,
		IconHand = 0x00000010,
		IconQuestion = 0x00000020,
	}
}
