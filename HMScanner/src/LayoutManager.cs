/*
 * A scene singleton that reports whether the process is 64-bit, quits the application, and
 * minimizes the foreground window through DllScript before a desktop capture.
 */
using System;
using UnityEngine;

/// <summary>
/// 窗口管理：进程位数、关闭程序、截图前最小化窗口。
/// </summary>
public class LayoutManager : MonoBehaviour
{
    public static LayoutManager _instance;

    void Awake()
    {
        _instance = this;
    }

    //64位进程使用系统文件对话框
    public bool Is64()
    {
        return Environment.Is64BitProcess;
    }

    public void Close()
    {
        Application.Quit();
    }

    //桌面截图前隐藏窗口
    public void HideTaskBar()
    {
        DllScript.ShowWindow(DllScript.GetForegroundWindow(), DllScript.SW_MINIMIZE);
    }
}
