using EuphonyApi.Music;

namespace Euphony.Music.Visitors
{
	public class VKeyGenerator : EntityVisitorBase
	{
		public override void Visit(IAlbum album)
		{
			int key = (album.Artist + album.Title).GetHashCode();
			album.Key = key;
		}

		public override void Visit(ICD cd)
		{
			int key = (cd.Parent.Key.ToString() + cd.Number.ToString()).GetHashCode();
			cd.Key = key;
		}

		public override void Visit(ITrack track)
		{
			int key;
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
			int key = (picture.Parent.Key.ToString() + picture.Name).GetHashCode();
			picture.Key = key;
		}
	}
}
