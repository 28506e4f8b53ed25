/*
 * Tests Navigation and Heatmap on small hand-built maps with no server: Steer is fed made-up
 * GameStates, and its returned command byte, checkpoint order and planned path are checked. A
 * Navigation gets either a heatmap task that never finishes, so it steers without one, or a
 * finished one that the helper waits for it to take up.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Interop;
using Xunit;

namespace Bridelia.Tests
{
    public class NavigationTests
    {
        // 128-pixel tiles from rows of letters: R a LeftToRight road tile, N a Normal one.
        private static MapInfo Map(params string[] rows) => new MapInfo
        {
            TileWidth = 128,
            TileHeight = 128,
            Tiles = rows.Select(r => r.Select(c => c == 'R' ? TileType.LeftToRight : TileType.Normal).ToList()).ToList(),
            Path = new List<PathData>()
        };

        /// <summary>
        /// One car with zero velocity, so only position and heading matter.
        /// </summary>
        private static GameState CarAt(double x, double y, double dirX, double dirY) => new GameState
        {
            Cars = new List<CarData> { new CarData { Pos = new VectorData { X = x, Y = y }, Velocity = new VectorData(), Direction = new VectorData { X = dirX, Y = dirY } } },
            Items = new List<ItemData>()
        };

        private static Navigation Navigation(MapInfo map, bool withHeatmap)
        {
            // A TaskCompletionSource that is never set yields a task that never completes.
            Task<Heatmap> heatmap = withHeatmap ? Task.FromResult(new Heatmap(map)) : new TaskCompletionSource<Heatmap>().Task;
            Navigation navigation = new Navigation(heatmap, new GameInfo { MapInfo = map });
            // The heatmap is taken up once its bitmap is drawn.
            SpinWait.SpinUntil(() => !withHeatmap || navigation.CurrentBitmap != null, 5000);
            return navigation;
        }

        // The car stands in the middle of an open road, its checkpoint straight to the right.
        [Theory]
        [InlineData(false, 1, 0, 1)]
        [InlineData(false, 0, 1, 4)]
        [InlineData(false, 0, -1, 8)]
        [InlineData(false, 0.94, 0.342, 4)]
        [InlineData(true, 1, 0, 1)]
        [InlineData(true, 0, 1, 4)]
        [InlineData(true, 0, -1, 8)]
        [InlineData(true, 0.94, 0.342, 4 | 1 | 16)]
        public void SteerTurnsTowardTheCheckpoint(bool withHeatmap, double dirX, double dirY, int expected)
        {
            MapInfo map = Map("RRRRR", "RRRRR", "RRRRR");
            map.Path.Add(new PathData { TileX = 4, TileY = 1 });

            Assert.Equal(expected, Navigation(map, withHeatmap).Steer(0.02, CarAt(320, 192, dirX, dirY)));
        }

        [Fact]
        public void CheckpointsAdvanceOnArrivalAndWrap()
        {
            MapInfo map = Map("RRRRR", "RRRRR", "RRRRR");
            map.Path.Add(new PathData { TileX = 2, TileY = 1 });
            map.Path.Add(new PathData { TileX = 4, TileY = 1 });
            Navigation navigation = Navigation(map, false);

            // The car starts on the first checkpoint (2, 1), so it counts as reached at once and
            // the plan ends at (4, 1).
            navigation.Steer(0.02, CarAt(320, 192, 1, 0));
            Assert.Equal(new TilePos(4, 1), navigation.CurrentPath.Last());
            // x 576 lies in tile 4; reaching the last checkpoint wraps back to the first.
            navigation.Steer(0.02, CarAt(576, 192, 1, 0));
            Assert.Equal(new TilePos(2, 1), navigation.CurrentPath.Last());
        }

        [Fact]
        public void CalcPathKeepsToTheRoad()
        {
            // The Normal tile (1, 1) blocks the straight route, so the path climbs to row 0 and
            // back down, and it includes both ends.
            Navigation navigation = Navigation(Map("RRR", "RNR", "NNN"), false);

            TilePos[] path = navigation.CalcPath(new TilePos(0, 1), new TilePos(2, 1)).ToArray();
            Assert.Equal(new[] { new TilePos(0, 1), new TilePos(0, 0), new TilePos(1, 0), new TilePos(2, 0), new TilePos(2, 1) }, path);
            // An end off the map, start or goal, gives an empty path.
            Assert.Empty(navigation.CalcPath(new TilePos(-1, 0), new TilePos(2, 1)));
            Assert.Empty(navigation.CalcPath(new TilePos(0, 0), new TilePos(5, 5)));
        }

        [Fact]
        public void HeatmapPullsOnRoadAndPushesElsewhere()
        {
            // One road tile and one Normal tile make a 256 by 128 pixel map, so y 128 is already
            // past its only row.
            Heatmap heatmap = new Heatmap(Map("RN"));

            Assert.True(heatmap.GetDesirability(10, 100) > 0.5);
            Assert.True(heatmap.GetDesirability(200, 100) < 0.5);
            Assert.Equal(0, heatmap.GetDesirability(-1, 10));
            Assert.Equal(0, heatmap.GetDesirability(10, 128));
            Bitmap bitmap = heatmap.ToBitmap();
            Assert.Equal(new Size(256, 128), bitmap.Size);
            Assert.NotEqual(bitmap.GetPixel(10, 100), bitmap.GetPixel(200, 100));
        }
    }
}
