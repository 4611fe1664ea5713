namespace PipeConnector.ClientDataHandler.Parameter
{
    /// <summary>
    /// One module variable as it travels on the pipe. Type and Unit are left out of sets.
    /// </summary>
    public record VariableRow(string Module, string Name, string Type, string Unit, string Value);
}
