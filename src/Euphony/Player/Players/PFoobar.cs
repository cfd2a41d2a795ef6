/*
 * Foobar player that, for albums, plays the album's CD resources instead of the album file; other
 * entities use the base lookup.
 */
using EuphonyApi.Music;

namespace Euphony.Player.Players
{
	public class PFoobar : SlashAddPlayerBase
	{
		public override string GetName()
		{
			return "Foobar";
		}

		protected override System.Collections.ArrayList GetResources(IEntity entity)
		{
			if(entity.EntityType == EntityType.ALBUM)
			{
				IAlbum album = entity as IAlbum;
				System.Collections.ArrayList resources = new System.Collections.ArrayList();
				
				// The first CD decides: without its resource, the album file is used. Otherwise
				// every CD that has a resource is added. The album needs at least one CD.
				if(album.CDs[0].Resource == null)
				{
					Core.Instance.Logger.Warn("cd is missing resource, reverting to album resource");
					resources.Add(album.Resource.FullName);
				}
				else
				{
					for(int i = 0; i < album.CDs.Count; i++)
					{
						if(album.CDs[i].Resource != null)
							resources.Add(album.CDs[i].Resource.FullName);
					}
				}
				return resources;
			}
			else
			{
				return base.GetResources(entity);
			}
		}
	}
}
