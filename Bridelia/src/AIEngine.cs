using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using Interop;

namespace Bridelia
{
    /// <summary>
    /// Joins the game connection, the heatmap and the Navigation: one Run a frame.
    /// </summary>
    class AIEngine
    {
        private readonly InteropService _interopService;
        private readonly Navigation _navigation;

        /// <summary>
        /// Time since the previous Run.
        /// </summary>
        private readonly Stopwatch _sinceLastRun = Stopwatch.StartNew();

        public AIEngine(InteropService interopService)
        {
            _interopService = interopService;
            GameInfo gameInfo = interopService.QueryForState<GameInfo>().Result;
            // Navigation steers without the heatmap until this task has built it.
            _navigation = new Navigation(Task.Run(() => new Heatmap(gameInfo.MapInfo)), gameInfo);
        }

        public void Run()
        {
            GameState state = _interopService.QueryForState<GameState>().Result;
            double dt = _sinceLastRun.Elapsed.TotalSeconds;
            _sinceLastRun.Restart();
            _interopService.Send((byte)_navigation.Steer(dt, state));
        }

        public Bitmap CurrentBitmap => _navigation.CurrentBitmap;

        public PlayerState OldState => _navigation.OldState;
    }
}
