/*
 * Lets the user drag a rectangle with the left mouse button and turns the pixels inside it into a
 * texture. Update only acts while a capture is requested through InterceptKeys.GetQuickKeyDown or
 * region drawing is on. Mouse-down records the start point and picks the source image, which is
 * either the displayed page or a grab of the whole desktop. Mouse-up cuts the rectangle out
 * through CutImage. A drawn region goes to the selected page's ClickImageDown.ToOCR. Any other
 * capture goes through Finish, which clears the capture flags and sends the saved PNG either to
 * formula recognition or to be recognised as a new page.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using UnityEngine;

/// <summary>
/// 截图：按钮置 InterceptKeys.GetQuickKeyDown 后，用鼠标拖出矩形（按下到松开）。
/// 桌面公式识别截取桌面，窗口内公式识别截取显示的页面，结果交给 LoadManager.ToFormula；
/// 两者都不是时为截图识别，截图作为新的一页识别；绘制区域（toDraw）只识别页面上画出的区域。
/// </summary>
public class Capture : MonoBehaviour
{
    public static Capture _instance;
    //正在拖动矩形
    public bool drawFlag;
    private Vector3 start;
    private Texture2D source;
    private CutImage cutImage = new CutImage();

    void Awake()
    {
        _instance = this;
    }

    void Update()
    {
        SecondPageManager second = SecondPageManager._instance;
        if (!InterceptKeys.GetQuickKeyDown && !second.toDraw)
        {
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            start = Input.mousePosition;
            source = second.toDraw || second.ToFormulaRecognizeInside ? ImageManager._instance.smallImage.sprite.texture : Desktop();
            // If the desktop grab fails, source is null and drawFlag stays false, so the mouse-up
            // that follows is ignored.
            drawFlag = source != null;
        }
        else if (Input.GetMouseButtonUp(0) && drawFlag)
        {
            drawFlag = false;
            // Cut returns null when the rectangle is smaller than CutImage.MinSize in either
            // direction, and both DrawArea and Finish handle that case.
            Texture2D cut = cutImage.Cut(source, start, Input.mousePosition);
            if (second.toDraw)
            {
                DrawArea(cut);
            }
            else
            {
                Finish(cut);
            }
        }
    }

    //截取整个桌面（窗口已最小化）
    Texture2D Desktop()
    {
        try
        {
            // Only the primary screen is grabbed. LoadImage decodes encoded bytes, so the bitmap
            // goes through an in-memory PNG, and the 2x2 texture is resized to the decoded image.
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            using (Bitmap bmp = new Bitmap(bounds.Width, bounds.Height))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(bounds.X, bounds.Y, 0, 0, bmp.Size);
                }
                bmp.Save(ms, ImageFormat.Png);
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(ms.ToArray());
                return texture;
            }
        }
        catch (Exception e)
        {
            CommonData.WriteIntoTxt("截取桌面失败" + e.Message);
            // Finish(null) clears the capture flags and hides the panels, so a failed grab ends
            // the capture instead of waiting for another drag.
            Finish(null);
            return null;
        }
    }

    //截图结束：公式识别或作为新的一页识别
    void Finish(Texture2D cut)
    {
        SecondPageManager second = SecondPageManager._instance;
        // Both flags are read before they are reset, so whichever formula mode was on decides the
        // branch below.
        bool formula = second.ToFormulaRecognizeInside || second.ToFormulaRecognizeOutside;
        second.ToFormulaRecognizeInside = false;
        second.ToFormulaRecognizeOutside = false;
        second.CapturePanel.SetActive(false);
        InterceptKeys.GetQuickKeyDown = false;
        if (cut != null && formula)
        {
            FormulaRecognize._instance.capturePanel.SetActive(true);
            FormulaRecognize._instance.FormulaPanel.SetActive(true);
            LoadManager._instance.ToFormula(cutImage.Save(cut));
            return;
        }
        second.CapturePanel.transform.parent.gameObject.SetActive(false);
        if (cut != null)
        {
            OnClickHistoryItem.ToRecognize("file:///" + cutImage.Save(cut));
        }
    }

    //绘制区域：只识别画出的矩形，太小时提示重新绘制
    void DrawArea(Texture2D cut)
    {
        SecondPageManager second = SecondPageManager._instance;
        if (cut == null)
        {
            second.toDraw = false;
            GameObject.FindGameObjectWithTag("UI").transform.Find("Panel/DrawWrongPanel").gameObject.SetActive(true);
            return;
        }
        // The selected page is found by its item name in the page list, and only this region is
        // uploaded instead of the whole page.
        second.content.Find(ImageManager._instance.selectImageItemIndex + "/Toggle").GetComponent<ClickImageDown>().ToOCR(cut);
    }
}
