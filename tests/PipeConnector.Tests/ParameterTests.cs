using Xunit;
using System.Collections.Concurrent;
using PipeConnector.ClientDataHandler;

namespace PipeConnector.Tests
{
    public class ParameterTests
    {
        private static readonly string[] Names = { "r_trachea_in", "c_left_s0_a1" };

        [Fact]
        public void BatchSetInOneClientRaisesValueChangedInTheOther()
        {
            using var standIn = new StandIn();
            var setter = new ParameterHandler(StandIn.Connect("ASLLungModel"));
            // This watcher is built empty and connected afterwards. It subscribes with false and
            // then calls SendSubscription, and the next line expects the held value 5 at once.
            var watcher = new ParameterHandler();
            watcher.ConnectMainHandler(StandIn.Connect("ALSMonitor"));
            setter.Subscribe("(lung_model)", Names, true);
            watcher.Subscribe("(lung_model)", Names, false);
            watcher.SendSubscription();
            Assert.Equal("5", watcher.Modules["(lung_model)"].Variables["r_trachea_in"].Value);
            var seen = new ConcurrentDictionary<string, string>();
            foreach (string name in Names)
            {
                watcher.Modules["(lung_model)"].Variables[name].ValueChanged += (sender, e) => seen[name] = watcher.Modules["(lung_model)"].Variables[name].Value;
            }
            // Each handler gets the value held as it is attached.
            Assert.Equal("5", seen["r_trachea_in"]);
            // Cleared so that only changes from the batch below count.
            seen.Clear();

            setter.BeginSet();
            setter.Modules["(lung_model)"].Variables["r_trachea_in"].Value = "20";
            setter.Set("(lung_model)", new[] { "c_left_s0_a1" }, new[] { "30" });
            Thread.Sleep(200);
            // Between BeginSet and EndSet, both the property assignment and Set are held back, so
            // nothing may reach the watcher within 200 ms.
            Assert.Empty(seen);
            setter.EndSet();

            StandIn.WaitFor(() => seen.Count == 2);
            Assert.Equal("20", seen["r_trachea_in"]);
            Assert.Equal("30", seen["c_left_s0_a1"]);
        }

        [Fact]
        public void DiffAgainstListsOnlyChangedVariables()
        {
            using var standIn = new StandIn();
            MainHandler main = StandIn.Connect("QuickChoice");
            var parameters = new ParameterHandler(main);
            var config = new ConfigHandler(main);
            parameters.Subscribe("(spont_breath)", new[] { "breathing_rate" }, true);
            parameters.Modules["(spont_breath)"].Variables["breathing_rate"].Value = "22";
            // Waits until the connector holds the new rate, so that the diff lists it.
            StandIn.WaitFor(() => config.DiffAgainst("lung.vr3")["(spont_breath)"].Variables.Count == 1);

            var diff = config.DiffAgainst("lung.vr3");
            Assert.Empty(diff["(lung_model)"].Variables);
            Assert.Equal("22", diff["(spont_breath)"].Variables["breathing_rate"].Value);
            // SetConfigFile with an empty name and true returns the file's own value, 15.
            Assert.Equal("15", config.SetConfigFile("", true)["(spont_breath)"].Variables["breathing_rate"].Value);
        }

        [Fact]
        public void StartWithoutServerReturnsFalse()
        {
            // No connector serves this pipe name.
            Assert.False(new PipeClient().Start("NoConnectorHere"));
        }
    }
}
