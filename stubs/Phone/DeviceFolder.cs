// Stand-in for the phone's storage: the device folder and its hand-writable record files.
//
// Every phone data file lives in ONE folder, named by the environment variable PHONE_DIR
// ("/phone" when unset). Contacts, appointments, tasks and messages are kept in record files:
//
//   # Lines starting with '#' before the first record are a header, kept when the file is saved.
//   Id: 1
//   Key: value
//   Other Key: value
//
//   Id: 2
//   ...
//
// One record is a block of "Key: value" lines; blocks are separated by blank lines. Keys are
// matched without regard to case. In a value, "\n" stands for a line break and "\\" for a
// backslash. Every record has a numeric "Id" that never changes; a record written without one
// gets the next free number when the file is first read, and the file is saved back at once.
// Files are UTF-8. Comment lines between records are dropped when the program saves the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.WindowsMobile
{
    /// <summary>
    /// The device folder (PHONE_DIR, default "/phone").
    /// </summary>
    internal static class DeviceFolder
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" };

        /// <summary>
        /// Taken from the environment each time, so a test can point it elsewhere.
        /// </summary>
        public static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PHONE_DIR");
                return string.IsNullOrEmpty(dir) ? "/phone" : dir;
            }
        }

        public static string PathOf(string name)
        {
            return Path.Combine(Root, name);
        }

        public static string FormatDate(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDate(string text)
        {
            DateTime value;
            if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return value;
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// One block of "Key: value" lines. Keys keep their order and spelling.
    /// </summary>
    internal class Record
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public int Id
        {
            get
            {
                int id;
                return int.TryParse(this.Get("Id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : 0;
            }
            set
            {
                this.Set("Id", value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public IEnumerable<string> Keys
        {
            get { return this.keys; }
        }

        public bool Has(string key)
        {
            return this.values.ContainsKey(key);
        }

        /// <summary>
        /// The value, or null when the key is absent.
        /// </summary>
        public string Get(string key)
        {
            string value;
            return this.values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// A null or empty value removes the key.
        /// </summary>
        public void Set(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                if (this.values.Remove(key))
                {
                    this.keys.RemoveAll(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
                }
                return;
            }
            if (!this.values.ContainsKey(key))
            {
                if (string.Equals(key, "Id", StringComparison.OrdinalIgnoreCase))
                {
                    this.keys.Insert(0, key);
                }
                else
                {
                    this.keys.Add(key);
                }
            }
            this.values[key] = value;
        }

        public Record Copy()
        {
            Record copy = new Record();
            foreach (string key in this.keys)
            {
                copy.Set(key, this.values[key]);
            }
            return copy;
        }
    }

    /// <summary>
    /// A record file of the device folder: its header comment and its records.
    /// </summary>
    internal class RecordFile
    {
        /// <summary>
        /// Every read and write of a record file goes through this lock.
        /// </summary>
        public static readonly object Sync = new object();

        private readonly string path;
        private readonly List<string> header = new List<string>();
        public readonly List<Record> Records = new List<Record>();

        private RecordFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads the file (a missing file has no records). Records without an Id get the next free
        /// number, and the file is then saved back so the numbers stay.
        /// </summary>
        public static RecordFile Load(string path)
        {
            lock (Sync)
            {
                RecordFile file = new RecordFile(path);
                if (File.Exists(path))
                {
                    file.Parse(File.ReadAllLines(path, Encoding.UTF8));
                }
                bool numbered = false;
                foreach (Record record in file.Records)
                {
                    if (record.Id <= 0)
                    {
                        record.Id = file.NextId();
                        numbered = true;
                    }
                }
                if (numbered)
                {
                    file.Save();
                }
                return file;
            }
        }

        public int NextId()
        {
            int max = 0;
            foreach (Record record in this.Records)
            {
                max = Math.Max(max, record.Id);
            }
            return max + 1;
        }

        public int IndexOf(int id)
        {
            for (int i = 0; i < this.Records.Count; i++)
            {
                if (this.Records[i].Id == id)
                {
                    return i;
                }
            }
            return -1;
        }

        public Record Find(int id)
        {
            int index = this.IndexOf(id);
            return index < 0 ? null : this.Records[index];
        }

        public void Save()
        {
            lock (Sync)
            {
                StringBuilder text = new StringBuilder();
                foreach (string line in this.header)
                {
                    text.Append(line).Append('\n');
                }
                bool first = true;
                foreach (Record record in this.Records)
                {
                    if (!first || this.header.Count > 0)
                    {
                        text.Append('\n');
                    }
                    first = false;
                    foreach (string key in record.Keys)
                    {
                        text.Append(key).Append(": ").Append(Escape(record.Get(key))).Append('\n');
                    }
                }
                string dir = Path.GetDirectoryName(this.path);
                if (dir.Length > 0)
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllText(this.path, text.ToString(), new UTF8Encoding(false));
            }
        }

        private void Parse(string[] lines)
        {
            Record current = null;
            foreach (string raw in lines)
            {
                string line = raw.TrimEnd('\r');
                if (line.StartsWith("#"))
                {
                    if (current == null && this.Records.Count == 0)
                    {
                        this.header.Add(line);
                    }
                    continue;
                }
                if (line.Trim().Length == 0)
                {
                    current = null;
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                if (current == null)
                {
                    current = new Record();
                    this.Records.Add(current);
                }
                current.Set(line.Substring(0, colon).Trim(), Unescape(line.Substring(colon + 1).Trim()));
            }
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0)
            {
                return value;
            }
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    char next = value[i + 1];
                    if (next == 'n' || next == 'r' || next == '\\')
                    {
                        text.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : '\\');
                        i++;
                        continue;
                    }
                }
                text.Append(c);
            }
            return text.ToString();
        }
    }
}
