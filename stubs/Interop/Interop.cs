// Stand-in for the game's Interop client library, which this machine lacks: only the members that
// Bridelia and UserControl use. It talks to the game server stand-in (stubs/GameServer) over TCP,
// one line a message: "HELLO <id> <name>", "CMD <byte>" and "QUERY <type>", each query answered
// with one line of JSON.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Interop
{
    public class InteropService
    {
        private readonly string _name;
        private readonly int _id;
        private readonly string _host;
        private readonly int _port;
        private StreamReader _reader;
        private StreamWriter _writer;

        public InteropService(string name, int id, string host, int port)
        {
            _name = name;
            _id = id;
            _host = host;
            _port = port;
        }

        /// <summary>
        /// Connects at first use, on the caller's thread, so a missing server throws here.
        /// </summary>
        private StreamWriter Connection()
        {
            if (_writer == null)
            {
                NetworkStream stream = new TcpClient(_host, _port).GetStream();
                _reader = new StreamReader(stream);
                _writer = new StreamWriter(stream) { AutoFlush = true };
                _writer.WriteLine($"HELLO {_id} {_name}");
            }
            return _writer;
        }

        public void Send(byte command)
        {
            lock (this)
                Connection().WriteLine($"CMD {command}");
        }

        /// <summary>
        /// Asks for a GameInfo or GameState; a GameState is answered at the server's next tick.
        /// </summary>
        public Task<T> QueryForState<T>()
        {
            lock (this)
                Connection();
            return Task.Run(() =>
            {
                lock (this)
                {
                    _writer.WriteLine($"QUERY {typeof(T).Name}");
                    string line = _reader.ReadLine();
                    if (line == null)
                        throw new IOException("The game server closed the connection.");
                    return JsonConvert.DeserializeObject<T>(line);
                }
            });
        }
    }

    public class GameInfo
    {
        public MapInfo MapInfo;
        public int PlayerId;
    }

    public class MapInfo
    {
        public List<List<TileType>> Tiles;
        public int TileWidth;
        public int TileHeight;
        public List<PathData> Path;
    }

    public class PathData
    {
        public int TileX;
        public int TileY;
    }

    public enum TileType
    {
        Normal,
        LeftToRight,
        TopDown,
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft
    }

    public class GameState
    {
        public List<CarData> Cars;
        public List<ItemData> Items;
    }

    public class CarData
    {
        public VectorData Pos;
        public VectorData Velocity;
        public VectorData Direction;
    }

    public class VectorData
    {
        public double X;
        public double Y;
    }

    public class ItemData
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }
}
