/*
 * Declares P/Invoke bindings for the Windows common file dialogs, message boxes and window showing
 * or minimising. OpenFileName mirrors the OPENFILENAME structure that those dialogs fill in. Its
 * sequential layout makes the fields marshal in native order. The file name buffer lives in
 * unmanaged memory behind an IntPtr so that the dialog can write its result back into it.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Win32 OPENFILENAME 结构，打开与保存对话框共用。
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public class OpenFileName
{
    /// <summary>
    /// structSize has to hold the marshalled size of this class before a dialog call, and the order
    /// of the fields below has to match the native structure.
    /// </summary>
    public int structSize = 0;
    public IntPtr dlgOwner = IntPtr.Zero;
    public IntPtr instance = IntPtr.Zero;
    public string filter = null;
    public string customFilter = null;
    public int maxCustFilter = 0;
    public int filterIndex = 0;
    //文件名缓冲区：多选时对话框写入 目录\0文件名\0文件名\0\0，经 file 整个读回
    private IntPtr fileBuffer = IntPtr.Zero;
    public int maxFile = 0;
    public string fileTitle = null;
    public int maxFileTitle = 0;
    public string initialDir = null;
    public string title = null;
    public int flags = 0;
    public short fileOffset = 0;
    public short fileExtension = 0;
    public string defExt = null;
    public IntPtr custData = IntPtr.Zero;
    public IntPtr hook = IntPtr.Zero;
    public string templateName = null;
    public IntPtr reservedPtr = IntPtr.Zero;
    public int reservedInt = 0;
    public int flagsEx = 0;

    public string file
    {
        get { return Marshal.PtrToStringAuto(fileBuffer, maxFile); }
        // Setting file frees any earlier buffer and allocates one sized to the given string, with
        // maxFile set to its length. The dialog can therefore return only as many characters as
        // the string had, so the string has to be padded to make room for a longer result.
        set { Marshal.FreeHGlobal(fileBuffer); fileBuffer = Marshal.StringToHGlobalAuto(value); maxFile = value.Length; }
    }

    /// <summary>
    /// The finalizer frees the unmanaged buffer when the object is collected.
    /// </summary>
    ~OpenFileName() { Marshal.FreeHGlobal(fileBuffer); }
}

/// <summary>
/// Windows 系统对话框与窗口函数。
/// </summary>
public class DllScript
{
    public const int MB_OKCANCEL = 0x00000001;
    public const int SW_MINIMIZE = 6;

    [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
    public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

    [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
    public static extern bool GetSaveFileName([In, Out] OpenFileName ofn);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern int MessageBox(IntPtr handle, string text, string caption, int type);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr handle, int cmdShow);
}
