/*
 * Holds settings for the whole process: values read once from the application config's
 * appSettings, a version string and a forced-update flag. Its logging helper writes each message
 * to the Unity console and appends it to a fixed log file.
 */
using System.Configuration;
using System.IO;

/// <summary>
/// 公共数据：服务地址、应用标识、版本号与日志。URL、app_key、app_secret 取自 HMScanner.exe.config 的 appSettings。
/// </summary>
public static class CommonData
{
    public static string app_key = ConfigurationManager.AppSettings["app_key"];
    public static string app_secret = ConfigurationManager.AppSettings["app_secret"];
    public static string URL = ConfigurationManager.AppSettings["URL"];
    //主程序版本，与启动器名称一致
    public static string Version = "1.2.0";
    //进场无法使用时强制更新
    public static bool MUSTUPDATE;

    /// <summary>
    /// 追加一行到 C://AIScanner/Log.txt（FirstPageManager.Start 每次启动时清空）。
    /// </summary>
    public static void WriteIntoTxt(string message)
    {
        UnityEngine.Debug.Log(message);
        Directory.CreateDirectory("C://AIScanner");
        File.AppendAllText("C://AIScanner/Log.txt", message + "\r\n");
    }
}
