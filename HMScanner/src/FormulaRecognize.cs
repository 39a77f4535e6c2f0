/*
 * Runs the formula recognition panel. Awake finds the panel's UI under CapturePanel and wires up
 * the mode buttons, the insert and close buttons and a live preview of the editable LaTeX.
 * OCRIdentify and MathPix each start the same request coroutine with the uploaded image URL but
 * call different endpoints. When the coroutine finishes, it hides the progress indicators and
 * re-enables the button passed in. It then fills the result fields from the JSON response, or
 * shows the server's message when the code is not zero. The chosen mode is only stored here, in
 * PlayerPrefs under switch_formula.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 公式识别面板：快速识别（内部 OCR）与精准识别（MathPix），结果以 LaTeX 显示，可编辑后插入到识别文字的光标处。
/// </summary>
public class FormulaRecognize : MonoBehaviour
{
    public static FormulaRecognize _instance;

    public string upload_time = string.Empty;
    public GameObject capturePanel;
    public GameObject FormulaPanel;
    public Text result_formulaText;
    public Text latex1Text;
    public Text latex2Text;
    //可编辑的公式与其预览
    public InputField formulaText;
    public Text latexText;
    public Text leftCountText;
    public GameObject progressPanel;
    public GameObject mathProgressImage;
    public Button quicklyBtn;
    public Button accurateBtn;
    private Button insertBtn;
    private Button closeBtn;

    void Awake()
    {
        _instance = this;
        capturePanel = GameObject.FindGameObjectWithTag("UI").transform.Find("Panel/CapturePanel").gameObject;
        FormulaPanel = capturePanel.transform.Find("FormulaPanel").gameObject;
        FormulaPanel.SetActive(false);
        result_formulaText = FormulaPanel.transform.Find("result/formula").GetComponent<Text>();
        latex1Text = FormulaPanel.transform.Find("result/latex1").GetComponent<Text>();
        latex2Text = FormulaPanel.transform.Find("result/latex2").GetComponent<Text>();
        formulaText = FormulaPanel.transform.Find("edit/InputField").GetComponent<InputField>();
        latexText = FormulaPanel.transform.Find("edit/preview").GetComponent<Text>();
        // The preview copies the input text on every change.
        formulaText.onValueChanged.AddListener(text =>
        {
            latexText.text = text;
        });
        leftCountText = FormulaPanel.transform.Find("leftCount").GetComponent<Text>();
        progressPanel = FormulaPanel.transform.Find("progressPanel").gameObject;
        progressPanel.SetActive(false);
        mathProgressImage = progressPanel.transform.Find("mathProgressImage").gameObject;
        mathProgressImage.SetActive(false);

        //选择识别方式：0 快速识别，1 精准识别
        quicklyBtn = FormulaPanel.transform.Find("quicklyBtn").GetComponent<Button>();
        // Only stores the choice in PlayerPrefs; no request starts here.
        quicklyBtn.onClick.AddListener(() =>
        {
            PlayerPrefs.SetInt("switch_formula", 0);
        });
        accurateBtn = FormulaPanel.transform.Find("accurateBtn").GetComponent<Button>();
        accurateBtn.onClick.AddListener(() =>
        {
            PlayerPrefs.SetInt("switch_formula", 1);
        });

        //插入到识别文字的光标处
        insertBtn = FormulaPanel.transform.Find("insertBtn").GetComponent<Button>();
        insertBtn.onClick.AddListener(() =>
        {
            InputField textField = ImageManager._instance.TextField;
            // Clamping keeps Insert in range. For example, a caret at 50 in a 20-character text
            // inserts at the end, and the caret then moves to just after the inserted formula.
            int caret = Mathf.Clamp(textField.caretPosition, 0, textField.text.Length);
            textField.text = textField.text.Insert(caret, formulaText.text);
            textField.caretPosition = caret + formulaText.text.Length;
            FormulaPanel.SetActive(false);
        });
        closeBtn = FormulaPanel.transform.Find("closeBtn").GetComponent<Button>();
        closeBtn.onClick.AddListener(() =>
        {
            FormulaPanel.SetActive(false);
        });
    }

    //快速识别
    public void OCRIdentify(string url)
    {
        StartCoroutine(Identify(url, "v1/app/aiscanner/img/ocr/formula", quicklyBtn));
    }

    //精准识别，使用剩余次数
    public void MathPix(string url)
    {
        StartCoroutine(Identify(url, "v1/app/aiscanner/img/ocr/mathpix", accurateBtn));
    }

    //url 为 null 时上传失败：不再请求，只结束这次识别
    IEnumerator Identify(string url, string api, Button button)
    {
        // When www stays null, yielding it waits one frame, so the cleanup below still runs after
        // a failed upload.
        WWW www = null;
        if (url != null)
        {
            WWWForm form = new WWWForm();
            form.AddField("url", url);
            form.AddField("upload_time", upload_time);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("X-Token", PlayerPrefs.GetString("token", string.Empty));
            www = new WWW(CommonData.URL + api, form.data, headers);
        }
        yield return www;
        progressPanel.SetActive(false);
        mathProgressImage.SetActive(false);
        button.interactable = true;
        if (www == null || www.error != null)
        {
            CommonData.WriteIntoTxt("公式识别失败" + (www == null ? "：上传失败" : www.error));
            yield break;
        }
        JsonData json = JsonMapper.ToObject(www.text);
        // A non-zero code shows the server message in place of the formula, and the edit field
        // keeps its earlier content.
        if ((int)json["code"] != 0)
        {
            result_formulaText.text = json["msg"].ToString();
            yield break;
        }
        string latex = json["data"]["latex"].ToString();
        result_formulaText.text = latex;
        latex1Text.text = "$" + latex + "$";
        latex2Text.text = "$$" + latex + "$$";
        formulaText.text = latex;
        // The remaining count is updated only when the response includes it.
        if (json["data"].ContainsKey("count"))
        {
            leftCountText.text = "*精准识别剩余次数：" + json["data"]["count"];
        }
    }
}
