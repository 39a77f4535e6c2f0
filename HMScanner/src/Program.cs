/*
 * Main builds the program's scene in code and then starts the player loop. It creates an inactive
 * holder for prefabs and a root object tagged UI, adds the manager scripts to that root, and fills
 * in their prefab and tutorial-sprite fields. Prefab<T> makes each prefab as a child of the
 * holder.
 */
using UnityEngine;

/// <summary>
/// 程序入口，代替 Unity 加载场景：建立标记为 UI 的根节点，按 Awake 的依赖顺序挂上各管理脚本，
/// 填好场景在检视面板中给出的字段（预制体、教程图片），然后交给播放器循环。
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        //预制体不在场景中：放在未激活的节点下
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        GameObject ui = new GameObject("Canvas");
        // The player looks up every command PATH from the object with this tag, so the tag must
        // stay on the root.
        ui.tag = "UI";
        //场景中登录面板初始隐藏，没有存储的 token 时由 CountManager 显示
        ui.transform.Find("Panel/MainPage/loginPanel").gameObject.SetActive(false);
        ui.AddComponent<LoadManager>();
        ui.AddComponent<UpdateManager>();
        ui.AddComponent<LayoutManager>();
        ui.AddComponent<ImageManager>();
        ui.AddComponent<FormulaRecognize>();
        ui.AddComponent<Capture>();
        ui.AddComponent<FirstPageManager>().imageItemPrefab = Prefab<LeftImageItem>(prefabs, "imageItem");
        SecondPageManager second = ui.AddComponent<SecondPageManager>();
        second.RightMouseButtonList = Prefab<RightMouseBtnListManager>(prefabs, "RightMouseButtonList");
        second.TutorialPanel_Images = new[] { Resources.Load<Sprite>("tutorial") };
        second.DrawTutorialPanel_Images = new[] { Resources.Load<Sprite>("drawTutorial") };
        CountManager count = ui.AddComponent<CountManager>();
        count.fileHistoryPrefab = Prefab<OnClickHistoryItem>(prefabs, "fileHistory");
        count.wxHistoryPrefab = Prefab<OnClickWXHistoryBtn>(prefabs, "wxHistory");

        // Run blocks until quit or until input ends and the scene goes idle. It then destroys
        // every object and clears the roots, so a later call of Main builds the scene anew.
        Player.Run(args);
    }

    /// <summary>
    /// Each prefab is a bare object with one component of type T. It is parented under the holder,
    /// so it inherits the holder's inactive state.
    /// </summary>
    static GameObject Prefab<T>(GameObject holder, string name) where T : Component
    {
        GameObject prefab = new GameObject(name);
        prefab.transform.parent = holder.transform;
        prefab.AddComponent<T>();
        return prefab;
    }
}
