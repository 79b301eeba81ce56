/*
 * Keeps one in-memory Drift21Telemetry record and fills it from the game's vehicle, telemetry and
 * drift-scoring objects. It publishes the record by marshaling all of it into a named shared
 * memory map that other processes can open. The constructor sizes the map to the marshaled record,
 * opens two views over the same bytes and publishes an initial record with Running false. Each
 * UpdateTelemetry call sets Running, stamps the time, refills every section and rewrites the map
 * from offset 0. ResetTelemetry only clears Running and republishes, leaving earlier values in
 * place.
 */
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using Drift19;
using UnityEngine;
using VehiclePhysics;

namespace TELRODOR.Drift21.TelemetryExport;

public class Drift21TelemetryExporter
{
    /// <summary>
    /// The map, the stream view and the accessor view all span bytes 0 to the record size; the
    /// stream writes the whole record and the accessor writes single values at fixed offsets.
    /// </summary>
    private MemoryMappedFile mmf;
    private MemoryMappedViewStream stream;
    private MemoryMappedViewAccessor accessor;
    /// <summary>
    /// Staging copy that every setter changes in place; it must stay a field, because assigning to
    /// members of a nested struct reached through a property does not compile.
    /// </summary>
    Drift21Telemetry drift21Telemetry = new();

    public Drift21TelemetryExporter()
    {
        // Marshaled size, counting 4-byte bools and the 510-byte name buffer rather than the
        // managed size; the map, both views and every write use it.
        int size = Marshal.SizeOf(typeof(Drift21Telemetry));

        this.UpdateHeaders();

        // CreateOrOpen reuses a map of this name if one already exists, and otherwise creates one
        // with this capacity.
        mmf = MemoryMappedFile.CreateOrOpen(Constants.MMFname, size, MemoryMappedFileAccess.ReadWrite);
        stream = mmf.CreateViewStream(0, size);
        accessor = mmf.CreateViewAccessor(0, size, MemoryMappedFileAccess.Write);

        // Publishes Running false with the construction timestamp, so readers find a complete
        // record before any vehicle is found.
        UpdateMMF();
    }

    public void ResetTelemetry()
    {
        this.drift21Telemetry.Running = false;
        // The other sections keep whatever the last update wrote, so Running is the signal that
        // they are stale.
        this.UpdateMMF();
    }

    public void UpdateTelemetry(RACECONFIG raceConfig, RACETELEMETRY raceTelemetry, VehicleBase vehicle, RaceManager raceManager, ECCVPVehicleController controller)
    {
        // Each setter writes only its own section, so their relative order is free; UpdateMMF must
        // come last so the published record holds this call's values in every section.
        this.drift21Telemetry.Running = true;
        this.UpdateHeaders();
        this.SetRaceConfig(raceConfig);
        this.SetRaceTelemetry(raceTelemetry);
        this.SetVehicleInfos(vehicle, controller);
        this.SetDriftInfos(raceManager);
        this.UpdateMMF();
    }

    private void SetDriftInfos(RaceManager raceManager)
    {
        // Read from the race manager on every call and copied without conversion.
        var driftPointManager = raceManager.driftPointManager;

        this.drift21Telemetry.DriftInfos.AngleMultiplayer = driftPointManager.angleMultiplayer;
        this.drift21Telemetry.DriftInfos.SpeedMultiplayer = driftPointManager.speedMultiplayer;
        this.drift21Telemetry.DriftInfos.MaxMultiplierValue = driftPointManager.maxMultiplierValue;

        this.drift21Telemetry.DriftInfos.BestDrift = driftPointManager.bestDrift;
        this.drift21Telemetry.DriftInfos.CountedLastDrift = driftPointManager.countedLastDrift;

        this.drift21Telemetry.DriftInfos.CurrentTime = driftPointManager.currentTime;
        this.drift21Telemetry.DriftInfos.CurrentPoints = driftPointManager.currentPoints;

        this.drift21Telemetry.DriftInfos.DriftAngle = driftPointManager.driftAngle;
        this.drift21Telemetry.DriftInfos.DriftAngleABS = driftPointManager.driftAngleABS;

        this.drift21Telemetry.DriftInfos.DriftEnabled = driftPointManager.driftEnabled;
        this.drift21Telemetry.DriftInfos.DriftFailed = driftPointManager.driftFailed;
        this.drift21Telemetry.DriftInfos.Drifting = driftPointManager.drifting;
        this.drift21Telemetry.DriftInfos.DriftOnSoftFailTime = driftPointManager.driftOnSoftFailTime;
        this.drift21Telemetry.DriftInfos.DriftSuccessTime = driftPointManager.driftSuccessTime;

        this.drift21Telemetry.DriftInfos.HasCollidedRecently = driftPointManager.hasCollidedRecently;
    }

    private void SetVehicleInfos(VehicleBase vehicle, ECCVPVehicleController controller)
    {
        this.drift21Telemetry.VehicleInfos.Time = vehicle.time;
        this.drift21Telemetry.VehicleInfos.Speed = vehicle.speed;
        this.drift21Telemetry.VehicleInfos.SpeedAngle = vehicle.speedAngle;
        this.drift21Telemetry.VehicleInfos.Paused = vehicle.paused;

        // Treats channel 0 of the vehicle data as inputs and channel 2 as engine state, and reads
        // fixed indices inside each.
        var inputs = vehicle.data.m_data[0];
        var engine = vehicle.data.m_data[2];
        // A state counts as set only when the value is exactly 1. For example, engine[3] = 1 and
        // engine[2] = 0 give IsEngineWorking true, IsEngineStalled false and IsEngineRunning true;
        // engine[2] = 1 makes IsEngineRunning false.
        var enabled = engine[3] == 1;
        var stalled = engine[2] == 1;
        // Raw inputs are divided by 10000, and InverseLerp(0, 1, x) then clamps to 0–1: 7500 gives
        // 0.75, 12000 gives 1 and -500 gives 0.
        var throttle = Mathf.InverseLerp(0, 1, inputs[1] / 10000f);
        var brake = Mathf.InverseLerp(0, 1, inputs[2] / 10000f);
        var cluth = Mathf.InverseLerp(0, 1, inputs[4] / 10000f);

        // Scaled like the pedals but not clamped, so a raw 12000 exports as 1.2.
        var handbrake = inputs[3] / 10000f;
        // With the 744 threshold below, HandbrakeEnabled is true only when inputs[8] exceeds 722 ×
        // 744 = 537,168.
        var handbrakeValue = inputs[8] / 722f;

        this.drift21Telemetry.VehicleInfos.Throttle = throttle;
        this.drift21Telemetry.VehicleInfos.Brake = brake;
        this.drift21Telemetry.VehicleInfos.Cluth = cluth;
        this.drift21Telemetry.VehicleInfos.Handbrake = handbrake;
        this.drift21Telemetry.VehicleInfos.IsEngineRunning = enabled && !stalled;
        this.drift21Telemetry.VehicleInfos.IsEngineWorking = enabled;
        this.drift21Telemetry.VehicleInfos.IsEngineStalled = stalled;
        this.drift21Telemetry.VehicleInfos.HandbrakeEnabled = handbrakeValue > 744f;
    }

    private void UpdateMMF()
    {
        // Each stream write advances Position, so without rewinding, the next update would start
        // past the end of the view and fail.
        this.stream.Position = 0;

        // The same marshaled size the constructor used to size the map.
        int size = Marshal.SizeOf<Drift21Telemetry>();

        // Writes true at byte 8, the first byte of Updating after the 8-byte LastUpdated; the full
        // copy that follows rewrites that region with the record's own Updating value.
        this.accessor.Write(8, true);
        // Writes the marshaled record from offset 0 in one call.
        this.stream.Write(this.StructureToByteArray(this.drift21Telemetry), 0, size);
    }

    /// <summary>
    /// Round-trips through unmanaged memory so the bytes follow the marshaled layout, not the
    /// managed one; each call allocates a fresh unmanaged block and a fresh array.
    /// </summary>
    byte[] StructureToByteArray<T>(T obj)
    {
        int size = Marshal.SizeOf<T>();
        byte[] array = new byte[size];

        IntPtr ptr = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(obj, ptr, true);
        Marshal.Copy(ptr, array, 0, size);
        // The unmanaged block is freed right after the copy; the returned array does not depend on
        // it.
        Marshal.FreeHGlobal(ptr);

        return array;
    }

    private void UpdateHeaders()
    {
        // Local-time ticks in 100-nanosecond units; a reader can compare successive values to tell
        // whether updates are still arriving.
        drift21Telemetry.LastUpdated = DateTime.Now.Ticks;
    }

    private void SetRaceConfig(RACECONFIG raceConfig)
    {
        // Copied again on every update, so after a change of vehicle the next published record
        // carries the new config.
        this.drift21Telemetry.RaceConfig.EngineMaxRpm = raceConfig.EngineMaxRpm;
        this.drift21Telemetry.RaceConfig.EngineRedRpm = raceConfig.EngineRedRpm;
        this.drift21Telemetry.RaceConfig.EngineIdleRpm = raceConfig.EngineIdleRpm;
        this.drift21Telemetry.RaceConfig.EngineMaxPower = raceConfig.EngineMaxPower;
        this.drift21Telemetry.RaceConfig.EngineMaxTorque = raceConfig.EngineMaxTorque;
        this.drift21Telemetry.RaceConfig.SuspensionMaxTravel_FrontLeft = raceConfig.SuspensionMaxTravel_FrontLeft;
        this.drift21Telemetry.RaceConfig.SuspensionMaxTravel_FrontRight = raceConfig.SuspensionMaxTravel_FrontRight;
        this.drift21Telemetry.RaceConfig.SuspensionMaxTravel_BackLeft = raceConfig.SuspensionMaxTravel_BackLeft;
        this.drift21Telemetry.RaceConfig.SuspensionMaxTravel_BackRight = raceConfig.SuspensionMaxTravel_BackRight;
        this.drift21Telemetry.RaceConfig.ActorPosition_X = raceConfig.ActorPosition_X;
        this.drift21Telemetry.RaceConfig.ActorPosition_Y = raceConfig.ActorPosition_Y;
        this.drift21Telemetry.RaceConfig.ActorPosition_Z = raceConfig.ActorPosition_Z;
        this.drift21Telemetry.RaceConfig.VehicleTypeName = raceConfig.VehicleTypeName;
    }

    private void SetRaceTelemetry(RACETELEMETRY raceTelemetry)
    {
        // Copied field for field with no scaling or clamping.
        this.drift21Telemetry.RaceTelemetry.EngineRpm = raceTelemetry.EngineRpm;
        this.drift21Telemetry.RaceTelemetry.EnginePower = raceTelemetry.EnginePower;
        this.drift21Telemetry.RaceTelemetry.EngineTorque = raceTelemetry.EngineTorque;
        this.drift21Telemetry.RaceTelemetry.TransmissionGear = raceTelemetry.TransmissionGear;
        this.drift21Telemetry.RaceTelemetry.TransmissionRpm = raceTelemetry.TransmissionRpm;
        this.drift21Telemetry.RaceTelemetry.TireNormalizedLoad_FrontLeft = raceTelemetry.TireNormalizedLoad_FrontLeft;
        this.drift21Telemetry.RaceTelemetry.TireNormalizedLoad_FrontRight = raceTelemetry.TireNormalizedLoad_FrontRight;
        this.drift21Telemetry.RaceTelemetry.TireNormalizedLoad_BackLeft = raceTelemetry.TireNormalizedLoad_BackLeft;
        this.drift21Telemetry.RaceTelemetry.TireNormalizedLoad_BackRight = raceTelemetry.TireNormalizedLoad_BackRight;
        this.drift21Telemetry.RaceTelemetry.TireSlipRatio_FrontLeft = raceTelemetry.TireSlipRatio_FrontLeft;
        this.drift21Telemetry.RaceTelemetry.TireSlipRatio_FrontRight = raceTelemetry.TireSlipRatio_FrontRight;
        this.drift21Telemetry.RaceTelemetry.TireSlipRatio_BackLeft = raceTelemetry.TireSlipRatio_BackLeft;
        this.drift21Telemetry.RaceTelemetry.TireSlipRatio_BackRight = raceTelemetry.TireSlipRatio_BackRight;
        this.drift21Telemetry.RaceTelemetry.TireSlipAngleRadians_FrontLeft = raceTelemetry.TireSlipAngleRadians_FrontLeft;
        this.drift21Telemetry.RaceTelemetry.TireSlipAngleRadians_FrontRight = raceTelemetry.TireSlipAngleRadians_FrontRight;
        this.drift21Telemetry.RaceTelemetry.TireSlipAngleRadians_BackLeft = raceTelemetry.TireSlipAngleRadians_BackLeft;
        this.drift21Telemetry.RaceTelemetry.TireSlipAngleRadians_BackRight = raceTelemetry.TireSlipAngleRadians_BackRight;
        this.drift21Telemetry.RaceTelemetry.TireSlipVelocity_FrontLeft = raceTelemetry.TireSlipVelocity_FrontLeft;
        this.drift21Telemetry.RaceTelemetry.TireSlipVelocity_FrontRight = raceTelemetry.TireSlipVelocity_FrontRight;
        this.drift21Telemetry.RaceTelemetry.TireSlipVelocity_BackLeft = raceTelemetry.TireSlipVelocity_BackLeft;
        this.drift21Telemetry.RaceTelemetry.TireSlipVelocity_BackRight = raceTelemetry.TireSlipVelocity_BackRight;
        this.drift21Telemetry.RaceTelemetry.SuspensionTravel_FrontLeft = raceTelemetry.SuspensionTravel_FrontLeft;
        this.drift21Telemetry.RaceTelemetry.SuspensionTravel_FrontRight = raceTelemetry.SuspensionTravel_FrontRight;
        this.drift21Telemetry.RaceTelemetry.SuspensionTravel_BackLeft = raceTelemetry.SuspensionTravel_BackLeft;
        this.drift21Telemetry.RaceTelemetry.SuspensionTravel_BackRight = raceTelemetry.SuspensionTravel_BackRight;
        this.drift21Telemetry.RaceTelemetry.Acceleration_X = raceTelemetry.Acceleration_X;
        this.drift21Telemetry.RaceTelemetry.Acceleration_Y = raceTelemetry.Acceleration_Y;
        this.drift21Telemetry.RaceTelemetry.Acceleration_Z = raceTelemetry.Acceleration_Z;
        this.drift21Telemetry.RaceTelemetry.Velocity_X = raceTelemetry.Velocity_X;
        this.drift21Telemetry.RaceTelemetry.Velocity_Y = raceTelemetry.Velocity_Y;
        this.drift21Telemetry.RaceTelemetry.Velocity_Z = raceTelemetry.Velocity_Z;
        this.drift21Telemetry.RaceTelemetry.AngularAcceleration_X = raceTelemetry.AngularAcceleration_X;
        this.drift21Telemetry.RaceTelemetry.AngularAcceleration_Y = raceTelemetry.AngularAcceleration_Y;
        this.drift21Telemetry.RaceTelemetry.AngularAcceleration_Z = raceTelemetry.AngularAcceleration_Z;
        this.drift21Telemetry.RaceTelemetry.AngularVelocity_X = raceTelemetry.AngularVelocity_X;
        this.drift21Telemetry.RaceTelemetry.AngularVelocity_Y = raceTelemetry.AngularVelocity_Y;
        this.drift21Telemetry.RaceTelemetry.AngularVelocity_Z = raceTelemetry.AngularVelocity_Z;
        this.drift21Telemetry.RaceTelemetry.YawRadians = raceTelemetry.YawRadians;
        this.drift21Telemetry.RaceTelemetry.PitchRadians = raceTelemetry.PitchRadians;
        this.drift21Telemetry.RaceTelemetry.RollRadians = raceTelemetry.RollRadians;
    }
}
