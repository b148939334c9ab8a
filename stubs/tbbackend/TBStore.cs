// Stands in for the native engine's database: one data folder shared by tbmgr, tcshext and the
// Outlook add-in (environment variable TB_DATA_DIR, default %LOCALAPPDATA%\TrustBoundaries),
// read and written as one XML file under a lock (a byte lock on tbdata.lock), plus the engine's file encryption (AES with the
// group key) and the text layout of its exchange codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace tbmgcpp.Engine
{
    public class DbTB
    {
        public long Id;
        public string Guid, Name, Desc, Alias;
        /// <summary>AES key, base64; null until the invitee's confirmation arrives.</summary>
        public string Key;
        public bool Mine;
        /// <summary>The owner's contact when the group is another's.</summary>
        public long OwnerUserId;
    }

    public class DbContact
    {
        public long Id;
        public string Name, Alias, Guid, Date;
        public int Status;
        public List<uiUserContactChannel> Channels = new List<uiUserContactChannel>();

        public string Email { get { return Channels.Count > 0 ? Channels[Channels.Count - 1].address : null; } }
    }

    public class DbMember
    {
        public long Id, TbId, UserId;
    }

    public class DbInvitation
    {
        public long Id;
        public string Guid, TbGuid, TbName;
        /// <summary>Local group id, -1 while an invitee has not accepted.</summary>
        public long TbId = -1;
        /// <summary>Inviter side: the invitee's contact; invitee side: the inviter's contact.</summary>
        public long UserId;
        public enRole Role;
        public DBInvitation.tState State;
        public string Nonce, PeerGuid, PeerName, PeerEmail, Email, Code;
        /// <summary>0 unknown, 1 sent, 2 failed.</summary>
        public int MailStatus;
    }

    public class DbFolder
    {
        public long Id, TbId;
        public string Path;
        public int ConvStatus;
        public long ChangedOn;
    }

    public class DbWorkItem
    {
        public long Id;
        public int Type;
        public string Content;
    }

    public class DbSetting
    {
        public int Key, Value;
    }

    [XmlRoot("TBDatabase")]
    public class TBDatabase
    {
        public long NextId = 1;
        public string UserGuid = System.Guid.NewGuid().ToString();
        public string OwnerName = "";
        public List<uiUserContactChannel> OwnerChannels = new List<uiUserContactChannel>();
        public List<DbTB> TBs = new List<DbTB>();
        public List<DbContact> Contacts = new List<DbContact>();
        public List<DbMember> Members = new List<DbMember>();
        public List<DbInvitation> Invitations = new List<DbInvitation>();
        public List<DbFolder> Folders = new List<DbFolder>();
        public List<DbWorkItem> WorkItems = new List<DbWorkItem>();
        public List<DbSetting> Settings = new List<DbSetting>();
        public uiDistroSettings Distro;
        public uiOAUTH OAuth;
        public List<uiOutlookAccount> Accounts = new List<uiOutlookAccount>();
        public string AuthPasswordHash, BackupPasswordHash;

        public long NewId() { return NextId++; }
        public DbTB TB(long id) { return TBs.FirstOrDefault(t => t.Id == id); }
        public DbContact Contact(long id) { return Contacts.FirstOrDefault(c => c.Id == id); }
        public string OwnerEmail { get { return OwnerChannels.Count > 0 ? OwnerChannels[OwnerChannels.Count - 1].address : ""; } }

        public DbContact ContactByEmail(string email)
        {
            return Contacts.FirstOrDefault(c => c.Channels.Any(ch => string.Equals(ch.address, email, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Finds the contact with that address or guid, or adds it.</summary>
        public DbContact EnsureContact(string name, string email, string guid)
        {
            DbContact c = (guid != null ? Contacts.FirstOrDefault(x => x.Guid == guid) : null) ?? ContactByEmail(email);
            if (c == null)
            {
                c = new DbContact { Id = NewId(), Name = name, Date = DateTime.Now.ToString("yyyy-MM-dd") };
                c.Channels.Add(new uiUserContactChannel { address = email });
                Contacts.Add(c);
            }
            if (guid != null)
            {
                c.Guid = guid;
            }
            return c;
        }
    }

    public static class TBStore
    {
        private const string DbFileName = "tbdata.xml";
        private static readonly object _sync = new object();
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(TBDatabase));

        /// <summary>Read on every call, so one process may switch between data folders.</summary>
        public static string DataDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("TB_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TrustBoundaries");
                }
                return dir;
            }
        }

        public static T Read<T>(Func<TBDatabase, T> f)
        {
            return Run(f, false);
        }

        public static T Write<T>(Func<TBDatabase, T> f)
        {
            return Run(f, true);
        }

        /// <summary>
        /// Loads the database, runs f and saves when asked, holding the in-process lock and an
        /// byte lock on the lock file so the other programs wait.
        /// </summary>
        private static T Run<T>(Func<TBDatabase, T> f, bool save)
        {
            lock (_sync)
            {
                string dir = DataDir;
                Directory.CreateDirectory(dir);
                using (FileStream lockFile = OpenLock(Path.Combine(dir, "tbdata.lock")))
                {
                    string file = Path.Combine(dir, DbFileName);
                    TBDatabase db = Load(file);
                    T result = f(db);
                    if (save)
                    {
                        string tmp = file + ".tmp";
                        File.WriteAllBytes(tmp, Serialize(db));
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                        File.Move(tmp, file);
                    }
                    return result;
                }
            }
        }

        private static TBDatabase Load(string file)
        {
            if (!File.Exists(file))
            {
                return new TBDatabase();
            }
            return Deserialize(File.ReadAllBytes(file));
        }

        /// <summary>Locks the first byte of the lock file, which the other processes wait for.</summary>
        private static FileStream OpenLock(string path)
        {
            FileStream s = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            for (int i = 0; ; ++i)
            {
                try
                {
                    s.Lock(0, 1);
                    return s;
                }
                catch (IOException)
                {
                    if (i > 200)
                    {
                        s.Dispose();
                        throw;
                    }
                    Thread.Sleep(50);
                }
            }
        }

        public static byte[] Serialize(TBDatabase db)
        {
            using (MemoryStream m = new MemoryStream())
            using (XmlWriter w = XmlWriter.Create(m, new XmlWriterSettings { CheckCharacters = false, Indent = true, NewLineHandling = NewLineHandling.Entitize }))
            {
                _serializer.Serialize(w, db);
                w.Flush();
                return m.ToArray();
            }
        }

        public static TBDatabase Deserialize(byte[] data)
        {
            // Mail contents may hold control characters; line ends are kept as written.
            using (XmlReader r = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { CheckCharacters = false }))
            {
                return (TBDatabase)_serializer.Deserialize(r);
            }
        }

        public static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }
    }

    /// <summary>
    /// Encrypted file layout: the magic "TBENC1", the group guid (36 ASCII characters), the IV,
    /// then the AES-256-CBC cipher text of the original content.
    /// </summary>
    public static class TBCrypto
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("TBENC1");
        private const int GuidLength = 36;

        public static string NewKey()
        {
            byte[] key = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return Convert.ToBase64String(key);
        }

        /// <summary>The group guid of an encrypted file, or null for a plain file.</summary>
        public static string EncryptedBy(string file)
        {
            try
            {
                using (FileStream s = File.OpenRead(file))
                {
                    byte[] head = new byte[Magic.Length + GuidLength];
                    if (s.Read(head, 0, head.Length) != head.Length || !head.Take(Magic.Length).SequenceEqual(Magic))
                    {
                        return null;
                    }
                    return Encoding.ASCII.GetString(head, Magic.Length, GuidLength);
                }
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static void EncryptFile(string file, string tbGuid, string key)
        {
            byte[] plain = File.ReadAllBytes(file);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                aes.GenerateIV();
                using (ICryptoTransform t = aes.CreateEncryptor())
                {
                    byte[] cipher = t.TransformFinalBlock(plain, 0, plain.Length);
                    File.WriteAllBytes(file, Magic.Concat(Encoding.ASCII.GetBytes(tbGuid)).Concat(aes.IV).Concat(cipher).ToArray());
                }
            }
        }

        public static void DecryptFile(string file, string key)
        {
            byte[] data = File.ReadAllBytes(file);
            int offset = Magic.Length + GuidLength;
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                aes.IV = data.Skip(offset).Take(16).ToArray();
                using (ICryptoTransform t = aes.CreateDecryptor())
                {
                    File.WriteAllBytes(file, t.TransformFinalBlock(data, offset + 16, data.Length - offset - 16));
                }
            }
        }

        /// <summary>AES-256 under a key derived from the password; the salt and IV lead the result.</summary>
        public static byte[] Protect(byte[] data, string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = new Rfc2898DeriveBytes(password ?? "", salt, 10000).GetBytes(32);
                aes.GenerateIV();
                using (ICryptoTransform t = aes.CreateEncryptor())
                {
                    return salt.Concat(aes.IV).Concat(t.TransformFinalBlock(data, 0, data.Length)).ToArray();
                }
            }
        }

        /// <summary>Null when the password is wrong or the data damaged.</summary>
        public static byte[] Unprotect(byte[] data, string password)
        {
            if (data.Length < 48)
            {
                return null;
            }
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = new Rfc2898DeriveBytes(password ?? "", data.Take(16).ToArray(), 10000).GetBytes(32);
                    aes.IV = data.Skip(16).Take(16).ToArray();
                    using (ICryptoTransform t = aes.CreateDecryptor())
                    {
                        return t.TransformFinalBlock(data, 32, data.Length - 32);
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// An exchange code: a "TBX 1 KIND" line, then "key: value" lines. Person lines hold the
    /// guid, the address and the name. Text before the first line (mail headers) is skipped.
    /// </summary>
    public class ExchangeCode
    {
        public const string INVITE = "INVITE", ACCEPT = "ACCEPT", CONFIRM = "CONFIRM";
        private const string Marker = "TBX 1 ";

        public string Kind;
        public List<KeyValuePair<string, string>> Lines = new List<KeyValuePair<string, string>>();

        public ExchangeCode(string kind)
        {
            Kind = kind;
        }

        public string this[string key]
        {
            get { return Lines.Where(l => l.Key == key).Select(l => l.Value).FirstOrDefault(); }
        }

        public IEnumerable<string> All(string key)
        {
            return Lines.Where(l => l.Key == key).Select(l => l.Value);
        }

        public ExchangeCode Add(string key, string value)
        {
            Lines.Add(new KeyValuePair<string, string>(key, (value ?? "").Replace("\r", " ").Replace("\n", " ")));
            return this;
        }

        public static string Person(string guid, string email, string name)
        {
            return (guid ?? "-") + " " + (string.IsNullOrEmpty(email) ? "-" : email.Replace(" ", "")) + " " + name;
        }

        /// <summary>guid, address, name of a person line.</summary>
        public static string[] SplitPerson(string line)
        {
            string[] p = (line ?? "").Split(new[] { ' ' }, 3);
            return new[] { p[0], p.Length > 1 && p[1] != "-" ? p[1] : "", p.Length > 2 ? p[2] : "" };
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Marker + Kind + "\n");
            foreach (KeyValuePair<string, string> l in Lines)
            {
                sb.Append(l.Key).Append(": ").Append(l.Value).Append('\n');
            }
            return sb.ToString();
        }

        public static ExchangeCode Parse(string text)
        {
            if (text == null)
            {
                return null;
            }
            ExchangeCode code = null;
            foreach (string raw in text.Replace("\r", "").Split('\n'))
            {
                string line = raw.Trim();
                if (code == null)
                {
                    if (line.StartsWith(Marker))
                    {
                        code = new ExchangeCode(line.Substring(Marker.Length).Trim());
                    }
                    continue;
                }
                int colon = line.IndexOf(": ");
                if (colon > 0)
                {
                    code.Lines.Add(new KeyValuePair<string, string>(line.Substring(0, colon), line.Substring(colon + 2)));
                }
            }
            return code != null && code["tb"] != null && code["inv"] != null ? code : null;
        }
    }
}
