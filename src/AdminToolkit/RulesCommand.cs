/*
 * Serves the "rules" command and the join handling. Rule lines are read once from an en text file
 * in the mod's Rules data folder, and the configured role codes are checked at construction. A
 * player typing /rules accept gets a True flag in their custom player data and, when role changing
 * is on and both roles exist, is moved from the restrained role to the normal one. On join,
 * admin-role players are announced and stamped with a login time. Other players without the flag
 * are prompted to read the rules and, with role changing on, moved from the normal role to the
 * restrained one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API;
namespace AdminToolkit
{
    /// <summary>
    /// Implimentation of the command "/ admin:rules"  return of server declaired rules
    /// additionally supports upgrading the player class to normal from player restrained when team accepts the rules
    /// </summary>
    public class RulesCommand : AdminModCommand
    {
        /// <summary>
        /// Name of the data folder requested from GetOrCreateDataPath.
        /// </summary>
        private const string _rulesPathKey = "Rules";
        private const string _acceptKeyword = "accept";
        /// <summary>
        /// CustomPlayerData key that holds Boolean.TrueString once a player accepts.
        /// </summary>
        private const string _ruleAcceptKey = "RulesAccepted";
        private String RulesPath;
        /// <summary>
        /// Rule lines per language code. A code gets an entry only once its file yields a line.
        /// </summary>
        private Dictionary<string, List<string>> Rules;
        /// <summary>
        /// Set only when both configured role codes exist; it gates every role change below.
        /// </summary>
        private bool rolesAreValid = false;

        public RulesCommand(ICoreServerAPI _serverAPI)
            : base(_serverAPI)
        {
            // ValidateAllRolesExist reads the cached configuration, so the mod must have cached it
            // before this command is built.
            PreloadRulesText();
            ValidateAllRolesExist();
            Command = "rules";
            Description = "Display server Rules";
            handler += ServerRulesCommand;
            ServerAPI.Event.PlayerJoin += UponJoin;
        }

        private void PreloadRulesText()
        {
            string CountryCode = "en";
            Rules = new Dictionary<string, List<string>>();
            RulesPath = ServerAPI.GetOrCreateDataPath(_rulesPathKey);
            // Only en is loaded, and the lookup in ServerRulesCommand uses the same code.
            foreach (var item in new string[] { CountryCode })
            {
                string rulesFile = Path.Combine(RulesPath, String.Format("rules_{0}.txt", item));
                if (File.Exists(rulesFile))
                {
                    using (FileStream fs = File.OpenRead(rulesFile))
                    {
                        // ______________________________________________ load in the text exe per country code ______________
                        StreamReader sr = new StreamReader(fs);
                        string line;
                        // Each line, including blank ones, later becomes its own chat message. An
                        // empty file adds no key, so players get the missing-file error instead.
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (Rules.ContainsKey(item))
                            {
                                Rules[item].Add(line);
                            }
                            else
                            {
                                Rules.Add(item, new List<string>());
                                Rules[item].Add(line);
                            }
                        }

                        sr.Close();
                    }
                }
                else
                    Logger.Error("Non existant '{0}' file for Rules-text!!!", String.Format("rules_{0}.txt", item));
            }
        }

        private void ValidateAllRolesExist()
        {
            // The role codes must match exactly, including case. The first missing role is logged
            // and the check stops there, leaving rolesAreValid false.
            if (!ServerAPI.Server.Config.Roles.Any(pr => pr.Code == CachedConfiguration.PlayerRoleNormal))
            {
                Logger.Error("Role code defined for Normal missing: [{0}]", CachedConfiguration.PlayerRoleNormal);
                return;
            }
            if (!ServerAPI.Server.Config.Roles.Any(pr => pr.Code == CachedConfiguration.PlayerRoleRestrain))
            {
                Logger.Error("Role code defined for Restrained missing: [{0}]", CachedConfiguration.PlayerRoleRestrain);
                return;
            }
            Logger.VerboseDebug("Both role codes confgured are present.");
            rolesAreValid = true;
        }

        internal static bool CheckRuleAccepted(IServerPlayer byPlayer)
        {
            bool accepted;
            // Returns false when the key is absent or its value doesn't parse as a boolean.
            // Boolean.TryParse ignores case, so a stored True or true both count.
            if (
                byPlayer.ServerData.CustomPlayerData.ContainsKey(_ruleAcceptKey)
                &&
                Boolean.TryParse(
                    byPlayer.ServerData.CustomPlayerData[_ruleAcceptKey],
                    out accepted
                    )
                )
                return accepted;
            return false;
        }

        private void ServerRulesCommand(IServerPlayer player, int groupId, CmdArgs args)
        {

            // Exactly one word takes the accept path; zero or several arguments display the rules
            // instead.
            if (args.Length == 1)
            {
                string word = args.PopWord();
                // Compared ignoring case, so ACCEPT also matches.
                if (String.Compare(_acceptKeyword, word, StringComparison.InvariantCultureIgnoreCase) == 0)
                {   // passed word is correct... now look to activate the role change if any
                    // Accepting again only repeats a notice, because the stored flag sends later
                    // attempts to the else branch.
                    if (!CheckRuleAccepted(player))
                    {
                        PlayerAcceptsRulesAction(player);
                    }
                    else
                        player.SendMessage(groupId,
                            String.Format("{0} ALREADY ACCEPTED RULES!", player.PlayerName),
                            EnumChatType.CommandSuccess);
                }
                else
                    player.SendMessage(groupId,
                         String.Format("{0} type in chat console: /rules {1}", player.PlayerName, _acceptKeyword),
                         EnumChatType.CommandError);
            }
            else
            {
                const string CountryCode = "en";
                // Each rule line is sent as a separate OwnMessage, in file order.
                if (Rules.ContainsKey(CountryCode))
                    foreach (string item in Rules[CountryCode])
                        player.SendMessage(groupId,
                             item, EnumChatType.OwnMessage);
                else
                    player.SendMessage(groupId,
                             "* MISSING RULES FILE ! *", EnumChatType.CommandError);
            }

        }

        private void UponJoin(IServerPlayer byPlayer)
        {
            // Admin-role players skip the rules prompt and any demotion entirely.
            if (AdminToolkit.AdminRoles.Contains(byPlayer.Role.Code))
            {   // Welcome [role] playername to the server!
                StringBuilder msgLine = new StringBuilder();
                msgLine.AppendFormat("<font color='{1}' weight='bold'>«{0}» ̠{2}̠ </font> Present."
                    , byPlayer.Role.Name
                    , byPlayer.Role.Color.Name
                    , byPlayer.PlayerName);

                ServerAPI.SendMessageToGroup(
                    GlobalConstants.AllChatGroups,
                    msgLine.ToString(),
                    EnumChatType.AllGroups
                    );

                // Stored in UTC "u" format and shown by the admins listing.
                byPlayer.ServerData.CustomPlayerData[AdminToolkit._lastLoginKey] = DateTimeOffset.UtcNow.ToString("u");
            }
            else if (!CheckRuleAccepted(byPlayer))
            {
                byPlayer.SendMessage(
                    GlobalConstants.CurrentChatGroup,
                    "type ' /rules ' command for reading server rules.",
                    EnumChatType.Notification
                    );

                // PlayerNeverAcceptedRulesAction checks this setting again, along with the role
                // checks.
                if (CachedConfiguration.RuleRoleChangerEnabled)
                    PlayerNeverAcceptedRulesAction(byPlayer);
            }

        }
        /// <summary>
        /// When the rules have been agreed to, this function switches the role for the player from restricted -> normal
        /// </summary>
        /// <param name="byPlayer"></param>
        private void PlayerAcceptsRulesAction(IServerPlayer byPlayer)
        {
            // The acceptance is announced, flagged and logged whether or not a promotion follows.
            ServerAPI.BroadcastMessageToAllGroups(
                String.Format("{0} HAS ACCEPTED THE RULES!", byPlayer.PlayerName),
                EnumChatType.CommandSuccess
                );
            byPlayer.ServerData.CustomPlayerData[_ruleAcceptKey] = Boolean.TrueString;
            ServerAPI.Server.LogNotification(
                String.Format("Player:{0} UID: {1} HAS ACCEPTED RULES @ {2}", byPlayer.PlayerName, byPlayer.PlayerUID, DateTime.Now.ToShortDateString())
                );
            // now have to adjust server side permissions for this player if they are under the restrain role.
            if (byPlayer.Role.Code == CachedConfiguration.PlayerRoleRestrain
                && this.rolesAreValid
                && CachedConfiguration.RuleRoleChangerEnabled)
            {
                // Single throws unless exactly one role code matches ignoring case; the
                // exact-match check at construction ensures at least one exists.
                IPlayerRole normal = ServerAPI.Server.Config.Roles.Single(
                    rl => String.Compare(rl.Code, CachedConfiguration.PlayerRoleNormal, StringComparison.InvariantCultureIgnoreCase) == 0
                    );
                // Only a player currently in the restrained role is promoted; any other role, such
                // as an admin role, is left unchanged.
                ServerAPI.Permissions.SetRole(byPlayer, normal.Code);
                Logger.Notification("Player {0} accepted the rules, and was promoted to role: {1}", byPlayer.PlayerName, byPlayer.Role.Name);
                byPlayer.SendMessage(GlobalConstants.GeneralChatGroup,
                    String.Format("{0} have been promoted to: {1}", byPlayer.PlayerName, byPlayer.Role.Name),
                        EnumChatType.OwnMessage 
                        );
            }
            else
                Logger.Debug("Role change process did not complete; not enabled or mis-configured");
        }
        private void PlayerNeverAcceptedRulesAction(IServerPlayer byPlayer)
        {
            // Demotion targets only players holding the normal role; others, such as already
            // restrained players, are untouched, and the acceptance flag is not changed.
            if (byPlayer.Role.Code == CachedConfiguration.PlayerRoleNormal
                && this.rolesAreValid
                && CachedConfiguration.RuleRoleChangerEnabled)
                    {
                        // Same lookup as in PlayerAcceptsRulesAction, applied to the restrained
                        // role's code.
                        IPlayerRole restrict = ServerAPI.Server.Config.Roles.Single(
                            rl => String.Compare(rl.Code, CachedConfiguration.PlayerRoleRestrain, StringComparison.InvariantCultureIgnoreCase) == 0
                            );
                        ServerAPI.Permissions.SetRole(byPlayer, restrict.Code);
                        Logger.Notification("Player {0} never accepted rules, and was demoted to role: {1}", byPlayer.PlayerName, byPlayer.Role.Name);
                        byPlayer.SendMessage(GlobalConstants.GeneralChatGroup,
                            String.Format("{0} have been demoted to: {1}", byPlayer.PlayerName, byPlayer.Role.Name),
                                EnumChatType.OwnMessage 
                                );
                    }
        }
    }
}
