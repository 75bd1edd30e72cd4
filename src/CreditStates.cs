/*
 * Defines five byte-backed states, with Waiting as the zero default.
 */
namespace Nucleus
{
	public enum CreditStates:byte
	{
		Waiting,
        AlphaIn,
        Steady,
        Rising,
		AlphaOut
	}
}
