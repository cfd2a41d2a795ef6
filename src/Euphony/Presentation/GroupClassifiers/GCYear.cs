/*
 * Groups albums by their "year" property, cast to string; albums without one and every track go to
 * the "*" group.
 */
using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation.GroupClassifiers
{
	public class GCYear : GroupClassifierBase
	{
		public override string GetName()
		{
			return "Year";
		}

		public override string GetGroupName(IAlbum album)
		{
			if(album.HasProperty("year"))
				return (string)album.GetProperty("year").Value;
			else
				return "*";
		}

		public override string GetGroupName(ITrack track)
		{
			return "*";
		}
	}
}
