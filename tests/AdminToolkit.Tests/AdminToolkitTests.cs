/*
 * These tests start a fresh server with TestServer.Start, act through Join, Leave, Type and
 * EnterRunPhase, then check the messages each ServerPlayer received, its role code, its custom
 * player data, or the settings file read back by TestServer.SavedConfig. Each test starts its own
 * server in a new temporary folder, so saved settings and joined players do not carry over from
 * one test to the next.
 */
using System.Linq;
using Vintagestory.API.Server;
using Vintagestory.Server;
using Xunit;

namespace AdminToolkit.Tests
{
    /// <summary>
    /// Start-up, shutdown, /admins, administrators' chat and join greetings.
    /// </summary>
    public class AdminToolkitTests
    {
        [Fact]
        public void StartUpWritesDefaultSettingsAndRegistersTheCommands()
        {
            ServerMain server = TestServer.Start();
            // No config was passed, so this value shows that default settings were written to the
            // file during start-up.
            Assert.Equal("suplayer", (string)TestServer.SavedConfig()["PlayerRoleNormal"]);
            ServerPlayer alice = server.Join("alice", "admin");
            foreach (string line in new[] { "/rules", "/admins", "/backups stats" })
                server.Type("alice", line);
            // A reply starting with "Unknown command" would mean one of the three commands was
            // never registered.
            Assert.DoesNotContain(alice.Messages, message => message.StartsWith("Unknown command"));
        }

        [Fact]
        public void ShutdownSavesChangedSettings()
        {
            ServerMain server = TestServer.Start();
            server.Join("alice", "admin");
            server.Type("alice", "/backups count 9");
            // The file still holds 6 after the change, so the new count of 9 reaches the file only
            // when the Shutdown phase is entered.
            Assert.Equal(6, (int)TestServer.SavedConfig()["BackupCount"]);
            server.EnterRunPhase(EnumServerRunPhase.Shutdown);
            Assert.Equal(9, (int)TestServer.SavedConfig()["BackupCount"]);
        }

        [Fact]
        public void AdminsListsEveryAdministratorAndNoOneElse()
        {
            ServerMain server = TestServer.Start();
            server.Join("alice", "admin");
            server.Join("dave", "admin");
            // Dave leaves, so he should be listed as Offline, and bob's suplayer role keeps him
            // out of the listing.
            server.Leave("dave");
            ServerPlayer bob = server.Join("bob", "suplayer");
            server.Type("bob", "/admins");
            // The whole listing arrives as one message, one administrator per line, and the checks
            // expect alice at index 0 and dave at index 1.
            string[] listing = bob.Messages.Last().Split('\n');
            Assert.Contains("\"alice\" IS: <font color='lime'>*Playing*</font> Last Login: ", listing[0]);
            Assert.Contains("\"dave\" IS: <font color='yellow'>Offline</font> Last Login: ", listing[1]);
            Assert.DoesNotContain("bob", bob.Messages.Last());
        }

        [Fact]
        public void AdministratorChatIsUnderlinedOthersUnchanged()
        {
            ServerMain server = TestServer.Start();
            ServerPlayer alice = server.Join("alice", "admin");
            ServerPlayer bob = server.Join("bob", "suplayer");
            server.Type("alice", "hi all");
            // An administrator's text gets U+0332 after every letter while spaces stay bare, so
            // "hi all" becomes h, U+0332, i, U+0332, a space, then a, l and l, each followed by
            // U+0332.
            Assert.Equal("alice: h\u0332i\u0332 a\u0332l\u0332l\u0332", bob.Messages.Last());
            server.Type("bob", "hi all");
            Assert.Equal("bob: hi all", alice.Messages.Last());
        }

        [Fact]
        public void AdministratorJoiningIsAnnouncedAndRecorded()
        {
            ServerMain server = TestServer.Start();
            ServerPlayer bob = server.Join("bob", "suplayer");
            ServerPlayer alice = server.Join("alice", "admin");
            // Bob, already online, gets the announcement, with U+0320 on each side of the name.
            Assert.Equal("<font color='Red' weight='bold'>«Admin» \u0320alice\u0320 </font> Present.", bob.Messages.Last());
            // The LastLogin entry is where the Last Login column of /admins gets its value.
            Assert.True(alice.ServerData.CustomPlayerData.ContainsKey("LastLogin"));
        }

        [Fact]
        public void PlayerWhoNeverAcceptedRulesIsRemindedAndDemotedWhenEnabled()
        {
            ServerMain server = TestServer.Start();
            ServerPlayer bob = server.Join("bob", "suplayer");
            // Single means the rules reminder is the only message a player gets on joining when
            // they have no RulesAccepted entry.
            Assert.Equal("type ' /rules ' command for reading server rules.", bob.Messages.Single());
            Assert.Equal("suplayer", bob.Role.Code);

            // With the role changer on, a player without accepted rules is moved from suplayer
            // down to suvisitor when they join.
            server = TestServer.Start("{ \"RuleRoleChangerEnabled\": true }");
            Assert.Equal("suvisitor", server.Join("carol", "suplayer").Role.Code);
        }
    }
}
