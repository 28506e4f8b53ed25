using System.Drawing;
using Interop;

namespace Bridelia
{
    /// <summary>
    /// How much the car wants to be at each pixel of the map, from 0 to 1: road pulls (above 0.5),
    /// the rest pushes (below 0.5).
    /// </summary>
    class Heatmap
    {
        private readonly MapInfo _mapInfo;

        public Heatmap(MapInfo mapInfo)
        {
            _mapInfo = mapInfo;
        }

        /// <summary>
        /// 1 on road tiles, 0 on Normal tiles and outside the map.
        /// </summary>
        public double GetDesirability(int x, int y)
        {
            if (_mapInfo.IsInvalidPoint(new Point(x, y)))
                return 0;
            return _mapInfo.GetTileType(new TilePos(x / _mapInfo.TileWidth, y / _mapInfo.TileHeight)) == TileType.Normal ? 0 : 1;
        }

        /// <summary>
        /// The values as a picture of the map: road green, the rest red.
        /// </summary>
        public Bitmap ToBitmap()
        {
            Size size = _mapInfo.GetSizeInPixels();
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            for (int x = 0; x < size.Width; x++)
            {
                for (int y = 0; y < size.Height; y++)
                {
                    int v = (int)(GetDesirability(x, y) * 255);
                    bitmap.SetPixel(x, y, Color.FromArgb(255 - v, v, 0));
                }
            }
            return bitmap;
        }
    }
}
