/*
 * A picture entity that adds only a name to the EntityBase data and reports the PICTURE type.
 */
using EuphonyApi.Music;

namespace Euphony.Music
{
	public class Picture : EntityBase, IPicture
	{
		private string _name;

		public override EntityType EntityType
		{
			get { return EntityType.PICTURE; }
		}

		public void Accept(IEntityVisitor visitor)
		{
            visitor.Visit(this);
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
	}
}
