namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper;

using System.Text.Json.Serialization;

public class HoldOutput
{
	/// <summary>
	/// The serialized JSON names are PressureValue and Message, whatever the field names are.
	/// </summary>
	[JsonPropertyName("PressureValue")] public double pressureValue = 0;

	[JsonPropertyName("Message")] public string message = "";
}
