/*
 * Starts a hidden, scene-persistent Unity component when BepInEx loads the plugin, and drives
 * telemetry export from it. A repeating timer and a per-frame fallback both call UpdateTelemetry.
 * UpdateTelemetry first asks AquireTelemetrySource for the vehicle's VPDBoxOutput. With no output
 * it marks the shared export as not running; otherwise it hands the output's config and telemetry,
 * the vehicle, the race manager and the cached controller to the static exporter. OnGUI also
 * refreshes the source and draws a short-lived on-screen notice.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Utils;
using HarmonyLib;
using TELRODOR.Drift21.TelemetryExport;
using UnityEngine;
using Drift19;
using VehiclePhysics;

namespace TELRODOR.Drift21;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public class RenbeTec : BasePlugin
{
    public override void Load()
    {
        Log.LogInfo($"Plugin {nameof(RenbeTec)} is loaded!");
        // Attaches the component whose Unity callbacks do the exporting.
        IL2CPPBase.Initialize(this);
    }

    public class IL2CPPBase : MonoBehaviour
    {
        public DateTime StartDate { get; private set; }
        /// <summary>
        /// Created on first use of this type, which also creates or opens the shared memory map;
        /// the static field gives one exporter for the whole process.
        /// </summary>
        public static Drift21TelemetryExporter Drift21TelemetryExporter = new();
        public static Harmony Harmony = new Harmony("IL2CPPBase");
        /// <summary>
        /// Cached controller and output; AquireTelemetrySource clears both together and sets both
        /// together, so they belong to the same vehicle or are both null.
        /// </summary>
        private ECCVPVehicleController ECCVPVehicleController;
        private VPDBoxOutput VPDBoxOutput;
        /// <summary>
        /// Both timestamps start at DateTime.MinValue, so the first acquisition attempt and the
        /// first fallback update happen immediately.
        /// </summary>
        public DateTime LastAquisitionTry { get; private set; }
        public DateTime LastUpdate { get; private set; }

        public static void Initialize(RenbeTec plugin)
        {
            var obj = plugin.AddComponent<IL2CPPBase>();
            // HideAndDontSave keeps the component out of the hierarchy and out of saved scenes,
            // and DontDestroyOnLoad keeps it alive across scene changes.
            obj.hideFlags = HideFlags.HideAndDontSave;
            obj.StartDate = DateTime.Now;
            DontDestroyOnLoad(obj.gameObject);
        }

        void Start()
        {
            // updateInterval is in seconds and serves as both the initial delay and the repeat
            // period.
            InvokeRepeating(nameof(UpdateTelemetry), updateInterval, updateInterval); // Every 16 milliseconds
        }

        void Update()
        {
            // Fallback for when the repeating call has not run lately; UpdateTelemetry stamps
            // LastUpdate on every path, so this does not fire while the timer keeps pace.
            if ((DateTime.Now - LastUpdate).TotalSeconds > 0.100) // More than 100 milliseconds have passed
            {
                UpdateTelemetry();
            }
        }

        void UpdateTelemetry()
        {
            var ecc = AquireTelemetrySource();
            if (ecc == null)
            {
                // Only flips Running to false; the last exported values stay in shared memory.
                Drift21TelemetryExporter.ResetTelemetry();
            }
            else
            {
                var raceManager = MainApplication.Instance.GetRaceManager;
                Drift21TelemetryExporter.UpdateTelemetry(ecc.m_config, ecc.m_telemetry, ecc.vehicle, raceManager, this.ECCVPVehicleController);
            }

            LastUpdate = DateTime.Now;
        }

        void OnGUI()
        {
            // Polls for the source on every GUI event as well, so a vehicle can be picked up or
            // dropped between telemetry ticks.
            AquireTelemetrySource();
            Watermark();
        }

        void Watermark()
        {
            if ((DateTime.Now - StartDate).TotalSeconds < 15)
            {
                GUI.Label(new Rect(10, 10, 200, 40), "TELRODOR telemetry plugin running.");
            }
        }

        VPDBoxOutput AquireTelemetrySource()
        {
            // Unity's null check also catches a destroyed controller; a controller that is not
            // initialized yet is treated as absent, and both cached references are dropped.
            if (ECCVPVehicleController == null || ECCVPVehicleController.initialized == false)
            {
                ECCVPVehicleController = null;
                VPDBoxOutput = null;
                // Try to reaquire every 1 second
                if ((DateTime.Now - LastAquisitionTry).TotalSeconds > 1)
                {
                    var vehicle = UnityEngine.Object.FindFirstObjectByType<ECCVPVehicleController>();
                    if (vehicle != null)
                    {
                        UnityEngine.Debug.Log("[TELRODOR] Vehicle controller found");
                        var output = vehicle.gameObject.GetComponent<VPDBoxOutput>();
                        if (output == null)
                        {
                            UnityEngine.Debug.Log("[TELRODOR] VPDBoxOutput output created");
                            output = vehicle.gameObject.AddComponent<VPDBoxOutput>();
                            // A newly added output is registered with the controller through
                            // AddVehicleBehaviour; an existing one is reused as is.
                            vehicle.AddVehicleBehaviour(output);
                        }
                        else
                        {
                            UnityEngine.Debug.Log("[TELRODOR] VPDBoxOutput output found");
                        }

                        VPDBoxOutput = output;
                        ECCVPVehicleController = vehicle;
                    }

                    // Stamped whether or not a controller was found, so after a miss the next scan
                    // waits a full second.
                    LastAquisitionTry = DateTime.Now;
                }
            }

            // Null until a controller has been found; UpdateTelemetry treats null as no telemetry.
            return VPDBoxOutput;
        }

        /// <summary>
        /// Seconds; 0.016 s is the period Start passes to InvokeRepeating.
        /// </summary>
        private float updateInterval = 0.016f;
    }
}
