// Stand-in for the Vintage Story game server and its modding API, written from AdminToolkit's calls; not the game.
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
    /// <summary>The side of the game a mod is loaded into.</summary>
    public enum EnumAppSide
    {
        Server,
        Client
    }

    /// <summary>Helpers on <see cref="EnumAppSide"/>.</summary>
    public static class EnumAppSideExtensions
    {
        /// <summary>True for the server side.</summary>
        public static bool IsServer(this EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }
    }

    /// <summary>Kinds of chat message.</summary>
    public enum EnumChatType
    {
        CommandSuccess,
        CommandError,
        OwnMessage,
        OthersMessage,
        Notification,
        AllGroups
    }

    /// <summary>Connection state of a player.</summary>
    public enum EnumClientState
    {
        Offline,
        Playing
    }

    /// <summary>Writes the server's log.</summary>
    public interface ILogger
    {
        /// <summary>Logs a notification.</summary>
        void Notification(string format, params object[] args);
        /// <summary>Logs a warning.</summary>
        void Warning(string format, params object[] args);
        /// <summary>Logs an error.</summary>
        void Error(string format, params object[] args);
        /// <summary>Logs a debug line.</summary>
        void Debug(string format, params object[] args);
        /// <summary>Logs a verbose debug line.</summary>
        void VerboseDebug(string format, params object[] args);
        /// <summary>Logs an event.</summary>
        void Event(string format, params object[] args);
    }

    /// <summary>Common part of the game's API.</summary>
    public interface ICoreAPI
    {
        /// <summary>Objects kept by name while the game runs.</summary>
        Dictionary<string, object> ObjectCache { get; }
        /// <summary>Reads a mod's settings file from ModConfig/, or null when it is missing.</summary>
        T LoadModConfig<T>(string filename);
        /// <summary>Writes a mod's settings file into ModConfig/.</summary>
        void StoreModConfig<T>(T config, string filename);
        /// <summary>Makes (if needed) a folder in the data folder and returns its path.</summary>
        string GetOrCreateDataPath(string foldername);
    }

    /// <summary>What the loader knows of a mod.</summary>
    public class Mod
    {
        /// <summary>The mod's logger.</summary>
        public ILogger Logger { get; set; }
    }

    /// <summary>Base of a code mod's systems; the game makes one and starts it.</summary>
    public abstract class ModSystem
    {
        /// <summary>The mod this system belongs to, set by the loader.</summary>
        public Mod Mod { get; set; }

        /// <summary>Whether to load on the given side.</summary>
        public virtual bool ShouldLoad(EnumAppSide forSide)
        {
            return true;
        }

        /// <summary>Called on the server side at start.</summary>
        public virtual void StartServerSide(ICoreServerAPI api)
        {
        }
    }

    /// <summary>The words that follow a chat command.</summary>
    public class CmdArgs
    {
        private readonly List<string> words;

        /// <summary>Arguments from words.</summary>
        public CmdArgs(params string[] words)
        {
            this.words = new List<string>(words);
        }

        /// <summary>How many words are left.</summary>
        public int Length
        {
            get { return words.Count; }
        }

        /// <summary>Takes the next word, or null when none is left.</summary>
        public string PopWord()
        {
            if (words.Count == 0)
                return null;
            string word = words[0];
            words.RemoveAt(0);
            return word;
        }

        /// <summary>Takes the next word as a whole number, or null when it is none.</summary>
        public int? PopInt()
        {
            int value;
            if (int.TryParse(PopWord(), out value))
                return value;
            return null;
        }
    }
}
