/*
 * Visitor that counts albums and tracks during a walk and, in Stop, stores the totals on the music
 * object as the ALBUMS and TRACKS properties. CDs and pictures are ignored, and Start does not
 * reset the counts.
 */
using EuphonyApi.Music;

namespace Euphony.Music.Visitors
{
	public class VEntityCounter : IEntityVisitor
	{
		private IMusic	_music;
		private int		_albums		= 0;
		private int		_tracks		= 0;

		public VEntityCounter(IMusic music)
		{
			_music = music;
		}

		public void Visit(IAlbum album)
		{
			_albums++;
		}

		public void Visit(ICD cd)
		{
		}

		public void Visit(ITrack track)
		{
			_tracks++;
		}

		public void Visit(IPicture picture)
		{
		}

		public void Start()
		{
		}

		public void LevelIncrease()
		{
		}

		public void LevelDecrease()
		{
		}

		public void Stop()
		{
			_music.SetProperty(new Property(PropertyName.ALBUMS, _albums));
			_music.SetProperty(new Property(PropertyName.TRACKS, _tracks));
		}
	}
}
