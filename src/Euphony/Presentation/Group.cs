/*
 * A named node of the grouping tree that holds sub-groups, albums and tracks. GroupGenerator
 * builds one root per category and adds one level of these groups below it.
 */
using System.Collections;

using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation
{
	public class Group : IGroup
	{
		private string _name;
		private ArrayList _groups = new ArrayList();
		private EntityCollection _albums = new EntityCollection();
		private EntityCollection _tracks = new EntityCollection();

		public Group(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}

		public ArrayList Groups
		{
			get { return _groups; }
		}

		public EntityCollection Albums
		{
			get { return _albums; }
		}

		public EntityCollection Tracks
		{
			get { return _tracks; }
		}
	}
}
