/*
 * Holds one flat settings record of forty-five scalar values plus a list of double coefficients,
 * and converts it to and from the protocol buffers wire format. Parsing enters through Parser or
 * MergeFrom(CodedInputStream), and both hand off to InternalMergeFrom. Writing enters through
 * WriteTo, which hands off to InternalWriteTo, and CalculateSize must report exactly the bytes
 * those writes produce. Scalars equal to zero or false are skipped on write, left out of the hash
 * and ignored when merging another instance. Tags the reader does not recognise are kept in
 * _unknownFields, so they survive a read-then-write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public sealed partial class LungNvmSettingsMessage : pb::IMessage<LungNvmSettingsMessage>, pb::IBufferMessage {
  /// <summary>
  /// Shared parser with no state of its own. Its factory lambda builds a new empty message for
  /// every parse, so each parse result starts from defaults and shares nothing with earlier
  /// results.
  /// </summary>
  private static readonly pb::MessageParser<LungNvmSettingsMessage> _parser = new pb::MessageParser<LungNvmSettingsMessage>(() => new LungNvmSettingsMessage());
  /// <summary>
  /// Holds fields whose tags InternalMergeFrom does not recognise. It stays null until the first
  /// such field is read, which is why Equals, GetHashCode, InternalWriteTo and CalculateSize either
  /// check for null or pass it to helpers that accept it.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<LungNvmSettingsMessage> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Looks this type up by its position in the file-level descriptor's message list. The index
    // has to match where this message sits in that list, or reflection would describe a different
    // type.
    get { return IslMessagesReflection.Descriptor.MessageTypes[5]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    // Explicit interface implementation, so code that works only through IMessage gets the same
    // static descriptor as callers using the class directly.
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LungNvmSettingsMessage() {
    // OnConstruction is a partial method; if no other part of this partial class gives it a body,
    // the call has no effect. It runs after the field initializers, so the coefficient list
    // already exists. The copy constructor reaches it as well through this().
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LungNvmSettingsMessage(LungNvmSettingsMessage other) : this() {
    // Every scalar here is a value type (uint, int, float or bool), so plain assignment copies it,
    // and afterwards the copy and the source can change independently.
    crc_ = other.crc_;
    pistonDiameter_ = other.pistonDiameter_;
    leadScrewPitch_ = other.leadScrewPitch_;
    leadScrewLength_ = other.leadScrewLength_;
    encoderCounts_ = other.encoderCounts_;
    dirDetermineCommand_ = other.dirDetermineCommand_;
    dirDetermineCounts_ = other.dirDetermineCounts_;
    dirDetermineTimeout_ = other.dirDetermineTimeout_;
    phaseInitBackoffCounts_ = other.phaseInitBackoffCounts_;
    phaseInitBackoffCommand_ = other.phaseInitBackoffCommand_;
    phaseInitMotorCommand_ = other.phaseInitMotorCommand_;
    phaseInitTime_ = other.phaseInitTime_;
    homingSpeed_ = other.homingSpeed_;
    homingAcc_ = other.homingAcc_;
    homingBackoff_ = other.homingBackoff_;
    allowableOvertravel_ = other.allowableOvertravel_;
    peepCompensationTime_ = other.peepCompensationTime_;
    peepCompensationSensitivity_ = other.peepCompensationSensitivity_;
    axisRescueAngleIncrement_ = other.axisRescueAngleIncrement_;
    axisRescueIterationDelay_ = other.axisRescueIterationDelay_;
    axisRescueTotalAngle_ = other.axisRescueTotalAngle_;
    internalResistance_ = other.internalResistance_;
    debugOptions_ = other.debugOptions_;
    posLoopP_ = other.posLoopP_;
    posLoopI_ = other.posLoopI_;
    posLoopD_ = other.posLoopD_;
    posLoopILimit_ = other.posLoopILimit_;
    posLoopDTime_ = other.posLoopDTime_;
    posLoopKout_ = other.posLoopKout_;
    posLoopKvff_ = other.posLoopKvff_;
    posLoopKaff_ = other.posLoopKaff_;
    oscDetectThreshold_ = other.oscDetectThreshold_;
    oscDetectWindow_ = other.oscDetectWindow_;
    flowMax_ = other.flowMax_;
    limitSwitchBuffer_ = other.limitSwitchBuffer_;
    pressureFilter_ = other.pressureFilter_;
    pressureFilterCutoff_ = other.pressureFilterCutoff_;
    clP_ = other.clP_;
    clI_ = other.clI_;
    clIlimit_ = other.clIlimit_;
    clEnable_ = other.clEnable_;
    dataBatchSize_ = other.dataBatchSize_;
    pressureFilterSections_ = other.pressureFilterSections_;
    // The coefficient list is cloned rather than assigned; sharing the source's list would make an
    // Add or Clear on one message show up in the other.
    pressureFilterCoeffs_ = other.pressureFilterCoeffs_.Clone();
    pressureFadeMinimum_ = other.pressureFadeMinimum_;
    pressureFadeMaximum_ = other.pressureFadeMaximum_;
    // UnknownFieldSet.Clone accepts a null set, so a source that never saw unknown fields leaves
    // this copy's set null as well.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LungNvmSettingsMessage Clone() {
    // Deep copy through the copy constructor. Changing the clone's PressureFilterCoeffs, or any of
    // its scalars, leaves this instance untouched.
    return new LungNvmSettingsMessage(this);
  }

  /// <summary>
  /// Field numbers identify values on the wire. Every tag used below is (field number &lt;&lt; 3) |
  /// wire type, e.g. Crc as a varint gives (1 &lt;&lt; 3) | 0 = 8.
  /// </summary>
  public const int CrcFieldNumber = 1;
  /// <summary>
  /// Zero is both the default and the not-written value. A Crc of 0 is never serialized, and input
  /// that lacks field 1 also reads back as 0, so the two cases cannot be told apart.
  /// </summary>
  private uint crc_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint Crc {
    get { return crc_; }
    set {
      crc_ = value;
    }
  }

  /// <summary>
  /// Float fields use wire type 5, a fixed 4-byte value. PistonDiameter's tag is therefore (2
  /// &lt;&lt; 3) | 5 = 21, and whenever it is non-zero it costs 1 + 4 bytes.
  /// </summary>
  public const int PistonDiameterFieldNumber = 2;
  private float pistonDiameter_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float PistonDiameter {
    get { return pistonDiameter_; }
    set {
      pistonDiameter_ = value;
    }
  }

  public const int LeadScrewPitchFieldNumber = 3;
  private float leadScrewPitch_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float LeadScrewPitch {
    get { return leadScrewPitch_; }
    set {
      leadScrewPitch_ = value;
    }
  }

  public const int LeadScrewLengthFieldNumber = 4;
  private float leadScrewLength_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float LeadScrewLength {
    get { return leadScrewLength_; }
    set {
      leadScrewLength_ = value;
    }
  }

  /// <summary>
  /// uint fields use varint encoding, so smaller values take fewer bytes: 100 takes 1 byte and 300
  /// takes 2. EncoderCounts = 300 therefore costs 1 tag byte + 2 = 3 bytes.
  /// </summary>
  public const int EncoderCountsFieldNumber = 5;
  private uint encoderCounts_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint EncoderCounts {
    get { return encoderCounts_; }
    set {
      encoderCounts_ = value;
    }
  }

  public const int DirDetermineCommandFieldNumber = 6;
  private uint dirDetermineCommand_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint DirDetermineCommand {
    get { return dirDetermineCommand_; }
    set {
      dirDetermineCommand_ = value;
    }
  }

  public const int DirDetermineCountsFieldNumber = 7;
  private uint dirDetermineCounts_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint DirDetermineCounts {
    get { return dirDetermineCounts_; }
    set {
      dirDetermineCounts_ = value;
    }
  }

  public const int DirDetermineTimeoutFieldNumber = 8;
  private uint dirDetermineTimeout_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint DirDetermineTimeout {
    get { return dirDetermineTimeout_; }
    set {
      dirDetermineTimeout_ = value;
    }
  }

  public const int PhaseInitBackoffCountsFieldNumber = 9;
  private uint phaseInitBackoffCounts_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PhaseInitBackoffCounts {
    get { return phaseInitBackoffCounts_; }
    set {
      phaseInitBackoffCounts_ = value;
    }
  }

  public const int PhaseInitBackoffCommandFieldNumber = 10;
  private uint phaseInitBackoffCommand_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PhaseInitBackoffCommand {
    get { return phaseInitBackoffCommand_; }
    set {
      phaseInitBackoffCommand_ = value;
    }
  }

  public const int PhaseInitMotorCommandFieldNumber = 11;
  private uint phaseInitMotorCommand_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PhaseInitMotorCommand {
    get { return phaseInitMotorCommand_; }
    set {
      phaseInitMotorCommand_ = value;
    }
  }

  /// <summary>
  /// Float field 12, with tag (12 &lt;&lt; 3) | 5 = 101. It still fits in a single tag byte, like
  /// every field up to 15.
  /// </summary>
  public const int PhaseInitTimeFieldNumber = 12;
  private float phaseInitTime_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float PhaseInitTime {
    get { return phaseInitTime_; }
    set {
      phaseInitTime_ = value;
    }
  }

  public const int HomingSpeedFieldNumber = 13;
  private uint homingSpeed_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint HomingSpeed {
    get { return homingSpeed_; }
    set {
      homingSpeed_ = value;
    }
  }

  public const int HomingAccFieldNumber = 14;
  private uint homingAcc_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint HomingAcc {
    get { return homingAcc_; }
    set {
      homingAcc_ = value;
    }
  }

  public const int HomingBackoffFieldNumber = 15;
  private uint homingBackoff_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint HomingBackoff {
    get { return homingBackoff_; }
    set {
      homingBackoff_ = value;
    }
  }

  /// <summary>
  /// Field 16 is the first field whose tag no longer fits in one varint byte. (16 &lt;&lt; 3) | 0 =
  /// 128 is written as the two bytes 128, 1, so this field and every later one count 2 tag bytes in
  /// CalculateSize.
  /// </summary>
  public const int AllowableOvertravelFieldNumber = 16;
  private uint allowableOvertravel_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint AllowableOvertravel {
    get { return allowableOvertravel_; }
    set {
      allowableOvertravel_ = value;
    }
  }

  public const int PeepCompensationTimeFieldNumber = 17;
  private float peepCompensationTime_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float PeepCompensationTime {
    get { return peepCompensationTime_; }
    set {
      peepCompensationTime_ = value;
    }
  }

  public const int PeepCompensationSensitivityFieldNumber = 18;
  private float peepCompensationSensitivity_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float PeepCompensationSensitivity {
    get { return peepCompensationSensitivity_; }
    set {
      peepCompensationSensitivity_ = value;
    }
  }

  /// <summary>
  /// Signed int32 uses a plain varint, not zigzag. A negative AxisRescueAngleIncrement is
  /// sign-extended to 64 bits and takes 10 bytes, so -1 costs 2 tag bytes + 10 = 12, while 5 costs
  /// 2 + 1 = 3.
  /// </summary>
  public const int AxisRescueAngleIncrementFieldNumber = 19;
  private int axisRescueAngleIncrement_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int AxisRescueAngleIncrement {
    get { return axisRescueAngleIncrement_; }
    set {
      axisRescueAngleIncrement_ = value;
    }
  }

  public const int AxisRescueIterationDelayFieldNumber = 20;
  private uint axisRescueIterationDelay_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint AxisRescueIterationDelay {
    get { return axisRescueIterationDelay_; }
    set {
      axisRescueIterationDelay_ = value;
    }
  }

  /// <summary>
  /// Also a signed int32, written with WriteInt32 under tag (21 &lt;&lt; 3) | 0 = 168. Negative
  /// values take the same 10-byte form as AxisRescueAngleIncrement.
  /// </summary>
  public const int AxisRescueTotalAngleFieldNumber = 21;
  private int axisRescueTotalAngle_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int AxisRescueTotalAngle {
    get { return axisRescueTotalAngle_; }
    set {
      axisRescueTotalAngle_ = value;
    }
  }

  public const int InternalResistanceFieldNumber = 22;
  private float internalResistance_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float InternalResistance {
    get { return internalResistance_; }
    set {
      internalResistance_ = value;
    }
  }

  public const int DebugOptionsFieldNumber = 23;
  private uint debugOptions_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint DebugOptions {
    get { return debugOptions_; }
    set {
      debugOptions_ = value;
    }
  }

  public const int PosLoopPFieldNumber = 24;
  private uint posLoopP_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopP {
    get { return posLoopP_; }
    set {
      posLoopP_ = value;
    }
  }

  public const int PosLoopIFieldNumber = 25;
  private uint posLoopI_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopI {
    get { return posLoopI_; }
    set {
      posLoopI_ = value;
    }
  }

  public const int PosLoopDFieldNumber = 26;
  private uint posLoopD_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopD {
    get { return posLoopD_; }
    set {
      posLoopD_ = value;
    }
  }

  public const int PosLoopILimitFieldNumber = 27;
  private uint posLoopILimit_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopILimit {
    get { return posLoopILimit_; }
    set {
      posLoopILimit_ = value;
    }
  }

  public const int PosLoopDTimeFieldNumber = 28;
  private uint posLoopDTime_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopDTime {
    get { return posLoopDTime_; }
    set {
      posLoopDTime_ = value;
    }
  }

  public const int PosLoopKoutFieldNumber = 29;
  private uint posLoopKout_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopKout {
    get { return posLoopKout_; }
    set {
      posLoopKout_ = value;
    }
  }

  public const int PosLoopKvffFieldNumber = 30;
  private uint posLoopKvff_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopKvff {
    get { return posLoopKvff_; }
    set {
      posLoopKvff_ = value;
    }
  }

  public const int PosLoopKaffFieldNumber = 31;
  private uint posLoopKaff_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PosLoopKaff {
    get { return posLoopKaff_; }
    set {
      posLoopKaff_ = value;
    }
  }

  /// <summary>
  /// Float field 32, with tag (32 &lt;&lt; 3) | 5 = 261. It is written as bytes 133, 2: the low
  /// seven bits are 5, plus the continuation bit gives 133, then 261 &gt;&gt; 7 = 2.
  /// </summary>
  public const int OscDetectThresholdFieldNumber = 32;
  private float oscDetectThreshold_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float OscDetectThreshold {
    get { return oscDetectThreshold_; }
    set {
      oscDetectThreshold_ = value;
    }
  }

  public const int OscDetectWindowFieldNumber = 33;
  private uint oscDetectWindow_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint OscDetectWindow {
    get { return oscDetectWindow_; }
    set {
      oscDetectWindow_ = value;
    }
  }

  public const int FlowMaxFieldNumber = 34;
  private float flowMax_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float FlowMax {
    get { return flowMax_; }
    set {
      flowMax_ = value;
    }
  }

  public const int LimitSwitchBufferFieldNumber = 35;
  private uint limitSwitchBuffer_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint LimitSwitchBuffer {
    get { return limitSwitchBuffer_; }
    set {
      limitSwitchBuffer_ = value;
    }
  }

  public const int PressureFilterFieldNumber = 36;
  private uint pressureFilter_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PressureFilter {
    get { return pressureFilter_; }
    set {
      pressureFilter_ = value;
    }
  }

  public const int PressureFilterCutoffFieldNumber = 37;
  private float pressureFilterCutoff_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float PressureFilterCutoff {
    get { return pressureFilterCutoff_; }
    set {
      pressureFilterCutoff_ = value;
    }
  }

  public const int ClPFieldNumber = 38;
  private uint clP_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint ClP {
    get { return clP_; }
    set {
      clP_ = value;
    }
  }

  public const int ClIFieldNumber = 39;
  private uint clI_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint ClI {
    get { return clI_; }
    set {
      clI_ = value;
    }
  }

  public const int ClIlimitFieldNumber = 40;
  private uint clIlimit_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint ClIlimit {
    get { return clIlimit_; }
    set {
      clIlimit_ = value;
    }
  }

  /// <summary>
  /// Bool field, written as a one-byte varint under tag (41 &lt;&lt; 3) | 0 = 328. False is the
  /// default and is never written, so a false ClEnable and an absent one read back the same.
  /// </summary>
  public const int ClEnableFieldNumber = 41;
  private bool clEnable_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool ClEnable {
    get { return clEnable_; }
    set {
      clEnable_ = value;
    }
  }

  public const int DataBatchSizeFieldNumber = 42;
  private uint dataBatchSize_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint DataBatchSize {
    get { return dataBatchSize_; }
    set {
      dataBatchSize_ = value;
    }
  }

  /// <summary>
  /// Field 43 is the last scalar written before the coefficient block, which comes next in
  /// field-number order.
  /// </summary>
  public const int PressureFilterSectionsFieldNumber = 43;
  private uint pressureFilterSections_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint PressureFilterSections {
    get { return pressureFilterSections_; }
    set {
      pressureFilterSections_ = value;
    }
  }

  /// <summary>
  /// Repeated doubles, field 44. The codec is built with tag 354 = (44 &lt;&lt; 3) | 2, the
  /// length-delimited wire type, so writes use packed encoding: one tag, one byte-length varint,
  /// then 8 bytes per value.
  /// </summary>
  public const int PressureFilterCoeffsFieldNumber = 44;
  private static readonly pb::FieldCodec<double> _repeated_pressureFilterCoeffs_codec
      = pb::FieldCodec.ForDouble(354);
  /// <summary>
  /// Created once and readonly; it starts empty and is never null. The property below returns this
  /// same list, so callers change it in place with Add or Clear and cannot swap it for another
  /// list.
  /// </summary>
  private readonly pbc::RepeatedField<double> pressureFilterCoeffs_ = new pbc::RepeatedField<double>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<double> PressureFilterCoeffs {
    get { return pressureFilterCoeffs_; }
  }

  /// <summary>
  /// Numbered 45, after the repeated field, so it is written and sized after the coefficient block.
  /// Its tag is (45 &lt;&lt; 3) | 5 = 365.
  /// </summary>
  public const int PressureFadeMinimumFieldNumber = 45;
  private float pressureFadeMinimum_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float PressureFadeMinimum {
    get { return pressureFadeMinimum_; }
    set {
      pressureFadeMinimum_ = value;
    }
  }

  public const int PressureFadeMaximumFieldNumber = 46;
  private float pressureFadeMaximum_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public float PressureFadeMaximum {
    get { return pressureFadeMaximum_; }
    set {
      pressureFadeMaximum_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // The as-cast yields null for any object that is not a LungNvmSettingsMessage, and the typed
    // overload then returns false.
    return Equals(other as LungNvmSettingsMessage);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(LungNvmSettingsMessage other) {
    // A null argument is never equal. This check must come first so that the property reads on
    // other further down cannot throw.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    // The same instance returns true at once, without comparing any fields.
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Fields are compared in field-number order, and the method returns false at the first
    // mismatch. Integers and the bool use plain !=.
    if (Crc != other.Crc) return false;
    // Floats are compared by bit pattern, not with ==. Two NaNs with identical bits count as
    // equal, while 0.0F and -0.0F count as different even though 0.0F == -0.0F is true.
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PistonDiameter, other.PistonDiameter)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(LeadScrewPitch, other.LeadScrewPitch)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(LeadScrewLength, other.LeadScrewLength)) return false;
    if (EncoderCounts != other.EncoderCounts) return false;
    if (DirDetermineCommand != other.DirDetermineCommand) return false;
    if (DirDetermineCounts != other.DirDetermineCounts) return false;
    if (DirDetermineTimeout != other.DirDetermineTimeout) return false;
    if (PhaseInitBackoffCounts != other.PhaseInitBackoffCounts) return false;
    if (PhaseInitBackoffCommand != other.PhaseInitBackoffCommand) return false;
    if (PhaseInitMotorCommand != other.PhaseInitMotorCommand) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PhaseInitTime, other.PhaseInitTime)) return false;
    if (HomingSpeed != other.HomingSpeed) return false;
    if (HomingAcc != other.HomingAcc) return false;
    if (HomingBackoff != other.HomingBackoff) return false;
    if (AllowableOvertravel != other.AllowableOvertravel) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PeepCompensationTime, other.PeepCompensationTime)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PeepCompensationSensitivity, other.PeepCompensationSensitivity)) return false;
    if (AxisRescueAngleIncrement != other.AxisRescueAngleIncrement) return false;
    if (AxisRescueIterationDelay != other.AxisRescueIterationDelay) return false;
    if (AxisRescueTotalAngle != other.AxisRescueTotalAngle) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(InternalResistance, other.InternalResistance)) return false;
    if (DebugOptions != other.DebugOptions) return false;
    if (PosLoopP != other.PosLoopP) return false;
    if (PosLoopI != other.PosLoopI) return false;
    if (PosLoopD != other.PosLoopD) return false;
    if (PosLoopILimit != other.PosLoopILimit) return false;
    if (PosLoopDTime != other.PosLoopDTime) return false;
    if (PosLoopKout != other.PosLoopKout) return false;
    if (PosLoopKvff != other.PosLoopKvff) return false;
    if (PosLoopKaff != other.PosLoopKaff) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(OscDetectThreshold, other.OscDetectThreshold)) return false;
    if (OscDetectWindow != other.OscDetectWindow) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(FlowMax, other.FlowMax)) return false;
    if (LimitSwitchBuffer != other.LimitSwitchBuffer) return false;
    if (PressureFilter != other.PressureFilter) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PressureFilterCutoff, other.PressureFilterCutoff)) return false;
    if (ClP != other.ClP) return false;
    if (ClI != other.ClI) return false;
    if (ClIlimit != other.ClIlimit) return false;
    if (ClEnable != other.ClEnable) return false;
    if (DataBatchSize != other.DataBatchSize) return false;
    if (PressureFilterSections != other.PressureFilterSections) return false;
    // The coefficient lists must match in length and element by element in order, so [1.0, 2.0]
    // does not equal [2.0, 1.0].
    if(!pressureFilterCoeffs_.Equals(other.pressureFilterCoeffs_)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PressureFadeMinimum, other.PressureFadeMinimum)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PressureFadeMaximum, other.PressureFadeMaximum)) return false;
    // The static object.Equals handles the null cases: both null is equal, only one null is not.
    // Otherwise the two unknown-field sets decide.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field. Fields at their default add
    // nothing, which keeps this consistent with Equals: equal messages always produce equal
    // hashes.
    int hash = 1;
    if (Crc != 0) hash ^= Crc.GetHashCode();
    // Floats hash through the same bitwise comparer that Equals uses. -0.0F fails the != 0F test,
    // so it is skipped just like 0.0F; two messages differing only in the sign of zero are unequal
    // but share a hash, which hashing permits.
    if (PistonDiameter != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PistonDiameter);
    if (LeadScrewPitch != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(LeadScrewPitch);
    if (LeadScrewLength != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(LeadScrewLength);
    if (EncoderCounts != 0) hash ^= EncoderCounts.GetHashCode();
    if (DirDetermineCommand != 0) hash ^= DirDetermineCommand.GetHashCode();
    if (DirDetermineCounts != 0) hash ^= DirDetermineCounts.GetHashCode();
    if (DirDetermineTimeout != 0) hash ^= DirDetermineTimeout.GetHashCode();
    if (PhaseInitBackoffCounts != 0) hash ^= PhaseInitBackoffCounts.GetHashCode();
    if (PhaseInitBackoffCommand != 0) hash ^= PhaseInitBackoffCommand.GetHashCode();
    if (PhaseInitMotorCommand != 0) hash ^= PhaseInitMotorCommand.GetHashCode();
    if (PhaseInitTime != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PhaseInitTime);
    if (HomingSpeed != 0) hash ^= HomingSpeed.GetHashCode();
    if (HomingAcc != 0) hash ^= HomingAcc.GetHashCode();
    if (HomingBackoff != 0) hash ^= HomingBackoff.GetHashCode();
    if (AllowableOvertravel != 0) hash ^= AllowableOvertravel.GetHashCode();
    if (PeepCompensationTime != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PeepCompensationTime);
    if (PeepCompensationSensitivity != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PeepCompensationSensitivity);
    if (AxisRescueAngleIncrement != 0) hash ^= AxisRescueAngleIncrement.GetHashCode();
    if (AxisRescueIterationDelay != 0) hash ^= AxisRescueIterationDelay.GetHashCode();
    if (AxisRescueTotalAngle != 0) hash ^= AxisRescueTotalAngle.GetHashCode();
    if (InternalResistance != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(InternalResistance);
    if (DebugOptions != 0) hash ^= DebugOptions.GetHashCode();
    if (PosLoopP != 0) hash ^= PosLoopP.GetHashCode();
    if (PosLoopI != 0) hash ^= PosLoopI.GetHashCode();
    if (PosLoopD != 0) hash ^= PosLoopD.GetHashCode();
    if (PosLoopILimit != 0) hash ^= PosLoopILimit.GetHashCode();
    if (PosLoopDTime != 0) hash ^= PosLoopDTime.GetHashCode();
    if (PosLoopKout != 0) hash ^= PosLoopKout.GetHashCode();
    if (PosLoopKvff != 0) hash ^= PosLoopKvff.GetHashCode();
    if (PosLoopKaff != 0) hash ^= PosLoopKaff.GetHashCode();
    if (OscDetectThreshold != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(OscDetectThreshold);
    if (OscDetectWindow != 0) hash ^= OscDetectWindow.GetHashCode();
    if (FlowMax != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(FlowMax);
    if (LimitSwitchBuffer != 0) hash ^= LimitSwitchBuffer.GetHashCode();
    if (PressureFilter != 0) hash ^= PressureFilter.GetHashCode();
    if (PressureFilterCutoff != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PressureFilterCutoff);
    if (ClP != 0) hash ^= ClP.GetHashCode();
    if (ClI != 0) hash ^= ClI.GetHashCode();
    if (ClIlimit != 0) hash ^= ClIlimit.GetHashCode();
    if (ClEnable != false) hash ^= ClEnable.GetHashCode();
    if (DataBatchSize != 0) hash ^= DataBatchSize.GetHashCode();
    if (PressureFilterSections != 0) hash ^= PressureFilterSections.GetHashCode();
    // The coefficient list is hashed even when empty, and its contribution comes from the elements
    // it holds.
    hash ^= pressureFilterCoeffs_.GetHashCode();
    if (PressureFadeMinimum != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PressureFadeMinimum);
    if (PressureFadeMaximum != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PressureFadeMaximum);
    // Unknown fields contribute only once at least one has been read.
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Gives a JSON rendering of the current field values for logs and debugging, without the
    // caller setting up a formatter.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Entry point for stream output. WriteRawMessage routes to InternalWriteTo below through
    // IBufferMessage, so all the field-writing logic lives there.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Each field is written only when it differs from its default, in ascending field-number
    // order, as raw tag bytes followed by the value. The byte total must equal what CalculateSize
    // reports, so any change here needs the matching change there.
    if (Crc != 0) {
      output.WriteRawTag(8);
      output.WriteUInt32(Crc);
    }
    // A NaN passes the != 0F test and is written. -0.0F fails it and is dropped, so a negative
    // zero reads back as 0.0F.
    if (PistonDiameter != 0F) {
      output.WriteRawTag(21);
      output.WriteFloat(PistonDiameter);
    }
    if (LeadScrewPitch != 0F) {
      output.WriteRawTag(29);
      output.WriteFloat(LeadScrewPitch);
    }
    if (LeadScrewLength != 0F) {
      output.WriteRawTag(37);
      output.WriteFloat(LeadScrewLength);
    }
    if (EncoderCounts != 0) {
      output.WriteRawTag(40);
      output.WriteUInt32(EncoderCounts);
    }
    if (DirDetermineCommand != 0) {
      output.WriteRawTag(48);
      output.WriteUInt32(DirDetermineCommand);
    }
    if (DirDetermineCounts != 0) {
      output.WriteRawTag(56);
      output.WriteUInt32(DirDetermineCounts);
    }
    if (DirDetermineTimeout != 0) {
      output.WriteRawTag(64);
      output.WriteUInt32(DirDetermineTimeout);
    }
    if (PhaseInitBackoffCounts != 0) {
      output.WriteRawTag(72);
      output.WriteUInt32(PhaseInitBackoffCounts);
    }
    if (PhaseInitBackoffCommand != 0) {
      output.WriteRawTag(80);
      output.WriteUInt32(PhaseInitBackoffCommand);
    }
    if (PhaseInitMotorCommand != 0) {
      output.WriteRawTag(88);
      output.WriteUInt32(PhaseInitMotorCommand);
    }
    if (PhaseInitTime != 0F) {
      output.WriteRawTag(101);
      output.WriteFloat(PhaseInitTime);
    }
    if (HomingSpeed != 0) {
      output.WriteRawTag(104);
      output.WriteUInt32(HomingSpeed);
    }
    if (HomingAcc != 0) {
      output.WriteRawTag(112);
      output.WriteUInt32(HomingAcc);
    }
    if (HomingBackoff != 0) {
      output.WriteRawTag(120);
      output.WriteUInt32(HomingBackoff);
    }
    if (AllowableOvertravel != 0) {
      // Two tag bytes for field 16: the first byte 128 carries low bits 0 plus the continuation
      // flag, and the second byte 1 adds 1 × 128, giving 128 = (16 << 3) | 0.
      output.WriteRawTag(128, 1);
      output.WriteUInt32(AllowableOvertravel);
    }
    if (PeepCompensationTime != 0F) {
      // Bytes 141, 1 decode as (141 − 128) + 1 × 128 = 141 = (17 << 3) | 5, the float wire type
      // for field 17.
      output.WriteRawTag(141, 1);
      output.WriteFloat(PeepCompensationTime);
    }
    if (PeepCompensationSensitivity != 0F) {
      output.WriteRawTag(149, 1);
      output.WriteFloat(PeepCompensationSensitivity);
    }
    if (AxisRescueAngleIncrement != 0) {
      // WriteInt32 sign-extends negative values, so -5 here becomes a 10-byte varint.
      // CalculateSize's ComputeInt32Size counts the same length.
      output.WriteRawTag(152, 1);
      output.WriteInt32(AxisRescueAngleIncrement);
    }
    if (AxisRescueIterationDelay != 0) {
      output.WriteRawTag(160, 1);
      output.WriteUInt32(AxisRescueIterationDelay);
    }
    if (AxisRescueTotalAngle != 0) {
      output.WriteRawTag(168, 1);
      output.WriteInt32(AxisRescueTotalAngle);
    }
    if (InternalResistance != 0F) {
      output.WriteRawTag(181, 1);
      output.WriteFloat(InternalResistance);
    }
    if (DebugOptions != 0) {
      output.WriteRawTag(184, 1);
      output.WriteUInt32(DebugOptions);
    }
    if (PosLoopP != 0) {
      output.WriteRawTag(192, 1);
      output.WriteUInt32(PosLoopP);
    }
    if (PosLoopI != 0) {
      output.WriteRawTag(200, 1);
      output.WriteUInt32(PosLoopI);
    }
    if (PosLoopD != 0) {
      output.WriteRawTag(208, 1);
      output.WriteUInt32(PosLoopD);
    }
    if (PosLoopILimit != 0) {
      output.WriteRawTag(216, 1);
      output.WriteUInt32(PosLoopILimit);
    }
    if (PosLoopDTime != 0) {
      output.WriteRawTag(224, 1);
      output.WriteUInt32(PosLoopDTime);
    }
    if (PosLoopKout != 0) {
      output.WriteRawTag(232, 1);
      output.WriteUInt32(PosLoopKout);
    }
    if (PosLoopKvff != 0) {
      output.WriteRawTag(240, 1);
      output.WriteUInt32(PosLoopKvff);
    }
    if (PosLoopKaff != 0) {
      output.WriteRawTag(248, 1);
      output.WriteUInt32(PosLoopKaff);
    }
    if (OscDetectThreshold != 0F) {
      // The second tag byte is 2 because 5 + 2 × 128 = 261 = (32 << 3) | 5, which matches case 261
      // in InternalMergeFrom.
      output.WriteRawTag(133, 2);
      output.WriteFloat(OscDetectThreshold);
    }
    if (OscDetectWindow != 0) {
      output.WriteRawTag(136, 2);
      output.WriteUInt32(OscDetectWindow);
    }
    if (FlowMax != 0F) {
      output.WriteRawTag(149, 2);
      output.WriteFloat(FlowMax);
    }
    if (LimitSwitchBuffer != 0) {
      output.WriteRawTag(152, 2);
      output.WriteUInt32(LimitSwitchBuffer);
    }
    if (PressureFilter != 0) {
      output.WriteRawTag(160, 2);
      output.WriteUInt32(PressureFilter);
    }
    if (PressureFilterCutoff != 0F) {
      output.WriteRawTag(173, 2);
      output.WriteFloat(PressureFilterCutoff);
    }
    if (ClP != 0) {
      output.WriteRawTag(176, 2);
      output.WriteUInt32(ClP);
    }
    if (ClI != 0) {
      output.WriteRawTag(184, 2);
      output.WriteUInt32(ClI);
    }
    if (ClIlimit != 0) {
      output.WriteRawTag(192, 2);
      output.WriteUInt32(ClIlimit);
    }
    if (ClEnable != false) {
      // The value is one varint byte, 1 for true. Only true ever reaches the stream.
      output.WriteRawTag(200, 2);
      output.WriteBool(ClEnable);
    }
    if (DataBatchSize != 0) {
      output.WriteRawTag(208, 2);
      output.WriteUInt32(DataBatchSize);
    }
    if (PressureFilterSections != 0) {
      output.WriteRawTag(216, 2);
      output.WriteUInt32(PressureFilterSections);
    }
    // Written with the packed codec. An empty list writes nothing at all; otherwise it writes tag
    // 354, the payload length, then each double in 8 bytes. Its place between fields 43 and 45
    // keeps the output in ascending order.
    pressureFilterCoeffs_.WriteTo(ref output, _repeated_pressureFilterCoeffs_codec);
    if (PressureFadeMinimum != 0F) {
      output.WriteRawTag(237, 2);
      output.WriteFloat(PressureFadeMinimum);
    }
    if (PressureFadeMaximum != 0F) {
      output.WriteRawTag(245, 2);
      output.WriteFloat(PressureFadeMaximum);
    }
    // Unknown fields read earlier are written after all known fields, so data from unrecognised
    // tags survives a parse-and-write round trip, though it is moved to the end.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // For each non-default field, adds the tag length plus the value length, mirroring
    // InternalWriteTo field by field. The library relies on this number when it sizes output, so
    // the two methods must agree.
    int size = 0;
    if (Crc != 0) {
      // Varint cost of a uint is 1 byte below 128, 2 below 16384, and up to 5 for the largest
      // values. Crc = 200, for example, gives 1 + 2 = 3.
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Crc);
    }
    if (PistonDiameter != 0F) {
      // Float: 1 tag byte plus a fixed 4-byte value, whatever the magnitude.
      size += 1 + 4;
    }
    if (LeadScrewPitch != 0F) {
      size += 1 + 4;
    }
    if (LeadScrewLength != 0F) {
      size += 1 + 4;
    }
    if (EncoderCounts != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(EncoderCounts);
    }
    if (DirDetermineCommand != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(DirDetermineCommand);
    }
    if (DirDetermineCounts != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(DirDetermineCounts);
    }
    if (DirDetermineTimeout != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(DirDetermineTimeout);
    }
    if (PhaseInitBackoffCounts != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(PhaseInitBackoffCounts);
    }
    if (PhaseInitBackoffCommand != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(PhaseInitBackoffCommand);
    }
    if (PhaseInitMotorCommand != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(PhaseInitMotorCommand);
    }
    if (PhaseInitTime != 0F) {
      size += 1 + 4;
    }
    if (HomingSpeed != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(HomingSpeed);
    }
    if (HomingAcc != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(HomingAcc);
    }
    if (HomingBackoff != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(HomingBackoff);
    }
    if (AllowableOvertravel != 0) {
      // From field 16 on, tags take 2 bytes, so AllowableOvertravel = 50 costs 2 + 1 = 3 bytes.
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(AllowableOvertravel);
    }
    if (PeepCompensationTime != 0F) {
      size += 2 + 4;
    }
    if (PeepCompensationSensitivity != 0F) {
      size += 2 + 4;
    }
    if (AxisRescueAngleIncrement != 0) {
      // ComputeInt32Size returns 10 for any negative value, matching WriteInt32's sign extension;
      // -1 costs 2 + 10 = 12 bytes.
      size += 2 + pb::CodedOutputStream.ComputeInt32Size(AxisRescueAngleIncrement);
    }
    if (AxisRescueIterationDelay != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(AxisRescueIterationDelay);
    }
    if (AxisRescueTotalAngle != 0) {
      size += 2 + pb::CodedOutputStream.ComputeInt32Size(AxisRescueTotalAngle);
    }
    if (InternalResistance != 0F) {
      size += 2 + 4;
    }
    if (DebugOptions != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(DebugOptions);
    }
    if (PosLoopP != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopP);
    }
    if (PosLoopI != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopI);
    }
    if (PosLoopD != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopD);
    }
    if (PosLoopILimit != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopILimit);
    }
    if (PosLoopDTime != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopDTime);
    }
    if (PosLoopKout != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopKout);
    }
    if (PosLoopKvff != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopKvff);
    }
    if (PosLoopKaff != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PosLoopKaff);
    }
    if (OscDetectThreshold != 0F) {
      size += 2 + 4;
    }
    if (OscDetectWindow != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(OscDetectWindow);
    }
    if (FlowMax != 0F) {
      size += 2 + 4;
    }
    if (LimitSwitchBuffer != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(LimitSwitchBuffer);
    }
    if (PressureFilter != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PressureFilter);
    }
    if (PressureFilterCutoff != 0F) {
      size += 2 + 4;
    }
    if (ClP != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(ClP);
    }
    if (ClI != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(ClI);
    }
    if (ClIlimit != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(ClIlimit);
    }
    if (ClEnable != false) {
      // Bool: 2 tag bytes plus 1 value byte, counted only when the value is true.
      size += 2 + 1;
    }
    if (DataBatchSize != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(DataBatchSize);
    }
    if (PressureFilterSections != 0) {
      size += 2 + pb::CodedOutputStream.ComputeUInt32Size(PressureFilterSections);
    }
    // The codec computes the size of the packed block: 0 for an empty list, otherwise 2 tag bytes,
    // the length varint and 8 bytes per element. Three coefficients give 2 + 1 + 24 = 27.
    size += pressureFilterCoeffs_.CalculateSize(_repeated_pressureFilterCoeffs_codec);
    if (PressureFadeMinimum != 0F) {
      size += 2 + 4;
    }
    if (PressureFadeMaximum != 0F) {
      size += 2 + 4;
    }
    if (_unknownFields != null) {
      // Adds the bytes of the retained unknown fields, which InternalWriteTo also writes.
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(LungNvmSettingsMessage other) {
    // Merging from null does nothing rather than throwing.
    if (other == null) {
      return;
    }
    // A scalar from other overwrites this one only when it is non-default, so a merge can set
    // values but never reset them to 0 or false. If this.Crc is 7 and other.Crc is 0, the merge
    // keeps 7.
    if (other.Crc != 0) {
      Crc = other.Crc;
    }
    // For floats the != 0F test also rejects -0.0F, so a negative zero in other is not carried
    // over.
    if (other.PistonDiameter != 0F) {
      PistonDiameter = other.PistonDiameter;
    }
    if (other.LeadScrewPitch != 0F) {
      LeadScrewPitch = other.LeadScrewPitch;
    }
    if (other.LeadScrewLength != 0F) {
      LeadScrewLength = other.LeadScrewLength;
    }
    if (other.EncoderCounts != 0) {
      EncoderCounts = other.EncoderCounts;
    }
    if (other.DirDetermineCommand != 0) {
      DirDetermineCommand = other.DirDetermineCommand;
    }
    if (other.DirDetermineCounts != 0) {
      DirDetermineCounts = other.DirDetermineCounts;
    }
    if (other.DirDetermineTimeout != 0) {
      DirDetermineTimeout = other.DirDetermineTimeout;
    }
    if (other.PhaseInitBackoffCounts != 0) {
      PhaseInitBackoffCounts = other.PhaseInitBackoffCounts;
    }
    if (other.PhaseInitBackoffCommand != 0) {
      PhaseInitBackoffCommand = other.PhaseInitBackoffCommand;
    }
    if (other.PhaseInitMotorCommand != 0) {
      PhaseInitMotorCommand = other.PhaseInitMotorCommand;
    }
    if (other.PhaseInitTime != 0F) {
      PhaseInitTime = other.PhaseInitTime;
    }
    if (other.HomingSpeed != 0) {
      HomingSpeed = other.HomingSpeed;
    }
    if (other.HomingAcc != 0) {
      HomingAcc = other.HomingAcc;
    }
    if (other.HomingBackoff != 0) {
      HomingBackoff = other.HomingBackoff;
    }
    if (other.AllowableOvertravel != 0) {
      AllowableOvertravel = other.AllowableOvertravel;
    }
    if (other.PeepCompensationTime != 0F) {
      PeepCompensationTime = other.PeepCompensationTime;
    }
    if (other.PeepCompensationSensitivity != 0F) {
      PeepCompensationSensitivity = other.PeepCompensationSensitivity;
    }
    if (other.AxisRescueAngleIncrement != 0) {
      AxisRescueAngleIncrement = other.AxisRescueAngleIncrement;
    }
    if (other.AxisRescueIterationDelay != 0) {
      AxisRescueIterationDelay = other.AxisRescueIterationDelay;
    }
    if (other.AxisRescueTotalAngle != 0) {
      AxisRescueTotalAngle = other.AxisRescueTotalAngle;
    }
    if (other.InternalResistance != 0F) {
      InternalResistance = other.InternalResistance;
    }
    if (other.DebugOptions != 0) {
      DebugOptions = other.DebugOptions;
    }
    if (other.PosLoopP != 0) {
      PosLoopP = other.PosLoopP;
    }
    if (other.PosLoopI != 0) {
      PosLoopI = other.PosLoopI;
    }
    if (other.PosLoopD != 0) {
      PosLoopD = other.PosLoopD;
    }
    if (other.PosLoopILimit != 0) {
      PosLoopILimit = other.PosLoopILimit;
    }
    if (other.PosLoopDTime != 0) {
      PosLoopDTime = other.PosLoopDTime;
    }
    if (other.PosLoopKout != 0) {
      PosLoopKout = other.PosLoopKout;
    }
    if (other.PosLoopKvff != 0) {
      PosLoopKvff = other.PosLoopKvff;
    }
    if (other.PosLoopKaff != 0) {
      PosLoopKaff = other.PosLoopKaff;
    }
    if (other.OscDetectThreshold != 0F) {
      OscDetectThreshold = other.OscDetectThreshold;
    }
    if (other.OscDetectWindow != 0) {
      OscDetectWindow = other.OscDetectWindow;
    }
    if (other.FlowMax != 0F) {
      FlowMax = other.FlowMax;
    }
    if (other.LimitSwitchBuffer != 0) {
      LimitSwitchBuffer = other.LimitSwitchBuffer;
    }
    if (other.PressureFilter != 0) {
      PressureFilter = other.PressureFilter;
    }
    if (other.PressureFilterCutoff != 0F) {
      PressureFilterCutoff = other.PressureFilterCutoff;
    }
    if (other.ClP != 0) {
      ClP = other.ClP;
    }
    if (other.ClI != 0) {
      ClI = other.ClI;
    }
    if (other.ClIlimit != 0) {
      ClIlimit = other.ClIlimit;
    }
    // Only a true ClEnable is copied, so a merge cannot switch it off.
    if (other.ClEnable != false) {
      ClEnable = other.ClEnable;
    }
    if (other.DataBatchSize != 0) {
      DataBatchSize = other.DataBatchSize;
    }
    if (other.PressureFilterSections != 0) {
      PressureFilterSections = other.PressureFilterSections;
    }
    // The coefficient list is appended to, not replaced: merging [1, 2] into [3] gives [3, 1, 2],
    // and merging the same message twice duplicates its coefficients.
    pressureFilterCoeffs_.Add(other.pressureFilterCoeffs_);
    if (other.PressureFadeMinimum != 0F) {
      PressureFadeMinimum = other.PressureFadeMinimum;
    }
    if (other.PressureFadeMaximum != 0F) {
      PressureFadeMaximum = other.PressureFadeMaximum;
    }
    // The result is assigned back because the returned set can be a different object from the
    // current one, for example when this instance had none yet.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Stream input is routed through ReadRawMessage to InternalMergeFrom. Like the other
    // MergeFrom, it merges into the existing values instead of clearing them first, so reuse an
    // instance only when that is wanted.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // Reads tags until ReadTag returns 0, which marks the end of the input being read. Each tag is
    // the full (field << 3) | wire type value, so a known field number that arrives with a
    // different wire type matches no case.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Unrecognised tags are parsed and kept in _unknownFields instead of being dropped. This
          // includes known field numbers with an unexpected wire type, such as tag 16 (field 2
          // sent as a varint instead of 21).
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        // When a scalar field occurs more than once, each read overwrites the earlier value, so
        // the last occurrence in the input wins.
        case 8: {
          Crc = input.ReadUInt32();
          break;
        }
        // Float tags end in wire type 5: 21 = (2 << 3) | 5.
        case 21: {
          PistonDiameter = input.ReadFloat();
          break;
        }
        case 29: {
          LeadScrewPitch = input.ReadFloat();
          break;
        }
        case 37: {
          LeadScrewLength = input.ReadFloat();
          break;
        }
        case 40: {
          EncoderCounts = input.ReadUInt32();
          break;
        }
        case 48: {
          DirDetermineCommand = input.ReadUInt32();
          break;
        }
        case 56: {
          DirDetermineCounts = input.ReadUInt32();
          break;
        }
        case 64: {
          DirDetermineTimeout = input.ReadUInt32();
          break;
        }
        case 72: {
          PhaseInitBackoffCounts = input.ReadUInt32();
          break;
        }
        case 80: {
          PhaseInitBackoffCommand = input.ReadUInt32();
          break;
        }
        case 88: {
          PhaseInitMotorCommand = input.ReadUInt32();
          break;
        }
        case 101: {
          PhaseInitTime = input.ReadFloat();
          break;
        }
        case 104: {
          HomingSpeed = input.ReadUInt32();
          break;
        }
        case 112: {
          HomingAcc = input.ReadUInt32();
          break;
        }
        case 120: {
          HomingBackoff = input.ReadUInt32();
          break;
        }
        // 128 = (16 << 3) | 0. ReadTag has already combined the two wire bytes 128, 1 into this
        // single value.
        case 128: {
          AllowableOvertravel = input.ReadUInt32();
          break;
        }
        case 141: {
          PeepCompensationTime = input.ReadFloat();
          break;
        }
        case 149: {
          PeepCompensationSensitivity = input.ReadFloat();
          break;
        }
        // ReadInt32 reads a varint and keeps its low 32 bits, so the 10-byte form of a negative
        // value written by WriteInt32 reads back as the same negative int.
        case 152: {
          AxisRescueAngleIncrement = input.ReadInt32();
          break;
        }
        case 160: {
          AxisRescueIterationDelay = input.ReadUInt32();
          break;
        }
        case 168: {
          AxisRescueTotalAngle = input.ReadInt32();
          break;
        }
        case 181: {
          InternalResistance = input.ReadFloat();
          break;
        }
        case 184: {
          DebugOptions = input.ReadUInt32();
          break;
        }
        case 192: {
          PosLoopP = input.ReadUInt32();
          break;
        }
        case 200: {
          PosLoopI = input.ReadUInt32();
          break;
        }
        case 208: {
          PosLoopD = input.ReadUInt32();
          break;
        }
        case 216: {
          PosLoopILimit = input.ReadUInt32();
          break;
        }
        case 224: {
          PosLoopDTime = input.ReadUInt32();
          break;
        }
        case 232: {
          PosLoopKout = input.ReadUInt32();
          break;
        }
        case 240: {
          PosLoopKvff = input.ReadUInt32();
          break;
        }
        case 248: {
          PosLoopKaff = input.ReadUInt32();
          break;
        }
        // 261 = (32 << 3) | 5, the float OscDetectThreshold. From field 32 onward the combined tag
        // value exceeds 255, though it still takes two bytes on the wire.
        case 261: {
          OscDetectThreshold = input.ReadFloat();
          break;
        }
        case 264: {
          OscDetectWindow = input.ReadUInt32();
          break;
        }
        case 277: {
          FlowMax = input.ReadFloat();
          break;
        }
        case 280: {
          LimitSwitchBuffer = input.ReadUInt32();
          break;
        }
        case 288: {
          PressureFilter = input.ReadUInt32();
          break;
        }
        case 301: {
          PressureFilterCutoff = input.ReadFloat();
          break;
        }
        case 304: {
          ClP = input.ReadUInt32();
          break;
        }
        case 312: {
          ClI = input.ReadUInt32();
          break;
        }
        case 320: {
          ClIlimit = input.ReadUInt32();
          break;
        }
        // ReadBool treats any non-zero varint as true.
        case 328: {
          ClEnable = input.ReadBool();
          break;
        }
        case 336: {
          DataBatchSize = input.ReadUInt32();
          break;
        }
        case 344: {
          PressureFilterSections = input.ReadUInt32();
          break;
        }
        // Both encodings of field 44 are accepted: 354 = (44 << 3) | 2 is a packed block of
        // doubles, and 353 = (44 << 3) | 1 is a single unpacked double. AddEntriesFrom appends in
        // either case, so existing coefficients are kept and new ones follow them.
        case 354:
        case 353: {
          pressureFilterCoeffs_.AddEntriesFrom(ref input, _repeated_pressureFilterCoeffs_codec);
          break;
        }
        // 365 = (45 << 3) | 5. Because every field is matched by its tag, input need not arrive in
        // field-number order.
        case 365: {
          PressureFadeMinimum = input.ReadFloat();
          break;
        }
        case 373: {
          PressureFadeMaximum = input.ReadFloat();
          break;
        }
      }
    }
  }
}
#endregion
#endregion Designer generated code
