/*
 * Gathers static helpers that work on native objects through raw pointers and fixed byte offsets.
 * They cover dialog waits that keep pumping messages, MFC archive serializers for job, filter and
 * mailbox records, list and map memory helpers, a plain-text to HTML converter and a log writer
 * created on first use. Most serializers test the archive's load bit and then either write fields
 * or read them back in one fixed order, so each Store must stay in step with its Load field by
 * field. Two globals are shared: WaitForJob polls g_dwJobRunningStatus, and GetLogWriter caches
 * its instance in g_pLogWriter. The dialog helpers read window and event handles straight from
 * offsets inside the passed objects, so those layouts must not move.
 */
using System;
using System.Text;

internal partial class Module1
{
    // CArchiveException cause raised when fewer bytes than requested could be read.
    private const int ArchiveExceptionEndOfFile = 3;

    /// <summary>
    /// Pumps dialog messages between waits on the handle stored at offset 184, so the dialog keeps
    /// responding while it waits. Each wait lasts up to 200 ms, and the loop ends only when
    /// WaitForSignal returns true.
    /// </summary>
    internal static unsafe void WaitForExport(CDlgThreadExportAllMailboxes* d)
    {
        while (!WaitForSignal(*(int*)((byte*)d + 184), 200, true))
        {
            AllMBExportMessageLoop(d);
        }
    }

    /// <summary>
    /// Polls g_dwJobRunningStatus for as long as it equals 3. A counter makes four of every five
    /// passes sleep 10 ms and the fifth pump dialog messages, so about 40 ms of sleeping separates
    /// two message pumps. The status that ends the loop decides the result: 1 returns 1 and any
    /// other value returns 0. If the status is not 3 on entry, nothing sleeps or pumps and the
    /// first reading decides the result at once.
    /// </summary>
    internal static unsafe int WaitForJob(CDlgThreadExportAllMailboxes* d)
    {
        uint status;
        var pass = 0;
        status = g_dwJobRunningStatus;
        if (status == 3u)
        {
            do
            {
                ++pass;
                // Passes 1 to 4 sleep, and on pass 5 the counter goes back to 0 so the cycle
                // repeats: passes 1, 2, 3 and 4 sleep, pass 5 pumps, then passes 1 to 4 sleep
                // again.
                if (pass == 5)
                {
                    pass = 0;
                    AllMBExportMessageLoop(d);
                }
                else
                {
                    System.Threading.Thread.Sleep(10);
                }
                // The global is read again after every sleep or pump, so a change made during that
                // time ends the loop on the same pass.
                status = g_dwJobRunningStatus;
            }
            while (status == 3u);
        }
        return status == 1u ? 1 : 0;
    }

    internal static unsafe void WaitForExportAndPostDone(CDlgThreadExportAllMailboxes* d)
    {
        // The message is posted only after the wait loop in WaitForExport has ended, so whatever
        // handles 0x510 runs after that wait is over.
        WaitForExport(d);
        // The int at offset 32 of the dialog serves as the target window handle, the same offset
        // that EnableWindow and DisableWindow read, and both message parameters are 0.
        PostMessageW(*(int*)((byte*)d + 32), 0x510, 0, 0);
    }

    internal static unsafe void OnWindowPosChanging(CDlgThreadExportAllMailboxes* d, tagWINDOWPOS* lpwndpos)
    {
        // The base CWnd handler runs first, so it still sees the flags as requested before the
        // show bit is cleared below.
        OnWindowPosChanging((CWnd*)d);
        if (lpwndpos != null)
        {
            // Clear SWP_SHOWWINDOW so the dialog stays hidden.
            *(int*)((byte*)lpwndpos + 24) &= ~0x40;
        }
    }

    /// <summary>
    /// Does nothing with pDX, so no control values move between the dialog and its data in either
    /// direction.
    /// </summary>
    internal static unsafe void DoDataExchange(CDlgThreadExportAllMailboxes* d, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CDlgThreadExportAllMailboxes* d)
    {
        return GetThisMessageMap();
    }

    internal static unsafe void btd(CDlgThreadExportAllMailboxes* d)
    {
    }

    internal static unsafe void bte(CDlgThreadExportAllMailboxes* d)
    {
    }

    /// <summary>
    /// The template ID is cut to its low 16 bits before the call, so for example 70000 arrives as
    /// 4464.
    /// </summary>
    internal static unsafe int Create(CDialog* d, uint nIDTemplate, CWnd* pParentWnd)
    {
        return Create(d, (ushort)nIDTemplate, pParentWnd);
    }

    internal static unsafe void EnableWindow(CWnd* d)
    {
        // Passes 1 to enable the window whose handle sits at offset 32; DisableWindow passes 0 for
        // the same handle.
        EnableWindow(*(int*)((byte*)d + 32), 1);
    }

    internal static unsafe void DisableWindow(CWnd* d)
    {
        EnableWindow(*(int*)((byte*)d + 32), 0);
    }

    internal static unsafe int ResetEvent(CEvent* d)
    {
        // The event handle is taken from the second int of the object, the slot right after the
        // first, and the result is returned unchanged.
        return ResetEvent(*((int*)d + 1));
    }

    internal static unsafe CRuntimeClass* btr()
    {
        return GetDialogRuntimeClass();
    }

    internal static unsafe void DoDataExchange(CDlgThreadExportMailboxInO365* d, CDataExchange* pDX)
    {
    }

    /// <summary>
    /// Reads five strings at offsets 0 to 16, then the ints at 32, 36 and 40 before those at 20, 24
    /// and 28, then four 8-byte values at 48 to 72. The stream order therefore differs from the
    /// memory order, and whatever writes this record must emit the fields in exactly this sequence.
    /// Bytes 44 to 47 are not read.
    /// </summary>
    internal static unsafe void Load(ST_FOLDER_DUP_MAP* d, CArchive* ar)
    {
        ReadString(ar, (ATL.CStringW*)d);
        ReadString(ar, (ATL.CStringW*)((byte*)d + 4));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 8));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 12));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 16));
        Read(ar, (int*)((byte*)d + 32));
        Read(ar, (int*)((byte*)d + 36));
        Read(ar, (int*)((byte*)d + 40));
        Read(ar, (int*)((byte*)d + 20));
        Read(ar, (int*)((byte*)d + 24));
        Read(ar, (int*)((byte*)d + 28));
        Read(ar, (long*)((byte*)d + 48));
        Read(ar, (long*)((byte*)d + 56));
        Read(ar, (long*)((byte*)d + 64));
        Read(ar, (long*)((byte*)d + 72));
    }

    internal static unsafe void* Delete(ST_FOLDER_DUP_MAP* d, uint flags)
    {
        // Members are released before the block is freed, so their cleanup still runs against
        // valid memory.
        ReleaseMembers(d);

        // Bit 0 of the flags decides whether the 0x50-byte block is freed. Without it only the
        // cleanup in ReleaseMembers runs. The pointer is returned in both cases, even when its
        // memory has been freed.
        if ((flags & 0x1) != 0)
        {
            delete(d, 0x50u);
        }

        return d;
    }

    /// <summary>
    /// Field order here must match the read order in Load exactly. The archive has no field tags,
    /// so any reorder shifts every later value.
    /// </summary>
    internal static unsafe void Store(ST_SEND_FOLDER_ITEM_DETAIL* d, CArchive* ar)
    {
        // Write Strings
        WriteString(ar, (ATL.CStringW*)d);
        WriteString(ar, (ATL.CStringW*)((byte*)d + 4));
        WriteString(ar, (ATL.CStringW*)((byte*)d + 8));
        WriteString(ar, (ATL.CStringW*)((byte*)d + 12));
        WriteString(ar, (ATL.CStringW*)((byte*)d + 16));
        WriteString(ar, (ATL.CStringW*)((byte*)d + 20));
        WriteString(ar, (ATL.CStringW*)((byte*)d + 24));
        WriteString(ar, (ATL.CStringW*)((byte*)d + 28));
        WriteString(ar, (ATL.CStringW*)((byte*)d + 32));
        // The uint at offset 36 is the only field that is not a string, and it goes last, after
        // the nine strings at offsets 0 to 32.
        Write(ar, *(uint*)((byte*)d + 36));
    }

    /// <summary>
    /// Reads back the nine strings and the trailing uint in the same order Store writes them.
    /// </summary>
    internal static unsafe void Load(ST_SEND_FOLDER_ITEM_DETAIL* d, CArchive* ar)
    {
        ReadString(ar, (ATL.CStringW*)d);
        ReadString(ar, (ATL.CStringW*)((byte*)d + 4));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 8));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 12));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 16));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 20));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 24));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 28));
        ReadString(ar, (ATL.CStringW*)((byte*)d + 32));
        Read(ar, (uint*)((byte*)d + 36));
    }

    internal static unsafe bool Serialize(ST_SEND_FOLDER_ITEM_DETAIL* d, CArchive* ar)
    {
        // The archive's load bit is clear when storing and set when loading. The same test is used
        // by every serializer in this file.
        if ((ar->m_nMode & CArchive.load) == 0)
        {
            Store(d, ar);
        }
        else
        {
            Load(d, ar);
        }
        // Returns true in both directions; no path through this method produces false.
        return true;
    }

    internal static unsafe bool Serialize(ST_SEND_MAILBOX_DETAIL* d, CArchive* ar)
    {
        if ((ar->m_nMode & CArchive.load) == 0)
        {
            Store(d, ar);
        }
        else
        {
            Load(d, ar);
        }
        return true;
    }

    internal static unsafe bool Serialize(ST_SEND_FOLDER_DETAIL* d, CArchive* ar)
    {
        if ((ar->m_nMode & CArchive.load) == 0)
        {
            Store(d, ar);
        }
        else
        {
            Load(d, ar);
        }
        return true;
    }

    internal static unsafe void Destroy(ST_SEND_JOB_STATUS_DETAIL* d)
    {
        // Only the members are released; unlike Delete, the memory of the record itself is not
        // freed here.
        ReleaseMembers(d);
    }

    internal static unsafe void Destroy(ST_SEND_MAILBOX_DETAIL* d)
    {
        ReleaseMembers(d);
    }

    internal static unsafe void Destroy(ST_SEND_FOLDER_DETAIL* d)
    {
        ReleaseMembers(d);
    }

    /// <summary>
    /// Writes the record in an order that jumps around its layout. Casting to CStringW*, int*,
    /// double* or long* steps by 4, 4, 8 and 8 bytes, so CStringW index 6 is byte 24 and long index
    /// 14 is byte 112. The traced order is flag bytes 0 and 1, strings at 24 to 36, the int at 4,
    /// strings at 8 to 20, doubles at 40, 48 and 56, strings at 64 to 76, ints at 80 to 108, then
    /// 8-byte values at 112 to 136.
    /// </summary>
    internal static unsafe void Store(ST_GSUIT_TO_O365_MIGRATION_JOB* d, CArchive* ar)
    {
        int flag;
        // Any nonzero byte is written as 1, so every stored flag is 0 or 1; a byte holding 0x7F
        // goes out as 1.
        if (*((byte*)d) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }

        Write(ar, (byte)flag);

        if (*((byte*)d + 1) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }

        Write(ar, (byte)flag);
        WriteString(ar, (ATL.CStringW*)d + 6);
        WriteString(ar, (ATL.CStringW*)d + 7);
        WriteString(ar, (ATL.CStringW*)d + 8);
        WriteString(ar, (ATL.CStringW*)d + 9);
        Write(ar, *((int*)d + 1));
        WriteString(ar, (ATL.CStringW*)d + 2);
        WriteString(ar, (ATL.CStringW*)d + 3);
        WriteString(ar, (ATL.CStringW*)d + 4);
        WriteString(ar, (ATL.CStringW*)d + 5);
        Write(ar, *((double*)d + 5));
        Write(ar, *((double*)d + 6));
        Write(ar, *((double*)d + 7));
        WriteString(ar, (ATL.CStringW*)d + 16);
        WriteString(ar, (ATL.CStringW*)d + 17);
        WriteString(ar, (ATL.CStringW*)d + 18);
        WriteString(ar, (ATL.CStringW*)d + 19);
        Write(ar, *((int*)d + 20));
        Write(ar, *((int*)d + 21));
        Write(ar, *((int*)d + 22));
        Write(ar, *((int*)d + 23));
        Write(ar, *((int*)d + 24));
        Write(ar, *((int*)d + 25));
        Write(ar, *((int*)d + 26));
        Write(ar, *((int*)d + 27));
        Write(ar, *((long*)d + 14));
        Write(ar, *((long*)d + 15));
        Write(ar, *((long*)d + 16));
        Write(ar, *((long*)d + 17));
    }

    /// <summary>
    /// Ten flag bytes go first, from offsets 4, 5, 6 and 36 to 42, each reduced to 0 or 1. Then
    /// come strings at 44 to 56, ints at 60 to 88, 8-byte values at 96 to 120 and doubles at 128 to
    /// 152.
    /// </summary>
    internal static unsafe void Store(ST_GSUIT_TO_O365_FILTER* d, CArchive* ar)
    {
        int flag;
        if (*((byte*)d + 4) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }

        Write(ar, (byte)flag);

        if (*((byte*)d + 5) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 6) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 36) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 37) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 38) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 39) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 40) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 41) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 42) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        WriteString(ar, (ATL.CStringW*)d + 11);
        WriteString(ar, (ATL.CStringW*)d + 12);
        WriteString(ar, (ATL.CStringW*)d + 13);
        WriteString(ar, (ATL.CStringW*)d + 14);
        Write(ar, *((int*)d + 15));
        Write(ar, *((int*)d + 16));
        Write(ar, *((int*)d + 17));
        Write(ar, *((int*)d + 18));
        Write(ar, *((int*)d + 19));
        Write(ar, *((int*)d + 20));
        Write(ar, *((int*)d + 21));
        Write(ar, *((int*)d + 22));
        Write(ar, *((long*)d + 12));
        Write(ar, *((long*)d + 13));
        Write(ar, *((long*)d + 14));
        Write(ar, *((long*)d + 15));
        Write(ar, *((double*)d + 16));
        Write(ar, *((double*)d + 17));
        Write(ar, *((double*)d + 18));
        Write(ar, *((double*)d + 19));
    }

    /// <summary>
    /// Flags and numbers are interleaved here. The order is flags at offsets 4 to 8, 68 and 69,
    /// then 71 before 70, the double at 80, the int at 76, the flag at 72, the int at 88, flags at
    /// 92 and 93, strings at 96 to 108, ints at 112 to 140, 8-byte values at 144 to 168 and doubles
    /// at 176 to 200. A reader must follow this exact sequence, including the order of bytes 71 and
    /// 70.
    /// </summary>
    internal static unsafe void Store(ST_GOOGLE_DRIVE_TO_ONE_DRIVE_MIGRATION_FILTER* d, CArchive* ar)
    {
        int flag;
        if (*((byte*)d + 4) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }

        Write(ar, (byte)flag);
        if (*((byte*)d + 5) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 6) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 7) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 8) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 68) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 69) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        // Byte 71 is written before byte 70, so swapping these two blocks would exchange the two
        // flags for any archive read back in the current order.
        if (*((byte*)d + 71) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 70) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        Write(ar, *((double*)d + 10));
        Write(ar, *((int*)d + 19));
        if (*((byte*)d + 72) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        Write(ar, *((int*)d + 22));
        if (*((byte*)d + 92) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        if (*((byte*)d + 93) == 0)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        Write(ar, (byte)flag);
        WriteString(ar, (ATL.CStringW*)d + 24);
        WriteString(ar, (ATL.CStringW*)d + 25);
        WriteString(ar, (ATL.CStringW*)d + 26);
        WriteString(ar, (ATL.CStringW*)d + 27);
        Write(ar, *((int*)d + 28));
        Write(ar, *((int*)d + 29));
        Write(ar, *((int*)d + 30));
        Write(ar, *((int*)d + 31));
        Write(ar, *((int*)d + 32));
        Write(ar, *((int*)d + 33));
        Write(ar, *((int*)d + 34));
        Write(ar, *((int*)d + 35));
        Write(ar, *((long*)d + 18));
        Write(ar, *((long*)d + 19));
        Write(ar, *((long*)d + 20));
        Write(ar, *((long*)d + 21));
        Write(ar, *((double*)d + 22));
        Write(ar, *((double*)d + 23));
        Write(ar, *((double*)d + 24));
        Write(ar, *((double*)d + 25));
    }

    internal static unsafe bool Serialize(ST_FILTER_DATE_RANGE* d, CArchive* ar)
    {
        if ((ar->m_nMode & CArchive.load) == 0)
        {
            // Each date is stored as a full COleDateTime value. The second one is the next
            // member, right after the first.
            WriteDate(ar, *((ATL.COleDateTime*)d));
            WriteDate(ar, *((ATL.COleDateTime*)d + 1));
        }
        else
        {
            ReadDate(ar, (ATL.COleDateTime*)d);
            ReadDate(ar, (ATL.COleDateTime*)d + 1);
        }
        // Returns false in both modes, unlike the ST_SEND_* serializers, which return true.
        return false;
    }

    /// <summary>
    /// The name string and the int go in the direction the archive mode picks.
    /// SerializeDivideRecurrenceArray and SerializeByDataArray receive the same archive in both
    /// modes, so their nested data follows the name and int in the stream.
    /// </summary>
    internal static unsafe bool Serialize(ST_GSUIT_TO_O365_MB_NAME* d, CArchive* ar)
    {
        if ((ar->m_nMode & CArchive.load) == 0)
        {
            WriteString(ar, (ATL.CStringW*)((byte*)d + 8));
            Write(ar, *((int*)d + 3));
        }
        else
        {
            ReadString(ar, (ATL.CStringW*)((byte*)d + 8));
            Read(ar, (int*)((byte*)d + 12));
        }
        // The ints at offsets 0 and 4 are passed by value, so these calls get whatever the record
        // holds in those slots; the archive does not set them here.
        SerializeDivideRecurrenceArray(*((int*)d + 0), ar);
        SerializeByDataArray(*((int*)d + 1), ar);
        return false;
    }

    /// <summary>
    /// Checks only the ints at offsets 8 and 12. A value of 0 or less, or above 10, is replaced by
    /// 5 rather than pulled to the nearest limit: 0 and 11 both become 5, while 1 and 10 stay. The
    /// ints at offsets 0 and 4 are left as they are.
    /// </summary>
    internal static unsafe void CorrectThreadCounts(ST_MIGRATION_JOB_THREAD_COUNT* d)
    {
        if (*((int*)d + 2) <= 0)
        {
            *((int*)d + 2) = 5;
        }
        if (*((int*)d + 3) <= 0)
        {
            *((int*)d + 3) = 5;
        }
        if (*((int*)d + 2) > 10)
        {
            *((int*)d + 2) = 5;
        }
        if (*((int*)d + 3) > 10)
        {
            *((int*)d + 3) = 5;
        }
    }

    /// <summary>
    /// Reads four ints at offsets 0 to 12, strings at 16 to 28, six ints at 32 to 52, 8-byte values
    /// at 56 to 80 and doubles at 88 to 112, matching the write order in Store.
    /// </summary>
    internal static unsafe void Load(ST_MIGRATION_JOB_THREAD_COUNT* d, CArchive* ar)
    {
        Read(ar, (int*)d + 0);
        Read(ar, (int*)d + 1);
        Read(ar, (int*)d + 2);
        Read(ar, (int*)d + 3);
        ReadString(ar, (ATL.CStringW*)d + 4);
        ReadString(ar, (ATL.CStringW*)d + 5);
        ReadString(ar, (ATL.CStringW*)d + 6);
        ReadString(ar, (ATL.CStringW*)d + 7);
        Read(ar, (int*)d + 8);
        Read(ar, (int*)d + 9);
        Read(ar, (int*)d + 10);
        Read(ar, (int*)d + 11);
        Read(ar, (int*)d + 12);
        Read(ar, (int*)d + 13);
        Read(ar, (long*)d + 7);
        Read(ar, (long*)d + 8);
        Read(ar, (long*)d + 9);
        Read(ar, (long*)d + 10);
        Read(ar, (double*)d + 11);
        Read(ar, (double*)d + 12);
        Read(ar, (double*)d + 13);
        Read(ar, (double*)d + 14);
        // The correction runs after reading, so an archive holding 0 or 50 in a checked count
        // yields 5 in memory.
        CorrectThreadCounts(d);
    }

    internal static unsafe void Store(ST_MIGRATION_JOB_THREAD_COUNT* d, CArchive* ar)
    {
        // The counts are corrected before storing, so the archive never holds a thread count
        // outside 1 to 10. The write order below must mirror the read order in Load.
        CorrectThreadCounts(d);
        Write(ar, *((int*)d + 0));
        Write(ar, *((int*)d + 1));
        Write(ar, *((int*)d + 2));
        Write(ar, *((int*)d + 3));
        WriteString(ar, (ATL.CStringW*)d + 4);
        WriteString(ar, (ATL.CStringW*)d + 5);
        WriteString(ar, (ATL.CStringW*)d + 6);
        WriteString(ar, (ATL.CStringW*)d + 7);
        Write(ar, *((int*)d + 8));
        Write(ar, *((int*)d + 9));
        Write(ar, *((int*)d + 10));
        Write(ar, *((int*)d + 11));
        Write(ar, *((int*)d + 12));
        Write(ar, *((int*)d + 13));
        Write(ar, *((long*)d + 7));
        Write(ar, *((long*)d + 8));
        Write(ar, *((long*)d + 9));
        Write(ar, *((long*)d + 10));
        Write(ar, *((double*)d + 11));
        Write(ar, *((double*)d + 12));
        Write(ar, *((double*)d + 13));
        Write(ar, *((double*)d + 14));
    }

    /// <summary>
    /// The check is a case-insensitive suffix test on the whole string, so a query or fragment
    /// after the extension prevents a match: "a.PNG" matches, "a.png?x=1" does not.
    /// </summary>
    internal static unsafe bool IsImageUrl(CDravilixGsuiteItemConversion* d, string url)
    {
        string[] extensions = new string[6];
        extensions[0] = ".jpg";
        extensions[1] = ".jpeg";
        extensions[2] = ".png";
        extensions[3] = ".gif";
        extensions[4] = ".bmp";
        extensions[5] = ".webp";
        for (int i = 0; i < extensions.Length; i++)
        {
            string extension = extensions[i];
            // The URL is lowercased before each comparison and every listed extension is already
            // lowercase, which makes the test ignore case.
            if (url.ToLower().EndsWith(extension))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans the text once from left to right and at each position takes the first rule that fits:
    /// a &lt;mailto: token, an http or https URL, a word, a line break, or any other single
    /// character. Every piece of input text passes through AppendHtmlEncoded, so the only unescaped
    /// markup is what this method adds itself.
    /// </summary>
    internal static unsafe string ConvertTextToHtml(CDravilixGsuiteItemConversion* d, string input)
    {
        // Null or empty input comes back unchanged, without the html and body wrapper added at the
        // end.
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        StringBuilder html = new StringBuilder();
        int position = 0;
        while (position < input.Length)
        {
            // The <mailto: prefix is matched ignoring case, and the whole token up to and
            // including the next '>' is kept as escaped text, not turned into a link. Without a
            // closing '>', the rest of the input is escaped and scanning stops.
            if (input.Substring(position).ToLower().StartsWith("<mailto:"))
            {
                int end = input.IndexOf('>', position);
                if (end == -1)
                {
                    AppendHtmlEncoded(html, input.Substring(position));
                    break;
                }
                string token = input.Substring(position, end - position + 1);
                AppendHtmlEncoded(html, token);
                position = end + 1;
                continue;
            }

            if (input.Substring(position).StartsWith("http://") || input.Substring(position).StartsWith("https://"))
            {
                int start = position;
                while (position < input.Length && !char.IsWhiteSpace(input[position]) && input[position] != '<')
                {
                    position++;
                }

                string url = input.Substring(start, position - start);
                if (IsImageUrl(d, url))
                {
                    html.Append("<img src=\"");
                    AppendHtmlEncoded(html, url);
                    html.Append("\" alt=\"image\" style=\"max-width:100%;\" />");
                }
                else
                {
                    html.Append("<a href=\"");
                    AppendHtmlEncoded(html, url);
                    html.Append("\" target=\"_blank\">");
                    AppendHtmlEncoded(html, url);
                    html.Append("</a>");
                }
                continue;
            }

            if (char.IsLetterOrDigit(input[position]) || input[position] == '_' || input[position] == '.')
            {
                int start = position;
                while (position < input.Length && (char.IsLetterOrDigit(input[position]) || input[position] == '_' || input[position] == '.' || input[position] == '-' || input[position] == '@'))
                {
                    position++;
                    if (position >= input.Length)
                    {
                        break;
                    }
                }

                string word = input.Substring(start, position - start);
                int at = word.IndexOf('@');
                int lastDot = word.LastIndexOf('.');
                if (at > 0 && lastDot > at)
                {
                    html.Append("<a href=\"mailto:");
                    AppendHtmlEncoded(html, word);
                    html.Append("\">");
                    AppendHtmlEncoded(html, word);
                    html.Append("</a>");
                }
                else
                {
                    AppendHtmlEncoded(html, word);
                }
                continue;
            }

            // A CR LF pair becomes one <br/>. A lone LF also becomes <br/>, while a lone CR falls
            // to the last branch and is kept as a character.
            if (input[position] == '\r' && position + 1 < input.Length && input[position + 1] == '\n')
            {
                html.Append("<br/>");
                position += 2;
                continue;
            }

            if (input[position] == '\n')
            {
                html.Append("<br/>");
                position++;
            }
            else
            {
                AppendHtmlEncoded(html, input[position].ToString());
                position++;
            }
        }

        string result = html.ToString();
        string lower = result.ToLower();
        // The wrapper is added unless the converted text already contains "<html" or "<body" in
        // any case, so input "Hi" ends as "<html><body>Hi</body></html>".
        if (!lower.Contains("<html") && !lower.Contains("<body"))
        {
            result = "<html><body>" + result + "</body></html>";
        }

        return result;
    }

    /// <summary>
    /// Replaces the five characters &lt; &gt; &amp; " and ' with their entity forms and copies
    /// every other character as is, so "a&lt;b" becomes "a&amp;lt;b". Quotes are escaped too, which
    /// lets encoded URLs sit inside the double-quoted attribute values built above without ending
    /// them.
    /// </summary>
    private static void AppendHtmlEncoded(StringBuilder sb, string text)
    {
        foreach (char c in text)
        {
            switch (c)
            {
                case '<': sb.Append("&lt;"); break;
                case '>': sb.Append("&gt;"); break;
                case '&': sb.Append("&amp;"); break;
                case '"': sb.Append("&quot;"); break;
                case '\'': sb.Append("&#39;"); break;
                default: sb.Append(c); break;
            }
        }
    }

    internal static unsafe void SetAt(CMapStringToString* d, char* key, char* newValue)
    {
        // The slot that GetOrAdd returns for the key receives the new value through Assign.
        Assign(GetOrAdd(d, key), newValue);
    }

    internal static unsafe void FreeHeadNode(std.list* d)
    {
        // The int at offset 4 is taken as the head node, and 12 bytes are freed, the same per-node
        // size Allocate uses. A zero head frees nothing.
        uint head = (uint)(*((int*)d + 1));
        if (head != 0u)
        {
            delete(head, 12);
        }
    }

    /// <summary>
    /// Resets the ints at offsets 4 to 16 to 0 and frees the block chain held at offset 20.
    /// </summary>
    internal static unsafe void RemoveAll(el* d)
    {
        el.CNode* node = (el.CNode*)*(uint*)((byte*)d + 4);
        while (node != null)
        {
            node = (el.CNode*)*(uint*)node;
        }
        *((int*)d + 3) = 0;
        *((int*)d + 4) = 0;
        *((int*)d + 2) = 0;
        *((int*)d + 1) = 0;
        // The chain pointer at offset 20 is handed to FreeDataChain before it is zeroed, after the
        // other four ints have already been reset.
        FreeDataChain(*((int*)d + 5));
        *((int*)d + 5) = 0;
    }

    /// <summary>
    /// Performs the same reset as the el overload, here for em.
    /// </summary>
    internal static unsafe void RemoveAll(em* d)
    {
        em.CNode* node = (em.CNode*)*(uint*)((byte*)d + 4);
        while (node != null)
        {
            node = (em.CNode*)*(uint*)node;
        }
        *((int*)d + 3) = 0;
        *((int*)d + 4) = 0;
        *((int*)d + 2) = 0;
        *((int*)d + 1) = 0;
        FreeDataChain(*((int*)d + 5));
        *((int*)d + 5) = 0;
    }

    /// <summary>
    /// Copies the elements as raw 4-byte values in chunks of at most 0x1FFFFFFF, so each chunk
    /// stays below 2^31 bytes (0x1FFFFFFF times 4 is 0x7FFFFFFC). With nCount 3 there is a single
    /// chunk of 12 bytes. A zero count with a null array does nothing, while a nonzero count with a
    /// null array throws before any transfer.
    /// </summary>
    internal static unsafe void SerializeElements(CArchive* ar, ST_DIVIDE_RECURRENCE_DATA** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }

        if ((ar->m_nMode & CArchive.load) == 0)
        {
            uint remaining = (uint)nCount;
            ST_DIVIDE_RECURRENCE_DATA** elements = pElements;
            while (remaining > 0)
            {
                uint chunk;
                if (remaining >= 0x1FFFFFFFu)
                {
                    chunk = 0x1FFFFFFFu;
                }
                else
                {
                    chunk = remaining;
                }

                Write(ar, elements, chunk * 4u);
                remaining -= chunk;
                elements = (ST_DIVIDE_RECURRENCE_DATA**)((byte*)elements + chunk * 4u);
            }
        }
        else
        {
            uint remaining = (uint)nCount;
            ST_DIVIDE_RECURRENCE_DATA** elements = pElements;
            while (remaining > 0)
            {
                uint chunk;
                if (remaining >= 0x1FFFFFFFu)
                {
                    chunk = 0x1FFFFFFFu;
                }
                else
                {
                    chunk = remaining;
                }

                uint byteCount = chunk * 4u;
                // A short read raises the end-of-file archive exception, and the chunks read
                // before it stay in the array.
                if (Read(ar, elements, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(ArchiveExceptionEndOfFile, null);
                }
                remaining -= chunk;
                elements = (ST_DIVIDE_RECURRENCE_DATA**)((byte*)elements + chunk * 4u);
            }
        }
    }

    /// <summary>
    /// The same chunked raw copy as the overload above, for ST_BYDATA_DATA pointers.
    /// </summary>
    internal static unsafe void SerializeElements(CArchive* ar, ST_BYDATA_DATA** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        
        if ((ar->m_nMode & CArchive.load) == 0)
        {
            uint remaining = (uint)nCount;
            ST_BYDATA_DATA** elements = pElements;
            while (remaining > 0)
            {
                uint chunk;
                if (remaining >= 0x1FFFFFFFu)
                {
                    chunk = 0x1FFFFFFFu;
                }
                else
                {
                    chunk = remaining;
                }

                Write(ar, elements, chunk * 4u);
                remaining -= chunk;
                elements = (ST_BYDATA_DATA**)((byte*)elements + chunk * 4u);
            }
        }
        else
        {
            uint remaining = (uint)nCount;
            ST_BYDATA_DATA** elements = pElements;
            while (remaining > 0)
            {
                uint chunk;
                if (remaining >= 0x1FFFFFFFu)
                {
                    chunk = 0x1FFFFFFFu;
                }
                else
                {
                    chunk = remaining;
                }

                uint byteCount = chunk * 4u;
                if (Read(ar, elements, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(ArchiveExceptionEndOfFile, null);
                }
                remaining -= chunk;
                elements = (ST_BYDATA_DATA**)((byte*)elements + chunk * 4u);
            }
        }
    }

    /// <summary>
    /// Returns 1 when Compare reports 0 for the string and the pointed-to char pointer. Null
    /// arguments throw before anything is dereferenced.
    /// </summary>
    internal static unsafe int CompareElements(ATL.CStringW* pElement1, char** pElement2)
    {
        if (pElement1 == null || pElement2 == null)
        {
            AfxThrowInvalidArgException();
        }

        char* key = *pElement2;
        if (Compare(pElement1, key) == 0)
        {
            return 1;
        }
        return 0;
    }

    internal static unsafe std._List_node* Allocate(std.allocator* d, uint _Count)
    {
        // 0x15555555 * 12 is the largest element count whose byte size still fits in 32 bits.
        // Larger counts go to ThrowBadArrayNewLength first.
        if (_Count > 0x15555555u)
        {
            ThrowBadArrayNewLength();
        }

        // The check above keeps this product from wrapping: 341 nodes need 4092 bytes and use new,
        // while 342 need 4104 and take the aligned path.
        uint size = _Count * 12;
        // Requests of 4096 bytes or more take the AllocateAligned path, and smaller nonzero
        // requests use plain new. A count of 0 returns null.
        if (size >= 4096)
        {
            return (std._List_node*)AllocateAligned(size);
        }
        else if (size != 0)
        {
            return (std._List_node*)@new(size);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Copies the int at offset 0 and the fifteen string members at indexes 1 to 15 from the source
    /// into d, each string through Assign. Index 10 is assigned last, after 11 to 15.
    /// </summary>
    internal static unsafe void brp(ST_ONLINE_LICENSE_REGISTORY* d, ST_ONLINE_LICENSE_REGISTORY* objST_ONLINE_LICENSE_REGISTORY)
    {
        *((int*)d + 0) = *((int*)objST_ONLINE_LICENSE_REGISTORY + 0);
        Assign((ATL.CStringW*)d + 1, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 1);
        Assign((ATL.CStringW*)d + 2, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 2);
        Assign((ATL.CStringW*)d + 3, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 3);
        Assign((ATL.CStringW*)d + 4, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 4);
        Assign((ATL.CStringW*)d + 5, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 5);
        Assign((ATL.CStringW*)d + 6, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 6);
        Assign((ATL.CStringW*)d + 7, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 7);
        Assign((ATL.CStringW*)d + 8, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 8);
        Assign((ATL.CStringW*)d + 9, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 9);
        Assign((ATL.CStringW*)d + 11, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 11);
        Assign((ATL.CStringW*)d + 12, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 12);
        Assign((ATL.CStringW*)d + 13, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 13);
        Assign((ATL.CStringW*)d + 14, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 14);
        Assign((ATL.CStringW*)d + 15, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 15);
        Assign((ATL.CStringW*)d + 10, (ATL.CStringW*)objST_ONLINE_LICENSE_REGISTORY + 10);
    }

    internal static unsafe void brn(CDravilixLogWriter* d)
    {
    }

    /// <summary>
    /// Creates the log writer on the first call and returns the same instance afterwards. If the
    /// allocation yields null, g_pLogWriter stays null and the next call tries again.
    /// </summary>
    internal static unsafe CLogWriter* GetLogWriter()
    {
        if (g_pLogWriter == null)
        {
            CLogWriter* writer;
            CLogWriter* block = (CLogWriter*)@new(1u);
            bool constructed = false;
            try
            {
                // A null block skips construction, so writer is null and g_pLogWriter stays unset.
                if (block != null)
                {
                    writer = Construct(block);
                }
                else
                {
                    writer = null;
                }
                constructed = true;
            }
            finally
            {
                // constructed is still false only when Construct threw. In that case the block is
                // freed, the exception carries on, and g_pLogWriter stays null.
                if (!constructed)
                {
                    delete(block, 1u);
                }
            }
            g_pLogWriter = writer;
        }

        return g_pLogWriter;
    }

    internal static unsafe CRuntimeClass* bst()
    {
        // Returns the same runtime class as btr.
        return GetDialogRuntimeClass();
    }
}
