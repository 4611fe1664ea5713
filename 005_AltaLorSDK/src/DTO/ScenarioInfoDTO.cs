/*
 * Builds the blueprint view of a Scenarios entity. The main constructor copies the header fields
 * and tags. It fills the descriptive sections only when ScenarioInfo is present, and it turns each
 * patient condition into a PatientConditionDTO keyed by its id string. The helper classes hold
 * those sections: LearnerLevels converts between one level name and four flags by reflection, and
 * PrereqInfo reads skills and cognitive activities from the same ScenarioInfo. The parameterless
 * constructors leave properties null or empty.
 */
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO;

public class ScenarioInfoDTO
{
    public string ScenarioTitle { get; set; }
    public string ScenarioDescription { get; set; }
    public bool AltaLorCreated { get; set; }
    public bool IsSaved { get; set; }
    public bool NewScenario { get; set; }
    public List<TagDTO> ScenarioTags { get; set; }
    public DateTime? CreationDate { get; set; }
    public DateTime? DateModidfied { get; set; }
    public DateTime? LastAccess { get; set; }
    public string FeatureSet { get; set; }
    public string FeatureCode { get; set; }
    public string ProductCode { get; set; }
    public string Author { get;set; }
    public string AuthorEmail { get; set; }
    public List<DisciplineDescription> Disciplines { get; set; }
    public LearnerLevels LearningLevel { get; set; }
    public TimingAndLocationInfo TimingAndLocation { get; set; }
    public PrereqInfo Prerequisites { get; set; }
    public List<LearningObjective> LearningObjectives { get; set; }
    public Dictionary<string, PatientConditionDTO> PatientConditions { get; set; }

    /// <summary>
    /// Scnenario Blueprint Constructor
    /// </summary>
    /// <param name="scenario"></param>
    /// <param name="currentPalette"></param>
    /// <param name="CheckedLearnerActions"></param>
    public ScenarioInfoDTO(Scenarios scenario, Palettes currentPalette, List<Guid> CheckedLearnerActions)
    {
        this.ScenarioTitle = scenario.ScenarioTitle;
        this.DateModidfied = scenario.DateModified;
        this.LastAccess = scenario.LastAccess;
        // Precondition: scenario.Saved must have a value, because Nullable.Value throws
        // InvalidOperationException on null and stops construction.
        this.IsSaved = scenario.Saved.Value;
        // NewScenario is true exactly when OriginalScenarioId is null.
        this.NewScenario = !scenario.OriginalScenarioId.HasValue;
        this.ScenarioTags = new List<TagDTO>();
        this.AltaLorCreated = scenario.AltaLorCreated;
        this.FeatureSet= scenario.FeatureSet;
        this.FeatureCode= scenario.FeatureCode;
        this.ProductCode= scenario.ProductCode; 

        
        // Each mapping is read through tag.Tag, so that navigation must be non-null or this throws
        // NullReferenceException.
        foreach (ScenarioTags tag in scenario.ScenarioTags)
        {
            this.ScenarioTags.Add(new TagDTO
            {
                TagID = tag.TagId,
                Tag = tag.Tag.TagText,
                Color = tag.Tag.Color
            });
        }

        // Without ScenarioInfo, the description, creation date, author fields, Disciplines,
        // TimingAndLocation, Prerequisites and LearningObjectives all stay null rather than empty.
        if (scenario.ScenarioInfo != null)
        {
            this.ScenarioDescription = scenario.ScenarioInfo.ScenarioOverview;
            this.CreationDate = scenario.ScenarioInfo.CreationDate;
            this.Author = scenario.ScenarioInfo.Author;
            this.AuthorEmail = scenario.ScenarioInfo.AuthorEmail;
            Disciplines = new List<DisciplineDescription>();
            TimingAndLocation = new TimingAndLocationInfo();
            // PrereqInfo reads scenario.ScenarioInfo again, so it is only safe to build inside
            // this null check.
            Prerequisites = new PrereqInfo(scenario);
            LearningObjectives = new List<LearningObjective>();
               

            foreach (var learningObj in scenario.ScenarioInfo.LearningObjectiveToScenarioMapping)
            {
                LearningObjectives.Add(new LearningObjective
                {
                    Objective = learningObj.Objective.Objective,
                    Note = learningObj.Objective.Note
                });
            }

            // Pads the objectives to at least six with blank entries; for example, two mapped
            // objectives get four empty ones. With six or more mapped objectives nothing is added
            // and nothing is cut.
            for(int i = scenario.ScenarioInfo.LearningObjectiveToScenarioMapping.Count; i < 6; i++)
            {
                LearningObjectives.Add(new LearningObjective());
            }
            
        }
        PatientConditions = new Dictionary<string, PatientConditionDTO>();
        foreach (PatientConditions condition in scenario.PatientConditions) {

            // Replaces the two-character sequence of a backslash followed by n with a real line
            // break. This changes the entity's own Description, not only the DTO's copy.
            if (condition.Description is not null && condition.Description.Contains("\\n"))
            {
                //Replacing this mostly for old high fidelity scenarios
                condition.Description = condition.Description.Replace("\\n", "\n");
            }

            // Dictionary.Add throws ArgumentException on a duplicate key, so condition ids must be
            // unique within the scenario.
            PatientConditions.Add(condition.PatientConditionId.ToString(), new PatientConditionDTO(condition, currentPalette, scenario, CheckedLearnerActions));
        
        }
           
    }

    public ScenarioInfoDTO()
    {
    }
}

public class Author
{
    public string Name { get; set; }
    public string EmailAddress { get; set; }

    public Author()
    {
        this.Name = null;
        this.EmailAddress = null;
    }
}

/// <summary>
/// Stores the learner level as four bool flags. The string constructor and GetValue convert between
/// a level name and those flags using reflection over the public properties.
/// </summary>
public class LearnerLevels
{
    public bool Novice { get; set; }
    public bool Intermediate { get; set; }
    public bool Advanced { get; set; }
    public bool Expert { get; set; }

    public LearnerLevels()
    {
        this.Novice = false;
        this.Intermediate = false;
        this.Advanced = false;
        this.Expert = false;
    }

    public LearnerLevels(string LearnerLevel)
    {
        // Every public property is assigned, and the match is case-sensitive. For example,
        // "Advanced" sets only Advanced, while "advanced" or null leaves all four false. Because
        // SetValue passes a bool, adding a public property of another type would make this throw.
        var properties = GetType().GetProperties();
        foreach (var prop in properties)
        {
            if(prop.Name == LearnerLevel)
            {
                prop.SetValue(this, true);
            }
            else
            {
                prop.SetValue(this, false);
            }
        }
    }

    public string GetValue()
    {
        // Returns the name of the first true flag in reflection order, so if several flags are
        // true only one name is returned. If none is true, it returns an empty string.
        var properties = GetType().GetProperties().Where(prop => prop.PropertyType == typeof(bool));
        foreach (var prop in properties)
        {
            if ((bool)prop.GetValue(this))
            {
                return prop.Name; 
            }
        }
        return "";
    }
}

/// <summary>
/// Turns discipline mappings into description and checked pairs. disc.Discipline must be non-null,
/// and IsChecked.Value throws when a mapping's flag is null.
/// </summary>
public class LearnerDisciplines
{
    public List<DisciplineDescription> Disciplines { get; set; }

    public LearnerDisciplines()
    {
        this.Disciplines = new List<DisciplineDescription>();
    }

    public LearnerDisciplines(ICollection<DisciplinesToScenarioMapping> disciplines)
    {
        this.Disciplines = new List<DisciplineDescription>();

        foreach (var disc in disciplines)
        {
            this.Disciplines.Add(new DisciplineDescription
            {
                Discipline = disc.Discipline.Description,
                Checked = disc.IsChecked.Value
            });
        }
    }
}

public class DisciplineDescription
{
    public string Discipline { get; set; }
    public bool Checked { get; set; }
}
/// <summary>
/// Hours and minutes are separate nullable parts, so a duration that was never entered stays null
/// instead of zero.
/// </summary>
public class TimingAndLocationInfo
{
    public string SimulationLocation { get; set; }
    public int? SimTimeHours { get; set; }
    public int? SimTimeMinutes { get; set; }
    public string DebriefLocation { get; set; }
    public int? DebriefTimeHours { get; set; }
    public int? DebriefTimeMinutes { get; set; }

}

/// <summary>
/// Holds prerequisite psychomotor skills and cognitive activities. The Scenarios constructor needs
/// scenario.ScenarioInfo to be non-null.
/// </summary>
public class PrereqInfo
{
    public List<PsychomotorSkillInfo> PsychomotorSkills { get; set; }
    public List<CognitiveActivityInfo> CognitiveActivities { get; set; }

    public PrereqInfo()
    {
        PsychomotorSkills = new List<PsychomotorSkillInfo>();
        CognitiveActivities = new List<CognitiveActivityInfo>();
    }

    public PrereqInfo(Scenarios scenario)
    {
        PsychomotorSkills = new List<PsychomotorSkillInfo>();
        CognitiveActivities = new List<CognitiveActivityInfo>();

        // The count checks only skip empty loops; both lists start empty in either case.
        if (scenario.ScenarioInfo.PsychomotorSkillsToScenarioMapping.Count() != 0)
        {
            foreach (var skill in scenario.ScenarioInfo.PsychomotorSkillsToScenarioMapping)
            {
                PsychomotorSkills.Add(new PsychomotorSkillInfo(skill.Skill));
            }
        }

        if (scenario.ScenarioInfo.CognitiveActivitiesToScenarioMapping.Count() != 0)
        {
            foreach (var activity in scenario.ScenarioInfo.CognitiveActivitiesToScenarioMapping)
            {
                CognitiveActivities.Add(new CognitiveActivityInfo(activity.CognitiveActivity));
            }
        }

    }

    /// <summary>
    /// These nested holders copy a name and a note from the matching entity, and their
    /// parameterless constructors leave both null.
    /// </summary>
    public class CognitiveActivityInfo
    {
        public string Activity { get; set; }
        public string Note { get; set; }

        public CognitiveActivityInfo()
        {

        }

        public CognitiveActivityInfo(CognitiveActivities activity)
        {
            this.Activity = activity.CognitiveActivity;
            this.Note = activity.Note;
        }
    }
    public class PsychomotorSkillInfo
    {
        public string Skill { get; set; }
        public string Note { get; set; }

        public PsychomotorSkillInfo()
        {

        }

        public PsychomotorSkillInfo(PsychomotorSkills skill)
        {
            this.Skill = skill.Skill;
            this.Note = skill.Note;
        }
    }

}

/// <summary>
/// Holds the objective text and a note. The blank instances that pad the blueprint's objective list
/// to six leave both null.
/// </summary>
public class LearningObjective
{
    public string Objective { get; set; }
    public string Note { get; set; }

    public LearningObjective()
    {

    }

    public LearningObjective(Scenarios scenario)
    {

    }
}

/// <summary>
/// Copies a phase's id and number, and carries its PhaseLabel across as Name.
/// </summary>
public class ScenarioPhaseDTO
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public int PhaseNumber { get; set; }

    public ScenarioPhaseDTO()
    {

    }

    public ScenarioPhaseDTO(ScenarioPhases phase)
    {
        Id = phase.PhaseId;
        Name = phase.PhaseLabel;
        PhaseNumber = phase.PhaseNumber;
    }

}
