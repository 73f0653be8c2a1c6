/*
 * Registers the "admins" chat command, which replies with one line for each player the server
 * lists whose role code is in AdminToolkit.AdminRoles. Each line shows the player's role, their
 * connection state and, when one has been stored on join, their last login time.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Server;


namespace AdminToolkit
{
    /// <summary>
    /// Implimentation of the command "/admin:admins" return all players with an administrator role
    /// </summary>
    public class AdminListingCommand : AdminModCommand
    {
        public AdminListingCommand(ICoreServerAPI _serverAPI)
            : base(_serverAPI)
        {
            Command = "admins";
            Description = "List of Server Administrators";
            // The handler runs for anyone allowed to use the command; no RequiredPrivilege is set
            // here, unlike the backups command.
            handler += AdminsitratorListing;
        }

        private void AdminsitratorListing(IServerPlayer player, int groupId, CmdArgs args)
        {
            player.SendMessage(groupId, "Listing Administrators:", EnumChatType.CommandSuccess);
            StringBuilder msgLine = new StringBuilder();

            // Each matching player adds one line to a single reply. If no player matches, the
            // second message is an empty string sent after the header.
            foreach (IServerPlayer admin in ServerAPI.Server.Players)
            {
                if (AdminToolkit.AdminRoles.Contains(admin.Role.Code))
                {
                    // The role's color name fills placeholder 2 of a font tag, so only the
                    // bracketed role name is shown in that color.
                    msgLine.AppendFormat("<font color='{2}'>[{0}]</font>  -- \"{1}\" ", admin.Role.Name, admin.PlayerName, admin.Role.Color.Name);
                    if (admin.ConnectionState == EnumClientState.Playing)
                        msgLine.AppendFormat("IS: <font color='lime'>*{0}*</font>", admin.ConnectionState);
                    else
                        msgLine.AppendFormat("IS: <font color='yellow'>{0}</font>", admin.ConnectionState);

                    // RulesCommand.UponJoin writes this key for admin-role players when they join;
                    // without the key, the login field is left off.
                    if (admin.ServerData.CustomPlayerData.ContainsKey(AdminToolkit._lastLoginKey))
                        msgLine.AppendFormat(" Last Login: {0}", admin.ServerData.CustomPlayerData[AdminToolkit._lastLoginKey]);

                    msgLine.AppendLine();
                }
            }
            player.SendMessage(groupId, msgLine.ToString(), EnumChatType.CommandSuccess);
        }
    }
}
