/*
 * These tests run /rules with and without a rules file and check /rules accept, which is recorded
 * in RulesAccepted, announced to administrators, and moves a suvisitor to suplayer only when
 * RuleRoleChangerEnabled is set.
 */
using System.Linq;
using Vintagestory.Server;
using Xunit;

namespace AdminToolkit.Tests
{
    /// <summary>
    /// /rules and /rules accept.
    /// </summary>
    public class RulesCommandTests
    {
        [Fact]
        public void RulesShowsEachLineAndAcceptPromotesWhenEnabled()
        {
            // The second argument becomes Rules/rules_en.txt, and each of its lines is sent to the
            // player as its own message.
            ServerMain server = TestServer.Start("{ \"RuleRoleChangerEnabled\": true }", "Be kind.\nNo griefing.\n");
            ServerPlayer alice = server.Join("alice", "admin");
            ServerPlayer bob = server.Join("bob", "suvisitor");
            server.Type("bob", "/rules");
            // Skip(1) passes over the join reminder that bob got for never accepting the rules.
            Assert.Equal(new[] { "Be kind.", "No griefing." }, bob.Messages.Skip(1).Take(2));
            server.Type("bob", "/rules accept");
            // Alice is an administrator, so the announcement reaches her.
            Assert.Equal("bob HAS ACCEPTED THE RULES!", alice.Messages.Last());
            // The flag is stored as the string "True", not as a bool.
            Assert.Equal("True", bob.ServerData.CustomPlayerData["RulesAccepted"]);
            Assert.Equal("suplayer", bob.Role.Code);
        }

        [Fact]
        public void RulesBranches()
        {
            ServerMain server = TestServer.Start();
            ServerPlayer bob = server.Join("bob", "suvisitor");
            server.Type("bob", "/rules");
            Assert.Equal("* MISSING RULES FILE ! *", bob.Messages.Last());
            // Any word other than accept only repeats the instruction and records nothing.
            server.Type("bob", "/rules agree");
            Assert.Equal("bob type in chat console: /rules accept", bob.Messages.Last());
            Assert.False(bob.ServerData.CustomPlayerData.ContainsKey("RulesAccepted"));

            // Acceptance is still recorded without the role changer, which is why the next accept
            // is refused.
            server.Type("bob", "/rules accept");
            Assert.Equal("suvisitor", bob.Role.Code);   // role changer not enabled
            server.Type("bob", "/rules accept");
            Assert.Equal("bob ALREADY ACCEPTED RULES!", bob.Messages.Last());
            server.Leave("bob");
            server.Join("bob", "suvisitor");
            // Once RulesAccepted is stored, joining again no longer brings up the /rules reminder.
            Assert.DoesNotContain("/rules", bob.Messages.Last());
        }
    }
}
