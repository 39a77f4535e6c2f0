using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Init runs from Awake, so every path passed to transform.Find must exist on the first frame. When
/// Transform.Find finds nothing it returns null, and the .gameObject or GetComponent call that
/// follows then throws.
/// </summary>
public class SecondPageManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake before Init runs. Several handlers in this class reach their own fields
    /// through it, such as _instance.content or _instance.slider, and that is the same object as
    /// this.
    /// </summary>
    public static SecondPageManager _instance;

    /// <summary>
    /// Dialog settings built once in Start by InitSaveFileName and reused by both exports.
    /// GetSaveFileName writes the chosen path into its file buffer, and the exports read it from
    /// there.
    /// </summary>
    private OpenFileName Saveofn;
    private GameObject UIRoot;
    private GameObject secondPage;
    /// <summary>
    /// Progress bar root. Several handlers check slider.activeInHierarchy to tell whether a
    /// recognition run is shown, so its active state also counts as a flag.
    /// </summary>
    public GameObject slider;
    public GameObject drawToast;
    public Slider sliderValue;
    public Text sliderValuePage;
    private Button stopRecognizeBtn;
    public Text stopOrContinueRecognizeText;
    /// <summary>
    /// True while recognition is paused with the stop button. ToDraw and the draw panel's close
    /// handler both check it together with the progress bar being active.
    /// </summary>
    public bool stopRecognizeFile;
    /// <summary>
    /// Turns on arrow-key paging in Update. This class only reads the flag and never sets it.
    /// </summary>
    public bool UpAndDownArrow;
    public Text selectFileName;
    [HideInInspector] public Transform Top;    //顶部菜单栏
    [HideInInspector] public Transform Tools;   //工具按钮
    [HideInInspector] public Transform Tools_left;
    [HideInInspector] public Transform SmallPanel_Top;
    [HideInInspector] public Transform RightPanel_Top;
    [HideInInspector] public GameObject OCRPanel;

    /// <summary>
    /// The dropdown list that is open now, or null. Each menu button hides it before putting its
    /// own list here, so at most one of the lists tracked this way is shown. Update also closes it
    /// on a left click when ImageManager.ListCanHide is true.
    /// </summary>
    public GameObject lastList;
    private Button fileBtn;    //文件列表
    private Button editBtn;    //编辑列表
    private Button toolBtn;    //工具列表
    private Button helpBtn;    //帮助列表
    private GameObject List;
    private GameObject fileList;
    private Button fileList_OpenBtn;
    private GameObject historys;
    [HideInInspector] public Button fileList_SaveBtn;
    [HideInInspector] public Button fileList_PutOutBtn;
    private GameObject putOutList;
    private Button list_putAll;
    private Button list_putSingle;
    private GameObject editList;
    [HideInInspector] public Button editList_leftRotateBtn;
    [HideInInspector] public Button editList_rightRotateBtn;
    [HideInInspector] public Button editList_RevokeBtn;
    [HideInInspector] public Button editList_RestoreBtn;
    private Button editList_cutBtn;
    private Button editList_copyBtn;
    private Button editList_pasteBtn;
    private GameObject toolList;
    [HideInInspector] public Button toolList_ReRecognizeBtn;
    private Button toolList_FormulaRecognizeBtn;
    private GameObject tool_formulaList;
    [HideInInspector] public Button list_InnerBtn;
    private Button list_DesktopBtn;
    private Button toolList_ScreenshotRecognizeBtn;
    [HideInInspector] public Button toolList_drawBtn;
    [HideInInspector] public Button toolList_findAndReplaceBtn;
    [HideInInspector] public Button toolList_proofreadingBtn;
    private GameObject helpList;
    private Button helpList_UpdateBtn;
    private Button helpList_HelpBtn;
    private Button helpList_AboutBtn;
    private Button helpList_SendFeedbackBtn;
    private GameObject aboutPanel;
    private Button aboutPanel_CloseBtn;
    private Text aboutPanel_version;
    [HideInInspector] public Button addBtn;
    private Button S_putOutBtn;
    private GameObject outPutList;
    private Button allPutOut;
    private Button singlePutOut;
    [HideInInspector] public Button minimizeBtn;
    private CutImage CutMgr;
    [HideInInspector] public Button CaptureBtn;
    [HideInInspector] public GameObject CapturePanel;
    public bool ToFormulaRecognizeInside;//识别公式截图（窗口内）
    public bool ToFormulaRecognizeOutside;//识别公式截图（桌面端）
    public GameObject OCRProgressPanel;
    /// <summary>
    /// Copy of the "hasTutorial" preference, read by both formula entry points. The value 0 means
    /// the tutorial has not been played yet.
    /// </summary>
    private int toTutorial;
    private GameObject TutorialPanel;
    private Image TutorialPanel_Image;
    /// <summary>
    /// Frames for ToTutorial_formula, assigned in the Inspector. The coroutine reads index 0
    /// without a check, so the array must hold at least one sprite.
    /// </summary>
    public Sprite[] TutorialPanel_Images;
    private Button TutorialPanelCloseBtn;
    private GameObject formulaList;
    public bool formulaListActive;
    private Button screenOCRBtn;
    [HideInInspector] public Button innerOCRBtn;

    public Button loadImageFromWXBtn;
    public GameObject wxPanel;
    private Button wx_sureBtn;
    private GameObject wxQRCodePanel;
    private Button QR_closeBtn;
    private Button QR_sureBtn;
    [HideInInspector] public Button drawBtn;
    /// <summary>
    /// True while area drawing is active. ToDraw sets it and so does the draw-error panel's confirm
    /// button; the draw panel's close handler clears it.
    /// </summary>
    public bool toDraw;

    private GameObject drawPanel;
    private GameObject drawTutorialPanel;
    public Sprite[] DrawTutorialPanel_Images;
    private Image DrawTutorialImage;
    private Button draw_SureBtn;
    private Button draw_CancelBtn;
    private Button reDrawBtn;
    private Button closeDrawBtn;
    [HideInInspector] public GameObject drawLoadImage;

    private GameObject wrongPanel;
    private Button wrongPanel_sureBtn;
    /// <summary>
    /// Zoom level mapped to 0..1 from the page scale. ToSmall and ToLarge set it as (scale - 1) /
    /// 2, or force it to 0 or 1 at their limits.
    /// </summary>
    [HideInInspector] public float scaleValue;
    [HideInInspector] public Button smaller;
    [HideInInspector] public Button larger;
    private Button pack;
    private RectTransform rightPanel;
    private Button retractBtn;

    private Button PreviewBtn;
    private GameObject PreviewPanel;
    private Image PreviewLeft_Image;
    private TexDrawLib.ITEXDraw PreviewRight_Text;
    private RectTransform PreviewRight_TextRect;
    /// <summary>
    /// Picture objects the preview adds on top of the TEXDraw text. The preview's close handler
    /// destroys and dequeues all of them, so each opening starts from an empty queue.
    /// </summary>
    private Queue<GameObject> PreviewRight_Images = new Queue<GameObject>();
    private Button PreviewPanel_CloseBtn;
    private Button saveBtn;

    private Button InsertFormulaBtn;
    private Button RecognizeBtn;
    private Button proofreadingBtn;
    private GameObject proofreadingPanel;
    private Button proofreadingCloseBtn;
    private Image proofreadingImage;
    private InputField proofreadingInputField;
    private Button proofreadingReplaceBtn;
    private Button proofreadingLastBtn;
    private Button proofreadingNextBtn;
    /// <summary>
    /// Zero-based number of the proofreading group on display. It goes back to 0 when the panel
    /// opens or the group size changes, and the previous and next buttons move it by one.
    /// </summary>
    private int proofreadingIndex;
    /// <summary>
    /// Lines per proofreading group, kept within 1..3 by the lineInput handler. Closing the panel
    /// stores it in the "proofreadingLine" preference, and opening the panel reads it back with 1
    /// as the default.
    /// </summary>
    private int line = 1;
    private InputField lineInput;

    private Button FindAndReplaceBtn;
    private GameObject FindAndReplacePanel;
    private Button FindAndReplacePanel_Close;
    private Button FindAndReplacePanel_FindAll;
    private Button FindAndReplacePanel_FindNext;
    private Button FindAndReplacePanel_Replace;
    private InputField InputFind;
    private InputField InputReplace;
    private GameObject FindFinishToast;
    private Text FindFinishToastText;
    private Button FindFinishOK;
    /// <summary>
    /// Records which find button was used last. The Replace handler reads it to choose between
    /// replacing every occurrence and replacing only the single hit marked by Find Next.
    /// </summary>
    private bool findAll;
    /// <summary>
    /// Zero-based number of the occurrence Find Next marks next. SearchAndReplace sets it to 0, it
    /// goes back to 0 after the last hit, and Replace lowers it when a replacement removes a hit.
    /// </summary>
    private int findNextIndex;
    /// <summary>
    /// Character position where Find Next put the opening red tag. Replace removes the tagged span
    /// starting at this position, so it is only valid while the field still holds that one tagged
    /// hit.
    /// </summary>
    private int Nextindex;

    /// <summary>
    /// The text state most recently popped by undo. Anything that drops the undo history
    /// (ReRecognize, ToDraw, deleting every page) also clears it.
    /// </summary>
    [HideInInspector] public string lastStr = string.Empty;
    [HideInInspector] public Button RevokeBtn;
    [HideInInspector] public Button RestoreBtn;

    [HideInInspector] public Button lastPage;
    [HideInInspector] public Button nextPage;

    public RectTransform content;
    public Scrollbar ImageItemBar;
    /// <summary>
    /// Names of the pages marked for deletion, in "Item_&lt;n&gt;" form. This class only reads and
    /// clears the list. SureToDelete deletes the pages it names, and the delete-mode close handler
    /// empties it without deleting anything.
    /// </summary>
    public List<string> itemToDelete = new List<string>();
    private Text pageAndDeleteText;
    private Button deleteCloseBtn;
    private Button deleteBtn;
    private GameObject PagePanel;
    private GameObject DeletePanel;
    private Button delete_SureBtn;
    private Text delete_SureBtn_Text;
    private Button delete_CancelBtn;
    private GameObject deleteToast;
    private Button delect_allSelect;
    private Text delete_Text;
    private Button delete_Sure;
    private Button delete_cancel;
    /// <summary>
    /// True while delete mode is on. Delete sets it; SureToDelete and the delete close handler
    /// clear it.
    /// </summary>
    public bool ToDelete;

    private Button leftArrow;
    public InputField pageInputField;
    private Button rightArrow;
    /// <summary>
    /// Collider name of the thumbnail last right-clicked. Update sets it when it opens the context
    /// menu.
    /// </summary>
    public string rightMouseBtnToDelete = string.Empty;

    private Button RotateBtn_Left;
    private Button RotateBtn_Right;
    /// <summary>
    /// Set by ReRecognize; this class never clears it.
    /// </summary>
    public bool toReRecognize;
    /// <summary>
    /// When false, Update ignores right clicks, so no context menu can open.
    /// </summary>
    public bool RightDownCanInstantiate = true;
    /// <summary>
    /// The context menu instance that is open now, or null. Update destroys the previous one before
    /// it creates a new one, so only one exists at a time.
    /// </summary>
    public GameObject openRightMouseButtonList;
    public GameObject RightMouseButtonList;
    private string SavePath = string.Empty;
    public GameObject OCRWrongPanel;
    public Result result;
    /// <summary>
    /// picTexture, picRealIndex_Y, PicRealPos_X and SubPicToSort are parallel copies of the
    /// selected page's pictures. SortPic fills and reorders them together, and SaveFile and
    /// SinglePutOut read them at the same index.
    /// </summary>
    public Texture2D[] picTexture;
    [HideInInspector] public int[] picRealIndex_Y;
    [HideInInspector] public int[] PicRealPos_X;
    /// <summary>
    /// Picture bytes keyed 0..n-1. SortPic clears and refills it on every call, then swaps entries
    /// in step with picTexture.
    /// </summary>
    private Dictionary<int, byte[]> SubPicToSort = new Dictionary<int, byte[]>();

    /// <summary>
    /// Resolves every UI object from the object tagged "UI" and attaches its handlers. Many
    /// handlers use fields that are assigned later in this method, such as content, historys,
    /// InputFind or PreviewPanel. That works because a handler only runs on a click, after Init has
    /// finished.
    /// </summary>
    void Init()
    {
        //获取指定obj
        UIRoot = GameObject.FindGameObjectWithTag("UI");
        // Most later paths are resolved relative to MainPage through this reference, and the rest
        // go through UIRoot.
        secondPage = UIRoot.transform.Find("Panel/MainPage").gameObject;
        secondPage.SetActive(true);

        slider = UIRoot.transform.Find("Panel/MainPage/BottomPanel/Slider").gameObject;
        // The bar stays hidden until a recognition run shows it. ReRecognize, SureToDelete, ToDraw
        // and the draw close handler all branch on whether it is active.
        slider.SetActive(false);

        drawToast = UIRoot.transform.Find("Panel/MainPage/drawToast").gameObject;
        drawToast.SetActive(false);

        sliderValue = slider.transform.Find("Slider").GetComponent<Slider>();
        sliderValuePage = slider.transform.Find("Text").GetComponent<Text>();
        // The page counter label starts empty. ReRecognize and SureToDelete write it in
        // "done/total" form.
        sliderValuePage.text = string.Empty;

        stopRecognizeBtn = slider.transform.Find("stop").GetComponent<Button>();
        stopOrContinueRecognizeText = stopRecognizeBtn.transform.Find("Text").GetComponent<Text>();
        // A single button both pauses and resumes. stopRecognizeFile decides which branch the next
        // click takes, and the label is swapped to match.
        stopRecognizeBtn.onClick.AddListener(() => 
        {
            LoadManager._instance.AddBuryingPoint("StopRecognize");
            // Pausing clears the pending file list and PDF position and stops this component's
            // coroutines. Resuming only re-enables the flags, so the cleared files are not brought
            // back.
            if (!stopRecognizeFile)
            {
                UnityEngine.Debug.Log("暂停");
                stopOrContinueRecognizeText.text = "继续";
                stopRecognizeFile = true;
                FirstPageManager._instance.selectFilePath.Clear();
                FirstPageManager._instance.CanIdentifyNext = false;
                FirstPageManager._instance.NotClickToOCR = false;
                ButtonManager.Instance().SetInteractableAfterOCR();
                FirstPageManager._instance.pdfIndex = 0;
                FirstPageManager._instance.pdfPage = 0;
                FirstPageManager._instance.document = null;
                // StopAllCoroutines stops only coroutines started on this component, such as
                // AllPutOut, the tutorial loops or the download started by GetImageFromWX.
                // Coroutines started on other components keep running.
                StopAllCoroutines();
                FirstPageManager._instance.loadNext = true;
                
            }
            else
            {
                UnityEngine.Debug.Log("继续");
                stopOrContinueRecognizeText.text = "暂停";
                stopRecognizeFile = false;
                // Resuming sets the flags back to the running state and locks the buttons for OCR,
                // but puts nothing back into the file list that pausing emptied.
                FirstPageManager._instance.NotClickToOCR = true;
                FirstPageManager._instance.CanIdentifyNext = true;
                ButtonManager.Instance().SetinteractableInOCRProgress(false);
            }
        });

        selectFileName = secondPage.transform.Find("BottomPanel/fileName").GetComponent<Text>();
        OCRWrongPanel = UIRoot.transform.Find("Panel/MainPage/BottomPanel/OCRWrong").gameObject;
        OCRWrongPanel.SetActive(false);
        Top = secondPage.transform.Find("Top");
        Tools = secondPage.transform.Find("Tools");
        Tools_left = secondPage.transform.Find("Middle/Tools_left");

        SmallPanel_Top = secondPage.transform.Find("Middle/SmallPanel/top");
        RightPanel_Top = secondPage.transform.Find("Middle/RightPanel_NotChange/top");
        OCRPanel = secondPage.transform.Find("OCRPanel").gameObject;
        OCRPanel.SetActive(false);

        fileBtn = secondPage.transform.Find("Top/fileBtn").GetComponent<Button>();
        editBtn = secondPage.transform.Find("Top/editBtn").GetComponent<Button>();
        toolBtn = secondPage.transform.Find("Top/toolBtn").GetComponent<Button>();
        helpBtn = secondPage.transform.Find("Top/helpBtn").GetComponent<Button>();

        // The four top-menu buttons use the same pattern: hide whichever list is open, make their
        // own list the current one and show it, then set ListCanHide so the next left click
        // handled in Update can close it.
        fileBtn.onClick.AddListener(() =>
        {
            if (lastList != null)
            {
                lastList.SetActive(false);
            }
            lastList = fileList;
            lastList.SetActive(true);
            // The history submenu is closed every time the file menu opens, so it only appears
            // after its own entry is clicked.
            historys.SetActive(false);
            ImageManager._instance.ListCanHide = true;
        });
        editBtn.onClick.AddListener(() =>
        {
            if (lastList != null)
            {
                lastList.SetActive(false);
            }
            lastList = editList;
            lastList.SetActive(true);
            ImageManager._instance.ListCanHide = true;
        });
        toolBtn.onClick.AddListener(() =>
        {
            if (lastList != null)
            {
                lastList.SetActive(false);
            }
            lastList = toolList;
            lastList.SetActive(true);
            ImageManager._instance.ListCanHide = true;
        });
        helpBtn.onClick.AddListener(() =>
        {
            if (lastList != null)
            {
                lastList.SetActive(false);
            }
            lastList = helpList;
            lastList.SetActive(true);
            ImageManager._instance.ListCanHide = true;
        });

        List = secondPage.transform.Find("List").gameObject;
        List.SetActive(true);

        fileList = secondPage.transform.Find("List/FileList").gameObject;
        fileList.SetActive(false);
        fileList_OpenBtn = fileList.transform.Find("bg/Open").GetComponent<Button>();
        fileList_OpenBtn.onClick.AddListener(() =>
        {
            FirstPageManager._instance.OnClickFileIconButton();
            lastList.SetActive(false);
        });

        historys = fileList.transform.Find("histories_bg").gameObject;
        historys.SetActive(false);
        // The histories entry opens its submenu and leaves the file menu open.
        fileList.transform.Find("bg/histories").GetComponent<Button>().onClick.AddListener(() => historys.SetActive(true));

        fileList_SaveBtn = fileList.transform.Find("bg/save").GetComponent<Button>();
        fileList_SaveBtn.onClick.AddListener(() =>
        {
            SaveFile();
            lastList.SetActive(false);
        });
        fileList_PutOutBtn = fileList.transform.Find("bg/PutOut").GetComponent<Button>();
        fileList_PutOutBtn.onClick.AddListener(() => putOutList.SetActive(true));
        putOutList = fileList.transform.Find("putoutbg").gameObject;
        putOutList.SetActive(false);
        list_putAll = putOutList.transform.Find("all").GetComponent<Button>();
        list_putAll.onClick.AddListener(() =>
        {
            // SaveFile runs before the export so the selected page's latest edits are written
            // before AllPutOut reads the stored records.
            SaveFile();
            putOutList.SetActive(false);
            StartCoroutine(AllPutOut());
            lastList.SetActive(false);
        });
        list_putSingle = putOutList.transform.Find("single").GetComponent<Button>();
        list_putSingle.onClick.AddListener(() =>
        {
            // SinglePutOut reads ImageManager.SelectText and the arrays SortPic fills, and
            // SaveFile refreshes both just before.
            SaveFile();
            putOutList.SetActive(false);
            SinglePutOut();
            lastList.SetActive(false);
        });

        editList = secondPage.transform.Find("List/EditList").gameObject;
        editList.SetActive(false);
        editList_leftRotateBtn = editList.transform.Find("leftRotate").GetComponent<Button>();
        editList_leftRotateBtn.onClick.AddListener(() =>
        {
            ImageRotate(false);
            lastList.SetActive(false);
        });
        editList_rightRotateBtn = editList.transform.Find("rightRotate").GetComponent<Button>();
        editList_rightRotateBtn.onClick.AddListener(() =>
        {
            ImageRotate(true);
            lastList.SetActive(false);
        });
        editList_RevokeBtn = editList.transform.Find("Revoke").GetComponent<Button>();
        // Undo and redo in the edit menu start disabled; RevokeBtnDown and ReStoreDown turn them
        // on and off as the stacks fill and empty.
        ButtonManager.Instance().Setinteractable(editList_RevokeBtn, false);
        editList_RevokeBtn.onClick.AddListener(() =>
        {
            RevokeBtnDown();
            lastList.SetActive(false);
        });
        editList_RestoreBtn = editList.transform.Find("Restore").GetComponent<Button>();
        ButtonManager.Instance().Setinteractable(editList_RestoreBtn, false);
        editList_RestoreBtn.onClick.AddListener(() =>
        {
            ReStoreDown();
            lastList.SetActive(false);
        });
        editList_cutBtn = editList.transform.Find("cut").GetComponent<Button>();
        editList_cutBtn.onClick.AddListener(() =>
        {
            // Takes the text from selectionAnchorPosition up to caretPosition. The length is caret
            // minus anchor, so this expects a selection made from left to right; a selection made
            // from right to left gives a negative length, which Substring rejects with an
            // exception.
            string s = ImageManager._instance.TextField.text.Substring(ImageManager._instance.TextField.selectionAnchorPosition, ImageManager._instance.TextField.caretPosition - ImageManager._instance.TextField.selectionAnchorPosition);
            Debug.Log(ImageManager._instance.TextField.selectionAnchorPosition);
            // GUIUtility.systemCopyBuffer is the operating system clipboard, so the cut text can
            // also be pasted in other programs.
            GUIUtility.systemCopyBuffer = s;
            // Removes the span that was just copied, starting at the anchor and as long as the
            // copied string.
            ImageManager._instance.TextField.text = ImageManager._instance.TextField.text.Remove(ImageManager._instance.TextField.selectionAnchorPosition, s.Length);
            lastList.SetActive(false);
        });
        editList_copyBtn = editList.transform.Find("copy").GetComponent<Button>();
        editList_copyBtn.onClick.AddListener(() =>
        {
            // Copies with the same anchor-to-caret rule as cut, without changing the text.
            GUIUtility.systemCopyBuffer = ImageManager._instance.TextField.text.Substring(ImageManager._instance.TextField.selectionAnchorPosition, ImageManager._instance.TextField.caretPosition - ImageManager._instance.TextField.selectionAnchorPosition);
            lastList.SetActive(false);
        });
        editList_pasteBtn = editList.transform.Find("paste").GetComponent<Button>();
        editList_pasteBtn.onClick.AddListener(() =>
        {
            // Inserts the clipboard text at the caret. Any selected text stays, because nothing is
            // removed first.
            ImageManager._instance.TextField.text = ImageManager._instance.TextField.text.Insert(ImageManager._instance.TextField.caretPosition, GUIUtility.systemCopyBuffer);
            lastList.SetActive(false);
        });

        toolList = secondPage.transform.Find("List/ToolList").gameObject;
        toolList.SetActive(false);
        toolList_ReRecognizeBtn = toolList.transform.Find("ReRecognize").GetComponent<Button>();
        toolList_ReRecognizeBtn.onClick.AddListener(() =>
        {
            ReRecognize();
            lastList.SetActive(false);
        });
        tool_formulaList = toolList.transform.Find("formulabg").gameObject;
        tool_formulaList.SetActive(false);
        toolList_FormulaRecognizeBtn = toolList.transform.Find("Formula recognition").GetComponent<Button>();
        // Formula recognition only opens its submenu; the inner and desktop entries below start
        // the capture.
        toolList_FormulaRecognizeBtn.onClick.AddListener(() => tool_formulaList.SetActive(true));

        list_InnerBtn = tool_formulaList.transform.Find("InnerBtn").GetComponent<Button>();
        list_InnerBtn.onClick.AddListener(() =>
        {
            tool_formulaList.SetActive(false);
            OnFormulaRecognizeInside();
            lastList.SetActive(false);
        });
        list_DesktopBtn = tool_formulaList.transform.Find("desktopBtn").GetComponent<Button>();
        list_DesktopBtn.onClick.AddListener(() =>
        {
            tool_formulaList.SetActive(false);
            OnFormulaRecognizeOutside();
            lastList.SetActive(false);
        });

        toolList_ScreenshotRecognizeBtn = toolList.transform.Find("Screenshot recognition").GetComponent<Button>();
        toolList_ScreenshotRecognizeBtn.onClick.AddListener(() =>
        {
            // InterceptKeys.GetQuickKeyDown works as a busy flag for screen capture here and in
            // the other capture handlers. A capture starts only while it is false, and starting
            // one sets it to true.
            if (InterceptKeys.GetQuickKeyDown == false)
            {
                InterceptKeys.GetQuickKeyDown = true;
                LayoutManager._instance.HideTaskBar();
                lastList.SetActive(false);
            }
        });

        toolList_drawBtn = toolList.transform.Find("draw").GetComponent<Button>();
        toolList_drawBtn.onClick.AddListener(() =>
        {
            DrawFieldBtnDown();
            lastList.SetActive(false);
        });
        toolList_findAndReplaceBtn = toolList.transform.Find("find replace").GetComponent<Button>();
        toolList_findAndReplaceBtn.onClick.AddListener(() =>
        {
            lastList.SetActive(false);
            SearchAndReplace();
        });
        toolList_proofreadingBtn = toolList.transform.Find("proofreading").GetComponent<Button>();
        toolList_proofreadingBtn.onClick.AddListener(() =>
        {
            OnClickProofreadingBtnDown();
            lastList.SetActive(false);
        });

        helpList = secondPage.transform.Find("List/HelpList").gameObject;
        helpList.SetActive(false);
        helpList_UpdateBtn = helpList.transform.Find("Update").GetComponent<Button>();
        helpList_UpdateBtn.onClick.AddListener(() => 
        {
            FirstPageManager._instance.OnUpdateBtnClickDown();
            lastList.SetActive(false);
        });
        helpList_HelpBtn = helpList.transform.Find("Help").GetComponent<Button>();
        helpList_HelpBtn.onClick.AddListener(() =>
        {
            lastList.SetActive(false);
            FirstPageManager._instance.HelpBtnDown();
        });
        helpList_AboutBtn = helpList.transform.Find("About").GetComponent<Button>();
        helpList_AboutBtn.onClick.AddListener(() =>
        {
            lastList.SetActive(false);
            aboutPanel.SetActive(true);
            // Reads the stored version each time the panel opens and falls back to
            // CommonData.Version when the "oldVersion" preference is not set.
            aboutPanel_version.text = "主程序版本：V" + PlayerPrefs.GetString("oldVersion", CommonData.Version);
        });

        aboutPanel = UIRoot.transform.Find("Panel/aboutPanel").gameObject;
        aboutPanel.SetActive(false);
        aboutPanel_CloseBtn = aboutPanel.transform.Find("about/close").GetComponent<Button>();
        aboutPanel_CloseBtn.onClick.AddListener(() =>
        {
            aboutPanel.SetActive(false);
        });
        aboutPanel_version = aboutPanel.transform.Find("about/version").GetComponent<Text>();
        // Also filled once during Init, so the label has text before the first opening.
        aboutPanel_version.text = "主程序版本：V" + PlayerPrefs.GetString("oldVersion", CommonData.Version);

        helpList_SendFeedbackBtn = helpList.transform.Find("FeedBack").GetComponent<Button>();
        helpList_SendFeedbackBtn.onClick.AddListener(() =>
        {
            lastList.SetActive(false);
            FirstPageManager._instance.FeedbackBtnDown();
        });

        leftArrow = secondPage.transform.Find("Middle/PagePanel/pagePanel/LeftBtn").GetComponent<Button>();
        leftArrow.onClick.AddListener(() =>
        {
            // Clamped to 1..pageCount. int.Parse throws when the field is empty.
            pageInputField.text = Mathf.Clamp(int.Parse(pageInputField.text) - 1, 1, content.childCount).ToString();

            float count = _instance.content.childCount;
            // Moves the thumbnail scrollbar toward the page. In the top half it aims one page
            // earlier and in the bottom half one page later, so the page stays in view. For
            // example, page 3 of 10 gives 1 - 2/10 = 0.8.
            _instance.ImageItemBar.value = 1 - (int.Parse(pageInputField.text) < (count / 2) ? int.Parse(pageInputField.text) - 1 : int.Parse(pageInputField.text) + 1) / count;

            
        });

        pageInputField = UIRoot.transform.Find("Panel/MainPage/Middle/PagePanel/pagePanel/InputField").GetComponent<InputField>();
        // Set before the value listener is attached on the next line, so this first 0 is neither
        // clamped nor turned into a selection.
        pageInputField.text = 0.ToString();
        pageInputField.onValueChanged.AddListener(((string a) =>
        {
            if (pageInputField.text != string.Empty)
            {
                UnityEngine.Debug.Log("ValueChanged");
                // Typed page numbers are clamped to 1..pageCount. Writing the clamped text fires
                // this handler again with the same value, and the matching thumbnail toggle is
                // then selected.
                pageInputField.text = Mathf.Clamp(int.Parse(pageInputField.text), 1, content.childCount).ToString();
                // Child order in content is page order, so page n is child n - 1. Turning that
                // thumbnail's toggle on selects the page.
                content.GetChild(int.Parse(pageInputField.text) - 1).Find("Toggle").GetComponent<Toggle>().isOn = true;
            }
        }));

        rightArrow = secondPage.transform.Find("Middle/PagePanel/pagePanel/RightBtn").GetComponent<Button>();
        rightArrow.onClick.AddListener(() =>
        {
            pageInputField.text = Mathf.Clamp(int.Parse(pageInputField.text) + 1, 1, content.childCount).ToString();

            float count = _instance.content.childCount;
            // Same scroll rule as the left arrow. The page number and count are an int and a
            // float, so the division is not truncated. For example, page 8 of 10 is past the
            // middle, which gives 1 - 9/10 = 0.1.
            _instance.ImageItemBar.value = 1 - (int.Parse(pageInputField.text) < (count / 2) ? int.Parse(pageInputField.text) - 1 : int.Parse(pageInputField.text) + 1) / count;
        });

        /**工具栏**/
        addBtn = secondPage.transform.Find("Tools/Add").GetComponent<Button>();
        // Adding files goes straight to FirstPageManager's open-file routine; this page only
        // passes the click on.
        addBtn.onClick.AddListener(FirstPageManager._instance.OnClickFileIconButton);
        S_putOutBtn = secondPage.transform.Find("Tools/PutOut").GetComponent<Button>();
        S_putOutBtn.onClick.AddListener(PutOutFile);
        outPutList = secondPage.transform.Find("List/putoutList").gameObject;
        outPutList.SetActive(false);
        allPutOut = outPutList.transform.Find("all").GetComponent<Button>();
        allPutOut.onClick.AddListener(() =>
        {
            // No SaveFile call here, because PutOutFile already saved when it opened this list.
            StartCoroutine(AllPutOut());
        });
        singlePutOut = outPutList.transform.Find("single").GetComponent<Button>();
        singlePutOut.onClick.AddListener(SinglePutOut);
        minimizeBtn = secondPage.transform.Find("Tools/minimize").GetComponent<Button>();
        CutMgr = new CutImage();
        // Starts screenshot recognition only when no capture is running, and logs the event first.
        minimizeBtn.onClick.AddListener(() =>
        {
            if (InterceptKeys.GetQuickKeyDown == false)
            {
                LoadManager._instance.AddBuryingPoint("Screenshot recognition");
                InterceptKeys.GetQuickKeyDown = true;
                LayoutManager._instance.HideTaskBar();
            }
        });
        CaptureBtn = secondPage.transform.Find("Tools/Screen").GetComponent<Button>();
        // Closes the formula list if it is open, then starts a desktop formula capture, which
        // plays the one-time tutorial first if it has not been shown.
        CaptureBtn.onClick.AddListener(() =>
        {
            formulaListActive = false;
            if (formulaList.activeInHierarchy)
            {
                formulaList.SetActive(false);
            }
            LoadManager._instance.AddBuryingPoint("FormulaRecognition_DesktopBtn");
            OnFormulaRecognizeOutside();
        });
        CapturePanel = UIRoot.transform.Find("Panel/CapturePanel/CapturePanel").gameObject;
        CapturePanel.SetActive(false);
        // The capture panel's parent also holds TutorialPanel, so the parent must be active for
        // either the capture or the tutorial to show. Both start hidden.
        CapturePanel.transform.parent.gameObject.SetActive(false);
        OCRProgressPanel = UIRoot.transform.Find("Panel/ProgressPanel").gameObject;
        OCRProgressPanel.SetActive(false);
        OCRProgressPanel.transform.Find("drawLoad").gameObject.SetActive(false);
        // TutorialPanel is a sibling of CapturePanel, found through their shared parent.
        TutorialPanel = CapturePanel.transform.parent.Find("TutorialPanel").gameObject;
        TutorialPanel.SetActive(false);
        TutorialPanel_Image = TutorialPanel.transform.Find("bg/Image").GetComponent<Image>();
        TutorialPanelCloseBtn = TutorialPanel.transform.Find("bg/sure").GetComponent<Button>();
        TutorialPanelCloseBtn.onClick.AddListener(() =>
        {
            // A new enumerator is passed, so this does not stop the running coroutine. The loop
            // ends because the panel is deactivated on the next line.
            StopCoroutine(ToTutorial_formula());
            TutorialPanel.SetActive(false);
            if (InterceptKeys.GetQuickKeyDown == false)
            {
                InterceptKeys.GetQuickKeyDown = true;
                //教程由窗口内公式识别打开时截取窗口内，否则截取桌面
                if (ToFormulaRecognizeInside)
                {
                    CapturePanel.SetActive(true);
                }
                else
                {
                    LayoutManager._instance.HideTaskBar();
                    // Desktop capture hides the taskbar and sets ToFormulaRecognizeOutside, while
                    // the in-window path above only shows CapturePanel.
                    ToFormulaRecognizeOutside = true;
                }
                CapturePanel.transform.parent.gameObject.SetActive(true);
            }
        });
        ////截图菜单
        formulaList = secondPage.transform.Find("List/formulaList").gameObject;

        screenOCRBtn = formulaList.transform.Find("screen1").GetComponent<Button>();
        screenOCRBtn.onClick.AddListener(() =>
        {
            Debug.Log("桌面公式识别");
            formulaList.SetActive(false);
            LoadManager._instance.AddBuryingPoint("FormulaRecognition_DesktopBtn");
            OnFormulaRecognizeOutside();
        });
        innerOCRBtn = formulaList.transform.Find("screen2").GetComponent<Button>();
        innerOCRBtn.onClick.AddListener(() =>
        {
            Debug.Log("窗口内公式截图");
            formulaList.SetActive(false);
            OnFormulaRecognizeInside();
        });

        loadImageFromWXBtn = secondPage.transform.Find("Tools/loadImageFromWX").GetComponent<Button>();
        loadImageFromWXBtn.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("LoadImageFromWX");
            // The QR-code help appears only the first time; after that the flag sends later clicks
            // straight to the download.
            int toGet = PlayerPrefs.GetInt("loadImageFromWX", 0);
            // 0 means the QR help has never been shown. The flag is stored before the panel opens,
            // so a second click downloads directly even if the panel was closed without
            // confirming.
            if (toGet == 0)
            {
                PlayerPrefs.SetInt("loadImageFromWX", 1);
                ShowToast(wxQRCodePanel);
            }
            else
            {
                GetImageFromWX();
            }
        });
        wxPanel = UIRoot.transform.Find("Panel/WXPanel").gameObject;
        wxPanel.SetActive(false);
        wx_sureBtn = wxPanel.transform.Find("sure").GetComponent<Button>();
        wx_sureBtn.onClick.AddListener(() =>
        {
            HideToast(wxPanel);
        });
        wxQRCodePanel = UIRoot.transform.Find("Panel/WXQRcode").gameObject;
        wxQRCodePanel.SetActive(false);
        QR_closeBtn = wxQRCodePanel.transform.Find("close").GetComponent<Button>();
        QR_closeBtn.onClick.AddListener(() =>
        {
            HideToast(wxQRCodePanel);
        });
        QR_sureBtn = wxQRCodePanel.transform.Find("sure").GetComponent<Button>();
        QR_sureBtn.onClick.AddListener(() =>
        {
            HideToast(wxQRCodePanel);
            // Confirming the QR help closes it and starts the download at once.
            GetImageFromWX();
        });

        //小面板
        drawBtn = secondPage.transform.Find("Middle/SmallPanel/top/Draw").GetComponent<Button>();
        drawPanel = secondPage.transform.Find("Middle/SmallPanel/DrawPanelMask").gameObject;
        drawPanel.SetActive(false);
        //重绘教程
        drawTutorialPanel = secondPage.transform.Find("DrawTutorial").gameObject;
        drawTutorialPanel.SetActive(false);

        DrawTutorialImage = drawTutorialPanel.transform.Find("bg/Image").GetComponent<Image>();
        draw_SureBtn = drawTutorialPanel.transform.Find("bg/sure").GetComponent<Button>();
        draw_CancelBtn = drawTutorialPanel.transform.Find("bg/cancel").GetComponent<Button>();
        //重绘
        reDrawBtn = drawPanel.transform.Find("DrawPanelbg/redraw").GetComponent<Button>();
        closeDrawBtn = drawPanel.transform.Find("DrawPanelbg/close").GetComponent<Button>();

        wrongPanel = UIRoot.transform.Find("Panel/DrawWrongPanel").gameObject;
        wrongPanel.SetActive(false);
        wrongPanel_sureBtn = wrongPanel.transform.Find("bg/sure").GetComponent<Button>();
        wrongPanel_sureBtn.onClick.AddListener(() => 
        {
            wrongPanel.SetActive(false);
            // Confirming the draw-error panel puts the page back into drawing mode by setting
            // toDraw again.
            toDraw = true;
        });

        drawLoadImage = secondPage.transform.Find("Middle/OnDraw/RightPanel_DrawProgress/drawLoadImage").gameObject;
        drawLoadImage.SetActive(false);
        // The progress image's parent is turned on and its grandparent turned off, so the draw
        // progress view appears only once the grandparent is activated.
        drawLoadImage.transform.parent.gameObject.SetActive(true);
        drawLoadImage.transform.parent.parent.gameObject.SetActive(false);
        //触发拖动范围
        drawBtn.onClick.AddListener(() =>
        {
            DrawFieldBtnDown();
        });

        //教程，点击确定
        draw_SureBtn.onClick.AddListener(() =>
        {
            ToDraw();
            // As with the formula tutorial, StopCoroutine gets a new enumerator here. The frame
            // loop ends because ToDraw hides drawTutorialPanel, and the loop checks that panel.
            StopCoroutine(ToTutorial_Draw());
        });
        //教程，点击取消
        draw_CancelBtn.onClick.AddListener(() =>
        {
            drawTutorialPanel.SetActive(false);
            // Hiding the panel on the line above is what ends the tutorial loop; the StopCoroutine
            // call does not stop it.
            StopCoroutine(ToTutorial_Draw());
        });

        reDrawBtn.onClick.AddListener(() =>
        {
            UnityEngine.Debug.Log("重新绘制");
            // Redraw clears the text, destroys the objects queued in fileImages and resets the
            // selected page's draw data. The draw panel stays open so a new area can be drawn.
            ImageManager._instance.TextField.text = string.Empty;
            while (ImageManager._instance.fileImages.Count > 0)
            {
                GameObject file = ImageManager._instance.fileImages.Dequeue();
                Destroy(file);
            }
            content.Find(ImageManager._instance.selectImageItemIndex + "/Toggle").GetComponent<ClickImageDown>().DrawData_Reset();

        });
        //关闭绘制面板
        closeDrawBtn.onClick.AddListener(() =>
        {
            UnityEngine.Debug.Log("关闭");
            // Undoes the lock set by ToDraw when drawing started while recognition was paused.
            if (slider.activeInHierarchy && stopRecognizeFile)
            {
                Debug.LogError("暂停识别->绘制区域完毕");
                ImageManager._instance.StopButOCR = false;
                stopRecognizeBtn.interactable = true;
            }
            // Closing reverses what ToDraw changed: buttons come back, ImageToTextFinish is set,
            // and both drawing flags are cleared.
            ButtonManager.Instance().SetInteractableOnDraw(true);
            ImageManager._instance.ImageToTextFinish = true;
            toDraw = false;
            // Capture's drawFlag is cleared together with toDraw, so neither component stays in
            // drawing mode.
            Capture._instance.drawFlag = false;
            drawPanel.SetActive(false);
            drawToast.SetActive(false);
            toDraw = false;
        });

        smaller = secondPage.transform.Find("Middle/SmallPanel/top/scale").GetComponent<Button>();
        smaller.onClick.AddListener(() =>
        {
            ToSmall();
        });
        larger = secondPage.transform.Find("Middle/SmallPanel/top/amplify").GetComponent<Button>();
        larger.onClick.AddListener(() =>
        {
            ToLarge();
        });
        pack = secondPage.transform.Find("Middle/SmallPanel/top/pack").GetComponent<Button>();
        pack.onClick.AddListener(() =>
        {
            OnPackBtnDown();
        });

        rightPanel = UIRoot.transform.Find("Panel/MainPage/Middle/RightPanel").GetComponent<RectTransform>();
        retractBtn = UIRoot.transform.Find("Panel/MainPage/Middle/Retract").GetComponent<Button>();
        // The retract button is hidden until OnPackBtnDown widens the right panel.
        retractBtn.gameObject.SetActive(false);
        retractBtn.onClick.AddListener(() =>
        {
            OnRetractBtnDown();
        });


        // 右边栏
        InsertFormulaBtn = secondPage.transform.Find("Middle/RightPanel_NotChange/top/InsertFormulaBtn").GetComponent<Button>();
        InsertFormulaBtn.onClick.AddListener(() =>
            {
                LoadManager._instance.AddBuryingPoint("Insertformula");
                // Opens the formula panels with both text fields cleared each time, so a previous
                // formula does not show up again.
                FormulaRecognize._instance.capturePanel.SetActive(true);
                FormulaRecognize._instance.FormulaPanel.SetActive(true);
                FormulaRecognize._instance.formulaText.text = string.Empty;
                FormulaRecognize._instance.latexText.text = string.Empty;
            });
        RecognizeBtn = secondPage.transform.Find("Middle/RightPanel_NotChange/top/ReRecognize").GetComponent<Button>();
        RecognizeBtn.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("ReRecognize");
            // The right-panel button logs its own event and then runs the same ReRecognize as the
            // tool menu entry.
            ReRecognize();
        });
        //逐行校对       
        proofreadingBtn = secondPage.transform.Find("Middle/RightPanel_NotChange/top/proofreading").GetComponent<Button>();
        proofreadingBtn.onClick.AddListener(() =>
        {  
            OnClickProofreadingBtnDown();
        });
        proofreadingPanel = UIRoot.transform.Find("Panel/proofreadingPanel").gameObject;
        proofreadingPanel.SetActive(false);
        lineInput = proofreadingPanel.transform.Find("bg/inputLine").GetComponent<InputField>();
        // Keeps the group size within 1..3. The handler writes lineInput.text again, which
        // triggers it a second time with the clamped value. int.Parse throws on an empty or
        // non-numeric entry.
        lineInput.onValueChanged.AddListener(((string a) =>
        {
            // When a value is clamped, writing lineInput.text fires this handler again inside the
            // running call. The inner call sets line and shows the group, and the outer call then
            // repeats the same steps with the clamped text.
            if (int.Parse(lineInput.text) > 3)
            {
                lineInput.text = 3.ToString();
            }
            else if (int.Parse(lineInput.text) < 1)
            {
                lineInput.text = 1.ToString();
            }
            line = int.Parse(lineInput.text);
            // Strips earlier red markup before splitting, so the tags do not end up inside the
            // proofreading text.
            string s = ImageManager._instance.TextField.text.Replace("<color=red>", string.Empty);
            ImageManager._instance.TextField.text = s.Replace("</color>", string.Empty);
            // A new group size invalidates the old position, so proofreading restarts at group 0
            // with only "next" enabled.
            proofreadingIndex = 0;
            proofreadingLastBtn.interactable = false;
            proofreadingNextBtn.interactable = true;
            //一张图片的识别结果
            List<string> picPos = content.Find(ImageManager._instance.selectImageItemIndex + "/Toggle").GetComponent<ClickImageDown>().picPosProofreading;
            // RemoveEmptyEntries drops blank lines, so text groups count only non-empty lines.
            string[] OCRResult = ImageManager._instance.TextField.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            // The small page image is the crop source, and the rectangles come from the selected
            // page's ClickImageDown.
            OnProofreading(ImageManager._instance.smallImage.sprite, picPos, OCRResult, proofreadingIndex, line);
        }));
       
        proofreadingCloseBtn = proofreadingPanel.transform.Find("bg/closeBtn").GetComponent<Button>();
        proofreadingCloseBtn.onClick.AddListener(() =>
        {
            // Closing re-enables the buttons locked while proofreading and removes the red marks
            // from the main text.
            ButtonManager.Instance().SetInteractableOnProofreadingOrSearchOrDelete(true);
            string s = ImageManager._instance.TextField.text.Replace("<color=red>", string.Empty);
            ImageManager._instance.TextField.text = s.Replace("</color>", string.Empty);
            proofreadingPanel.SetActive(false);
            // The group size is remembered for the next opening. OnClickProofreadingBtnDown reads
            // it with 1 as the default.
            PlayerPrefs.SetInt("proofreadingLine", int.Parse(lineInput.text));
            
        });
        proofreadingImage = proofreadingPanel.transform.Find("bg/Image_bg/Image").GetComponent<Image>();
        proofreadingInputField = proofreadingPanel.transform.Find("bg/InputField").GetComponent<InputField>();
        proofreadingReplaceBtn = proofreadingPanel.transform.Find("bg/replace").GetComponent<Button>();
        proofreadingReplaceBtn.onClick.AddListener(() =>
        {
            OnProofreadingReplaceBtnDown();
        });
        proofreadingLastBtn = proofreadingPanel.transform.Find("bg/last").GetComponent<Button>();
        proofreadingLastBtn.onClick.AddListener(() =>
        {
            string s = ImageManager._instance.TextField.text.Replace("<color=red>", string.Empty);
            ImageManager._instance.TextField.text = s.Replace("</color>", string.Empty);
            // No lower bound is checked here. The button disables itself on group 0 further down,
            // so it cannot be clicked again from there.
            proofreadingIndex--;
            proofreadingNextBtn.interactable = true;

            List<string> picPos = content.Find(ImageManager._instance.selectImageItemIndex+ "/Toggle").GetComponent<ClickImageDown>().picPosProofreading;

            //一张图片的识别结果
            string[] OCRResult = ImageManager._instance.TextField.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            UnityEngine.Debug.Log(OCRResult.Length);
            // Only redraws while the index still points at an existing group. Group count is
            // CeilToInt(rectangles / line).
            if (proofreadingIndex < UnityEngine.Mathf.CeilToInt((float)picPos.Count / line))
            {
                OnProofreading(ImageManager._instance.smallImage.sprite, picPos, OCRResult, proofreadingIndex, line);
            }
            // Disables "previous" on group 0 so the index cannot go below zero.
            if (proofreadingIndex - 1 < 0)
            {
                proofreadingLastBtn.interactable = false;
            }
        });
        proofreadingNextBtn = proofreadingPanel.transform.Find("bg/next").GetComponent<Button>();
        proofreadingNextBtn.onClick.AddListener(() =>
        {
            string s = ImageManager._instance.TextField.text.Replace("<color=red>", string.Empty);
            ImageManager._instance.TextField.text = s.Replace("</color>", string.Empty);
            // The next button disables itself on the last group further down, which keeps the
            // index within the group count.
            proofreadingIndex++;
            proofreadingLastBtn.interactable = true;

            List<string> picPos = content.Find(ImageManager._instance.selectImageItemIndex+"/Toggle").GetComponent<ClickImageDown>().picPosProofreading;

            //一张图片的识别结果
            string[] OCRResult = ImageManager._instance.TextField.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (proofreadingIndex < UnityEngine.Mathf.CeilToInt((float)picPos.Count / line))
            {
                OnProofreading(ImageManager._instance.smallImage.sprite, picPos, OCRResult, proofreadingIndex, line);
            }
            // Disables "next" once the shown group is the last one. For example, 3 groups disable
            // it at index 2.
            if (proofreadingIndex + 1 >= UnityEngine.Mathf.CeilToInt((float)picPos.Count / line))
            {
                proofreadingNextBtn.interactable = false;
            }
        });

        FindAndReplaceBtn = secondPage.transform.Find("Middle/RightPanel_NotChange/top/Find").GetComponent<Button>();
        FindAndReplaceBtn.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("SearchAndReplace");
            SearchAndReplace();
        });
        FindAndReplacePanel = secondPage.transform.Find("search").gameObject;
        FindAndReplacePanel.SetActive(false);
        FindAndReplacePanel_Close = FindAndReplacePanel.transform.Find("searchPanel/close").GetComponent<Button>();
        FindAndReplacePanel_Close.onClick.AddListener(() =>
        {
            ButtonManager.Instance().SetInteractableOnProofreadingOrSearchOrDelete(true);
            // Closing the search panel clears both input boxes and strips the red marks, so the
            // next search starts from plain text.
            FindAndReplacePanel.SetActive(false);
            InputReplace.text = string.Empty;
            InputFind.text = string.Empty;
            string s = ImageManager._instance.TextField.text;
            s = s.Replace("<color=red>", string.Empty);
            s = s.Replace("</color>", string.Empty);
            ImageManager._instance.TextField.text = s;
        });
        FindAndReplacePanel_FindAll = FindAndReplacePanel.transform.Find("searchPanel/findAll").GetComponent<Button>();
        FindAndReplacePanel_FindAll.onClick.AddListener(() =>
        {
            // Remembered so a later Replace replaces every occurrence rather than only one hit.
            findAll = true;
            string Find = InputFind.text;
            string textBox = ImageManager._instance.TextField.text;
            //查找框为空时按未找到处理
            if (Find != string.Empty && textBox.Contains(Find))
            {
                textBox = textBox.Replace("<color=red>", string.Empty);
                textBox = textBox.Replace("</color>", string.Empty);
                // Strips older markup first so tags are not nested, then wraps every hit in red.
                textBox = textBox.Replace(Find, "<color=red>" + Find + "</color>");
                ImageManager._instance.TextField.text = textBox;
            }
            else
            {
                FindFinishToastText.text = "未找到指定文本";
                ShowToast(FindFinishToast);
            }
        });
        FindAndReplacePanel_FindNext = FindAndReplacePanel.transform.Find("searchPanel/findNext").GetComponent<Button>();
        FindAndReplacePanel_FindNext.onClick.AddListener(() =>
        {
            // Remembered so a later Replace handles only the single hit this button marks.
            findAll = false;
            string Find = InputFind.text;
            string textBoxOld = ImageManager._instance.TextField.text;
            // An empty search text goes to the not-found toast before any counting, which also
            // avoids dividing by a zero length below.
            if (Find == string.Empty || !textBoxOld.Contains(Find))
            {
                FindFinishToastText.text = "未找到指定文本";
                ShowToast(FindFinishToast);
            }
            else
            {
                textBoxOld = textBoxOld.Replace("<color=red>", string.Empty);
                textBoxOld = textBoxOld.Replace("</color>", string.Empty);
                string textBoxNew = textBoxOld.Replace(Find, string.Empty);
                // Counts occurrences from the length change after removing them all. For example,
                // "abcab" without "ab" shrinks by 4, and 4/2 is 2 hits.
                int count = (textBoxOld.Length - textBoxNew.Length) / Find.Length;//字符串个数
                UnityEngine.Debug.Log("一共有:" + count);
                // After the last hit a toast is shown and the counter returns to 0, so the next
                // click starts again from the first occurrence.
                if (findNextIndex >= count)
                {
                    UnityEngine.Debug.Log("查找结束");
                    FindFinishToastText.text = "已完成对文本的查找";
                    ShowToast(FindFinishToast);
                    findNextIndex = 0;
                }
                else
                {
                    // Positions are taken on the tag-free text, so Nextindex is valid for the
                    // string that gets written back with exactly one tagged hit.
                    Nextindex = GetIndex(textBoxOld, Find, findNextIndex);
                    UnityEngine.Debug.Log("第" + findNextIndex + "个所查找的元素索引：" + Nextindex);
                    textBoxOld = textBoxOld.Remove(Nextindex, Find.Length);
                    textBoxOld = textBoxOld.Insert(Nextindex, "<color=red>" + Find + "</color>");
                    ImageManager._instance.TextField.text = textBoxOld;
                    findNextIndex++;
                }
            }
            
        });
        FindAndReplacePanel_Replace = FindAndReplacePanel.transform.Find("searchPanel/replace").GetComponent<Button>();
        FindAndReplacePanel_Replace.onClick.AddListener(() =>
        {
            // findAll chooses between replacing every occurrence and replacing only the single hit
            // marked by "find next".
            if (findAll)
            {
                string Find = InputFind.text;
                string textBoxAll = ImageManager._instance.TextField.text;
                textBoxAll = textBoxAll.Replace("<color=red>", string.Empty);
                textBoxAll = textBoxAll.Replace("</color>", string.Empty);
                // An empty search text leaves the text as it is, apart from the stripped marks,
                // because String.Replace does not accept an empty old value.
                string str = Find == string.Empty ? textBoxAll : textBoxAll.Replace(Find, InputReplace.text);
                ImageManager._instance.TextField.text = str;
            }
            else
            {
                string textBoxNext = ImageManager._instance.TextField.text;
                // With no red tag in the field there is no marked hit, so Replace does nothing.
                if (textBoxNext.Contains("<color=red>"))
                {
                    // Relies on the field still holding exactly one tagged hit placed at Nextindex
                    // by "find next". The removed span is the tag pair plus the search text.
                    textBoxNext = textBoxNext.Remove(Nextindex, ("<color=red>" + InputFind.text + "</color>").Length);
                    textBoxNext = textBoxNext.Insert(Nextindex, InputReplace.text);
                    ImageManager._instance.TextField.text = textBoxNext;
                    // If the replacement no longer contains the search text, there is one hit
                    // fewer, so the counter steps back to stay on the next original hit.
                    if (!InputReplace.text.Contains(InputFind.text))
                    {
                        findNextIndex--;
                    }
                }
            }
        });

        // The find and replace inputs are looked up here, after the handlers above that read them;
        // those handlers only run on clicks that come later.
        InputFind = FindAndReplacePanel.transform.Find("searchPanel/InputFind").GetComponent<InputField>();
        InputReplace = FindAndReplacePanel.transform.Find("searchPanel/InputReplace").GetComponent<InputField>();

        FindFinishToast = UIRoot.transform.Find("Panel/FindFinishToast").gameObject;
        FindFinishToast.SetActive(false);
        FindFinishToastText = FindFinishToast.transform.Find("msg").GetComponent<Text>();
        FindFinishToastText.text = string.Empty;
        FindFinishOK = FindFinishToast.transform.Find("sure").GetComponent<Button>();
        FindFinishOK.onClick.AddListener(() =>
        {
            HideToast(FindFinishToast);
        });

        RevokeBtn = secondPage.transform.Find("Middle/RightPanel_NotChange/top/revoke").GetComponent<Button>();
        // Undo and redo start disabled; RevokeBtnDown and ReStoreDown enable them as their stacks
        // fill.
        RevokeBtn.interactable = false;
        RevokeBtn.onClick.AddListener(RevokeBtnDown);

        RestoreBtn = secondPage.transform.Find("Middle/RightPanel_NotChange/top/restore").GetComponent<Button>();
        RestoreBtn.interactable = false;
        RestoreBtn.onClick.AddListener(ReStoreDown);

        lastPage = secondPage.transform.Find("Middle/Tools_left/lastPage").GetComponent<Button>();
        lastPage.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("LastPage");
            // lastPage and nextPage disable each other, so only one direction is offered at a
            // time.
            lastPage.interactable = false;
            nextPage.interactable = true;
            int lastIndex = ImageManager._instance.lastPageIndex;
            if (ImageManager._instance.SelectPicNum != -1)
            {
                // Before jumping back, the page being left becomes the "next" target, so nextPage
                // can return to it.
                ImageManager._instance.nextPageIndex = ImageManager._instance.SelectPicNum;
            }
            UnityEngine.Debug.Log("上一操作页" + lastIndex);
            //执行点击操作
            content.transform.Find("Item_" + lastIndex + "/Toggle").GetComponent<Toggle>().isOn = true;
        });
        nextPage = secondPage.transform.Find("Middle/Tools_left/nextPage").GetComponent<Button>();
        nextPage.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("NextPage");
            lastPage.interactable = true;
            nextPage.interactable = false;

            // Goes to the page saved by the lastPage handler. Turning its toggle on selects that
            // page.
            int nextIndex = ImageManager._instance.nextPageIndex;
            UnityEngine.Debug.Log("下一操作页" + nextIndex);
            //执行点击操作
            content.transform.Find("Item_" + nextIndex + "/Toggle").GetComponent<Toggle>().isOn = true;
        });

        // content is assigned here, although the arrow and page handlers above already use it;
        // they only run on later clicks.
        content = secondPage.transform.Find("Middle/LeftPanel/Scroll View/Viewport/Content").GetComponent<RectTransform>();
        // content's parent's parent is the Scroll View, which holds the vertical scrollbar the
        // arrow handlers move.
        ImageItemBar = content.parent.parent.transform.Find("Scrollbar Vertical").GetComponent<Scrollbar>();


        pageAndDeleteText = secondPage.transform.Find("Middle/LeftPanel/title/titleText").GetComponent<Text>();
        pageAndDeleteText.text = "页面";
        deleteCloseBtn = secondPage.transform.Find("Middle/LeftPanel/title/deleteCloseBtn").GetComponent<Button>();
        deleteCloseBtn.gameObject.SetActive(false);
        deleteBtn = secondPage.transform.Find("Middle/Tools_left/Delete").GetComponent<Button>();

        PagePanel = secondPage.transform.Find("Middle/PagePanel/pagePanel").gameObject;
        PagePanel.SetActive(true);

        DeletePanel = secondPage.transform.Find("Middle/PagePanel/deletePanel").gameObject;
        DeletePanel.SetActive(false);

        deleteBtn.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("Delete");
            // Delete only enters delete mode; pages are removed when the confirm button calls
            // SureToDelete.
            Delete();
        });

        delect_allSelect = DeletePanel.transform.Find("Image/allSelect").GetComponent<Button>();
        delect_allSelect.onClick.AddListener(() =>
        {
            // In delete mode the toggles have no ToggleGroup, so all of them can be on at once.
            foreach (Transform item in content)
            {
                item.Find("Toggle").GetComponent<Toggle>().isOn = true;
            }
        });
        delete_SureBtn = DeletePanel.transform.Find("Image/delete").GetComponent<Button>();
        delete_SureBtn_Text = delete_SureBtn.GetComponent<Text>();
        delete_SureBtn_Text.text = "确定";
        delete_SureBtn.onClick.AddListener(() =>
        {
            // Confirm does nothing when no page is marked, so delete mode stays open.
            if (itemToDelete.Count > 0)
            {
                SureToDelete();
            }
        });

        // Leaves delete mode. Toggles rejoin the group and the previously selected page is
        // reselected.
        deleteCloseBtn.onClick.AddListener(() =>
        {
            UnityEngine.Debug.Log("关闭");
            ButtonManager.Instance().SetInteractableOnProofreadingOrSearchOrDelete(true);
            pageAndDeleteText.text = "页面";
            deleteCloseBtn.gameObject.SetActive(false);
            deleteToast.SetActive(false);
            itemToDelete.Clear();
            foreach (Transform item in content.transform)   //恢复选中项
            {
                Toggle toggle = item.Find("Toggle").GetComponent<Toggle>();
                // Each toggle is turned off before it rejoins the group, so the group never holds
                // two toggles that are on.
                if (toggle.isOn)
                {
                    toggle.isOn = false;
                }
                // Rejoining the ToggleGroup restores single selection.
                toggle.group = content.GetComponent<ToggleGroup>();//重新选中当前组

                item.Find("Toggle/delete_select").gameObject.SetActive(false);
                item.Find("Toggle/delete_bg").gameObject.SetActive(false);
            }
            ToDelete = false;
            if (ImageManager._instance.selectImageItemIndex != string.Empty)
            {
                // The page that was selected before delete mode is selected again by name.
                content.transform.Find(ImageManager._instance.selectImageItemIndex).Find("Toggle").GetComponent<Toggle>().isOn = true;
            }
            itemToDelete.Clear();
            PagePanel.SetActive(true);
            DeletePanel.SetActive(false);
        });

        deleteToast = UIRoot.transform.Find("Panel/MainPage/DeleteToast").gameObject;
        deleteToast.SetActive(false);
        RotateBtn_Left = secondPage.transform.Find("Middle/Tools_left/RotateLeft").GetComponent<Button>();
        RotateBtn_Left.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("LeftRotate");
            ImageRotate(false);
        });
        RotateBtn_Right = secondPage.transform.Find("Middle/Tools_left/RotateRight").GetComponent<Button>();
        RotateBtn_Right.onClick.AddListener(() =>
        {
            LoadManager._instance.AddBuryingPoint("RightRotate");
            ImageRotate(true);
        });

        PreviewBtn = secondPage.transform.Find("Tools/Preview").GetComponent<Button>();
        PreviewBtn.onClick.AddListener(() =>
        {
            // Opens the preview with the current page image, the same text rendered through
            // TEXDraw, and sizes copied from the main view.
            PreviewPanel.SetActive(true);
            PreviewLeft_Image.sprite = ImageManager._instance.smallImage.sprite;
            // The preview image keeps its displayed size, capped at 815x1154.
            PreviewLeft_Image.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Clamp(ImageManager._instance.smallImage.GetComponent<RectTransform>().sizeDelta.x, 0, 815), Mathf.Clamp(ImageManager._instance.smallImage.GetComponent<RectTransform>().sizeDelta.y, 0, 1154));//容器大小
            // The TEXDraw text and its parent take the sizes of the main text field and its
            // parent, so line positions match the editor layout.
            PreviewRight_Text.text = ImageManager._instance.TextField.text;
            PreviewRight_TextRect.sizeDelta = ImageManager._instance.TextField.GetComponent<RectTransform>().sizeDelta;
            PreviewRight_TextRect.parent.GetComponent<RectTransform>().sizeDelta = ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta;
            Result item = ImageManager._instance.OCRIdentifyEditDic[ImageManager._instance.SelectPicNum];

            // Pictures are added only when the page has any. Each gets a new object anchored
            // top-left under the preview text and is queued for removal when the preview closes.
            if (ImageManager._instance.subPicCount > 0)
            {
                for (int i = 0; i < ImageManager._instance.subTexture.Length; i++)
                {
                    GameObject subImage = new GameObject();
                    subImage.AddComponent<RectTransform>();
                    subImage.AddComponent<Image>();
                    subImage.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
                    subImage.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
                    subImage.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
                    // Setting transform.parent here keeps the world position, and the
                    // anchoredPosition3D set below then places the object in the text's own space.
                    subImage.transform.parent = PreviewRight_TextRect.transform;
                    if (ImageManager._instance.isPDF)
                    {
                        // Embedded pictures are placed at their stored x, with their row times the
                        // line height. PDF pages use 1/3 size and 30 px rows, other images 1/1.25
                        // size and 31 px rows.
                        subImage.GetComponent<RectTransform>().sizeDelta = new Vector2(ImageManager._instance.subTexture[i].width / 3.0f, ImageManager._instance.subTexture[i].height / 3.0f);
                        subImage.GetComponent<RectTransform>().localScale = Vector3.one;
                        subImage.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(ImageManager._instance.PicRealPos_X[i], -ImageManager._instance.PicRealIndex[i] * 30, 0);
                        subImage.GetComponent<Image>().sprite = Sprite.Create(ImageManager._instance.subTexture[i], new Rect(0, 0, ImageManager._instance.subTexture[i].width, ImageManager._instance.subTexture[i].height), new Vector2(0.5f, 1));
                    }
                    else
                    {
                        subImage.GetComponent<RectTransform>().sizeDelta = new Vector2(ImageManager._instance.subTexture[i].width / 1.25f, ImageManager._instance.subTexture[i].height / 1.25f);
                        subImage.GetComponent<RectTransform>().localScale = Vector3.one;
                        subImage.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(ImageManager._instance.PicRealPos_X[i], -ImageManager._instance.PicRealIndex[i] * 31, 0);
                        subImage.GetComponent<Image>().sprite = Sprite.Create(ImageManager._instance.subTexture[i], new Rect(0, 0, ImageManager._instance.subTexture[i].width, ImageManager._instance.subTexture[i].height), new Vector2(0.5f, 1));
                    }
                    PreviewRight_Images.Enqueue(subImage);
                }
            }
        });
        // PreviewPanel and its parts are resolved after the handler that uses them; the handler
        // only runs on a later click.
        PreviewPanel = secondPage.transform.Find("PreviewPanel").gameObject;
        PreviewPanel.SetActive(false);
        PreviewLeft_Image = PreviewPanel.transform.Find("bg/left/Image").GetComponent<Image>();
        PreviewRight_Text = PreviewPanel.transform.Find("bg/right/Scroll View/Viewport/Content/TEXDraw").GetComponent<TexDrawLib.ITEXDraw>();
        PreviewRight_TextRect = PreviewPanel.transform.Find("bg/right/Scroll View/Viewport/Content/TEXDraw").GetComponent<RectTransform>();
        PreviewPanel_CloseBtn = PreviewPanel.transform.Find("bg/CloseBtn").GetComponent<Button>();
        PreviewPanel_CloseBtn.onClick.AddListener(() =>
        {

            // Removes the picture objects created for the preview so they do not pile up across
            // openings.
            while (PreviewRight_Images.Count > 0)
            {
                GameObject go = PreviewRight_Images.Dequeue();
                Destroy(go);
            }
            PreviewPanel.SetActive(false);
        });

        saveBtn = secondPage.transform.Find("Tools/Save").GetComponent<Button>();
        // The toolbar save button calls the same SaveFile as the menu entry and Ctrl+S in Update.
        saveBtn.onClick.AddListener(SaveFile);
    }

    /// <summary>
    /// Sets the singleton before Init, because handlers and other managers reach this class through
    /// _instance.
    /// </summary>
    void Awake()
    {
        _instance = this;
        Init();
    }

    void Start()
    {
        // Runs in Start, after every Awake, so the dialog owner is whichever window is in front at
        // that moment.
        InitSaveFileName();
    }

    private void GetImageFromWX()
    {
        // The coroutine is started on this component, so StopAllCoroutines in the stop handler
        // also stops it.
        StartCoroutine(LoadManager._instance.DownLoadWXList());
    }

    /// <summary>
    /// 图片旋转左右90度
    /// </summary>
    /// <param name="ToRight"></param>
    /// <param name="imageName"></param>
    public void ImageRotate(bool ToRight, string imageName = "")
    {
        // An empty name means the selected page, so callers can pass a name to rotate a different
        // thumbnail.
        if (imageName == string.Empty)
        {
            imageName = ImageManager._instance.selectImageItemIndex;
        }

        // SelectPicNum is -1 when no page is selected. Rotation is then skipped even if a name was
        // passed.
        if (ImageManager._instance.SelectPicNum != -1)
        {
            GameObject item = content.transform.Find(imageName).Find("Toggle/Image").gameObject;
            Sprite sprite = item.GetComponent<Image>().sprite;
            // SpriteRotate returns a new sprite, which replaces the old one on the thumbnail
            // image.
            Sprite newSprite = FileManager.Instance().SpriteRotate(sprite, item.GetComponent<RectTransform>(), ToRight);
            item.GetComponent<Image>().sprite = newSprite;
            ClickImageDown img = content.transform.Find(imageName).Find("Toggle").GetComponent<ClickImageDown>();

            if (ToRight)
            {
                // imageRotate cycles through 0..3. A right turn adds one and wraps 3 to 0, and a
                // left turn subtracts one and wraps 0 to 3. For example, two left turns from 1
                // give 0 and then 3.
                int index = (int)img.imageRotate;
                if (index < 3)
                {
                    index++;
                }
                else if (index == 3)
                {
                    index = 0;
                }
                img.imageRotate = (ImageRotateEnum)index;
            }
            else
            {
                int index = (int)img.imageRotate;
                if (index > 0)
                {
                    index--;
                }
                else if (index == 0)
                {
                    index = 3;
                }
                img.imageRotate = (ImageRotateEnum)index;
            }
            // ToShow runs after the new orientation is stored, so it uses the updated value.
            img.ToShow();
            Debug.Log("------");
        }
    }

    /// <summary>
    /// Re-runs recognition on the selected page. It clears undo history, the displayed text, the
    /// cached folder and the export record, then starts OCR again. If no run is in progress a 1/1
    /// progress bar is shown; otherwise only the overlay is shown and StopButOCR is set.
    /// </summary>
    private void ReRecognize()
    {
        // Set first and never cleared in this class.
        toReRecognize = true;
        OCRWrongPanel.SetActive(false);
        ImageManager._instance.RevokeStack.Clear();
        ImageManager._instance.ReStoreStack.Clear();
        // Both page-history indexes go to -1, which forgets the pair the lastPage and nextPage
        // buttons jump between.
        ImageManager._instance.lastPageIndex = -1;
        ImageManager._instance.nextPageIndex = -1;
        lastStr = string.Empty;
        ButtonManager.Instance().Setinteractable(editList_RestoreBtn, false);
        ButtonManager.Instance().Setinteractable(editList_RevokeBtn, false);
        RevokeBtn.interactable = false;
        RestoreBtn.interactable = false;
        ImageManager._instance.ImageToTextFinish = false;
        ImageManager._instance.TextField.text = string.Empty;
        // The objects queued in fileImages belong to the old result, so they are destroyed before
        // a new recognition builds new ones.
        while (ImageManager._instance.fileImages.Count > 0)
        {
            GameObject file = ImageManager._instance.fileImages.Dequeue();
            Destroy(file);
        }
        ClickImageDown img = content.transform.Find(ImageManager._instance.selectImageItemIndex).Find("Toggle").GetComponent<ClickImageDown>();

        // Page data is stored under persistentDataPath/Item<id>, and the export record under
        // PutOut/Item<id>.txt. Deleting both makes the new recognition start with nothing cached.
        DirectoryInfo folder = new DirectoryInfo(Application.persistentDataPath + "/Item" + img.id);
        if (folder.Exists)
        {
            UpdateManager._instance.deleteDirs(folder);
        }

        FileInfo putOutFile = new FileInfo(Application.persistentDataPath + "/PutOut/Item" + img.id + ".txt");
        if (putOutFile.Exists)
        {
            putOutFile.Delete();
        }

        img.mark.SetActive(true);
        img.DrawData_Reset();
        if (!slider.activeInHierarchy)
        {
            UnityEngine.Debug.Log("识别jindu出现=====");
            Debug.LogError("去重新识别");
            stopOrContinueRecognizeText.text = "暂停";
            stopRecognizeFile = false;
            slider.SetActive(true);
            // The bar starts at a random 0.4..0.8 value; it shows that work has started, not
            // measured progress.
            sliderValue.value = UnityEngine.Random.Range(0.4f, 0.8f);
            FirstPageManager._instance.hasIdentifyCount = 0;
            FirstPageManager._instance.hasIdentifyItem.Clear();
            // The counters describe a run of a single page, so the label reads "1/1".
            FirstPageManager._instance.toIdentifyCount = 1;
            sliderValuePage.text = "1/1";
        }
        else
        {
            Debug.LogError("暂停识别->去重新识别");
            ImageManager._instance.StopButOCR = true;
            OCRProgressPanel.SetActive(true);
            OCRProgressPanel.transform.Find("drawLoad").gameObject.SetActive(true);
        }
        FirstPageManager._instance.NotClickToOCR = true;
        ButtonManager.Instance().SetinteractableInOCRProgress(false);
        // The page is selected first, and then ToOCR starts recognition on it.
        img.GetComponent<ClickImageDown>().OnClickImageDown(true);
        img.GetComponent<ClickImageDown>().ToOCR();
    }

    private void OnFormulaRecognizeInside()
    {
        // Restores the right panel to its normal width before the capture starts.
        OnRetractBtnDown();
        LoadManager._instance.AddBuryingPoint("Formula recognition");
        // The formula tutorial appears once; its close button then starts the in-window capture.
        toTutorial = PlayerPrefs.GetInt("hasTutorial", 0);
        if (toTutorial == 0)
        {
            PlayerPrefs.SetInt("hasTutorial", 1);
            // Set before the tutorial starts, because the tutorial's close button reads this flag
            // to choose the in-window capture.
            ToFormulaRecognizeInside = true;
            StartCoroutine(ToTutorial_formula());
        }
        else
        {
            if (InterceptKeys.GetQuickKeyDown == false)
            {
                InterceptKeys.GetQuickKeyDown = true;
                ToFormulaRecognizeInside = true;
                // Both the capture parent and CapturePanel are shown for in-window capture; the
                // desktop path only shows the parent.
                CapturePanel.transform.parent.gameObject.SetActive(true);
                CapturePanel.SetActive(true);

            }
        }
    }
    public void OnFormulaRecognizeOutside()
    {
        // Uses the same "hasTutorial" preference as the in-window path, so whichever path runs
        // first plays the tutorial.
        toTutorial = PlayerPrefs.GetInt("hasTutorial", 0);
        UnityEngine.Debug.Log("演示吗？" + toTutorial);
        if (toTutorial == 0)
        {
            PlayerPrefs.SetInt("hasTutorial", 1);
            StartCoroutine(ToTutorial_formula());
        }
        else
        {
            UnityEngine.Debug.Log(InterceptKeys.GetQuickKeyDown);
            if (InterceptKeys.GetQuickKeyDown == false)
            {
                UnityEngine.Debug.Log(InterceptKeys.GetQuickKeyDown);
                InterceptKeys.GetQuickKeyDown = true;
                LayoutManager._instance.HideTaskBar();
                ToFormulaRecognizeOutside = true;
                CapturePanel.transform.parent.gameObject.SetActive(true);
            }
        }
    }

    void DrawFieldBtnDown()
    {
        // Restores the right panel's width first, as formula capture does.
        OnRetractBtnDown();
        // The draw tutorial appears only once; the flag starts at 1 and is set to 0 on first use.
        int toTutorial = PlayerPrefs.GetInt("firstToDraw", 1);
        if (toTutorial == 1)
        {
            PlayerPrefs.SetInt("firstToDraw", 0);
            drawTutorialPanel.SetActive(true);
            StartCoroutine(ToTutorial_Draw());
        }
        else
        {
            ToDraw();
        }
    }

    /// <summary>
    /// Enters area drawing. Undo history and the displayed text are cleared because the next
    /// recognition replaces them. If recognition is paused, the stop button is locked until the
    /// draw panel closes.
    /// </summary>
    void ToDraw()
    {
        // _instance.slider and _instance.stopRecognizeFile are this object's own fields, read
        // through the singleton.
        if (_instance.slider.activeInHierarchy && _instance.stopRecognizeFile)
        {
            Debug.LogError("暂停识别->去绘制区域");
            ImageManager._instance.StopButOCR = true;
            stopRecognizeBtn.interactable = false;
        }
        LoadManager._instance.AddBuryingPoint("DrawingArea");
        ButtonManager.Instance().SetInteractableOnDraw(false);
        toDraw = true;
        // Undo history is emptied and both undo and redo are disabled, because the coming result
        // replaces the text.
        ImageManager._instance.RevokeStack.Clear();
        ImageManager._instance.ReStoreStack.Clear();
        lastStr = string.Empty;
        ButtonManager.Instance().Setinteractable(editList_RestoreBtn, false);
        ButtonManager.Instance().Setinteractable(editList_RevokeBtn, false);
        RevokeBtn.interactable = false;
        RestoreBtn.interactable = false;
        ImageManager._instance.ImageToTextFinish = false;
        // Hiding the tutorial panel ends ToTutorial_Draw, which loops only while that panel is
        // active.
        drawTutorialPanel.SetActive(false);
        drawToast.SetActive(true);
        drawPanel.SetActive(true);
        ImageManager._instance.TextField.text = string.Empty;
        while (ImageManager._instance.fileImages.Count > 0)
        {
            GameObject file = ImageManager._instance.fileImages.Dequeue();
            Destroy(file);
        }
        // Resets the selected page's stored draw data so the new area starts from nothing.
        content.Find(ImageManager._instance.selectImageItemIndex + "/Toggle").GetComponent<ClickImageDown>().DrawData_Reset();
    }
    /// <summary>
    /// Opens line-by-line proofreading for the selected page. It needs stored line rectangles
    /// (picPosProofreading); with none it only writes a log line.
    /// </summary>
    void OnClickProofreadingBtnDown()
    {
        //拆结果
        List<string> picPos = content.Find(ImageManager._instance.selectImageItemIndex + "/Toggle").GetComponent<ClickImageDown>().picPosProofreading;
        if (picPos.Count > 0)
        {
            ButtonManager.Instance().SetInteractableOnProofreadingOrSearchOrDelete(false);
            // Opening always starts at group 0 with "previous" disabled.
            proofreadingIndex = 0;
            proofreadingLastBtn.interactable = false;
            proofreadingNextBtn.interactable = true;
            LoadManager._instance.AddBuryingPoint("proofreading");
            proofreadingPanel.SetActive(true);
            // The group size is read from the preference that the close handler stores, with 1 as
            // the default.
            line = PlayerPrefs.GetInt("proofreadingLine", 1);
            // Setting lineInput.text fires its onValueChanged handler, which already resets the
            // index and calls OnProofreading. The else branch calls it directly only when the
            // value does not change, so the group is not shown twice.
            if (lineInput.text != line.ToString())
            {
                lineInput.text = line.ToString();
            }
            else
            {
                string[] OCRResult = ImageManager._instance.TextField.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                OnProofreading(ImageManager._instance.smallImage.sprite, picPos, OCRResult, proofreadingIndex, line);
            }
        }
        else
        {
            // No rectangles means nothing to crop, so only a log line is written and the panel
            // stays closed.
            CommonData.WriteIntoTxt("逐行校对数据有问题");
        }
    }
    /// <summary>
    /// Shows proofreading group number index. It crops the bounding box of that group's line
    /// rectangles out of the page image, puts that group's text in the input box, and marks the
    /// same text in red in the main text field. picPos entries are "x1,y1,x2,y2"-style comma lists;
    /// lines are grouped `line` at a time.
    /// </summary>
    void OnProofreading(Sprite sourceSprite, List<string> picPos, string[] content, int index, int line = 1)
    {
        UnityEngine.Debug.Log("当前处理：" + index);

        char[] charSplit = { ',' };
        // One slot per group. For example, 7 rectangles with line 3 give CeilToInt(7/3) = 3
        // groups.
        string[] picPosWithNumArray = new string[Mathf.CeilToInt((float)picPos.Count / line)];


        // The remainder tells whether the last group is short. With 7 and 3 it is 1, so groups 0
        // and 1 take 3 rectangles each and group 2 takes the last one.
        int picPosRemainder = picPos.Count % line;
        if (picPosRemainder == 0)
        {
            for (int i = 0; i < picPosWithNumArray.Length; i++)
            {
                for (int l = 0; l < line; l++)
                {
                    // In this branch every group is full, so i * line + l stays below
                    // picPos.Count.
                    picPosWithNumArray[i] += picPos[i * line + l] + ",";
                }
            }
        }
        else
        {
            // Every group except the last is full here; the loop below fills the last one.
            for (int i = 0; i < picPosWithNumArray.Length - 1; i++)
            {
                for (int l = 0; l < line; l++)
                {
                    picPosWithNumArray[i] += picPos[i * line + l] + ",";
                }
            }
            // Fills the short final group from the tail of picPos: i runs picPosRemainder..1, so it
            // takes picPos[Count-picPosRemainder] up to picPos[Count-1] in order.
            for (int i = picPosRemainder; i > 0; i--)
            {
                picPosWithNumArray[picPosWithNumArray.Length - 1] += picPos[picPos.Count - i] + ",";
            }
        }

        // picPosWithNumArray[index] must exist, so index has to be below the group count. The
        // navigation handlers check this before calling.
        UnityEngine.Debug.Log("当前处理" + picPosWithNumArray[index]);
        // Each rectangle adds four numbers, so numArray.Length is 4 times the number of rectangles
        // in this group.
        string[] numArray = picPosWithNumArray[index].Split(charSplit, System.StringSplitOptions.RemoveEmptyEntries);

        // Seeds the bounding box with the first rectangle. The loop below then widens it: min of
        // x1 and y1, max of x2 and y2.
        int[] picPosWithNumInteger = new int[4];
        for (int i = 0; i < 4; i++)
        {
            picPosWithNumInteger[i] = int.Parse(numArray[i]);
        }
        int numCount = numArray.Length / 4;
        // Rectangle 0 is also the seed, so on the first pass it is compared with itself and
        // nothing changes.
        for (int i = 0; i < numCount; i++)
        {
            if (int.Parse(numArray[4 * i]) < picPosWithNumInteger[0])
            {
                picPosWithNumInteger[0] = int.Parse(numArray[4 * i]);
            }
            if (int.Parse(numArray[4 * i + 1]) < picPosWithNumInteger[1])
            {
                picPosWithNumInteger[1] = int.Parse(numArray[4 * i + 1]);
            }
            if (int.Parse(numArray[4 * i + 2]) > picPosWithNumInteger[2])
            {
                picPosWithNumInteger[2] = int.Parse(numArray[4 * i + 2]);
            }
            if (int.Parse(numArray[4 * i + 3]) > picPosWithNumInteger[3])
            {
                picPosWithNumInteger[3] = int.Parse(numArray[4 * i + 3]);
            }
        }
        // Clamps each edge to the source texture so GetPixels stays inside the image, even when a
        // stored rectangle runs past the border.
        picPosWithNumInteger[0] = Mathf.Clamp(picPosWithNumInteger[0], 0, sourceSprite.texture.width);
        picPosWithNumInteger[1] = Mathf.Clamp(picPosWithNumInteger[1], 0, sourceSprite.texture.height);
        picPosWithNumInteger[2] = Mathf.Clamp(picPosWithNumInteger[2], 0, sourceSprite.texture.width);
        picPosWithNumInteger[3] = Mathf.Clamp(picPosWithNumInteger[3], 0, sourceSprite.texture.height);
        // If clamping collapses an edge pair to equal values, the width or height becomes zero. A
        // texture of that size cannot be created.
        Texture2D t = new Texture2D((picPosWithNumInteger[2] - picPosWithNumInteger[0]), (picPosWithNumInteger[3] - picPosWithNumInteger[1]));
        // The rectangles use a top-left origin while Texture2D rows start at the bottom, hence
        // height - y2 as the start row. For example, with a page height of 1000 and y from 100 to
        // 150, it reads rows 850..899.
        Color[] colors = sourceSprite.texture.GetPixels(picPosWithNumInteger[0], sourceSprite.texture.height - picPosWithNumInteger[3], picPosWithNumInteger[2] - picPosWithNumInteger[0], picPosWithNumInteger[3] - picPosWithNumInteger[1]);
        // SetPixels needs exactly width × height colours, and GetPixels above returns a block of
        // that size.
        t.SetPixels(colors);
        // Apply uploads the pixels, so the sprite created below shows the crop.
        t.Apply();

        float width = t.width;
        float height = t.height;
        // Fits the crop into at most 624x118 while keeping the aspect ratio. A 1248x118 crop
        // (scale 10.57) shows as 624 by about 59; a 50x200 crop shows as 29.5x118.
        float scale = width / height;
        if (scale >= 1)
        {
            float sizeX = Mathf.Clamp(t.width, 0, 624);
            proofreadingImage.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeX, Mathf.Clamp(sizeX / scale, 0, 118));
        }
        else
        {
            float sizeX = Mathf.Clamp(t.height, 0, 118);
            proofreadingImage.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeX * scale, sizeX);
        }
        // Pivot (0.5, 1) anchors the crop at its top centre.
        proofreadingImage.GetComponent<Image>().sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 1));


        //拼文字
        string[] picPosWithContent = new string[Mathf.CeilToInt((float)content.Length / line)];

        int contentRemainder = content.Length % line;
        if (contentRemainder == 0)
        {
            for (int i = 0; i < picPosWithContent.Length; i++)
            {
                for (int l = 0; l < line; l++)
                {
                    picPosWithContent[i] += content[i * line + l] + "\n";
                }
                // Cuts the trailing "\n" so the group text can be searched for inside the field.
                picPosWithContent[i] = picPosWithContent[i].Substring(0, picPosWithContent[i].Length - 1);
            }
        }
        else
        {
            for (int i = 0; i < picPosWithContent.Length - 1; i++)
            {
                for (int l = 0; l < line; l++)
                {
                    picPosWithContent[i] += content[i * line + l] + "\n";
                }
                picPosWithContent[i] = picPosWithContent[i].Substring(0, picPosWithContent[i].Length - 1);
            }
            for (int i = contentRemainder; i > 0; i--)
            {
                // The last text group takes the final contentRemainder lines in order, as the tail
                // loop for rectangles does.
                picPosWithContent[picPosWithContent.Length - 1] += content[content.Length - i] + "\n";
            }
            picPosWithContent[picPosWithContent.Length - 1] = picPosWithContent[picPosWithContent.Length - 1].Substring(0, picPosWithContent[picPosWithContent.Length - 1].Length - 1);
        }

            
        

        // If the text has fewer lines than there are rectangle groups, the index can run past the
        // text groups. The box is then just cleared.
        if (picPosWithContent.Length > index)
        {
            proofreadingInputField.text = picPosWithContent[index];

            int sameWordLength = 0;
            string contentsWithLine = string.Empty;
            // Joins groups 0..index, each followed by "\n", so only occurrences up to the current
            // group are counted.
            for (int i = 0; i < index + 1; i++)
            {
                contentsWithLine += picPosWithContent[i] + "\n";
            }
            UnityEngine.Debug.Log("原文本：" + contentsWithLine);
            // Splitting the lines up to this group on the group's text gives one part more than
            // it occurs there; sameWordLength is how often it occurs before this group.
            string[] groupSplit = new string[] { picPosWithContent[index] };
            string[] sameStr = contentsWithLine.Split(groupSplit, System.StringSplitOptions.None);
            for (int j = 0; j < sameStr.Length; j++)
            {
                UnityEngine.Debug.Log(sameStr[j]);
            }
            // Example: groups "a", "b", "a" with index 2 give "a\nb\na\n". Splitting that on "a"
            // gives three parts, and 3 - 2 = 1, so the second occurrence of "a" is marked.
            sameWordLength = sameStr.Length - 2;
            UnityEngine.Debug.Log("相同文本个数:" + sameWordLength);

            string newStr = ImageManager._instance.TextField.text;
            // With multi-line groups the needle contains single "\n" joins. Blank lines in the
            // field are collapsed first so the group text can still be found as one substring.
            if (line != 1)
            {
                while(newStr.Contains("\n\n"))
                {
                    newStr = newStr.Replace("\n\n", "\n");
                }
            }

            // Picks occurrence number sameWordLength of the group text, so that a repeated group
            // text maps to one particular hit.
            int markIndex = GetIndex(newStr, picPosWithContent[index], sameWordLength);
            // markIndex is the start of the chosen hit in newStr. The hit is replaced by the same
            // text in red tags, and newStr, with blank lines collapsed when groups span lines, is
            // written back to the field.
            string newOCRResult = newStr.Remove(markIndex, picPosWithContent[index].Length);
            newOCRResult = newOCRResult.Insert(markIndex, "<color=red>" + picPosWithContent[index] + "</color>");
            ImageManager._instance.TextField.text = newOCRResult;
        }
        else
        {
            // No text group at this index, so the edit box is cleared and nothing in the field is
            // marked.
            proofreadingInputField.text = string.Empty;
        }
        
    }
    /// <summary>
    /// Replaces the current group's text in the field with the edited text from the proofreading
    /// box, wrapped in red. Groups are rebuilt from the current field text with the same `line`
    /// rule used in OnProofreading.
    /// </summary>
    void OnProofreadingReplaceBtnDown()
    {
        // Splits like OnProofreading, dropping blank lines, so the group numbers match
        // proofreadingIndex.
        string[] OCRResult = ImageManager._instance.TextField.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        string[] picPosWithContent = new string[Mathf.CeilToInt((float)OCRResult.Length / line)];

        int contentRemainder = OCRResult.Length % line;
        if (contentRemainder == 0)
        {
            for (int i = 0; i < picPosWithContent.Length; i++)
            {
                for (int l = 0; l < line; l++)
                {
                    picPosWithContent[i] += OCRResult[i * line + l] + "\n";
                }
                picPosWithContent[i] = picPosWithContent[i].Substring(0, picPosWithContent[i].Length - 1);
                UnityEngine.Debug.Log(picPosWithContent[i]);
            }
        }
        else
        {
            for (int i = 0; i < picPosWithContent.Length - 1; i++)
            {
                for (int l = 0; l < line; l++)
                {
                    picPosWithContent[i] += OCRResult[i * line + l] + "\n";
                }
                picPosWithContent[i] = picPosWithContent[i].Substring(0, picPosWithContent[i].Length - 1);
            }
            for (int i = contentRemainder; i > 0; i--)
            {
                picPosWithContent[picPosWithContent.Length - 1] += OCRResult[OCRResult.Length - i] + "\n";
            }
            picPosWithContent[picPosWithContent.Length - 1] = picPosWithContent[picPosWithContent.Length - 1].Substring(0, picPosWithContent[picPosWithContent.Length - 1].Length - 1);
        }

        // The group text is taken from the field as OnProofreading marked it, red tags included,
        // so String.Replace changes only the current group. The new text keeps the red tags until
        // the next navigation strips them.
        ImageManager._instance.TextField.text = ImageManager._instance.TextField.text.Replace(picPosWithContent[proofreadingIndex], "<color=red>" + proofreadingInputField.text + "</color>");

    }

    void SearchAndReplace()
    {
        // Opening the search locks the other buttons and restarts Find Next at the first
        // occurrence.
        ButtonManager.Instance().SetInteractableOnProofreadingOrSearchOrDelete(false);
        findNextIndex = 0;
        Nextindex = 0;
        FindAndReplacePanel.SetActive(true);
    }

    /// <summary>
    /// Deletes every page named in itemToDelete ("Item_&lt;n&gt;"). That covers the GameObject, its
    /// cache folder, its export record and its place in the recognition queue and counters.
    /// Afterwards it picks a page to select.
    /// </summary>
    public void SureToDelete()
    {
        ButtonManager.Instance().SetInteractableOnProofreadingOrSearchOrDelete(true);
        pageAndDeleteText.text = "页面";
        deleteToast.SetActive(false);
        deleteCloseBtn.gameObject.SetActive(false);
        for (int i = 0; i < itemToDelete.Count; i++)
        {
            // GameObject.Find searches the whole scene by name and returns the first active object
            // with that name.
            GameObject item = GameObject.Find(itemToDelete[i]);
            // Detaches before Destroy, because Destroy takes effect at the end of the frame. This
            // way content.childCount and the later Find calls already leave the item out.
            item.transform.parent = null;
            Destroy(item);
            Debug.Log("销毁：" + item.name);

            //删除文件夹下的文件
            int deleteIndex = int.Parse(itemToDelete[i].Substring(itemToDelete[i].IndexOf("_") + 1));
            DirectoryInfo folder = new DirectoryInfo(Application.persistentDataPath + "/Item" + deleteIndex);
            if (folder.Exists)
            {
                UpdateManager._instance.deleteDirs(folder);
            }
            //删除导出缓存
            FileInfo putOutFile = new FileInfo(Application.persistentDataPath + "/PutOut/Item" + deleteIndex + ".txt");
            if (putOutFile.Exists)
            {
                putOutFile.Delete();
            }

            // Only pages already recognised count toward hasIdentifyCount, so that count goes down
            // only for those.
            if (FirstPageManager._instance.hasIdentifyItem.Contains(itemToDelete[i]))
            {
                FirstPageManager._instance.hasIdentifyItem.Remove(itemToDelete[i]);
                FirstPageManager._instance.hasIdentifyCount--; //数量减少
            }
            //将删除的从字典中掉
            FirstPageManager._instance.ToIdentifyItem = FileManager.Instance().RemoveItem(FirstPageManager._instance.ToIdentifyItem, itemToDelete[i]);
            if (slider.activeInHierarchy)
            {
                if (FirstPageManager._instance.ToIdentifyItem.Count > 0)
                {
                    //重计数
                    FirstPageManager._instance.toIdentifyCount = FirstPageManager._instance.ToIdentifyItem.Count + FirstPageManager._instance.hasIdentifyCount;
                    sliderValuePage.text = FirstPageManager._instance.hasIdentifyCount + "/" + FirstPageManager._instance.toIdentifyCount;
                    Debug.Log(sliderValuePage.text);
                }
                else
                {
                    // With nothing left to recognise, the progress bar is hidden and the buttons
                    // are restored.
                    slider.SetActive(false);
                    FirstPageManager._instance.NotClickToOCR = false;
                    ButtonManager.Instance().SetInteractableOnDeleteAll();
                    _instance.slider.SetActive(false);
                }
            }
            float sizeDeltaY = content.rect.y;
            // Shrinks the list content by one item height for every deleted page.
            content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, Mathf.Abs(sizeDeltaY) - FirstPageManager._instance.imageItemHeight);
        }
        PagePanel.SetActive(true);
        DeletePanel.SetActive(false);
        foreach (Transform item in content.transform)
        {
            // Toggles rejoin the content ToggleGroup, which brings back single selection after
            // delete mode.
            item.Find("Toggle").GetComponent<Toggle>().group = content.GetComponent<ToggleGroup>();//重新选中当前组

            item.Find("Toggle/delete_bg").gameObject.SetActive(false);
        }
        ToDelete = false;
        // If the selected page survived, its position and page label are refreshed and it is
        // reselected.
        if (!itemToDelete.Contains(ImageManager._instance.selectImageItemIndex) && ImageManager._instance.selectImageItemIndex != string.Empty)
        {
            // Page numbers are child positions, so the field shows the selected page's new
            // position. For example, deleting page 2 of 5 while page 4 is selected shows 3.
            for (int j = 0; j < content.childCount; j++)
            {
                if (content.GetChild(j).name == ImageManager._instance.selectImageItemIndex)
                {
                    pageInputField.text = (j + 1).ToString();
                }
            }
            // The label shows the page's path and the new page count.
            selectFileName.text = content.Find(ImageManager._instance.selectImageItemIndex).Find("Toggle").GetComponent<ClickImageDown>().path + "     一共 " + content.childCount + " 页";
            content.transform.Find(ImageManager._instance.selectImageItemIndex).Find("Toggle").GetComponent<Toggle>().isOn = true;
        }
        else
        {
            UnityEngine.Debug.Log("包括");
            // With no pages left, all per-page state is reset so nothing points at a destroyed
            // item.
            if (content.childCount == 0)
            {
                pageInputField.text = string.Empty;
                // Selection, text, images, picture data, undo history and counters are all
                // cleared, so nothing refers to a destroyed page.
                ImageManager._instance.selectImageItemIndex = string.Empty;
                ImageManager._instance.selectImagePath = string.Empty;
                ImageManager._instance.TextField.text = string.Empty;
                ImageManager._instance.fileImage.GetComponent<Image>().sprite = null;
                ImageManager._instance.smallImage.sprite = null;
                ImageManager._instance.smallImage.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 536);

                ImageManager._instance.SelectText = string.Empty;
                ImageManager._instance.PicRealIndex = new int[] { };
                ImageManager._instance.subTexture = null;
                ImageManager._instance.SubPic = null;
                ImageManager._instance.subPicCount = 0;
                ImageManager._instance.ImageDetail.Clear();

                while (ImageManager._instance.fileImages.Count > 0)
                {
                    GameObject file = ImageManager._instance.fileImages.Dequeue();
                    Destroy(file);
                }
                ImageManager._instance.SelectPicNum = -1;
                selectFileName.text = string.Empty;
                ButtonManager.Instance().SetInteractableOnDeleteAll();
                ImageManager._instance.RevokeStack.Clear();
                ImageManager._instance.ReStoreStack.Clear();
                ImageManager._instance.ImageToTextFinish = false;
                lastStr = string.Empty;
                itemToDelete.Clear();
                return;
            }
            // Tries the page after the deleted selection first, then the one before, then the
            // first remaining child.
            int lastItemNumber = int.Parse(ImageManager._instance.selectImageItemIndex.Substring(ImageManager._instance.selectImageItemIndex.IndexOf("_") + 1));//删除操作后的第一项
            Debug.Log(lastItemNumber);


            // The selected page was deleted, so this starts from the number after it. The number
            // before it comes next, and the first remaining child is the last choice.
            ImageManager._instance.selectImageItemIndex = "Item_" + (lastItemNumber + 1);
            ImageManager._instance.SelectPicNum = -1;
            Transform itemDefault = content.transform.Find(ImageManager._instance.selectImageItemIndex);
            if (itemDefault == null)
            {
                ImageManager._instance.selectImageItemIndex = "Item_" + (lastItemNumber - 1);
                itemDefault = content.transform.Find(ImageManager._instance.selectImageItemIndex);
            }
            if (itemDefault == null)
            {
                // content has at least one child here, because the empty case returned above.
                ImageManager._instance.selectImageItemIndex = content.GetChild(0).name;
                itemDefault = content.transform.Find(ImageManager._instance.selectImageItemIndex);
            }
            itemDefault.Find("Toggle").GetComponent<Toggle>().isOn = true;
        }

        itemToDelete.Clear();
        UnityEngine.Debug.Log(itemToDelete.Count);
    }
    /// <summary>
    /// Undo: pops states from RevokeStack onto ReStoreStack. States equal to the current text are
    /// skipped, so one click always shows a visible change when an older state exists.
    /// ReportOperation is cleared first; how ImageManager uses it is not shown here.
    /// </summary>
    void RevokeBtnDown()
    {
        ImageManager._instance.ReportOperation = false;
        if (ImageManager._instance.RevokeStack.Count > 0)
        {
            // Undo moves each popped state onto ReStoreStack, so redo can replay them in reverse
            // order.
            lastStr = ImageManager._instance.RevokeStack.Pop();
            ImageManager._instance.ReStoreStack.Push(lastStr);
            UnityEngine.Debug.Log(lastStr + "," + ImageManager._instance.RevokeStack.Count);
            // Skips entries equal to the current text, which saved duplicates can produce, until a
            // different state is reached or the stack is empty.
            while (ImageManager._instance.TextField.text == lastStr && ImageManager._instance.RevokeStack.Count > 0)
            {
                UnityEngine.Debug.Log("while");
                lastStr = ImageManager._instance.RevokeStack.Pop();
                ImageManager._instance.ReStoreStack.Push(lastStr);
                UnityEngine.Debug.Log(lastStr + "," + ImageManager._instance.RevokeStack.Count);

            }
            // Example: RevokeStack holds A, B, B with B on top and the field shows B. The loop
            // pops both Bs and A, the field shows A, and ReStoreStack receives B, B, A.
            ImageManager._instance.TextField.text = lastStr;
            ButtonManager.Instance().Setinteractable(_instance.editList_RestoreBtn, true);
            RestoreBtn.interactable = true;
            // Once the undo stack is empty, both undo buttons are disabled to match.
            if (ImageManager._instance.RevokeStack.Count <= 0)
            {
                ButtonManager.Instance().Setinteractable(_instance.editList_RevokeBtn, false);
                RevokeBtn.interactable = false;
            }
        }
    }
    /// <summary>
    /// Redo mirrors undo: it moves states from ReStoreStack back to RevokeStack, skipping any that
    /// equal the current text.
    /// </summary>
    void ReStoreDown()
    {
        ImageManager._instance.ReportOperation = false;
        // Redo clears lastStr, so undo's last popped state is not kept across a redo.
        lastStr = string.Empty;
        if (ImageManager._instance.ReStoreStack.Count > 0)
        {
            ButtonManager.Instance().Setinteractable(editList_RevokeBtn, true);
            RevokeBtn.interactable = true;
            string str = ImageManager._instance.ReStoreStack.Pop();
            ImageManager._instance.RevokeStack.Push(str);
            // Same duplicate skipping as undo, in the other direction.
            while (str == ImageManager._instance.TextField.text && ImageManager._instance.ReStoreStack.Count > 0)
            {
                UnityEngine.Debug.Log("while");
                str = ImageManager._instance.ReStoreStack.Pop();
                ImageManager._instance.RevokeStack.Push(str);
            }
            // Continuing the undo example: ReStoreStack has A on top while A is shown. A is
            // skipped and B is popped, so the field shows B.
            ImageManager._instance.TextField.text = str;
            if (ImageManager._instance.ReStoreStack.Count <= 0)
            {
                ButtonManager.Instance().Setinteractable(_instance.editList_RestoreBtn, false);
                RestoreBtn.interactable = false;
            }
        }
    }
    /// <summary>
    /// Returns the character index of the (count+1)-th occurrence of findStr in oldStr, with count
    /// 0-based. Each pass moves index past the previous hit and searches the remainder. For
    /// example, with "abab" and "b", count 0 gives 1 and count 1 gives 3. The caller must make sure
    /// at least count+1 occurrences exist; otherwise IndexOf returns -1 and the offsets go wrong.
    /// </summary>
    private int GetIndex(string oldStr, string findStr, int count)
    {
        int n = 0;
        int index = 0;
        string str = oldStr;
        // Runs count + 1 times; pass n finds occurrence n in what is left after the previous hit.
        for (; n <= count; n++)
        {
            if (n == 0)
            {
                // On the first pass the index is just the first hit, with no skipped match length
                // to add.
                index += oldStr.IndexOf(findStr);
            }
            else
            {
                // Later passes add the length of the match just skipped, so index stays absolute
                // in the original string.
                index += oldStr.IndexOf(findStr) + findStr.Length;
            }
            // Searches always restart from the untouched copy in str, cut just after the current
            // hit.
            oldStr = str.Substring(index + findStr.Length);
        }
        return index;
    }
    /// <summary>
    /// Prepares the save-file dialog data once, owned by the window in the foreground at start,
    /// with Word filters. The buffers are 1024 characters for the path and 64 for the title.
    /// </summary>
    private void InitSaveFileName()
    {
        Saveofn = new OpenFileName();
        // structSize must equal the struct's marshalled size, which the native dialog uses to read
        // the struct.
        Saveofn.structSize = System.Runtime.InteropServices.Marshal.SizeOf(Saveofn);
        Saveofn.dlgOwner = DllScript.GetForegroundWindow();
        // The filter is a list of description and pattern pairs, each ending in '\0'. This is the
        // layout the native save dialog reads.
        Saveofn.filter = "word文件(*.doc;*.docx)" + '\0' + "*.doc;*.docx" + '\0';
        // A 1024-character buffer of '\0' that the dialog fills with the chosen path; maxFile
        // passes its length.
        Saveofn.file = new string(new char[1024]);
        Saveofn.maxFile = Saveofn.file.Length;
        Saveofn.fileTitle = new string(new char[64]);
        Saveofn.maxFileTitle = Saveofn.fileTitle.Length;
        Saveofn.initialDir = "C:\\";//默认路径
        Saveofn.title = "保存word文件";
        // defExt is the extension the dialog adds when the user types a file name without one.
        Saveofn.defExt = "WORD";
        Saveofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
    }

    void Update()
    {
        // Right-click on a thumbnail collider opens the context menu at the hit point. Any older
        // menu is destroyed first so only one exists.
        if (Input.GetMouseButtonDown(1) && RightDownCanInstantiate)
        {
            if (openRightMouseButtonList != null)
            {
                Destroy(openRightMouseButtonList);
            }
            // Physics.Raycast hits only 3D colliders, so thumbnails need 3D colliders named like
            // their item.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                UnityEngine.Debug.Log(hit.collider.name);
                foreach (Transform item in content.transform)
                {
                    if (hit.collider.name == item.name)
                    {
                        rightMouseBtnToDelete = hit.collider.name;
                        // The menu is created at the hit point as a child of the page, and only
                        // when the hit collider's name matches a thumbnail.
                        openRightMouseButtonList = Instantiate(RightMouseButtonList, hit.point, Quaternion.Euler(0, 0, 0), secondPage.transform);
                    }

                }
                // Any right click that hits a collider lets the next left click close the open
                // menus.
                ImageManager._instance.ListCanHide = true;
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            // A left click destroys the context menu only while ListCanHide allows it.
            if (openRightMouseButtonList != null && ImageManager._instance.ListCanHide)
            {
                UnityEngine.Debug.Log("Destroy");
                Destroy(openRightMouseButtonList);
            }
        }

        // A left click closes any open dropdown menus, but only while ListCanHide allows it.
        if (Input.GetMouseButtonDown(0) && ImageManager._instance.ListCanHide)
        {
            if (putOutList.activeInHierarchy)
            {
                putOutList.SetActive(false);
            }
            if (historys.activeInHierarchy)
            {
                historys.SetActive(false);
            }
            if (lastList != null)
            {
                if (lastList.activeInHierarchy)
                {
                    lastList.SetActive(false);
                }
            }
            if (formulaList.activeInHierarchy)
            {
                formulaList.SetActive(false);
            }
        }


        if (Input.GetKeyDown(KeyCode.DownArrow) && UpAndDownArrow)
        {
            // The down arrow moves to the next page with the same clamp and scroll rule as the
            // right arrow button.
            pageInputField.text = Mathf.Clamp(int.Parse(pageInputField.text) + 1, 1, content.childCount).ToString();

            float count = _instance.content.childCount;
            _instance.ImageItemBar.value = 1 - (int.Parse(pageInputField.text) < (count / 2) ? int.Parse(pageInputField.text) - 1 : int.Parse(pageInputField.text) + 1) / count;


        }
        if (Input.GetKeyDown(KeyCode.UpArrow) && UpAndDownArrow)
        {
            // The up arrow moves to the previous page, mirroring the left arrow button.
            pageInputField.text = Mathf.Clamp(int.Parse(pageInputField.text) - 1, 1, content.childCount).ToString();

            float count = _instance.content.childCount;
            _instance.ImageItemBar.value = 1 - (int.Parse(pageInputField.text) < (count / 2) ? int.Parse(pageInputField.text) - 1 : int.Parse(pageInputField.text) + 1) / count;
        }
        // The Ctrl shortcuts check only the left Control key.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S))
            SaveFile();
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Z))
            RevokeBtnDown();
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Y))
            ReStoreDown();
        // Wheel down zooms out and wheel up zooms in, one 0.1 step per frame with wheel input, but
        // only while ImageManager.ToScale is true.
        if (Input.GetAxis("Mouse ScrollWheel") < 0 && ImageManager._instance.ToScale)
        {
            ToSmall();
        }
        else if (Input.GetAxis("Mouse ScrollWheel") > 0 && ImageManager._instance.ToScale)
        {
            ToLarge();
        }
        // Keeps the page arrows in step with the position: both off for 0 or 1 pages, one side off
        // at the first or last page.
        if (content.childCount <= 1)
        {
            // Each branch writes interactable only when the current state differs, so the buttons
            // are not reset every frame.
            if (leftArrow.interactable || rightArrow.interactable)
            {
                leftArrow.interactable = false;
                rightArrow.interactable = false;
            }
            if (lastPage.interactable || nextPage.interactable)
            {
                lastPage.interactable = false;
                nextPage.interactable = false;

            }
        }
        else if (pageInputField.text == 1.ToString())
        {
            if (leftArrow.interactable || !rightArrow.interactable)
            {
                leftArrow.interactable = false;
                rightArrow.interactable = true;
            }
        }
        else if (pageInputField.text == content.childCount.ToString())
        {
            if (!leftArrow.interactable || rightArrow.interactable)
            {
                leftArrow.interactable = true;
                rightArrow.interactable = false;
            }
        }
        else
        {
            if (!leftArrow.interactable || !rightArrow.interactable)
            {
                leftArrow.interactable = true;
                rightArrow.interactable = true;
            }
        }
    }

    /// <summary>
    /// Zooms the page view out in 0.1 steps down to 1.1. scaleValue maps scale 1..3 to 0..1: 1.5
    /// gives 0.25.
    /// </summary>
    void ToSmall()
    {
        if (ImageManager._instance.smallImage.sprite != null)
        {
            // Steps down while the scale is still at least 1.1. For example, 2.0 goes to 1.9,
            // which sets scaleValue to (1.9 - 1) / 2 = 0.45.
            if (ImageManager._instance.smallImage_Content.localScale.x >= 1.1f)
            {
                ImageManager._instance.smallImage_Content.localScale -= new Vector3(0.1f, 0.1f, 0.1f);
                if (ImageManager._instance.smallImage_Content.localScale.x <= 1.1f)
                {
                    scaleValue = 0;
                    smaller.interactable = false;
                }

                else
                {
                    // Above the lower limit both zoom buttons are enabled again, in case either
                    // was disabled at a limit.
                    if (!smaller.interactable)
                    {
                        smaller.interactable = true;
                    }
                    if (!larger.interactable)
                    {
                        larger.interactable = true;
                    }
                    scaleValue = (ImageManager._instance.smallImage_Content.localScale.x - 1) / 2;
                }

            }
        }

    }

    /// <summary>
    /// Zooms in in 0.1 steps up to 2.9, where scaleValue is set to 1 and "larger" is disabled.
    /// </summary>
    void ToLarge()
    {
        if (ImageManager._instance.smallImage.sprite != null)
        {
            // Steps up while the scale is at most 2.9; reaching 2.9 or more sets scaleValue to 1
            // and disables "larger".
            if (ImageManager._instance.smallImage_Content.localScale.x <= 2.9f)
            {
                ImageManager._instance.smallImage_Content.localScale += new Vector3(0.1f, 0.1f, 0.1f);
                if (ImageManager._instance.smallImage_Content.localScale.x >= 2.9f)
                {
                    scaleValue = 1;
                    larger.interactable = false;
                }
                else
                {
                    if (!smaller.interactable)
                    {
                        smaller.interactable = true;
                    }
                    if (!larger.interactable)
                    {
                        larger.interactable = true;
                    }
                    scaleValue = (ImageManager._instance.smallImage_Content.localScale.x - 1) / 2;
                }
            }
        }
    }

    /// <summary>
    /// Widens the right text panel by moving its left anchor and shows the button that restores it.
    /// </summary>
    void OnPackBtnDown()
    {
        // Moving only the left anchor widens the panel leftward; OnRetractBtnDown puts the anchor
        // back.
        rightPanel.anchorMin = new Vector2(0.1514f, 0);

        retractBtn.gameObject.SetActive(true);
    }

    void OnRetractBtnDown()
    {
        rightPanel.anchorMin = new Vector2(0.5757f, 0);
        retractBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays the formula-capture tutorial frames at 0.1 s each and loops back to frame 0 after the
    /// last. It runs only while TutorialPanel stays active, so hiding the panel ends the loop. The
    /// array needs at least one sprite, or the first assignment throws.
    /// </summary>
    IEnumerator ToTutorial_formula()
    {
        // The parent must be active for TutorialPanel, its child, to show.
        CapturePanel.transform.parent.gameObject.SetActive(true);
        TutorialPanel.SetActive(true);
        int count = 0;
        TutorialPanel_Image.sprite = TutorialPanel_Images[count];
        // With a single frame, Length - 1 is 0 and the loop never runs, so that frame stays on
        // screen and the coroutine ends.
        while (count < TutorialPanel_Images.Length - 1 && TutorialPanel.activeInHierarchy)
        {
            yield return new WaitForSeconds(0.1f);
            count++;
            TutorialPanel_Image.sprite = TutorialPanel_Images[count];
            // After the last frame there is one more 0.1 s wait, then the loop restarts at frame
            // 0. It keeps cycling until the panel is hidden.
            if (count >= TutorialPanel_Images.Length - 1)
            {
                yield return new WaitForSeconds(0.1f);
                count = 0;
                TutorialPanel_Image.sprite = TutorialPanel_Images[count];
            }
        }
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Same frame loop as the formula tutorial, driven by drawTutorialPanel being active.
    /// DrawTutorialPanel_Images must hold at least one sprite.
    /// </summary>
    IEnumerator ToTutorial_Draw()
    {
        // Unlike the formula tutorial, this does not activate its panel; DrawFieldBtnDown shows
        // drawTutorialPanel before starting it.
        int count = 0;
        DrawTutorialImage.sprite = DrawTutorialPanel_Images[count];
        while (count < DrawTutorialPanel_Images.Length - 1 && drawTutorialPanel.activeInHierarchy)
        {
            yield return new WaitForSeconds(0.1f);
            count++;
            DrawTutorialImage.sprite = DrawTutorialPanel_Images[count];
            if (count >= DrawTutorialPanel_Images.Length - 1)
            {
                yield return new WaitForSeconds(0.1f);
                count = 0;
                DrawTutorialImage.sprite = DrawTutorialPanel_Images[count];
            }
        }
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Writes the selected page's edited text and pictures to disk. SortPic runs first so
    /// picTexture and SubPicToSort hold the current pictures in export order.
    /// </summary>
    public void SaveFile()
    {
        SortPic();
        if (ImageManager._instance.SelectPicNum != -1)
        {
            // The page is found by SelectPicNum, so nothing is saved when no page is selected and
            // the value is -1.
            ClickImageDown itemDown = content.transform.Find("Item_" + ImageManager._instance.SelectPicNum + "/Toggle").GetComponent<ClickImageDown>();
            // imageDetail is rebuilt from ImageManager.ImageDetail below, so it is cleared first.
            itemDown.result.imageDetail = string.Empty;
            result = new Result();

            ImageManager._instance.SelectText = ImageManager._instance.TextField.text;

            string typeChar = string.Empty;
            for (int i = 0; i < ImageManager._instance.ImageDetail.Count; i++)
            {
                // Every entry other than "Pictures" is stored as "Character", so the type list
                // holds only those two words. For example, three blocks with a picture in the
                // middle give "Character,Pictures,Character,".
                if (ImageManager._instance.ImageDetail[i] != "Pictures")
                {
                    typeChar += "Character,";
                    itemDown.result.imageDetail += "Character,";
                }
                else
                {
                    typeChar += "Pictures,";
                    itemDown.result.imageDetail += "Pictures,";
                }
            }
            // Record layout: a comma list of "Character"/"Pictures" block types, then the marker
            // "textByte", then the text. AllPutOut splits on that marker, so the text must not
            // contain "textByte".
            byte[] newTypeByte = System.Text.Encoding.Default.GetBytes(typeChar + "textByte" + ImageManager._instance.TextField.text);

            byte[] newResultByte;
            if (ImageManager._instance.subPicCount > 0)
            {
                string subTextureStr = string.Empty;
                // Example: one picture on row 4 that is 200×50 with 3000 bytes appends
                // "SubTexture4,200,50,3000," followed by its base64 text.
                for (int i = 0; i < ImageManager._instance.subPicCount; i++)
                {
                    // Each picture appends
                    // "SubTexture<row>,<width>,<height>,<byteCount>,<base64>". AllPutOut splits on
                    // "SubTexture" and reads fields 0, 1, 2 and 4. Row, size and bytes all come
                    // from the arrays SortPic ordered.
                    subTextureStr += "SubTexture" + picRealIndex_Y[i] + "," + picTexture[i].width + "," + picTexture[i].height + "," + SubPicToSort[i].Length + "," + System.Convert.ToBase64String(SubPicToSort[i]);

                }
                // Encoding.Default is used here and again in AllPutOut, so writing and reading use
                // the same encoding.
                byte[] newSubTextureByte = System.Text.Encoding.Default.GetBytes(subTextureStr);
                // Joins the type/text bytes and the picture bytes into one buffer with no
                // separator. The leading "SubTexture" marks the boundary.
                newResultByte = new byte[newTypeByte.Length + newSubTextureByte.Length];
                for (int i = 0; i < newTypeByte.Length; i++)
                {
                    newResultByte[i] = newTypeByte[i];
                }
                for (int i = 0; i < newSubTextureByte.Length; i++)
                {
                    newResultByte[newTypeByte.Length + i] = newSubTextureByte[i];
                }
            }
            else
            {
                newResultByte = new byte[newTypeByte.Length];
                for (int i = 0; i < newTypeByte.Length; i++)
                {
                    newResultByte[i] = newTypeByte[i];
                }
            }
            // The byte record is written for every selected page, whatever the JSON branch below
            // decides.
            FileManager.Instance().WriteOCRDataToFile(ImageManager._instance.SelectPicNum, newResultByte);
            // Assigning arrays copies references, so result holds ImageManager's own arrays in
            // their original order, not SortPic's reordered copies.
            result.text = ImageManager._instance.TextField.text;
            result.PicRealIndex = ImageManager._instance.PicRealIndex;
            result.PicRealPos_X = ImageManager._instance.PicRealPos_X;
            result.textures = ImageManager._instance.subTexture;
            // The JSON result is written when the file already exists, or when the page has at
            // least one detail entry; a page with no detail and no file gets none.
            FileInfo fileInfo = new FileInfo(Application.persistentDataPath + "/Item" + ImageManager._instance.SelectPicNum + "/Item" + ImageManager._instance.SelectPicNum + ".json");
            if (fileInfo.Exists)
            {
                Debug.Log("覆盖" + ImageManager._instance.SelectPicNum);
                FileManager.Instance().WriteOCRDataToFile(ImageManager._instance.SelectPicNum, result);
            }
            else
            {
                if (typeChar != string.Empty)
                {
                    Debug.Log("增加" + ImageManager._instance.SelectPicNum);
                    FileManager.Instance().WriteOCRDataToFile(ImageManager._instance.SelectPicNum, result);
                }
            }
        }
    }

    void PutOutFile()
    {
        LoadManager._instance.AddBuryingPoint("ExportFile");
        if (lastList != null)
        {
            lastList.SetActive(false);
        }
        // Opens the export list the way the top-menu buttons open theirs, then saves, so either
        // export choice reads current data.
        lastList = outPutList;
        lastList.SetActive(true);
        ImageManager._instance.ListCanHide = true;

        SaveFile();
    }

    /// <summary>
    /// Copies the selected page's embedded pictures and orders them for export. A later picture is
    /// swapped ahead of an earlier one when it lies on the same or an earlier row (row value at
    /// most 3 above) and further left. Bytes, textures, row and x are always swapped together so
    /// the four arrays stay aligned.
    /// </summary>
    public void SortPic()
    {
        SubPicToSort.Clear();
        if (ImageManager._instance.subPicCount > 0)
        {
            // SubPic entries 0..Count-1 become the keys, in the same order as subTexture before
            // sorting.
            for (int i = 0; i < ImageManager._instance.SubPic.Count; i++)
            {
                SubPicToSort.Add(i, ImageManager._instance.SubPic[i]);
            }            

            // subTexture, PicRealIndex and PicRealPos_X must each hold at least subPicCount
            // entries for the copies below.
            picTexture = new Texture2D[ImageManager._instance.subPicCount];
            picRealIndex_Y = new int[ImageManager._instance.subPicCount];
            PicRealPos_X = new int[ImageManager._instance.subPicCount];

            for (int i = 0; i < picTexture.Length; i++)
            {
                picTexture[i] = ImageManager._instance.subTexture[i];
                picRealIndex_Y[i] = ImageManager._instance.PicRealIndex[i];
                PicRealPos_X[i] = ImageManager._instance.PicRealPos_X[i];

            }
            if (ImageManager._instance.subPicCount > 1)
            {
                // Pairwise pass: for each slot i, every later picture that qualifies is swapped
                // in, and later j values are compared with the new picture in slot i.
                for (int i = 0; i < picRealIndex_Y.Length - 1; i++)
                {
                    for (int j = i + 1; j < picRealIndex_Y.Length; j++)
                    {
                        // The +3 tolerance treats pictures whose row values differ by up to 3 as
                        // one row. For example, rows 10 and 12 with x 300 and 50 are swapped so
                        // that x 50 comes first.
                        if (picRealIndex_Y[j] <= picRealIndex_Y[i] + 3 && PicRealPos_X[i] > PicRealPos_X[j])
                        {
                            Debug.Log("排序----------------");
                            byte[] tempByte = SubPicToSort[i];
                            SubPicToSort[i] = SubPicToSort[j];
                            SubPicToSort[j] = tempByte;

                            Texture2D tempTexture = picTexture[i];
                            picTexture[i] = picTexture[j];
                            picTexture[j] = tempTexture;

                            int tempKey = picRealIndex_Y[i];
                            picRealIndex_Y[i] = picRealIndex_Y[j];
                            picRealIndex_Y[j] = tempKey;

                            int tempX = PicRealPos_X[i];
                            PicRealPos_X[i] = PicRealPos_X[j];
                            PicRealPos_X[j] = tempX;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Slides the panel up from y -944 over 0.5 s behind the shared mask. A panel that is already
    /// active is left as is.
    /// </summary>
    public void ShowToast(GameObject obj)
    {
        if (obj.activeInHierarchy == false)
        {
            ImageManager._instance.MaskToast.SetActive(true);
            obj.SetActive(true);
            // iTween.MoveFrom starts the panel at y -944 and slides it back to its own position
            // over 0.5 s.
            iTween.MoveFrom(obj, iTween.Hash("y", -944, "time", 0.5f));
        }
    }

    public void HideToast(GameObject obj)
    {
        // Hiding turns off the shared mask and the panel at once, with no animation.
        ImageManager._instance.MaskToast.SetActive(false);
        obj.SetActive(false);
    }

    /// <summary>
    /// Coroutine that builds one Word document from every cached export record in
    /// persistentDataPath/PutOut, then asks for a save path and writes it. Files load one per frame
    /// through WWW, and records that fail to load are skipped.
    /// </summary>
    IEnumerator AllPutOut()
    {
        UnityEngine.Debug.Log("AllPutOut");

        // Hides whichever menu started the export.
        lastList.SetActive(false);

        NPOI.XWPF.UserModel.XWPFDocument doc = new NPOI.XWPF.UserModel.XWPFDocument();

        DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath + "/PutOut");
        // Every file in PutOut is read. The sort below expects each name to be "Item" followed by
        // a number.
        FileInfo[] files = directoryInfo.GetFiles();
        //按页面顺序：Item<n>.txt 的 n
        System.Array.Sort(files, (a, b) => int.Parse(Path.GetFileNameWithoutExtension(a.Name).Substring(4)).CompareTo(int.Parse(Path.GetFileNameWithoutExtension(b.Name).Substring(4))));
        // Numeric order puts Item2.txt before Item10.txt, which a text sort would not.
        for (int i = 0; i < files.Length; i++)
        {
            WWW www = new WWW(files[i].FullName);
            // The yield waits for the read to finish, so files load one after another.
            yield return www;
            if (www.isDone && www.error == null)
            {
                string s = System.Text.Encoding.Default.GetString(www.bytes);
                string[] contentSplit = { "textByte" };
                // Part 0 is the block-type list and part 1 is the text plus any "SubTexture"
                // chunks; either may be empty. A record with neither text nor pictures is skipped.
                string[] contentSplitContent = s.Split(contentSplit, System.StringSplitOptions.None);
                // Part 1 exists only when the file contains the "textByte" marker, which SaveFile
                // always writes.
                if (contentSplitContent[1].Length > 0)
                {
                    List<string> allPutOutCount = new List<string>();
                    Dictionary<int, byte[]> allPutOutByte = new Dictionary<int, byte[]>();
                    string[] putOutType = contentSplitContent[0].Split(new char[] { ',' });
                    for (int l = 0; l < putOutType.Length; l++)
                    {
                        // Empty entries come from the trailing comma SaveFile adds, so they are
                        // dropped.
                        if (putOutType[l] != string.Empty)
                        {
                            allPutOutCount.Add(putOutType[l]);
                            Debug.Log(putOutType[l]);
                        }
                    }
                    string[] subPicSplit = { "SubTexture" };
                    // Chunk 0 is the text. Each later chunk is one picture record, so there are
                    // Length - 1 pictures.
                    string[] subPicSplitContent = contentSplitContent[1].Split(subPicSplit, System.StringSplitOptions.RemoveEmptyEntries);
                    Debug.Log(subPicSplitContent.Length + subPicSplitContent[0]);
                    string[] strs = new string[] { "\n" };
                    // Empty lines are kept (StringSplitOptions.None), so line numbers line up with
                    // the picture row values.
                    string[] textSplit = subPicSplitContent[0].Split(strs, System.StringSplitOptions.None);
                    Debug.Log(textSplit.Length);
                    // With no pictures these arrays have length 0 and the loop below is skipped.
                    int[] subTextureRealIndex = new int[subPicSplitContent.Length - 1];
                    int[] subTextureWidth = new int[subPicSplitContent.Length - 1];
                    int[] subTextureHeight = new int[subPicSplitContent.Length - 1];
                    if (subPicSplitContent.Length > 1)
                    {
                        UnityEngine.Debug.Log("有图片");
                        for (int n = 1; n < subPicSplitContent.Length; n++)
                        {
                            string[] subInfo = subPicSplitContent[n].Split(new char[] { ',' });
                            // Field 3, the byte count, is not read; the base64 field alone gives
                            // the bytes.
                            byte[] subPicByte = System.Convert.FromBase64String(subInfo[4]);

                            subTextureRealIndex[n - 1] = int.Parse(subInfo[0]);
                            subTextureWidth[n - 1] = int.Parse(subInfo[1]);
                            subTextureHeight[n - 1] = int.Parse(subInfo[2]);
                            allPutOutByte.Add(n - 1, subPicByte);
                        }
                        // With exactly one picture, text lines before its row go above it and the
                        // remaining lines go below.
                        if (subPicSplitContent.Length == 2)
                        {
                            // The picture's row value is the number of text lines written above
                            // it.
                            for (int j = 0; j < subTextureRealIndex[0]; j++)
                            {
                                NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                                textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                                NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                                textRun.FontFamily = "宋体"; //修改的字体
                                textRun.FontSize = 9; //修改大小字号
                                if (j < textSplit.Length && textSplit[j].Length != 0)
                                    textRun.SetText(textSplit[j]);
                            }
                            NPOI.XWPF.UserModel.XWPFParagraph pictureParagraph = doc.CreateParagraph();
                            pictureParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.CENTER;
                            NPOI.XWPF.UserModel.XWPFRun pictureRun = pictureParagraph.CreateRun();

                            // Size is pixels x 5000 and capped at 4930000, which is 986 px. Wider
                            // pictures are scaled to the cap with the aspect ratio kept: a
                            // 1972x400 picture becomes 4930000 by 400/(1972/986) x 5000 = 1000000.
                            if (subTextureWidth[0] * 5000 > 4930000)
                            {
                                float scaleX = subTextureWidth[0] / 986.0f;
                                float newHeight = subTextureHeight[0] / scaleX;
                                pictureRun.AddPicture(byte2stream(allPutOutByte[0]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", 4930000, (int)(newHeight * 5000));
                            }
                            else
                            {
                                pictureRun.AddPicture(byte2stream(allPutOutByte[0]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", Mathf.Clamp(subTextureWidth[0] * 5000, 0, 4930000), subTextureHeight[0] * 5000);
                            }
                            for (int j = subTextureRealIndex[0]; j < textSplit.Length; j++)
                            {
                                NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                                textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                                NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                                textRun.FontFamily = "宋体"; //修改的字体
                                textRun.FontSize = 9; //修改大小字号
                                if (j < textSplit.Length && textSplit[j].Length != 0)
                                {
                                    UnityEngine.Debug.Log(textSplit[j]);
                                    textRun.SetText(textSplit[j]);
                                }
                            }
                        }
                        else
                        {
                            // With several pictures the type list drives the order. Each
                            // "Character" block takes the next text line; each "Pictures" block
                            // takes the next picture.
                            int charCount = -1;
                            int picCount = -1;
                            for (int j = 0; j < allPutOutCount.Count; j++)
                            {
                                UnityEngine.Debug.Log(j);
                                if (allPutOutCount[j] != "Pictures")
                                {
                                    charCount++;
                                    UnityEngine.Debug.Log("文字" + charCount);
                                    NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                                    textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                                    NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                                    textRun.FontFamily = "宋体"; //修改的字体
                                    textRun.FontSize = 9; //修改大小字号
                                    // Extra "Character" blocks beyond the text lines get empty
                                    // paragraphs, so the block order is kept.
                                    if (charCount < textSplit.Length)
                                    {
                                        if (textSplit[charCount].Length != 0)
                                            textRun.SetText(textSplit[charCount]);
                                    }
                                    else
                                    {
                                        textRun.SetText(string.Empty);
                                    }
                                }
                                else
                                {
                                    picCount++;


                                    UnityEngine.Debug.Log("图片：：" + picCount);
                                    NPOI.XWPF.UserModel.XWPFParagraph pictureParagraph = doc.CreateParagraph();
                                    pictureParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.CENTER;
                                    NPOI.XWPF.UserModel.XWPFRun pictureRun = pictureParagraph.CreateRun();

                                    if (subTextureWidth[picCount] * 5000 > 4930000)
                                    {
                                        float scaleX = subTextureWidth[picCount] / 986.0f;
                                        float newHeight = subTextureHeight[picCount] / scaleX;
                                        pictureRun.AddPicture(byte2stream(allPutOutByte[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", 4930000, (int)(newHeight * 5000));
                                    }
                                    else
                                    {
                                        pictureRun.AddPicture(byte2stream(allPutOutByte[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", Mathf.Clamp(subTextureWidth[picCount] * 5000, 0, 4930000), subTextureHeight[picCount] * 5000);
                                    }

                                    // Following "Pictures" blocks whose row equals the previous
                                    // picture's row go into the same centred run, so they sit side
                                    // by side. At the first block that is not one, j and picCount
                                    // step back so the outer loop handles it.
                                    while (j < allPutOutCount.Count - 1)
                                    {
                                        j++;
                                        UnityEngine.Debug.Log(j);
                                        if (allPutOutCount[j] == "Pictures")
                                        {
                                            picCount++;
                                            UnityEngine.Debug.Log("图片：" + picCount);
                                            // Rows must match exactly here, while SortPic treats
                                            // rows up to 3 apart as the same row.
                                            if (subTextureRealIndex[picCount - 1] == subTextureRealIndex[picCount])
                                            {
                                                if (subTextureWidth[picCount] * 5000 > 4930000)
                                                {
                                                    float scaleX = subTextureWidth[picCount] / 986.0f;
                                                    float newHeight = subTextureHeight[picCount] / scaleX;
                                                    pictureRun.AddPicture(byte2stream(allPutOutByte[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", 4930000, (int)(newHeight * 5000));
                                                }
                                                else
                                                {
                                                    pictureRun.AddPicture(byte2stream(allPutOutByte[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", Mathf.Clamp(subTextureWidth[picCount] * 5000, 0, 4930000), subTextureHeight[picCount] * 5000);
                                                }
                                            }
                                            else
                                            {
                                                // A picture on a different row is handed back to the
                                                // outer loop, which gives it its own paragraph.
                                                picCount--;
                                                j--;
                                                UnityEngine.Debug.Log("break");
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            j--;
                                            UnityEngine.Debug.Log("break");
                                            break;
                                        }
                                    }

                                }
                            }
                        }

                    }
                    else if (textSplit.Length == 1 && contentSplitContent[1].StartsWith("SubTexture"))
                    {
                        // Reached when the text is empty and there is one picture.
                        // RemoveEmptyEntries drops the empty text chunk, so the only chunk left is
                        // the picture record, and since it has no newline, textSplit[0] is that
                        // record.
                        UnityEngine.Debug.Log("有1张图片没文字");
                        // The record's fields are row, width, height, byte count and base64, the
                        // same order the loop above reads.
                        string[] subInfo = textSplit[0].Split(new char[] { ',' });
                        byte[] subPicByte = System.Convert.FromBase64String(subInfo[4]);

                        NPOI.XWPF.UserModel.XWPFParagraph pictureParagraph = doc.CreateParagraph();
                        pictureParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.CENTER;
                        NPOI.XWPF.UserModel.XWPFRun pictureRun = pictureParagraph.CreateRun();

                        if (int.Parse(subInfo[1]) * 5000 > 4930000)
                        {
                            float scaleX = int.Parse(subInfo[1]) / 986.0f;
                            float newHeight = int.Parse(subInfo[2]) / scaleX;
                            pictureRun.AddPicture(byte2stream(subPicByte), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", 4930000, (int)(newHeight * 5000));
                        }
                        else
                        {
                            pictureRun.AddPicture(byte2stream(subPicByte), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", Mathf.Clamp(int.Parse(subInfo[1]) * 5000, 0, 4930000), int.Parse(subInfo[2]) * 5000);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.Log("没图片有文字");
                        // Text only: one left-aligned paragraph per line, and empty lines become
                        // empty paragraphs.
                        for (int j = 0; j < textSplit.Length; j++)
                        {
                            NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                            textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                            NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                            textRun.FontFamily = "宋体"; //修改的字体
                            textRun.FontSize = 9; //修改大小字号
                            if (j < textSplit.Length && textSplit[j].Length != 0)
                                textRun.SetText(textSplit[j]);
                        }
                    }
                }
            }
            // Runs after each file, to free assets that are no longer used during a long export.
            Resources.UnloadUnusedAssets();
        }


        // The save dialog fills Saveofn.file with a null-padded path; the text before the first
        // '\0' is the chosen path.
        if (DllScript.GetSaveFileName(Saveofn))
        {
            string[] splitSave = { "\0" };
            // RemoveEmptyEntries drops the '\0' padding, so part 0 is the chosen path.
            string[] splitSaveContent = Saveofn.file.Split(splitSave, System.StringSplitOptions.RemoveEmptyEntries);
            int indexSave = splitSaveContent[0].IndexOf("\\");
            SavePath = splitSaveContent[0].Insert(indexSave, "/");
            SavePath = SavePath.Replace(@"\", "/");
            FileInfo file = new System.IO.FileInfo(SavePath);
            if (file.Exists)
            {
                // The box has no owner window here (IntPtr.Zero), while SinglePutOut uses the
                // foreground window.
                int ret = DllScript.MessageBox(System.IntPtr.Zero, SavePath.Substring(SavePath.LastIndexOf("/") + 1) + " 已存在， \n确认要覆盖文件吗", "确认导出为", DllScript.MB_OKCANCEL);
                UnityEngine.Debug.Log(ret);
                // MessageBox returns 1 for OK. Any other answer leaves the existing file
                // untouched.
                if (ret == 1)
                {
                    // FileMode.Create truncates an existing file, so the confirmed overwrite
                    // replaces it completely.
                    FileStream newFileStream = new FileStream(SavePath, FileMode.Create);
                    doc.Write(newFileStream);
                    newFileStream.Close();
                    // Opens the folder of the saved file 1.5 s later through AfterPutOut.
                    Invoke("AfterPutOut", 1.5f);

                }
            }
            else
            {
                FileStream newFileStream = new FileStream(SavePath, FileMode.Create);
                doc.Write(newFileStream);
                newFileStream.Close();
                // A new file is written without asking, and its folder opens 1.5 s later.
                Invoke("AfterPutOut", 1.5f);
            }
        }
    }

    /// <summary>
    /// Exports only the selected page from the live ImageManager state. SelectText holds the text
    /// from the last SaveFile, which the export buttons call first.
    /// </summary>
    void SinglePutOut()
    {
        if (ImageManager._instance.SelectPicNum != -1)
        {
            CommonData.WriteIntoTxt("SinglePutOut");
            lastList.SetActive(false);
            NPOI.XWPF.UserModel.XWPFDocument doc = new NPOI.XWPF.UserModel.XWPFDocument();


            // SelectText is the text SaveFile stored, and the export buttons call SaveFile before
            // this.
            string s = ImageManager._instance.SelectText;
            string[] strs = new string[] { "\n" };

            // Empty lines are kept, so line numbers match PicRealIndex.
            string[] textSplit = s.Split(strs, System.StringSplitOptions.None);

            UnityEngine.Debug.Log(textSplit.Length);
            if (ImageManager._instance.subPicCount == 0)
            {
                for (int j = 0; j < textSplit.Length; j++)
                {
                    NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                    textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                    NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                    textRun.FontFamily = "宋体"; //修改的字体
                    textRun.FontSize = 9; //修改大小字号
                    if (j < textSplit.Length && textSplit[j].Length != 0)
                        textRun.SetText(textSplit[j]);

                }
            }
            else if (ImageManager._instance.subPicCount == 1)
            {
                // One picture: PicRealIndex[0] is the line count above the picture, so lines
                // before it go above and the rest go below.
                for (int j = 0; j < ImageManager._instance.PicRealIndex[0]; j++)
                {
                    NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                    textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                    NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                    textRun.FontFamily = "宋体"; //修改的字体
                    textRun.FontSize = 9; //修改大小字号
                    if (j < textSplit.Length && textSplit[j].Length != 0)
                        textRun.SetText(textSplit[j]);
                }


                // The picture paragraph is added only when the picture has bytes.
                if (ImageManager._instance.SubPic[0].Length > 0)
                {
                    NPOI.XWPF.UserModel.XWPFParagraph pictureParagraph = doc.CreateParagraph();
                    pictureParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.CENTER;
                    NPOI.XWPF.UserModel.XWPFRun pictureRun = pictureParagraph.CreateRun();

                    if (ImageManager._instance.SubPic != null)
                    {
                        // With a single picture SortPic changes nothing, so the unsorted
                        // subTexture[0] and SubPic[0] match.
                        if (ImageManager._instance.subTexture[0].width * 5000 > 4930000)
                        {
                            UnityEngine.Debug.LogError("太宽了");
                            float scaleX = ImageManager._instance.subTexture[0].width / 986.0f;
                            float newHeight = ImageManager._instance.subTexture[0].height / scaleX;
                            pictureRun.AddPicture(byte2stream(ImageManager._instance.SubPic[0]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", 4930000, (int)(newHeight * 5000));
                        }
                        else
                        {
                            pictureRun.AddPicture(byte2stream(ImageManager._instance.SubPic[0]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", Mathf.Clamp(ImageManager._instance.subTexture[0].width * 5000, 0, 4930000), ImageManager._instance.subTexture[0].height * 5000);
                        }
                    }
                }


                for (int j = ImageManager._instance.PicRealIndex[0]; j < textSplit.Length; j++)
                {
                    NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                    textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                    NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                    textRun.FontFamily = "宋体"; //修改的字体
                    textRun.FontSize = 9; //修改大小字号
                    if (j < textSplit.Length && textSplit[j].Length != 0)
                    {
                        textRun.SetText(textSplit[j]);
                    }
                }
            }
            else if (ImageManager._instance.subPicCount >= 2)
            {
                // With two or more pictures, the ImageDetail order decides where text and pictures
                // go, and the pictures come from SortPic's reordered arrays.
                int charCount = -1;
                int picCount = -1;
                for (int j = 0; j < ImageManager._instance.ImageDetail.Count; j++)
                {
                    if (ImageManager._instance.ImageDetail[j] != "Pictures")
                    {
                        charCount++;
                        NPOI.XWPF.UserModel.XWPFParagraph textParagraph = doc.CreateParagraph();
                        textParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                        NPOI.XWPF.UserModel.XWPFRun textRun = textParagraph.CreateRun();
                        textRun.FontFamily = "宋体"; //修改的字体
                        textRun.FontSize = 9; //修改大小字号
                        if (charCount < textSplit.Length)
                        {
                            if (textSplit[charCount].Length != 0)
                                textRun.SetText(textSplit[charCount]);
                        }
                        else
                        {
                            textRun.SetText(string.Empty);
                        }
                    }
                    else
                    {
                        picCount++;
                        NPOI.XWPF.UserModel.XWPFParagraph pictureParagraph = doc.CreateParagraph();
                        pictureParagraph.Alignment = NPOI.XWPF.UserModel.ParagraphAlignment.CENTER;
                        NPOI.XWPF.UserModel.XWPFRun pictureRun = pictureParagraph.CreateRun();


                        if (picTexture[picCount].width * 5000 > 4930000)
                        {
                            float scaleX = picTexture[picCount].width / 986.0f;
                            float newHeight = picTexture[picCount].height / scaleX;
                            pictureRun.AddPicture(byte2stream(SubPicToSort[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", 4930000, (int)(newHeight * 5000));
                        }
                        else
                        {
                            pictureRun.AddPicture(byte2stream(SubPicToSort[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", Mathf.Clamp(picTexture[picCount].width * 5000, 0, 4930000), picTexture[picCount].height * 5000);
                        }


                        while (j < ImageManager._instance.ImageDetail.Count - 1)
                        {
                            j++;
                            UnityEngine.Debug.Log(j);
                            if (ImageManager._instance.ImageDetail[j] == "Pictures")
                            {
                                picCount++;
                                // Pictures sharing a row go into one run, the same grouping as in
                                // AllPutOut, with the rows SortPic ordered with the pictures.
                                if (picRealIndex_Y[picCount - 1] == picRealIndex_Y[picCount])
                                {
                                    if (picTexture[picCount].width * 5000 > 4930000)
                                    {
                                        float scaleX = picTexture[picCount].width / 986.0f;
                                        float newHeight = picTexture[picCount].height / scaleX;
                                        pictureRun.AddPicture(byte2stream(SubPicToSort[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", 4930000, (int)(newHeight * 5000));
                                    }
                                    else
                                    {
                                        pictureRun.AddPicture(byte2stream(SubPicToSort[picCount]), (int)NPOI.XWPF.UserModel.PictureType.JPEG, "1.png", Mathf.Clamp(picTexture[picCount].width * 5000, 0, 4930000), picTexture[picCount].height * 5000);
                                    }
                                }
                                else
                                {
                                    picCount--;
                                    j--;
                                    UnityEngine.Debug.Log("break");
                                    break;
                                }
                            }
                            else
                            {
                                j--;
                                UnityEngine.Debug.Log("break");
                                break;
                            }
                        }
                    }
                }
            }

            if (DllScript.GetSaveFileName(Saveofn))
            {
                string[] splitSave = { "\0" };
                string[] splitSaveContent = Saveofn.file.Split(splitSave, System.StringSplitOptions.RemoveEmptyEntries);
                int indexSave = splitSaveContent[0].IndexOf("\\");
                SavePath = splitSaveContent[0].Insert(indexSave, "/");
                SavePath = SavePath.Replace(@"\", "/");
                FileInfo file = new System.IO.FileInfo(SavePath);
                // The dialog's owner is the foreground window at the time of the export.
                System.IntPtr handle = DllScript.GetForegroundWindow();
                if (file.Exists)
                {
                    int ret = DllScript.MessageBox(handle, SavePath.Substring(SavePath.LastIndexOf("/") + 1) + " 已存在， \n确认要覆盖文件吗", "确认导出为", DllScript.MB_OKCANCEL);
                    UnityEngine.Debug.Log(ret);
                    if (ret == 1)
                    {
                        FileStream newFileStream = new FileStream(SavePath, FileMode.Create);
                        doc.Write(newFileStream);
                        newFileStream.Close();
                        Invoke("AfterPutOut", 1.5f);

                    }
                }
                else
                {
                    FileStream newFileStream = new FileStream(SavePath, FileMode.Create);
                    doc.Write(newFileStream);
                    newFileStream.Close();
                    Invoke("AfterPutOut", 1.5f);
                }
            }
        }
        else
        {
            // With no page selected, only a log line is written.
            UnityEngine.Debug.Log("请选择要导出的文件");
        }
    }

    /// <summary>
    /// Enters delete mode. Toggles leave their ToggleGroup so several can be on at once, and the
    /// current page is deselected so it is not counted for deletion.
    /// </summary>
    void Delete()
    {
        // Delete mode locks the same buttons as proofreading and search, and swaps the page
        // navigator for the delete panel.
        ButtonManager.Instance().SetInteractableOnProofreadingOrSearchOrDelete(false);
        PagePanel.SetActive(false);
        DeletePanel.SetActive(true);
        pageAndDeleteText.text = "移除模式";
        deleteCloseBtn.gameObject.SetActive(true);
        deleteToast.SetActive(true);
        ToDelete = true;
        foreach (Transform item in content.transform)
        {
            // Removing the group lets each toggle be on or off independently.
            item.Find("Toggle").GetComponent<Toggle>().group = null;
            item.Find("Toggle/delete_bg").gameObject.SetActive(true);
        }
        if (ImageManager._instance.SelectPicNum != -1)
        {
            // GameObject.Find returns only active objects, so an inactive page is left selected.
            GameObject obj = GameObject.Find("Item_" + ImageManager._instance.SelectPicNum);
            if (obj != null)
            {
                obj.transform.Find("Toggle").GetComponent<Toggle>().isOn = false;
            }
        }
    }

    /// <summary>
    /// Opens the folder holding the exported file. SavePath must contain "/", which the path
    /// normalisation above guarantees.
    /// </summary>
    void AfterPutOut()
    {
        // Starting a process with a folder path lets the operating system shell open that folder.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = SavePath.Substring(0, SavePath.LastIndexOf("/")) });
    }
    //byte[]转stream  
    public Stream byte2stream(byte[] buffer)
    {
        // MemoryStream(byte[]) wraps the caller's array without copying it and starts at position
        // 0; the Seek only makes that explicit.
        Stream stream = new MemoryStream(buffer);
        stream.Seek(0, SeekOrigin.Begin);
        return stream;
    }
}
