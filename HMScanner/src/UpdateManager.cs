/*
 * A scene singleton that, as a coroutine, downloads an update zip and unpacks each entry under the
 * current working directory. On success it stores nowVersion under the oldVersion preference key
 * and sets isUpdate. A download error sets NotNetWork and stops; an unpacking error is only
 * logged, so the version is not recorded. deleteDirs removes a directory tree depth first.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// 版本更新：下载更新包并解压到程序目录，记录新版本号；以及删除目录。
/// </summary>
public class UpdateManager : MonoBehaviour
{
    public static UpdateManager _instance;
    //本次运行已更新
    public bool isUpdate;
    public static string oldversion;
    public static string nowVersion;
    //请求失败，视为没有网络
    public static bool NotNetWork;

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// 下载 url 处的 zip，解压到程序所在目录（启动器启动它时的工作目录，覆盖旧文件），成功后把 nowVersion 存为 oldVersion。
    /// </summary>
    public IEnumerator UpdateVersion(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            CommonData.WriteIntoTxt("下载更新失败" + www.error);
            NotNetWork = true;
            yield break;
        }
        try
        {
            // The whole package is held in memory and read entry by entry.
            using (ZipInputStream zip = new ZipInputStream(new MemoryStream(www.bytes)))
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    // Entry names are relative paths: data/a.txt lands at data/a.txt under the
                    // working directory.
                    string target = Path.Combine(Environment.CurrentDirectory, entry.Name);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    // A file entry can come without its folder entry, so the parent folder is made
                    // first; File.Create overwrites an existing file.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream file = File.Create(target))
                    {
                        zip.CopyTo(file);
                    }
                }
            }
            // Reached only after every entry is written; a failure midway leaves the files already
            // written but keeps the old version number.
            PlayerPrefs.SetString("oldVersion", nowVersion);
            isUpdate = true;
            CommonData.WriteIntoTxt("更新完成：" + nowVersion);
        }
        catch (Exception e)
        {
            CommonData.WriteIntoTxt("解压更新失败" + e.Message);
        }
    }

    //删除文件夹及其内容
    public void deleteDirs(DirectoryInfo dir)
    {
        // Files and subfolders go first because DirectoryInfo.Delete without recursion fails on a
        // folder that is not empty.
        foreach (FileInfo file in dir.GetFiles())
        {
            file.Delete();
        }
        foreach (DirectoryInfo sub in dir.GetDirectories())
        {
            deleteDirs(sub);
        }
        dir.Delete();
    }
}
