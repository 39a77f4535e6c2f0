using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FirstPageManager : MonoBehaviour
{
    /// <summary>
    /// Static handle assigned in Awake. Other classes reach this component through it, so whichever
    /// instance wakes last replaces it.
    /// </summary>
    public static FirstPageManager _instance;

    //文件选择
    private OpenFileName Openofn;

    //上一个页面
    private GameObject lastPage;
    //主界面
    private GameObject UIRoot, MainPage;
    //更新面板
    private GameObject updatePanel;
    private Text versionText;
    private Text updateContent;
    /// <summary>
    /// The close button is hidden for a forced update in GetVersion and shown again for every
    /// ordinary update prompt.
    /// </summary>
    private Button update_CloseBtn, update_updateBtn;
    //帮助面板
    private GameObject helpPage;
    private Button helpCloseBtn;
    //反馈面板
    private GameObject feedBackPage;
    private Button feedbackCloseBtn;
    /// <summary>
    /// The submit handler sends feedback only when the email field is non-empty and matches its
    /// pattern.
    /// </summary>
    private InputField feedBackInput,feedBackInputEmail;
    /// <summary>
    /// Counter text under the advice field, rewritten as "length/200" on every change of the field.
    /// </summary>
    private Text feedBackStrCount;
    private Button feedbackSubmitBtn;

    //成功提交反馈
    public GameObject successToast;
    //左侧图标容器
    private RectTransform content;
    /// <summary>
    /// Running number for left-panel items. Each loaded image or PDF page uses the current value
    /// for its "Item_n" name, its saved PNG name and its click id, then increments it. Nothing in
    /// this class resets it.
    /// </summary>
    private int count = 0;
    //左侧图标
    public GameObject imageItemPrefab;
    //左侧图标高度
    public float imageItemHeight;

    /// <summary>
    /// Set true when a batch of files starts loading, and false when the recognition queue runs out
    /// in LateUpdate.
    /// </summary>
    public bool NotClickToOCR;
    //要提交的item
    public Queue<string> selectFilePath = new Queue<string>();
    /// <summary>
    /// Names of left-panel items ("Item_n") waiting for recognition. LateUpdate takes them one at a
    /// time, and only after every selected file has loaded.
    /// </summary>
    public Queue<string> ToIdentifyItem = new Queue<string>();
    //已提交的item
    public List<string> hasIdentifyItem = new List<string>();
    /// <summary>
    /// Handed to LoadManager.LoadFile for each file and set to null again in both load callbacks.
    /// </summary>
    private WWW www;

    /// <summary>
    /// Denominator of the progress text. It rises by one for each loaded image and each rendered
    /// PDF page, and is zeroed when a new batch starts or the queue empties.
    /// </summary>
    public int toIdentifyCount;

    /// <summary>
    /// Numerator of the progress text. It rises once for each item actually submitted, not for
    /// items skipped because a result already exists.
    /// </summary>
    public int hasIdentifyCount;
    
    //等待更新日期
    private float timer;
    /// <summary>
    /// Download address taken from the latest-version response. The update button does nothing
    /// while it is still empty.
    /// </summary>
    private string updateURL = String.Empty;

    /// <summary>
    /// Gate that lets only one file load at a time. LateUpdate clears it when it dequeues a path.
    /// </summary>
    public bool loadNext = true;

    /// <summary>
    /// When true, the next item built is switched on and becomes the selected image. It is cleared
    /// as soon as that item exists, so only the first item of a new batch is selected.
    /// </summary>
    public bool GetFile;

    /// <summary>
    /// When true, the next submitted item is also clicked open before recognition, so the view
    /// shows the first item of the batch.
    /// </summary>
    public bool first = true;

    /// <summary>
    /// Cleared when an item is submitted for recognition. Within this class it is set back only
    /// when an item is skipped because its result file already exists.
    /// </summary>
    public bool CanIdentifyNext = true;

    /// <summary>
    /// The image after optional down-scaling in LoadImageOK. This is what gets saved as PNG and
    /// then shrunk into the thumbnail.
    /// </summary>
    private Texture2D tex;

    /// <summary>
    /// True while the startup update prompt may be open. Closing the update panel then clears it
    /// together with InterceptKeys.GetQuickKeyDown.
    /// </summary>
    public bool ShowBoot;

    #region PDF转图片
    /// <summary>
    /// Render size for PDF pages. LoadPDFOK replaces both values from the aspect ratio of the first
    /// page.
    /// </summary>
    int pdfWidth = 800;
    int pdfHeight = 1131;
    /// <summary>
    /// Name of the PDF being rendered. Each page's path and label are built from it as
    /// "name_index".
    /// </summary>
    private string PDFFileName;
    PDFRenderer pdfRenderer = new PDFRenderer();
    /// <summary>
    /// The PDF currently being rendered. It is set by LoadPDFOK and cleared by PDFToImage once
    /// every page has become an item.
    /// </summary>
    public PDFDocument document;
    /// <summary>
    /// Page count stored as a float and compared against pdfIndex in the render loop.
    /// </summary>
    public float pdfPage;
    /// <summary>
    /// Zero-based index of the next page PDFToImage will render.
    /// </summary>
    public int pdfIndex;
    #endregion

    private void Awake()
    {
        // Done in Awake so the handle and the panel references exist before any Start method runs.
        _instance = this;
        Init();
    }

    void Start()
    {
        // Creates the folder if it is missing and deletes the previous Log.txt, so each run begins
        // without the old log.
        Directory.CreateDirectory("C://AIScanner");
        FileInfo file = new FileInfo("C://AIScanner/Log.txt");
        if (file.Exists)
        {
            file.Delete();
        }
        // The native dialog structure must be built before the first file pick.
        OpenOfnInit();
        ButtonManager.Instance().SetInteractableOnDeleteAll();
    }

    //文件选取初始化
    private void OpenOfnInit()
    {
        // A fresh structure is built each time. The 64-bit pick path calls this again after a
        // pick, a cancel or a rejected selection, so the file buffer from the last pick does not
        // carry over.
        Openofn = new OpenFileName();
        // structSize is set to the marshalled size of the structure, which the native call expects
        // in its first field.
        Openofn.structSize = Marshal.SizeOf(Openofn);
        Openofn.dlgOwner = DllScript.GetForegroundWindow();
        // The native filter is a sequence of display text and pattern, each ended by \0.
        Openofn.filter = "图片文件或PDF文件(*.jpg;*.png;*.jpeg;*.pdf)\0*.jpg;*.png;*.jpeg;*.pdf\0";
        // Large buffer for the returned names. With several files picked it receives the folder
        // followed by each file name, separated by \0. maxFile passes the buffer length to the
        // dialog.
        Openofn.file = new string(new char[1048576]);
        Openofn.maxFile = Openofn.file.Length;
        Openofn.fileTitle = new string(new char[64]);
        Openofn.maxFileTitle = Openofn.fileTitle.Length;
        Openofn.initialDir = "C:\\";
        Openofn.title = "选择图片或PDF文件";
        Openofn.defExt = "PDF";
        Openofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000200 | 0x00000008;
    }

    void Init()
    {
        // Every panel below is found by path under the object tagged "UI". If a child is renamed
        // in the scene, Find returns null and Init throws at that step.
        UIRoot = GameObject.FindGameObjectWithTag("UI");

        //主页面
        MainPage = UIRoot.transform.Find("Panel/MainPage").gameObject;
        MainPage.SetActive(true);
        
        //更新面板
        updatePanel = UIRoot.transform.Find("Panel/updatePanel").gameObject;
        updatePanel.SetActive(false);
        versionText = updatePanel.transform.Find("update/versionText").GetComponent<Text>();
        updateContent = updatePanel.transform.Find("update/updateContent").GetComponent<Text>();
        update_CloseBtn = updatePanel.transform.Find("update/close").GetComponent<Button>();
        update_updateBtn = updatePanel.transform.Find("update/update").GetComponent<Button>();
        // Besides hiding the panel, a close while the startup prompt is showing also clears
        // ShowBoot and InterceptKeys.GetQuickKeyDown.
        update_CloseBtn.onClick.AddListener(()=>
        {
            updatePanel.SetActive(false);
            if (ShowBoot)
            {
                ShowBoot = false;
                InterceptKeys.GetQuickKeyDown = false;
            }
        });
        // Acts only once a version response has supplied a URL. It then hides the panel and hands
        // the URL to UpdateManager.UpdateVersion.
        update_updateBtn.onClick.AddListener(()=>
        {
            if (updateURL != string.Empty)
            {
                updatePanel.SetActive(false);
                StartCoroutine(UpdateManager._instance.UpdateVersion(updateURL));
            }
        });
            
        //帮助面板
        helpPage = UIRoot.transform.Find("Panel/helpPanel").gameObject;
        helpPage.SetActive(false);
        helpCloseBtn = helpPage.transform.Find("help/close").GetComponent<Button>();
        helpCloseBtn.onClick.AddListener(()=>
        {
            helpPage.SetActive(false);
        });
        
        //反馈面板
        feedBackPage = UIRoot.transform.Find("Panel/feedbackPanel").gameObject;
        feedBackPage.SetActive(false);
        feedbackCloseBtn = feedBackPage.transform.Find("bg/close").GetComponent<Button>();
        feedbackCloseBtn.onClick.AddListener(()=>
        {
            feedBackPage.SetActive(false);
        });
        feedBackInput = feedBackPage.transform.Find("bg/InputAdvice").GetComponent<InputField>();
        // The lambda reads feedBackStrCount only when the text changes, so the assignment a few
        // steps later is in place before it is used.
        feedBackInput.onValueChanged.AddListener(a =>
        {
            //字数
            feedBackStrCount.text = feedBackInput.text.Length + "/200";
        });
        feedBackInputEmail = feedBackPage.transform.Find("bg/EmailAddress").GetComponent<InputField>();
        feedBackStrCount = feedBackInput.transform.Find("count").GetComponent<Text>();
        feedbackSubmitBtn = feedBackPage.transform.Find("bg/Submit").GetComponent<Button>();
        // Checks run in order. Empty feedback shows one toast. Otherwise the email must be
        // non-empty and match the pattern. Only then does LoadManager.FeedBack run, with the email
        // appended to the text.
        feedbackSubmitBtn.onClick.AddListener(()=>
        {
            if (feedBackInput.text != string.Empty)
            {
                string pattern = @"^[A-Za-z\d]+([-_.][A-Za-z\d]+)*@([A-Za-z\d]+[-.])+[A-Za-z\d]{2,4}$";
                if(feedBackInputEmail.text!=string.Empty&&Regex.IsMatch(feedBackInputEmail.text,pattern))
                    StartCoroutine(LoadManager._instance.FeedBack(feedBackPage, feedBackInput, feedBackInputEmail,
                        feedBackInput.text+"\n来自"+ feedBackInputEmail.text));
                else
                {
                    successToast.transform.Find("Text").GetComponent<Text>().text = "请检查邮箱格式是否正确！";
                    StartCoroutine(ShowCodeToast(successToast));
                }    
            }
                
            else
            {              
                successToast.transform.Find("Text").GetComponent<Text>().text = "请输入反馈内容！";
                StartCoroutine(ShowCodeToast(successToast));
            }
        });
        //提交反馈成功
        successToast = UIRoot.transform.Find("Panel/SuccessToast").gameObject;
        successToast.SetActive(false);
        
        //图片容器
        content = MainPage.transform.Find("Middle/LeftPanel/Scroll View/Viewport/Content").GetComponent<RectTransform>();
        // Content starts with zero height. LoadImageOK and PDFToImage each add imageItemHeight for
        // every item they create.
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,0f);
        //图片高度
        imageItemHeight = content.GetComponent<GridLayoutGroup>().cellSize.y;
        
    }

    public void OnUpdateBtnClickDown()
    {
        // Manual check. Unlike the startup check, it always answers with either a toast or the
        // update panel when the response is usable.
        StartCoroutine(GetVersion());
    }

    /// <summary>
    /// If UpdateManager already reports isUpdate, only the toast is shown. Otherwise the server is
    /// asked for the latest version.
    /// </summary>
    IEnumerator GetVersion()
    {
        if (UpdateManager._instance.isUpdate == true)
        {
            successToast.transform.Find("Text").GetComponent<Text>().text = "已是最新版本！";
            StartCoroutine(ShowCodeToast(successToast));
        }
        else
        {
            WWW www = new WWW(CommonData.URL + "v1/app/appcenter/version/latest?app_key=" +CommonData.app_key.Replace("44","4"));
            yield return www;
            // On a network error or a non-zero code, nothing is shown to the user.
            if (www.isDone && www.error==null)
            {
                Debug.Log(www.text);
                JsonData json = JsonMapper.ToObject(www.text);
                if((int)json["code"]==0)
                {
                    // A stored "oldVersion" preference takes precedence over the built-in version.
                    UpdateManager.oldversion = PlayerPrefs.GetString("oldVersion",CommonData.Version);
                    UpdateManager.nowVersion = json["data"]["Version"].ToString();
                    //判断是否是最新的应用
                    if (UpdateManager.oldversion == UpdateManager.nowVersion)
                    {
                        //已是最新
                        successToast.transform.Find("Text").GetComponent<Text>().text = "已是最新版本！";
                        StartCoroutine(ShowCodeToast(successToast));
                    }
                    else
                    {
                        // Versions are compared part by part, so 1.2.10 is older than 1.3.0. A
                        // version that is not two to four numbers would make Version throw.
                        if(new Version(UpdateManager.oldversion)<new Version(UpdateManager.nowVersion))
                        {
                            //当然应用版本小于，说明有新内容，点击立即更新
                            if (CommonData.MUSTUPDATE)
                            {
                                //如果一进场无法使用更新，就进行强制更新
                                Debug.Log("强制更新");
                                CommonData.MUSTUPDATE = false;
                                string updatecontent = json["data"]["UpdateContent"].ToString();
                                versionText.text = "当前版本不支持识别功能 , 请立即更新";
                                updateContent.text = "版本" + UpdateManager.nowVersion + "\n" + updatecontent;
                                updateURL = json["data"]["Url"].ToString();
                                //不显示取消按钮
                                update_CloseBtn.gameObject.SetActive(false);
                                updatePanel.SetActive(true);
                            }
                            else
                            {
                                Debug.Log("不用强制更新");
                                string updatecontent = json["data"]["UpdateContent"].ToString();
                                versionText.text = "检测到最新版本 , 点击立即更新";
                                updateContent.text = "版本" + UpdateManager.nowVersion + "\n" + updatecontent;
                                updateURL = json["data"]["Url"].ToString();
                                //显示取消按钮
                                update_CloseBtn.gameObject.SetActive(true);
                                updatePanel.SetActive(true);
                            }
                        }
                        else
                        {
                            //已是最新
                            successToast.transform.Find("Text").GetComponent<Text>().text = "已是最新版本！";
                            StartCoroutine(ShowCodeToast(successToast));
                        }
                    }
                }
            }
        }
    }
    //开机自动检测更新
    public IEnumerator GetVersion(bool startPage)
    {
        // Startup check. It shows nothing when up to date, and prompts only on the first newer
        // version seen or when more than seven days have passed since the prompt time stored under
        // "showUpdatwPanel".
        ShowBoot = startPage;
        WWW www = new WWW(CommonData.URL + "v1/app/appcenter/version/latest?app_key=" + CommonData.app_key.Replace("44", "4"));
        yield return www;
        if (www.isDone && www.error == null)
        {
            Debug.Log(www.text);
            JsonData json = JsonMapper.ToObject(www.text);
            if ((int) json["code"] == 0)
            {
                UpdateManager.oldversion = PlayerPrefs.GetString("oldVersion",CommonData.Version);
                UpdateManager.nowVersion = json["data"]["Version"].ToString();
                //判断是否是最新的应用
                if (new Version(UpdateManager.oldversion) < new Version(UpdateManager.nowVersion))
                {
                    //每次启动间隔7天更新一次提醒
                    string lastShowTime = PlayerPrefs.GetString("showUpdatwPanel", String.Empty);
                    Debug.Log(lastShowTime);
                    DateTime now = DateTime.Now;
                    // Exactly one of this block and the first-time block below runs, depending on
                    // whether a prompt time was stored.
                    if (lastShowTime != String.Empty)
                    {
                        DateTime oldtime = DateTime.Parse(lastShowTime);
                        // Duration makes the gap positive whichever time is later. Example: a
                        // prompt ten days ago gives Days 10, which exceeds 7, so the panel shows
                        // and now is stored. Seven days and some hours gives Days 7, which is not
                        // above 7, so no prompt appears.
                        TimeSpan distime = oldtime.Subtract(now).Duration();
                        Debug.Log(distime.Days);
                        if (distime.Days > 7)
                        {
                            PlayerPrefs.SetString("showUpdatwPanel", now.ToString());
                            string updatecontent = json["data"]["UpdateContent"].ToString();
                            versionText.text = "检测到最新版本 , 点击立即更新";
                            updateContent.text = "版本" + UpdateManager.nowVersion + "\n" + updatecontent;
                            updateURL = json["data"]["Url"].ToString();
                            //显示取消
                            update_CloseBtn.gameObject.SetActive(true);
                            updatePanel.SetActive(true);
                        }
                        else
                        {
                            // When the prompt is skipped, GetQuickKeyDown is cleared here, which
                            // the close button would otherwise do.
                            InterceptKeys.GetQuickKeyDown = false;
                        }
                    }
                    
                    //第一次也提示更新
                    if (lastShowTime == String.Empty)
                    {
                        // The first newer version ever seen prompts at once and starts the
                        // seven-day interval.
                        PlayerPrefs.SetString("showUpdatwPanel", now.ToString());
                        string updatecontent = json["data"]["UpdateContent"].ToString();
                        versionText.text = "检测到最新版本 , 点击立即更新";
                        updateContent.text = "版本" + UpdateManager.nowVersion + "\n" + updatecontent;
                        updateURL = json["data"]["Url"].ToString();
                        //显示取消
                        update_CloseBtn.gameObject.SetActive(true);
                        updatePanel.SetActive(true);
                    }
                }
                else
                {
                    InterceptKeys.GetQuickKeyDown = false;
                }
            }
        }
    }


    /// <summary>
    /// The object is shown for one second only if it is not already active. A second call while it
    /// is visible changes the caller's text but does not extend the time.
    /// </summary>
    public IEnumerator ShowCodeToast(GameObject obj)
    {
        if (obj.activeInHierarchy == false)
        {
            obj.SetActive(true);
            //显示 个1s
            yield return new WaitForSeconds(1f);
            obj.SetActive(false);
        }
        StopCoroutine(ShowCodeToast(obj));
    }

    /// <summary>
    /// 选择文件
    /// </summary>
    public void OnClickFileIconButton()
    {
        // Is64 picks the native dialog path, which also resets the batch state, or the Windows
        // Forms dialog path.
        LoadManager._instance.AddBuryingPoint("OpenFile");
        if (LayoutManager._instance.Is64())
        {
            //选择文件
            try
            {
                // Returns false when the dialog is cancelled.
                if (DllScript.GetOpenFileName(Openofn)) //选择文件
                {
                    string[] strs = new[] { "\0" };
                    // Splitting on \0 and dropping empty entries turns the buffer into either
                    // [full path] or [folder, name1, name2, ...]. Example:
                    // "C:\pics\0a.jpg\0b.png\0\0..." becomes ["C:\pics", "a.jpg", "b.png"].
                    string[] fileNames = Openofn.file.Split(strs, StringSplitOptions.RemoveEmptyEntries);
                    //单个文件（多选时 fileNames[0] 为文件夹，根目录如 C:\ 不足 4 个字符）
                    string pathStr = fileNames[0].Substring(Math.Max(0, fileNames[0].Length - 4));
                    pathStr = pathStr.ToLower();
                    if (pathStr == ".jpg" || pathStr == "jpeg" || pathStr ==".png" || pathStr==".pdf")
                    {
                        CommonData.WriteIntoTxt(fileNames[0]);
                        //加入到路径队列
                        selectFilePath.Enqueue("file:///" + fileNames[0]);
                        CountManager._instance.AddHistoryList(fileNames[0]);
                    }
                    else
                    {
                        Debug.Log(fileNames.Length);
                        // 61 entries means the folder plus 60 files, so up to 60 files are
                        // accepted.
                        if (fileNames.Length > 60 + 1)
                        {
                            successToast.transform.Find("Text").GetComponent<Text>().text = "每次添加图片请小于60张！";
                            StartCoroutine(ShowCodeToast(successToast));
                            OpenOfnInit();
                            return;
                        }
                        
                        //多文件处理(第一个为路径)
                        int pdfCount = 0;
                        // At most one PDF is allowed per selection. On the second PDF the method
                        // returns before any path has been queued.
                        for (int i = 0; i < fileNames.Length; i++)
                        {
                            if (fileNames[i].ToLower().Contains(".pdf"))
                            {
                                pdfCount++;
                            }

                            if (pdfCount > 1)
                            {
                                successToast.transform.Find("Text").GetComponent<Text>().text = "只能导入1个pdf文件";
                                StartCoroutine(ShowCodeToast(successToast));
                                OpenOfnInit();
                                return;
                            }
                        }

                        for (int i = 1; i < fileNames.Length; i++)
                        {
                            selectFilePath.Enqueue("file:///" + fileNames[0] + "\\" + fileNames[i]);
                            CountManager._instance.AddHistoryList(fileNames[0]+"\\" + fileNames[i]);

                        }
                    }
                    
                    ///重置上次的状态///
                    SecondPageManager._instance.stopRecognizeFile = false;
                    SecondPageManager._instance.stopOrContinueRecognizeText.text = "暂停";
                    //进度条打开的时候，不可点击头部按钮
                    ButtonManager.Instance().SetinteractableInOCRProgress(false);
                    NotClickToOCR = true;

                    
                    //第二次识别时候不进去这里
                    if (SecondPageManager._instance.slider.activeInHierarchy)
                    {
                    }
                    else
                    {
                        //第一次点击总是要识别
                        first = true;
                        GetFile = true;
                        hasIdentifyCount = 0;
                        toIdentifyCount = 0;
                        SecondPageManager._instance.sliderValue.value = 0;
                        hasIdentifyItem.Clear();
                    }
                    OpenOfnInit();
                }
                else
                {
                    Debug.Log("取消选择");
                    OpenOfnInit();
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the log. Paths queued before the failure stay
                // queued.
                CommonData.WriteIntoTxt(e.ToString());
            }
        }
        else
        {
            //32位
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog =
                    new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Multiselect = true;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.Filter = "图片文件或PDF文件(*.jpg;*.png;*.jpeg;*.pdf)|*.jpg;*.png;*.jpeg;*.pdf";
                openFileDialog.InitialDirectory = "C:\\";
                openFileDialog.Title = "选择文件";
                //选择文件
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                    {
                        //file:///E:\\done.jpg;file:///E:\\1.jpg;file:///E:\\2.jpg; file:/// 也就是双  
                        selectFilePath.Enqueue("file:///" + openFileDialog.FileNames.GetValue(i));
                        CountManager._instance.AddHistoryList(openFileDialog.FileNames.GetValue(i).ToString());
                        Debug.Log(openFileDialog.FileNames.GetValue(i));
                    }
                }
            }
            catch (Exception e)
            {
                CommonData.WriteIntoTxt(e.ToString());
            }
        }
    }

    /// <summary>
    /// 帮助
    /// </summary>
    public void HelpBtnDown()
    {
        LoadManager._instance.AddBuryingPoint("Help");
        // Only one of the help and feedback panels is open at a time, because the last opened one
        // is hidden first.
        if(lastPage!=null)   lastPage.SetActive(false);
        lastPage = helpPage;
        lastPage.SetActive(true);
        
    }

    /// <summary>
    /// 建议反馈
    /// </summary>
    public void FeedbackBtnDown()
    {
        if(lastPage!=null)  lastPage.SetActive(false);
        lastPage = feedBackPage;
        lastPage.SetActive(true);
    }

    /// <summary>
    /// Works in two phases. While selectFilePath has entries, it loads one file at a time. Once it
    /// is empty, it submits queued items for recognition one at a time.
    /// </summary>
    private void LateUpdate()
    {
        // loadNext lets only one file load at a time. It stays false until LoadImageOK, or
        // PDFToImage after a PDF's last page, sets it back to true.
        if (loadNext&&selectFilePath.Count > 0)
        {
            loadNext = false;
            // The first file of a batch opens the slider and locks the header buttons.
            if (SecondPageManager._instance.slider.activeInHierarchy == false)
            {
                NotClickToOCR = true;
                Debug.Log("进度条出现=====");
                ButtonManager.Instance().SetinteractableInOCRProgress(false);
                SecondPageManager._instance.sliderValue.value = 0f;
                SecondPageManager._instance.slider.SetActive(true);
            }

            string path = selectFilePath.Dequeue();
            string fileType = path.Substring(path.LastIndexOf(".")).ToLower();
            if (fileType == ".jpg" || fileType == ".jpeg" || fileType == ".png")
            {
                StartCoroutine(LoadManager._instance.LoadFile(www, path, LoadImageOK));
            }
            else if(fileType == ".pdf")
            {
                StartCoroutine(LoadManager._instance.LoadFile(www, path, LoadPDFOK));
            }
        }
        //加载完之后，待识别队列
        else if (ToIdentifyItem.Count > 0 && selectFilePath.Count<=0)
        {
            // The timer grows only while submissions are waiting, which spaces them at least one
            // second apart.
            timer += Time.deltaTime;
            //各种判断一切完毕之后开始提交待识别列表
            if (timer > 1 && CanIdentifyNext&&SecondPageManager._instance.stopRecognizeFile==false)
            {
                timer = 0;
                CanIdentifyNext = false;
                string item = ToIdentifyItem.Dequeue();
                // "Item_12".Substring(5) gives "12", which names the Item12 folder checked next.
                int itemNum =int.Parse(item.Substring(5));
                // An existing Item12/Item12.json under persistentDataPath means that item was
                // already recognized, so it is skipped.
                FileInfo file = new FileInfo(Application.persistentDataPath+"/Item" + itemNum+"/Item"+ itemNum +".json");
                //如果文件存在，则已识别完成，跳过；否则提交识别
                if (file.Exists == true)
                {
                    CanIdentifyNext = true;
                    Debug.LogError("***");
                    // When the skipped item was the last one, the progress bar closes and the
                    // counters and buttons are reset.
                    if (ToIdentifyItem.Count <= 0)
                    {
                        Debug.Log("进度条关闭=====");
                        hasIdentifyCount = 0;
                        hasIdentifyItem.Clear();
                        toIdentifyCount = 0;
                        NotClickToOCR = false;
                        ButtonManager.Instance().SetInteractableAfterOCR();
                        SecondPageManager._instance.slider.SetActive(false);
                    }
                    return;
                }
                else
                {
                    hasIdentifyItem.Add(item);
                    hasIdentifyCount ++;
                    // Example: 3 submitted out of 8 gives 0.375.
                    float value = (float)hasIdentifyCount/toIdentifyCount;
                    SecondPageManager._instance.sliderValue.value = value;
                    SecondPageManager._instance.sliderValuePage.text = hasIdentifyCount+"/"+toIdentifyCount;
                    // The item is found by name under content. Its Toggle child carries the
                    // ClickImageDown component used below.
                    Transform trans = content.transform.Find(item + "/Toggle");
                    if (first==true)
                    {
                        trans.GetComponent<ClickImageDown>().OnClickImageDown(true);
                        first = false;
                    }
                    trans.GetComponent<ClickImageDown>().ToOCR();
                    // With a single item, the bar shows a random value between 30% and 75% and the
                    // text "1/1", instead of the full fraction.
                    if (toIdentifyCount == 1)
                    {
                        //只有一页的时候，进度展示为随机几个百分比
                        SecondPageManager._instance.sliderValue.value = UnityEngine.Random.Range(0.3f, 0.75f);
                        SecondPageManager._instance.sliderValuePage.text = "1/1";
                    }
                }
            }
        }
    }
    
    //加载识别图片
    void LoadImageOK(byte[] bytes, Texture2D texture,string filename)
    {
        // If the slider is closed, the loaded image is dropped. loadNext is set again first, so
        // the files queued after it still load.
        if (SecondPageManager._instance.slider.activeInHierarchy == false)
        {
            // If the slider is closed, the loaded image is dropped.
            loadNext = true;
            return;
        }
                
        // Counts toward the progress denominator before the item is built.
        toIdentifyCount ++;
        SecondPageManager._instance.sliderValuePage.text = hasIdentifyCount+"/"+toIdentifyCount;
        // The content height becomes the absolute value of rect.y plus one cell, anchored to the
        // top edge.
        float height = content.rect.y;
        content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, Mathf.Abs(height) + imageItemHeight);

        //生成一个图片item
        GameObject item = GameObject.Instantiate(imageItemPrefab, content.transform);
        LeftImageItem leftImageItem = item.GetComponent<LeftImageItem>();
        // count++ applies after the name is built. "Item_5" leaves count at 6, so count - 1 below
        // is 5 for both the PNG file and the id.
        item.gameObject.name = "Item_" + count++;
        leftImageItem.toggle.group = content.GetComponent<ToggleGroup>();
        //下载图导致方向不定，需要对图片大小进行处理。先根据高宽比进行拉伸，确定方向后再进行缩放

        if (texture.height >= texture.width)
        {
            if (texture.width > 1000)
            {
                float scale = (float) texture.width / 980;
                tex = ImageManager._instance.ScaleTexture(texture, 980, (int) (texture.height / scale));
            }
            else
            {
                tex = texture;
            }
        }
        else if (texture.height < texture.width)
        {
            if (texture.height > 1000)
            {
                float scale = (float) texture.height / 980;
                tex = ImageManager._instance.ScaleTexture(texture, (int) (texture.width / scale), 980);
            }
            else
            {
                tex = texture;
            }
        }

        //原图
        FileStream file = File.Create(Application.persistentDataPath + "/Item" + (count - 1) + ".png");
        BinaryWriter writer = new BinaryWriter(file);
        writer.Write(tex.EncodeToPNG());
        file.Close();

        Sprite sprite;
        Texture2D targetTex;

        // The thumbnail fits an 80x113 box. Example: 980x1306 gives div ≈ 1.333 and width
        // 113/1.333 ≈ 84.8, which is clamped to 80, so the box is 80x113. A 1306x980 image gives
        // div ≈ 0.75, so the box is 80x60.
        if (tex.height > 113 || tex.width > 80)
        {
            float div = (float) tex.height / tex.width;
            if (div > 1)
            {
                leftImageItem.trans.sizeDelta = new Vector2(Mathf.Clamp(113f / div, 0f, 80f), 113f);
            }
            else
            {
                leftImageItem.trans.sizeDelta = new Vector2(80, 80 * div);
            }


            targetTex = ImageManager._instance.ScaleTexture(tex, (int) leftImageItem.trans.sizeDelta.x,
                (int) leftImageItem.trans.sizeDelta.y);
        }
        else
        {
            // An image already within the box keeps its own size.
            leftImageItem.trans.sizeDelta = new Vector2(tex.width, tex.height);
            targetTex = tex;
        }

        sprite = Sprite.Create(targetTex, new Rect(0, 0, targetTex.width, targetTex.height),
            new Vector2(0, 0));
        leftImageItem.image.sprite = sprite;
        //file:///E:/ 文件名不需要加入双斜杆\\
        if (filename.Substring(0, 4) == "http")
        {
            //网络地址中的%2F还原为/
            filename = filename.Replace("%2F","/");
            
            //截取最后一个/之后的部分作为文件名
            filename = filename.Substring(filename.LastIndexOf("/") + 1);
        }
        leftImageItem.clickImageDown.path = filename;
        leftImageItem.clickImageDown.id = count - 1;
        // Names longer than nine characters keep their first six and last four characters.
        // Example: "holiday_photo.jpg" becomes "holida" + ".." + ".jpg", which reads
        // "holida...jpg".
        if (filename.Length > 9)
        {
            leftImageItem.label.text = filename.Substring(0, 6) + ".." +
                                       filename.Substring(filename.Length -
                                                          4);
        }
        else
        {
            leftImageItem.label.text = filename;
        }

        //识别队列中
        ToIdentifyItem.Enqueue(item.gameObject.name);

        if (GetFile)
        {
            GetFile = false;
            Debug.Log("GetFile");
            leftImageItem.toggle.isOn = true;
            ImageManager._instance.selectImageItemIndex = item.transform.name;
            ImageManager._instance.selectImagePath = filename;
        }

        //已识别、总张数
        SecondPageManager._instance.selectFileName.text =
            ImageManager._instance.selectImagePath + "     一共 " + content.childCount + " 页";


        // Releasing the gate lets LateUpdate start the next file on a later frame.
        www = null;
        loadNext = true;
        Resources.UnloadUnusedAssets();
    }
    
    //加载PDF
    public void LoadPDFOK(byte[] bytes, Texture2D texture,string filename)
    {
        PDFFileName = filename;
        Debug.Log(filename);
        // Opened from the loaded bytes with an empty password.
        document = new PDFDocument(bytes, string.Empty);
        pdfPage = document.GetPageCount();
        // The size comes from the first page only, and every page renders at it. Example: a
        // 595x842 page gives scale ≈ 0.707, so the height is 1131 and the width is (int)(1131 ×
        // 0.707) = 799. A landscape 842x595 page gives 1131x799.
        Vector2 pageSize = document.GetPageSize(0);
        float pageScale = pageSize.x / pageSize.y;
        if (pageScale > 1)
        {
            pdfWidth = 1131;
            pdfHeight = (int) (pdfWidth / pageScale);
        }
        else if (pageScale == 1)
        {
            pdfWidth = 1000;
            pdfHeight = 1000;
        }
        else
        {
            pdfHeight = 1131;
            pdfWidth = (int) (pdfHeight * pageScale);
        }


        // Clears any pause, so the rendered pages are queued for recognition.
        SecondPageManager._instance.stopRecognizeFile = false;
        pdfIndex = 0;
        // Pages render in the coroutine, and loadNext is released there after the last page, so
        // the next queued file does not load into the same document while pages are produced.
        StartCoroutine(PDFToImage()); //转换成图片
        
        www = null;
    }

    //PDF解析出图片后缓存
    public IEnumerator PDFToImage()
    {
        // Renders one page per frame by yielding after each page.
        if (document != null)
        {
            while (pdfIndex < pdfPage) //pdfPage代表页数
            {
                toIdentifyCount ++;
                SecondPageManager._instance.sliderValuePage.text = hasIdentifyCount+"/"+toIdentifyCount;
                PDFPage page = document.GetPage(pdfIndex);
                Texture2D pdfTexture = pdfRenderer.RenderPageToTexture(page, pdfWidth, pdfHeight);
                
                
                float height = content.rect.y;
                content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0,
                    Mathf.Abs(height) + imageItemHeight);

                //生成一个图片item
                GameObject item = GameObject.Instantiate(imageItemPrefab, content.transform);
                LeftImageItem leftImageItem = item.GetComponent<LeftImageItem>();
                item.gameObject.name = "Item_" + count++;
                leftImageItem.toggle.group = content.GetComponent<ToggleGroup>();
                FileStream file = File.Create(Application.persistentDataPath + "/Item" + (count - 1) + ".png");
                BinaryWriter writer = new BinaryWriter(file);
                writer.Write(pdfTexture.EncodeToPNG());
                file.Close();
                
                //横向图片
                Texture2D targetTex;
                // The thumbnail size depends only on the render orientation: 80x60 for landscape,
                // otherwise 80x113. A square page at 1000x1000 therefore gets 80x113.
                if (pdfWidth > pdfHeight)
                {
                    targetTex = ImageManager._instance.ScaleTexture(pdfTexture, 80, 60);
                    leftImageItem.trans.sizeDelta = new Vector2(80f, 60f);
                }
                else
                {
                    targetTex = ImageManager._instance.ScaleTexture(pdfTexture, 80, 113);
                    leftImageItem.trans.sizeDelta = new Vector2(80f, 113f);
                }

                Sprite sprite = Sprite.Create(targetTex, new Rect(0, 0, targetTex.width, targetTex.height),
                    new Vector2(0, 0));
                leftImageItem.image.sprite = sprite;
                // The page index starts at 0, so the first page of "report.pdf" has the path
                // "report.pdf_0".
                leftImageItem.clickImageDown.path = PDFFileName+"_"+pdfIndex;
                leftImageItem.clickImageDown.id = count - 1;
                // Long names keep their first four characters. Example: page 2 of
                // "annual_report.pdf" is labelled "annu...pdf_2".
                if (PDFFileName.Length > 9)
                {
                    leftImageItem.label.text = PDFFileName.Substring(0, 4) + "...pdf_" + pdfIndex;
                }
                else
                {
                    leftImageItem.label.text = PDFFileName+"_"+pdfIndex;
                }

                if (GetFile)
                {
                    GetFile = false;
                    ImageManager._instance.selectImageItemIndex = item.transform.name;
                    ImageManager._instance.selectImagePath = PDFFileName+"_"+pdfIndex;
                    leftImageItem.toggle.isOn = true;
                }

                // Pages rendered while recognition is stopped still get left-panel items but are
                // not queued.
                if (SecondPageManager._instance.stopRecognizeFile==false)
                {
                    //识别队列中   
                    ToIdentifyItem.Enqueue(item.gameObject.name);
                }

                
                //左上角页面数量
                SecondPageManager._instance.selectFileName.text =
                    ImageManager._instance.selectImagePath + "     一共 " + content.childCount + " 页";

                pdfIndex++;
                yield return null;
            }

            // The document is released only after the last page, so a finished PDF cannot be
            // rendered again; then the next queued file may load.
            if (document != null && pdfIndex >= document.GetPageCount())
            {
                document = null;
                pdfIndex = 0;
                loadNext = true;
            }
        }
    }
}
