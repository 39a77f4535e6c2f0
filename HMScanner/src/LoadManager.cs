/*
 * Runs the app's web requests as Unity coroutines: reading local or remote files through WWW,
 * posting usage actions and feedback, fetching counts and invite data, and uploading images to OSS
 * targets before handing a host to a recognition callback. The server calls read the "token"
 * PlayerPrefs value into an X-Token header and parse the JSON reply with LitJson, checking "code"
 * or "stat" before touching any UI. Results are written straight into scene singletons such as
 * FirstPageManager, SecondPageManager, FormulaRecognize and ImageManager, so those must exist by
 * the time a request finishes. LoadManager._instance is set in Awake and is what other scripts
 * reach, such as RightMouseBtnListManager, which logs actions through it while handling rotate and
 * delete clicks in a right-click menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.IO;
using LitJson;
using System.Security.Cryptography;
using System;
using UnityEngine.Networking;
using System.Linq;
using System.IO.Compression;
using UnityEngine.Events;

/// <summary>
/// Single shared component: whichever instance runs Awake last becomes _instance, and other scripts
/// start these coroutines through it.
/// </summary>
public class LoadManager : MonoBehaviour
{
    /// <summary>
    /// Callback for LoadFile, taking bytes, texture and the part of the path after the last
    /// backslash; which of the first two are filled depends on the callback's method name.
    /// </summary>
    public delegate void FileHandler(byte[] bytes, Texture2D texture, string filename);
    /// <summary>
    /// Callback for UpLoadImage, taking the host of a successful upload, or null when nothing was
    /// uploaded.
    /// </summary>
    public delegate void ImageHandler(string url);
    public static LoadManager _instance;

    string app_key;
    string app_secret;

    /// <summary>
    /// URLs already queued by DownLoadWXList, used to skip them on later syncs; it starts empty for
    /// each LoadManager instance.
    /// </summary>
    List<string> WXFiles = new List<string>();
    /// <summary>
    /// Entries of the form url + "time" + create_time, capped in DownLoadWXList and saved through
    /// CountManager.SaveWXHistory.
    /// </summary>
    public List<string> WXHistories = new List<string>();

    void Awake()
    {
        _instance = this;
        // Every "44" in the configured value becomes "4"; AddBuryingPoint and FeedBack repeat the
        // same replacement on CommonData.app_key themselves.
        app_key = CommonData.app_key.Replace("44", "4");
        app_secret = CommonData.app_secret.Replace("44", "4");
    }

    /// <summary>
    /// Reads path, a file path or URL, with WWW and passes the result to fun with the name after
    /// the last backslash, e.g. "C:\imgs\a.png" gives "a.png"; a path with no backslash is passed
    /// whole, since LastIndexOf returns -1 and Substring(0) follows. On a load error fun is not
    /// called and FirstPageManager.loadNext is set so the caller's queue moves on.
    /// </summary>
    public IEnumerator LoadFile(WWW www, string path, FileHandler fun)
    {
        // Lets textures from earlier loads that nothing references any more be freed before a new
        // one is created.
        Resources.UnloadUnusedAssets();
        WWW _www = new WWW(path);//路径对本文件进行读取
        yield return _www;//等待读取结束

        try
        {
            if (_www.error != null)
            {
                Debug.LogError("LoadFile Error:" + _www.url + " ; " + _www.error);
                _www = null;
                FirstPageManager._instance.loadNext = true;
            }
            else
            {
                if (_www.isDone)
                {
                    if (fun != null)
                    {
                        // Handlers are told apart by method name: GetImageToShow gets only the
                        // texture, LoadPDFOK only the bytes, and any other gets both. Renaming
                        // either handler moves it into the last branch.
                        if (fun.Method.Name == "GetImageToShow")
                        {
                            fun(null, _www.texture, path.Substring(path.LastIndexOf('\\') + 1));
                        }
                        else if (fun.Method.Name == "LoadPDFOK")
                        {
                            Debug.Log(fun.Method.Name);
                            fun(_www.bytes, null, path.Substring(path.LastIndexOf('\\') + 1));
                        }
                        else
                        {
                            fun(_www.bytes, _www.texture, path.Substring(path.LastIndexOf('\\') + 1));
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Exceptions from reading the result or from inside fun are logged here, so the
            // coroutine still ends normally.
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Posts one form-encoded action record; the reply is only written to the log file and a failed
    /// request is ignored.
    /// </summary>
    IEnumerator AddBuryingPoint(string url, string token, string appKey, string version, string actionName)
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", token);
        string data = "version=" + version + "&app_key=" + appKey + "&action=" + actionName + "&platform=PC";
        byte[] postData = Encoding.UTF8.GetBytes(data);
        WWW www = new WWW(url, postData, headers);
        yield return www;
        if (www.isDone && www.error == null)
        {
            CommonData.WriteIntoTxt("AddBuryingPoint-->" + actionName + ":"+ www.text);
        }
    }

    /// <summary>
    /// Starts the logging coroutine without waiting on it; nothing is sent while the stored token
    /// is empty.
    /// </summary>
    public void AddBuryingPoint(string actionName)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        string appKey = CommonData.app_key.Replace("44", "4");
        // Falls back to CommonData.Version when no nowVersion preference has been saved.
        string version = PlayerPrefs.GetString("nowVersion", CommonData.Version);
        if (token != string.Empty)
        {
            StartCoroutine(AddBuryingPoint(CommonData.URL + "v1/app/appcenter/user/action_log/add", token, appKey, version, actionName));
        }
    }

    /// <summary>
    /// Gets a server timestamp, then upload instructions for fileName, PUTs the bytes to each OSS
    /// target, and calls fun with a host on success, or with null once when nothing was uploaded.
    /// item is not used. fun must not be null, because its method name is read before any request
    /// is made.
    /// </summary>
    public IEnumerator UpLoadImage(byte[] bytes, ClickImageDown item, string fileName, ImageHandler fun)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", token);

        // The server time fetched first becomes upload_time on the recognizer picked by fun's
        // method name; if the request fails or the code is non-zero, the local Timer() value is
        // used instead, except for MathPix, which only ever receives the server value.
        WWW _www = new WWW(CommonData.URL + "v1/app/appcenter/user/time/timestamp_ms", null, headers);
        yield return _www;

        if (_www.isDone)
        {
            if (_www.error == null)
            {
                JsonData data = JsonMapper.ToObject(_www.text);
                if (((int)data["code"]) == 0)
                {
                    if (fun.Method.Name == "OCRIdentify" || fun.Method.Name == "MathPix")
                    {
                        // Appending "" turns the JSON number into its text form, e.g. 123456
                        // becomes "123456".
                        FormulaRecognize._instance.upload_time = data["data"] + "";
                    }
                    else if (fun.Method.Name == "To_OCRIdentify")
                    {
                        ImageManager._instance.upload_time = data["data"] + "";
                    }
                }
                else
                {
                    if (fun.Method.Name == "OCRIdentify")
                    {
                        FormulaRecognize._instance.upload_time = Timer();
                    }
                    else if (fun.Method.Name == "To_OCRIdentify")
                    {
                        ImageManager._instance.upload_time = Timer();
                    }
                }
            }
            else
            {
                if (fun.Method.Name == "OCRIdentify")
                {
                    FormulaRecognize._instance.upload_time = Timer();
                }
                else if (fun.Method.Name == "To_OCRIdentify")
                {
                    ImageManager._instance.upload_time = Timer();
                }
            }
        }


        // fileName goes into the query string unescaped; ToGetFormulaByte passes a lowercase hex
        // hash plus ".png", which contains only URL-safe characters.
        WWW www = new WWW(CommonData.URL + "v1/app/appcenter/user/upload/upload_info?file_name=" + fileName, null, headers);
        yield return www;
        // Becomes true only when an OSS reply has stat == 1, and decides whether the null callback
        // at the end runs.
        bool uploaded = false;
        if (www.isDone && www.error == null)
        {
            JsonData data = JsonMapper.ToObject(www.text);
            if ((int)data["stat"] == 1)
            {
                JsonData jsondata = data["data"];
                if (jsondata != null)
                {
                    // Every OSS entry is tried in order, so fun can be called once per successful
                    // target, each time with that entry's own host.
                    for (int i = 0; i < jsondata.Count; i++)
                    {
                        if (jsondata[i]["type"] + "" == "OSS")
                        {

                            JsonData reqData = jsondata[i]["request_header"];

                            if (reqData != null)
                            {
                                string host = jsondata[i]["host"] + "";
                                // Sends the raw bytes with the signed headers exactly as the
                                // server returned them; the "method" header copies the entry's
                                // method field while the HTTP verb stays PUT.
                                UnityWebRequest request = UnityWebRequest.Put(host, bytes);
                                request.SetRequestHeader("Authorization", reqData["Authorization"] + "");
                                request.SetRequestHeader("Content-MD5", reqData["Content-MD5"] + "");
                                request.SetRequestHeader("Content-Type", reqData["Content-Type"] + "");
                                request.SetRequestHeader("x-oss-callback", reqData["x-oss-callback"] + "");
                                request.SetRequestHeader("x-oss-date", reqData["x-oss-date"] + "");
                                request.SetRequestHeader("method",jsondata[i]["method"] + "");

                                yield return request.SendWebRequest();
                                // A network or HTTP error is written to the log file and leaves
                                // uploaded unchanged, so the next entry is still tried.
                                if (request.isNetworkError || request.isHttpError)
                                {
                                    CommonData.WriteIntoTxt(request.error);
                                }
                                else
                                {
                                    Debug.Log("上传成功!"+ request.downloadHandler.text);
                                    JsonData requestData = JsonMapper.ToObject(request.downloadHandler.text);
                                    if (requestData != null)
                                    {
                                        // The OSS reply body is expected to be JSON with stat == 1
                                        // from the upload callback; any other reply counts as a
                                        // failed upload.
                                        if (((int)requestData["stat"]) == 1)
                                        {
                                            uploaded = true;
                                            // To_OCRIdentify and OCRIdentify receive the entry's
                                            // vpc_host, while any other handler, such as MathPix,
                                            // receives the public host.
                                            if (fun.Method.Name == "To_OCRIdentify")
                                            {
                                                Debug.Log("To_OCRIdentify");
                                                fun(jsondata[i]["vpc_host"] + "");
                                            }
                                            else if (fun.Method.Name == "OCRIdentify")
                                            {
                                                Debug.Log("OCRIdentify");
                                                fun(jsondata[i]["vpc_host"] + "");
                                            }
                                            else
                                            {
                                                Debug.Log("mathpix");
                                                fun(jsondata[i]["host"] + "");
                                            }
                                        }
                                    }
                                }
                                // Releases the request after either outcome, before the loop moves
                                // to the next entry.
                                request.Dispose();
                            }
                        }
                    }
                }
            }
        }
        // 上传失败（没有上传信息、上传出错或回复不是成功）：页面不再等待上传，回调得到 null，按识别失败结束
        if (!uploaded)
        {
            // Removes every entry whose first item equals fileName; when none matches, RemoveAll
            // removes nothing.
            ImageManager._instance.uploading.RemoveAll(p => p.Item1 == fileName);
            fun(null);
        }
    }

    /// <summary>
    /// Clears the three result texts and shows the progress panel first, so the previous
    /// recognition's text is gone while the new one loads.
    /// </summary>
    public void ToFormula(string path)
    {
        Debug.Log("公式识别");
        FormulaRecognize._instance.result_formulaText.text = string.Empty;
        FormulaRecognize._instance.latex1Text.text = string.Empty;
        FormulaRecognize._instance.latex2Text.text = string.Empty;

        FormulaRecognize._instance.progressPanel.SetActive(true);
        FormulaRecognize._instance.mathProgressImage.SetActive(true);

        StartCoroutine(ToGetFormulaByte(path));
    }
    /// <summary>
    /// Loads the image and names it by the MD5 of its bytes, so identical images get identical
    /// names, 32 hex characters plus ".png".
    /// </summary>
    IEnumerator ToGetFormulaByte(string path)
    {
        WWW www = new WWW(path);
        yield return www;
        if (www.isDone && www.error == null)
        {
            byte[] bytes = www.bytes;
            string fileName = GetMD5Hash(bytes) + ".png";
            // switch_formula 0 (also the default when unset) uses the internal OCR handler and
            // disables quicklyBtn; 1 uses MathPix and disables accurateBtn; any other value starts
            // no upload.
            int switchIndex = PlayerPrefs.GetInt("switch_formula", 0);
            if (switchIndex == 0)
            {
                CommonData.WriteIntoTxt("内部 OCR公式识别");
                FormulaRecognize._instance.quicklyBtn.interactable = false;
                // item is passed as null, and UpLoadImage never reads it.
                StartCoroutine(UpLoadImage(bytes, null, fileName, FormulaRecognize._instance.OCRIdentify));
            }
            else if (switchIndex == 1)
            {
                CommonData.WriteIntoTxt("MathPix公式识别");
                FormulaRecognize._instance.accurateBtn.interactable = false;
                StartCoroutine(UpLoadImage(bytes, null, fileName, FormulaRecognize._instance.MathPix));
            }
        }
    }

    //公式精准识别剩余次数
    public IEnumerator GetMathpixCount(Text leftCount, Text countList_monthLastText)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", token);
        WWW _www = new WWW(CommonData.URL + "v1/app/aiscanner/img/ocr/mathpix_count", null, headers);
        yield return _www;
        // On a failed request or non-zero code both labels keep their previous text.
        if (_www.isDone && _www.error == null)
        {
            Debug.Log(_www.text);
            JsonData data = JsonMapper.ToObject(_www.text);
            if ((int)data["code"] == 0)
            {
                leftCount.text = "*精准识别剩余次数：" + data["data"] + "";
                countList_monthLastText.text = data["data"] + "";
            }
        }
    }

    //意见反馈 
    public IEnumerator FeedBack(GameObject feedBackPage, InputField feedBackInput, InputField feedBackInputEmail, string msg)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        string version = PlayerPrefs.GetString("nowVersion", CommonData.Version);
        // The message is sent only while a token is stored; otherwise the attempt is only written
        // to the log file.
        if (token != string.Empty)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("X-Token", token);
            // msg is URL-encoded as a form value, so '&' or '=' in the user's text stay in it.
            string data = "version=" + version + "&app_key=" + CommonData.app_key.Replace("44", "4") + "&msg=" + Uri.EscapeDataString(msg) + "&platform=PC";
            byte[] postData = Encoding.UTF8.GetBytes(data);
            WWW www = new WWW(CommonData.URL + "v1/app/appcenter/user/feedback/", postData, headers);
            yield return www;
            if (www.isDone && www.error == null)
            {
                Debug.Log(www.text);
                JsonData _data = JsonMapper.ToObject(www.text);
                // Code 0 closes the page and clears both inputs; any other code keeps the inputs,
                // and both cases reuse successToast with different text. A failed request shows no
                // toast at all.
                if ((int)_data["code"] == 0)
                {
                    feedBackPage.SetActive(false);
                    //清空输入框
                    feedBackInput.text = string.Empty;
                    feedBackInputEmail.text = string.Empty;
                    //提示：反馈成功提示框
                    FirstPageManager._instance.successToast.transform.Find("Text").GetComponent<Text>().text = "您的反馈已经发送成功！";
                    StartCoroutine(FirstPageManager._instance.ShowCodeToast(FirstPageManager._instance.successToast));
                }
                else
                {
                    FirstPageManager._instance.successToast.transform.Find("Text").GetComponent<Text>().text = "服务异常，您的反馈未发送成功！";
                    StartCoroutine(FirstPageManager._instance.ShowCodeToast(FirstPageManager._instance.successToast));
                }
            }
        }
        else
        {
            CommonData.WriteIntoTxt("您账号已退出，反馈失败");
            yield break;
        }
    }

    // 同步微信小程序图片到批量识别中
    public IEnumerator DownLoadWXList()
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("X-Token", token);
        // Asks for up to 10000 uploads in a single page, so a longer list would be cut at that
        // size.
        WWW www = new WWW(CommonData.URL + "v1/app/appcenter/user/upload/upload_list?page=1&page_size=10000", null, header);
        yield return www;
        if (www.isDone)
        {
            if (www.error == null)
            {
                CommonData.WriteIntoTxt("获取微信小程序图片"+ www.text);
                JsonData data = JsonMapper.ToObject(www.text);
                if (data != null && (int)data["code"] == 0)
                {
                    JsonData jsondata = data["data"];
                    if (jsondata != null)
                    {
                        JsonData list = jsondata["list"];
                        if (list != null)
                        {
                            Debug.Log(list.Count);
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Only URLs not yet in WXFiles are queued into
                                // FirstPageManager.selectFilePath, so repeated syncs in one run
                                // don't queue an image twice.
                                if (!WXFiles.Contains(list[i]["url"] + ""))
                                {
                                    Debug.Log("新增" + list[i]["url"] + "");
                                    WXFiles.Add(list[i]["url"] + "");
                                    FirstPageManager._instance.selectFilePath.Enqueue(list[i]["url"] + "");

                                    // 记录历史批量识别
                                    string filePath = list[i]["url"] + "";
                                    // Keying on URL and create_time keeps an entry already stored
                                    // in WXHistories from being added again, e.g. "u" + "time" + 5
                                    // gives "utime5".
                                    string moreTime = filePath + "time"+ list[i]["create_time"];
                                    if (!WXHistories.Contains(moreTime))
                                    {
                                        // Removes the oldest only when Count > 10, so the list
                                        // settles at 11: at 10 the new key makes 11, at 11 one is
                                        // removed and the new one brings it back to 11.
                                        if(WXHistories.Count > 10)
                                        {
                                            WXHistories.RemoveAt(0);
                                        }
                                        CommonData.WriteIntoTxt("WXHistories：ADD" + moreTime);
                                        WXHistories.Add(moreTime);
                                    }
                                    // Saved for every newly queued URL, whether or not the history
                                    // changed.
                                    CountManager._instance.SaveWXHistory();
                                }
                            }
                            // Counts everything still waiting in selectFilePath, including paths
                            // queued before this sync, not only the ones just added.
                            if (FirstPageManager._instance.selectFilePath.Count > 0)
                            {
                                SecondPageManager._instance.stopRecognizeFile = false;
                                SecondPageManager._instance.stopOrContinueRecognizeText.text = "暂停";
                                FirstPageManager._instance.NotClickToOCR = true;

                                ButtonManager.Instance().SetinteractableInOCRProgress(false);

                                // Progress counters are reset only when no batch is showing its
                                // slider; otherwise the new paths simply join the running batch.
                                if (!SecondPageManager._instance.slider.activeInHierarchy)
                                {
                                    SecondPageManager._instance.sliderValue.value = 0;
                                    FirstPageManager._instance.hasIdentifyCount = 0;
                                    FirstPageManager._instance.hasIdentifyItem.Clear();
                                    FirstPageManager._instance.toIdentifyCount = 0;
                                    FirstPageManager._instance.first = true;
                                    FirstPageManager._instance.GetFile = true;
                                }
                            }
                            else
                            {
                                Debug.Log("暂无可同步的图片");
                                SecondPageManager._instance.ShowToast(SecondPageManager._instance.wxPanel);
                            }
                        }
                        else
                        {
                            Debug.Log("暂无可同步的图片");
                            SecondPageManager._instance.ShowToast(SecondPageManager._instance.wxPanel);
                        }
                    }
                }
            }
            else
            {
                // Only a failed request marks UpdateManager.NotNetWork; a non-zero code or missing
                // data shows nothing.
                Debug.Log("新增文件失败");
                UpdateManager.NotNetWork = true;
            }
        }
    }

    public IEnumerator GetInviteCode(Text inviteCode, Text getInviteCodeBtn_Text)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("X-Token", token);
        WWW www = new WWW(CommonData.URL + "v1/app/ucenter/user/info", null, header);
        yield return www;

        if (www.isDone && www.error == null)
        {
            Debug.Log("GetInviteCode->"+www.text);
            JsonData data = JsonMapper.ToObject(www.text);
            // A reply without data clears the code and resets the button text; a failed request or
            // non-zero code leaves both labels as they were.
            if (data != null && (int)data["code"] == 0)
            {
                JsonData jsondata = data["data"];
                if (jsondata != null)
                {
                    Debug.Log(jsondata["InviteCode"] + "");
                    inviteCode.text = jsondata["InviteCode"] + "";
                    getInviteCodeBtn_Text.text = "复制邀请码";
                }
                else
                {
                    inviteCode.text = string.Empty;
                    getInviteCodeBtn_Text.text = "获取邀请码";
                }

            }
        }
    }

    public IEnumerator GetInviteUserCount(Text inviteCount,Text inviteTimes, int times)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("X-Token", token);
        WWW www = new WWW(CommonData.URL + "v1/app/ucenter/user/invited_users", null, header);
        yield return www;

        if (www.isDone && www.error == null)
        {
            Debug.Log("GetInviteUserCount->"+www.text);
            JsonData data = JsonMapper.ToObject(www.text);
            if (data != null && (int)data["code"] == 0)
            {
                JsonData jsondata = data["data"];
                if (jsondata != null)
                {
                    // The count is the length of the data array and inviteTimes is that count
                    // times times, read back from the label's own text, e.g. 3 users with times 5
                    // show "3" and "15".
                    inviteCount.text = jsondata.Count.ToString();
                    inviteTimes.text = (int.Parse(inviteCount.text) * times).ToString();
                }
                else
                {
                    inviteCount.text = "0";
                    inviteTimes.text = "0";
                }
            }
        }
    }

    /// <summary>
    /// 计算字节数据的MD5值，返回小写32位十六进制字符串
    /// </summary>
    /// <param name="bytedata">要计算的字节数据</param>
    public static string GetMD5Hash(byte[] bytedata)
    {
        try
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] buffer = md5.ComputeHash(bytedata);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)           // 逐字节变为16进制字符
            {
                // "x2" keeps a leading zero, e.g. byte 10 becomes "0a" rather than "a".
                sb.Append(buffer[i].ToString("x2"));
            }
            return sb.ToString();
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception carrying only the inner message.
            throw new Exception("GetMD5Hash() fail,error:" + ex.Message);
        }
    }
    /// <summary>
    /// Base64 text that UrlEncode then turns into percent escapes byte by byte.
    /// </summary>
    private string ToBase64(byte[] bytes)
    {
        string base64 = System.Convert.ToBase64String(bytes);
        base64 = UrlEncode(base64);
        return base64;
    }
    /// <summary>
    /// Escapes every UTF-8 byte, letters and digits included, as "%" plus Convert.ToString in base
    /// 16, which is lowercase, e.g. "A" (65) gives "%41" and "+" (43) gives "%2b".
    /// </summary>
    public static string UrlEncode(string str)
    {
        StringBuilder builder = new StringBuilder();
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        for (int i = 0; i < bytes.Length; i++)
        {
            builder.Append("%" + Convert.ToString(bytes[i], 16));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Milliseconds from the Unix epoch to now, as text: the epoch is shifted to local time to
    /// match DateTime.Now, and ticks are 100 ns, so dividing by 10000 gives ms, e.g. 25,000,000
    /// ticks gives "2500".
    /// </summary>
    public string Timer()
    {
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
        long t = (DateTime.Now.Ticks - startTime.Ticks) / 10000;
        return t.ToString();
    }

    /// <summary>
    /// Returns the SHA-1 of the string's UTF-8 bytes as hex, 40 characters for the 20 hash bytes.
    /// </summary>
    public static string Sha1Signature(string str)
    {

        using (var sha1 = SHA1.Create())
        {
            byte[] hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("x2"));
            }
            sha1.Clear();
            return sb.ToString().ToLower();
        }
    }
}



/// <summary>
/// Right-click menu for one item in SecondPageManager's list; each button acts on
/// rightMouseBtnToDelete or the whole list and then destroys openRightMouseButtonList, closing the
/// menu.
/// </summary>
public class RightMouseBtnListManager : MonoBehaviour
{
    public Button RightMouseButtonList_leftRotateBtn;
    public Button RightMouseButtonList_rightRotateBtn;
    public Button RightMouseButtonList_deleteBtn;
    public Button RightMouseButtonList_deleteAllBtn;

    void Awake()
    {
        // The child names must match exactly; a missing child makes Find return null and the
        // GetComponent call throw.
        RightMouseButtonList_leftRotateBtn = transform.Find("leftRotateBtn").GetComponent<Button>();
        RightMouseButtonList_rightRotateBtn = transform.Find("rightRotateBtn").GetComponent<Button>();
        RightMouseButtonList_deleteBtn = transform.Find("deleteBtn").GetComponent<Button>();
        RightMouseButtonList_deleteAllBtn = transform.Find("deleteAllBtn").GetComponent<Button>();
    }

    void Start()
    {
        // Delete buttons are disabled only while a batch runs, meaning the slider is shown and
        // recognition isn't paused; this is read once in Start, so a later pause doesn't re-enable
        // them.
        if (SecondPageManager._instance.slider.activeInHierarchy && !SecondPageManager._instance.stopRecognizeFile)
        {
            RightMouseButtonList_deleteBtn.interactable = false;
            RightMouseButtonList_deleteAllBtn.interactable = false;
        }
        else
        {
            RightMouseButtonList_deleteBtn.interactable = true;
            RightMouseButtonList_deleteAllBtn.interactable = true;
        }

        // Left rotation passes false to ImageRotate and right rotation passes true, both for the
        // item the menu was opened on.
        RightMouseButtonList_leftRotateBtn.onClick.AddListener(() => {
            
            LoadManager._instance.AddBuryingPoint("RightMouseBtn_LeftRotate");
            SecondPageManager._instance.ImageRotate(false, SecondPageManager._instance.rightMouseBtnToDelete);
            Destroy(SecondPageManager._instance.openRightMouseButtonList);
        });

        RightMouseButtonList_rightRotateBtn.onClick.AddListener(() => {
            
            LoadManager._instance.AddBuryingPoint("RightMouseBtn_RightRotate");
            SecondPageManager._instance.ImageRotate(true, SecondPageManager._instance.rightMouseBtnToDelete);
            Destroy(SecondPageManager._instance.openRightMouseButtonList);
        });

        // Adds that one item's name to itemToDelete and lets SureToDelete act on the whole pending
        // list.
        RightMouseButtonList_deleteBtn.onClick.AddListener(() => {
            Debug.Log("delete");
            SecondPageManager._instance.itemToDelete.Add(SecondPageManager._instance.rightMouseBtnToDelete);
            Debug.Log("要移出个数：" + SecondPageManager._instance.itemToDelete.Count);
            SecondPageManager._instance.SureToDelete();

            Destroy(SecondPageManager._instance.openRightMouseButtonList);
        });

        RightMouseButtonList_deleteAllBtn.onClick.AddListener(() => {

            // Queues every child of content by its GameObject name, so deletion is matched by
            // name.
            foreach (Transform item in SecondPageManager._instance.content)
            {
                SecondPageManager._instance.itemToDelete.Add(item.name);
            }
            Debug.Log("要移出个数："+ SecondPageManager._instance.itemToDelete.Count);
            SecondPageManager._instance.SureToDelete();
            Destroy(SecondPageManager._instance.openRightMouseButtonList);
        });
    }
}
