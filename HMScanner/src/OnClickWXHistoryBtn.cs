/*
 * One row of the mini-program sync history. Its toggle adds or removes the row's GameObject in
 * CountManager.toDelete, and a click sends filepath to ToRecognize.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 小程序同步历史中的一行：勾选加入待删除，点击再次识别该图片。
/// </summary>
public class OnClickWXHistoryBtn : MonoBehaviour
{
    //历史记录原文：地址 + "time" + 上传时间
    public string info;
    public string filepath;
    public Text fileName;
    public Text time;

    void Awake()
    {
        fileName = transform.Find("fileName").GetComponent<Text>();
        time = transform.Find("time").GetComponent<Text>();
        Toggle toggle = transform.Find("Toggle").GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(isOn =>
        {
            // The Contains check keeps a row from being listed twice if it is switched on again.
            if (isOn && !CountManager._instance.toDelete.Contains(gameObject))
            {
                CountManager._instance.toDelete.Add(gameObject);
            }
            else if (!isOn)
            {
                CountManager._instance.toDelete.Remove(gameObject);
            }
        });
        GetComponent<Button>().onClick.AddListener(() =>
        {
            // Unlike OnClickHistoryItem, filepath is passed as it stands, with no file scheme
            // added and no history update.
            OnClickHistoryItem.ToRecognize(filepath);
        });
    }
}
