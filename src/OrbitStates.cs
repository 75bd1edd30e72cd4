namespace Nucleus
{
	/// <summary>
	/// An orbit is a circle at rest, reshaped while a combo drags it, and then eased back.
	/// </summary>
	public enum OrbitStates
	{
		NORMAL,
		CONTROLLED,
		RETURNING_TO_NORMAL
	}
}
