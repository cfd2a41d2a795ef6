using System.Collections;

using EuphonyApi.Music;

namespace EuphonyApi.Presentation
{
	/// <summary>
	/// a category of the music, as the settings name it
	/// </summary>
	public interface ICategory
	{
		string Name { get; }
		EntityCollection Albums { get; }
		EntityCollection Tracks { get; }
		GroupClassifierBase GroupClassifier { get; }
	}

	public interface IGroup
	{
		string Name { get; }
		ArrayList Groups { get; }
		EntityCollection Albums { get; }
		EntityCollection Tracks { get; }
	}

	/// <summary>
	/// turns the groups, albums and tracks into nodes of a plugin's own view
	/// </summary>
	public interface IPresentationGenerator
	{
		object CreateGroupNode(IGroup group);
		object CreateAlbumNode(IAlbum album);
		object CreateTrackNode(ITrack track);
		void AddChildToParent(object parent, object child);
	}

	public interface IViewFilter
	{
		string Filter(string text);
	}

	/// <summary>
	/// names the group an album or track belongs to
	/// </summary>
	public abstract class GroupClassifierBase
	{
		public abstract string GetName();
		public abstract string GetGroupName(IAlbum album);
		public abstract string GetGroupName(ITrack track);
	}
}
