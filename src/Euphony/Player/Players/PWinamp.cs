/*
 * Winamp player, using the /ADD argument convention for enqueueing.
 */
namespace Euphony.Player.Players
{
	/// <summary>
	/// Winamp
	/// </summary>
	public class PWinamp : SlashAddPlayerBase
	{
		public override string GetName()
		{
			return "Winamp";
		}
	}
}
