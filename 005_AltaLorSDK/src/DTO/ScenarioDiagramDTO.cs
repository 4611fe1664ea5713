using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO;

public class ScenarioDiagramDTO
{
    public string startNode { get; set; }
    public Guid? justAdded { get; set; }
    // all of the patient condition phases in the database, sorted by phase number, needed for graphviz
    public string[] phases { get; set; }
    //all the patient condition nodes in the database

    public string[] nodes { get; set; }
    // each of the phases with connections to the nodes in that phase
    public Dictionary<Guid, String[]> nodesGroupedByPhase { get; set; }
    public Dictionary<Guid, String[]> connections { get; set; }
    //the json object that goes next to labels, colors to create the json data, key is phase phaseId(guid), and the object is our custom object created above
    public Dictionary<Guid, PhaseMetadata> phasesMetadata { get; set; }
    // key is the node id, the value is the label, color, order (for formatting purposes only, does not affect order when run)
    public Dictionary<Guid, NodeMetadata> nodesMetadata { get; set; }

    public ScenarioDiagramDTO()
    {
        nodesGroupedByPhase = new Dictionary<Guid, string[]>();
        connections = new Dictionary<Guid, string[]>();
        phasesMetadata = new Dictionary<Guid, PhaseMetadata>();
        nodesMetadata = new Dictionary<Guid, NodeMetadata>();
    }

    /// <summary>
    /// Needs exactly one condition at phase number 1 with order 1; Single throws if there is none
    /// or more than one.
    /// </summary>
    public ScenarioDiagramDTO(Scenarios scenario, Palettes currentPalette, Guid? justAddedId)
    {
        this.startNode = scenario.PatientConditions.Single(condition => condition.Phase.PhaseNumber == 1 && condition.OrderInPhase == 1).PatientConditionId.ToString();
        this.justAdded = justAddedId;
        this.nodesGroupedByPhase = new Dictionary<Guid, string[]>();
        this.phasesMetadata = new Dictionary<Guid, PhaseMetadata>();
        this.nodesMetadata = new Dictionary<Guid, NodeMetadata>();
        this.connections = new Dictionary<Guid, string[]>();

        // Phase ids are ordered by phase number so the diagram lays phases out in sequence.
        phases = scenario.ScenarioPhases.OrderBy(x => x.PhaseNumber).Select(x => x.PhaseId.ToString()).ToArray();
        nodes = scenario.PatientConditions.Select(x => x.PatientConditionId.ToString()).ToArray();

        
        // Every phase gets an entry, even with no conditions, in which case its node array is
        // empty.
        foreach (var phase in scenario.ScenarioPhases)
        {
            // Add throws on a repeated phase id.
            nodesGroupedByPhase.Add(phase.PhaseId, scenario.PatientConditions.Where(con => con.PhaseId == phase.PhaseId).Select(x => x.PatientConditionId.ToString()).ToArray());
            phasesMetadata.Add(phase.PhaseId, new PhaseMetadata
            {
                label = phase.PhaseLabel,
                phaseNumber = phase.PhaseNumber
            });
        }
        
        foreach (var condition in scenario.PatientConditions)
        {
            // SingleOrDefault gives null when the palette lacks the condition's color, and reading
            // ColorCode then throws.
            nodesMetadata.Add(condition.PatientConditionId, new NodeMetadata
            {
                label = condition.Name,
                fillcolor = currentPalette.PaletteColors.SingleOrDefault(x => x.ColorId == condition.Color).ColorCode,
                style = "filled",
                order = condition.OrderInPhase
            });
            // Conditions without outgoing connections get no key in connections at all, not an
            // empty array.
            if (condition.PatientConditionConnections.Count() > 0)
            {
                connections.Add(condition.PatientConditionId, condition.PatientConditionConnections.Select(x => mapEnd(x.TargetCondition)).ToArray());
            }
        }
    }

    /// <summary>
    /// A null target marks a connection that ends the scenario, shown as the "END" node.
    /// </summary>
    public static string mapEnd(Guid? target)
    {
        if (target == null) return "END";
        else return target.ToString();
    }

}

public class NodesGroupedByPhase
{
    public List<int[]> nodesByPhase { get; set; }

    public NodesGroupedByPhase()
    {
        nodesByPhase = new List<int[]>();
        // The default instance always starts with one fixed group of three ids.
        int[] arr = new int[] { 2, 3, 4 };
        nodesByPhase.Add(arr);
    }
}

public class ConnectionsObject
{
    public List<int[]> connections { get; set; }
    public ConnectionsObject()
    {
        connections = new List<int[]>();
    }
};

public class PhaseMetadata
{
    public string label { get; set; }
    public int phaseNumber { get; set; }
}
public class NodeMetadata
{
    public string label { get; set; }
    public string fillcolor { get; set; }
    public string style { get; set; }
    public int order { get; set; }

}
