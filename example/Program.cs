// The start: plays the host's part and no more (the game's race and vehicle, BepInEx's call of Load(),
// Unity's frames) and reads the shared-memory block back by name, as a telemetry reader would.
using Drift19;
using TELRODOR.Drift21;
using UnityEngine;
using VehiclePhysics;

// The game: a race whose drift point manager holds values.
MainApplication.Instance = new MainApplication { GetRaceManager = new RaceManager() };
var drift = MainApplication.Instance.GetRaceManager.driftPointManager;
drift.currentPoints = 1250;
drift.drifting = true;
drift.driftEnabled = true;
drift.driftAngle = 32.5f;

// BepInEx: creates the plugin and calls Load().
new RenbeTec().Load();
PlayerLoop.Run(10);
Print("No vehicle yet");

// The game spawns the player's vehicle; its data bus carries the inputs.
var vehicle = new GameObject("PlayerVehicle").AddComponent<ECCVPVehicleController>();
vehicle.initialized = true;
vehicle.speed = 27.5f;
vehicle.data.m_data[0][1] = 12000; // throttle, above its 0..10000 range
vehicle.data.m_data[0][2] = 2500;  // brake
vehicle.data.m_data[0][3] = 5000;  // handbrake
vehicle.data.m_data[2][3] = 1;
PlayerLoop.Run(70); // past the one-second retry, so the plugin attaches its VPDBoxOutput

// The game's physics fills the output it was given.
var output = vehicle.gameObject.GetComponent<VPDBoxOutput>();
output.m_config = new RACECONFIG { VehicleTypeName = "Kestrel GT", EngineMaxRpm = 8000, EngineIdleRpm = 900 };
output.m_telemetry = new RACETELEMETRY { EngineRpm = 6400, TransmissionGear = 3 };
PlayerLoop.Run(10);
Print("Vehicle driving");
Console.WriteLine($"Label drawn: {string.Join(" | ", GUI.Labels)}");

UnityEngine.Object.Destroy(vehicle.gameObject);
PlayerLoop.Run(10);
Print("Vehicle gone");

static void Print(string title)
{
    var t = BlockReader.Read();
    var v = t.VehicleInfos;
    Console.WriteLine($"{title}: Running {t.Running}, LastUpdated {new DateTime(t.LastUpdated):HH:mm:ss.fff}, " +
        $"vehicle '{t.RaceConfig.VehicleTypeName}', rpm {t.RaceTelemetry.EngineRpm}, gear {t.RaceTelemetry.TransmissionGear}, " +
        $"speed {v.Speed}, throttle {v.Throttle}, brake {v.Brake}, handbrake {v.Handbrake}, engine working {v.IsEngineWorking}, " +
        $"stalled {v.IsEngineStalled}, running {v.IsEngineRunning}, drift points {t.DriftInfos.CurrentPoints}");
}
