// Stand-in for the game's server, which this machine lacks: not the game. It loads the track from
// track.json beside it, takes clients of the Interop stand-in on 127.0.0.1, gives each a player id
// and a car, moves the cars by their last command byte with plain motion and answers queries for
// GameInfo and GameState from the live game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Interop;
using Newtonsoft.Json;

namespace GameServer
{
    public class Track
    {
        public MapInfo Map;
        public List<ItemData> Items;
        /// <summary>Given out in turn as players join.</summary>
        public List<CarData> Starts;
    }

    public class Server
    {
        private const double Tick = 0.02, Accel = 150, Brake = 300, Drag = 0.5, MaxSpeed = 250, TurnRate = 2.5;

        private class Car
        {
            public CarData Data;
            public double Speed;
            public int Command;
            public string Tile;
        }

        private readonly Track _track;
        private readonly List<Car> _cars = new List<Car>();

        public static void Main(string[] args)
        {
            new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "track.json")).Start(args.Length > 0 ? int.Parse(args[0]) : 31337);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(string trackFile)
        {
            _track = JsonConvert.DeserializeObject<Track>(File.ReadAllText(trackFile));
        }

        /// <summary>
        /// Listens and runs the game on background threads, then returns.
        /// </summary>
        public void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Game server stand-in listening on 127.0.0.1:{port}");
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Background(() => Serve(client));
                }
            });
            Background(() =>
            {
                while (true)
                {
                    Thread.Sleep((int)(Tick * 1000));
                    lock (_cars)
                    {
                        for (int id = 0; id < _cars.Count; id++)
                            Move(id, _cars[id]);
                        Monitor.PulseAll(_cars);
                    }
                }
            });
        }

        private static void Background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        /// <summary>
        /// One client's lines: HELLO, then CMD and QUERY in any order.
        /// </summary>
        private void Serve(TcpClient client)
        {
            int id = -1;
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            try
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    string[] words = line.Split(new[] { ' ' }, 3);
                    if (words[0] == "HELLO")
                    {
                        lock (_cars)
                        {
                            id = _cars.Count;
                            // Move replaces a car's data each tick, so the start may be shared.
                            _cars.Add(new Car { Data = _track.Starts[id % _track.Starts.Count] });
                        }
                        Console.WriteLine($"{words[2]} joined as player {id}");
                    }
                    else if (words[0] == "CMD")
                        lock (_cars)
                        {
                            int command = int.Parse(words[1]);
                            if (_cars[id].Command != command)
                                Console.WriteLine($"player {id}: command {command}");
                            _cars[id].Command = command;
                        }
                    else if (words[1] == nameof(GameInfo))
                        writer.WriteLine(JsonConvert.SerializeObject(new GameInfo { MapInfo = _track.Map, PlayerId = id }));
                    else
                        lock (_cars)
                        {
                            // A GameState is answered after the next tick.
                            Monitor.Wait(_cars);
                            writer.WriteLine(JsonConvert.SerializeObject(new GameState { Cars = _cars.Select(c => c.Data).ToList(), Items = _track.Items }));
                        }
                }
            }
            catch (IOException)
            {
            }
            client.Close();
        }

        /// <summary>
        /// Plain motion: 1 accelerates along the heading, 2 brakes and then reverses, 4 and 8 turn
        /// left and right, 16 brakes. The map's edge stops the car.
        /// </summary>
        private void Move(int id, Car car)
        {
            int c = car.Command;
            VectorData dir = car.Data.Direction, pos = car.Data.Pos;
            double turn = ((c & 8) / 8 - (c & 4) / 4) * TurnRate * Tick, cos = Math.Cos(turn), sin = Math.Sin(turn);
            dir = new VectorData { X = dir.X * cos - dir.Y * sin, Y = dir.X * sin + dir.Y * cos };

            if ((c & 1) != 0)
                car.Speed += Accel * Tick;
            if ((c & 2) != 0)
                car.Speed -= (car.Speed > 0 ? Brake : Accel) * Tick;
            if ((c & 16) != 0)
                car.Speed -= Math.Sign(car.Speed) * Math.Min(Math.Abs(car.Speed), Brake * Tick);
            car.Speed = Math.Max(-MaxSpeed / 2, Math.Min(MaxSpeed, car.Speed * (1 - Drag * Tick)));

            MapInfo map = _track.Map;
            car.Data = new CarData
            {
                Direction = dir,
                Velocity = new VectorData { X = dir.X * car.Speed, Y = dir.Y * car.Speed },
                Pos = new VectorData
                {
                    X = Math.Max(0, Math.Min(map.Tiles[0].Count * map.TileWidth - 1, pos.X + dir.X * car.Speed * Tick)),
                    Y = Math.Max(0, Math.Min(map.Tiles.Count * map.TileHeight - 1, pos.Y + dir.Y * car.Speed * Tick))
                }
            };

            string tile = $"({(int)(car.Data.Pos.X / map.TileWidth)},{(int)(car.Data.Pos.Y / map.TileHeight)})";
            if (tile != car.Tile)
                Console.WriteLine($"player {id}: tile {tile}");
            car.Tile = tile;
        }
    }
}
