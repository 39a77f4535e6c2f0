/*
 * A recent-file entry: a click hands its path to CountManager's history and queues the file for
 * recognition. ToRecognize, also used by the sync history rows, enqueues the url, clears the stop
 * flag, relabels the pause button and disables buttons. Counters and the list of recognized items
 * are reset only when the progress slider is inactive.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 最近文件中的一项：点击再次打开该文件。
/// </summary>
public class OnClickHistoryItem : MonoBehaviour
{
    public string path;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            CountManager._instance.AddHistoryList(path);
            ToRecognize("file:///" + path);
        });
    }

    /// <summary>
    /// 把文件加入识别队列；没有进行中的识别时从头计数，并选中第一页。
    /// </summary>
    public static void ToRecognize(string url)
    {
        FirstPageManager first = FirstPageManager._instance;
        SecondPageManager second = SecondPageManager._instance;
        first.selectFilePath.Enqueue(url);
        second.stopRecognizeFile = false;
        second.stopOrContinueRecognizeText.text = "暂停";
        ButtonManager.Instance().SetinteractableInOCRProgress(false);
        first.NotClickToOCR = true;
        if (!second.slider.activeInHierarchy)
        {
            first.first = true;
            first.GetFile = true;
            first.hasIdentifyCount = 0;
            first.toIdentifyCount = 0;
            second.sliderValue.value = 0;
            first.hasIdentifyItem.Clear();
        }
    }
}
