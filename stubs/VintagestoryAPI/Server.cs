// Stand-in for the Vintage Story game server and its modding API, written from AdminToolkit's calls; not the game.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Server
{
    /// <summary>Phases the server runs through.</summary>
    public enum EnumServerRunPhase
    {
        RunGame,
        Shutdown
    }

    /// <summary>Privilege codes.</summary>
    public static class Privilege
    {
        public const string buildblockseverywhere = "buildblockseverywhere";
        public const string useblockseverywhere = "useblockseverywhere";
        public const string gamemode = "gamemode";
        public const string pickingrange = "pickingrange";
        public const string kick = "kick";
        public const string ban = "ban";
        public const string whitelist = "whitelist";
        public const string setwelcome = "setwelcome";
        public const string announce = "announce";
        public const string readlists = "readlists";
        public const string give = "give";
        public const string setspawn = "setspawn";
        public const string controlserver = "controlserver";
        public const string tp = "tp";
        public const string time = "time";
        public const string grantrevoke = "grantrevoke";
        public const string root = "root";
        public const string commandplayer = "commandplayer";

        /// <summary>Every privilege code.</summary>
        public static string[] AllCodes()
        {
            return typeof(Privilege).GetFields().Select(field => (string)field.GetValue(null)).ToArray();
        }
    }

    /// <summary>A role players are given.</summary>
    public interface IPlayerRole
    {
        /// <summary>Role code.</summary>
        string Code { get; }
        /// <summary>Display name.</summary>
        string Name { get; }
        /// <summary>Display colour.</summary>
        Color Color { get; }
        /// <summary>Privilege codes the role holds.</summary>
        string[] Privileges { get; }
    }

    /// <summary>A role, as the server is given it.</summary>
    public class PlayerRole : IPlayerRole
    {
        /// <summary>Role code.</summary>
        public string Code { get; set; }
        /// <summary>Display name.</summary>
        public string Name { get; set; }
        /// <summary>Display colour.</summary>
        public Color Color { get; set; }
        /// <summary>Privilege codes the role holds.</summary>
        public string[] Privileges { get; set; } = new string[0];
    }

    /// <summary>What the server keeps of a player.</summary>
    public class ServerPlayerData
    {
        /// <summary>Data that mods keep for the player.</summary>
        public Dictionary<string, string> CustomPlayerData { get; } = new Dictionary<string, string>();
    }

    /// <summary>A player on the server.</summary>
    public interface IServerPlayer
    {
        /// <summary>The player's role.</summary>
        IPlayerRole Role { get; }
        /// <summary>The player's name.</summary>
        string PlayerName { get; }
        /// <summary>The player's unique id.</summary>
        string PlayerUID { get; }
        /// <summary>Whether the player is online.</summary>
        EnumClientState ConnectionState { get; }
        /// <summary>What the server keeps of the player.</summary>
        ServerPlayerData ServerData { get; }
        /// <summary>Sends the player a chat message.</summary>
        void SendMessage(int groupId, string message, EnumChatType chatType);
    }

    /// <summary>Handles a chat command.</summary>
    public delegate void ServerChatCommandDelegate(IServerPlayer player, int groupId, CmdArgs args);

    /// <summary>Handles a player event.</summary>
    public delegate void PlayerDelegate(IServerPlayer byPlayer);

    /// <summary>Handles a chat line; returns the message to pass on.</summary>
    public delegate string PlayerChatDelegate(IServerPlayer byPlayer, int channelId, string message, BoolRef consumed);

    /// <summary>A chat command.</summary>
    public class ServerChatCommand
    {
        /// <summary>The word after the slash.</summary>
        public string Command;
        /// <summary>What it does.</summary>
        public string Description;
        /// <summary>Its arguments.</summary>
        public string Syntax;
        /// <summary>Privilege needed to run it, or null.</summary>
        public string RequiredPrivilege;
        /// <summary>What runs it.</summary>
        public ServerChatCommandDelegate handler;
    }

    /// <summary>Server settings.</summary>
    public interface IServerConfig
    {
        /// <summary>Roles players can have.</summary>
        List<IPlayerRole> Roles { get; }
    }

    /// <summary>The server itself.</summary>
    public interface IServerAPI
    {
        /// <summary>Every player that joined, online or not.</summary>
        IServerPlayer[] Players { get; }
        /// <summary>Server settings.</summary>
        IServerConfig Config { get; }
        /// <summary>Seconds on the server clock.</summary>
        int ServerUptimeSeconds { get; }
        /// <summary>Logs a notification.</summary>
        void LogNotification(string message);
    }

    /// <summary>Server events and timers.</summary>
    public interface IServerEventAPI
    {
        /// <summary>A player joined.</summary>
        event PlayerDelegate PlayerJoin;
        /// <summary>A player typed a chat line.</summary>
        event PlayerChatDelegate PlayerChat;
        /// <summary>Runs the action when the server enters the phase.</summary>
        void ServerRunPhase(EnumServerRunPhase runPhase, Action action);
        /// <summary>Runs the handler once after the delay; returns its non-zero id.</summary>
        long RegisterCallback(Action<float> handler, int millisecondDelay);
        /// <summary>Drops a callback.</summary>
        void UnregisterCallback(long listenerId);
    }

    /// <summary>Player roles.</summary>
    public interface IPermissionManager
    {
        /// <summary>Gives the player the role of that code.</summary>
        void SetRole(IServerPlayer player, string roleCode);
    }

    /// <summary>The world save.</summary>
    public interface IWorldManagerAPI
    {
        /// <summary>Path of the world save.</summary>
        string CurrentWorldName { get; }
    }

    /// <summary>The server's world.</summary>
    public interface IServerWorldAccessor
    {
        /// <summary>The server's logger.</summary>
        ILogger Logger { get; }
    }

    /// <summary>The API the server hands to server-side mods.</summary>
    public interface ICoreServerAPI : ICoreAPI
    {
        /// <summary>The server.</summary>
        IServerAPI Server { get; }
        /// <summary>The world.</summary>
        IServerWorldAccessor World { get; }
        /// <summary>Events and timers.</summary>
        IServerEventAPI Event { get; }
        /// <summary>Player roles.</summary>
        IPermissionManager Permissions { get; }
        /// <summary>The world save.</summary>
        IWorldManagerAPI WorldManager { get; }
        /// <summary>Adds a chat command.</summary>
        void RegisterCommand(ServerChatCommand command);
        /// <summary>Sends a message to the online players of a group.</summary>
        void SendMessageToGroup(int groupId, string message, EnumChatType chatType);
        /// <summary>Sends a message to every online player.</summary>
        void BroadcastMessageToAllGroups(string message, EnumChatType chatType);
    }
}
