// Stand-in for the Vintage Story game server and its modding API, written from AdminToolkit's calls; not the game.
using System.IO;

namespace Vintagestory.API.Config
{
    /// <summary>Chat group ids.</summary>
    public static class GlobalConstants
    {
        /// <summary>Every group.</summary>
        public const int AllChatGroups = -1;
        /// <summary>The general chat.</summary>
        public const int GeneralChatGroup = 0;
        /// <summary>Server information.</summary>
        public const int ServerInfoChatGroup = -2;
        /// <summary>The group the player has open.</summary>
        public const int CurrentChatGroup = -3;
    }

    /// <summary>Folders of the server's data folder.</summary>
    public static class GamePaths
    {
        /// <summary>The data folder, set when the server is made.</summary>
        public static string DataPath { get; set; }

        /// <summary>Mod settings files.</summary>
        public static string ModConfig
        {
            get { return Path.Combine(DataPath, "ModConfig"); }
        }

        /// <summary>World backups.</summary>
        public static string Backups
        {
            get { return Path.Combine(DataPath, "Backups"); }
        }

        /// <summary>World saves.</summary>
        public static string Saves
        {
            get { return Path.Combine(DataPath, "Saves"); }
        }
    }
}

namespace Vintagestory.API.Datastructures
{
    /// <summary>A bool handed by reference to event handlers.</summary>
    public class BoolRef
    {
        /// <summary>The value.</summary>
        public bool value;
    }
}
