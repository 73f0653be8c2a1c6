using System;
using System.Drawing;
using System.Globalization;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.Server;

namespace AdminToolkit.Example
{
    /// <summary>
    /// Plays the game's part: loads AdminToolkit on the stand-in server, then lets players join, type and wait,
    /// a line of standard input at a time.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Makes the server on a data folder with its three roles, loads and starts the mod, and enters RunGame.
        /// </summary>
        public static ServerMain Start(string dataFolder)
        {
            ServerMain server = new ServerMain(dataFolder,
                new PlayerRole { Code = "suvisitor", Name = "Visitor", Color = Color.Gray },
                new PlayerRole { Code = "suplayer", Name = "Player", Color = Color.Green },
                new PlayerRole { Code = "admin", Name = "Admin", Color = Color.Red, Privileges = Privilege.AllCodes() });
            AdminToolkit mod = new AdminToolkit { Mod = new Mod { Logger = server.Logger } };
            if (mod.ShouldLoad(EnumAppSide.Server))
                mod.StartServerSide(server);
            server.EnterRunPhase(EnumServerRunPhase.RunGame);
            return server;
        }

        /// <summary>
        /// Reads 'join NAME ROLE', 'leave NAME', 'wait HOURS' and 'NAME: TEXT' lines until the input ends, then shuts down.
        /// </summary>
        public static void Main(string[] args)
        {
            ServerMain server = Start(args[0]);
            server.MessageDelivered += (player, text) => Console.WriteLine("[{0}] {1}", player.PlayerName, text);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                int colon = line.IndexOf(": ");
                if (words[0] == "join" && words.Length == 3)
                    server.Join(words[1], words[2]);
                else if (words[0] == "leave" && words.Length == 2)
                    server.Leave(words[1]);
                else if (words[0] == "wait" && words.Length == 2)
                    server.Wait(TimeSpan.FromHours(double.Parse(words[1], CultureInfo.InvariantCulture)));
                else if (colon > 0)
                    server.Type(line.Substring(0, colon), line.Substring(colon + 2));
            }
            server.EnterRunPhase(EnumServerRunPhase.Shutdown);
        }
    }
}
