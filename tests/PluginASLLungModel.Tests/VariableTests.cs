/*
 * Checks that lung-model values written with a decimal point reach the lung model with a decimal
 * point even when the current culture writes decimals with a comma. A ParameterHandler connected
 * as a second client watches the "(lung_model)" variables that LungModelHandler writes.
 */
using System.Globalization;
using Xunit;
using PipeConnector.ClientDataHandler;
using PipeConnector.Tests;
using Plugin_ASLLungModel;

namespace PluginASLLungModel.Tests
{
    public class VariableTests
    {
        private const string Module = "(lung_model)";

        [Fact]
        public void FractionalValuesReachTheLungModelWithADecimalPointOnACommaDecimalMachine()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                using var standIn = new StandIn();
                var handler = new LungModelHandler();
                handler.Connect(StandIn.Connect("ASLLungModel"));
                var watcher = new ParameterHandler(StandIn.Connect("ALSMonitor"));
                watcher.Subscribe(Module, new[] { "r_trachea_in", "r_trachea_out", "r_right_in", "r_right_out", "c_left_s0_a1", "c_right_s0_a1" }, true);
                string value(string Name) => watcher.Modules[Module].Variables[Name].Value;

                // The culture changes only after connecting and subscribing, and the finally block
                // restores it so that later tests do not run under de-DE.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                handler.Compliance = "62.5";
                handler.Resistance = "22.5";
                handler.RRight = "2.5";

                // 62.5 is the total over both lungs: 1000 / 32 + 1000 / 32 = 62.5, so each side
                // reads 32.
                StandIn.WaitFor(() => value("c_left_s0_a1") == "32" && value("c_right_s0_a1") == "32"
                    && value("r_trachea_in") == "22.5" && value("r_trachea_out") == "22.5"
                    && value("r_right_in") == "2.5" && value("r_right_out") == "2.5");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
