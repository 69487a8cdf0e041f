/*
 * Creates a Windows .lnk shortcut through COM. Create asks ole32 for an in-process instance of the
 * class named by ClsidShellLink, wraps the returned pointer as IShellLinkW with source-generated
 * COM wrappers, sets the target, working directory, description and icon, then casts the same
 * object to IPersistFile to write the file. The two interfaces are hand-declared vtable layouts,
 * and their Guid attributes choose which interface is requested.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Runtime.Versioning;

namespace Launcher.App;

[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16)]
[Guid("000214F9-0000-0000-C000-000000000046")]
internal partial interface IShellLinkW
{
    /// <summary>
    /// Methods must stay in this declaration order, because COM calls go by vtable slot position.
    /// With PreserveSig, GetPath returns the HRESULT instead of throwing, and the span holds
    /// cchMaxPath characters.
    /// </summary>
    [PreserveSig]
    int GetPath(
        [MarshalUsing(CountElementName = "cchMaxPath")]
        Span<char> pszFile,
        int cchMaxPath,
        nint pfd,
        uint fFlags);

    void GetIDList(out nint ppidl);
    void SetIDList(nint pidl);
    void GetDescription(out string pszName);
    void SetDescription(string pszName);
    void GetWorkingDirectory(out string pszDir);
    void SetWorkingDirectory(string pszDir);
    void GetArguments(out string pszArgs);
    void SetArguments(string pszArgs);
    void GetHotkey(out short pwHotkey);
    void SetHotkey(short wHotkey);
    void GetShowCmd(out int piShowCmd);
    void SetShowCmd(int iShowCmd);

    void GetIconLocation(
        [MarshalUsing(CountElementName = "cchIconPath")]
        Span<char> pszIconPath,
        int cchIconPath,
        out int piIcon);

    void SetIconLocation(string pszIconPath, int iIcon);
    void SetRelativePath(string pszPathRel, uint dwReserved);
    void Resolve(nint hwnd, uint fFlags);
    void SetPath(string pszFile);
}

[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16)]
[Guid("0000010b-0000-0000-C000-000000000046")]
internal partial interface IPersistFile : IPersist
{
    /// <summary>
    /// PreserveSig lets the caller see success codes other than zero instead of having them folded
    /// into a void return.
    /// </summary>
    [PreserveSig]
    int IsDirty();

    void Load(string pszFileName, uint dwMode);
    void Save(string pszFileName, [MarshalAs(UnmanagedType.Bool)] bool fRemember);
    void SaveCompleted(string pszFileName);
    void GetCurFile(out nint ppszFileName);
}

/// <summary>
/// The base of IPersistFile: its one method takes the first slot after IUnknown.
/// </summary>
[GeneratedComInterface]
[Guid("0000010c-0000-0000-C000-000000000046")]
internal partial interface IPersist
{
    void GetClassID(out Guid pClassID);
}

/// <summary>
/// Windows kısayolu (.lnk) oluşturur.
/// </summary>
[SupportedOSPlatform("windows")]
internal static partial class Shortcut
{
    private const uint ClsctxInprocServer = 1u;

    public static void Create(string linkPath, string target, string workingDirectory, string description)
    {
        Guid iid = typeof(IShellLinkW).GUID;
        // A failing HRESULT throws here, before the try block, so the finally block never releases
        // a pointer that was never returned.
        Marshal.ThrowExceptionForHR(CoCreateInstance(in ClsidShellLink, 0, ClsctxInprocServer, in iid, out nint unknown));
        try
        {
            // UniqueInstance gives a wrapper that is not shared with other callers, so
            // FinalRelease below can drop its references without affecting any other user of the
            // object.
            var link = (IShellLinkW)new StrategyBasedComWrappers().GetOrCreateObjectForComInstance(unknown, CreateObjectFlags.UniqueInstance);
            link.SetPath(target);
            link.SetWorkingDirectory(workingDirectory);
            link.SetDescription(description);
            link.SetIconLocation(target, 0);
            ((IPersistFile)link).Save(linkPath, true);
            ((ComObject)(object)link).FinalRelease();
        }
        finally
        {
            // Runs even when a setter or Save throws, and releases the reference that
            // CoCreateInstance returned.
            Marshal.Release(unknown);
        }
    }

    [LibraryImport("ole32.dll")]
    private static partial int CoCreateInstance(in Guid rclsid, nint pUnkOuter, uint dwClsContext, in Guid riid, out nint ppv);

    private static readonly Guid ClsidShellLink = new("00021401-0000-0000-C000-000000000046");
}
