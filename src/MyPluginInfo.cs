/*
 * Identifier, display name and version passed to the BepInPlugin attribute that registers the
 * plugin.
 */
namespace TELRODOR.Drift21;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "telrodor.drift21.telemetry";
    public const string PLUGIN_NAME = "TELRODOR Drift21 Telemetry";
    public const string PLUGIN_VERSION = "1.0.0";
}
