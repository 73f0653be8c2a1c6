/*
 * Server-side mod system. On start it builds the static list of administrator role codes, loads
 * the JSON configuration (or creates it) and places it in the API's object cache, then registers
 * the rules, admins and backups commands. The commands reach the same configuration object through
 * the shared cache key, so changes they make are what SaveConfigSettings writes back at shutdown.
 * It also rewrites chat from admin-role players so that every visible character is underlined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace AdminToolkit
{
    /// <summary>
    /// Main Mod class implementation; hosting all the commands
    /// </summary>
    public partial class AdminToolkit : ModSystem
    {
        #region private Members

        /// <summary>
        /// Key in each player's CustomPlayerData. RulesCommand stores the join time of admin-role
        /// players under it, and AdminListingCommand reads it.
        /// </summary>
        internal const string _lastLoginKey = "LastLogin";
        #endregion

        #region private properties

        private ICoreServerAPI ServerAPI
        {
            get;
            set;
        }
        #endregion

        #region members

        /// <summary>
        /// A role counts as administrative when it grants at least one of these privileges;
        /// PopulateAdminRoleTable matches role privileges against this array.
        /// </summary>
        internal readonly String[] adminPriviledges =
        {
            Privilege.buildblockseverywhere,
            Privilege.useblockseverywhere,
            Privilege.gamemode,
            Privilege.pickingrange,
            Privilege.kick,
            Privilege.ban,
            Privilege.whitelist,
            Privilege.setwelcome,
            Privilege.announce,
            Privilege.readlists,
            Privilege.give,
            Privilege.setspawn,
            Privilege.controlserver,
            Privilege.tp,
            Privilege.time,
            Privilege.grantrevoke,
            Privilege.root,
            Privilege.commandplayer
        };
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public AdminToolkit()
            : base()
        { }
        /// <summary>
        /// Stored in ServerAPI.ObjectCache under the config file name, so commands built from the
        /// same API reach this exact instance through AdminModCommand.CachedConfiguration. The
        /// setter uses Add and is called once per start, from PrepareServersideConfig.
        /// </summary>
        internal AdminModConfig CachedConfiguration
        {
            get
            {
                return (AdminModConfig)ServerAPI.ObjectCache[_configFilename];
            }
            set
            {
                ServerAPI.ObjectCache.Add(_configFilename, value);
            }
        }
        /// <summary>
        /// As per ModSystem inherited class, informs loader when to load this MOD, its clientside or serverside only
        /// </summary>
        /// <param name="forSide">Side that its loading into</param>
        /// <returns>True for its Server side</returns>
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            // Loads on the server side only, so none of the commands or chat handling exist on
            // clients.
            return forSide.IsServer();
        }

        /// <summary>
        /// Static, so the commands and the chat handler can read it without a reference to this
        /// mod. It stays null until StartServerSide fills it.
        /// </summary>
        internal static List<string> AdminRoles;

        /// <summary>
        /// Fills AdminRoles with the codes of the server roles that hold any of the administrator privileges.
        /// </summary>
        private void PopulateAdminRoleTable()
        {
            // Example: a role whose privileges include tp qualifies through that one entry, while
            // a role holding none of the listed privileges is left out.
            AdminRoles = ServerAPI.Server.Config.Roles
                .Where(role => role.Privileges.Any(priv => adminPriviledges.Contains(priv)))
                .Select(role => role.Code)
                .ToList();
        }
        /// <summary>
        /// Called when running as a server side mod.
        /// </summary>
        /// <param name="api">Gives us the core API</param>
        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            Mod.Logger.Notification("Starting Administrators Toolkit mod");
            ServerAPI = api;

            // Both steps must come before the commands are built. RulesCommand's constructor reads
            // the cached configuration, and the chat and join handlers look up AdminRoles.
            PopulateAdminRoleTable();
            PrepareServersideConfig();
            //  __ Now we add in the commands
            ServerAPI.RegisterCommand(new RulesCommand(ServerAPI));
            ServerAPI.RegisterCommand(new AdminListingCommand(ServerAPI));
            ServerAPI.RegisterCommand(new BackupCycleCommand(ServerAPI));
            ServerAPI.Event.PlayerChat += BoomingVoiceOfAuthority;
            // Persists the cached configuration, including any delay or count changes made through
            // the backups command, when the server enters its shutdown phase.
            ServerAPI.Event.ServerRunPhase(EnumServerRunPhase.Shutdown, SaveConfigSettings);
        }


        internal const string _configFilename = "admintoolkit.json";
        private void PrepareServersideConfig()
        {
            // A null result means no configuration was loaded. The defaults from AdminModConfig's
            // constructor are then written out and read back, so the cached object is the one
            // parsed from disk.
            AdminModConfig cfg = ServerAPI.LoadModConfig<AdminModConfig>(_configFilename);
            if (cfg == null)
            {
                Mod.Logger.Warning("Regenerating default config as it was missing / unparsable...");
                ServerAPI.StoreModConfig<AdminModConfig>(new AdminModConfig(), _configFilename);
                //  __ finally get it back :-)
                cfg = ServerAPI.LoadModConfig<AdminModConfig>(_configFilename);
            }
            CachedConfiguration = cfg;
            if (CachedConfiguration.RuleRoleChangerEnabled)
                Mod.Logger.Notification("Admin toolkit; Role change on Rule accept: * ENABLED *");
        }

        /// <summary>
        /// For admin-role speakers, U+0332 is inserted after each non-whitespace character. For
        /// example, "hi all" becomes h, U+0332, i, U+0332, a space, a, U+0332, and so on. The
        /// returned string replaces the message, consumed is set to false, and messages from other
        /// players come back unchanged.
        /// </summary>
        private string BoomingVoiceOfAuthority(IServerPlayer byPlayer, int channelId, string message, BoolRef consumed)
        {
            if (AdminRoles.Contains(byPlayer.Role.Code))
            {
                consumed.value = false;
                StringBuilder sb = new StringBuilder();
                foreach (char chr in message)
                {
                    sb.Append(chr);
                    if (!Char.IsWhiteSpace(chr))
                    {
                        sb.Append('\u0332');  // unicode COMBINING LOW LINE (Accent) #x300 is upper for comparison
                    }
                }
                return sb.ToString();
            }

            return message;
        }

        private void SaveConfigSettings()
        {
            // Skipped when nothing was cached, so no empty configuration is written.
            if (!(CachedConfiguration == null))
            {
                Mod.Logger.Notification("Persisting configuration.");
                ServerAPI.StoreModConfig(CachedConfiguration, _configFilename);
            }
         }

    }
}
