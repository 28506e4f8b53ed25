/*
 * Steers the player's car toward the map's checkpoints along a tile path and returns a bit mask
 * each frame. Steer uses a plain path-following mode until the heatmap task finishes. After that
 * it uses a mode that bends the path direction by heatmap, wall and item pressure sampled around
 * the car. Both modes share CurrentPath, a stack whose top is the car's current or next tile and
 * whose bottom is the path's target. CalcPath, a Dijkstra search over tiles, rebuilds it whenever
 * it is empty or the car reaches its last tile. The chosen direction and path are copied into a
 * PlayerState, which is exposed with the cached heatmap bitmap for drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using OpenTK;

using System.Linq;
using System.Threading.Tasks;
using Interop;

namespace Bridelia
{
    /// <summary>
    /// Contains info about player state, path and heatmap.
    /// </summary>
    class Navigation
    {
        #region Fields

        /// <summary>
        /// Holds info about the map.
        /// </summary>
        private readonly MapInfo _mapInfo;

        /// <summary>
        /// Task on heatmap calc.
        /// </summary>
        private readonly Task<Heatmap> _heatmap;

        /// <summary>
        /// Heatmap in bitmap form to display in the GUI.
        /// </summary>
        private Bitmap _heatmapCache;

        /// <summary>
        /// Info about the player.
        /// </summary>
        private readonly GameInfo _gameInfo;

        /// <summary>
        /// If heatmap is ready.
        /// </summary>
        private bool _useHeatmap = false;

        /// <summary>
        /// Contains the last item id this router has targed to.
        /// </summary>
        private int _lastTarget = -1;

        /// <summary>
        /// Index in the Path array that should be next checkpoint.
        /// </summary>
        private int _nextCheckpoint = 0;

        /// <summary>
        /// Contains debug player values.
        /// </summary>
        private PlayerState _stateCopy = new PlayerState();

        /// <summary>
        /// Contains the path from current position to next checkpoint
        /// </summary>
        public Stack<TilePos> CurrentPath;

        #endregion

        #region C'tor

        public Navigation(Task<Heatmap> heatmap, GameInfo gameInfo)
        {
            _heatmap = heatmap;
            _gameInfo = gameInfo;
            _mapInfo = gameInfo.MapInfo;

            // The continuation runs only after the heatmap task has finished, so it sets the flag
            // and caches the bitmap without Steer ever having to poll the task.
            _heatmap.ContinueWith(t =>
            {
                _useHeatmap = true;
                _heatmapCache = t.Result.ToBitmap();
            });
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Handles steering and generating debug info.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="gameState"></param>
        /// <returns></returns>
        public int Steer(double dt, GameState gameState)
        {
            // Reading Result here does not block, because the flag is set only inside the
            // continuation, after the task has completed.
            if (_useHeatmap)
            {
                return SteerWithHeatmap(dt, _heatmap.Result, gameState);
            }
            else
            {
                return SteerWithoutHeatmap(dt, gameState);
            }
        }

        private int SteerWithHeatmap(double dt, Heatmap heatmap, GameState gameState)
        {
            CarData playerData = gameState.Cars[_gameInfo.PlayerId];

            Vector2d playerVector = playerData.Pos.Convert();
            Vector2d vel = playerData.Velocity.Convert();
            Vector2d dir = playerData.Direction.Convert();

            TilePos pId = GetTileIdFrom(playerVector);
            // This position is predicted dt ahead; pressure sampling is centred on it, truncated
            // to whole pixels.
            Vector2d newPos = playerVector + vel * dt;

            // ********** Navigation
            TilePos targetTile;
            // Stack.Last() enumerates from top to bottom, so it yields the bottom element, the
            // path's target. Reaching that tile, or holding no path, triggers a new search toward
            // the next checkpoint.
            if (CurrentPath == null || CurrentPath.Count == 0 || pId == CurrentPath.Last())
            {
                // Create new path
                targetTile = GetNextCheckpoint(pId);
                CurrentPath = CalcPath(pId, targetTile);
            }
            else
            {
                targetTile = CurrentPath.Peek();
            }

            // A fresh path has the car's own tile on top, so once the car stands on the top tile
            // it is popped and the tile after it becomes the target.
            if (pId == targetTile && CurrentPath.Count > 0)
            {
                CurrentPath.Pop();
                if (CurrentPath.Count > 0)
                    targetTile = CurrentPath.Peek();
            }

            // This is a unit vector from the centre of the car's tile to the centre of the target
            // tile, so it does not depend on where the car sits within its tile.
            Vector2d dirVector = Vector2d.Normalize(targetTile.GetAsVector2(_mapInfo.TileWidth, _mapInfo.TileHeight) -
                                      pId.GetAsVector2(_mapInfo.TileWidth, _mapInfo.TileHeight));
            // ********** End of Navigation

            // ********** Heatmap Modifications
            dirVector += DirectionBasedOnPressure(heatmap, ItemsOnMap(gameState), (_mapInfo.TileWidth + _mapInfo.TileHeight) / 2, dirVector, new Point((int)newPos.X, (int)newPos.Y));

            // Normalizing a zero vector gives NaN. That happens if the target equals the player's
            // tile; a zero pressure adds nothing and leaves the path direction.
            if (double.IsNaN(dirVector.X) || double.IsNaN(dirVector.Y))
                throw new Exception("What, Nan!");
            // ********** End of Heatmap Modifications

            Vector2d normDirVec = dirVector;
            // Vector2d is a struct, so normalizing this copy leaves dirVector unchanged. dirVector
            // keeps its length of 0 to 2, the sum of two unit-or-zero vectors, and the debug arrow
            // below uses that length.
            normDirVec.Normalize();

            // Signed angle in degrees from the car's heading to the wanted direction; its sign
            // picks the steering bit.
            double angleBetween = dir.AngleBetween(ref normDirVec);

            // The ranges overlap, so bits combine: −3° gives 4, 3° gives 8|1 = 9, 15° gives 8|1|16
            // = 25 and 40° gives only 8. Between −2° and 2° only bit 1 is set.
            int retVal = 0;
            if (angleBetween < -2)
            {
                retVal |= 4;
            }

            if (angleBetween > 2)
            {
                retVal |= 8;
            }
            if (Math.Abs(angleBetween) > 10 && Math.Abs(angleBetween) < 30)
            {
                // Bam bam!! Brake and steer!
                retVal |= 1;
                retVal |= 16;
            }

            if (Math.Abs(angleBetween) < 5)
                retVal |= 1;

            // Copy the current state, so we can visualize what we did to the heatmap
            _stateCopy = new PlayerState()
            {
                Direction = dirVector*vel.Length,
                Position = playerVector,
                Path = CurrentPath
            };

            return retVal;
        }

        /// <summary>
        /// Advances the index only when the car stands on the current checkpoint tile, and wraps to
        /// 0 after the last one. For example, with three checkpoints and the index at 2, reaching
        /// that tile sets the index to 0. Otherwise the same checkpoint is returned again. Path
        /// must not be empty.
        /// </summary>
        private TilePos GetNextCheckpoint(TilePos curTile)
        {
            if (_mapInfo.Path[_nextCheckpoint].Convert() == curTile)
            {
                _nextCheckpoint++;
                if (_nextCheckpoint >= _mapInfo.Path.Count)
                    _nextCheckpoint = 0;
            }

            return _mapInfo.Path[_nextCheckpoint].Convert();
        }

        /// <summary>
        /// Samples every 4th pixel in a square of side 2×radius around pos and sums the pulls and
        /// pushes. Returns a unit vector, or zero if the sum is zero.
        /// </summary>
        private Vector2d DirectionBasedOnPressure(Heatmap heatmap, List<Rectangle> items, int radius, Vector2d dir, Point pos)
        {
            // Rectangle approach around the position.
            Rectangle region = new Rectangle(pos.X - radius, pos.Y - radius, radius * 2, radius * 2);

            // Reset vectornormal.
            Vector2d normal = Vector2d.Zero;
            // The radius is the average tile side, so with 128×128 tiles the square is 256 pixels
            // across and the 4-pixel step gives 64×64 samples.
            for (int x = region.Left; x < region.Right; x += 4)
            {
                for (int y = region.Top; y < region.Bottom; y += 4)
                {
                    Point p = new Point(x, y);

                    // No particles on player.
                    if (p == pos)
                        continue;

                    // wall repulsion!
                    if (_mapInfo.IsInvalidPoint(p))
                    {
                        // Off-map points push away from the car with strength 1/distance, e.g.
                        // 0.125 at 8 pixels. This runs before the facing test, so off-map points
                        // behind the car count too, and it is not multiplied by 4 like heatmap
                        // samples.
                        Vector2d toward = new Vector2d(x, y) - new Vector2d(pos.X, pos.Y);
                        normal += -Vector2d.Normalize(toward) / toward.Length;
                        continue;
                    }

                    Vector2d vector = new Vector2d(x, y);

                    Vector2d directionVec = vector - new Vector2d(pos.X, pos.Y);


                    // dir is the unit path direction. A negative dot means the sample lies behind
                    // the line through the position perpendicular to that direction, so the sample
                    // is ignored.
                    double dot = Vector2d.Dot(dir, directionVec);

                    // Only interested in valid points i.e turning anglign, not straight sideways.
                    if (dot < 0)
                        continue;


                    // Forces on Item nodes.
                    double itemForce = ForceFromItems(items, vector);

                    //Calculate the force at the position of the heatmap
                    double force = heatmap.GetDesirability(x, y);
                    force += itemForce;

                    // A force of 0.5 is neutral: higher values pull toward the sample and lower
                    // values push away, scaled by 1/distance. For example, 0.75 at 8 pixels gives
                    // 0.5/8 = 0.0625, and times 4 that is 0.25.
                    Vector2d normVec = (force - 0.5) * 2 * directionVec.Normalized() / directionVec.Length;

                    normal += normVec * 4;
                }
            }
            // A zero sum is returned unchanged, because normalizing it would give NaN. Otherwise
            // only the direction of the total survives.
            return normal == Vector2d.Zero ? normal : Vector2d.Normalize(normal);
        }

        /// <summary>
        /// Each item rectangle containing the point lowers the force by 0.3, so overlaps stack: two
        /// items give −0.6. The point is truncated to whole pixels first.
        /// </summary>
        private double ForceFromItems(List<Rectangle> items, Vector2d p)
        {
            double force = 0;
            foreach (var item in items)
            {
                if (!item.Contains((int)p.X, (int)p.Y))
                    continue;

                force -= 0.3;
            }
            return force;
        }

        private static List<Rectangle> ItemsOnMap(GameState gameState)
        {
            List<Rectangle> items = new List<Rectangle>();
            foreach (var item in gameState.Items)
            {
                // Moves each item's corner up and left by one pixel and grows its size by one. The
                // right and bottom edges stay where they were, so only the left and top edges gain
                // a pixel.
                items.Add(new Rectangle(item.X - 1, item.Y - 1, item.Width + 1, item.Height + 1));
            }
            return items;
        }


        /// <summary>
        /// Used until the heatmap is ready. It keeps the path the same way, but aims from the
        /// predicted position to the target tile's centre and never sets bit 16.
        /// </summary>
        private int SteerWithoutHeatmap(double dt, GameState gameState)
        {
            CarData playerData = gameState.Cars[_gameInfo.PlayerId];

            Vector2d playerVector = playerData.Pos.Convert();
            Vector2d vel = playerData.Velocity.Convert();
            Vector2d dir = playerData.Direction.Convert();

            TilePos pId = GetTileIdFrom(playerVector);

            // ********** Navigation
            TilePos targetTile;
            if (CurrentPath == null || CurrentPath.Count == 0 || pId == CurrentPath.Last())
            {
                // Create new path
                targetTile = GetNextCheckpoint(pId);
                CurrentPath = CalcPath(pId, targetTile);
            }
            else
            {
                targetTile = CurrentPath.Peek();
            }

            if (pId == targetTile && CurrentPath.Count > 0)
            {
                CurrentPath.Pop();
                if (CurrentPath.Count > 0)
                    targetTile = CurrentPath.Peek();
            }

            Vector2d dirVector = targetTile.GetAsVector2(_mapInfo.TileWidth, _mapInfo.TileHeight) -
                                 (playerVector + vel * dt);
            dirVector.Normalize();
            // ********** End of Navigation

            double angleBetween = dir.AngleBetween(ref dirVector);

            int retVal = 0;
            // Beyond 10° this mode only steers, choosing the bit by sign; within 10° it sets only
            // bit 1. For example, −20° gives 4 and 7° gives 1.
            if (Math.Abs(angleBetween) > 10)
            {
                if (angleBetween < -3)
                {
                    retVal |= 4;
                }

                if (angleBetween > 3)
                {
                    retVal |= 8;
                }
            }
            else
                retVal |= 1;

            return retVal;
        }

        private TilePos GetTileIdFrom(Vector2d position)
        {
            // Casting truncates toward zero: (300, 130) with 128-pixel tiles gives tile (2, 1),
            // and small negatives such as −10 also land in tile 0.
            return new TilePos((int)(position.X / _mapInfo.TileWidth), (int)(position.Y / _mapInfo.TileHeight));
        }
        
        #endregion

        #region Path calculation

        /// <summary>
        /// Predecessor link: Start is the tile from which the search reached End.
        /// </summary>
        private class Edge
        {
            public TilePos Start;
            public TilePos End;

            public Edge(TilePos start, TilePos end)
            {
                Start = start;
                End = end;
            }
        }

        /// <summary>
        /// Search node for one tile; Priority holds the cheapest cost found so far for reaching it.
        /// </summary>
        private class Node : PriorityQueueNode
        {
            public TilePos Position;

            public Node(TilePos pos)
            {
                Position = pos;
            }
        }

        /// <summary>
        /// Dijkstra algorithm, A star isn't needed.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public Stack<TilePos> CalcPath(TilePos pos, TilePos target)
        {
            // All grids are indexed [x, y]. dirEdges holds the best known predecessor of each
            // discovered tile, and finalEdges takes that link once the tile is dequeued and its
            // cost is settled.
            Size mapSize = _mapInfo.GetMapSize();
            Edge[,] finalEdges = new Edge[mapSize.Width, mapSize.Height];
            Edge[,] dirEdges = new Edge[mapSize.Width, mapSize.Height];

            Node[,] nodes = new Node[mapSize.Width, mapSize.Height];

            for (int x = 0; x < nodes.GetLength(0); x++)
            {
                for (int y = 0; y < nodes.GetLength(1); y++)
                {
                    nodes[x, y] = new Node(new TilePos(x, y));
                }
            }
            HeapPriorityQueue<Node> queue = new HeapPriorityQueue<Node>(mapSize.Width * mapSize.Height);

            if (pos.X < 0 || pos.Y < 0 || pos.X >= mapSize.Width || pos.Y >= mapSize.Height)
                return new Stack<TilePos>();

            // The start tile's priority is the cost of its own tile type.
            queue.Enqueue(nodes[pos.X, pos.Y], GetCostBasedOnType(_mapInfo.GetTileType(pos)));

            bool foundTarget = false;
            while (queue.Count != 0)
            {
                var n = queue.Dequeue();

                finalEdges[n.Position.X, n.Position.Y] = dirEdges[n.Position.X, n.Position.Y];

                if (n.Position == target)
                {
                    foundTarget = true;
                    break;
                }

                TileType tile = _mapInfo.GetTileType(n.Position);
                for (int i = 0; i < 4; i++)
                {
                    // For i = 0..3 this yields the offsets (−1,0), (0,−1), (1,0) and (0,1): the
                    // four edge neighbours, without diagonals.
                    int x = i % 2 == 0 ? i - 1 : 0;
                    int y = i % 2 == 0 ? 0 : i - 2;

                    TilePos nPos = new TilePos(n.Position.X + x, n.Position.Y + y);
                    if (nPos == n.Position || nPos.X < 0 || nPos.Y < 0 || nPos.X >= mapSize.Width ||
                        nPos.Y >= mapSize.Height)
                        continue;

                    // Step cost is the neighbour's type cost (10 for Normal, otherwise 0), plus 1
                    // if GetCostToTarget flags the move, plus 1. For example, from a settled cost
                    // of 20 into an unflagged Normal tile this gives 31.
                    double prio = n.Priority + GetCostBasedOnType(_mapInfo.GetTileType(nPos)) + GetCostToTarget(n.Position, tile, nPos) + 1;

                    // The first discovery enqueues the tile. Later, a cheaper route replaces the
                    // predecessor only while the tile is not yet settled.
                    if (dirEdges[nPos.X, nPos.Y] == null)
                    {
                        nodes[nPos.X, nPos.Y].Priority = prio;
                        queue.Enqueue(nodes[nPos.X, nPos.Y], prio);
                        dirEdges[nPos.X, nPos.Y] = new Edge(n.Position, nPos);
                    }
                    else if (prio < nodes[nPos.X, nPos.Y].Priority && finalEdges[nPos.X, nPos.Y] == null)
                    {
                        // Oooh, new more cost friendly tile go there instead.
                        nodes[nPos.X, nPos.Y].Priority = prio;
                        queue.UpdatePriority(nodes[nPos.X, nPos.Y], prio);
                        dirEdges[nPos.X, nPos.Y] = new Edge(n.Position, nPos);
                    }
                }
            }

            Stack<TilePos> res = new Stack<TilePos>();

            // The stack is empty when the target was never dequeued, for instance when it lies off
            // the grid. Steer then searches again on the next frame because the path is empty.
            if (!foundTarget)
                return res;

            // Generate the most optimal path
            TilePos current = target;
            res.Push(current);
            // Follows predecessor links back from the target, pushing each tile, so the start ends
            // on top and the target at the bottom. It also stops at any tile without a link.
            while (current != pos && finalEdges[current.X, current.Y] != null)
            {
                current = finalEdges[current.X, current.Y].Start;
                res.Push(current);
            }

            return res;
        }

        /// <summary>
        /// Normal tiles cost 10 to enter and every other type costs 0, so the search favours
        /// non-Normal tiles.
        /// </summary>
        public static double GetCostBasedOnType(TileType tileType)
        {
            switch (tileType)
            {
                case TileType.Normal:
                    return 10;
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 for a move that matches the source tile's rule: the same row for LeftToRight,
        /// the same column for TopDown, and either of two directions for each corner type. For
        /// example, from a BottomRight tile a step to smaller X or larger Y returns 1. Every other
        /// move returns 0.
        /// </summary>
        public static double GetCostToTarget(TilePos source, TileType sourceType, TilePos target)
        {
            if (sourceType == TileType.LeftToRight)
            {
                if (Math.Abs(source.Y - target.Y) == 0)
                    return 1;
            }
            else if (sourceType == TileType.TopDown)
            {
                if (Math.Abs(source.X - target.X) == 0)
                    return 1;
            }
            else if (sourceType == TileType.BottomRight)
            {
                if (source.X > target.X || source.Y < target.Y)
                    return 1;
            }
            else if (sourceType == TileType.BottomLeft)
            {
                if (source.X < target.X || source.Y > target.Y)
                    return 1;
            }
            else if (sourceType == TileType.TopRight)
            {
                if (source.X > target.X || source.Y > target.Y)
                    return 1;
            }
            else if (sourceType == TileType.TopLeft)
            {
                if (source.X < target.X || source.Y < target.Y)
                    return 1;
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Null until the heatmap task completes; the paint handler checks for that.
        /// </summary>
        public Bitmap CurrentBitmap => _heatmapCache;
        public PlayerState OldState => _stateCopy;
    }
}
