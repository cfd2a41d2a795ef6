/*
 * Groups albums by their "label" property, cast to string; albums without one and every track fall
 * into the "*" group.
 */
using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation.GroupClassifiers
{
	public class GCLabel : GroupClassifierBase
	{
		public override string GetName()
		{
			return "Label";
		}

		public override string GetGroupName(IAlbum album)
		{
			if(album.HasProperty("label"))
				return (string)album.GetProperty("label").Value;
			else
				return "*";
		}

		public override string GetGroupName(ITrack track)
		{
			return "*";
		}

	}
}
