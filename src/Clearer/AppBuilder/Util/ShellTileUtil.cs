using System;
using System.Linq;
using Microsoft.Phone.Shell;

namespace AppBuilder.Util
{
    public class ShellTileUtil
    {
        /// <summary>
        /// Updates the app's own tile, which is always the first active tile. Images are
        /// isolated-storage files, which a tile reads only under /Shared/ShellContent; a null
        /// image leaves the tile's current one.
        /// </summary>
        public static void updateAppTile(string title, string backgroundImage, int count, string backTitle, string backBackgroundImage)
        {
            StandardTileData data = new StandardTileData();
            data.Title = title;
            data.Count = count;
            data.BackTitle = backTitle;
            if (backgroundImage != null)
            {
                data.BackgroundImage = new Uri("isostore:" + backgroundImage, UriKind.Absolute);
            }
            if (backBackgroundImage != null)
            {
                data.BackBackgroundImage = new Uri("isostore:" + backBackgroundImage, UriKind.Absolute);
            }

            ShellTile.ActiveTiles.First().Update(data);
        }
    }
}
