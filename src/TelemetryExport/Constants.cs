/*
 * Name of the shared memory map the exporter creates or opens.
 */
namespace TELRODOR.Drift21.TelemetryExport;


public class Constants
{
    public const string MMFname = "TELRODORDrift21TelemetryExporter";
}
