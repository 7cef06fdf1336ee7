/*
 * Sends one mail message through the Windows Simple MAPI SendMail call. Callers first stage a
 * sender, recipients and attachment paths on an instance, then call SendMail or SendMailPopup. The
 * private SendMail copies the staged data into unmanaged memory blocks referenced from a
 * MapiMessage, makes the native call, frees those blocks and clears the staged data. An instance
 * can be reused, but each send consumes what was staged before it, so the sender must be set again
 * for the next message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace Garnotix.Common
{
    public class Mapi
    {
        /// <summary>
        /// Both handles are passed to the native call unchanged and nothing in this class sets
        /// them, so each send uses a zero session and no parent window.
        /// </summary>
        private IntPtr m_session = IntPtr.Zero;
        private IntPtr m_winhandle = IntPtr.Zero;
        /// <summary>
        /// Reset replaces this with a fresh descriptor after every send, so a SetSender call
        /// applies to the next message only.
        /// </summary>
        private MapiRecipDesc m_sender = new MapiRecipDesc();
        private List<MapiRecipDesc> m_recipients = new List<MapiRecipDesc>();
        private List<string> m_attachments = new List<string>();

        /// <summary>
        /// MAPI_DIALOG asks the mail library to show its compose window, so the user can edit or
        /// cancel the message before it is sent.
        /// </summary>
        public bool SendMailPopup(string subject, string contents)
        {
            return SendMail(subject, contents, LogonFlags.MAPI_DIALOG);
        }

        /// <summary>
        /// Flags of 0 request a send with no compose window.
        /// </summary>
        public bool SendMail(string subject, string contents)
        {
            return SendMail(subject, contents, 0);
        }

        /// <summary>
        /// Returns true when the native call reports success or that the user cancelled, so a
        /// cancelled dialog does not count as a failure; any other status gives false. The staged
        /// sender, recipients and attachments are cleared in every case.
        /// </summary>
        [SecurityCritical]
        private bool SendMail(string subject, string contents, int flags)
        {
            MapiMessage msg = new MapiMessage();
            msg.Subject = subject;
            msg.NoteText = contents;
            msg.Originator = AllocateSender();
            msg.Recips = AllocateRecipients();
            // RecipCount tells both the native side and CleanUp how many descriptors lie back to
            // back in the Recips block.
            msg.RecipCount = m_recipients.Count;
            msg.Files = AllocateAttachments();
            msg.FileCount = m_attachments.Count;
            int returnCode;
            try
            {
                returnCode = MAPI32NativeMethods.MAPISendMail(m_session, m_winhandle, msg, flags, 0);
            }
            finally
            {
                // CleanUp runs before Reset, because it reads RecipCount and FileCount from the
                // message, and those match the element counts only while the lists still hold what
                // was marshalled. Both run also when the mail library cannot be called.
                CleanUp(msg);
                Reset();
            }
            return returnCode == SendMailStatus.SUCCESS_SUCCESS || returnCode == SendMailStatus.MAPI_E_USER_ABORT;
        }

        /// <summary>
        /// When cc is true the entry gets the carbon-copy class, otherwise the primary To class.
        /// Duplicate recipients are kept as separate entries.
        /// </summary>
        public void AddRecipient(string name, string address, bool cc)
        {
            MapiRecipDesc recipient = new MapiRecipDesc();
            if (cc)
                recipient.RecipClass = RecipientClass.MAPI_CC;
            else
                recipient.RecipClass = RecipientClass.MAPI_TO;
            recipient.Name = name;
            recipient.Address = address;
            m_recipients.Add(recipient);
        }

        public void SetSender(string senderName, string senderAddress)
        {
            m_sender.Name = senderName;
            m_sender.Address = senderAddress;
        }

        public void AddAttachment(string path)
        {
            m_attachments.Add(path);
        }

        private void Reset()
        {
            m_sender = new MapiRecipDesc();
            m_recipients.Clear();
            m_attachments.Clear();
        }

        /// <summary>
        /// Marks the staged sender with the originator class and copies it into a new unmanaged
        /// block sized for one descriptor. The caller owns the block, and CleanUp releases it.
        /// </summary>
        private IntPtr AllocateSender()
        {
            m_sender.RecipClass = RecipientClass.MAPI_ORIG;
            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            IntPtr intPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(m_sender, intPtr, false);
            return intPtr;
        }

        /// <summary>
        /// Lays the recipients out back to back in one unmanaged block, each slot Marshal.SizeOf
        /// bytes wide. For example, three recipients of size S give a 3*S block with slots at
        /// offsets 0, S and 2S. An empty list gives a null pointer, which CleanUp skips.
        /// </summary>
        private IntPtr AllocateRecipients()
        {
            if (m_recipients.Count == 0)
                return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            IntPtr intPtr = Marshal.AllocHGlobal(m_recipients.Count * size);
            // The pointer goes through long so the offset addition works in both 32-bit and 64-bit
            // processes.
            long ptr = (long)intPtr;
            foreach (var recipientDescriptor in m_recipients)
            {
                Marshal.StructureToPtr(recipientDescriptor, (IntPtr)ptr, false);
                ptr += size;
            }
            return intPtr;
        }

        private IntPtr AllocateAttachments()
        {
            // A null pointer comes back when there are no attachments or more than 100 of them, so
            // no file block is allocated in those cases.
            if (m_attachments == null || m_attachments.Count <= 0 || m_attachments.Count > 100)
                return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            IntPtr intPtr = Marshal.AllocHGlobal(m_attachments.Count*size);
            // One descriptor is reused for every slot. StructureToPtr copies its current values,
            // so changing Name and Path afterwards leaves earlier slots as written. Position -1
            // tells the mail library not to place the attachment at a character position in the
            // note text.
            MapiFileDesc mapiFileDesc = new MapiFileDesc();
            mapiFileDesc.Position = -1;
            long ptr = (long)intPtr;
            for (int i = 0; i < m_attachments.Count; i++)
            {
                string attachment = m_attachments[i];
                // Name takes only the file-name part, so C:\logs\a.txt gives a.txt, while Path
                // keeps the full path the file is read from.
                mapiFileDesc.Name = Path.GetFileName(attachment);
                mapiFileDesc.Path = attachment;
                Marshal.StructureToPtr(mapiFileDesc, (IntPtr)ptr, false);
                ptr += size;
            }
            return intPtr;
        }

        /// <summary>
        /// Undoes the Allocate methods. DestroyStructure releases the strings that StructureToPtr
        /// allocated inside each descriptor, and then FreeHGlobal releases the block itself. Each
        /// pointer is checked for zero because the allocators return zero when there is nothing to
        /// copy.
        /// </summary>
        private static void CleanUp(MapiMessage msg)
        {
            Type recipType = typeof(MapiRecipDesc);
            if (msg.Originator != IntPtr.Zero)
            {
                Marshal.DestroyStructure(msg.Originator, recipType);
                Marshal.FreeHGlobal(msg.Originator);
            }
            if (msg.Recips != IntPtr.Zero)
            {
                int size = Marshal.SizeOf(recipType);
                long ptr = (long)msg.Recips;
                for (int i = 0; i < msg.RecipCount; i++)
                {
                    Marshal.DestroyStructure((IntPtr)ptr, recipType);
                    ptr += size;
                }
                Marshal.FreeHGlobal(msg.Recips);
            }
            if (msg.Files != IntPtr.Zero)
            {
                Type fileType = typeof(MapiFileDesc);
                int size = Marshal.SizeOf(fileType);
                long ptr = (long)msg.Files;
                for (int i = 0; i < msg.FileCount; i++)
                {
                    Marshal.DestroyStructure((IntPtr)ptr, fileType);
                    ptr += size;
                }
                Marshal.FreeHGlobal(msg.Files);
            }
        }

        /// <summary>
        /// Managed mirror of the Simple MAPI recipient descriptor. Sequential layout marshals
        /// members in declaration order, so the order here must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class MapiRecipDesc
        {
            public int Reserved { get; set; }
            public int RecipClass { get; set; }
            public string Name { get; set; }
            public string Address { get; set; }
            public int EIDSize { get; set; }
            public IntPtr EntryID { get; set; }
        }

        /// <summary>
        /// Managed mirror of the native attachment descriptor, kept in the same field order as that
        /// structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class MapiFileDesc
        {
            public int Reserved { get; set; }
            public int Flags { get; set; }
            public int Position { get; set; }
            public string Path { get; set; }
            public string Name { get; set; }
            public IntPtr Type { get; set; }
        }

        /// <summary>
        /// Strings in this class marshal as ANSI pointers. With BestFitMapping turned off,
        /// characters outside the ANSI code page are not swapped for look-alike characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [BestFitMapping(false)]
        class MapiMessage
        {
            public int Reserved;
            [MarshalAs(UnmanagedType.LPStr)]
            public string Subject;
            [MarshalAs(UnmanagedType.LPStr)]
            public string NoteText;
            [MarshalAs(UnmanagedType.LPStr)]
            public string MessageType;
            [MarshalAs(UnmanagedType.LPStr)]
            public string DateReceived;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ConversationID;
            public int Flags;
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        struct LogonFlags
        {
            public const int MAPI_LOGON_UI = 0x00000001;
            public const int MAPI_PASSWORD_UI = 0x00020000;
            public const int MAPI_DIALOG = 0x00000008;
            public const int MAPI_NEW_SESSION = 0x00000002;
            public const int MAPI_FORCE_DOWNLOAD = 0x00001000;
        }

        static class MAPI32NativeMethods
        {
            [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
            public static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);
        }

        struct RecipientClass
        {
            public const int MAPI_ORIG = 0;
            public const int MAPI_TO = 1;
            public const int MAPI_CC = 2;
            public const int MAPI_BCC = 3;
        }

        /// <summary>
        /// These are the only two named status codes, and SendMail treats both as a successful
        /// outcome.
        /// </summary>
        struct SendMailStatus
        {
            public const int MAPI_E_USER_ABORT = 1;
            public const int SUCCESS_SUCCESS = 0;
        }
    }
}
