// Each test loads the plugin as BepInEx does, runs Unity's frames through the stand-in player loop and
// reads the block by name, as a reader would.
using Drift19;
using TELRODOR.Drift21;
using UnityEngine;
using VehiclePhysics;
using Xunit;

namespace Tests;

/// <summary>
/// The exporter is static, one block per process, so all tests stay in this one class and never run in
/// parallel; each destroys what it put in the scene.
/// </summary>
public class PluginTests : IDisposable
{
    readonly List<GameObject> scene = new();
    readonly DriftPointManager drift = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test loads a fresh plugin against its
    /// own drift point manager and records the plugin's GameObject so that Dispose removes it.
    /// </summary>
    public PluginTests()
    {
        MainApplication.Instance = new MainApplication { GetRaceManager = new RaceManager { driftPointManager = drift } };
        new RenbeTec().Load();
        scene.Add(UnityEngine.Object.FindFirstObjectByType<RenbeTec.IL2CPPBase>().gameObject);
    }

    /// <summary>
    /// Destroying a GameObject also destroys its components and takes them off the live list, so
    /// the next test starts with an empty scene.
    /// </summary>
    public void Dispose() => scene.ForEach(UnityEngine.Object.Destroy);

    [Fact]
    public void Load_AddsHiddenComponentAndNotRunningBlock()
    {
        // One frame runs Start, Update and OnGUI once; with no vehicle the block is written but
        // Running stays false.
        PlayerLoop.Run(1);

        var telemetry = BlockReader.Read();
        Assert.False(telemetry.Running);
        Assert.NotEqual(0, telemetry.LastUpdated);
        Assert.Equal(HideFlags.HideAndDontSave, scene[0].GetComponent<RenbeTec.IL2CPPBase>().hideFlags);
    }

    [Fact]
    public void Acquisition_ReusesTheVehiclesOutputOrAddsOneRegistered()
    {
        var equipped = Vehicle();
        // This vehicle already carries a registered output, and the test expects the plugin to use
        // it rather than add a second one.
        var own = equipped.gameObject.AddComponent<VPDBoxOutput>();
        equipped.AddVehicleBehaviour(own);
        PlayerLoop.Run(2);
        Assert.Same(own, Assert.Single(equipped.behaviours));

        UnityEngine.Object.Destroy(equipped.gameObject);
        var bare = Vehicle();
        // Seventy frames of at least 16 ms each come to over 1.1 seconds, so the repeating retry
        // falls due and the output is added to the vehicle created after the plugin started.
        PlayerLoop.Run(70); // past the one-second retry
        var added = Assert.IsType<VPDBoxOutput>(Assert.Single(bare.behaviours));
        Assert.Same(added, bare.gameObject.GetComponent<VPDBoxOutput>());
        Assert.Same(bare, added.vehicle);

        // An uninitialized vehicle is expected to clear Running.
        bare.initialized = false;
        PlayerLoop.Run(2);
        Assert.False(BlockReader.Read().Running);
    }

    [Fact]
    public void Export_PublishesTheRaceAndTheVehicle()
    {
        drift.currentPoints = 1250;
        drift.drifting = true;
        var vehicle = Vehicle();
        vehicle.speed = 27.5f;
        vehicle.paused = true;
        // The vehicle is in the scene before the plugin's first frame, so one frame is enough for
        // the output to be attached before the test fills it.
        PlayerLoop.Run(1);
        var output = vehicle.gameObject.GetComponent<VPDBoxOutput>();
        output.m_config.VehicleTypeName = "Kestrel GT";
        output.m_telemetry.EngineRpm = 6400;
        output.m_telemetry.TransmissionGear = 3;
        PlayerLoop.Run(2);
        var first = BlockReader.Read();
        PlayerLoop.Run(2);

        var telemetry = BlockReader.Read();
        Assert.True(telemetry.Running);
        // Two more frames must rewrite the block with a later timestamp.
        Assert.True(telemetry.LastUpdated > first.LastUpdated);
        Assert.Equal("Kestrel GT", telemetry.RaceConfig.VehicleTypeName);
        Assert.Equal((6400, 3), (telemetry.RaceTelemetry.EngineRpm, telemetry.RaceTelemetry.TransmissionGear));
        Assert.Equal((27.5f, true), (telemetry.VehicleInfos.Speed, telemetry.VehicleInfos.Paused));
        Assert.Equal((1250f, true), (telemetry.DriftInfos.CurrentPoints, telemetry.DriftInfos.Drifting));
    }

    [Fact]
    public void Reset_WithTheVehicleGone_ClearsRunningAndKeepsTheRest()
    {
        var vehicle = Vehicle();
        vehicle.speed = 12f;
        PlayerLoop.Run(1);
        vehicle.gameObject.GetComponent<VPDBoxOutput>().m_config.VehicleTypeName = "Kestrel GT";
        PlayerLoop.Run(2);
        var last = BlockReader.Read();
        Assert.True(last.Running);

        UnityEngine.Object.Destroy(vehicle.gameObject);
        PlayerLoop.Run(2);
        // Only Running may change, so the copy is patched and then compared field by field with
        // the block.
        last.Running = false;
        Assert.Equal(last, BlockReader.Read());
    }

    [Fact]
    public void Watermark_IsDrawnInTheFirstFrames()
    {
        PlayerLoop.Run(1);
        // Labels are cleared before each frame's OnGUI, so this checks the label drawn in that
        // frame.
        Assert.Contains("TELRODOR telemetry plugin running.", GUI.Labels);
    }

    [Fact]
    public void VehicleInfos_DecodeTheDataBusInputs()
    {
        var vehicle = Vehicle();
        var inputs = vehicle.data.m_data[0];
        var engine = vehicle.data.m_data[2];
        (inputs[1], inputs[2], inputs[3], inputs[4], inputs[8]) = (12000, -500, 15000, 2500, 537168);
        (engine[2], engine[3]) = (0, 1);
        PlayerLoop.Run(2);
        var infos = BlockReader.Read().VehicleInfos;
        Assert.Equal((1f, 0f, 0.25f, 1.5f), (infos.Throttle, infos.Brake, infos.Cluth, infos.Handbrake));
        Assert.Equal((true, false, true, false), (infos.IsEngineWorking, infos.IsEngineStalled, infos.IsEngineRunning, infos.HandbrakeEnabled));

        (inputs[8], engine[2]) = (537169, 1);
        PlayerLoop.Run(2);
        infos = BlockReader.Read().VehicleInfos;
        Assert.Equal((true, true, false, true), (infos.IsEngineWorking, infos.IsEngineStalled, infos.IsEngineRunning, infos.HandbrakeEnabled));
    }

    [Fact]
    public void RaceConfig_CutsALongVehicleNameTo254Characters()
    {
        var vehicle = Vehicle();
        PlayerLoop.Run(1);
        vehicle.gameObject.GetComponent<VPDBoxOutput>().m_config.VehicleTypeName = new string('x', 300);
        PlayerLoop.Run(2);
        // A 300-character name must come back as its first 254 characters.
        Assert.Equal(new string('x', 254), BlockReader.Read().RaceConfig.VehicleTypeName);
    }

    ECCVPVehicleController Vehicle()
    {
        var vehicle = new GameObject("Vehicle").AddComponent<ECCVPVehicleController>();
        // Marked initialized and added to the scene, so Dispose destroys it.
        vehicle.initialized = true;
        scene.Add(vehicle.gameObject);
        return vehicle;
    }
}
