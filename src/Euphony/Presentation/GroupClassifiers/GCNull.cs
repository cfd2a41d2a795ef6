/*
 * Classifier that puts every album and every track in the single group "*", so nothing is split.
 */
using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation.GroupClassifiers
{
	public class GCNull : GroupClassifierBase
	{
		public override string GetName()
		{
			return "Null";
		}

		public override string GetGroupName(IAlbum album)
		{
			return "*";
		}

		public override string GetGroupName(ITrack track)
		{
			return "*";
		}
	}
}
