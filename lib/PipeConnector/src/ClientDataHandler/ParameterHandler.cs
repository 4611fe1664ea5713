using AltaLor.SDK.Handlers.Models;
using PipeConnector.ClientDataHandler.Parameter;

namespace PipeConnector.ClientDataHandler
{
    /// <summary>
    /// Keeps the module variables this client subscribed to. The connector tells every subscriber
    /// of a variable when it changes, which raises the variable's ValueChanged. Assigning a
    /// variable's Value, or calling Set, sends the new value to the connector; between BeginSet
    /// and EndSet the values are gathered and sent as one set.
    /// </summary>
    public class ParameterHandler : SpecificHandler
    {
        public Dictionary<string, ModuleData> Modules = new Dictionary<string, ModuleData>();
        private readonly List<VariableRow> subscriptions = new List<VariableRow>();
        private List<VariableRow> batch;

        internal override string Name => "parameter";

        public ParameterHandler() { }

        public ParameterHandler(MainHandler Handler)
        {
            ConnectMainHandler(Handler);
        }

        public void ConnectMainHandler(MainHandler Handler)
        {
            Handler.AssignSpecificHandler(this);
        }

        /// <summary>
        /// With Handle the subscription is sent at once and the current values are in Modules when
        /// this returns (each handler attached to a variable then gets its value as a change);
        /// without it, it waits for SendSubscription.
        /// </summary>
        public void Subscribe(string Module, string[] Names, bool Handle)
        {
            lock (subscriptions)
            {
                subscriptions.AddRange(Names.Select(name => new VariableRow(Module, name, null, null, null)));
            }
            if (Handle) SendSubscription();
        }

        public void SendSubscription()
        {
            List<VariableRow> rows;
            lock (subscriptions)
            {
                rows = new List<VariableRow>(subscriptions);
                subscriptions.Clear();
            }
            if (rows.Count == 0) return;
            Main.Request(new Message { Handler = Name, Kind = "subscribe", Variables = rows });
        }

        /// <summary>
        /// The variables leave Modules at once; with Handle the connector is told to stop sending
        /// their changes.
        /// </summary>
        public void Unsubscribe(string Module, string[] Names, bool Handle)
        {
            lock (Modules)
            {
                if (Modules.TryGetValue(Module, out ModuleData module))
                {
                    foreach (string name in Names)
                    {
                        if (module.Variables.Remove(name, out VariableData variable)) variable.SendEvent -= VariableSent;
                    }
                }
            }
            if (Handle)
            {
                Main.Send(new Message { Handler = Name, Kind = "unsubscribe", Variables = Names.Select(name => new VariableRow(Module, name, null, null, null)).ToList() });
            }
        }

        public void BeginSet()
        {
            batch = new List<VariableRow>();
        }

        public void EndSet()
        {
            List<VariableRow> rows = batch;
            batch = null;
            if (rows != null && rows.Count > 0) SendSet(rows);
        }

        /// <summary>
        /// Names and Values are matched by position.
        /// </summary>
        public void Set(string Module, string[] Names, string[] Values)
        {
            var rows = Names.Select((name, i) => new VariableRow(Module, name, null, null, Values[i])).ToList();
            List<VariableRow> open = batch;
            if (open != null) open.AddRange(rows);
            else SendSet(rows);
        }

        private void SendSet(List<VariableRow> Rows)
        {
            Main.Send(new Message { Handler = Name, Kind = "set", Variables = Rows });
        }

        private void VariableSent(object sender, EventArgs e)
        {
            var variable = (VariableData)sender;
            Set(variable.Module, new[] { variable.Variable }, new[] { variable.Value });
        }

        /// <summary>
        /// "values" answers a subscription and adds what is new; "changed" tells a change, and
        /// raises ValueChanged on the variables still held.
        /// </summary>
        internal override void Handle(Message Message)
        {
            foreach (VariableRow row in Message.Variables ?? new List<VariableRow>())
            {
                VariableData variable = null;
                lock (Modules)
                {
                    if (!Modules.TryGetValue(row.Module, out ModuleData module))
                    {
                        if (Message.Kind != "values") continue;
                        Modules[row.Module] = module = new ModuleData();
                    }
                    if (!module.Variables.TryGetValue(row.Name, out variable))
                    {
                        if (Message.Kind != "values") continue;
                        variable = new VariableData(row.Type, row.Unit, row.Value, row.Module, row.Name);
                        variable.SendEvent += VariableSent;
                        module.Variables[row.Name] = variable;
                        continue;
                    }
                }
                if (Message.Kind == "changed" || variable.Value != row.Value) variable.SetValue(row.Value);
            }
        }
    }
}
