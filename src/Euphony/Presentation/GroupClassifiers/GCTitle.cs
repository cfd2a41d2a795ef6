/*
 * Groups albums by the first title character, with all leading digits sharing "0-9", and tracks by
 * their full title.
 */
using System;

using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony.Presentation.GroupClassifiers
{
	public class GCTitle : GroupClassifierBase
	{
		public override string GetName()
		{
			return "Title";
		}

		public override string GetGroupName(IAlbum album)
		{
			// The title must have at least one character; "1984" gives "0-9" and "abba" gives "a".
			char key = album.Title[0];
			if(Char.IsDigit(key))
				return "0-9";
			else
				return key.ToString();
		}

		public override string GetGroupName(ITrack track)
		{
            return track.Title;
		}
	}
}
