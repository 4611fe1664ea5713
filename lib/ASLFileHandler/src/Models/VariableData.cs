/*
 * Holds one variable's type, unit, optional module and name, and text value, and has two separate
 * notification paths. Setting Value stores the value and raises SendEvent. SetValue stores it and
 * raises ValueChanged. The sender overload of SetValue copies the value from another VariableData,
 * so it can be attached as a SendEvent handler to pass values from one instance to another.
 */
namespace AltaLor.SDK.Handlers.Models;

using System;

public class VariableData
{
    private string  _type;
    private string _value;
    private string  _unit;
    /// <summary>
    /// These two fields are set only by the constructors that take Module and Variable, and stay
    /// null otherwise.
    /// </summary>
    private readonly string  _module;
    private readonly string  _variable;
    
    public event EventHandler SendEvent;

    private void OnSend(EventArgs e)
    {
        SendEvent?.Invoke(this, e);
    }
    
    private EventHandler _valueChanged;

    /// <summary>
    /// A handler attached to a variable that holds a value is called with it at once, so one
    /// attached after a subscription's answer gets the value the connector held.
    /// </summary>
    public event EventHandler ValueChanged
    {
        add { _valueChanged += value; if (_value != null) value(this, EventArgs.Empty); }
        remove => _valueChanged -= value;
    }

    private void OnValueChanged(EventArgs e)
    {
        _valueChanged?.Invoke(this, e);
    }

    public string Module => _module;
    public string Variable => _variable;
    public string Type => _type;

    public string Value
    {
        get => _value;
        set
        {
            _value = value;
            // Only SendEvent is raised here, so this instance's ValueChanged handlers are not
            // called.
            OnSend(EventArgs.Empty);
        }
    }

    public string Unit => _unit;

    public VariableData(string Type, string Unit)
    {
        _unit = Unit;
        _type = Type;
    }
    
    public VariableData(string Type, string Unit, string Module, string Variable)
    {
        _module = Module;
        _variable = Variable;
        _unit = Unit;
        _type = Type;
    }

    public VariableData(string Type, string Unit, string Value)
    {
        _unit = Unit;
        _type = Type;
        _value = Value;
    }
    
    public VariableData(string Type, string Unit, string Value, string Module, string Variable)
    {
        _module = Module;
        _variable = Variable;
        _value = Value;
        _unit = Unit;
        _type = Type;
    }

    /// <summary>
    /// Changes type and unit without raising either event.
    /// </summary>
    public void SetInfo(string Type, string Unit)
    {
        _type = Type;
        _unit = Unit;
    }
    
    public void SetValue(object sender, EventArgs e)
    {
        // A sender that is not a VariableData makes d null, and the next line then throws
        // NullReferenceException.
        var d = sender as VariableData;
        _value = d.Value;
        OnValueChanged(EventArgs.Empty);
    }

    public void SetValue(string value)
    {
        _value = value;
        OnValueChanged(EventArgs.Empty);
    }
}
