// Stand-in for the script host's GTA.Native namespace: the game's native functions that the script
// calls, each doing its part of the game plainly.
using System;
using System.Collections.Generic;
using System.Text;

namespace GTA.Native
{
    public enum Hash
    {
        BEGIN_TEXT_COMMAND_DISPLAY_HELP,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        END_TEXT_COMMAND_DISPLAY_HELP,
        PLAY_SOUND_FRONTEND,
        DO_SCREEN_FADE_OUT,
        DO_SCREEN_FADE_IN,
        ADD_TO_CLOCK_TIME,
        REQUEST_ANIM_DICT,
        HAS_ANIM_DICT_LOADED
    }

    public static class Function
    {
        private static readonly StringBuilder helpText = new StringBuilder();
        private static readonly HashSet<string> requestedAnimDicts = new HashSet<string>();

        public static void Call(Hash hash, params object[] arguments)
        {
            Run(hash, arguments);
        }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            return (T)Run(hash, arguments);
        }

        private static object Run(Hash hash, object[] arguments)
        {
            switch (hash)
            {
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                    helpText.Clear();
                    break;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    helpText.Append(arguments[0]);
                    break;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                    Console.WriteLine($"Help: {helpText}");
                    break;
                case Hash.PLAY_SOUND_FRONTEND:
                    Console.WriteLine($"Sound: {arguments[1]} from {arguments[2]}");
                    break;
                case Hash.DO_SCREEN_FADE_OUT:
                    Console.WriteLine($"Screen fades out in {arguments[0]} ms");
                    break;
                case Hash.DO_SCREEN_FADE_IN:
                    Console.WriteLine($"Screen fades in in {arguments[0]} ms");
                    break;
                case Hash.ADD_TO_CLOCK_TIME:
                    TimeSpan time = World.CurrentTimeOfDay + new TimeSpan((int)arguments[0], (int)arguments[1], (int)arguments[2]);
                    World.CurrentTimeOfDay = TimeSpan.FromTicks(time.Ticks % TimeSpan.TicksPerDay);
                    break;
                case Hash.REQUEST_ANIM_DICT:
                    requestedAnimDicts.Add((string)arguments[0]);
                    break;
                // In this stub a dictionary counts as loaded as soon as it has been requested,
                // even in the same frame, whereas the game streams it in and reports false until
                // that finishes.
                case Hash.HAS_ANIM_DICT_LOADED:
                    return requestedAnimDicts.Contains((string)arguments[0]);
            }
            return null;
        }
    }
}
