// Stand-in for the patient-simulator host's API: the manikin's named parameters. Each keeps its
// value in memory and raises ValueChanged when the value changes.
using System.Collections.Generic;
using System.ComponentModel;

namespace LaerdalSimulatorAPI
{
    public interface IValueChanged
    {
        event PropertyChangedEventHandler ValueChanged;
    }

    public interface IParameterAppValue<T> : IValueChanged
    {
        T Value { get; set; }
        /// <summary>True until a value has been set.</summary>
        bool IsNull { get; }
    }

    public interface IParameterModelDouble : IValueChanged
    {
        double Value { get; }
    }

    public interface IParameterModelEnum
    {
        int Value { get; set; }
    }

    public interface IParameterModelInteger
    {
        int Value { get; set; }
    }

    public interface IParameterAppEventBool : IValueChanged
    {
        bool Value { get; }
        void Trigger();
    }

    internal class Parameter<T> : IParameterAppValue<T>
    {
        private readonly object gate = new object();
        private T value;
        private bool isNull = true;

        public event PropertyChangedEventHandler ValueChanged;

        public bool IsNull { get { return isNull; } }

        public T Value
        {
            get { return value; }
            set
            {
                lock (gate)
                {
                    if (!isNull && EqualityComparer<T>.Default.Equals(this.value, value)) return;
                    this.value = value;
                    isNull = false;
                }
                ValueChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }

    /// <summary>An event parameter: each Trigger raises ValueChanged; Value is true once triggered.</summary>
    internal class EventBool : IParameterAppEventBool
    {
        public event PropertyChangedEventHandler ValueChanged;

        public bool Value { get; private set; }

        public void Trigger()
        {
            Value = true;
            ValueChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    internal class ModelDouble : Parameter<double>, IParameterModelDouble { }

    internal class ModelInteger : Parameter<int>, IParameterModelInteger, IParameterModelEnum { }
}
