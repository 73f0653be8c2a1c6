/*
 * Implements the "backups" chat command, which drives an automatic backup cycle. A one-shot timer
 * callback deletes the oldest matching backup file when the count limit is exceeded, triggers the
 * server's genbackup command, and then registers itself again with the configured delay.
 * backupTickerID holds the id of the pending callback, with zero meaning stopped; enable, disable
 * and each handler run keep it in step. Delay and count edits change the shared cached
 * configuration, which the mod saves at shutdown. The backup file filter is built when the game
 * reaches its RunGame phase, which is also when auto-start happens.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.Server;
namespace AdminToolkit
{
    /// <summary>
    /// Implimentation of the command "/admin:backups" for starting automatic cycles of the Mods database.
    /// </summary>
    public class BackupCycleCommand : AdminModCommand
    {
        /// <summary>
        /// Id of the pending callback. Zero is the stopped state, which is why Enabled compares
        /// against it and why every stop path resets it.
        /// </summary>
        private long backupTickerID = 0L;
        /// <summary>
        /// Escaped TimeSpan custom format; a four-hour delay prints as 0D 04H 00M 00S.
        /// </summary>
        private const string _timeFormat = "d\\D\\ hh\\H\\ mm\\M\\ ss\\S";
        /// <summary>
        /// Passed as the caller when the genbackup chat command is triggered; it is built with the
        /// server role whose code is admin.
        /// </summary>
        private MechTurk mechanicalTurk;
        /// <summary>
        /// MinValue marks that no backup has been triggered since start; StatusLine hides the last
        /// and next backup times until this changes.
        /// </summary>
        private DateTimeOffset _lastBackupTime = DateTimeOffset.MinValue;
        /// <summary>
        /// Glob pattern for this world's backup files. It is null until ServerStarts runs at the
        /// RunGame phase.
        /// </summary>
        private string fileFilter;
        public bool Enabled
        {
            get { return backupTickerID != 0; }
        }


        public BackupCycleCommand(ICoreServerAPI _serverAPI)
            : base(_serverAPI)
        {
            Command = "backups";
            Description = "Control server automatic backup cycle.";
            handler += BackupCommandParser;
            // Only callers holding the controlserver privilege may run this command.
            RequiredPrivilege = Privilege.controlserver;
            Syntax = "enable / disable /  delay [hours] / stats";

            // Find returns the first role whose code is exactly admin, or null if there is none;
            // that result is passed on as is.
            mechanicalTurk = new MechTurk(
                ServerAPI.Server.Config.Roles.Find(ro => ro.Code == "admin"),
                Logger
                );

            // Deferred until RunGame, where the world name for the filter is read and auto-start
            // is applied.
            ServerAPI.Event.ServerRunPhase(EnumServerRunPhase.RunGame, ServerStarts);
        }

        private void BackupCommandParser(IServerPlayer player, int groupId, CmdArgs args)
        {
            StringBuilder responseLine = new StringBuilder();
            bool commandHandled = false;
            // With no arguments, only the usage hint is sent, as a command error.
            if (args.Length > 0)
            {
                int? parseResult;
                string cmds = args.PopWord();
                // Lowercased so subcommands match in any case; for example, ENABLE behaves like
                // enable.
                if (cmds.Length > 0)
                    cmds = cmds.ToLowerInvariant();
                switch (cmds)
                {
                    case "enable":
                        // Returns false when a cycle is already running. commandHandled then stays
                        // false, so the reply goes out as an error with an empty body.
                        commandHandled = ToggleBackupCycle(true);
                        if (commandHandled)
                        {
                            // The next-run time shown is now plus the delay in UTC "u" format,
                            // matching when the newly registered callback fires.
                            responseLine.AppendFormat("Enabled, with delay: {0}, next: {1}\n",
                                CachedConfiguration.BackupDelay.ToString(_timeFormat),
                                  DateTimeOffset.UtcNow.Add(CachedConfiguration.BackupDelay).ToString("u")
                             );
                        }
                        break;

                    case "disable":
                        // Returns false when no cycle is running, which produces an empty error
                        // reply.
                        commandHandled = ToggleBackupCycle(false);
                        if (commandHandled)
                        {
                            responseLine.AppendLine("Disabled.");
                        }
                        break;

                    case "delay":
                        // The value is whole hours. Zero, negative or missing numbers are refused
                        // here, before AlterTimeDelay clamps the value.
                        parseResult = args.PopInt();
                        if (parseResult.HasValue && (parseResult.Value >= 1))
                        {
                            AlterTimeDelay(parseResult.Value);
                            responseLine.AppendFormat("Changed delay to: {0} ", CachedConfiguration.BackupDelay.ToString(_timeFormat));
                            commandHandled = true;
                        }
                        else
                            responseLine.AppendLine("Wrong time delay value; must be positive integer 1 or more (hours) ");
                        break;
                    case "count":
                        // The new limit takes effect at the next cycle's pruning. Values below 4
                        // are rejected, and a valid value is cast to uint.
                        parseResult = args.PopInt();
                        if (parseResult.HasValue && (parseResult.Value >= 4))
                        {
                            CachedConfiguration.BackupCount = (uint)parseResult.Value;
                            responseLine.AppendFormat("Changed count to: {0} ", CachedConfiguration.BackupCount);
                            commandHandled = true;
                        }
                        else
                            responseLine.AppendLine("Wrong quantity value; must be positive integer 4 or more (count) ");
                        break;
                    // Three aliases for the same status report.
                    case "state":
                    case "status":
                    case "stats":
                        StatusLine(responseLine);
                        commandHandled = true;
                        break;
                    default:
                        responseLine.AppendLine("Unknown parameter");
                        break;
                }
            }
            else
                responseLine.AppendLine("supply more command arguments; enable / disable / stats / delay ");

            // The chat type tells the player whether the subcommand succeeded, and it is set from
            // commandHandled in every branch above.
            player.SendMessage(groupId, responseLine.ToString(), commandHandled ? EnumChatType.CommandSuccess : EnumChatType.CommandError);
        }

        /// <summary>
        /// Registers / deregisters the callback that runs the backup cycle.
        /// </summary>
        /// <param name="enable">Enable or disable</param>
        /// <returns>Boolean confirmation result</returns>
        private bool ToggleBackupCycle(bool enable)
        {
            // Acts only on a change of state. Enabling while running, or disabling while stopped,
            // returns false without touching the timer, so at most one callback is pending.
            if (enable)
            {
                if (!Enabled)   // cannot enable more than one ... use the API to ensure only one attempt to start.
                {
                    // The delay is cast to int milliseconds. The 500-hour cap in AlterTimeDelay
                    // gives 1,800,000,000 ms, which is below int.MaxValue.
                    backupTickerID = ServerAPI.Event.RegisterCallback(BackupCycleHandler, (int)CachedConfiguration.BackupDelay.TotalMilliseconds);
                    Logger.Notification("BackupCycle enabled, delay: {0}", CachedConfiguration.BackupDelay.ToString(_timeFormat));
                    return true;
                }
            }
            else if (Enabled)
            {
                ServerAPI.Event.UnregisterCallback(backupTickerID);
                // Zeroing the id is what makes Enabled report false afterwards.
                backupTickerID = 0;
                Logger.Notification("BackupCycle disabled");
                return true;
            }

            return false;
        }


        /// <summary>
        /// RegisterCallback fires only once, so the handler registers itself again at the end to
        /// keep the cycle going. backupTickerID is replaced with the new id each time, so a later
        /// disable cancels the upcoming run.
        /// </summary>
        private void BackupCycleHandler(float elapsed)
        {
            Logger.Event("Backup cycle triggered, elasped {0} @{1} Uptime", elapsed, ServerAPI.Server.ServerUptimeSeconds);
            //  now clear out the redundant ones
            if (Directory.Exists(GamePaths.Backups))
            {
                DirectoryInfo dinf = new DirectoryInfo(GamePaths.Backups);
                // fileFilter, for example myworld-*.vcdbs, limits the count to this world's
                // backups.
                FileInfo[] dbBackups = dinf.GetFiles(fileFilter);
                // Removes at most one file per run. With a limit of 6 and 8 matching files, only
                // the file with the earliest creation time is deleted this cycle, leaving 7.
                if (dbBackups.Length > CachedConfiguration.BackupCount)
                {
                    Logger.VerboseDebug("There are {0} backup files, over set limit", dbBackups.Length);
                    FileInfo oldestBackup = dbBackups.OrderBy(fi => fi.CreationTimeUtc).FirstOrDefault();
                    if (oldestBackup != null)
                    {
                        Logger.VerboseDebug("Oldest backup file: {0}", oldestBackup.FullName);
                        oldestBackup.Delete();
                        Logger.Notification("Deleted old Backup: {0}", oldestBackup.Name);
                    }
                }
            }
            else
                Logger.VerboseDebug("Could not open backup directory");

            // genbackup is reached through the concrete ServerMain type. _lastBackupTime is
            // updated only when that trigger has been issued.
            if (ServerAPI.World is ServerMain)  // invoke { trigger } the admin command
            {
                (ServerAPI.World as ServerMain).EventManager.TriggerChatCommand(
                    mechanicalTurk,
                    GlobalConstants.ServerInfoChatGroup,
                    "genbackup",
                    new CmdArgs()
                    );
                _lastBackupTime = DateTimeOffset.UtcNow;
            }
            else
            {
                // Without that type the cycle stops: the id is zeroed so Enabled reads false, and
                // no new callback is registered.
                Logger.Warning("Could not invoke backup command - API (implimentation) has changed, Contact Developer!");
                backupTickerID = 0;
                return;
            }

            // standard repeat the call callback periodically
            backupTickerID = ServerAPI.Event.RegisterCallback(BackupCycleHandler, (int)CachedConfiguration.BackupDelay.TotalMilliseconds);
            Logger.Notification("BackupCycle re-engaged, delay: {0} next time: {1}",
                CachedConfiguration.BackupDelay.ToString(_timeFormat),
                DateTimeOffset.UtcNow.Add(CachedConfiguration.BackupDelay).ToString("u")
                );
        }

        /// <summary>
        /// Clamps the value to 1 through 500 hours (for example, 900 becomes 500), then restarts a
        /// running cycle so the new delay applies now. The restarted timer counts from this moment,
        /// not from the last backup.
        /// </summary>
        private void AlterTimeDelay(int delay)
        {
            delay = Math.Max(delay, 1);     // cap lower level
            delay = Math.Min(delay, 500);   // cap upper level

            CachedConfiguration.BackupDelay = new TimeSpan(delay, 0, 0);
            if (Enabled)
            {
                ToggleBackupCycle(false);
                ToggleBackupCycle(true);
            }
        }

        /// <summary>
        /// Appends the settings, whether a cycle is pending, the last and next backup times, one
        /// line per matching backup file with its size and write time, and finally the total size.
        /// </summary>
        private void StatusLine(StringBuilder msgLine)
        {
            msgLine.AppendFormat(
                "Delay: {0}, Max Backups:{1}, Auto-start:{2}, ",
                CachedConfiguration.BackupDelay.ToString(_timeFormat),
                CachedConfiguration.BackupCount,
                CachedConfiguration.Autobackup
                );
            
            if (Enabled)
                msgLine.AppendFormat("<font color='lime'>Currently enabled: YES</font>\n");
            else
                msgLine.AppendFormat("<font color='red'>Currently enabled: NO</font>\n");

            if (_lastBackupTime != DateTimeOffset.MinValue)// we only present data IF its valid# not MinValue
            {
                msgLine.AppendFormat("Last Backup attempt: {0} ", _lastBackupTime.ToString("u"));
                // Next due is estimated as the last trigger time plus the current delay.
                msgLine.AppendFormat("Next backup due: {0}\n", _lastBackupTime.Add(CachedConfiguration.BackupDelay).ToString("u"));
            }

            // The file list is skipped when the backups directory doesn't exist.
            if (Directory.Exists(GamePaths.Backups))
            {
                DirectoryInfo dinf = new DirectoryInfo(GamePaths.Backups);
                FileInfo[] dbBackups = dinf.GetFiles(fileFilter);
                long combinedSize = 0L;
                foreach (var bkp in dbBackups)
                {
                    msgLine.AppendFormat("<font color='white'> '{0}' Size: {1} Written: {2} </font>\n", bkp.Name, FileSizeReadable(bkp.Length), bkp.LastWriteTimeUtc.ToString("u"));
                    combinedSize += bkp.Length;
                }

                msgLine.AppendFormat("Total size: {0} in {1} files.\n", FileSizeReadable(combinedSize), dbBackups.Length);
            }
        }

        /// <summary>
        /// The thresholds are powers of two, from 2^10 for KB up to 2^60 for EB. Each branch shifts
        /// i down to 1024 times the unit, and the final division by 1024 restores the fraction. For
        /// example, 1536 bytes takes the KB branch: 1536/1024 = 1.5, giving "1.5 KB". 5,242,880
        /// takes the MB branch: shifting by 10 gives 5120, and 5120/1024 = 5, giving "5 MB". Below
        /// 1024 it prints whole bytes, such as "500 B".
        /// </summary>
        public static string FileSizeReadable(long i)
        {
            // The unit is chosen from the magnitude, so negative sizes get the same suffix; the
            // arithmetic right shift keeps their sign.
            long absolute_i = (i < 0 ? -i : i);
            string suffix;
            double readable;

            if (absolute_i >= 0x1000000000000000) // Exabyte
            {
                suffix = "EB";
                readable = (i >> 50);
            }
            else if (absolute_i >= 0x4000000000000) // Petabyte
            {
                suffix = "PB";
                readable = (i >> 40);
            }
            else if (absolute_i >= 0x10000000000) // Terabyte
            {
                suffix = "TB";
                readable = (i >> 30);
            }
            else if (absolute_i >= 0x40000000) // Gigabyte
            {
                suffix = "GB";
                readable = (i >> 20);
            }
            else if (absolute_i >= 0x100000) // Megabyte
            {
                suffix = "MB";
                readable = (i >> 10);
            }
            else if (absolute_i >= 0x400) // Kilobyte
            {
                suffix = "KB";
                readable = i;
            }
            else
            {
                return i.ToString("0 B"); // Byte
            }
            readable /= 1024;

            // "0.### " shows up to three decimals, followed by a space before the suffix.
            return readable.ToString("0.### ") + suffix;
        }

        /// <summary>
        /// Builds the filter from the world file name without its extension: a world named
        /// myworld.vcdbs gives myworld-*.vcdbs. Auto-start happens only here, once the game is
        /// running.
        /// </summary>
        private void ServerStarts()
        {
            // format = BaseName-yyyy-MM-dd_HH-mm-ss.vcdbs
            string onlyBaseName = Path.GetFileNameWithoutExtension(
                ServerAPI.WorldManager.CurrentWorldName
                    );
            fileFilter = String.Format("{0}-*{1}", onlyBaseName, ".vcdbs");
            Logger.VerboseDebug("File Filter: {0}", fileFilter);
            if (CachedConfiguration.Autobackup)
                ToggleBackupCycle(true);
        }
    }

}
