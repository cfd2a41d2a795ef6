/*
 * Visitor that sets each Key from string hash codes: albums from artist and title, and CDs,
 * pictures and parented tracks also from the parent's Key. Parents must be keyed before their
 * children.
 */
using EuphonyApi.Music;

namespace Euphony.Music.Visitors
{
	public class VKeyGenerator : EntityVisitorBase
	{
		public override void Visit(IAlbum album)
		{
			album.Key = (album.Artist + album.Title).GetHashCode();
		}

		public override void Visit(ICD cd)
		{
			cd.Key = (cd.Parent.Key.ToString() + cd.Number.ToString()).GetHashCode();
		}

		public override void Visit(ITrack track)
		{
			int key;
			// An orphan has no parent key, so only artist and title are used.
			if(track.IsOrphan)
			{
				key = (track.Artist + track.Title).GetHashCode();
			}
			else
			{
				key = (track.Parent.Key.ToString() + track.Number + track.Artist + track.Title).GetHashCode();
			}
			track.Key = key;
		}

		public override void Visit(IPicture picture)
		{
			picture.Key = (picture.Parent.Key.ToString() + picture.Name).GetHashCode();
		}
	}
}
