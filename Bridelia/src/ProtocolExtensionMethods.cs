/*
 * Converts interop data to OpenTK vectors and tile positions, and answers size and bounds queries
 * on MapInfo, whose Tiles are rows indexed [y][x].
 */
using System;
using System.Drawing;
using OpenTK;
using Interop;

namespace Bridelia
{
    /// <summary>
    /// Extension methods for Protocol classes.
    /// </summary>
    public static class ProtocolExtensionMethods
    {
        /// <summary>
        /// Converts VectorData to Vector2d.
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector2d Convert(this VectorData vector)
        {
            return new Vector2d(vector.X, vector.Y);
        }

        /// <summary>
        /// Convert PathData to TilePos.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static TilePos Convert(this PathData path)
        {
            return new TilePos(path.TileX, path.TileY);
        }

        public static TileType GetTileType(this MapInfo mapInfo, TilePos tilePos)
        {
            // Any position off the grid reads as Normal.
            if (tilePos.X < 0 || tilePos.X >= mapInfo.Tiles[0].Count || tilePos.Y < 0 || tilePos.Y >= mapInfo.Tiles.Count)
                return TileType.Normal;

            return mapInfo.Tiles[tilePos.Y][tilePos.X];
        }

        public static Size GetSizeInPixels(this MapInfo mapInfo)
        {
            // The width comes from the first row's length, so Tiles must hold at least one row,
            // and all rows are taken to be that long.
            return new Size(mapInfo.Tiles[0].Count*mapInfo.TileWidth, mapInfo.Tiles.Count*mapInfo.TileHeight);
        }

        public static Size GetMapSize(this MapInfo mapInfo)
        {
            return new Size(mapInfo.Tiles[0].Count, mapInfo.Tiles.Count);
        }

        public static bool IsInvalidPoint(this MapInfo mapInfo, Point p)
        {
            Size mapSize = mapInfo.GetMapSize();
            // Checks only pixel bounds: with 10×5 tiles of 128 pixels, x from 0 to 1279 is valid.
            // Tile types are not checked.
            return !(p.X >= 0 && p.Y >= 0 && p.X < mapSize.Width * mapInfo.TileWidth && p.Y < mapSize.Height * mapInfo.TileHeight);
        }
    }
}
