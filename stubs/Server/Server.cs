// Stand-in for the backup server (the servlet behind Constants.URL_SERVER): an HttpListener console program that keeps accounts, sessions and uploaded items as plain files in a data folder and computes every reply from them.
// Start: mono BackupServer.exe PORT DATADIR   (answers on http://127.0.0.1:PORT/app/servlet/mobileServlet/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace BackupServer
{
    /// <summary>
    /// One posted request: its fields in body order (repeated keys kept) and its file parts.
    /// </summary>
    public class Request
    {
        public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, byte[]>> Files = new List<KeyValuePair<string, byte[]>>();
        public long Length;

        /// <summary>
        /// The first value of the key, or "" when it is absent.
        /// </summary>
        public string this[string key]
        {
            get { return this.Fields.Where(f => f.Key == key).Select(f => f.Value).FirstOrDefault() ?? ""; }
        }

        /// <summary>
        /// Every non-empty value of a repeated key (groupID, sendID, tag).
        /// </summary>
        public List<string> All(string key)
        {
            return this.Fields.Where(f => f.Key == key && f.Value.Length > 0).Select(f => f.Value).ToList();
        }
    }

    /// <summary>
    /// One stored item: the file items/USER/ID.txt (key=value lines), with ID.bin (its file or photo),
    /// ID.aN (SMS attachments) and ID.ack (one line per acknowledgement: phone|localid|checksum|rev).
    /// </summary>
    public class Item
    {
        public string Id;
        public string User;
        public string Path;
        public Dictionary<string, string> F = new Dictionary<string, string>();

        public string this[string key]
        {
            get { string value; return this.F.TryGetValue(key, out value) ? value : ""; }
        }
    }

    public class Server
    {
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
        private readonly string dir;
        private readonly string baseUrl;
        private readonly HttpListener listener = new HttpListener();

        public Server(int port, string dataDir)
        {
            this.dir = dataDir;
            this.baseUrl = "http://127.0.0.1:" + port + "/app/servlet/mobileServlet/";
            Directory.CreateDirectory(Path.Combine(dataDir, "items"));
            this.listener.Prefixes.Add(this.baseUrl);
        }

        public static void Main(string[] args)
        {
            Server server = new Server(Convert.ToInt32(args[0]), args[1]);
            server.Start();
            Console.WriteLine("BackupServer on " + server.baseUrl + " with data in " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            Thread thread = new Thread(this.Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        /// <summary>
        /// Requests are answered one at a time, so the files need no locking.
        /// </summary>
        private void Loop()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = this.listener.GetContext(); }
                catch { return; }
                try { this.Handle(ctx); }
                catch (Exception e) { Console.Error.WriteLine(e); }
                finally { try { ctx.Response.Close(); } catch { } }
            }
        }

        /// <summary>
        /// A GET of .../file/ID returns that item's stored file; every POST gets an XML reply. Both carry Content-Length.
        /// </summary>
        private void Handle(HttpListenerContext ctx)
        {
            byte[] reply;
            if (ctx.Request.HttpMethod == "GET")
            {
                string id = ctx.Request.Url.AbsolutePath.Split('/').Last();
                string file = Directory.GetFiles(Path.Combine(this.dir, "items"), id + ".bin", SearchOption.AllDirectories).FirstOrDefault();
                if (id.Length == 0 || file == null)
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                reply = File.ReadAllBytes(file);
                ctx.Response.ContentType = "application/octet-stream";
            }
            else
            {
                string xml;
                try { xml = this.Dispatch(Parse(ctx.Request)); }
                catch (Exception e) { xml = Fail(e.Message); }
                reply = Encoding.UTF8.GetBytes(xml);
                ctx.Response.ContentType = "text/xml; charset=UTF-8";
            }
            ctx.Response.ContentLength64 = reply.Length;
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
        }

        private string Dispatch(Request r)
        {
            string cmd = r["command"];
            if (cmd == "mobileLogin" || cmd == "mobileFirstLogin")
            {
                return this.Login(r);
            }
            if (cmd == "getApplicationVersion")
            {
                // The version check is sent before any logon.
                string version = File.Exists(this.DataFile("version.txt")) ? File.ReadAllText(this.DataFile("version.txt")).Trim() : "";
                return version.Length == 0 ? Fail("NO_VERSION") : Ok(Tag("version", version));
            }
            string[] session = this.Lines("sessions.txt").FirstOrDefault(s => s[0] == r["sessionID"] && s.Length > 2);
            if (session == null)
            {
                return Fail("INVALID_SESSION");
            }
            string user = session[1], phone = session[2];
            switch (cmd)
            {
                case "mobileLogout":
                    File.WriteAllLines(this.DataFile("sessions.txt"), this.Lines("sessions.txt").Where(s => s[0] != session[0]).Select(s => string.Join("|", s)).ToArray());
                    return this.Figures(this.Account(user), "");
                case "uploadContacts": return this.Upload(r, user, phone, "contact", "contactID", "contactid", false);
                case "uploadContactPhoto": return this.Upload(r, user, phone, "contact", "contactID", "contactid", true);
                case "uploadCalendar": return this.Upload(r, user, phone, "calendar", "calendarID", "calendarid", false);
                case "uploadCallLogs": return this.Upload(r, user, phone, "calllog", null, "itemid", false);
                case "uploadSMS": return this.Upload(r, user, phone, "sms", null, "itemid", false);
                case "uploadMedias": return this.Upload(r, user, phone, "media", null, "allitemid", false);
                case "downloadContacts": return this.Download(user, phone, "contact", false, false);
                case "downloadGroupContacts": return this.Download(user, phone, "contact", true, false);
                case "downloadContactsMarkedForDeleted": return this.Download(user, phone, "contact", false, true);
                case "downloadCalendar": return this.Download(user, phone, "calendar", false, false);
                case "downloadGroupCalendar": return this.Download(user, phone, "calendar", true, false);
                case "downloadCalendarMarkedForDeleted": return this.Download(user, phone, "calendar", false, true);
                case "downloadMedias": return this.Download(user, phone, "media", false, false);
                case "downloadGroupMedias": return this.Download(user, phone, "media", true, false);
                case "getAllUserGroup":
                    return Ok(string.Concat(this.Groups(user).Select(g => "<data>" + Tag("arkibgroupid", g[0]) + Tag("groupname", g[1]) + "</data>")));
                case "getUserTag":
                    return Ok("<tags>" + string.Concat(this.Lines("tags.txt").Where(t => t[0] == user && t.Length > 1).Select(t => "<tag>" + Tag("tagword", t[1]) + "</tag>")) + "</tags>");
                case "getAllUserSendProfile":
                    string[] names = { "sendid", "servicename", "image", "video", "audio", "sms", "mail", "contact", "calendar", "calllog", "name" };
                    return Reply("SUCCESS", "OK", string.Concat(this.Lines("sendprofiles.txt").Where(p => p[0] == user).Select(p =>
                        "<data>" + string.Concat(names.Select((n, i) => Tag(n, i + 1 < p.Length ? p[i + 1] : ""))) + "</data>")));
                case "getUserFileSizeLimit":
                    string[] limits = this.Lines("filesizes.txt").FirstOrDefault();
                    return limits == null || limits.Length < 3 ? Fail("NO_FILE_SIZE_LIMITS") : Ok(Tag("image", limits[0]) + Tag("audio", limits[1]) + Tag("video", limits[2]));
                case "getSystemMessages":
                    string message = File.Exists(this.DataFile("message.txt")) ? File.ReadAllText(this.DataFile("message.txt")).Trim() : "";
                    return Ok(Tag("message", Regex.Replace(message, "\\s*[\\r\\n]+\\s*", " ")));
            }
            if (cmd.StartsWith("update"))
            {
                return this.Acknowledge(r, phone, cmd.EndsWith("AsDeleted"));
            }
            return Fail("UNKNOWN_COMMAND");
        }

        // ---- accounts and sessions ----

        /// <summary>
        /// Login checks accounts.txt and opens a session for the phone.
        /// </summary>
        private string Login(Request r)
        {
            string[] account = this.Account(r["userName"]);
            if (account == null || account.Length < 3 || account[1] != r["password"])
            {
                return Fail("INVALID_USER_OR_PASSWORD");
            }
            string sid = Guid.NewGuid().ToString("N");
            File.AppendAllText(this.DataFile("sessions.txt"), sid + "|" + account[0] + "|" + r["phoneID"] + "\n");
            return this.Figures(account, sid);
        }

        private string Figures(string[] account, string sid)
        {
            return Ok(Tag("sessionid", sid) + Tag("userid", account[0]) + Tag("fileuploadlimit", account[2]) +
                Tag("totalfileuploded", this.Used(account[0]).ToString()) + Tag("paystatus", Paid(account) ? "1" : "0"));
        }

        private string[] Account(string user)
        {
            return this.Lines("accounts.txt").FirstOrDefault(a => a[0] == user);
        }

        private static bool Paid(string[] account)
        {
            return account.Length > 3 && account[3] == "1";
        }

        /// <summary>
        /// Bytes stored for the user: the sizes of the user's item files (acknowledgements not counted).
        /// </summary>
        private long Used(string user)
        {
            string folder = Path.Combine(this.dir, "items", user);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Where(f => !f.EndsWith(".ack")).Sum(f => new FileInfo(f).Length) : 0;
        }

        /// <summary>
        /// Group lines (id|name|member,member) that list the user.
        /// </summary>
        private IEnumerable<string[]> Groups(string user)
        {
            return this.Lines("groups.txt").Where(g => g.Length > 2 && g[2].Split(',').Select(m => m.Trim()).Contains(user));
        }

        // ---- uploads, downloads, acknowledgements ----

        /// <summary>
        /// Stores an upload as a new item, or over the user's item named by idKey (or by this phone's local id).
        /// A photo upload only adds the file to an existing contact.
        /// </summary>
        private string Upload(Request r, string user, string phone, string kind, string idKey, string idTag, bool photo)
        {
            string local = r["localItemID"];
            List<Item> mine = this.Items().Where(i => i.User == user && i["kind"] == kind).ToList();
            Item item = idKey == null ? null : (mine.FirstOrDefault(i => i.Id == r[idKey]) ??
                mine.FirstOrDefault(i => local.Length > 0 && local != "0" && i["phone"] == phone && i["local"] == local));
            if (photo && (item == null || r.Files.Count == 0))
            {
                return Fail("NO_CONTACT_OR_FILE");
            }
            // A media file cut short (the client's Cancel ends the file part early) is not stored.
            if (r["md5"].Length > 0 && r.Files.Count > 0 && r["md5"] != BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(r.Files[0].Value)).Replace("-", "").ToLower())
            {
                return Fail("MD5_MISMATCH");
            }
            string[] account = this.Account(user);
            long replaced = item == null ? 0 : Length(item.Path + (photo ? ".bin" : ".txt"));
            if (!Paid(account) && this.Used(user) - replaced + r.Length > Convert.ToInt64(account[2]))
            {
                return Fail("EXCEED_LIMIT");
            }
            if (item == null)
            {
                string id = (this.Items().Select(i => Convert.ToInt64(i.Id)).DefaultIfEmpty(0).Max() + 1).ToString();
                item = new Item { Id = id, User = user, Path = Path.Combine(this.dir, "items", user, id) };
                Directory.CreateDirectory(Path.GetDirectoryName(item.Path));
            }
            if (!photo)
            {
                string rev = item["rev"];
                item.F.Clear();
                foreach (string key in r.Fields.Select(f => f.Key).Distinct().Where(k => k != "sessionID"))
                {
                    item.F[key] = string.Join(",", r.All(key).ToArray());
                }
                item.F["kind"] = kind;
                item.F["phone"] = phone;
                item.F["local"] = local;
                item.F["checksum"] = r["checksum"].Length > 0 ? r["checksum"] : "0";
                item.F["rev"] = rev;
            }
            for (int k = 0; k < r.Files.Count; k++)
            {
                File.WriteAllBytes(item.Path + (r.Files[k].Key == "attachment" ? ".a" + k : ".bin"), r.Files[k].Value);
            }
            item.F["rev"] = (Convert.ToInt64(item["rev"].Length > 0 ? item["rev"] : "0") + 1).ToString();
            File.WriteAllLines(item.Path + ".txt", item.F.Select(p => p.Key + "=" + p.Value.Replace("%", "%25").Replace("\r", "%0D").Replace("\n", "%0A")).ToArray());
            // The uploading phone holds this version already.
            File.AppendAllText(item.Path + ".ack", phone + "|" + item["local"] + "|" + item["checksum"] + "|" + item["rev"] + "\n");
            return Ok(Tag("localid", item["local"]) + Tag(idTag, item.Id));
        }

        /// <summary>
        /// The user's items (group: other members' items shared with a group of the user) that this phone has not
        /// acknowledged at their current revision; deleted lists: marked items this phone holds and has not yet let go.
        /// </summary>
        private string Download(string user, string phone, string kind, bool group, bool deleted)
        {
            HashSet<string> groups = new HashSet<string>(this.Groups(user).Select(g => g[0]));
            StringBuilder sb = new StringBuilder();
            foreach (Item item in this.Items().Where(i => i["kind"] == kind).OrderBy(i => Convert.ToInt64(i.Id)))
            {
                bool shared = item.User != user && item["groupID"].Split(',').Any(g => groups.Contains(g) &&
                    this.Groups(item.User).Any(o => o[0] == g));
                string[] ack = this.Acks(item).LastOrDefault(a => a[0] == phone);
                bool held = ack != null && ack[1].Length > 0 && ack[1] != "0";
                bool wanted = deleted ? item["deleted"] == "1" && held : item["deleted"] != "1" && (ack == null || ack[3] != item["rev"]);
                if (!wanted || (group ? !shared : item.User != user))
                {
                    continue;
                }
                string local = held ? ack[1] : "0";
                string checksum = ack != null ? ack[2] : item["checksum"];
                sb.Append(kind == "contact" ? this.ContactXml(item, local, checksum) : kind == "calendar" ? CalendarXml(item, local, checksum) : this.MediaXml(item));
            }
            return Ok(sb.ToString());
        }

        /// <summary>
        /// The acknowledgement file (§1.7) comes as the file part; each record's contactid/calendarid/allitemid
        /// gets this phone's item1 and item64 at the item's current revision (deletions: the phone let it go).
        /// </summary>
        private string Acknowledge(Request r, string phone, bool deletion)
        {
            if (r.Files.Count == 0)
            {
                return Fail("NO_ACKNOWLEDGEMENT_XML");
            }
            string xml = Encoding.UTF8.GetString(r.Files[0].Value);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml.Trim().TrimStart('\uFEFF'));
            Dictionary<string, Item> items = this.Items().ToDictionary(i => i.Id);
            int count = 0;
            foreach (XmlNode record in doc.DocumentElement.ChildNodes)
            {
                Func<string, string> child = name => record[name] == null ? null : record[name].InnerText.Trim();
                string id = child("contactid") ?? child("calendarid") ?? child("allitemid");
                Item item;
                if (id != null && items.TryGetValue(id, out item))
                {
                    string line = deletion ? "0|0|deleted" : (child("item1") ?? "") + "|" + (child("item64") ?? "0") + "|" + item["rev"];
                    File.AppendAllText(item.Path + ".ack", phone + "|" + line + "\n");
                    count++;
                }
            }
            return Ok(Tag("count", count.ToString()));
        }

        private string ContactXml(Item item, string local, string checksum)
        {
            StringBuilder sb = new StringBuilder("<contact>" + Tag("contactid", item.Id) + Detail("item1", local));
            foreach (KeyValuePair<string, string> f in item.F.Where(p => Regex.IsMatch(p.Key, "^item[0-9]+$") && p.Key != "item1" && p.Key != "item64" && p.Key != "item99")
                .OrderBy(p => Convert.ToInt32(p.Key.Substring(4))))
            {
                sb.Append(Detail(f.Key, f.Value));
            }
            sb.Append(Detail("item64", checksum) + Detail("item99", File.Exists(item.Path + ".bin") ? this.baseUrl + "file/" + item.Id : "") + "</contact>");
            return sb.ToString();
        }

        /// <summary>
        /// The client URL-decodes a task's subject, details and category but only an appointment's category.
        /// </summary>
        private static string CalendarXml(Item item, string local, string checksum)
        {
            bool task = item["calendarTypeID"] == "1";
            Func<string, string> text = v => task ? Uri.EscapeDataString(v) : v;
            Func<string, string> number = v => Regex.IsMatch(item[v], "^-?[0-9]+$") ? item[v] : "0";
            return "<calendar>" + Tag("calendarid", item.Id) + Tag("localid", local) + Tag("calendartypeid", number("calendarTypeID")) +
                Tag("calendarsubject", text(item["calendarSubject"])) + Tag("calendardetails", text(item["calendarDetails"])) +
                Tag("location", item["location"]) + Tag("category", Uri.EscapeDataString(item["category"])) +
                Tag("monday", number("dayMon")) + Tag("tuesday", number("dayTue")) + Tag("wednesday", number("dayWed")) +
                Tag("thursday", number("dayThu")) + Tag("friday", number("dayFri")) + Tag("saturday", number("daySat")) + Tag("sunday", number("daySun")) +
                Tag("startdate", item["startDate"]) + Tag("starttime", item["startTime"]) + Tag("enddate", item["endDate"]) + Tag("endtime", item["endTime"]) +
                Tag("dayofmonth", number("dayOfMonth")) + Tag("monthofyear", number("monthOfYear")) + Tag("calendarstatus", number("calendarStatus")) +
                Tag("calendarsensitivity", number("calendarSensitivity")) + Tag("alarm", number("alarm")) + Tag("repeatuntil", item["repeatUntil"]) +
                Tag("checksum", Regex.IsMatch(checksum, "^-?[0-9]+$") ? checksum : "0") + "</calendar>";
        }

        /// <summary>
        /// Media type from the typeID the upload carried (10 video, 11 audio, else image); names and URL URL-encoded once.
        /// </summary>
        private string MediaXml(Item item)
        {
            string type = item["typeID"] == "10" ? "VIDEO" : item["typeID"] == "11" ? "AUDIO" : "IMAGE";
            return "<media>" + Tag("allitemid", item.Id) + Tag("type", type) + Tag("details1", Uri.EscapeDataString(item["fileName"])) +
                Tag("details2", Uri.EscapeDataString(this.baseUrl + "file/" + item.Id)) + "</media>";
        }

        // ---- files ----

        private string DataFile(string name)
        {
            return Path.Combine(this.dir, name);
        }

        /// <summary>
        /// A data file's lines split on '|' (blank lines and lines starting with '#' skipped).
        /// </summary>
        private List<string[]> Lines(string name)
        {
            string path = this.DataFile(name);
            if (!File.Exists(path))
            {
                return new List<string[]>();
            }
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split('|').Select(p => p.Trim()).ToArray()).ToList();
        }

        private List<Item> Items()
        {
            List<Item> items = new List<Item>();
            foreach (string file in Directory.GetFiles(Path.Combine(this.dir, "items"), "*.txt", SearchOption.AllDirectories))
            {
                Item item = new Item { Id = Path.GetFileNameWithoutExtension(file), User = Path.GetFileName(Path.GetDirectoryName(file)), Path = file.Substring(0, file.Length - 4) };
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        item.F[line.Substring(0, eq)] = line.Substring(eq + 1).Replace("%0A", "\n").Replace("%0D", "\r").Replace("%25", "%");
                    }
                }
                items.Add(item);
            }
            return items;
        }

        private IEnumerable<string[]> Acks(Item item)
        {
            return File.Exists(item.Path + ".ack") ? File.ReadAllLines(item.Path + ".ack").Select(l => l.Split('|')).Where(a => a.Length > 3) : new string[0][];
        }

        private static long Length(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        // ---- replies ----

        private static string Reply(string status, string description, string body)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>" + Tag("status", status) + Tag("description", description) + body + "</response>";
        }

        private static string Ok(string data)
        {
            return Reply("SUCCESS", "OK", "<data>" + data + "</data>");
        }

        private static string Fail(string description)
        {
            return Reply("FAILED", description, "<data/>");
        }

        private static string Tag(string name, string value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value ?? "") + "</" + name + ">";
        }

        private static string Detail(string name, string value)
        {
            return "<" + name + ">" + Tag("details", value) + "</" + name + ">";
        }

        // ---- request parsing ----

        /// <summary>
        /// Form posts: Windows-1252 text, pieces split on '&amp;' (empty pieces skipped), each value URL-decoded once.
        /// Multipart posts (chunked or not): UTF-8 fields, parts with a filename are files.
        /// </summary>
        public static Request Parse(HttpListenerRequest hr)
        {
            MemoryStream ms = new MemoryStream();
            hr.InputStream.CopyTo(ms);
            byte[] body = ms.ToArray();
            Request r = new Request();
            r.Length = body.Length;
            Match boundary = Regex.Match(hr.ContentType ?? "", "multipart/.*boundary=\"?([^\";]+)", RegexOptions.IgnoreCase);
            if (boundary.Success)
            {
                ParseMultipart(body, boundary.Groups[1].Value, r);
                return r;
            }
            foreach (string piece in Cp1252.GetString(body).Split('&').Where(p => p.Length > 0))
            {
                int eq = piece.IndexOf('=');
                r.Fields.Add(new KeyValuePair<string, string>(UrlDecode(eq < 0 ? piece : piece.Substring(0, eq)), eq < 0 ? "" : UrlDecode(piece.Substring(eq + 1))));
            }
            return r;
        }

        private static void ParseMultipart(byte[] body, string boundary, Request r)
        {
            // A leading CRLF lets the first delimiter match whether or not the body starts with one.
            byte[] b = new byte[] { 13, 10 }.Concat(body).ToArray();
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            int pos = IndexOf(b, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                int headEnd = IndexOf(b, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (start + 1 >= b.Length || (b[start] == '-' && b[start + 1] == '-') || headEnd < 0)
                {
                    break;
                }
                int next = IndexOf(b, delimiter, headEnd + 4);
                int end = next < 0 ? b.Length : next;
                string head = Encoding.UTF8.GetString(b, start, headEnd - start);
                string name = Regex.Match(head, "\\bname=\"([^\"]*)\"", RegexOptions.IgnoreCase).Groups[1].Value;
                byte[] content = new byte[end - headEnd - 4];
                Array.Copy(b, headEnd + 4, content, 0, content.Length);
                if (Regex.IsMatch(head, "\\bfilename=", RegexOptions.IgnoreCase))
                {
                    r.Files.Add(new KeyValuePair<string, byte[]>(name, content));
                }
                else
                {
                    r.Fields.Add(new KeyValuePair<string, string>(name, Encoding.UTF8.GetString(content)));
                }
                pos = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// '+' is a space; runs of %XX are UTF-8 (Windows-1252 when not valid UTF-8); other characters stay.
        /// </summary>
        public static string UrlDecode(string s)
        {
            StringBuilder sb = new StringBuilder();
            List<byte> run = new List<byte>();
            for (int i = 0; i <= s.Length; i++)
            {
                if (i + 2 < s.Length && s[i] == '%' && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                {
                    run.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                    continue;
                }
                if (run.Count > 0)
                {
                    try { sb.Append(new UTF8Encoding(false, true).GetString(run.ToArray())); }
                    catch (ArgumentException) { sb.Append(Cp1252.GetString(run.ToArray())); }
                    run.Clear();
                }
                if (i < s.Length)
                {
                    sb.Append(s[i] == '+' ? ' ' : s[i]);
                }
            }
            return sb.ToString();
        }
    }
}
