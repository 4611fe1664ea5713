namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper;

using System.Text.Json.Serialization;

public class HoldOutput
{
	/// <summary>
	/// The serialized JSON names are PressureValue and Message, whatever the field names are, with
	/// either serializer (PulseInput writes it with Newtonsoft).
	/// </summary>
	[JsonPropertyName("PressureValue"), Newtonsoft.Json.JsonProperty("PressureValue")] public double pressureValue = 0;

	[JsonPropertyName("Message"), Newtonsoft.Json.JsonProperty("Message")] public string message = "";
}
