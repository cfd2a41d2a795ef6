/*
 * A CD entity with a title, a number and a list of tracks. AddTrack stores each track both in
 * Tracks and in the inherited Entities list, which searching and visiting use.
 */
using EuphonyApi.Music;

namespace Euphony.Music
{
	public class CD : EntityBase, ICD
	{
		private EntityCollection _tracks		= new EntityCollection();
		private string _title;
		private int _number;

		public override EntityType EntityType
		{
			get { return EntityType.CD; }
		}

		public void Accept(IEntityVisitor visitor)
		{
			visitor.Visit(this);
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public int Number
		{
			get { return _number; }
			set { _number = value; }
		}

		public EntityCollection Tracks
		{
			get { return _tracks; }
			set { _tracks = value; }
		}

		public void AddTrack(ITrack track)
		{
			Tracks.Add(track);
			Entities.Add(track);
		}
	}
}
