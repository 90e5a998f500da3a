using System;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start's scene on a fresh world and fresh data folders, driven through the Player, as a
    /// user drives it. A second Game on the same folders is a restart of the app.
    /// </summary>
    public sealed class Game : IDisposable
    {
        private readonly StringWriter _out = new StringWriter();
        public readonly Player Player = new Player(TextReader.Null);
        public readonly string DataDir, CloudDir;

        public Game(string dataDir = null, string cloudDir = null, Action beforeStart = null, string screen = null)
        {
            DataDir = dataDir ?? Fresh();
            CloudDir = cloudDir ?? Fresh();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("GAME_CLOUD_DIR", CloudDir);
            Environment.SetEnvironmentVariable("GAME_SCREEN", screen);
            World.Reset();
            ResetGameStatics();
            World.Out = _out;
            beforeStart?.Invoke();
            Program.Configure();
            // Without a server of the test's own, nothing listens at the address the game asks.
            if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
                PelnoNor.BrareLinServer.LRServerApi.BaseServerApiURL = "http://127.0.0.1:9/api/";
            Scene.Build();
            Scene.Register(Player);
            World.Run(1);
        }

        /// <summary>
        /// A restart of the app is a new process: the game's static fields start over.
        /// </summary>
        private static void ResetGameStatics()
        {
            foreach (var type in typeof(App).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                type.TypeInitializer?.Invoke(null, null);
            }
        }

        public static string Fresh()
        {
            var dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs the commands and returns what was printed meanwhile.</summary>
        public string Do(params string[] commands)
        {
            int start = _out.GetStringBuilder().Length;
            foreach (var command in commands) Player.Execute(command);
            return _out.ToString().Substring(start);
        }

        public string Look() => Do("look");

        /// <summary>The drag along a path's stored solution, tile by tile (`face:x:y`).</summary>
        public static string Drag(GarleVia.Libraries.Flow3D.Path path) =>
            "drag " + string.Join(" ", path.Solution.Select(t => t.Point.Face + ":" + t.Point.X + ":" + t.Point.Y));

        /// <summary>Drags every path of the shown puzzle along its stored solution; returns what was printed.</summary>
        public string SolveShown() => Do(App.current.gameCube.displayedPuzzle.Paths.Select(Drag).ToArray());

        /// <summary>Everything printed since the start.</summary>
        public string Output => _out.ToString();

        public void Dispose()
        {
            World.Reset();
            World.Out = Console.Out;
        }
    }
}
