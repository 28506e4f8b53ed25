using System.Net;
using System.Net.Sockets;
using Interop;
using Xunit;

namespace Bridelia.Tests
{
    public class DriveTests
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; the listener is stopped so the server, or the
        /// refused connection, can use it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void AIEngineDrivesItsCarTowardTheFirstCheckpoint()
        {
            int port = FreePort();
            new GameServer.Server("track.json").Start(port);
            AIEngine engine = new AIEngine(new InteropService("test", -1, "127.0.0.1", port));
            // Each Run waits for a GameState that the server answers after its next 20 ms tick, so
            // 50 runs span about 50 ticks.
            for (int i = 0; i < 50; i++)
                engine.Run();

            // The track starts the car at (320, 192) facing right, its first checkpoint further right.
            GameState state = new InteropService("watcher", -1, "127.0.0.1", port).QueryForState<GameState>().Result;
            Assert.True(state.Cars[0].Pos.X > 340, $"car at {state.Cars[0].Pos.X}");
        }

        [Fact]
        public void AIEngineFailsWithNoServer()
        {
            Assert.Throws<SocketException>(() => new AIEngine(new InteropService("test", -1, "127.0.0.1", FreePort())));
        }
    }
}
