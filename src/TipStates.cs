namespace Nucleus
{
	/// <summary>
	/// The steps of a tip panel, in the order Tip.Update runs them.
	/// </summary>
	public enum TipStates
	{
		Paused,
		Rising,
		AlphaIn,
		Steady,
		AlphaOut,
		Falling
	}
}
