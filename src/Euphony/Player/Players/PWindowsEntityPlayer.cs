using System;

namespace Euphony.Player.Players
{
	/// <summary>
	/// mmm... right. Windows.
	/// </summary>
	public class PWindowsEntityPlayer : PlayerBase
	{
		public override string GetName()
		{
			return "Wmp";
		}


		protected override void Execute(PlayerCommandPackage package)
		{
			throw new System.Exception("not implemented");
		}
	}
}
