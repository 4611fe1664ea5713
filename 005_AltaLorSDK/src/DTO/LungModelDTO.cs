/*
 * Flattens a stored lung model into one transfer object: its patient type, simplified mechanics,
 * tags and compliance image. Each part is filled only when the entity has it loaded. Missing parts
 * leave their properties at default values rather than failing.
 */
using AltaLor.SDK.Models;
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.DTO
{
    public class LungModelDTO
    {
        public Guid LungModelId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The id is copied even when the PatientType record is not loaded, so PatientType can be
        /// null while PatientTypeId is set.
        /// </summary>
        public int? PatientTypeId { get; set; }
        public string PatientType { get; set; }
        public bool Validated { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public double ResistanceIn { get; set; }
        public double ResistanceOut { get; set; }
        public double Compliance { get; set; }
        public double Effort { get; set; }
        public double RespiratoryRate { get; set; }
        public double InspTime { get; set; }
        public bool NonLinCompliance { get; set; }
        public string NonLinComplianceImage { get; set; }
        public List<TagDTO> Tags { get; set; }

        /// <summary>
        /// Only this constructor starts Tags empty; the mapping constructor leaves it null when the
        /// entity has no tag collection.
        /// </summary>
        public LungModelDTO()
        {
            Tags = new List<TagDTO>();
        }

        public LungModelDTO(LungModel model)
        {
            LungModelId = model.LungModelId;
            Name = model.Name;
            Description = model.Description;
            PatientTypeId = model.PatientTypeId;
            Validated = model.Validated;
            // A missing date becomes DateTime.MinValue.
            DateCreated = model.DateCreated.GetValueOrDefault();
            DateModified = model.DateModified.GetValueOrDefault();
            if (model.PatientType != null)
            {
                PatientType = model.PatientType.Type;
            }
            // Without a simplified model, all six mechanics values stay 0.
            if (model.SimplifiedLungModel != null)
            {
                ResistanceIn = model.SimplifiedLungModel.ResistanceIn;
                ResistanceOut = model.SimplifiedLungModel.ResistanceOut;
                Compliance = model.SimplifiedLungModel.Compliance;
                Effort = model.SimplifiedLungModel.Effort;
                RespiratoryRate = model.SimplifiedLungModel.RespiratoryRate;
                InspTime = model.SimplifiedLungModel.InspTime;
            }
            if (model.LungModelTags != null)
            {
                Tags = new List<TagDTO>();
                foreach (var tag in model.LungModelTags)
                {
                    // Each tag reads through its Tag navigation, which must be loaded.
                    Tags.Add(new TagDTO()
                    {
                        TagID = tag.TagId,
                        Tag = tag.Tag.TagText,
                        Color = tag.Tag.Color
                    });
                }
            }
            NonLinCompliance = model.NonLinearCompliance;
            if (model.ComplianceImage != null)
            {
                // The stored file name becomes a relative path; for example, a.png becomes
                // images/lungModel/a.png.
                NonLinComplianceImage = "images/lungModel/" + model.ComplianceImage;
            }
            else
            {
                NonLinComplianceImage = null;
            }
        }
    }
}
