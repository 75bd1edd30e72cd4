namespace Nucleus
{
	/// <summary>
	/// Sizes shared by the screens.
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// Height of the back buffer that GameEngine.Main creates.
		/// </summary>
		public const int game_height = 480;
	}
}
