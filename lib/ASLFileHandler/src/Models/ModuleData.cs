/*
 * Holds a module's variables keyed by name. AddVariable throws on a duplicate name. The setter and
 * the constructor store the caller's dictionary itself.
 */
namespace AltaLor.SDK.Handlers.Models;

using System.Collections.Generic;

public class ModuleData
{
    private Dictionary<string, VariableData> _variables = new();

    public Dictionary<string, VariableData> Variables
    {
        get => _variables;
        set => _variables = value;
    }

    public ModuleData()
    {
    }

    public ModuleData(Dictionary<string, VariableData> Variables) => _variables = Variables;

    public void AddVariable(string VariableName, VariableData Variable) => Variables.Add(VariableName, Variable);
}
