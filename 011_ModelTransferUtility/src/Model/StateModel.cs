/*
 * Converts disease states and their affected parameters between the database entity types and
 * plain serializable models, so a set of states can be written to a .pat file and read back.
 * StateModel builds its ParameterModel list from the entity's parameters, and converts back to an
 * entity through each ParameterModel. StateModelBinder limits a read to constructing the types
 * these models produce.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace ModelTransferUtility.Model
{
    [Serializable()]
    public class ParameterModel
    {
        public long AffectedParameterID { get; set; }
        public double? MildValue { get; set; }
        public double? ModerateValue { get; set; }
        public double SevereValue { get; set; }
        public long VariableID { get; set; }
        

        /// <summary>
        /// Copies one database parameter. The mild and moderate values are set only when present,
        /// so a missing value stays null here rather than becoming zero.
        /// </summary>
        public ParameterModel(DiseaseStateDB.AffectedParameters param)
        {
           AffectedParameterID = param.AffectedParameterID;
            if (param.MildValue != null)
            MildValue = (double)param.MildValue;
            if (param.ModerateValue != null)
            ModerateValue = (double)param.ModerateValue;
            SevereValue = param.SevereValue;
            VariableID = param.VariableID;
          
        }

        /// <summary>
        /// Builds a new entity from the model. A null mild or moderate value is skipped, leaving
        /// whatever default the new entity has for it.
        /// </summary>
        public DiseaseStateDB.AffectedParameters ConvertToDbParam()
        {
            DiseaseStateDB.AffectedParameters paramOut = new DiseaseStateDB.AffectedParameters();

            paramOut.AffectedParameterID = AffectedParameterID;
            if (MildValue != null)
                paramOut.MildValue = MildValue;
            if (ModerateValue != null)
                paramOut.ModerateValue = ModerateValue;
            paramOut.SevereValue = SevereValue;
            paramOut.VariableID = VariableID;
            

            return paramOut;

        }
        
    }

    [Serializable()]
    public class StateModel 
    {
        public string Name { get; set; }

        public string ImageSource { get; set; }

        public long PatientTypeID { get; set; }

        public long Immutable { get; set; }

        public long StateID { get; set; }
        public long PatTypStateID { get; set; }

        public ObservableCollection<ParameterModel> AffectedParameters { get; set; }


        /// <summary>
        /// Copies the entity's columns and wraps each of its parameters in a ParameterModel,
        /// keeping the entity's order.
        /// </summary>
        public StateModel(DiseaseStateDB.States state)
        {
            Name = state.Name;
            ImageSource = state.ImageSource;
            PatientTypeID = state.PatientTypeID;
            Immutable = state.Immutable;
            StateID = state.StateID;
            // A state with no PatTypStateID takes its own StateID, so a saved model always carries
            // a value; for example, StateID 7 with no PatTypStateID gives PatTypStateID 7.
            if (state.PatTypStateID.HasValue)
            {
                PatTypStateID = state.PatTypStateID.Value;
            }

            else
            {
                PatTypStateID = StateID;
            }

            AffectedParameters = new ObservableCollection<ParameterModel>();
            foreach (var param in state.AffectedParameters)
            {
                ParameterModel p = new ParameterModel(param);
                AffectedParameters.Add(p);
            }
        }

        /// <summary>
        /// Produces a new entity not tied to any context. Each parameter is converted and added to
        /// the collection the new entity exposes, and PatTypStateID is always set from the model.
        /// </summary>
        public DiseaseStateDB.States ConvertToDbState()
        {
            DiseaseStateDB.States stateOut = new DiseaseStateDB.States();
            stateOut.Name = this.Name;
            stateOut.ImageSource = this.ImageSource;
            stateOut.PatientTypeID = this.PatientTypeID;
            stateOut.Immutable = this.Immutable;
            stateOut.StateID = this.StateID;
            stateOut.PatTypStateID = this.PatTypStateID;

             foreach (var param in AffectedParameters)
             {
                 stateOut.AffectedParameters.Add(param.ConvertToDbParam());
             }

            return stateOut;
        }


    }
    

    /// <summary>
    /// Binds only the types that ExportModels writes to a .pat file; a file naming any other type
    /// is refused instead of constructing it.
    /// </summary>
    public class StateModelBinder : SerializationBinder
    {
        // StateModel's parameters are an ObservableCollection, written with its list and monitor.
        private static readonly Type[] Written =
        {
            typeof(StateModel), typeof(ParameterModel), typeof(ObservableCollection<ParameterModel>), typeof(List<ParameterModel>),
            typeof(ObservableCollection<>).GetNestedType("SimpleMonitor", System.Reflection.BindingFlags.NonPublic).MakeGenericType(typeof(ParameterModel))
        };

        /// <summary>
        /// Resolves the type from its assembly-qualified name. A name that cannot be resolved
        /// yields null, which is not in the list, so it is refused the same way as an unlisted type
        /// and the deserialize call fails with SerializationException.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (!Written.Contains(type))
            {
                throw new SerializationException("A model file may not hold " + typeName + ".");
            }
            return type;
        }
    }
}
