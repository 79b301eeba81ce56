using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using TELRODOR.Drift21.TelemetryExport;

/// <summary>
/// Reads the block as a telemetry reader does: by name, Marshal.SizeOf bytes, marshalled to the struct.
/// </summary>
public static class BlockReader
{
    public static Drift21Telemetry Read()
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
