using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using tbmgr.Exceptions;
using tbmgr.Service;

namespace tbmgr.Common
{
    /// <summary>
    /// Sends one mail through Simple MAPI (the default mail client), with the exchange text as an
    /// attachment file. SendEmail returns 0 on success, else TBGUI_MAPI_SEND_EMAIL_FAILED.
    /// </summary>
    public class SendEmailMAPI
    {
        private tbdistchannelinfo _info;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        private const int MAPI_TO = 1;
        private const int MAPI_LOGON_UI = 0x00000001;

        public SendEmailMAPI(tbdistchannelinfo info)
        {
            _info = info;
        }

        public int SendEmail()
        {
            TcDebug.Start();

            string[] to = (_info.to ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            int recipSize = Marshal.SizeOf(typeof(MapiRecipDesc));
            int fileSize = Marshal.SizeOf(typeof(MapiFileDesc));
            MapiMessage msg = new MapiMessage();
            msg.subject = _info.subject;
            msg.noteText = _info.textemailbody;
            msg.recipCount = to.Length;
            msg.recips = Marshal.AllocHGlobal(recipSize * Math.Max(1, to.Length));
            string attachmentPath = null;
            try
            {
                for (int i = 0; i < to.Length; i++)
                {
                    MapiRecipDesc recip = new MapiRecipDesc();
                    recip.recipClass = MAPI_TO;
                    recip.name = to[i].Trim();
                    recip.address = "SMTP:" + to[i].Trim();
                    Marshal.StructureToPtr(recip, new IntPtr(msg.recips.ToInt64() + i * recipSize), false);
                }

                // fileContent is a path to an existing file or the attachment text itself, which
                // goes to a temporary file under fileName.
                if (_info.fileContent != null)
                {
                    attachmentPath = File.Exists(_info.fileContent) ? _info.fileContent : Path.Combine(Path.GetTempPath(), _info.fileName);
                    if (attachmentPath != _info.fileContent)
                    {
                        File.WriteAllText(attachmentPath, _info.fileContent, Encoding.UTF8);
                    }
                    MapiFileDesc file = new MapiFileDesc();
                    file.position = -1;
                    file.path = attachmentPath;
                    file.name = Path.GetFileName(attachmentPath);
                    msg.fileCount = 1;
                    msg.files = Marshal.AllocHGlobal(fileSize);
                    Marshal.StructureToPtr(file, msg.files, false);
                }

                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_LOGON_UI, 0);
                TcDebug.End(result);
                return result == 0 ? 0 : (int)TBMgrError.TBGUI_MAPI_SEND_EMAIL_FAILED;
            }
            finally
            {
                for (int i = 0; i < to.Length; i++)
                {
                    Marshal.DestroyStructure(new IntPtr(msg.recips.ToInt64() + i * recipSize), typeof(MapiRecipDesc));
                }
                Marshal.FreeHGlobal(msg.recips);
                if (msg.files != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(msg.files, typeof(MapiFileDesc));
                    Marshal.FreeHGlobal(msg.files);
                }
            }
        }
    }
}
