/*
 * Groups a category's albums and tracks under a root named after the category, with one sub-group
 * for each distinct name the category's classifier returns.
 */
using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation
{
	/// <summary>
	/// groups a category by the names its classifier gives
	/// </summary>
	public class GroupGenerator
	{
		public static IGroup Generate(ICategory category)
		{
			Group root = new Group(category.Name);

			foreach (IAlbum album in category.Albums)
			{
				// Albums whose names come out as "A", "B", "A" give two groups, "A" with two
				// albums and "B" with one, in order of first appearance.
				GetGroup(root, category.GroupClassifier.GetGroupName(album)).Albums.Add(album);
			}

			foreach (ITrack track in category.Tracks)
			{
				GetGroup(root, category.GroupClassifier.GetGroupName(track)).Tracks.Add(track);
			}

			return root;
		}

		private static Group GetGroup(Group parent, string name)
		{
			foreach (Group group in parent.Groups)
			{
				// Names are compared case-sensitively with ==, so "Rock" and "rock" form separate
				// groups; only the root's direct children are searched.
				if (group.Name == name) return group;
			}

			Group created = new Group(name);
			parent.Groups.Add(created);
			return created;
		}
	}
}
