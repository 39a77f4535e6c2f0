/*
 * Caches the parts of one page thumbnail in Awake by child path: the toggle, its image, the label
 * and the toggle's ClickImageDown. It also hides the removal-mode check mark and background.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 左侧页面缩略图：开关、缩略图、文件名标签，以及挂在开关上的 ClickImageDown。
/// </summary>
public class LeftImageItem : MonoBehaviour
{
    public Toggle toggle;
    public RectTransform trans;
    public Image image;
    public Text label;
    public ClickImageDown clickImageDown;

    void Awake()
    {
        toggle = transform.Find("Toggle").GetComponent<Toggle>();
        image = transform.Find("Toggle/Image").GetComponent<Image>();
        // trans is the image's RectTransform, not this object's own.
        trans = image.GetComponent<RectTransform>();
        label = transform.Find("Label").GetComponent<Text>();
        //移除模式的勾选与背景
        transform.Find("Toggle/delete_select").gameObject.SetActive(false);
        transform.Find("Toggle/delete_bg").gameObject.SetActive(false);
        clickImageDown = toggle.GetComponent<ClickImageDown>();
    }
}
