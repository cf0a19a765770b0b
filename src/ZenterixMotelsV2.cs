/*
 * Reads motel definitions from a config file, then runs a per-frame loop that lets the player rent
 * a room at a motel desk, sleep to move the clock forward and, for motels with a cell room, enter
 * and leave a shared interior through a door. Motels are numbered 1, 2, 3 in the file, and each
 * motel's keys are found by scanning every line again for that number. OnTick acts only on the
 * first motel whose desk, door or bed is in range. isInRoom and enteredFromDoorLocation carry
 * state from entering the room to leaving it. Markers in activeMarkers are drawn each tick when
 * ShowMarkers is on; blips are made once at load and deleted when the script is aborted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

public class ZenterixMotelsV2 : Script
{
    /// <summary>
    /// A relative path, so it is resolved against the process's current directory rather than this
    /// script's location.
    /// </summary>
    private string configFilePath = "scripts/ZenterixMotelsReduxConfig.ini";
    private List<Motel> motels = new List<Motel>();
    private List<Blip> motelBlips = new List<Blip>(); // Store blips
    private List<Vector3> activeMarkers = new List<Vector3>(); // Store marker locations
    private bool notificationShown = false; // Tracks if we've shown the notification
    private bool isInRoom = false;
    private bool PlayerHasSlept = false;
    private bool isNearBed = false;
    private bool hasSlept = false;
    private bool bedNotificationShown = false;
    private bool showMarkers = false;
    private bool showBlips = false;
    private bool markerRefresh = false;
    private float bedRadius = 2.0f;  // Radius to detect proximity to the bed
    private float exitRadius = 2.0f;  // Radius to exit the room
    /// <summary>
    /// The spawn point inside the shared interior. Every cell motel teleports here, and it is also
    /// the spot checked against exitRadius for leaving.
    /// </summary>
    private Vector3 roomLocation = new Vector3(151.46f, -1007.47f, -99.7f);
    /// <summary>
    /// The bed in the shared interior. Unlike a non-cell motel's BedCoords, it does not come from
    /// the config.
    /// </summary>
    private Vector3 cellBedLocation = new Vector3(154.9f, -1004.52f, -98.42f);
    private Vector3? currentTargetLocation = null;
    private Vector3? currentDoorLocation = null;
    /// <summary>
    /// Holds the player's position at the door on entry so the exit can return them there. It is
    /// null while the player is not in the room.
    /// </summary>
    private Vector3? enteredFromDoorLocation = null;

    public ZenterixMotelsV2()
    {
        // LoadConfig must run before InitializeMarkers, because markers are built from the motels
        // list. If the config is missing, the list stays empty and no markers are made.
        LoadConfig();
        InitializeMarkers();
        Tick += OnTick;
        KeyUp += OnKeyUp;
        KeyDown += OnKeyDown;
        Aborted += OnAborted;
    }

    // Load the configuration file
    private void LoadConfig()
    {
        if (!File.Exists(configFilePath))
        {
            GTA.UI.Notification.PostTicker("Config file not found!", true, true);
            return;
        }

        var lines = File.ReadAllLines(configFilePath);
        // Motels must be numbered consecutively from 1. The outer loop matches only the next
        // expected MotelName{n}, so if MotelName2 appears above MotelName1 in the file, only motel
        // 1 is loaded.
        int currentMotelIndex = 1;

        foreach (var line in lines)
        {
            // The match is case-sensitive, so "ShowMarkers=True" reads as false.
            if (line.StartsWith("ShowMarkers="))
            {
                showMarkers = line.Contains("true");
            }
            else if (line.StartsWith("ShowBlips="))
            {
                showBlips = line.Contains("true");
            }
            else if (line.StartsWith($"MotelName{currentMotelIndex}="))
            {
                // Only the text between the first and second '=' is kept, so a name containing '='
                // is cut short.
                string name = line.Split('=')[1].Trim();
                bool hasCell = false;
                Vector3 desk = new Vector3();
                Vector3 door = new Vector3();
                Vector3 bed = new Vector3();
                int room = 0;
                int price = 0;

                // The whole file is scanned again for each motel, so its keys may sit anywhere. A
                // repeated key takes its last value, and a missing key keeps its default: zero
                // vector, room 0 or price 0.
                foreach (var innerLine in lines)
                {
                    // The trailing '=' keeps "MotelCell1=" from matching "MotelCell10=".
                    if (innerLine.StartsWith($"MotelCell{currentMotelIndex}="))
                    {
                        hasCell = innerLine.Contains("true");
                    }
                    else if (innerLine.StartsWith($"MotelDesk{currentMotelIndex}="))
                    {
                        desk = ParseVector3(innerLine);
                    }
                    else if (innerLine.StartsWith($"MotelDoor{currentMotelIndex}="))
                    {
                        door = ParseVector3(innerLine);
                    }
                    else if (!hasCell && innerLine.StartsWith($"MotelBed{currentMotelIndex}="))
                    {
                        bed = ParseVector3(innerLine);
                    }
                    else if (innerLine.StartsWith($"MotelRoom{currentMotelIndex}="))
                    {
                        // int.Parse throws on a non-number, which stops LoadConfig partway and
                        // leaves only the motels added so far.
                        room = int.Parse(innerLine.Split('=')[1].Trim());
                    }
                    else if (innerLine.StartsWith($"MotelPrice{currentMotelIndex}="))
                    {
                        price = int.Parse(innerLine.Split('=')[1].Trim());
                    }
                }

                motels.Add(new Motel(name, room, price, hasCell, desk, door, bed));
                currentMotelIndex++;
            }
        }

        // Create blips after loading all motels, when ShowBlips is on
        if (showBlips)
        {
            // Each blip sits at its motel's desk, which is also where renting happens.
            foreach (var motel in motels)
            {
                Blip blip = World.CreateBlip(motel.DeskCoords);
                blip.Sprite = (BlipSprite)374; // Custom sprite
                blip.Color = (BlipColor)0; // Custom color
                blip.IsShortRange = true; // Makes the blip short-range
                blip.IsHiddenOnLegend = false;
                blip.Name = "Motel";
                motelBlips.Add(blip); // Store the blip
            }
        }

        GTA.UI.Notification.PostTicker($"~y~Zenterix's Motel Redux Loaded: ~w~ShowMarkers: {showMarkers}, ShowBlips: {showBlips}, Motels: {motels.Count}", true, true);
    }

    // Tick event to check if player is near a motel
    private void OnTick(object sender, EventArgs e)
    {
        Vector3 playerPos = Game.Player.Character.Position;
        bool isNearMotel = false;
        
        // Check if player is near any motel
        foreach (var motel in motels)
        {
            // The desk is tested before the door and bed. The break statements below mean only the
            // first motel found in range is handled each tick.
            if (Vector3.Distance(playerPos, motel.DeskCoords) <= 1.0f)
            {
                isNearMotel = true;

                if (!motel.HasPurchasedRoom)
                {
                    DrawHelpText($"Press ~INPUT_CONTEXT~ to rent a room at the {motel.Name} for $<b>~g~{motel.Price}</b>~w~.");
                }

                // The player can buy only with at least the price in cash. With 100 in cash and a
                // price of 100, the room is bought and 0 is left.
                if (Game.IsControlJustPressed(GTA.Control.Context) && !motel.HasPurchasedRoom && Game.Player.Money >= motel.Price)
                {
                    motel.HasPurchasedRoom = true;
                    Game.Player.Money -= motel.Price;
                    
                    // Sound effect
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Success", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS");

                    
                    // UI message that appears under map
                    GTA.UI.Notification.PostTicker("Room purchased at " + motel.Name, true);
                    
                    // Text message sent to the player
                    DisplayCustomNotification(
                        (GTA.UI.NotificationIcon)24,
                        motel.Name ?? "", // Caller Name
                        "Booking Confirmation", // Subject
                        $"Hello Sir, Welcome to <b>{motel.Name}</b>! Your room number is #<b>~y~{motel.Room}</b>~w~. <br><br>Enjoy your stay!", 
                        true, 
                        true);

                    if (motel.HasCell)
                    {
                        // The marker list changes from the desk position to the door position once a
                        // cell room is bought. A room without a cell has no door to mark.
                        UpdateMarkers(motel.DeskCoords, motel.DoorCoords);
                    }
                }

                else if (Game.IsControlJustPressed(GTA.Control.Context) && !motel.HasPurchasedRoom && Game.Player.Money < motel.Price)
                {
                    // The third argument differs from the purchase ticker above.
                    GTA.UI.Notification.PostTicker("You do not have enough money for a room here!", true, false);
                }
                break;
            }
            else if (motel.HasCell && motel.HasPurchasedRoom && Vector3.Distance(playerPos, motel.DoorCoords) <= 1.0f)
            {
                isNearMotel = true;
                DrawHelpText("Press ~INPUT_CONTEXT~ to enter room.");

                if (Game.IsControlJustPressed(GTA.Control.Context))
                {
                    // EnterCellRoom waits for its fade-out, so this tick stays blocked until the
                    // teleport is done.
                    EnterCellRoom();
                }
                break;
            }
            else if (!motel.HasCell && motel.HasPurchasedRoom && Vector3.Distance(playerPos, motel.BedCoords) <= bedRadius)
            {
                isNearMotel = true;
                DrawHelpText("Press ~INPUT_CONTEXT~ to sleep.");

                if (Game.IsControlJustPressed(GTA.Control.Context))
                {
                    // A non-cell motel's bed is in the open world. Sleeping there clears
                    // HasPurchasedRoom, so the room has to be rented again.
                    MLOSleepAnimation(motel.BedCoords,motel);
                }
                break;
            }
        }

        if (!isNearMotel)
        {
            notificationShown = false;
        }

        // Check proximity to bed
        if (isInRoom)
        {
            // Check if near the bed
            float distanceToBed = Vector3.Distance(playerPos, cellBedLocation);
            // hasSlept blocks a second sleep until the player leaves the room, which resets it.
            if (distanceToBed < bedRadius && !hasSlept)
            {
                isNearBed = true;
                DrawHelpText("Press ~INPUT_CONTEXT~ to Sleep");

                // If the player presses the sleep button
                if (Game.IsControlJustPressed(GTA.Control.Context))
                {
                    CellSleepAnimation();
                }
            }
            else
            {
                isNearBed = false;
                if (bedNotificationShown)
                {
                    bedNotificationShown = false;
                }
            }

            // Check if near the room entrance to exit
            float distanceToRoom = Vector3.Distance(playerPos, roomLocation);
            if (distanceToRoom < exitRadius)
            {
                isInRoom = true;
                DrawHelpText("Press ~INPUT_CONTEXT~ to Exit Room");
                if (Game.IsControlJustPressed(GTA.Control.Context))
                {
                    // FadeScreenOut blocks for the full fade, so the teleport below happens while the
                    // screen is black.
                    FadeScreenOut(2000);
                    // Relies on EnterCellRoom having set this before it set isInRoom to true.
                    Game.Player.Character.Position = enteredFromDoorLocation.Value;
                    isInRoom = false;
                    enteredFromDoorLocation = null;
                    // Keeps the screen black a little longer after the teleport before fading back
                    // in.
                    Wait(1000);
                    FadeScreenIn(2000);
                    hasSlept = false; // Reset sleep status when exiting
                }
            }
        }
        if (showMarkers)
        {
            // While UpdateMarkers is changing the list and waiting, drawing is skipped for those
            // ticks.
            if(!markerRefresh)
            {
                DrawMarkers();
            }
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.E)
        {
        }
        if(e.KeyCode == Keys.X)
        {
        }
        if (e.KeyCode == Keys.B)
        {
        }
    }

    private void OnKeyUp(object sender, KeyEventArgs e)
    {
    }

    // The blips stay on the map after the script stops, so they are deleted here or a reload
    // would add them twice
    private void OnAborted(object sender, EventArgs e)
    {
        foreach (var blip in motelBlips)
        {
            blip.Delete();
        }
    }

    // Helper: Parse Vector3 from line
    private Vector3 ParseVector3(string line)
    {
        // A coordinate line must read "Key=x,y,z". float.Parse uses the invariant culture and throws
        // on fewer than three parts or on bad numbers.
        var parts = line.Split('=')[1].Trim().Split(',');
        return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
    }

    // Helper: Draw help text
    private void DrawHelpText(string text)
    {
        // OnTick calls this every tick while the player is in range, so the prompt stays up only
        // while the player stays there.
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, false, true, 2000);
    }

    // Helper function to fade the screen out
    private void FadeScreenOut(int duration)
    {
        // The wait means callers go on with a fully black screen. FadeScreenIn does not wait, so
        // code after it runs while the screen brightens.
        Function.Call(Hash.DO_SCREEN_FADE_OUT, duration);
        Wait(duration);
    }

    // Helper function to fade the screen back in
    private void FadeScreenIn(int duration)
    {
        Function.Call(Hash.DO_SCREEN_FADE_IN, duration);
    }

    // Enter the cell room
    private void EnterCellRoom()
    {
        
        FadeScreenOut(2000);
        // Recorded before the teleport so that leaving the room puts the player back at this door.
        enteredFromDoorLocation = Game.Player.Character.Position;
        
        Game.Player.Character.Position = roomLocation;

        Game.Player.Character.Heading = 4.82f;
        isInRoom = true;
        FadeScreenIn(3000);
    }

    // Sleep
    private void SleepInBed()
    {
        FadeScreenOut(2000);

        // The player wakes at 00:00 when sleeping from 06:00 to 16:59, and at 06:00 otherwise. At
        // hour 14: (0 + 24 - 14) % 24 = 10 hours. At hour 22: (6 + 24 - 22) % 24 = 8. At hour 3:
        // 27 % 24 = 3. Minutes are ignored.
        int currentHour = World.CurrentTimeOfDay.Hours;
        int wakeUpHour;

        if (currentHour >= 6 && currentHour < 17)
        {
            wakeUpHour = 0;
        }
        else
        {
            wakeUpHour = 6;
        }

        int hoursToAdvance = (wakeUpHour + 24 - currentHour) % 24;

        Function.Call(Hash.ADD_TO_CLOCK_TIME, hoursToAdvance, 0, 0);

        PlayerHasSlept = true;

        FadeScreenIn(2000);
    }

    private void CellSleepAnimation()
    {
        string animDict = "anim@mp_bedmid@left_var_04";
        string animClip = "f_getin_l_bighouse";

        // The dictionary is requested once and checked after 500 ms. If it has not loaded by then,
        // the sleep is dropped with a ticker message.
        Function.Call(Hash.REQUEST_ANIM_DICT, animDict);
        Wait(500);

        bool isLoaded = Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict);
        if (!isLoaded)
        {
            GTA.UI.Notification.PostTicker("Animation dictionary failed to load: " + animDict, true, true);
            return;
        }

        // A fixed standing spot beside cellBedLocation, paired with the heading below so the
        // get-in animation lines up with the bed.
        Vector3 walkToCoords = new Vector3(153.61f, -1003.26f, -99.00f);
        float facingDirection = 227.8f;

        Game.Player.Character.Task.FollowNavMeshTo(walkToCoords);

        // Polls every 500 ms and blocks the script until the character is within 0.3 units of the
        // spot.
        while (Vector3.Distance(Game.Player.Character.Position, walkToCoords) > 0.3f)
        {
            Wait(500);
        }

        Game.Player.Character.Heading = facingDirection;

        Game.Player.Character.Task.ClearAll();

        Game.Player.Character.Task.PlayAnimation(animDict, animClip, 8.0f, -1, (AnimationFlags)512);
        Wait(5000);

        // The clock is moved forward between the get-in and get-out animations, while SleepInBed
        // has the screen faded out.
        SleepInBed();

        Game.Player.Character.Task.PlayAnimation(animDict, "f_getout_l_bighouse", 8.0f, -1, (AnimationFlags)512);
        Wait(5000);

        Game.Player.Character.Task.ClearAll();

        // Set only after the full sequence. The early return on a failed animation load leaves it
        // false.
        hasSlept = true;
    }
    private void MLOSleepAnimation(Vector3 bedCoords, Motel motel)
    {
        string animDict = "anim@mp_bedmid@left_var_04";
        string animClip = "f_getin_l_bighouse";

        Function.Call(Hash.REQUEST_ANIM_DICT, animDict);
        Wait(500);

        bool isLoaded = Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict);
        if (!isLoaded)
        {
            GTA.UI.Notification.PostTicker("Animation dictionary failed to load: " + animDict, true, true);
            return;
        }

        // Turns toward the bed instead of walking to it. The player is already within bedRadius
        // when this is called.
        Game.Player.Character.Task.TurnTo(bedCoords);
        Wait(1000);

        Game.Player.Character.Task.ClearAll();

        Game.Player.Character.Task.PlayAnimation(animDict, animClip, 8.0f, -1, (AnimationFlags)512);
        Wait(5000);

        SleepInBed();
        animClip = "f_getout_l_bighouse";

        Game.Player.Character.Task.PlayAnimation(animDict, animClip, 8.0f, -1, (AnimationFlags)512);
        Wait(5000);

        Game.Player.Character.Task.ClearAll();

        motel.HasPurchasedRoom = false;
    }

    private void DrawMarkers()
    {
        MarkerType markerType = MarkerType.VerticalCylinder;
        Vector3 direction = Vector3.Zero;
        Vector3 rotation = Vector3.Zero;
        Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
        Color color = Color.Red;
        bool bobUpDown = false;
        bool rotate = true;
        bool faceCamera = false;
        string dict = null;
        string texture = null;
        bool drawOnEnts = false;

        Vector3 playerPos = Game.Player.Character.Position;
        // Only markers within 50 units are drawn, which limits the draw calls made each tick.
        float maxDistance = 50.0f;

        foreach (var markerLocation in activeMarkers)
        {
            float distance = Vector3.Distance(playerPos, markerLocation);
            if (distance <= maxDistance)
            {
                // DrawMarker draws for the current frame only, which is why OnTick calls this
                // every tick.
                World.DrawMarker(markerType, markerLocation, direction, rotation, scale, color, bobUpDown, rotate, faceCamera, dict, texture, drawOnEnts);
            }
        }
    }

    // Function to update markers
    private void UpdateMarkers(Vector3 oldLocation, Vector3 newLocation)
    {
        // Markers sit 1.0 below the given point, so a door at Z 30.0 gets a marker at 29.0.
        Vector3 doorMarker = new Vector3(newLocation.X, newLocation.Y, newLocation.Z - 1.0f);
        markerRefresh = true;
        // Remove the old marker for the desk
        activeMarkers.Remove(new Vector3(oldLocation.X, oldLocation.Y, oldLocation.Z - 1.0f));

        // Add the new marker for the door
        activeMarkers.Add(doorMarker);

        // The pause gives OnTick ticks in which markerRefresh is true and drawing is skipped.
        Wait(100);
        markerRefresh = false;
    }

    // Function to initialize markers
    private void InitializeMarkers()
    {
        activeMarkers.Clear(); // Clear any existing markers

        // Every motel starts with a desk marker. Later only cell motels, once rented, swap theirs
        // for a door marker.
        foreach (var motel in motels)
        {
            // Always show desk marker
            
            Vector3 deskMarker = new Vector3(motel.DeskCoords.X, motel.DeskCoords.Y, motel.DeskCoords.Z - 1.0f);
            activeMarkers.Add(deskMarker);
        }
    }

    /// <summary>
    /// Holds one motel's config values. HasPurchasedRoom is the only state that changes at runtime:
    /// OnTick sets it on purchase, and MLOSleepAnimation clears it.
    /// </summary>
    private class Motel
    {
        public string Name { get; private set; }
        public int Room { get; private set; }
        public int Price { get; private set; }
        public bool HasCell { get; private set; }
        public Vector3 DeskCoords { get; private set; }
        public Vector3 DoorCoords { get; set; }
        public Vector3 BedCoords { get; private set; }
        public bool HasPurchasedRoom { get; set; }

        public Motel(string name, int room, int price, bool hasCell, Vector3 desk, Vector3 door, Vector3 bed)
        {
            Name = name;
            Room = room;
            Price = price;
            HasCell = hasCell;
            DeskCoords = desk;
            DoorCoords = door;
            BedCoords = bed;
            HasPurchasedRoom = false;
        }
    }
    /// <summary>
    /// Passes the arguments straight to Notification.Show. The fade-in and blink flags default to
    /// false.
    /// </summary>
    private void DisplayCustomNotification(GTA.UI.NotificationIcon icon, string sender, string subject, string message, bool fadeIn = false, bool blinking = false)
    {
        GTA.UI.Notification.Show(icon, sender, subject, message, fadeIn, blinking);
    }
}
