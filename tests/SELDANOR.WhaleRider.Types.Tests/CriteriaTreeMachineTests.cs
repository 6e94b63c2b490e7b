/*
 * Drives CriteriaTreeMachine.Step minute by minute over small criteria trees. A signal counts as
 * true when its name appears in the step's string. After each step the tests check whether Step
 * reported a terminal result and which node each route now stands on. The first test also records
 * comply and reset callbacks into one shared list. It persists the machine to BSON partway
 * through, then restores it onto a freshly built tree. The second test checks how a TIMEOUT and a
 * sibling ABORT interact.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using SELDANOR.Framework.Common.Utils;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;

namespace SELDANOR.WhaleRider.Types.Tests;

public class CriteriaTreeMachineTests
{
    [Fact]
    public void StepsThroughEnterStreakForAbortAndTimeoutAcrossARestore()
    {
        // root: A held for 2 one-minute bars; then entry (B AND NOT C for 2 min, TIMEOUT 5 min) beside stop (C, ABORT).
        CriteriaNode Root() => new()
        {
            Id = "root", ComplyExpression = "A",
            Children =
            [
                new() { Id = "entry", ComplyExpression = "B AND NOT C", MinTimeToComply = TimeSpan.FromMinutes(2), Timeout = TimeSpan.FromMinutes(5) },
                new() { Id = "stop", ComplyExpression = "C", Effect = CriteriaEffect.ABORT }
            ]
        };
        // Only A has a streak: it must hold for two one-minute bars before root complies.
        var configs = new[]
        {
            new SignalConfig { Name = "A", StreakBarInterval = Interval.ONE_MINUTE, MinStreakBars = 2 },
            new SignalConfig { Name = "B" }, new SignalConfig { Name = "C" }
        };
        var root = Root();
        var machine = new CriteriaTreeMachine();
        var events = new List<string>();

        (bool, string) Step(int minute, string on)
        {
            // Names are single letters, so a substring test is enough: "BC" turns on B and C but
            // not A.
            var signals = configs.ToDictionary(c => c.Name, c => (on.Contains(c.Name), c));
            var terminal = machine.Step(new ComplianceChecker(), root, signals, false, new DateTime(2024, 1, 2, 10, minute, 0, DateTimeKind.Utc),
                n => events.Add("comply " + n.Id), n => events.Add("reset " + n.Id));
            return (terminal, string.Join(",", machine.Routes.Select(r => r.Current.Node.Id)));
        }

        // At minute 0, A has held for only one bar, so the route stays on root.
        Assert.Equal((false, "root"), Step(0, "A"));
        // A's second bar meets the streak, and root hands its route on to both children.
        Assert.Equal((false, "entry,stop"), Step(1, "A"));
        Assert.Equal((false, "entry,stop"), Step(2, "B"));
        // C holds, so stop (ABORT) complies and sends both routes back to root, firing "comply
        // stop" and then "reset stop". B's FOR had run for only one minute.
        Assert.Equal((false, "root"), Step(3, "BC"));
        Assert.Equal((false, "root"), Step(4, "A"));
        // A is held again at minutes 4 and 5, so the routes return to entry and stop. Entry is
        // reached at minute 5, which starts its 5-minute TIMEOUT.
        Assert.Equal((false, "entry,stop"), Step(5, "A"));
        Assert.Equal((false, "entry,stop"), Step(6, "B"));

        // The snapshot is taken after minute 6, with B's FOR one step old.
        var stored = machine.ToBson();

        // At minute 8, B has held for 2 minutes since minute 6, so entry complies and Step reports
        // terminal.
        Assert.Equal((true, "entry,stop"), Step(8, "B"));

        // Persisted mid-FOR without the nodes, then re-pointed at a freshly loaded tree; the FOR timing survives,
        // and the TIMEOUT returns the route to its restored start node.
        machine = BsonSerializer.Deserialize<CriteriaTreeMachine>(stored);
        root = Root();
        machine.RestoreCurrentNodes(root);
        // The restored machine continues from minute 6. At minute 7 only one minute has passed, so
        // the FOR is not met yet.
        Assert.Equal((false, "entry,stop"), Step(7, "B"));
        Assert.Equal((true, "entry,stop"), Step(8, "B"));
        // At minute 11 no signal holds. Six minutes since entry was reached at minute 5 exceeds
        // its 5-minute TIMEOUT, so that route goes back to root and fires "reset entry". The stop
        // route stays where it is.
        Assert.Equal((false, "root,stop"), Step(11, ""));
        // "comply entry" appears twice: once from the first machine's minute 8 and once from the
        // restored one's.
        Assert.Equal(new[] { "comply root", "comply stop", "reset stop", "comply root", "comply entry", "comply entry", "reset entry" }, events);
    }

    [Fact]
    public void AnAbortBesideARouteTimedOutBackToTheParentLeavesOneRouteThere()
    {
        // enter (A) -> cross (B, TIMEOUT 1 min) beside bail (C, ABORT); cross times out back to enter, then bail aborts.
        var root = new CriteriaNode
        {
            Id = "enter", ComplyExpression = "A",
            Children =
            [
                new() { Id = "cross", ComplyExpression = "B", Timeout = TimeSpan.FromMinutes(1) },
                new() { Id = "bail", ComplyExpression = "C", Effect = CriteriaEffect.ABORT }
            ]
        };
        var configs = new[] { new SignalConfig { Name = "A" }, new SignalConfig { Name = "B" }, new SignalConfig { Name = "C" } };
        var machine = new CriteriaTreeMachine();
        string Step(int minute, string on)
        {
            machine.Step(new ComplianceChecker(), root, configs.ToDictionary(c => c.Name, c => (on.Contains(c.Name), c)), false,
                new DateTime(2024, 1, 2, 10, minute, 0, DateTimeKind.Utc), null, null);
            return string.Join(",", machine.Routes.Select(r => r.Current.Node.Id));
        }

        // Enter has no streak or FOR, so A at minute 0 moves it straight on to cross and bail.
        Assert.Equal("cross,bail", Step(0, "A"));
        // At minute 2, cross's 1-minute TIMEOUT has passed, so its route returns to enter while
        // bail's route stays.
        Assert.Equal("enter,bail", Step(2, ""));
        // Bail's ABORT also lands on enter. The two routes now on the same node collapse into one.
        Assert.Equal("enter", Step(3, "C"));
        Assert.Equal("cross,bail", Step(4, "A"));
    }
}
