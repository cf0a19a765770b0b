// The host's part, played on a console: it sets the game up, creates the script as the host does,
// then runs one frame a line of standard input, each ending in the script's Tick.
//   goto X,Y,Z   puts the player there      E            presses E
//   money N      sets the player's money    time HH:MM   sets the clock
//   (empty)      lets a frame pass
using System;
using System.Globalization;
using GTA;
using GTA.Math;

public static class Program
{
    public static void Main()
    {
        ZenterixMotelsV2 script = Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Frame(script, line);
        }
    }

    // The game as it starts: the player at the origin with $1000, at noon
    public static ZenterixMotelsV2 Start()
    {
        Game.Player.Character.Position = Vector3.Zero;
        Game.Player.Money = 1000;
        World.CurrentTimeOfDay = new TimeSpan(12, 0, 0);
        return new ZenterixMotelsV2();
    }

    public static void Frame(Script script, string line)
    {
        string[] words = line.Trim().Split(' ');
        switch (words[0])
        {
            case "goto":
                string[] xyz = words[1].Split(',');
                Game.Player.Character.Position = new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));
                break;
            case "money":
                Game.Player.Money = int.Parse(words[1]);
                break;
            case "time":
                World.CurrentTimeOfDay = TimeSpan.ParseExact(words[1], @"hh\:mm", CultureInfo.InvariantCulture);
                break;
        }
        script.RunFrame(words[0] == "E");
        Console.WriteLine($"Player at {Game.Player.Character.Position}, money ${Game.Player.Money}, time {World.CurrentTimeOfDay:hh\\:mm}");
    }
}
