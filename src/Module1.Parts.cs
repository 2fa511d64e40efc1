internal partial class Module1
{
    // The export job's status, written by the export thread: 3 while it runs, 1 when it is done.
    internal static volatile uint g_dwJobRunningStatus;

    // The one log writer that GetLogWriter hands out.
    internal static unsafe CLogWriter* g_pLogWriter;

    /// <summary>
    /// Returns true when the handle is signalled within the time.
    /// </summary>
    internal static bool WaitForSignal(int hHandle, int dwMilliseconds, bool bAlertable)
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

    internal static unsafe AFX_MSGMAP* GetThisMessageMap()
    {
        return CDlgThreadExportAllMailboxes.messageMap;
    }

    internal static unsafe CLogWriter* Construct(CLogWriter* d)
    {
        return d;
    }

    /// <summary>
    /// Releases the five CStrings at the start of the record.
    /// </summary>
    internal static unsafe void ReleaseMembers(ST_FOLDER_DUP_MAP* d)
    {
        for (int i = 0; i < 5; i++)
        {
            ((ATL.CStringW*)d + i)->Release();
        }
    }

    internal static unsafe void Store(ST_SEND_MAILBOX_DETAIL* d, CArchive* ar)
    {
        WriteString(ar, (ATL.CStringW*)d);
        Write(ar, *(uint*)((byte*)d + 4));
    }

    internal static unsafe void Load(ST_SEND_MAILBOX_DETAIL* d, CArchive* ar)
    {
        ReadString(ar, (ATL.CStringW*)d);
        Read(ar, (uint*)((byte*)d + 4));
    }

    internal static unsafe void Store(ST_SEND_FOLDER_DETAIL* d, CArchive* ar)
    {
        WriteString(ar, (ATL.CStringW*)d);
        Write(ar, *(uint*)((byte*)d + 4));
    }

    internal static unsafe void Load(ST_SEND_FOLDER_DETAIL* d, CArchive* ar)
    {
        ReadString(ar, (ATL.CStringW*)d);
        Read(ar, (uint*)((byte*)d + 4));
    }

    internal static unsafe void ReleaseMembers(ST_SEND_JOB_STATUS_DETAIL* d)
    {
        ((ATL.CStringW*)d)->Release();
    }

    internal static unsafe void ReleaseMembers(ST_SEND_MAILBOX_DETAIL* d)
    {
        ((ATL.CStringW*)d)->Release();
    }

    internal static unsafe void ReleaseMembers(ST_SEND_FOLDER_DETAIL* d)
    {
        ((ATL.CStringW*)d)->Release();
    }
}
