using System;
using OpenTK;

namespace Bridelia
{
    /// <summary>
    /// Data structure to represent a tile within a map > (x,y) where x,y are tile ids.
    /// </summary>
    public struct TilePos : IEquatable<TilePos>
    {
        public int X;
        public int Y;
        
        public static bool operator ==(TilePos left, TilePos right) => left.Equals(right);
        public static bool operator !=(TilePos left, TilePos right) => !left.Equals(right);

        public bool Equals(TilePos other) => X == other.X && Y == other.Y;
        /// <summary>
        /// A boxed TilePos compares by value; anything else is unequal.
        /// </summary>
        public override bool Equals(Object obj) => !ReferenceEquals(null, obj) && (obj is TilePos && Equals((TilePos) obj));
        /// <summary>
        /// Equal positions give equal hashes, as Dictionary and HashSet require.
        /// </summary>
        public override int GetHashCode() => X*397 ^ Y;

        public TilePos(int x, int y)
        {
            X = x;
            Y = y;
        }

        public double Distance(TilePos a)
        {
            int dx = X - a.X;
            int dy = Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public double ManhattenDistance(TilePos a)
        {
            return Math.Abs(X - a.X) + Math.Abs(Y - a.Y);
        }

        /// <summary>
        /// Used to convert tile id to tile center in pixels
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public Vector2d GetAsVector2(int width, int height)
        {
            // Centre of the tile in pixels: tile (2,1) at 128×128 gives (320,192).
            return new Vector2d(X * width + width * 0.5, Y * height + height * 0.5);
        }
    }
}
