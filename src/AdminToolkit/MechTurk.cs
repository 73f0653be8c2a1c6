using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace AdminToolkit
{
    /// <summary>
    /// Player-like stand in for the mod itself, when it invokes a game command (e.g. genbackup);
    /// holds the role it is given, and writes whatever is sent to it into the log.
    /// </summary>
    public class MechTurk : IServerPlayer
    {
        private readonly ILogger Logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="role">Role whose privileges the invoked commands check</param>
        /// <param name="logger">Where messages sent to this 'player' go</param>
        public MechTurk(IPlayerRole role, ILogger logger)
        {
            Role = role;
            Logger = logger;
        }

        /// <summary>
        /// The role given at construction.
        /// </summary>
        public IPlayerRole Role { get; private set; }

        /// <summary>
        /// Name shown for the mod's own actions.
        /// </summary>
        public string PlayerName
        {
            get { return "MechTurk"; }
        }

        /// <summary>
        /// Not a real player; same as the name.
        /// </summary>
        public string PlayerUID
        {
            get { return PlayerName; }
        }

        /// <summary>
        /// Never connected.
        /// </summary>
        public EnumClientState ConnectionState
        {
            get { return EnumClientState.Offline; }
        }

        /// <summary>
        /// Data kept for this 'player' (unused, but required).
        /// </summary>
        public ServerPlayerData ServerData { get; } = new ServerPlayerData();

        /// <summary>
        /// Command replies go to the log.
        /// </summary>
        public void SendMessage(int groupId, string message, EnumChatType chatType)
        {
            Logger.Notification("{0}: {1}", PlayerName, message);
        }
    }
}
