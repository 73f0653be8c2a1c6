// Stand-in for the Vintage Story game server and its modding API, written from AdminToolkit's calls; not the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace Vintagestory.Server
{
    /// <summary>
    /// The server: its data folder, roles, players, chat commands, run phases and a clock that the driver moves on.
    /// It is its own API, world, event bus, permission and world manager.
    /// </summary>
    public class ServerMain : ICoreServerAPI, IServerAPI, IServerConfig, IServerEventAPI, IPermissionManager, IWorldManagerAPI, IServerWorldAccessor
    {
        private readonly Dictionary<string, ServerChatCommand> commands = new Dictionary<string, ServerChatCommand>();
        private readonly List<ServerPlayer> players = new List<ServerPlayer>();
        private readonly Dictionary<EnumServerRunPhase, Action> runPhaseActions = new Dictionary<EnumServerRunPhase, Action>();
        private readonly Dictionary<long, (double Due, double Registered, Action<float> Handler)> callbacks = new Dictionary<long, (double, double, Action<float>)>();
        private readonly DateTime startTime = DateTime.Now;
        private long lastCallbackId;
        private double clockSeconds;

        /// <summary>Makes the server on a data folder with the roles players can have; the world save is made empty when missing.</summary>
        public ServerMain(string dataPath, params IPlayerRole[] roles)
        {
            GamePaths.DataPath = Path.GetFullPath(dataPath);
            Roles = roles.ToList();
            CurrentWorldName = Path.Combine(GamePaths.Saves, "default.vcdbs");
            Directory.CreateDirectory(GamePaths.Saves);
            if (!File.Exists(CurrentWorldName))
                File.WriteAllBytes(CurrentWorldName, new byte[0]);
            RegisterCommand(new ServerChatCommand { Command = "genbackup", RequiredPrivilege = Privilege.controlserver, handler = GenerateBackup });
        }

        /// <summary>Raised for each message that reaches an online player.</summary>
        public event Action<IServerPlayer, string> MessageDelivered;
        /// <summary>A player joined.</summary>
        public event PlayerDelegate PlayerJoin;
        /// <summary>A player typed a chat line.</summary>
        public event PlayerChatDelegate PlayerChat;

        /// <summary>Objects kept by name while the server runs.</summary>
        public Dictionary<string, object> ObjectCache { get; } = new Dictionary<string, object>();
        /// <summary>Roles players can have.</summary>
        public List<IPlayerRole> Roles { get; }
        /// <summary>Path of the world save.</summary>
        public string CurrentWorldName { get; }
        /// <summary>The server's logger.</summary>
        public ILogger Logger { get; } = new ConsoleLogger();
        /// <summary>Every player that joined, online or not.</summary>
        public IServerPlayer[] Players
        {
            get { return players.ToArray(); }
        }
        /// <summary>Seconds on the server clock.</summary>
        public int ServerUptimeSeconds
        {
            get { return (int)clockSeconds; }
        }
        /// <summary>The server.</summary>
        public IServerAPI Server
        {
            get { return this; }
        }
        /// <summary>Server settings.</summary>
        public IServerConfig Config
        {
            get { return this; }
        }
        /// <summary>The world.</summary>
        public IServerWorldAccessor World
        {
            get { return this; }
        }
        /// <summary>Events and timers.</summary>
        public IServerEventAPI Event
        {
            get { return this; }
        }
        /// <summary>Player roles.</summary>
        public IPermissionManager Permissions
        {
            get { return this; }
        }
        /// <summary>The world save.</summary>
        public IWorldManagerAPI WorldManager
        {
            get { return this; }
        }
        /// <summary>Runs chat commands.</summary>
        public ServerMain EventManager
        {
            get { return this; }
        }

        /// <summary>Reads ModConfig/filename as JSON, or null when it is missing.</summary>
        public T LoadModConfig<T>(string filename)
        {
            string path = Path.Combine(GamePaths.ModConfig, filename);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        /// <summary>Writes ModConfig/filename as JSON.</summary>
        public void StoreModConfig<T>(T config, string filename)
        {
            Directory.CreateDirectory(GamePaths.ModConfig);
            File.WriteAllText(Path.Combine(GamePaths.ModConfig, filename), JsonConvert.SerializeObject(config, Formatting.Indented));
        }

        /// <summary>Makes (if needed) a folder in the data folder and returns its path.</summary>
        public string GetOrCreateDataPath(string foldername)
        {
            return Directory.CreateDirectory(Path.Combine(GamePaths.DataPath, foldername)).FullName;
        }

        /// <summary>Adds a chat command.</summary>
        public void RegisterCommand(ServerChatCommand command)
        {
            commands[command.Command] = command;
        }

        /// <summary>Sends a message to the online players of a group.</summary>
        public void SendMessageToGroup(int groupId, string message, EnumChatType chatType)
        {
            foreach (ServerPlayer player in players)
                player.SendMessage(groupId, message, chatType);
        }

        /// <summary>Sends a message to every online player.</summary>
        public void BroadcastMessageToAllGroups(string message, EnumChatType chatType)
        {
            SendMessageToGroup(GlobalConstants.AllChatGroups, message, chatType);
        }

        /// <summary>Logs a notification.</summary>
        public void LogNotification(string message)
        {
            Logger.Notification("{0}", message);
        }

        /// <summary>Runs the action when the server enters the phase.</summary>
        public void ServerRunPhase(EnumServerRunPhase runPhase, Action action)
        {
            Action actions;
            runPhaseActions.TryGetValue(runPhase, out actions);
            runPhaseActions[runPhase] = actions + action;
        }

        /// <summary>Enters a phase, running its actions.</summary>
        public void EnterRunPhase(EnumServerRunPhase runPhase)
        {
            Action actions;
            if (runPhaseActions.TryGetValue(runPhase, out actions))
                actions();
        }

        /// <summary>Runs the handler once when the server clock has moved on by the delay; returns its id.</summary>
        public long RegisterCallback(Action<float> handler, int millisecondDelay)
        {
            callbacks[++lastCallbackId] = (clockSeconds + millisecondDelay / 1000.0, clockSeconds, handler);
            return lastCallbackId;
        }

        /// <summary>Drops a callback.</summary>
        public void UnregisterCallback(long listenerId)
        {
            callbacks.Remove(listenerId);
        }

        /// <summary>Moves the server clock on, running each callback that falls due, in order, once.</summary>
        public void Wait(TimeSpan span)
        {
            double until = clockSeconds + span.TotalSeconds;
            long id;
            while ((id = callbacks.Where(cb => cb.Value.Due <= until).OrderBy(cb => cb.Value.Due).Select(cb => cb.Key).FirstOrDefault()) != 0)
            {
                var callback = callbacks[id];
                callbacks.Remove(id);
                clockSeconds = callback.Due;
                callback.Handler((float)(callback.Due - callback.Registered));
            }
            clockSeconds = until;
        }

        /// <summary>Gives the player the role of that code.</summary>
        public void SetRole(IServerPlayer player, string roleCode)
        {
            ((ServerPlayer)player).Role = Roles.Find(role => role.Code == roleCode);
        }

        /// <summary>A player joins: new ones with the role of that code, known ones with the role they have.</summary>
        public ServerPlayer Join(string playerName, string roleCode)
        {
            ServerPlayer player = players.Find(pl => pl.PlayerName == playerName);
            if (player == null)
            {
                player = new ServerPlayer(this, playerName, Roles.Find(role => role.Code == roleCode));
                players.Add(player);
            }
            player.ConnectionState = EnumClientState.Playing;
            PlayerJoin?.Invoke(player);
            return player;
        }

        /// <summary>A player leaves; the server keeps the player, offline.</summary>
        public void Leave(string playerName)
        {
            players.Find(pl => pl.PlayerName == playerName).ConnectionState = EnumClientState.Offline;
        }

        /// <summary>A player types a line: a /command, or chat that goes through the PlayerChat handlers to every online player.</summary>
        public void Type(string playerName, string line)
        {
            ServerPlayer player = players.Find(pl => pl.PlayerName == playerName);
            if (line.StartsWith("/"))
            {
                string[] words = line.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                TriggerChatCommand(player, GlobalConstants.GeneralChatGroup, words[0], new CmdArgs(words.Skip(1).ToArray()));
                return;
            }
            BoolRef consumed = new BoolRef();
            string message = line;
            foreach (PlayerChatDelegate handler in PlayerChat?.GetInvocationList() ?? new Delegate[0])
                message = handler(player, GlobalConstants.GeneralChatGroup, message, consumed);
            if (!consumed.value)
                SendMessageToGroup(GlobalConstants.GeneralChatGroup, String.Format("{0}: {1}", playerName, message), EnumChatType.OthersMessage);
        }

        /// <summary>Runs a chat command as the player, if it exists and the player's role holds its privilege.</summary>
        public void TriggerChatCommand(IServerPlayer player, int groupId, string command, CmdArgs args)
        {
            ServerChatCommand chatCommand;
            if (!commands.TryGetValue(command, out chatCommand))
                player.SendMessage(groupId, "Unknown command: /" + command, EnumChatType.CommandError);
            else if (chatCommand.RequiredPrivilege != null && !player.Role.Privileges.Contains(chatCommand.RequiredPrivilege))
                player.SendMessage(groupId, "You lack the privilege for /" + command, EnumChatType.CommandError);
            else
                chatCommand.handler(player, groupId, args);
        }

        internal void Deliver(IServerPlayer player, string message)
        {
            MessageDelivered?.Invoke(player, message);
        }

        private void GenerateBackup(IServerPlayer player, int groupId, CmdArgs args)
        {
            string backupName = String.Format("{0}-{1:yyyy-MM-dd_HH-mm-ss}.vcdbs",
                Path.GetFileNameWithoutExtension(CurrentWorldName), startTime.AddSeconds(clockSeconds));
            Directory.CreateDirectory(GamePaths.Backups);
            File.WriteAllBytes(Path.Combine(GamePaths.Backups, backupName), File.ReadAllBytes(CurrentWorldName));
            player.SendMessage(groupId, "Backup written: " + backupName, EnumChatType.CommandSuccess);
        }
    }

    /// <summary>A player of the server; keeps the messages that reach it while online.</summary>
    public class ServerPlayer : IServerPlayer
    {
        private readonly ServerMain server;

        /// <summary>A new player with a role.</summary>
        public ServerPlayer(ServerMain server, string playerName, IPlayerRole role)
        {
            this.server = server;
            PlayerName = playerName;
            PlayerUID = Guid.NewGuid().ToString();
            Role = role;
        }

        /// <summary>The player's role.</summary>
        public IPlayerRole Role { get; set; }
        /// <summary>The player's name.</summary>
        public string PlayerName { get; }
        /// <summary>The player's unique id.</summary>
        public string PlayerUID { get; }
        /// <summary>Whether the player is online.</summary>
        public EnumClientState ConnectionState { get; set; }
        /// <summary>What the server keeps of the player.</summary>
        public ServerPlayerData ServerData { get; } = new ServerPlayerData();
        /// <summary>Messages that reached the player.</summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>Sends the player a chat message; it reaches the player when online.</summary>
        public void SendMessage(int groupId, string message, EnumChatType chatType)
        {
            if (ConnectionState != EnumClientState.Playing)
                return;
            Messages.Add(message);
            server.Deliver(this, message);
        }
    }
}
