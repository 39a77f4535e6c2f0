/*
 * Runs the account side of the main UI. Awake finds every panel under the object tagged "UI" and
 * wires the buttons, then either resumes a session from the token saved in PlayerPrefs or shows
 * the login panel. Login sends a phone number and a 4-character code, stores the returned token
 * and passes it to GetUserInfo, which reads the account's phone number and rebuilds both history
 * lists for that account. Recent file paths live in savefilePathForHistory and are saved as
 * PlayerPrefs keys prefixed by userPhoneNum. Recognition history lives in
 * LoadManager._instance.WXHistories and is saved as one line per entry in a per-account text file.
 * Both are written back under the signed-in number, so userPhoneNum must still hold it when a save
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using Object = UnityEngine.Object;

public class CountManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake to the running instance, so other code can reach AddHistoryList, ShowCodeToast
    /// or SaveWXHistory through it.
    /// </summary>
    public static CountManager _instance;

    /// <summary>
    /// 一些层级
    /// </summary>
    private Transform uiRoot;                      //UI根节点
    public Button userBtn;
    /// <summary>
    /// Phone number of the signed-in account, empty after sign-out. It prefixes every per-account
    /// PlayerPrefs key and names the history file, so it must be set before either history list is
    /// loaded or saved.
    /// </summary>
    public static string userPhoneNum;
    public Text user_phoneText;
    public GameObject phoneList;
    private Text list_countText;
    private Text monthLastText;
    private Text buyLastText;
    public Text inviteCountText;
    public Text inviteTimesText;
    private Text inviteCodeText;
    private Text getInviteCodeBtn_Text;
    private Button getInviteCodeBtn;
    private Button buyMathpix;
    private GameObject buyPanel;
    private Button buyPanel_closeBtn;
    private Button centerBtn;
    private Button wx_historiesBtn;
    private GameObject wx_historyPanel;
    private Transform wx_historyFiles;
    public Toggle selectAllBtn;
    /// <summary>
    /// Rows of the WX history list marked for deletion. The delete button removes each one from
    /// WXHistories, destroys it, and then empties this list.
    /// </summary>
    public List<GameObject> toDelete = new List<GameObject>();
    private Button historyDeleteBtn;
    /// <summary>
    /// Stored entry count read from PlayerPrefs. It is only logged, because the rows are built from
    /// the lines of the history file.
    /// </summary>
    private int wx_HistoryCount;
    private Button ExitBtn;
    private Button BackBtn;
    /// <summary>
    /// Seconds left before the verification-code button works again. Update counts it down only
    /// while the button is not interactable.
    /// </summary>
    private float GetCodeBtnTimer = 60;
    private Button GetCodeBtn;
    private GameObject loginPage;
    private InputField phoneNum;
    private InputField codeInput;
    private InputField inviteCode;
    private Button loginBtn;
    private GameObject wrongText;
    private Button loginCloseBtn;
    private GameObject successToast;

    /// <summary>
    /// Number of recent files stored for the account, read from the key
    /// "&lt;phone&gt;_fileHistoryCount".
    /// </summary>
    private int LastHistoryCount;
    public GameObject fileHistoryPrefab;
    public GameObject wxHistoryPrefab;
    private Transform historyFiles;
    private Button refreshHistory;

    public GameObject bootPage1;
    private Button nextbootPageBtn;
    private GameObject bootPage2;
    private Button endbootPageBtn;

    private void Awake()
    {
        _instance = this;

        // Every lookup below is a path relative to the object tagged "UI". Transform.Find returns
        // null for a path that does not match, so the GetComponent calls that follow rely on the
        // hierarchy being exactly as named.
        uiRoot = GameObject.FindGameObjectWithTag("UI").transform;
        userBtn = uiRoot.transform.Find("Panel/MainPage/count/phoneBtn").GetComponent<Button>();
        user_phoneText = userBtn.GetComponent<Text>();
        user_phoneText.text = string.Empty;
        // Listeners read fields such as phoneList and wx_historyPanel only when clicked, so
        // assigning those fields further down in Awake is enough. Opening the account panel resets
        // select-all, hides the history panel and requests the recognition count and invite
        // figures.
        userBtn.onClick.AddListener(() =>
        {
            phoneList.SetActive(true);
            selectAllBtn.isOn = false;
            wx_historyPanel.SetActive(false);
            StartCoroutine(LoadManager._instance.GetMathpixCount(FormulaRecognize._instance.leftCountText, monthLastText));
            StartCoroutine(LoadManager._instance.GetInviteUserCount(inviteCountText, inviteTimesText, 10));
        });
        phoneList = uiRoot.transform.Find("Panel/phoneList").gameObject;
        phoneList.SetActive(false);

        list_countText = phoneList.transform.Find("bottom_bg/userInfo_bg/phone").GetComponent<Text>();
        list_countText.text = string.Empty;
        monthLastText = phoneList.transform.Find("bottom_bg/indentityInfo_bg/monthLast1").GetComponent<Text>();
        monthLastText.text = "0";
        buyLastText = phoneList.transform.Find("bottom_bg/indentityInfo_bg/buyLast").GetComponent<Text>();//公式识别剩余次数
        buyLastText.text = "0/0";
        inviteCountText = phoneList.transform.Find("bottom_bg/invite_bg/inviteCount/Text").GetComponent<Text>();
        inviteCountText.text = "0";
        inviteTimesText = phoneList.transform.Find("bottom_bg/invite_bg/inviteTimes/Text").GetComponent<Text>();
        inviteTimesText.text = "0";
        inviteCodeText = phoneList.transform.Find("bottom_bg/invite_bg/InviteCode/Text").GetComponent<Text>();
        inviteCodeText.text = string.Empty;
        getInviteCodeBtn = phoneList.transform.Find("bottom_bg/invite_bg/getInviteCode").GetComponent<Button>();
        // The button label doubles as state. While it reads the initial "获取邀请码", a click requests
        // a code and passes both the code text and the label to the request. Otherwise the shown
        // code is copied to the system clipboard through TextEditor.
        getInviteCodeBtn.onClick.AddListener(() =>
        {
            if (getInviteCodeBtn_Text.text == "获取邀请码")
            {
                StartCoroutine(LoadManager._instance.GetInviteCode(inviteCodeText, getInviteCodeBtn_Text));
            }
            else 
            {                
                TextEditor textEditor = new TextEditor();
                textEditor.text = inviteCodeText.text;
                textEditor.SelectAll();
                textEditor.Copy();
            }
        });
        getInviteCodeBtn_Text = getInviteCodeBtn.transform.Find("Text").GetComponent<Text>();
        getInviteCodeBtn_Text.text = "获取邀请码";


        buyMathpix = phoneList.transform.Find("bottom_bg/mathpix_bg/buyMathpix").GetComponent<Button>();//购买次数按钮
        buyMathpix.onClick.AddListener(() =>
        {
            buyPanel.SetActive(true);
        });
        buyPanel = phoneList.transform.Find("Panel").gameObject;//购买次数弹窗
        buyPanel.SetActive(false);
        buyPanel_closeBtn = buyPanel.transform.Find("buyPanel/sure").GetComponent<Button>();
        buyPanel_closeBtn.onClick.AddListener(() =>
        {
            buyPanel.SetActive(false);
        });

        centerBtn = phoneList.transform.Find("top/center").GetComponent<Button>();//电脑公式识别中心按钮 返回上一级菜单
        centerBtn.onClick.AddListener(() =>
        {
            wx_historyPanel.SetActive(false);
        });

        wx_historiesBtn = phoneList.transform.Find("top/wxhistoryBtn").GetComponent<Button>(); //公式识别历史记录按钮
        // WXHistories and toDelete are emptied first because GetDataForWXHistory appends every
        // line of the history file. Without this, opening the panel a second time would double the
        // list.
        wx_historiesBtn.onClick.AddListener(() =>
        {
            LoadManager._instance.WXHistories.Clear();
            toDelete.Clear();
            selectAllBtn.isOn = false;
            GetDataForWXHistory();
            wx_historyPanel.SetActive(true);
        });
        wx_historyPanel = phoneList.transform.Find("history").gameObject;//公式识别历史记录面板
        wx_historyPanel.SetActive(false);
        wx_historyFiles = wx_historyPanel.transform.Find("bg/grid");//记录布局
        selectAllBtn = wx_historyPanel.transform.Find("bg/title_bg/selectAll").GetComponent<Toggle>();//全选按钮
        selectAllBtn.isOn = false;
        // Applies the select-all state to the child "Toggle" of every row currently in the grid.
        selectAllBtn.onValueChanged.AddListener((isOn) =>
        {
            for (int i = 0; i < wx_historyFiles.childCount; i++)
            {
                var selectToggle = wx_historyFiles.GetChild(i).Find("Toggle").GetComponent<Toggle>();
                selectToggle.isOn = selectAllBtn.isOn;
            }
        });
        historyDeleteBtn = wx_historyPanel.transform.Find("bg/title_bg/delete").GetComponent<Button>();//删除按钮
        // Each row is removed by its info, which is the full stored line, so the matching entry
        // leaves the shared list. SaveWXHistory then rewrites the file from what remains.
        historyDeleteBtn.onClick.AddListener(() =>
        {
            foreach (GameObject go in toDelete)
            {
                LoadManager._instance.WXHistories.Remove(go.GetComponent<OnClickWXHistoryBtn>().info);
                Destroy(go);
            }
            SaveWXHistory();
            toDelete.Clear();
        });

        ExitBtn = phoneList.transform.Find("top/exitBtn").GetComponent<Button>();//退出登录
        // Recent files are saved before userPhoneNum is cleared because the keys are built from
        // it. In the other order the list would be stored under keys with an empty prefix.
        // Clearing the token makes the next Awake show the login panel.
        ExitBtn.onClick.AddListener(() =>
        {
            user_phoneText.text = string.Empty;
            phoneList.SetActive(false);
            //保存本账号的最近文件，下次登录时读回
            PlayerPrefs.SetInt(userPhoneNum + "_fileHistoryCount", savefilePathForHistory.Count);
            for (int i = 0; i < savefilePathForHistory.Count; i++)
            {
                PlayerPrefs.SetString(userPhoneNum + "_file" + i, savefilePathForHistory[i]);
            }
            userPhoneNum = string.Empty;
            //清除token
            PlayerPrefs.SetString("token", string.Empty);
            ShowLoginPanel();
        });

        BackBtn = phoneList.transform.Find("top/back").GetComponent<Button>();//人工智能答疑返回第一层
        BackBtn.onClick.AddListener(() =>
        {
            phoneList.SetActive(false);
            wx_historyPanel.SetActive(false);
        });

        loginPage = uiRoot.transform.Find("Panel/MainPage/loginPanel").gameObject;//登录面板
        phoneNum = loginPage.transform.Find("bg/phoneNum").GetComponent<InputField>();//输入手机号
        codeInput = loginPage.transform.Find("bg/password").GetComponent<InputField>();//输入密码
        GetCodeBtn = loginPage.transform.Find("bg/getcodeBtn").GetComponent<Button>();//获取验证码按钮
        inviteCode = loginPage.transform.Find("bg/inviteCode").GetComponent<InputField>();//邀请码
        loginBtn = loginPage.transform.Find("bg/loginBtn").GetComponent<Button>();//登录按钮
        loginCloseBtn = loginPage.transform.Find("bg/closeBtn").GetComponent<Button>();//登录面板关闭按钮

        GetCodeBtn.onClick.AddListener(() =>
        {
            CheckPhone();
        });
        loginBtn.onClick.AddListener(() =>
        {
            StartCoroutine(Login());
        });
        loginCloseBtn.onClick.AddListener(() =>
        {
            // Closing the login panel is handed to LayoutManager.
            LayoutManager._instance.Close();
        });
        successToast = uiRoot.transform.Find("Panel/SuccessToast").gameObject;
        successToast.SetActive(false);

        historyFiles = uiRoot.transform.Find("Panel/MainPage/List/FileList/histories_bg/histories");//公式识别最近文件布局，加载最近文件
        refreshHistory = historyFiles.parent.Find("RefreshBtn").GetComponent<Button>();
        // Saves the current list, empties it and reloads it from PlayerPrefs. The Clear is needed
        // because GetDataForHistory appends to the list rather than replacing it.
        refreshHistory.onClick.AddListener(() =>
        {
            PlayerPrefs.SetInt(userPhoneNum + "_fileHistoryCount", savefilePathForHistory.Count);
            for (int i = 0; i < savefilePathForHistory.Count; i++)
            {
                PlayerPrefs.SetString(userPhoneNum + "_file" + i, savefilePathForHistory[i]);
            }
            savefilePathForHistory.Clear();
            GetDataForHistory();
        });

        bootPage1 = uiRoot.transform.Find("Panel/BootPage/boot1").gameObject;
        // The guide container starts hidden. Start shows it only on the first run.
        bootPage1.transform.parent.gameObject.SetActive(false);
        bootPage1.SetActive(false);
        nextbootPageBtn = bootPage1.transform.Find("nextBtn").GetComponent<Button>();
        nextbootPageBtn.onClick.AddListener(() => {
            bootPage1.SetActive(false);
            bootPage2.SetActive(true);
        });
        bootPage2 = uiRoot.transform.Find("Panel/BootPage/boot2").gameObject;
        bootPage2.SetActive(false);
        endbootPageBtn = bootPage2.transform.Find("startBtn").GetComponent<Button>();
        // Finishing the guide hides the container and the page and sets
        // InterceptKeys.GetQuickKeyDown to false.
        endbootPageBtn.onClick.AddListener(() => {
            bootPage2.transform.parent.gameObject.SetActive(false);
            bootPage2.SetActive(false);
            InterceptKeys.GetQuickKeyDown = false;
            UnityEngine.Debug.LogError("GetQuickKeyDown可用");
        });

        //获取存储的token
        string token = PlayerPrefs.GetString("token", string.Empty);
        // A non-empty stored token resumes the session through GetUserInfo without a login. An
        // empty token means the user never signed in or signed out, and the login panel is shown
        // instead.
        if (token != string.Empty)
        {
            StartCoroutine(GetUserInfo(token));
        }
        else
        {
            loginPage.SetActive(true);
        }
    }

    private void Start()
    {
        //第一次运行时显示开机引导
        if (PlayerPrefs.GetInt("showBootPage", 1) == 1)
        {
            // The default of 1 makes a fresh install show the guide. Writing 0 right away means
            // the guide appears only on the first run, even if it is never finished.
            PlayerPrefs.SetInt("showBootPage", 0);
            bootPage1.transform.parent.gameObject.SetActive(true);
            bootPage1.SetActive(true);
        }
    }

    /// <summary>
    /// 检查手机号是否正确
    /// </summary>
    private void CheckPhone()
    {
        // Accepts exactly 11 digits: a prefix of 13x, 14x, 17x, 18x, 150–153, 155–159, 166, 198 or
        // 199, followed by 8 digits. For example, 13812345678 matches, 15412345678 fails at "154",
        // and a 10-digit number fails the anchors.
        string phone = @"^(((13[0-9])|(15([0-3]|[5-9]))|(16[6])|(19[89])|(18[0-9])|(17[0-9])|(14[0-9]))\d{8})$";
        if (phoneNum.text != string.Empty && Regex.IsMatch(phoneNum.text, phone))
        {
            //请求
            UnityEngine.Debug.Log("手机号正确");
            // Disabling the button also starts the countdown in Update, which enables it again
            // after 60 seconds.
            GetCodeBtn.interactable = false;//防止重复点击
            StartCoroutine(Getcode());
        }
        else
        {
            successToast.transform.Find("Text").GetComponent<Text>().text = "请检查手机号是否正确！";
            StartCoroutine(ShowCodeToast(successToast));
        }
    }

    private void Update()
    {
        // Example: after 0.4 s the timer is 59.6 and the label reads "59s", since the cast
        // truncates. Once the timer reaches 0 it resets to 60 and the label returns to "获取验证码".
        if (GetCodeBtn.interactable == false)
        {
            GetCodeBtnTimer -= Time.deltaTime;
            GetCodeBtn.GetComponent<Text>().text = (int)GetCodeBtnTimer + "s";
            if (GetCodeBtnTimer <= 0)
            {
                GetCodeBtnTimer = 60;
                GetCodeBtn.interactable = true;
                GetCodeBtn.GetComponent<Text>().text = "获取验证码";
            }
        }
    }

    /// <summary>
    /// 显示登录面板
    /// </summary>
    public void ShowLoginPanel()
    {
        //显示登录面板
        loginPage.SetActive(true);
        //清空登录信息
        codeInput.text = string.Empty;
        phoneNum.text = string.Empty;
        inviteCode.text = string.Empty;
        // Resetting the timer and enabling the button cancels any countdown left from the previous
        // attempt, so a new user can request a code at once.
        GetCodeBtnTimer = 60;
        GetCodeBtn.interactable = true;
        GetCodeBtn.GetComponent<Text>().text = "获取验证码";
        list_countText.text = string.Empty;
        monthLastText.text = "0/0";
        buyLastText.text = "0/0";
        inviteCountText.text = "0";
        inviteTimesText.text = "0";
        getInviteCodeBtn_Text.text = "获取邀请码";
        inviteCodeText.text = string.Empty;
    }

    /// <summary>
    /// Posts the phone number to send_msg. A reply is only logged; a transport error sets
    /// UpdateManager.NotNetWork.
    /// </summary>
    private IEnumerator Getcode()
    {
        WWWForm form = new WWWForm();
        form.AddField("phone", phoneNum.text);
        form.AddField("app_key", CommonData.app_key.Replace("44","4"));
        WWW WWWSend = new WWW(CommonData.URL + "v1/app/ucenter/user/send_msg", form);
        yield return WWWSend;
        if (WWWSend.isDone)
        {
            if (WWWSend.error == null)
            {
                CommonData.WriteIntoTxt(WWWSend.text);
            }
            else
            {
                UnityEngine.Debug.Log(WWWSend.error);
                UpdateManager.NotNetWork = true;       
            }
        }
    }

    /// <summary>
    /// 登录请求
    /// </summary>
    /// <returns></returns>
    private IEnumerator Login()
    {
        // Same phone pattern as CheckPhone, so a login cannot bypass the check made when the code
        // was requested.
        string phone = @"^(((13[0-9])|(15([0-3]|[5-9]))|(16[6])|(19[89])|(18[0-9])|(17[0-9])|(14[0-9]))\d{8})$";
        if (phoneNum.text != string.Empty && Regex.IsMatch(phoneNum.text, phone))
        {
            //请求
            if (codeInput.text != string.Empty && codeInput.text.Length == 4)
            {
                // Reached only with a valid phone number and a code of exactly 4 characters. Any
                // other code shows the error toast without sending a request.
                WWWForm form = new WWWForm();
                form.AddField("phone", phoneNum.text);
                form.AddField("app_key", CommonData.app_key.Replace("44", "4"));
                form.AddField("code", codeInput.text);
                form.AddField("platform", "PC");
                // invite_code is sent only when the field is filled.
                if (inviteCode.text != string.Empty)
                {
                    form.AddField("invite_code", inviteCode.text);
                }
                WWW WWWLogin = new WWW(CommonData.URL + "v1/app/ucenter/user/login", form);
                yield return WWWLogin;
                if (WWWLogin.isDone)
                {
                    if (WWWLogin.error == null)
                    {
                        CommonData.WriteIntoTxt(WWWLogin.text);
                        JsonData jsonData = JsonMapper.ToObject(WWWLogin.text);
                        // A reply code of 0 means success. Any other value is shown to the user as
                        // a wrong verification code.
                        if ((int)jsonData["code"] == 0)
                        {
                            loginPage.SetActive(false);

                            //存储token
                            string token = jsonData["data"]["x-token"].ToString();
                            // The token is kept so the next Awake can resume the session without a
                            // login.
                            PlayerPrefs.SetString("token", token);
                            //获取信息
                            StartCoroutine(GetUserInfo(token));
                        }
                        else
                        {
                            successToast.transform.Find("Text").GetComponent<Text>().text = "验证码错误！";
                            StartCoroutine(ShowCodeToast(successToast));
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.Log(WWWLogin.error);
                        UpdateManager.NotNetWork = true;
                    }
                }
            }
            else
            {
                successToast.transform.Find("Text").GetComponent<Text>().text = "验证码错误！";
                StartCoroutine(ShowCodeToast(successToast));
            }
        }
        else
        {
            successToast.transform.Find("Text").GetComponent<Text>().text = "请检查手机号是否正确！";
            StartCoroutine(ShowCodeToast(successToast));
        }
    }

    /// <summary>
    /// Shows the given object, waits 1.5 seconds of scaled time, then hides it.
    /// </summary>
    public IEnumerator ShowCodeToast(GameObject obj)
    {
        obj.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        obj.SetActive(false);
    }

    /// <summary>
    /// 获取用户信息
    /// </summary>
    /// <returns></returns>
    private IEnumerator GetUserInfo(string token)
    {
        // The token goes both in the form body and in the X-Token header of the add_use_count
        // request.
        string requestdata = "X-Token=" + token;
        byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(requestdata);
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("X-Token", token);
        WWW getinfo = new WWW(CommonData.URL + "v1/app/ucenter/user/add_use_count", postBytes, header);
        yield return getinfo;

        if (getinfo.isDone)
        {
            if (getinfo.error == null)
            {
                JsonData jsonData = JsonMapper.ToObject(getinfo.text);
                if ((int)jsonData["code"] == 0)
                {
                    // On success the account's phone number becomes userPhoneNum. That must happen
                    // before the history loads below, whose keys and file name depend on it.
                    var UseCount = (int)jsonData["data"]["TotalUseCount"];
                    userPhoneNum = jsonData["data"]["Phone"].ToString();
                    user_phoneText.text = "账号：" + userPhoneNum;
                    list_countText.text = userPhoneNum;
                    CommonData.WriteIntoTxt("TotalUseCount:"+UseCount);
                    StartCoroutine(FirstPageManager._instance.GetVersion(true));
                    StartCoroutine(LoadManager._instance.GetMathpixCount(FormulaRecognize._instance.leftCountText, monthLastText));//获取公式识别次数
                    // GetDataForHistory and GetDataForWXHistory append what is stored for this
                    // account to these lists, so they are emptied first: no duplicates, and
                    // nothing of an account signed out before.
                    savefilePathForHistory.Clear();
                    GetDataForHistory();
                    LoadManager._instance.WXHistories.Clear();
                    GetDataForWXHistory();
                }
                else
                {
                    // A non-zero code shows the login panel again but leaves the stored token in
                    // place.
                    UnityEngine.Debug.Log("一年到期");
                    loginPage.SetActive(true);
                }
            }
            else
            {
                // A transport failure signs out completely: it sets the network flag, clears the
                // phone number and token, and resets the login panel.
                CommonData.WriteIntoTxt("获取用户信息 出 错" + getinfo.error);//获取用户信息 出 错Cannot connect to destination host
                UpdateManager.NotNetWork = true;
                //清除token，重新登录
                user_phoneText.text = string.Empty;
                userPhoneNum = string.Empty;
                PlayerPrefs.SetString("token", string.Empty);
                ShowLoginPanel();
            }
        }
    }

    //加载公式识别和函数作图的历史文件
    private void GetDataForHistory()
    {
        foreach (Transform fileChild in historyFiles)
        {
            // Old rows are removed before the stored list is rebuilt into new ones.
            Destroy(fileChild.gameObject);
        }
        System.Threading.Thread.Sleep(100);
        // Reads the count key and then "<phone>_file0" up to "_file" plus count minus one, as
        // written by the save loops. A missing count gives 0, and nothing is loaded.
        LastHistoryCount = PlayerPrefs.GetInt(userPhoneNum +"_fileHistoryCount", 0);
        for (int i = 0; i < LastHistoryCount; i++)
        {
            string history = PlayerPrefs.GetString(userPhoneNum + "_file" + i);
            savefilePathForHistory.Add(history);
        }
        // Rows are built from the highest index down, so the path saved last, the newest, appears
        // first.
        for (int i = LastHistoryCount - 1; i >= 0; i--)
        {
            string path = PlayerPrefs.GetString(userPhoneNum + "_file" + i);
            // Example: "C:\docs\scan.Jpg" gives the suffix "JPG" and the name "scan.Jpg". A path
            // without a dot uses the whole path as its suffix, falls to default, and keeps the
            // prefab's own image.
            string suffix = path.Substring(path.LastIndexOf(".") + 1).ToUpper();
            string fileName = path.Substring(path.LastIndexOf("\\") + 1);
            GameObject file = Instantiate(fileHistoryPrefab, historyFiles);
            file.name = "file" + i;
            // Names longer than 13 characters show their first 12 followed by "...". A name of
            // exactly 13 characters is shown whole.
            if (fileName.Length > 13)
            {
                file.transform.Find("Text").GetComponent<Text>().text = fileName.Substring(0, 12) + "...";
            }
            else
            {
                file.transform.Find("Text").GetComponent<Text>().text = fileName;
            }
            // The full path is stored on the row's OnClickHistoryItem.
            file.GetComponent<OnClickHistoryItem>().path = path;
            switch (suffix)
            {
                case "JPG":
                    file.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("jpg");
                    break;
                case "JPEG":
                    file.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("jpeg");
                    break;
                case "BMP":
                    file.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("bmp");
                    break;
                case "PNG":
                    file.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("png");
                    break;
                case "PDF":
                    file.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("pdf");
                    break;
                default:
                    break;
            }
        }
    }
    //加载电脑公式识别历史识别
    private void GetDataForWXHistory()
    {
        foreach (Transform fileChild in wx_historyFiles)
        {
            Destroy(fileChild.gameObject);
        }
        System.Threading.Thread.Sleep(100);
        wx_HistoryCount = PlayerPrefs.GetInt(userPhoneNum +"_wxHistoryCount", 0);
        UnityEngine.Debug.Log("历史数据：" + wx_HistoryCount);
        // The file sits one level above persistentDataPath and is named by phone number. It is the
        // same path SaveWXHistory writes.
        FileInfo file = new FileInfo(Application.persistentDataPath + @"/../" + userPhoneNum + "_HISTORY.txt");
        //执行字符串读取
        if (file.Exists)
        {
            StreamReader sr = file.OpenText();
            while (!sr.EndOfStream)
            {
                // Each line becomes one entry, appended after whatever the shared list already
                // holds.
                LoadManager._instance.WXHistories.Add(sr.ReadLine());
            }
            sr.Dispose();
            sr.Close();
        }
        else {
            // Without a file, the stored count for the account is reset to 0.
            PlayerPrefs.SetInt(userPhoneNum + "_wxHistoryCount", 0);
        }

        // Rows are created from the last entry back, so the most recently added entry appears
        // first.
        for (int i = LoadManager._instance.WXHistories.Count - 1; i >= 0; i--)
        {
            string path = LoadManager._instance.WXHistories[i];
            // Each entry is path, then the literal "time", then the timestamp. It is cut at the last
            // "time", since the path may hold the word too: [0] is the path and [1] the shown time.
            string[] strSplit = { path.Substring(0, path.LastIndexOf("time")), path.Substring(path.LastIndexOf("time") + 4) };
            GameObject item = Instantiate(wxHistoryPrefab, wx_historyFiles);
            item.name = "file" + i;
            // info keeps the whole line so the delete button can find the exact entry in
            // WXHistories. filepath gets only the part before "time".
            item.GetComponent<OnClickWXHistoryBtn>().info = path;
            item.GetComponent<OnClickWXHistoryBtn>().filepath = strSplit[0];
            // Encoded "%2F" slashes are turned back into "/", and the text after the last "/" is
            // shown. For example, "a%2Fb%2Fc.png" shows "c.png".
            string filename = strSplit[0].Replace("%2F", "/");
            filename = filename.Substring(filename.LastIndexOf(@"/")+1);
            item.GetComponent<OnClickWXHistoryBtn>().fileName.text = filename;//file name
            item.GetComponent<OnClickWXHistoryBtn>().time.text = strSplit[1];//time
        }
    }

    /// <summary>
    /// Recent paths, oldest first and newest last. AddHistoryList keeps the list at five entries or
    /// fewer, with no duplicates.
    /// </summary>
    private List<string> savefilePathForHistory = new List<string>();
    //添加到最近记录里
    public void AddHistoryList(string path)
    {
        // Example with [a,b,c,d,e]: adding f drops the oldest, giving [b,c,d,e,f]. Adding c
        // instead moves it to the end, giving [a,b,d,e,c].
        if (!savefilePathForHistory.Contains(path))
        {
            if (savefilePathForHistory.Count < 5)
            {
                savefilePathForHistory.Add(path);
            }
            else
            {
                //按时间顺序存储，轮流覆盖，如满五个则删除最早的那个,添加最新的记录
                savefilePathForHistory.RemoveAt(0);
                savefilePathForHistory.Add(path);
            }
        }
        else
        {
            //顺序挪动
            savefilePathForHistory.Remove(path);
            savefilePathForHistory.Add(path);
        }
    }

    /// <summary>
    /// Saves the recent files under the current phone number, then passes persistentDataPath to
    /// UpdateManager._instance.deleteDirs. After that it writes the WX history to its file one
    /// level above that directory.
    /// </summary>
    private void OnDestroy()
    {
        UnityEngine.Debug.Log("Destroy");
        PlayerPrefs.SetInt(userPhoneNum +"_fileHistoryCount", savefilePathForHistory.Count);
        for (int i = 0; i < savefilePathForHistory.Count; i++)
        {
            PlayerPrefs.SetString(userPhoneNum + "_file" + i, savefilePathForHistory[i]);
        }
        UnityEngine.Debug.Log(UnityEngine.Application.persistentDataPath);
        DirectoryInfo dir = new DirectoryInfo(UnityEngine.Application.persistentDataPath);
        UnityEngine.Debug.Log(UnityEngine.Application.persistentDataPath);
        if (dir.Exists)
        {
            UpdateManager._instance.deleteDirs(dir);
        }
        SaveWXHistory();
    }

    public void SaveWXHistory()
    {
        // The count key is written first. The file is then replaced whole: any old file is deleted
        // and each entry is written as one line in list order, the format GetDataForWXHistory
        // reads back.
        PlayerPrefs.SetInt(userPhoneNum + "_wxHistoryCount", LoadManager._instance.WXHistories.Count);
        CommonData.WriteIntoTxt("写入wx历史记录：" + LoadManager._instance.WXHistories.Count);
        try
        {
            FileInfo file = new FileInfo(Application.persistentDataPath + @"/../" + userPhoneNum + "_HISTORY.txt");
            UnityEngine.Debug.Log(Application.persistentDataPath + @"/../" + userPhoneNum + "_HISTORY.txt");
            if (file.Exists)
            {
                file.Delete();
            }
            StreamWriter sw = file.CreateText();
            for (int i = 0; i < LoadManager._instance.WXHistories.Count; i++)
            {
                sw.WriteLine(LoadManager._instance.WXHistories[i]);//给文件添加数据  
            }
            sw.Flush();
            sw.Dispose();
            sw.Close();
        }
        catch (Exception e)
        {
            // Failures while writing the file are logged through CommonData.WriteIntoTxt and not
            // rethrown, so the count key may already hold the new value.
            CommonData.WriteIntoTxt(e.ToString());
        }
    }
}
