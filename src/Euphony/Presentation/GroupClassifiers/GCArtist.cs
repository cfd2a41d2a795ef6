/*
 * Groups albums and tracks by their artist string, so each distinct artist forms its own group.
 */
using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation.GroupClassifiers
{
	public class GCArtist : GroupClassifierBase
	{
		public override string GetName()
		{
			return "Artist";
		}

		public override string GetGroupName(IAlbum album)
		{
			return album.Artist;
		}

		public override string GetGroupName(ITrack track)
		{
			return track.Artist;
		}
	}
}
