#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
#region Static class
/// <summary>
/// A static class cannot be instantiated. Its only state is the descriptor field, and no member
/// shown here replaces that field after the static constructor sets it.
/// </summary>
public static class IslMessagesReflection {

  /// <summary>
  /// Reading this property first triggers the static constructor, so a caller gets the fully built
  /// descriptor rather than null. If the constructor threw, every later access to the class throws
  /// TypeInitializationException instead.
  /// </summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  /// <summary>
  /// Only the static constructor assigns this field. It is not marked readonly, but nothing else in
  /// this class writes to it.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// The runtime runs a static constructor at most once per application domain and blocks other
  /// threads until it finishes. Two threads reading Descriptor at the same moment therefore share
  /// one instance. The two steps must run in this order, because the descriptor is built from the
  /// decoded bytes.
  /// </summary>
  static IslMessagesReflection() {
    // string.Concat joins the pieces in the order written, so the byte stream is correct only if
    // the pieces stay whole and in sequence. Text that is not valid Base64 makes FromBase64String
    // throw FormatException, which fails type initialization.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChJpc2wtbWVzc2FnZXMucHJvdG8i4wIKD0x1bmdEYXRhTWVzc2FnZRIQCghM",
          "b29wVGltZRgBIAEoAhIWCg5BaXJ3YXlQcmVzc3VyZRgCIAEoAhIbChNTcG9u",
          "dEJyZWF0aFByZXNzdXJlGAMgASgCEhgKEFRyYWNoZWFsUHJlc3N1cmUYBCAB",
          "KAISFwoPTW9kZWxWb2x1bWVMZWZ0GAUgASgCEhgKEE1vZGVsVm9sdW1lUmln",
          "aHQYBiABKAISGQoRTW9kZWxQcmVzc3VyZUxlZnQYByABKAISGgoSTW9kZWxQ",
          "cmVzc3VyZVJpZ2h0GAggASgCEhsKE1Bpc3RvblZvbHVtZVByaW1hcnkYCSAB",
          "KAISHQoVUGlzdG9uVm9sdW1lU2Vjb25kYXJ5GAogASgCEhoKEkJhcm9tZXRy",
          "aWNQcmVzc3VyZRgLIAEoAhITCgtCcmVhdGhDb3VudBgMIAEoBRIYChBDaGVz",
          "dENvbXByZXNzaW9uGA0gASgCItQBChFMdW5nU3RhdHVzTWVzc2FnZRIXCg9G",
          "aXJtd2FyZVZlcnNpb24YASABKAkSGQoRU2ltdWxhdGlvblJ1bm5pbmcYAiAB",
          "KAgSEwoLTW90aW9uRXJyb3IYAyABKAgSFAoMT3ZlcnByZXNzdXJlGAQgASgI",
          "EhcKD0RhdGFSYXRlRGl2aWRlchgFIAEoBRIWCg5QaXN0b25EaWFtZXRlchgG",
          "IAEoAhIWCg5MZWFkU2NyZXdQaXRjaBgHIAEoAhIXCg9MZWFkU2NyZXdMZW5n",
          "dGgYCCABKAIiPQoYTHVuZ1NpbXBsZUNvbW1hbmRNZXNzYWdlEiEKCUNvbW1h",
          "bmRJZBgBIAEoDjIOLkx1bmdDb21tYW5kSWQieQoVTHVuZ1NldE9wdGlvbnNN",
          "ZXNzYWdlEhcKD0RhdGFSYXRlRGl2aWRlchgBIAEoBRIWCg5QaXN0b25EaWFt",
          "ZXRlchgCIAEoAhIWCg5MZWFkU2NyZXdQaXRjaBgDIAEoAhIXCg9MZWFkU2Ny",
          "ZXdMZW5ndGgYBCABKAIijAgKFkx1bmdVcGRhdGVNb2RlbE1lc3NhZ2USIQoJ",
          "bW9kZWxUeXBlGAEgASgOMg4uTHVuZ01vZGVsVHlwZRISCgpyVHJhY2hlYUlu",
          "GAIgASgCEg8KB3JMZWZ0SW4YAyABKAISEAoIclJpZ2h0SW4YBCABKAISEwoL",
          "clRyYWNoZWFPdXQYBSABKAISEAoIckxlZnRPdXQYBiABKAISEQoJclJpZ2h0",
          "T3V0GAcgASgCEhAKCGNMZWZ0X3YwGAggASgCEhAKCGNMZWZ0X3YxGAkgASgC",
          "EhAKCGNMZWZ0X3YyGAogASgCEhAKCGNMZWZ0X3YzGAsgASgCEhIKCmNMZWZ0",
          "X3MwYTAYDCABKAISEgoKY0xlZnRfczBhMRgNIAEoAhISCgpjTGVmdF9zMWEw",
          "GA4gASgCEhIKCmNMZWZ0X3MxYTEYDyABKAISEgoKY0xlZnRfczFhMhgQIAEo",
          "AhISCgpjTGVmdF9zMWEzGBEgASgCEhIKCmNMZWZ0X3MyYTAYEiABKAISEgoK",
          "Y0xlZnRfczJhMRgTIAEoAhISCgpjTGVmdF9zM2EwGBQgASgCEhIKCmNMZWZ0",
          "X3MzYTEYFSABKAISEgoKY0xlZnRfczNhMhgWIAEoAhISCgpjTGVmdF9zM2Ez",
          "GBcgASgCEhIKCmNMZWZ0X3M0YTAYGCABKAISEgoKY0xlZnRfczRhMRgZIAEo",
          "AhIRCgljUmlnaHRfdjAYGiABKAISEQoJY1JpZ2h0X3YxGBsgASgCEhEKCWNS",
          "aWdodF92MhgcIAEoAhIRCgljUmlnaHRfdjMYHSABKAISEwoLY1JpZ2h0X3Mw",
          "YTAYHiABKAISEwoLY1JpZ2h0X3MwYTEYHyABKAISEwoLY1JpZ2h0X3MxYTAY",
          "ICABKAISEwoLY1JpZ2h0X3MxYTEYISABKAISEwoLY1JpZ2h0X3MxYTIYIiAB",
          "KAISEwoLY1JpZ2h0X3MxYTMYIyABKAISEwoLY1JpZ2h0X3MyYTAYJCABKAIS",
          "EwoLY1JpZ2h0X3MyYTEYJSABKAISEwoLY1JpZ2h0X3MzYTAYJiABKAISEwoL",
          "Y1JpZ2h0X3MzYTEYJyABKAISEwoLY1JpZ2h0X3MzYTIYKCABKAISEwoLY1Jp",
          "Z2h0X3MzYTMYKSABKAISEwoLY1JpZ2h0X3M0YTAYKiABKAISEwoLY1JpZ2h0",
          "X3M0YTEYKyABKAISFgoOaW5kdWN0YW5jZUZsYWcYLCABKAISKQoJcGFyYWJv",
          "bGljGC0gASgOMhYuUGFyYWJvbGljUmVzaXN0b3JUeXBlEgsKA3VyYxguIAEo",
          "AhIgChhTcG9udGFuZW91c1Byb2ZpbGVMZW5ndGgYLyABKAUSGgoSU3BvbnRh",
          "bmVvdXNQcm9maWxlGDAgAygCIosJChZMdW5nTnZtU2V0dGluZ3NNZXNzYWdl",
          "EgsKA2NyYxgBIAEoDRIWCg5waXN0b25EaWFtZXRlchgCIAEoAhIWCg5sZWFk",
          "U2NyZXdQaXRjaBgDIAEoAhIXCg9sZWFkU2NyZXdMZW5ndGgYBCABKAISFQoN",
          "ZW5jb2RlckNvdW50cxgFIAEoDRIbChNkaXJEZXRlcm1pbmVDb21tYW5kGAYg",
          "ASgNEhoKEmRpckRldGVybWluZUNvdW50cxgHIAEoDRIbChNkaXJEZXRlcm1p",
          "bmVUaW1lb3V0GAggASgNEh4KFnBoYXNlSW5pdEJhY2tvZmZDb3VudHMYCSAB",
          "KA0SHwoXcGhhc2VJbml0QmFja29mZkNvbW1hbmQYCiABKA0SHQoVcGhhc2VJ",
          "bml0TW90b3JDb21tYW5kGAsgASgNEhUKDXBoYXNlSW5pdFRpbWUYDCABKAIS",
          "EwoLaG9taW5nU3BlZWQYDSABKA0SEQoJaG9taW5nQWNjGA4gASgNEhUKDWhv",
          "bWluZ0JhY2tvZmYYDyABKA0SGwoTYWxsb3dhYmxlT3ZlcnRyYXZlbBgQIAEo",
          "DRIcChRwZWVwQ29tcGVuc2F0aW9uVGltZRgRIAEoAhIjChtwZWVwQ29tcGVu",
          "c2F0aW9uU2Vuc2l0aXZpdHkYEiABKAISIAoYYXhpc1Jlc2N1ZUFuZ2xlSW5j",
          "cmVtZW50GBMgASgFEiAKGGF4aXNSZXNjdWVJdGVyYXRpb25EZWxheRgUIAEo",
          "DRIcChRheGlzUmVzY3VlVG90YWxBbmdsZRgVIAEoBRIaChJpbnRlcm5hbFJl",
          "c2lzdGFuY2UYFiABKAISFAoMZGVidWdPcHRpb25zGBcgASgNEhAKCHBvc0xv",
          "b3BQGBggASgNEhAKCHBvc0xvb3BJGBkgASgNEhAKCHBvc0xvb3BEGBogASgN",
          "EhUKDXBvc0xvb3BJTGltaXQYGyABKA0SFAoMcG9zTG9vcERUaW1lGBwgASgN",
          "EhMKC3Bvc0xvb3BLb3V0GB0gASgNEhMKC3Bvc0xvb3BLdmZmGB4gASgNEhMK",
          "C3Bvc0xvb3BLYWZmGB8gASgNEhoKEm9zY0RldGVjdFRocmVzaG9sZBggIAEo",
          "AhIXCg9vc2NEZXRlY3RXaW5kb3cYISABKA0SDwoHZmxvd01heBgiIAEoAhIZ",
          "ChFsaW1pdFN3aXRjaEJ1ZmZlchgjIAEoDRIWCg5wcmVzc3VyZUZpbHRlchgk",
          "IAEoDRIcChRwcmVzc3VyZUZpbHRlckN1dG9mZhglIAEoAhILCgNjbFAYJiAB",
          "KA0SCwoDY2xJGCcgASgNEhAKCGNsSWxpbWl0GCggASgNEhAKCGNsRW5hYmxl",
          "GCkgASgIEhUKDWRhdGFCYXRjaFNpemUYKiABKA0SHgoWcHJlc3N1cmVGaWx0",
          "ZXJTZWN0aW9ucxgrIAEoDRIcChRwcmVzc3VyZUZpbHRlckNvZWZmcxgsIAMo",
          "ARIbChNwcmVzc3VyZUZhZGVNaW5pbXVtGC0gASgCEhsKE3ByZXNzdXJlRmFk",
          "ZU1heGltdW0YLiABKAIquwEKDUx1bmdDb21tYW5kSWQSFgoSTFVOR19DT01N",
          "QU5EX05PX09QEAASGgoWTFVOR19DT01NQU5EX1NUQVJUX1NJTRABEhkKFUxV",
          "TkdfQ09NTUFORF9TVE9QX1NJTRACEhsKF0xVTkdfQ09NTUFORF9HRVRfU1RB",
          "VFVTEAMSIwofTFVOR19DT01NQU5EX0NMRUFSX01PREVMX0JVRkZFUhAEEhkK",
          "FUxVTkdfQ09NTUFORF9TRU5EX05WTRAFKmoKFVBhcmFib2xpY1Jlc2lzdG9y",
          "VHlwZRIZChVMVU5HX1BBUkFCT0xJQ19MSU5FQVIQABIYChRMVU5HX1BBUkFC",
          "T0xJQ19NSVhFRBABEhwKGExVTkdfUEFSQUJPTElDX1BBUkFCT0xJQxACKl4K",
          "DUx1bmdNb2RlbFR5cGUSFwoTTFVOR19NT0RFTF9QUkVTU1VSRRAAEhoKFkxV",
          "TkdfTU9ERUxfVk9MVU1FX1BVTVAQARIYChRMVU5HX01PREVMX0ZMT1dfUFVN",
          "UBACYgZwcm90bzM="));
    // The empty array means this descriptor depends on no other descriptor. The library pairs the
    // enum types and the message type-info entries with the descriptor's enums and messages by
    // position, and each property-name array with that message's fields in order. Moving an entry
    // would bind the wrong CLR type or property. For example, LungSimpleCommandMessage lists the
    // single property CommandId, while LungUpdateModelMessage lists 48 names: ModelType, six R
    // values, eighteen CLeft and eighteen CRight values, then InductanceFlag, Parabolic, Urc and
    // the two SpontaneousProfile entries. The null arguments mean the file declares no extensions,
    // and no message has oneofs, nested enums or nested message types. LungSetOptionsMessage's
    // four names match the last four of LungStatusMessage.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(
            new[] { typeof(global::LungCommandId), typeof(global::ParabolicResistorType), typeof(global::LungModelType) },
            (pb::Extension[])null,
            new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::LungDataMessage), global::LungDataMessage.Parser,
                  new[] { "LoopTime", "AirwayPressure", "SpontBreathPressure", "TrachealPressure", "ModelVolumeLeft", "ModelVolumeRight", "ModelPressureLeft", "ModelPressureRight", "PistonVolumePrimary", "PistonVolumeSecondary", "BarometricPressure", "BreathCount", "ChestCompression" },
                  null, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::LungStatusMessage), global::LungStatusMessage.Parser,
                  new[] { "FirmwareVersion", "SimulationRunning", "MotionError", "Overpressure", "DataRateDivider", "PistonDiameter", "LeadScrewPitch", "LeadScrewLength" },
                  null, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::LungSimpleCommandMessage), global::LungSimpleCommandMessage.Parser,
                  new[] { "CommandId" },
                  null, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::LungSetOptionsMessage), global::LungSetOptionsMessage.Parser,
                  new[] { "DataRateDivider", "PistonDiameter", "LeadScrewPitch", "LeadScrewLength" },
                  null, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::LungUpdateModelMessage), global::LungUpdateModelMessage.Parser,
                  new[] { "ModelType", "RTracheaIn", "RLeftIn", "RRightIn", "RTracheaOut", "RLeftOut", "RRightOut", "CLeftV0", "CLeftV1", "CLeftV2", "CLeftV3", "CLeftS0A0", "CLeftS0A1", "CLeftS1A0", "CLeftS1A1", "CLeftS1A2", "CLeftS1A3", "CLeftS2A0", "CLeftS2A1", "CLeftS3A0", "CLeftS3A1", "CLeftS3A2", "CLeftS3A3", "CLeftS4A0", "CLeftS4A1", "CRightV0", "CRightV1", "CRightV2", "CRightV3", "CRightS0A0", "CRightS0A1", "CRightS1A0", "CRightS1A1", "CRightS1A2", "CRightS1A3", "CRightS2A0", "CRightS2A1", "CRightS3A0", "CRightS3A1", "CRightS3A2", "CRightS3A3", "CRightS4A0", "CRightS4A1", "InductanceFlag", "Parabolic", "Urc", "SpontaneousProfileLength", "SpontaneousProfile" },
                  null, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::LungNvmSettingsMessage), global::LungNvmSettingsMessage.Parser,
                  new[] { "Crc", "PistonDiameter", "LeadScrewPitch", "LeadScrewLength", "EncoderCounts", "DirDetermineCommand", "DirDetermineCounts", "DirDetermineTimeout", "PhaseInitBackoffCounts", "PhaseInitBackoffCommand", "PhaseInitMotorCommand", "PhaseInitTime", "HomingSpeed", "HomingAcc", "HomingBackoff", "AllowableOvertravel", "PeepCompensationTime", "PeepCompensationSensitivity", "AxisRescueAngleIncrement", "AxisRescueIterationDelay", "AxisRescueTotalAngle", "InternalResistance", "DebugOptions", "PosLoopP", "PosLoopI", "PosLoopD", "PosLoopILimit", "PosLoopDTime", "PosLoopKout", "PosLoopKvff", "PosLoopKaff", "OscDetectThreshold", "OscDetectWindow", "FlowMax", "LimitSwitchBuffer", "PressureFilter", "PressureFilterCutoff", "ClP", "ClI", "ClIlimit", "ClEnable", "DataBatchSize", "PressureFilterSections", "PressureFilterCoeffs", "PressureFadeMinimum", "PressureFadeMaximum" },
                  null, null, null, null)
            }));
  }
}
#endregion
#endregion Designer generated code
