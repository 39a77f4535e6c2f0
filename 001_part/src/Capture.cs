using UnityEngine;

/// <summary>
/// 截图：桌面或窗口内拖出矩形，截下的图片交给公式识别、截图识别或绘制区域识别。
/// </summary>
public class Capture : MonoBehaviour
{
    public static Capture _instance;
    public bool drawFlag;

    void Awake()
    {
        _instance = this;
    }
}
