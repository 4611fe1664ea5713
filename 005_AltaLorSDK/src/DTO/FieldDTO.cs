/*
 * Builds a tree of worksheet fields for display or export: each node copies a WorksheetFields
 * record's metadata and fills Data with a value chosen by DbObject from the scenario info, the
 * patient, or one of three role and environment mapping lists on the info. Children come from the
 * field's InverseParentNavigation; when that is empty and a lookUpFields list is given, they come
 * from lookup entries whose Parent equals the field's FieldId. Each child is built recursively
 * with the same info, patient and lookup list. GetPropertyValue does the reflection reads for the
 * plain property and dotted-path cases.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class FieldDTO
    {
        public string Label { get; set; }
        public string DisplayAs { get; set; }
        /// <summary>
        /// String form of the resolved value, or null when the source or property yields nothing.
        /// </summary>
        public string Data { get; set; }
        public bool ExportOnly { get; set; }
        public string DbObject { get; set; }
        public string DbField { get; set; }
        public List<FieldDTO> Subfields { get; set; }

        /// <summary>
        /// Subfields starts as an empty list so callers can add children without a null check.
        /// </summary>
        public FieldDTO()
        {
            Subfields = new List<FieldDTO>();
        }

        public FieldDTO(WorksheetFields field, ScenarioInformation info, Patients patient, List<WorksheetFields> lookUpFields = null)
        {
            Subfields = new List<FieldDTO>();

            Label = field.Label;
            DisplayAs = field.DisplayAs;
            DbObject = field.DbObject;
            DbField = field.DbField;
            ExportOnly = field.ExportOnly;

            // SET THE DATA using  the DBOBJECT and FIELD Values

            if (field.DbObject != null)
            {
                // DbField names a property of info directly; GetPropertyValue throws
                // ArgumentException if DbField is null.
                if (field.DbObject == "ScenarioInfo")
                {
                    var v = GetPropertyValue(info, field.DbField);
                    if (v != null)
                    {
                        Data = v.ToString();
                    }
                    else
                    {
                        Data = null;
                    }
                }
                else if (field.DbObject == "Patient")
                {
                    var v = GetPropertyValue(patient, field.DbField);
                    if (v != null)
                    {
                        // Date fields are stringified and parsed back with the current culture,
                        // then formatted as yyyy-MM-dd, so any time part is dropped; a string that
                        // cannot be parsed throws FormatException.
                        if (DisplayAs != "date")
                        {
                            Data = v.ToString();
                        }
                        else
                        {
                            Data = DateTime.Parse(v.ToString()).ToString("yyyy-MM-dd");
                        }
                    }
                    else
                    {
                        Data = null;
                    }

                }
                else if (field.DbObject == "SettingEnvironmentToScenarioMapping")
                {
                    // Checkbox entries match the environment by the field's Label, and a missing
                    // match leaves Data null; SingleOrDefault throws if two mappings match.
                    // "Other-Note" reads the Note of the mapping named "Other" instead.
                    if (field.DbField != "Other-Note")
                    {

                        var v = info.SettingEnvironmentToScenarioMapping.SingleOrDefault(x => x.SettingEnvironment.SettingEnvironment1 == field.Label)?.Checked;
                        if (v != null)
                        {
                            Data = v.ToString();
                        }
                    }
                    else
                    {
                        var v = info.SettingEnvironmentToScenarioMapping.SingleOrDefault(x => x.SettingEnvironment.SettingEnvironment1 == "Other")?.Note;
                        Data = v;
                    }
                }
                else if (field.DbObject == "LearnerRolesToScenarioMapping")
                {
                    // The text after the last '-' in DbField picks the column: "Checked" matches
                    // the role by Label, while for "Nurse-Value" the suffix is stripped and
                    // "Nurse" is matched against Role. Any other suffix leaves Data null.
                    if (field.DbField.Split('-').Last() == "Checked")
                    {
                        var v = info.LearnerRolesToScenarioMapping.SingleOrDefault(x => x.LearnerRole.Role == field.Label)?.Checked;
                        if (v != null)
                        {
                            Data = v.ToString();
                        }
                    }
                    else if (field.DbField.Split('-').Last() == "Value")
                    {
                        var fieldName = field.DbField.Replace("-Value", "");
                        var v = info.LearnerRolesToScenarioMapping.SingleOrDefault(x => x.LearnerRole.Role == fieldName)?.Value;
                        Data = v;
                    }
                }
                else if (field.DbObject == "ConfederateRoleToScenarioMapping")
                {
                    // Same scheme as the learner roles, applied to ConfederateRole.Role.
                    if (field.DbField.Split('-').Last() == "Checked")
                    {
                        var v = info.ConfederateRoleToScenarioMapping.SingleOrDefault(x => x.ConfederateRole.Role == field.Label)?.Checked;
                        if (v != null)
                        {
                            Data = v.ToString();
                        }
                    }
                    else if (field.DbField.Split('-').Last() == "Value")
                    {
                        var fieldName = field.DbField.Replace("-Value", "");
                        var v = info.ConfederateRoleToScenarioMapping.SingleOrDefault(x => x.ConfederateRole.Role == fieldName)?.Value;
                        Data = v;
                    }
                }
                else
                {
                    // Any other DbObject is treated as a property of info, read as the path
                    // "DbObject.DbField"; if that intermediate property is null, the inner call
                    // receives a null source and throws ArgumentException.
                    if (field.DbObject != null && field.DbField != null)
                    {
                        var v = GetPropertyValue(info, field.DbObject + "." + field.DbField);

                        if (v != null)
                        {
                            Data = v.ToString();
                        }
                        else
                        {
                            Data = null;
                        }
                    }
                }

            }
            // The matched lookup entries are assigned back onto the passed-in field, so the
            // caller's entity is changed.
            if (lookUpFields != null && (field.InverseParentNavigation == null || field.InverseParentNavigation.Any() == false))
            {
                if (lookUpFields.Any(p => p.Parent != null &&
                        p.Parent == field.FieldId))
                {
                    field.InverseParentNavigation = lookUpFields.Where(p => p.Parent != null &&
                        p.Parent == field.FieldId).ToList();
                }
            }

            // Children are sorted by Order, and lookUpFields is passed down so deeper levels can
            // find their own children.
            foreach (var subfield in field.InverseParentNavigation.OrderBy(x => x.Order))
            {
                Subfields.Add(new FieldDTO(subfield, info, patient, lookUpFields));
            }

        }


        /// <summary>
        /// Splits the name at the first dot only and passes alreadySplit = true to both halves, so
        /// one level of nesting is resolved. A property that is not found returns null rather than
        /// throwing; a null src or propName throws ArgumentException.
        /// </summary>
        public static object GetPropertyValue(object src, string propName, bool alreadySplit = false)
        {
            if (src == null) throw new ArgumentException("Value cannot be null.", "src");
            if (propName == null) throw new ArgumentException("Value cannot be null.", "propName");

            if (propName.Contains(".") && !alreadySplit)
            {
                var temp = propName.Split(new char[] { '.' }, 2);
                return GetPropertyValue(GetPropertyValue(src, temp[0], true), temp[1], true);
            }
            else
            {
                var prop = src.GetType().GetProperty(propName);
                return prop != null ? prop.GetValue(src, null) : null;
            }
        }



    }
}
