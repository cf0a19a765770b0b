/*
 * Runs the motel script end to end on the console host and checks what it prints. Console output
 * is captured around each start and each batch of frames, so assertions read the help, tickers,
 * markers, blips and moves that the stubs write. Start must come first in each test, because it
 * creates the script that Frames drives. The stubs keep the game in static state, and
 * Program.Start resets only the player's position and money and the clock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GTA;
using Xunit;

// Each test writes its own settings file, starts the script in that folder as the example does and
// drives frames through the example's commands, reading what the player sees.
public class MotelTests
{
    // Motel 1 has a cell room, and its door line stands before its MotelCell line. Motel 2 has
    // none, and its bed line stands before its MotelCell line. Motel 3's desk is beside motel 2's bed.
    private const string Settings = @"ShowMarkers=true
ShowBlips=true
MotelName1=Cell Motel
MotelDesk1=100.5,100,30
MotelDoor1=110,100,30
MotelCell1=true
MotelRoom1=7
MotelPrice1=100
MotelName2=Bed Motel
MotelDesk2=200,200,30
MotelBed2=210,200,30
MotelCell2=false
MotelRoom2=3
MotelPrice2=50
MotelName3=Annex
MotelCell3=false
MotelDesk3=210.5,200,30
MotelBed3=300,300,30
MotelRoom3=1
MotelPrice3=50
";
    /// <summary>
    /// These are spots inside the cell room. CellBed is where sleep is offered. RoomEntrance is
    /// where entering puts the player, and pressing E there leads back out.
    /// </summary>
    private const string CellBed = "goto 154.9,-1004.52,-98.42";
    private const string RoomEntrance = "goto 151.46,-1007.47,-99.7";

    /// <summary>
    /// Set by Start and driven by Frames. Each Start replaces it.
    /// </summary>
    private ZenterixMotelsV2 script;

    private string Start(string settings)
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "scripts"));
        // Null leaves the scripts folder empty, for the missing-file case.
        if (settings != null)
        {
            File.WriteAllText(Path.Combine(folder, "scripts", "ZenterixMotelsReduxConfig.ini"), settings);
        }
        // This is set before Program.Start, so the new script is created with this folder as its
        // working directory.
        Environment.CurrentDirectory = folder;
        // The capture includes the load summary and any error ticker that starting prints.
        return Seen(() => script = Program.Start());
    }

    // What the player sees in the frames that these lines run
    private string Frames(params string[] lines)
    {
        return Seen(() =>
        {
            foreach (string line in lines)
            {
                Program.Frame(script, line);
            }
        });
    }

    private static string Seen(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter seen = new StringWriter();
        Console.SetOut(seen);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally so that a throwing action does not leave later output
            // redirected.
            Console.SetOut(console);
        }
        return seen.ToString();
    }

    private void RentAndEnterTheCellRoom()
    {
        // The player rents at motel 1's desk with the starting $1000, which covers the price of
        // 100, then enters at its door.
        Frames("goto 100.5,100,30", "E", "goto 110,100,30", "E");
    }

    [Fact]
    public void LoadsTheMotelsFromTheSettingsFile()
    {
        Assert.Contains("ShowMarkers: True, ShowBlips: True, Motels: 3", Start(Settings));
        Assert.Contains("Ticker: Config file not found!", Start(null));

        // Numbers are read alike under a culture whose decimal mark is a comma
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE, 100.5 would parse as 1005, so the desk would not be where the player stands
        // and no rent help would appear.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Start(Settings);
            Assert.Contains("to rent a room at the Cell Motel", Frames("goto 100.5,100,30"));
        }
        finally
        {
            // Restored so that other tests keep their own culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void MarksEachDeskWithABlipWhenShowBlipsIsOn()
    {
        Start(Settings);
        string seen = Frames("");
        Assert.Equal(3, seen.Split('\n').Count(line => line.StartsWith("Blip")));
        // The blip takes the name Motel rather than the motel's own name.
        Assert.Contains("Blip \"Motel\" at (100.5, 100, 30): sprite 374, colour 0, short range, on the legend", seen);

        Start(Settings.Replace("ShowBlips=true", "ShowBlips=false"));
        Assert.DoesNotContain("Blip", Frames(""));
    }

    [Fact]
    public void DrawsRedMarkersNearTheDesksThenAtTheRentedDoor()
    {
        Start(Settings);
        string seen = Frames("goto 100.5,100,30");
        // The marker is drawn one unit below the desk's height, at 29 for a desk at 30.
        Assert.Contains("Marker: VerticalCylinder at (100.5, 100, 29), Red", seen);
        // The other desks are about 141 units away, so only this one gets a marker.
        Assert.Single(seen.Split('\n'), line => line.StartsWith("Marker"));

        Frames("E");
        seen = Frames("");
        Assert.DoesNotContain("at (100.5, 100, 29)", seen);
        // Once the room is rented, the marker moves from the desk to the rented room's door.
        Assert.Contains("Marker: VerticalCylinder at (110, 100, 29), Red", seen);

        Start(Settings.Replace("ShowMarkers=true", "ShowMarkers=false"));
        Assert.DoesNotContain("Marker", Frames("goto 100.5,100,30"));
    }

    [Fact]
    public void RentsARoomOnlyWithEnoughMoney()
    {
        Start(Settings);
        Assert.Contains("Help: Press ~INPUT_CONTEXT~ to rent a room at the Bed Motel for $<b>~g~50</b>~w~.", Frames("goto 200,200,30"));

        // With 49 against a price of 50 the rental is refused and the money is left untouched.
        Assert.Contains("Ticker: You do not have enough money for a room here!", Frames("money 49", "E"));
        Assert.Equal(49, Game.Player.Money);

        string seen = Frames("money 60", "E");
        // 60 minus the price of 50 leaves 10.
        Assert.Equal(10, Game.Player.Money);
        Assert.Contains("Sound: Hack_Success", seen);
        Assert.Contains("Ticker: Room purchased at Bed Motel", seen);
        Assert.Contains("Text message from Bed Motel, Booking Confirmation: ", seen);
        Assert.Contains("Your room number is #<b>~y~3</b>", seen);
        // After a room is rented, this desk no longer offers one.
        Assert.DoesNotContain("to rent a room", Frames(""));
    }

    [Fact]
    public void EntersTheRentedCellRoomAtItsDoor()
    {
        Start(Settings);
        RentAndEnterTheCellRoom();
        Assert.Equal("(151.46, -1007.47, -99.7)", Game.Player.Character.Position.ToString());
    }

    [Fact]
    public void SleepsInTheCellRoomOnceAStay()
    {
        Start(Settings);
        RentAndEnterTheCellRoom();
        Assert.Contains("Help: Press ~INPUT_CONTEXT~ to Sleep", Frames("time 10:00", CellBed));
        // The player walks to a spot by the bed before the clock moves.
        Assert.Contains("Player walks to (153.61, -1003.26, -99)", Frames("E"));
        Assert.Equal(TimeSpan.Zero, World.CurrentTimeOfDay);
        // A second visit to the bed in the same stay offers no sleep.
        Assert.DoesNotContain("to Sleep", Frames(CellBed));
    }

    [Fact]
    public void LeavesTheCellRoomByTheDoorTheyCameIn()
    {
        Start(Settings);
        // The player enters from 110.5, half a unit off the configured door at 110.
        Frames("goto 100.5,100,30", "E", "goto 110.5,100,30", "E", CellBed, "E");
        Frames(RoomEntrance, "E");
        Assert.Equal("(110.5, 100, 30)", Game.Player.Character.Position.ToString());
        // Entering again resets the sleep that was used on the earlier stay.
        Assert.Contains("to Sleep", Frames("E", CellBed));
    }

    [Fact]
    public void SleepsInARoomWithoutACellOnceARental()
    {
        Start(Settings);
        Frames("goto 200,200,30", "E", "time 20:00");
        // At the bed, motel 2 claims the tick from motel 3's desk beside it
        string seen = Frames("goto 210,200,30");
        Assert.Contains("Help: Press ~INPUT_CONTEXT~ to sleep.", seen);
        Assert.DoesNotContain("to rent a room", seen);

        Frames("E");
        // Sleeping from 20:00 ends at 06:00.
        Assert.Equal(TimeSpan.FromHours(6), World.CurrentTimeOfDay);
        // The rental ends with the sleep, so the desk offers a room again.
        Assert.Contains("to rent a room at the Bed Motel", Frames("goto 200,200,30"));

        // A bed sleep leaves the cell room's sleep as it was
        RentAndEnterTheCellRoom();
        Assert.Contains("to Sleep", Frames(CellBed));
    }
}
