/*
 * Defines the fixed binary record that the exporter marshals into the shared memory map for
 * readers in other processes. Every struct uses sequential layout with Pack = 1, so fields sit
 * back to back in declaration order with no padding. Reordering, inserting or retyping a field
 * shifts the byte offsets readers depend on. When marshaled, each bool takes 4 bytes by default,
 * and strings are stored as UTF-16.
 */
using System.Runtime.InteropServices;

namespace TELRODOR.Drift21.TelemetryExport;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
public struct Drift21Telemetry
{
    /// <summary>
    /// DateTime ticks from UpdateHeaders in bytes 0–7; the exporter writes directly at byte 8,
    /// where Updating begins, so these two fields must stay first and in this order.
    /// </summary>
    public long LastUpdated;
    public bool Updating;
    /// <summary>
    /// False at construction and after ResetTelemetry, true after each UpdateTelemetry.
    /// </summary>
    public bool Running;
    public RaceConfigExport RaceConfig;
    public RaceTelemetry RaceTelemetry;
    public VehicleInfos VehicleInfos;
    public DriftInfos DriftInfos;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
public struct DriftInfos
{
    /// <summary>
    /// Filled one to one from the race manager's drift point state on every update.
    /// </summary>
    public bool HasCollidedRecently;

    public float DriftSuccessTime;

    public float DriftOnSoftFailTime;

    public bool Drifting;

    public bool DriftFailed;

    public bool DriftEnabled;

    public float DriftAngleABS;

    public float DriftAngle;

    public float CurrentPoints;

    public float CurrentTime;

    public bool CountedLastDrift;

    public float BestDrift;

    public float MaxMultiplierValue;

    public float SpeedMultiplayer;

    public float AngleMultiplayer;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
public struct RaceConfigExport
{
    /// <summary>
    /// Refilled from the game's race config on every update, not only once.
    /// </summary>
    public int EngineMaxRpm;
    public int EngineRedRpm;
    public int EngineIdleRpm;
    public float EngineMaxPower;
    public float EngineMaxTorque;
    public float SuspensionMaxTravel_FrontLeft;
    public float SuspensionMaxTravel_FrontRight;
    public float SuspensionMaxTravel_BackLeft;
    public float SuspensionMaxTravel_BackRight;
    public float ActorPosition_X;
    public float ActorPosition_Y;
    public float ActorPosition_Z;

    /// <summary>
    /// Inline buffer of 255 UTF-16 characters (510 bytes); the marshaler truncates longer names and
    /// keeps room for a terminating null.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string VehicleTypeName;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
public struct RaceTelemetry
{
    /// <summary>
    /// Copied field for field from the game's per-tick telemetry; the corner fields follow the
    /// FrontLeft, FrontRight, BackLeft, BackRight order throughout.
    /// </summary>
    public int EngineRpm;
    public float EnginePower;
    public float EngineTorque;
    public int TransmissionGear;
    public int TransmissionRpm;
    public float TireNormalizedLoad_FrontLeft;
    public float TireNormalizedLoad_FrontRight;
    public float TireNormalizedLoad_BackLeft;
    public float TireNormalizedLoad_BackRight;
    public float TireSlipRatio_FrontLeft;
    public float TireSlipRatio_FrontRight;
    public float TireSlipRatio_BackLeft;
    public float TireSlipRatio_BackRight;
    public float TireSlipAngleRadians_FrontLeft;
    public float TireSlipAngleRadians_FrontRight;
    public float TireSlipAngleRadians_BackLeft;
    public float TireSlipAngleRadians_BackRight;
    public float TireSlipVelocity_FrontLeft;
    public float TireSlipVelocity_FrontRight;
    public float TireSlipVelocity_BackLeft;
    public float TireSlipVelocity_BackRight;
    public float SuspensionTravel_FrontLeft;
    public float SuspensionTravel_FrontRight;
    public float SuspensionTravel_BackLeft;
    public float SuspensionTravel_BackRight;
    public float Acceleration_X;
    public float Acceleration_Y;
    public float Acceleration_Z;
    public float Velocity_X;
    public float Velocity_Y;
    public float Velocity_Z;
    public float AngularAcceleration_X;
    public float AngularAcceleration_Y;
    public float AngularAcceleration_Z;
    public float AngularVelocity_X;
    public float AngularVelocity_Y;
    public float AngularVelocity_Z;
    public float YawRadians;
    public float PitchRadians;
    public float RollRadians;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
public struct VehicleInfos
{
    public float Time;
    public float Speed;
    public float SpeedAngle;
    public bool Paused;
    /// <summary>
    /// The exporter clamps Throttle, Brake and Cluth to 0–1; Handbrake is scaled the same way but
    /// not clamped.
    /// </summary>
    public float Handbrake;
    public float Cluth;
    public float Brake;
    public float Throttle;
    public bool IsEngineRunning;
    public bool HandbrakeEnabled;
    public bool IsEngineWorking;
    public bool IsEngineStalled;
}
