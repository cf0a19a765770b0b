// Stand-in for the script host's GTA namespace and the game behind it: the Script base class that
// the host drives, the player, the clock and the map. Only the members that the script calls, and
// the least that the host's part needs. What a player would see goes to standard output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event EventHandler Aborted;

        // The host's part of one frame: E pressed in it or not, then Tick, then the frame ends
        public void RunFrame(bool pressE)
        {
            if (pressE)
            {
                Game.contextJustPressed = true;
                KeyDown?.Invoke(this, new KeyEventArgs(Keys.E));
                KeyUp?.Invoke(this, new KeyEventArgs(Keys.E));
            }
            Tick?.Invoke(this, EventArgs.Empty);
            Wait(0);
        }

        // Lets the game run on: the frame ends at once, not in real time
        public static void Wait(int ms)
        {
            Game.contextJustPressed = false;
            Game.Player.Character.Task.Arrive();
            World.ShowChangedBlips();
        }
    }

    public enum Control
    {
        Context
    }

    public static class Game
    {
        internal static bool contextJustPressed;

        public static Player Player { get; } = new Player();

        // True only in the frame in which the player pressed E
        public static bool IsControlJustPressed(Control control)
        {
            return control == Control.Context && contextJustPressed;
        }
    }

    public class Player
    {
        public int Money { get; set; }
        public Ped Character { get; } = new Ped();
    }

    public class Ped
    {
        public Ped()
        {
            Task = new TaskInvoker(this);
        }

        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public TaskInvoker Task { get; }
    }

    public enum AnimationFlags
    {
    }

    public class TaskInvoker
    {
        private readonly Ped ped;
        private Vector3? target;

        internal TaskInvoker(Ped ped)
        {
            this.ped = ped;
        }

        public void FollowNavMeshTo(Vector3 position)
        {
            Console.WriteLine($"Player walks to {position}");
            target = position;
        }

        public void TurnTo(Vector3 position)
        {
            Console.WriteLine($"Player turns to {position}");
        }

        public void PlayAnimation(string animDict, string animName, float blendInSpeed, int duration, AnimationFlags flags)
        {
            Console.WriteLine($"Player plays {animDict} {animName}");
        }

        public void ClearAll()
        {
            Console.WriteLine("Player's tasks cleared");
            target = null;
        }

        // A walk arrives at its target by the end of the frame
        internal void Arrive()
        {
            if (target.HasValue)
            {
                ped.Position = target.Value;
                target = null;
            }
        }
    }

    public enum BlipSprite
    {
    }

    public enum BlipColor
    {
    }

    public class Blip
    {
        internal string shown;
        private readonly Vector3 position;

        internal Blip(Vector3 position)
        {
            this.position = position;
        }

        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public bool IsShortRange { get; set; }
        public bool IsHiddenOnLegend { get; set; }
        public string Name { get; set; }

        // Takes the blip off the map
        public void Delete()
        {
            World.blips.Remove(this);
            Console.WriteLine($"Removed: {this}");
        }

        public override string ToString()
        {
            return $"Blip \"{Name}\" at {position}: sprite {(int)Sprite}, colour {(int)Color}, {(IsShortRange ? "short" : "long")} range, {(IsHiddenOnLegend ? "hidden from" : "on")} the legend";
        }
    }

    public enum MarkerType
    {
        VerticalCylinder
    }

    public static class World
    {
        internal static readonly List<Blip> blips = new List<Blip>();

        public static TimeSpan CurrentTimeOfDay { get; set; }

        public static Blip CreateBlip(Vector3 position)
        {
            Blip blip = new Blip(position);
            blips.Add(blip);
            return blip;
        }

        public static void DrawMarker(MarkerType type, Vector3 position, Vector3 direction, Vector3 rotation, Vector3 scale, Color color, bool bobUpDown, bool rotate, bool faceCamera, string textureDict, string textureName, bool drawOnEntities)
        {
            Console.WriteLine($"Marker: {type} at {position}, {color.Name}");
        }

        // The map as the frame ends: each blip that is new or changed since it was last shown
        internal static void ShowChangedBlips()
        {
            foreach (Blip blip in blips)
            {
                string seen = blip.ToString();
                if (seen != blip.shown)
                {
                    Console.WriteLine(seen);
                    blip.shown = seen;
                }
            }
        }
    }
}
