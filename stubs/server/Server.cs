// Stand-in for the recognition web service the program calls (CommonData.URL points at it):
// a small working replacement serving on 127.0.0.1 from its own state in memory; the accounts
// and tokens are also kept in one file in its own folder (AccountsFile), read at its start.
// - accounts: SMS codes (printed on this console: the SMS stand-in), login with invite codes,
//   tokens, use counts, invited users;
// - app centre: latest version (a setting) with a zip of the update folder, usage events,
//   feedback, the server's clock, uploads (upload_info, then a PUT of the bytes it signed),
//   the phone mini-app's upload list (the images in the mini-app folder);
// - recognition with Debian's tesseract: page recognition (hOCR text lines and picture regions,
//   in reading order) and the two formula recognizers, which answer what tesseract reads as
//   LaTeX text (no served package reads formulas); the accurate one counts mathpix_count down.
// Usage: HMScannerServer.exe [--port 8700] [--version 1.2.0] [--update-content TEXT]
//        [--update-folder DIR] [--miniapp-folder DIR] [--mathpix 10]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using LitJson;

namespace HMScannerServer
{
    public class Server
    {
        class User
        {
            public string Phone;
            public string InviteCode;
            public string InvitedBy;
            public int TotalUseCount;
            public int MathpixLeft;
        }

        class Accounts
        {
            public Dictionary<string, User> Users;
            public Dictionary<string, string> Tokens;
        }

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly Dictionary<string, string> codes = new Dictionary<string, string>();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> signatures = new Dictionary<string, string>();
        readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();
        readonly Random random = new Random();
        public readonly List<string> Feedback = new List<string>();
        public readonly List<string> Actions = new List<string>();

        public int Port = 8700;
        public string Version = "1.2.0";
        public string UpdateContent = "修复已知问题";
        public string UpdateFolder = "update";
        public string MiniAppFolder = "miniapp";
        public int MathpixCount = 10;
        public string AccountsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");

        public string Base { get { return "http://127.0.0.1:" + Port + "/"; } }

        public static void Main(string[] args)
        {
            Server server = new Server();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": server.Port = int.Parse(args[i + 1]); break;
                    case "--version": server.Version = args[i + 1]; break;
                    case "--update-content": server.UpdateContent = args[i + 1]; break;
                    case "--update-folder": server.UpdateFolder = args[i + 1]; break;
                    case "--miniapp-folder": server.MiniAppFolder = args[i + 1]; break;
                    case "--mathpix": server.MathpixCount = int.Parse(args[i + 1]); break;
                    default: throw new ArgumentException("unknown setting " + args[i]);
                }
            }
            server.Start();
            Console.WriteLine("Service stand-in on " + server.Base + " (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            if (File.Exists(AccountsFile))
            {
                Accounts saved = JsonMapper.ToObject<Accounts>(File.ReadAllText(AccountsFile));
                foreach (KeyValuePair<string, User> u in saved.Users) users[u.Key] = u.Value;
                foreach (KeyValuePair<string, string> t in saved.Tokens) tokens[t.Key] = t.Value;
            }
            listener.Prefixes.Add(Base);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        void SaveAccounts()
        {
            File.WriteAllText(AccountsFile, JsonMapper.ToJson(new Accounts { Users = users, Tokens = tokens }));
        }

        void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            int status = 200;
            byte[] answer;
            try
            {
                answer = Handle(req, body, ref status);
            }
            catch (Exception e)
            {
                Console.WriteLine("Server error: " + e);
                status = 500;
                answer = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        byte[] Handle(HttpListenerRequest req, byte[] body, ref int status)
        {
            string path = req.Url.AbsolutePath.TrimStart('/');
            NameValueCollection form = HttpUtility.ParseQueryString(req.HttpMethod == "GET" ? req.Url.Query.TrimStart('?') : Encoding.UTF8.GetString(body));
            string token = req.Headers["X-Token"];
            lock (gate)
            {
                User user = token != null && tokens.ContainsKey(token) ? users[tokens[token]] : null;
                if (path.StartsWith("oss/"))
                {
                    return Oss(req, path.Substring(4), body, ref status);
                }
                if (path.StartsWith("miniapp/"))
                {
                    return File.ReadAllBytes(Path.Combine(MiniAppFolder, Uri.UnescapeDataString(path.Substring(8))));
                }
                switch (path)
                {
                    case "update.zip": return UpdateZip();
                    case "v1/app/ucenter/user/send_msg": return SendMessage(form);
                    case "v1/app/ucenter/user/login": return Login(form);
                    case "v1/app/appcenter/version/latest":
                        return Ok(new JsonData { ["Version"] = Version, ["UpdateContent"] = UpdateContent, ["Url"] = Base + "update.zip" });
                    case "v1/app/appcenter/user/time/timestamp_ms":
                        return Ok((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
                }
                if (user == null)
                {
                    return Answer(401, "请先登录", null);
                }
                switch (path)
                {
                    case "v1/app/ucenter/user/add_use_count":
                        user.TotalUseCount++;
                        SaveAccounts();
                        return Ok(new JsonData { ["TotalUseCount"] = user.TotalUseCount, ["Phone"] = user.Phone });
                    case "v1/app/ucenter/user/info":
                        return Ok(new JsonData { ["InviteCode"] = user.InviteCode, ["Phone"] = user.Phone });
                    case "v1/app/ucenter/user/invited_users":
                        JsonData invited = new JsonData();
                        invited.SetJsonType(JsonType.Array);
                        foreach (User u in users.Values.Where(u => u.InvitedBy == user.Phone)) invited.Add(new JsonData { ["Phone"] = u.Phone });
                        return Ok(invited);
                    case "v1/app/appcenter/user/action_log/add":
                        Actions.Add(user.Phone + " " + form["action"]);
                        return Ok(null);
                    case "v1/app/appcenter/user/feedback/":
                        Feedback.Add(user.Phone + " " + form["msg"]);
                        Console.WriteLine("[feedback] " + user.Phone + ": " + form["msg"]);
                        return Ok(null);
                    case "v1/app/appcenter/user/upload/upload_info": return UploadInfo(req.QueryString["file_name"]);
                    case "v1/app/appcenter/user/upload/upload_list": return UploadList();
                    case "v1/app/aiscanner/img/ocr/mathpix_count": return Ok(user.MathpixLeft);
                    case "v1/app/aiscanner/img/ocr/general": return PageRecognition(Image(form["url"]));
                    case "v1/app/aiscanner/img/ocr/formula": return Ok(new JsonData { ["latex"] = Formula(Image(form["url"])) });
                    case "v1/app/aiscanner/img/ocr/mathpix":
                        if (user.MathpixLeft <= 0) return Answer(1, "精准识别次数不足", null);
                        user.MathpixLeft--;
                        SaveAccounts();
                        return Ok(new JsonData { ["latex"] = Formula(Image(form["url"])), ["count"] = user.MathpixLeft });
                }
            }
            status = 404;
            return Encoding.UTF8.GetBytes("not found");
        }

        static byte[] Answer(int code, string msg, object data)
        {
            JsonData json = new JsonData { ["code"] = code, ["msg"] = msg };
            json["data"] = data is JsonData || data == null ? (JsonData)data : new JsonData(data);
            return Encoding.UTF8.GetBytes(json.ToJson());
        }

        static byte[] Ok(object data) { return Answer(0, "ok", data); }

        byte[] SendMessage(NameValueCollection form)
        {
            string code = random.Next(0, 10000).ToString("0000");
            codes[form["phone"]] = code;
            Console.WriteLine("[SMS] " + form["phone"] + ": " + code);
            return Ok(null);
        }

        byte[] Login(NameValueCollection form)
        {
            string phone = form["phone"];
            string code;
            if (phone == null || !codes.TryGetValue(phone, out code) || code != form["code"])
            {
                return Answer(1001, "验证码错误", null);
            }
            codes.Remove(phone);
            User user;
            if (!users.TryGetValue(phone, out user))
            {
                user = new User { Phone = phone, InviteCode = random.Next(100000, 1000000).ToString(), MathpixLeft = MathpixCount };
                User inviter = users.Values.FirstOrDefault(u => u.InviteCode == form["invite_code"]);
                if (inviter != null) user.InvitedBy = inviter.Phone;
                users[phone] = user;
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = phone;
            SaveAccounts();
            return Ok(new JsonData { ["x-token"] = token });
        }

        byte[] UpdateZip()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    string root = Path.GetFullPath(UpdateFolder);
                    if (Directory.Exists(root))
                    {
                        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                        {
                            ZipArchiveEntry entry = zip.CreateEntry(file.Substring(root.Length + 1).Replace('\\', '/'));
                            using (Stream s = entry.Open())
                            {
                                byte[] bytes = File.ReadAllBytes(file);
                                s.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>The OSS target for one upload: the file name is the MD5 of the content, so the
        /// server signs that MD5, and the PUT must carry this signature and a body of that MD5.</summary>
        byte[] UploadInfo(string fileName)
        {
            string md5 = Convert.ToBase64String(Enumerable.Range(0, 16).Select(i => Convert.ToByte(fileName.Substring(i * 2, 2), 16)).ToArray());
            string signature = "OSS " + Guid.NewGuid().ToString("N");
            signatures[fileName] = signature;
            JsonData header = new JsonData
            {
                ["Authorization"] = signature,
                ["Content-MD5"] = md5,
                ["Content-Type"] = "image/png",
                ["x-oss-callback"] = "stat",
                ["x-oss-date"] = DateTime.UtcNow.ToString("r"),
            };
            JsonData target = new JsonData
            {
                ["type"] = "OSS",
                ["host"] = Base + "oss/" + fileName,
                ["vpc_host"] = Base + "oss/" + fileName,
                ["method"] = "PUT",
                ["request_header"] = header,
            };
            JsonData list = new JsonData();
            list.Add(target);
            return Encoding.UTF8.GetBytes(new JsonData { ["stat"] = 1, ["data"] = list }.ToJson());
        }

        byte[] Oss(HttpListenerRequest req, string name, byte[] body, ref int status)
        {
            if (req.HttpMethod == "GET" && uploads.ContainsKey(name)) return uploads[name];
            string signature;
            string md5 = Convert.ToBase64String(MD5.Create().ComputeHash(body));
            if (req.HttpMethod != "PUT" || !signatures.TryGetValue(name, out signature) || req.Headers["Authorization"] != signature || req.Headers["Content-MD5"] != md5)
            {
                status = 403;
                return Encoding.UTF8.GetBytes("{\"stat\":0,\"msg\":\"signature does not match\"}");
            }
            uploads[name] = body;
            return Encoding.UTF8.GetBytes("{\"stat\":1}");
        }

        byte[] UploadList()
        {
            JsonData list = new JsonData();
            list.SetJsonType(JsonType.Array);
            if (Directory.Exists(MiniAppFolder))
            {
                foreach (FileInfo file in new DirectoryInfo(MiniAppFolder).GetFiles().OrderBy(f => f.LastWriteTime))
                {
                    list.Add(new JsonData
                    {
                        ["url"] = Base + "miniapp/" + Uri.EscapeDataString(file.Name),
                        ["create_time"] = file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    });
                }
            }
            return Ok(new JsonData { ["list"] = list });
        }

        /// <summary>The bytes of an image this server holds: an upload or a mini-app image.</summary>
        byte[] Image(string url)
        {
            string name = Uri.UnescapeDataString(url.Substring(url.LastIndexOf('/') + 1));
            return uploads.ContainsKey(name) ? uploads[name] : File.ReadAllBytes(Path.Combine(MiniAppFolder, name));
        }

        static string Tesseract(byte[] image, string arguments)
        {
            string file = Path.Combine(Path.GetTempPath(), "ocr_" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, image);
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("tesseract", "\"" + file + "\" stdout " + arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                };
                using (Process p = Process.Start(info))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    return output;
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>Text lines in reading order, each with its box x1,y1,x2,y2 (top-left origin), and
        /// the picture regions with theirs, from tesseract's hOCR (ocr_line and its kin, ocr_photo).</summary>
        static byte[] PageRecognition(byte[] image)
        {
            XmlDocument hocr = new XmlDocument { XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(new StringReader(Tesseract(image, "-l chi_sim+eng hocr")), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                hocr.Load(reader);
            }
            JsonData lines = new JsonData();
            lines.SetJsonType(JsonType.Array);
            JsonData pictures = new JsonData();
            pictures.SetJsonType(JsonType.Array);
            foreach (XmlElement e in hocr.GetElementsByTagName("*").OfType<XmlElement>())
            {
                string kind = e.GetAttribute("class");
                if (kind == "ocr_photo")
                {
                    pictures.Add(new JsonData { ["box"] = Box(e) });
                }
                else if (kind == "ocr_line" || kind == "ocr_header" || kind == "ocr_textfloat" || kind == "ocr_caption")
                {
                    string[] words = e.ChildNodes.OfType<XmlElement>().Select(w => w.InnerText.Trim()).Where(w => w.Length > 0).ToArray();
                    if (words.Length > 0) lines.Add(new JsonData { ["text"] = Join(words), ["box"] = Box(e) });
                }
            }
            return Ok(new JsonData { ["lines"] = lines, ["pictures"] = pictures });
        }

        static string Box(XmlElement e)
        {
            Match m = Regex.Match(e.GetAttribute("title"), @"bbox (\d+) (\d+) (\d+) (\d+)");
            return m.Groups[1].Value + "," + m.Groups[2].Value + "," + m.Groups[3].Value + "," + m.Groups[4].Value;
        }

        /// <summary>Words joined by spaces, except between two Chinese characters.</summary>
        static string Join(string[] words)
        {
            return Regex.Replace(string.Join(" ", words), @"(?<=[\u4e00-\u9fff\u3000-\u303f\uff00-\uffef]) (?=[\u4e00-\u9fff\u3000-\u303f\uff00-\uffef])", string.Empty);
        }

        static string Formula(byte[] image)
        {
            return Regex.Replace(Tesseract(image, "-l eng --psm 6"), @"\s+", " ").Trim();
        }
    }
}
