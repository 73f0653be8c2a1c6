using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace AdminToolkit
{
    /// <summary>
    /// Abstract file Class representing common mod commands.
    /// </summary>
    public abstract class AdminModCommand:ServerChatCommand
    {
        /// <summary>
        /// the ICoreAPIServer; the mechanic that integrates all parts of the server and MODS.
        /// </summary>
        protected ICoreServerAPI ServerAPI;
        /// <summary>
        /// the ILogger that allows recording of warnings, errors and debug messages.
        /// </summary>
        protected ILogger Logger;
        /// <summary>
        /// Constructor   base declared SELF / core implimentation (once)
        /// </summary>
        /// <param name="_serverAPI">ServerAPI passed down to this descendent class</param>
        /// <remarks>'Hides' the default constructor intentionally </remarks>
        protected AdminModCommand(ICoreServerAPI _serverAPI)
        {
            ServerAPI = _serverAPI;
            // The logger comes from the world, so ServerAPI.World must be available when a command
            // is constructed.
            Logger = ServerAPI.World.Logger;
        }

        
        /// <summary>
        /// Makes a command without a server API impossible; it throws if reached by any other
        /// route.
        /// </summary>
        private AdminModCommand()
        {
            throw new NotSupportedException();
        }

        internal AdminModConfig CachedConfiguration
        {
            get
            {
                // Reads the entry AdminToolkit.PrepareServersideConfig puts in ObjectCache; it
                // must exist before this is read.
                return (AdminModConfig)ServerAPI.ObjectCache[AdminToolkit._configFilename];
            }
        }
    }
}
