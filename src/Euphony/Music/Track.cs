/*
 * A track entity with artist, title and number that may sit under a CD or stand alone. CD returns
 * the parent only when that parent is of CD type, and setting it replaces Parent. IsOrphan is true
 * when no parent is set.
 */
using EuphonyApi.Music;

namespace Euphony.Music
{
	public class Track : EntityBase, ITrack
	{
		private string _artist;
		private string _title;
		private int _number;

		public override EntityType EntityType
		{
			get { return EntityType.TRACK; }
		}

		public void Accept(IEntityVisitor visitor)
		{
            visitor.Visit(this);
		}

		public virtual string Artist
		{
			get { return _artist; }
			set { _artist = value; }
		}

		public virtual string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public virtual int Number
		{
			get { return _number; }
			set { _number = value; }
		}

		public virtual ICD CD
		{
			get 
			{
				if(Parent != null && Parent.IsType(EntityType.CD))
				{
					return (ICD)Parent;
				}
				else
					return null;
			}
			set
			{
				Parent = value;
			}
		}

		public bool IsOrphan
		{
			get { return Parent == null; }
		}
	}
}
