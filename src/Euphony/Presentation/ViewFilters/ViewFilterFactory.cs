/*
 * Maps a view filter name from the settings to a filter; only "None" is recognised, and that
 * filter returns text unchanged.
 */
using System;

using EuphonyApi.Presentation;

namespace Euphony.Presentation
{
	public class ViewFilterFactory
	{
		public static IViewFilter Create(string name)
		{
			switch(name)
			{
				case "None":
					return new VFNone();
			}

			// Any other name, including null, throws.
			throw new ApplicationException("view filter not found");
		}
	}

	/// <summary>
	/// shows the text as it is
	/// </summary>
	public class VFNone : IViewFilter
	{
		public string Filter(string text)
		{
			return text;
		}
	}
}
