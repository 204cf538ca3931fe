/*
 * Builds a message from a subject, body, recipients and attachment paths, and passes it to Simple
 * MAPI's MAPISendMail, which opens it in the user's mail program. ShowDialog starts a background
 * single-threaded-apartment thread that runs ShowMail. ShowMail gets the recipients' interop form,
 * and AllocFiles copies the attachment paths into one unmanaged block of MapiFileDesc entries.
 * ShowMail then makes the call and releases that block through FreeFiles.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Threading;

namespace DaliBuilding.Applications.Common.UserFeedback
{
    /// <summary>
    /// A mail message handed to the user's mail program through Windows Simple MAPI
    /// (MAPISendMail), which shows it for the user to send.
    /// </summary>
    public class MapiMailMessage
    {
        /// <summary>
        /// The values match Simple MAPI's recipient classes MAPI_TO, MAPI_CC and MAPI_BCC.
        /// </summary>
        public enum RecipientType
        {
            To = 1,
            CC = 2,
            BCC = 3
        }

        /// <summary>
        /// OR'ed together as 0x9: MAPI_LOGON_UI lets MAPI ask the user to log on if needed, and
        /// MAPI_DIALOG shows the message for editing instead of sending it straight away.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;

        public MapiMailMessage(string subject)
        {
            Subject = subject;
            Recipients = new RecipientCollection();
            Files = new StringCollection();
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public RecipientCollection Recipients { get; private set; }

        public StringCollection Files { get; private set; }

        /// <summary>
        /// Shows the message in the mail program on a thread of its own (MAPI wants a
        /// single-threaded apartment) and returns at once.
        /// </summary>
        public void ShowDialog()
        {
            // As a background thread it does not keep the process alive. The apartment state must
            // be set before Start.
            var thread = new Thread(ShowMail);
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void ShowMail()
        {
            var message = new MAPIHelperInterop.MapiMessage { Subject = Subject, NoteText = Body };
            // The using keeps the recipients' interop form alive until MAPISendMail has returned,
            // and disposes of it afterwards.
            using (var recipients = Recipients.GetInteropRepresentation())
            {
                message.Recipients = recipients.Handle;
                message.RecipientCount = Recipients.Count;
                // The count is written through the out parameter straight into the message's
                // FileCount, so FreeFiles later walks exactly the entries AllocFiles wrote.
                message.Files = AllocFiles(out message.FileCount);
                try
                {
                    MAPIHelperInterop.MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                }
                finally
                {
                    // Runs even when MAPISendMail throws, so the attachment memory is released in
                    // every case.
                    FreeFiles(message.Files, message.FileCount);
                }
            }
        }

        private IntPtr AllocFiles(out int count)
        {
            count = Files.Count;
            if (count == 0)
            {
                return IntPtr.Zero;
            }
            // All entries share one block. With two files and an entry size of s, AllocHGlobal
            // takes 2*s bytes, and entry i starts at handle + i*s.
            var size = Marshal.SizeOf(typeof(MAPIHelperInterop.MapiFileDesc));
            var handle = Marshal.AllocHGlobal(count * size);
            for (var i = 0; i < count; i++)
            {
                // position -1: the attachment is not placed in the text
                var file = new MAPIHelperInterop.MapiFileDesc { Position = -1, Path = Files[i] };
                // fDeleteOld is false because the block is fresh and holds no earlier structure to
                // release.
                Marshal.StructureToPtr(file, (IntPtr)((long)handle + i * size), false);
            }
            return handle;
        }

        private static void FreeFiles(IntPtr handle, int count)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            var size = Marshal.SizeOf(typeof(MAPIHelperInterop.MapiFileDesc));
            for (var i = 0; i < count; i++)
            {
                // Releases the ANSI strings that StructureToPtr allocated for each entry's fields.
                // Only after that is the block itself freed.
                Marshal.DestroyStructure((IntPtr)((long)handle + i * size), typeof(MAPIHelperInterop.MapiFileDesc));
            }
            Marshal.FreeHGlobal(handle);
        }

        /// <summary>
        /// The structures and the call of Simple MAPI (MAPI32.DLL).
        /// </summary>
        internal class MAPIHelperInterop
        {
            /// <summary>
            /// MapiMessage is a class, so it is passed to MAPISendMail by reference. Its sequential
            /// field order must match the native MapiMessage layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public class MapiMessage
            {
                public int Reserved;
                public string Subject;
                public string NoteText;
                public string MessageType;
                public string DateReceived;
                public string ConversationID;
                public int Flags;
                public IntPtr Originator;
                public int RecipientCount;
                public IntPtr Recipients;
                public int FileCount;
                public IntPtr Files;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public struct MapiRecipDesc
            {
                public int Reserved;
                public int RecipientClass;
                public string Name;
                public string Address;
                public int eIDSize;
                public IntPtr EntryID;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public struct MapiFileDesc
            {
                public int Reserved;
                public int Flags;
                public int Position;
                public string Path;
                public string Name;
                public IntPtr Type;
            }

            /// <summary>
            /// CharSet.Ansi makes every string go to the native call as ANSI.
            /// </summary>
            [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
            public static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);
        }
    }
}
