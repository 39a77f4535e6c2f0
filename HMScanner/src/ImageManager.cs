/*
 * Holds the selected page's state and runs the page recognition pipeline. ShowText loads a page's
 * result into the text field and lays out its picture objects, preferring the edited copy in
 * OCRIdentifyEditDic, and resets undo and redo. OnTextChanged records edits on RevokeStack and
 * writes them back to that edited copy. Recognition starts after ClickImageDown uploads an image.
 * To_OCRIdentify receives the uploaded URL and matches it to its uploading entry by file name.
 * That entry is then posted to the general OCR endpoint, and SetResult builds, saves and shows the
 * Result. IdentifyFinished then lets FirstPageManager submit the next page and closes the progress
 * UI once nothing is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 页面显示与识别结果：中间的页面图片、右侧的识别文字与其中的图片、撤销恢复栈，以及页面识别请求。
/// 选中页的数据（文字、图片、各块类型）放在这里，SaveFile 与导出读取。
/// </summary>
public class ImageManager : MonoBehaviour
{
    public static ImageManager _instance;

    public InputField TextField;
    public Image smallImage;
    public Transform smallImage_Content;
    //识别文字中图片的模板，fileImages 为显示中的图片
    public GameObject fileImage;
    /// <summary>
    /// Holds the instantiated picture objects so that ShowText can destroy them before it shows
    /// another page.
    /// </summary>
    public Queue<GameObject> fileImages = new Queue<GameObject>();
    public GameObject MaskToast;

    public string selectImageItemIndex = string.Empty;
    public string selectImagePath = string.Empty;
    /// <summary>
    /// A value of -1 means no page is selected; ClickImageDown compares page ids against this
    /// value.
    /// </summary>
    public int SelectPicNum = -1;
    public int lastPageIndex = -1;
    public int nextPageIndex = -1;

    public Stack<string> RevokeStack = new Stack<string>();
    public Stack<string> ReStoreStack = new Stack<string>();
    //为 true 时文字的修改记入撤销栈
    public bool ReportOperation = true;
    /// <summary>
    /// The text before the latest change, pushed as the starting state on the first recorded edit.
    /// </summary>
    private string textBefore = string.Empty;

    public bool ImageToTextFinish;
    //暂停识别时单独识别一页
    public bool StopButOCR;
    public bool ListCanHide = true;
    public bool ToScale;

    //选中页的图片
    public int subPicCount;
    /// <summary>
    /// subTexture, SubPic, PicRealIndex and PicRealPos_X are indexed together, with one entry per
    /// picture on the selected page.
    /// </summary>
    public Texture2D[] subTexture = new Texture2D[0];
    public List<byte[]> SubPic = new List<byte[]>();
    public int[] PicRealIndex = new int[0];
    public int[] PicRealPos_X = new int[0];
    public List<string> ImageDetail = new List<string>();
    public string SelectText = string.Empty;
    public bool isPDF;

    //各页识别并编辑后的结果
    public Dictionary<int, Result> OCRIdentifyEditDic = new Dictionary<int, Result>();
    public string upload_time = string.Empty;
    //已上传等待识别的页面：上传文件名、页面与上传的图片
    public List<Tuple<string, ClickImageDown, Texture2D>> uploading = new List<Tuple<string, ClickImageDown, Texture2D>>();

    void Awake()
    {
        _instance = this;
        Transform middle = GameObject.FindGameObjectWithTag("UI").transform.Find("Panel/MainPage/Middle");
        TextField = middle.Find("RightPanel/Scroll View/Viewport/Content/InputField").GetComponent<InputField>();
        TextField.onValueChanged.AddListener(OnTextChanged);
        fileImage = middle.Find("RightPanel/Scroll View/Viewport/Content/fileImage").gameObject;
        fileImage.SetActive(false);
        smallImage = middle.Find("SmallPanel/Scroll View/Viewport/Content/Image").GetComponent<Image>();
        smallImage_Content = smallImage.transform.parent;
        MaskToast = GameObject.FindGameObjectWithTag("UI").transform.Find("Panel/MaskToast").gameObject;
        MaskToast.SetActive(false);
    }

    /// <summary>
    /// 修改文字：记入撤销栈（栈顶不是修改前的文字时先补上），清空恢复栈，并保存到该页的编辑结果。
    /// </summary>
    void OnTextChanged(string text)
    {
        SecondPageManager second = SecondPageManager._instance;
        if (ReportOperation)
        {
            // The stack must hold the text from before the edit so that the first undo can return
            // to it. For example, with 'ab' shown and an empty stack, typing 'abc' pushes 'ab' and
            // then 'abc'. Typing 'abcd' after that pushes only 'abcd'.
            if (RevokeStack.Count == 0 || RevokeStack.Peek() != textBefore)
            {
                RevokeStack.Push(textBefore);
            }
            RevokeStack.Push(text);
            // Any new edit throws away the redo history.
            ReStoreStack.Clear();
            second.RevokeBtn.interactable = true;
            ButtonManager.Instance().Setinteractable(second.editList_RevokeBtn, true);
            second.RestoreBtn.interactable = false;
            ButtonManager.Instance().Setinteractable(second.editList_RestoreBtn, false);
            second.UpAndDownArrow = false;
        }
        // Resetting the flag here means that turning ReportOperation off skips recording for only
        // one change.
        ReportOperation = true;
        textBefore = text;
        // Edits are kept only for pages that have a result in the dictionary; on other pages only
        // the displayed text changes.
        if (OCRIdentifyEditDic.ContainsKey(SelectPicNum))
        {
            OCRIdentifyEditDic[SelectPicNum].text = text;
        }
    }

    //撤销恢复关掉的记录只管它们自己设置的文字：没有改变文字时，下一次修改照常记录
    void LateUpdate()
    {
        ReportOperation = true;
    }

    //缩放图片（最近邻取样）
    public Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight);
        for (int y = 0; y < targetHeight; y++)
        {
            for (int x = 0; x < targetWidth; x++)
            {
                // Nearest-neighbour sampling by integer division. For example, scaling a width of
                // 100 down to 50 reads source x = 2*x.
                result.SetPixel(x, y, source.GetPixel(x * source.width / targetWidth, y * source.height / targetHeight));
            }
        }
        result.Apply();
        return result;
    }

    /// <summary>
    /// 选中页的识别结果放到右侧：文字、其中的图片与导出所需的数据；撤销恢复从头开始。
    /// </summary>
    public void ShowText(ClickImageDown item)
    {
        if (item.id != SelectPicNum)
        {
            return;
        }
        SecondPageManager second = SecondPageManager._instance;
        Result result = OCRIdentifyEditDic.ContainsKey(item.id) ? OCRIdentifyEditDic[item.id] : item.result;
        RevokeStack.Clear();
        ReStoreStack.Clear();
        second.lastStr = string.Empty;
        second.RevokeBtn.interactable = false;
        second.RestoreBtn.interactable = false;
        ButtonManager.Instance().Setinteractable(second.editList_RevokeBtn, false);
        ButtonManager.Instance().Setinteractable(second.editList_RestoreBtn, false);
        // Recording is turned off around this assignment so that loading a page does not count as
        // an edit.
        ReportOperation = false;
        TextField.text = result.text;
        ReportOperation = true;
        textBefore = result.text;
        SelectText = result.text;
        // imageDetail is a comma-separated list such as 'Character,Pictures,', and the empty entry
        // after the trailing comma is dropped.
        ImageDetail = new List<string>(result.imageDetail.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        PicRealIndex = result.PicRealIndex;
        PicRealPos_X = result.PicRealPos_X;
        subTexture = result.textures;
        subPicCount = subTexture.Length;
        SubPic = new List<byte[]>();
        // A page counts as a PDF page when '.pdf_' appears anywhere in its path, ignoring case.
        isPDF = item.path.ToLower().Contains(".pdf_");
        // A page counts as recognised when its not-recognised mark is hidden.
        ImageToTextFinish = !item.mark.activeSelf;
        while (fileImages.Count > 0)
        {
            Destroy(fileImages.Dequeue());
        }
        for (int i = 0; i < subPicCount; i++)
        {
            SubPic.Add(subTexture[i].EncodeToJPG());
            GameObject picture = Instantiate(fileImage, fileImage.transform.parent);
            picture.SetActive(true);
            picture.GetComponent<Image>().sprite = Sprite.Create(subTexture[i], new Rect(0, 0, subTexture[i].width, subTexture[i].height), new Vector2(0.5f, 1));
            // Each picture is placed at its recorded x and 31 units down for each text line above
            // it. For example, a picture after 3 lines at x 40 goes to (40, -93).
            picture.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(PicRealPos_X[i], -PicRealIndex[i] * 31, 0);
            fileImages.Enqueue(picture);
        }
    }

    /// <summary>
    /// 上传完成后的页面识别（url 为上传后的地址；为 null 时上传失败）。
    /// </summary>
    public void To_OCRIdentify(string url)
    {
        StartCoroutine(OCRIdentify(url));
    }

    IEnumerator OCRIdentify(string url)
    {
        // A null URL means the upload failed, so the error panel is shown and the page still
        // counts as finished.
        if (url == null)
        {
            SecondPageManager._instance.OCRWrongPanel.SetActive(true);
            IdentifyFinished();
            yield break;
        }
        // The last path segment of the URL is the MD5-based name that ClickImageDown registered.
        string fileName = url.Substring(url.LastIndexOf('/') + 1);
        int index = uploading.FindIndex(p => p.Item1 == fileName);
        // With no matching entry there is nothing to recognise, and IdentifyFinished is not
        // called.
        if (index < 0)
        {
            yield break;
        }
        ClickImageDown item = uploading[index].Item2;
        Texture2D page = uploading[index].Item3;
        // The entry is removed before the request, so IdentifyFinished already sees one fewer
        // pending upload.
        uploading.RemoveAt(index);

        WWWForm form = new WWWForm();
        form.AddField("url", url);
        form.AddField("upload_time", upload_time);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", PlayerPrefs.GetString("token", string.Empty));
        WWW www = new WWW(CommonData.URL + "v1/app/aiscanner/img/ocr/general", form.data, headers);
        yield return www;

        // Any error while reading the response or inside SetResult is logged and treated as a
        // failure, and IdentifyFinished still runs afterwards.
        bool success = false;
        try
        {
            if (www.error == null && item != null)
            {
                JsonData json = JsonMapper.ToObject(www.text);
                if ((int)json["code"] == 0)
                {
                    SetResult(item, page, json["data"]);
                    success = true;
                }
            }
        }
        catch (Exception e)
        {
            CommonData.WriteIntoTxt(e.ToString());
        }
        if (!success && item != null)
        {
            CommonData.WriteIntoTxt("识别失败：" + (www.error ?? www.text));
            SecondPageManager._instance.OCRWrongPanel.SetActive(true);
        }
        IdentifyFinished();
    }

    /// <summary>
    /// 识别结果按阅读顺序排成文字行与图片：每行一段文字和一个校对框，每张图片记下其上方的行数、横坐标和从页面截下的图。
    /// </summary>
    void SetResult(ClickImageDown item, Texture2D page, JsonData data)
    {
        // Text lines keep the order of the response. Each picture is then inserted before the
        // first block whose top edge is lower than its own, or at the end if there is none. For
        // example, a picture with top 250 among lines with tops 100, 200 and 300 goes in before
        // the 300 line.
        List<JsonData> blocks = new List<JsonData>();
        for (int i = 0; i < data["lines"].Count; i++)
        {
            blocks.Add(data["lines"][i]);
        }
        for (int i = 0; i < data["pictures"].Count; i++)
        {
            int top = Box(data["pictures"][i])[1];
            int at = blocks.FindIndex(b => Box(b)[1] > top);
            blocks.Insert(at < 0 ? blocks.Count : at, data["pictures"][i]);
        }

        Result result = new Result();
        List<string> lines = new List<string>();
        List<int> rows = new List<int>();
        List<int> xs = new List<int>();
        List<Texture2D> textures = new List<Texture2D>();
        item.picPosProofreading.Clear();
        foreach (JsonData block in blocks)
        {
            int[] box = Box(block);
            // A block with a text field is a line; any other block is treated as a picture.
            if (block.ContainsKey("text"))
            {
                lines.Add(block["text"].ToString());
                item.picPosProofreading.Add(block["box"].ToString());
                result.imageDetail += "Character,";
            }
            else
            {
                // rows records how many text lines come before the picture, and ShowText turns
                // that count into a vertical offset.
                rows.Add(lines.Count);
                xs.Add(box[0]);
                textures.Add(Cut(page, box));
                result.imageDetail += "Pictures,";
            }
        }
        result.text = string.Join("\n", lines.ToArray());
        result.PicRealIndex = rows.ToArray();
        result.PicRealPos_X = xs.ToArray();
        result.textures = textures.ToArray();

        item.result = result;
        // The page and the dictionary share one Result object, so later text edits also change
        // item.result.
        OCRIdentifyEditDic[item.id] = result;
        item.mark.SetActive(false);
        // The JSON marks the page as recognised on disk, and the second write stores the export
        // cache.
        FileManager.Instance().WriteOCRDataToFile(item.id, result);
        FileManager.Instance().WriteOCRDataToFile(item.id, Record(result));
        ShowText(item);
    }

    static int[] Box(JsonData block)
    {
        // box has the form 'x1,y1,x2,y2'. An entry that is not an integer throws, and OCRIdentify
        // catches that.
        return Array.ConvertAll(block["box"].ToString().Split(','), int.Parse);
    }

    //从页面截取 x1,y1,x2,y2（左上角为原点）
    static Texture2D Cut(Texture2D page, int[] box)
    {
        // Clamping keeps at least one pixel in each direction. The y range is flipped because box
        // uses a top-left origin while texture rows start at the bottom. For example, on a page
        // 100 high, box y 10..30 reads rows 70..89.
        int x1 = Mathf.Clamp(box[0], 0, page.width - 1);
        int y1 = Mathf.Clamp(box[1], 0, page.height - 1);
        int x2 = Mathf.Clamp(box[2], x1 + 1, page.width);
        int y2 = Mathf.Clamp(box[3], y1 + 1, page.height);
        Texture2D texture = new Texture2D(x2 - x1, y2 - y1);
        texture.SetPixels(page.GetPixels(x1, page.height - y2, x2 - x1, y2 - y1));
        texture.Apply();
        return texture;
    }

    //导出缓存，格式同 SaveFile：块类型、"textByte"、文字、每张图片一段 "SubTexture"
    static byte[] Record(Result result)
    {
        // Layout: the block types, the marker, the text, then one 'SubTexture' section per picture
        // with its line count, width, height, byte length and Base64 JPEG.
        StringBuilder record = new StringBuilder(result.imageDetail + "textByte" + result.text);
        for (int i = 0; i < result.textures.Length; i++)
        {
            byte[] bytes = result.textures[i].EncodeToJPG();
            record.Append("SubTexture" + result.PicRealIndex[i] + "," + result.textures[i].width + "," + result.textures[i].height + "," + bytes.Length + "," + Convert.ToBase64String(bytes));
        }
        // The record is encoded with the system default encoding, so whatever reads it back has to
        // use the same encoding.
        return Encoding.Default.GetBytes(record.ToString());
    }

    /// <summary>
    /// 一页识别结束（成功或失败）：允许提交下一页；全部完成后关闭进度条并恢复按钮。
    /// </summary>
    void IdentifyFinished()
    {
        FirstPageManager first = FirstPageManager._instance;
        SecondPageManager second = SecondPageManager._instance;
        // This is set even for a failed page, so FirstPageManager can go on to the next one.
        first.CanIdentifyNext = true;
        // A single page recognised while the queue is paused closes the progress panel by itself.
        if (StopButOCR)
        {
            StopButOCR = false;
            second.OCRProgressPanel.SetActive(false);
            second.OCRProgressPanel.transform.Find("drawLoad").gameObject.SetActive(false);
        }
        // Counters are reset and buttons re-enabled only when no queued pages, selected files,
        // open document or pending uploads remain.
        if (first.ToIdentifyItem.Count == 0 && first.selectFilePath.Count == 0 && first.document == null && uploading.Count == 0)
        {
            Debug.Log("进度条关闭=====");
            first.hasIdentifyCount = 0;
            first.hasIdentifyItem.Clear();
            first.toIdentifyCount = 0;
            first.NotClickToOCR = false;
            second.toReRecognize = false;
            ButtonManager.Instance().SetInteractableAfterOCR();
            second.slider.SetActive(false);
        }
    }
}
