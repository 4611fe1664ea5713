/*
 * Three int values linking a patient condition to an endpoint, with no references.
 */
namespace AltaLor.SDK.Models;

public class PatientConditionEndpoints
{
    public int PatientConditionId { get; set; }

    public int PatientConditionEndpoint { get; set; }

    public int EndpointId { get; set; }
}
