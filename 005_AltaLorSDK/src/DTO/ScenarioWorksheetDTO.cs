/*
 * Turns a template list of worksheet fields plus one scenario's data into a list of FieldDTO
 * groups for display. The main constructor walks a fixed series of list sections, each found by
 * label or DbObject. For each section it strips the old non-button children, sometimes inserts an
 * add button, then appends one child field per mapping row from the scenario. Each new child also
 * goes into a working copy of the field list. At the end every top-level field in that copy is
 * wrapped in a FieldDTO together with the scenario, the patient and the whole working list.
 * Sections are edited in place on the template objects, so their child collections change for the
 * caller too.
 */
using AltaLor.SDK.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AltaLor.SDK.DTO
{
    /// <summary>
    /// Holds the built worksheet as an ordered list of top-level field groups.
    /// </summary>
    public class ScenarioWorksheetDTO
    {
        public List<FieldDTO> Worksheet { get; set; }
        /// <summary>
        /// Leaves Worksheet as an empty list rather than null, so callers can add groups without
        /// checking.
        /// </summary>
        public ScenarioWorksheetDTO()
        {
            Worksheet = new List<FieldDTO>();
        }
        /// <summary>
        /// Each Single lookup below throws if its section is missing from worksheet or matches more
        /// than once, so the template must hold exactly one field per section. The mapping
        /// collections on info and their navigation properties are read directly, so they must be
        /// non-null.
        /// </summary>
        public ScenarioWorksheetDTO(List<WorksheetFields> worksheet, ScenarioInformation info, Patients patient)
        {
            Worksheet = new List<FieldDTO>();
            // Copies only the list, not the fields. New items added to temp don't enter the
            // caller's list, but edits to a template field's children are seen by the caller.
            var temp = new List<WorksheetFields>(worksheet);
            // Matched by exact label and list display type, so a field with the same label but
            // shown another way is not picked.
            var PsychomotorSkillsRequired = temp.Single(x => x.Label == "Psychomotor Skills Required" && x.DisplayAs == "unorderedTextList");
            // Walks backwards so removing an element doesn't shift the ones not yet visited. Only
            // "button" children survive, which keeps an add button from an earlier build while
            // dropping its old list items.
            for (int i = PsychomotorSkillsRequired.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (PsychomotorSkillsRequired.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    PsychomotorSkillsRequired.InverseParentNavigation.Remove(PsychomotorSkillsRequired.InverseParentNavigation.ElementAt(i));
                }
            }

            if (PsychomotorSkillsRequired != null)
            {
                // An add button is inserted only when none survived the strip, so building again
                // from the same template doesn't stack a second button.
                if (PsychomotorSkillsRequired.InverseParentNavigation.Count == 0)
                {
                    PsychomotorSkillsRequired.InverseParentNavigation.Add(
                        InsertAddButton(PsychomotorSkillsRequired, "Add New Psychomotor Skill", "button", "PsychomotorSkillsToScenarioMapping"));
                }
            }

            // Each mapping row becomes an "li" child linked both ways, by ParentNavigation and by
            // the parent's FieldId. Adding it to temp makes it visible to FieldDTO; since its
            // Parent is set, it never becomes a top-level group.
            foreach (var ca in info.PsychomotorSkillsToScenarioMapping)
            {
                var NewItem = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = ca.Skill.Skill,
                    DisplayAs = "li",
                    ParentNavigation = PsychomotorSkillsRequired,
                    Parent = PsychomotorSkillsRequired.FieldId,
                    ExportOnly = false,
                    DbObject = "PsychomotorSkillsToScenarioMapping",
                    DbField = ca.Skill.Skill,
                };
                PsychomotorSkillsRequired.InverseParentNavigation.Add(NewItem);
                temp.Add(NewItem);
            }



            // Same strip, button and append steps as the psychomotor section, here for cognitive
            // activities.
            var cogActivities = temp.Single(x => x.Label == "Cognitive Activities Required" && x.DisplayAs == "unorderedTextList");
            for (int i = cogActivities.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (cogActivities.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    cogActivities.InverseParentNavigation.Remove(cogActivities.InverseParentNavigation.ElementAt(i));
                }
            }

            if (cogActivities != null)
            {
                if (cogActivities.InverseParentNavigation.Count == 0)
                {
                    cogActivities.InverseParentNavigation.Add(
                        InsertAddButton(cogActivities, "Add New Cognitive Activity", "button", "CognitiveActivitiesToScenarioMapping"));
                }
            }

            foreach (var ca in info.CognitiveActivitiesToScenarioMapping)
            {
                var NewItem = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = ca.CognitiveActivity.CognitiveActivity,
                    DisplayAs = "li",
                    ParentNavigation = cogActivities,
                    Parent = cogActivities.FieldId,
                    ExportOnly = false,
                    DbObject = "CognitiveActivitiesToScenarioMapping",
                    DbField = ca.CognitiveActivity.CognitiveActivity,
                };
                cogActivities.InverseParentNavigation.Add(NewItem);
                temp.Add(NewItem);
            }

            // An ordered list, matched on "orderedTextList" rather than the unordered type used
            // above.
            var learningGoals = temp.Single(x => x.Label == "Learning Goals" && x.DisplayAs == "orderedTextList");
            for (int i = learningGoals.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (learningGoals.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    learningGoals.InverseParentNavigation.Remove(learningGoals.InverseParentNavigation.ElementAt(i));
                }
            }

            if (learningGoals != null)
            {
                if (learningGoals.InverseParentNavigation.Count == 0)
                {
                    learningGoals.InverseParentNavigation.Add(
                        InsertAddButton(learningGoals, "Add New Learning Goal", "button", "LearningGoalsToScenarioMapping"));
                }
            }
            // Sorting on HasValue puts false before true, so goals without an Order come first,
            // then the rest by ascending Order. For example, orders null, 3, 1 come out as null,
            // 1, 3. OrderBy is stable, so goals without an Order keep their source order.
            var learningGoalsToAdd = info.LearningGoalsToScenarioMapping.OrderBy(x => x.Order.HasValue).ThenBy(x => x.Order).ToList();
            foreach (var lg in learningGoalsToAdd)
            {
                var NewItem = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = lg.LearningGoal.Goal,
                    DisplayAs = "li",
                    ParentNavigation = learningGoals,
                    Parent = learningGoals.FieldId,
                    ExportOnly = false,
                    DbObject = "LearningGoalsToScenarioMapping",
                    DbField = lg.LearningGoal.Goal,
                };
                learningGoals.InverseParentNavigation.Add(NewItem);
                temp.Add(NewItem);
            }

            var learningObjectives = temp.Single(x => x.Label == "Learning Objectives" && x.DisplayAs == "orderedTextList");
            for (int i = learningObjectives.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (learningObjectives.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    learningObjectives.InverseParentNavigation.Remove(learningObjectives.InverseParentNavigation.ElementAt(i));
                }
            }

            if (learningObjectives != null)
            {
                if (learningObjectives.InverseParentNavigation.Count == 0)
                {
                    learningObjectives.InverseParentNavigation.Add(
                        InsertAddButton(learningObjectives, "Add New Learning Objective", "button", "LearningObjectiveToScenarioMapping"));
                }
            }
            // Sorted like the goals: objectives without an Order first, then by ascending Order.
            var learningObjsToAdd = info.LearningObjectiveToScenarioMapping.OrderBy(x => x.Order.HasValue).ThenBy(x => x.Order).ToList();
            foreach (var lg in learningObjsToAdd)
            {

                var NewItem = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = lg.Objective.Objective,
                    DisplayAs = "li",
                    ParentNavigation = learningObjectives,
                    Parent = learningObjectives.FieldId,
                    ExportOnly = false,
                    DbObject = "LearningObjectiveToScenarioMapping",
                    DbField = lg.Objective.Objective,
                };
                learningObjectives.InverseParentNavigation.Add(NewItem);
                temp.Add(NewItem);
            }

            // Matches a top-level field whose label contains the text, not an exact label.
            var setEnvFieldGroup = temp.Single(x => x.Parent == null && x.Label.Contains("Setting Environment"));
            // Only button children are kept, and unlike the list sections above no add button is
            // inserted here when none remain.
            for (int i = setEnvFieldGroup.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (setEnvFieldGroup.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    setEnvFieldGroup.InverseParentNavigation.Remove(setEnvFieldGroup.InverseParentNavigation.ElementAt(i));
                }
            }
            // Environments flagged as default are left out; each remaining one becomes a checkbox
            // labelled with its name.
            var setEnvTypes = info.SettingEnvironmentToScenarioMapping.Where(x => x.SettingEnvironment.IsDefault == false);
            foreach (var setEnv in setEnvTypes)
            {
                var NewField = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = setEnv.SettingEnvironment.SettingEnvironment1,
                    DisplayAs = "checkbox",
                    ParentNavigation = setEnvFieldGroup,
                    Parent = setEnvFieldGroup.FieldId,
                    ExportOnly = false,
                    DbObject = "SettingEnvironmentToScenarioMapping",
                    DbField = setEnv.SettingEnvironment.SettingEnvironment1
                };
                setEnvFieldGroup.InverseParentNavigation.Add(NewField);
                temp.Add(NewField);
            }

            // Found by partial label among top-level fields, like the setting environment group.
            var learnerRolesFieldGroup = temp.Single(x => x.Parent == null && x.Label.Contains("Learner Roles"));
            // Roles are ordered by the role's own DefaultOrder, not by anything on the mapping
            // row.
            var learnerRolesTypes = info.LearnerRolesToScenarioMapping.Select(x => x.LearnerRole).OrderBy(x => x.DefaultOrder).ToList();
            for (int i = learnerRolesFieldGroup.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (learnerRolesFieldGroup.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    learnerRolesFieldGroup.InverseParentNavigation.Remove(learnerRolesFieldGroup.InverseParentNavigation.ElementAt(i));
                }
            }
            foreach (var setEnv in learnerRolesTypes)
            {
                // DbField tags the checkbox with the role name plus "-Checked", e.g.
                // "Nurse-Checked", and its quantity child with "-Value", e.g. "Nurse-Value", so
                // both map back to the same role.
                var NewField = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = setEnv.Role,
                    DisplayAs = "checkboxWithInfo",
                    ParentNavigation = learnerRolesFieldGroup,
                    Parent = learnerRolesFieldGroup.FieldId,
                    ExportOnly = false,
                    DbObject = "LearnerRolesToScenarioMapping",
                    DbField = setEnv.Role + "-Checked"
                };
                var NewFieldRoleValue = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = " Quantity",
                    DisplayAs = "text",
                    ParentNavigation = NewField,
                    Parent = NewField.FieldId,
                    ExportOnly = false,
                    DbObject = "LearnerRolesToScenarioMapping",
                    DbField = setEnv.Role + "-Value"
                };
                // The "Other" role gets an empty quantity label in place of " Quantity".
                if (NewField.Label == "Other")
                {
                    NewFieldRoleValue.Label = "";
                }
                NewField.InverseParentNavigation.Add(NewFieldRoleValue);
                learnerRolesFieldGroup.InverseParentNavigation.Add(NewField);
                // Only the role field goes into temp; its quantity child is reached through the
                // role's InverseParentNavigation.
                temp.Add(NewField);
            }

            var ConfederateRolesFieldGroup = temp.Single(x => x.Parent == null && x.Label.Contains("Confederate Roles"));
            // Clear drops every child, buttons included, so this section gets no add button and
            // holds only the roles added below.
            ConfederateRolesFieldGroup.InverseParentNavigation.Clear();
            var ConfederateRolesTypes = info.ConfederateRoleToScenarioMapping.Select(x => x.ConfederateRole).OrderBy(x => x.DefaultOrder).ToList();
            foreach (var setEnv in ConfederateRolesTypes)
            {
                var NewField = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = setEnv.Role,
                    DisplayAs = "checkboxWithInfo",
                    ParentNavigation = ConfederateRolesFieldGroup,
                    Parent = ConfederateRolesFieldGroup.FieldId,
                    ExportOnly = false,
                    DbObject = "ConfederateRoleToScenarioMapping",
                    DbField = setEnv.Role + "-Checked"
                };
                var NewFieldRoleValue = new WorksheetFields
                {
                    FieldId = Guid.NewGuid(),
                    Label = " Quantity",
                    DisplayAs = "text",
                    ParentNavigation = NewField,
                    Parent = NewField.FieldId,
                    ExportOnly = false,
                    DbObject = "ConfederateRoleToScenarioMapping",
                    DbField = setEnv.Role + "-Value"
                };
                if (NewField.Label == "Other")
                {
                    NewFieldRoleValue.Label = "";
                }
                NewField.InverseParentNavigation.Add(NewFieldRoleValue);
                ConfederateRolesFieldGroup.InverseParentNavigation.Add(NewField);
                temp.Add(NewField);
            }

            // This section is found by DbObject instead of by label.
            var prebriefFields = temp.Single(x => x.DbObject == "PrebriefChecklistToScenarioMapping" && x.DisplayAs == "unorderedTextList");
            for (int i = prebriefFields.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (prebriefFields.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    prebriefFields.InverseParentNavigation.Remove(prebriefFields.InverseParentNavigation.ElementAt(i));
                }
            }

            if (prebriefFields != null)
            {
                if (prebriefFields.InverseParentNavigation.Count == 0)
                {
                    prebriefFields.InverseParentNavigation.Add(
                        InsertAddButton(prebriefFields, "Add New Pre-brief Item", "button", "PrebriefChecklistToScenarioMapping"));
                }
            }
            foreach (var mapping in info.PrebriefChecklistToScenarioMapping)
            {
                // Skips a checklist entry whose text already matches a child's label, so repeated
                // rows give one item. An entry with the same text as the add button's label would
                // also be skipped.
                if (prebriefFields.InverseParentNavigation.Any(x => x.Label == mapping.PrebriefInfo.Checklist) == false)
                {
                    var NewItem = new WorksheetFields
                    {
                        FieldId = Guid.NewGuid(),
                        Label = mapping.PrebriefInfo.Checklist,
                        DisplayAs = "li",
                        ParentNavigation = prebriefFields,
                        Parent = prebriefFields.FieldId,
                        ExportOnly = false,
                        DbObject = "PrebriefChecklistToScenarioMapping",
                        DbField = mapping.PrebriefInfo.Checklist,
                    };
                    prebriefFields.InverseParentNavigation.Add(NewItem);
                    temp.Add(NewItem);
                }
            }

            // Also found by DbObject. Stripped like the other lists, but it gets no add button
            // when none remain.
            var nonMedItems = temp.Single(x => x.DbObject == "NonMedicalPropToScenarioMapping" && x.DisplayAs == "unorderedTextList");
            for (int i = nonMedItems.InverseParentNavigation.Count - 1; i >= 0; i--)
            {
                if (nonMedItems.InverseParentNavigation.ElementAt(i).DisplayAs != "button")
                {
                    nonMedItems.InverseParentNavigation.Remove(nonMedItems.InverseParentNavigation.ElementAt(i));
                }
            }

            foreach (var mapping in info.NonMedicalPropToScenarioMapping)
            {
                // Same duplicate check by label as the pre-brief items.
                if (nonMedItems.InverseParentNavigation.Any(x => x.Label == mapping.NonMedicalProp.Name) == false)
                {
                    var NewItem = new WorksheetFields
                    {
                        FieldId = Guid.NewGuid(),
                        Label = mapping.NonMedicalProp.Name,
                        DisplayAs = "li",
                        ParentNavigation = nonMedItems,
                        Parent = nonMedItems.FieldId,
                        ExportOnly = false,
                        DbObject = "NonMedicalPropToScenarioMapping",
                        DbField = mapping.NonMedicalProp.Name,
                    };
                    nonMedItems.InverseParentNavigation.Add(NewItem);
                    temp.Add(NewItem);
                }
            }

            // Top-level fields are those with no Parent, and ordering by Order sets the group
            // order in Worksheet. Every group's FieldDTO receives the full temp list, including
            // the items added above, so it can look up descendants.
            var FieldGroups = temp.Where(field => field.Parent == null).OrderBy(field => field.Order).ToList();
            foreach (var fieldGroup in FieldGroups)
            {
                Worksheet.Add(new FieldDTO(fieldGroup, info, patient, temp));
            }

        }

        /// <summary>
        /// Builds a child of fieldItems, linked by navigation and by Parent id, with a fresh
        /// FieldId and no DbField. The caller still has to add it to the parent's children. Every
        /// caller passes "button", which is what lets it survive the strip loops on a later build.
        /// </summary>
        private WorksheetFields InsertAddButton(WorksheetFields fieldItems, string label, string displayAs, string dbObject)
        {
            return new WorksheetFields
            {
                FieldId = Guid.NewGuid(),
                Label = label,
                DisplayAs = displayAs,
                ParentNavigation = fieldItems,
                Parent = fieldItems.FieldId,
                ExportOnly = false,
                DbObject = dbObject,
                DbField = null,
            };
        }
    }
}
