// The start: the host's part that Unity plays on the phone. It points the stand-in at the game's
// resources, data folders and server, builds the scene, and hands the console to the Player.
using System;
using PelnoNor.BrareLinServer;
using StandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        Configure();
        Scene.Build();
        var player = new Player(Console.In);
        Scene.Register(player);
        player.Run();
        return 0;
    }

    /// <summary>
    /// The data folders come from GAME_DATA_DIR and GAME_CLOUD_DIR (read by the stand-in); the
    /// server from GAME_SERVER_URL, else this machine; the phone's screen from GAME_SCREEN
    /// (<width>x<height>), else 1080x1920.
    /// </summary>
    public static void Configure()
    {
        LRServerApi.BaseServerApiURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:5080/api/";
        var screen = Environment.GetEnvironmentVariable("GAME_SCREEN")?.Split('x');
        if (screen != null) Device.SetScreen(int.Parse(screen[0]), int.Parse(screen[1]));
    }
}
