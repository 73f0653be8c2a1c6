/*
 * These tests cover /backups replies and the timed backup cycle. Some seed dated files in
 * GamePaths.Backups, change the cycle through /backups, move time forward with server.Wait, and
 * compare the sorted file listings from Backups(). Each check uses the last message the player
 * received, so every Type call must come right before the assertion that reads its reply.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Vintagestory.API.Config;
using Vintagestory.Server;
using Xunit;

namespace AdminToolkit.Tests
{
    /// <summary>
    /// /backups and the automatic backup cycle.
    /// </summary>
    public class BackupCycleCommandTests
    {
        private static string[] Backups()
        {
            // Sorting by name puts the seeded default-2000-… files first, so Last() can pick out a
            // newly made backup only if its name sorts after them.
            return Directory.GetFiles(GamePaths.Backups).Select(Path.GetFileName).OrderBy(name => name).ToArray();
        }

        [Fact]
        public void BackupsCommandChangesCycleAndSettings()
        {
            ServerMain server = TestServer.Start();
            ServerPlayer alice = server.Join("alice", "admin");
            server.Type("alice", "/backups delay 2");
            // The bare number 2 is read as hours, as the echoed 0D 02H 00M 00S shows.
            Assert.Equal("Changed delay to: 0D 02H 00M 00S ", alice.Messages.Last());
            server.Type("alice", "/backups count 5");
            Assert.Equal("Changed count to: 5 ", alice.Messages.Last());
            server.Type("alice", "/backups enable");
            Assert.StartsWith("Enabled, with delay: 0D 02H 00M 00S", alice.Messages.Last());
            server.Type("alice", "/backups stats");
            // Auto-start is still False here because no config file set Autobackup.
            Assert.StartsWith("Delay: 0D 02H 00M 00S, Max Backups:5, Auto-start:False, <font color='lime'>Currently enabled: YES", alice.Messages.Last());
            server.Type("alice", "/backups disable");
            // This reply ends with a newline, which Assert.Equal has to match exactly.
            Assert.Equal("Disabled.\n", alice.Messages.Last());
            server.Type("alice", "/backups stats");
            Assert.Contains("Currently enabled: NO", alice.Messages.Last());
        }

        [Fact]
        public void CycleDeletesOldestBackupMakesNewOneAndReArmsUntilDisabled()
        {
            ServerMain server = TestServer.Start();
            Directory.CreateDirectory(GamePaths.Backups);
            // Five files seeded with a count of 4 means a cycle has one backup too many to delete
            // before it adds its own.
            for (int day = 1; day <= 5; day++)
            {
                File.WriteAllText(Path.Combine(GamePaths.Backups, "default-2000-01-0" + day + "_00-00-00.vcdbs"), "");
                Thread.Sleep(20);   // the oldest is found by creation time
            }
            ServerPlayer alice = server.Join("alice", "admin");
            server.Type("alice", "/backups count 4");
            server.Type("alice", "/backups enable");

            // After the first wait there are 5 files: the 5 seeded files, less the oldest one,
            // plus one new backup.
            server.Wait(TimeSpan.FromHours(4));
            string[] backups = Backups();
            Assert.Equal(5, backups.Length);
            Assert.DoesNotContain("default-2000-01-01_00-00-00.vcdbs", backups);
            string made = backups.Last();
            // The new backup does not follow the seeded default-2000- naming, which is how the
            // test tells it apart.
            Assert.DoesNotContain("default-2000-", made);
            server.Type("alice", "/backups stats");
            Assert.Contains("Last Backup attempt: ", alice.Messages.Last());
            Assert.Contains("Next backup due: ", alice.Messages.Last());
            // The stats reply quotes the file name made by the last attempt.
            Assert.Contains("'" + made + "'", alice.Messages.Last());

            // The second cycle removes the next oldest file, day 02, and adds a second backup,
            // leaving 3 seeded files and 2 new ones.
            server.Wait(TimeSpan.FromHours(4));
            backups = Backups();
            Assert.DoesNotContain("default-2000-01-02_00-00-00.vcdbs", backups);
            Assert.Equal(2, backups.Count(name => !name.StartsWith("default-2000-")));

            server.Type("alice", "/backups disable");
            // After disable, eight more hours change nothing, and Assert.Equal compares the two
            // listings element by element.
            server.Wait(TimeSpan.FromHours(8));
            Assert.Equal(backups, Backups());
        }

        [Fact]
        public void AutobackupStartsCycleWhenServerRuns()
        {
            // Nobody joins or types a command here, so the single backup can only come from the
            // cycle that Autobackup started.
            ServerMain server = TestServer.Start("{ \"Autobackup\": true }");
            server.Wait(TimeSpan.FromHours(4));
            Assert.Single(Backups());
        }

        [Fact]
        public void BackupsRefusesBadValuesUnknownWordsAndPlayersWithoutControlServer()
        {
            ServerMain server = TestServer.Start();
            ServerPlayer alice = server.Join("alice", "admin");
            server.Type("alice", "/backups");
            Assert.StartsWith("supply more command arguments", alice.Messages.Last());
            server.Type("alice", "/backups delay 0");
            Assert.StartsWith("Wrong time delay value", alice.Messages.Last());
            // Here 3 is refused, while count 4 and count 5 are accepted in the other tests.
            server.Type("alice", "/backups count 3");
            Assert.StartsWith("Wrong quantity value", alice.Messages.Last());
            server.Type("alice", "/backups sometimes");
            Assert.StartsWith("Unknown parameter", alice.Messages.Last());

            // Bob's suplayer role lacks the rights needed for /backups, and alice's stats
            // afterwards confirm his enable had no effect.
            ServerPlayer bob = server.Join("bob", "suplayer");
            server.Type("bob", "/backups enable");
            Assert.DoesNotContain(bob.Messages, message => message.StartsWith("Enabled"));
            server.Type("alice", "/backups stats");
            Assert.Contains("Currently enabled: NO", alice.Messages.Last());
        }
    }
}
