// Each test loads the plugin as BepInEx does, runs Unity's frames through the stand-in player loop and
// reads the block by name, as a reader would.
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using Drift19;
using TELRODOR.Drift21;
using TELRODOR.Drift21.TelemetryExport;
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

    public PluginTests()
    {
        MainApplication.Instance = new MainApplication { GetRaceManager = new RaceManager { driftPointManager = drift } };
        new RenbeTec().Load();
        scene.Add(UnityEngine.Object.FindFirstObjectByType<RenbeTec.IL2CPPBase>().gameObject);
    }

    public void Dispose() => scene.ForEach(UnityEngine.Object.Destroy);

    [Fact]
    public void Load_AddsHiddenComponentAndNotRunningBlock()
    {
        PlayerLoop.Run(1);

        var telemetry = Read();
        Assert.False(telemetry.Running);
        Assert.NotEqual(0, telemetry.LastUpdated);
        Assert.Equal(HideFlags.HideAndDontSave, scene[0].GetComponent<RenbeTec.IL2CPPBase>().hideFlags);
    }

    ECCVPVehicleController Vehicle()
    {
        var vehicle = new GameObject("Vehicle").AddComponent<ECCVPVehicleController>();
        vehicle.initialized = true;
        scene.Add(vehicle.gameObject);
        return vehicle;
    }

    static Drift21Telemetry Read()
    {
        int size = Marshal.SizeOf<Drift21Telemetry>();
        var bytes = new byte[size];
        using (var block = MemoryMappedFile.OpenExisting(Constants.MMFname))
        using (var view = block.CreateViewStream(0, size))
        {
            view.Read(bytes, 0, size);
        }

        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        var telemetry = Marshal.PtrToStructure<Drift21Telemetry>(handle.AddrOfPinnedObject());
        handle.Free();
        return telemetry;
    }
}
