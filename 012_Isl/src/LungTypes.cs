/*
 * Enum types for the lung simulator messages, written in protobuf-generated style. Each number is
 * the value used on the wire, and each OriginalName attribute keeps the constant's name from the
 * protobuf schema for reflection.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

#region Enums
public enum LungCommandId {
	/// <summary>
	/// Zero is the protobuf default for an enum, so a command that is never set reads as a no-op.
	/// </summary>
	[pbr::OriginalName("LUNG_COMMAND_NO_OP")] LungCommandNoOp = 0,
	[pbr::OriginalName("LUNG_COMMAND_START_SIM")] LungCommandStartSim = 1,
	[pbr::OriginalName("LUNG_COMMAND_STOP_SIM")] LungCommandStopSim = 2,
	[pbr::OriginalName("LUNG_COMMAND_GET_STATUS")] LungCommandGetStatus = 3,
	[pbr::OriginalName("LUNG_COMMAND_CLEAR_MODEL_BUFFER")] LungCommandClearModelBuffer = 4,
	[pbr::OriginalName("LUNG_COMMAND_SEND_NVM")] LungCommandSendNvm = 5,
}

public enum LungModelType {
	[pbr::OriginalName("LUNG_MODEL_PRESSURE")] LungModelPressure = 0,
	[pbr::OriginalName("LUNG_MODEL_VOLUME_PUMP")] LungModelVolumePump = 1,
	[pbr::OriginalName("LUNG_MODEL_FLOW_PUMP")] LungModelFlowPump = 2,
}

public enum ParabolicResistorType {
	[pbr::OriginalName("LUNG_PARABOLIC_LINEAR")] LungParabolicLinear = 0,
	[pbr::OriginalName("LUNG_PARABOLIC_MIXED")] LungParabolicMixed = 1,
	[pbr::OriginalName("LUNG_PARABOLIC_PARABOLIC")] LungParabolicParabolic = 2,
}
#endregion
