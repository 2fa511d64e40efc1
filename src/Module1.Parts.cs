internal partial class Module1
{
    // The export job's status, written by the export thread: 3 while it runs, 1 when it is done.
    internal static volatile uint g_dwJobRunningStatus;

    // The one log writer that bse hands out.
    internal static unsafe CLogWriter* arx;

    /// <summary>
    /// Returns true when the handle is signalled within the time.
    /// </summary>
    internal static bool bzo(int hHandle, int dwMilliseconds, bool bAlertable)
    {
        return WaitForSingleObjectEx(hHandle, (uint)dwMilliseconds, bAlertable ? 1 : 0) == 0u;
    }

    /// <summary>
    /// Takes and dispatches every message waiting in the queue, and returns when none is left.
    /// </summary>
    internal static unsafe void AllMBExportMessageLoop(CDlgThreadExportAllMailboxes* d)
    {
        tagMSG msg;
        while (PeekMessageW(&msg, 0, 0, 0, PM_REMOVE) != 0)
        {
            DispatchMessageW(&msg);
        }
    }

    internal static unsafe AFX_MSGMAP* bta()
    {
        return CDlgThreadExportAllMailboxes.messageMap;
    }

    internal static unsafe CLogWriter* bsd(CLogWriter* d)
    {
        return d;
    }

    /// <summary>
    /// Releases the five CStrings at the start of the record.
    /// </summary>
    internal static unsafe void bmf(ST_FOLDER_DUP_MAP* d)
    {
        for (int i = 0; i < 5; i++)
        {
            ((ATL.CStringW*)d + i)->Release();
        }
    }

    internal static unsafe void bmk(ST_SEND_MAILBOX_DETAIL* d, CArchive* ar)
    {
        WriteString(ar, (ATL.CStringW*)d);
        Write(ar, *(uint*)((byte*)d + 4));
    }

    internal static unsafe void bmq(ST_SEND_MAILBOX_DETAIL* d, CArchive* ar)
    {
        ReadString(ar, (ATL.CStringW*)d);
        Read(ar, (uint*)((byte*)d + 4));
    }

    internal static unsafe void bnc(ST_SEND_FOLDER_DETAIL* d, CArchive* ar)
    {
        WriteString(ar, (ATL.CStringW*)d);
        Write(ar, *(uint*)((byte*)d + 4));
    }

    internal static unsafe void bnj(ST_SEND_FOLDER_DETAIL* d, CArchive* ar)
    {
        ReadString(ar, (ATL.CStringW*)d);
        Read(ar, (uint*)((byte*)d + 4));
    }

    internal static unsafe void bnt(ST_SEND_JOB_STATUS_DETAIL* d)
    {
        ((ATL.CStringW*)d)->Release();
    }

    internal static unsafe void bnz(ST_SEND_MAILBOX_DETAIL* d)
    {
        ((ATL.CStringW*)d)->Release();
    }

    internal static unsafe void bob(ST_SEND_FOLDER_DETAIL* d)
    {
        ((ATL.CStringW*)d)->Release();
    }
}
