namespace Nucleus
{
	/// <summary>
	/// Where a particle is in its life: on its orbit, held, in a combo, flying into the nucleus,
	/// waiting outside or coming back onto an orbit.
	/// </summary>
	public enum ParticleStates
	{
		FREE,
		PLAYER_CONTROLLED,
		PARTICLE_CONTROLLED,
		GROWING_NUCLEUS,
		DECAYING_NUCEUS,
		DEAD,
		ARRIVING
	}
}
