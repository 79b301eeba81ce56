// Stand-in for the game's vehicle physics library (VehiclePhysics): only the members that the plugin
// reads. It simulates nothing: it holds what the physics would hand over, set by whoever plays the game.
using UnityEngine;

namespace VehiclePhysics;

public class VehicleBase : MonoBehaviour
{
    public readonly List<VehicleBehaviour> behaviours = new();

    public float time, speed, speedAngle;
    public bool paused;
    public DataBus data = new();

    public void AddVehicleBehaviour(VehicleBehaviour behaviour)
    {
        behaviours.Add(behaviour);
        behaviour.vehicle = this;
    }
}

/// <summary>The vehicle's data bus: rows of raw integer values.</summary>
public class DataBus
{
    public int[][] m_data = { new int[16], new int[16], new int[16] };
}

public class VehicleBehaviour : MonoBehaviour
{
    public VehicleBase vehicle;
}

/// <summary>Receives the vehicle's data as RACECONFIG and RACETELEMETRY.</summary>
public class VPDBoxOutput : VehicleBehaviour
{
    public RACECONFIG m_config;
    public RACETELEMETRY m_telemetry;
}

public struct RACECONFIG
{
    public int EngineMaxRpm, EngineRedRpm, EngineIdleRpm;
    public float EngineMaxPower, EngineMaxTorque;
    public float SuspensionMaxTravel_FrontLeft, SuspensionMaxTravel_FrontRight, SuspensionMaxTravel_BackLeft, SuspensionMaxTravel_BackRight;
    public float ActorPosition_X, ActorPosition_Y, ActorPosition_Z;
    public string VehicleTypeName;
}

public struct RACETELEMETRY
{
    public int EngineRpm;
    public float EnginePower, EngineTorque;
    public int TransmissionGear, TransmissionRpm;
    public float TireNormalizedLoad_FrontLeft, TireNormalizedLoad_FrontRight, TireNormalizedLoad_BackLeft, TireNormalizedLoad_BackRight;
    public float TireSlipRatio_FrontLeft, TireSlipRatio_FrontRight, TireSlipRatio_BackLeft, TireSlipRatio_BackRight;
    public float TireSlipAngleRadians_FrontLeft, TireSlipAngleRadians_FrontRight, TireSlipAngleRadians_BackLeft, TireSlipAngleRadians_BackRight;
    public float TireSlipVelocity_FrontLeft, TireSlipVelocity_FrontRight, TireSlipVelocity_BackLeft, TireSlipVelocity_BackRight;
    public float SuspensionTravel_FrontLeft, SuspensionTravel_FrontRight, SuspensionTravel_BackLeft, SuspensionTravel_BackRight;
    public float Acceleration_X, Acceleration_Y, Acceleration_Z;
    public float Velocity_X, Velocity_Y, Velocity_Z;
    public float AngularAcceleration_X, AngularAcceleration_Y, AngularAcceleration_Z;
    public float AngularVelocity_X, AngularVelocity_Y, AngularVelocity_Z;
    public float YawRadians, PitchRadians, RollRadians;
}
