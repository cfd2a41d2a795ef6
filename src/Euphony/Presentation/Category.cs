/*
 * Pairs a configured category's name and group classifier with the albums loaded from its
 * location. The collections are created once with the category and handed out by reference, so
 * callers fill them by adding to them directly.
 */
using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation
{
	/// <summary>
	/// a category of the settings with the albums loaded from its location
	/// </summary>
	public class Category : ICategory
	{
		private string _name;
		private GroupClassifierBase _groupClassifier;
		private EntityCollection _albums = new EntityCollection();
		private EntityCollection _tracks = new EntityCollection();

		public Category(string name, GroupClassifierBase groupClassifier)
		{
			_name = name;
			_groupClassifier = groupClassifier;
		}

		public string Name
		{
			get { return _name; }
		}

		public EntityCollection Albums
		{
			get { return _albums; }
		}

		public EntityCollection Tracks
		{
			get { return _tracks; }
		}

		public GroupClassifierBase GroupClassifier
		{
			get { return _groupClassifier; }
		}
	}
}
