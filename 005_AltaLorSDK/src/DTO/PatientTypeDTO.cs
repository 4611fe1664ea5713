/*
 * Copies a patient type's id, name and range text; Mappers.ToPatientTypeDTOMap gives the same
 * result.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
	public class PatientTypeDTO
	{
		public int Id { get; set; }
		public string Type { get; set; }
		public string Range { get; set; }

		public PatientTypeDTO()
		{
		}

		public PatientTypeDTO(PatientTypes type)
		{
			Id = type.PatientTypeId;
			Type = type.Type;
			Range = type.Range;
		}
	}
}
