/*
 * COM dispatch interface, matched by its GUID, for an automation playlist object that exposes its
 * name, its read-only path and its list of files.
 */
namespace MediaCenter
{
    using System.Runtime.InteropServices;

    [ComImport()]
    [TypeIdentifier()]
    [Guid("019514D4-0444-488A-9446-C4EC179D8149")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMJPlaylistAutomation
    {
        string Name
        {
            [DispId(1)]
            get;
            [DispId(1)]
            set;
        }

        string Path
        {
            get;
        }

        IMJFilesAutomation GetFiles();
    }
}
