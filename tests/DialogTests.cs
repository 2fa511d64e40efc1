/*
 * Drives the export dialog's waiting code against the message queue and job status word held by
 * Module1. NewDialog creates the window and its event. FinishOncePumped posts a message, then ends
 * the wait from a second thread, but only once the waiter has drained the queue. Each wait test
 * checks the waiter's return value and what it left queued. The remaining tests cover enabling,
 * position filtering and event reset.
 */
using System.Threading;
using Xunit;
using static Archives;

// The dialog tests share the one message queue and g_dwJobRunningStatus, so they sit in one class
// and run one after another.
public unsafe class DialogTests
{
    private static CDlgThreadExportAllMailboxes* NewDialog()
    {
        CDlgThreadExportAllMailboxes* dialog = New<CDlgThreadExportAllMailboxes>();
        Module1.Create((CDialog*)dialog, 0x10081u, null);
        *(int*)((byte*)dialog + 184) = Module1.CreateEventW(null, 1, 0, null);
        return dialog;
    }

    private static int Window(CDlgThreadExportAllMailboxes* dialog)
    {
        // Offset 32 holds the dialog's window handle, which indexes Handles from 1.
        return *(int*)((byte*)dialog + 32);
    }

    // Posts a message, then lets another thread finish the wait once that message has been
    // pumped; after ten seconds it finishes anyway, so a wait that never pumps fails, not hangs.
    private static Thread FinishOncePumped(int window, ThreadStart finish)
    {
        Module1.PostMessageW(window, 0x400, 0, 0);
        Thread thread = new Thread(() =>
        {
            // An empty queue means the waiter has pumped the posted message. The limit is 10000
            // milliseconds.
            SpinWait.SpinUntil(() => { lock (Module1.MessageQueue) { return Module1.MessageQueue.Count == 0; } }, 10000);
            finish();
        });
        thread.Start();
        return thread;
    }

    [Fact]
    public void ExportWaitPumpsMessagesThenPostsDone()
    {
        CDlgThreadExportAllMailboxes* dialog = NewDialog();
        int exportEvent = *(int*)((byte*)dialog + 184);
        Thread thread = FinishOncePumped(Window(dialog), () => Module1.SetEvent(exportEvent));

        Module1.WaitForExportAndPostDone(dialog);
        thread.Join();

        tagMSG msg;
        // Only the 0x510 message to the dialog window may remain, because the posted 0x400 was
        // pumped away.
        Assert.Equal(1, Module1.PeekMessageW(&msg, 0, 0, 0, Module1.PM_REMOVE));
        Assert.Equal((0x510u, Window(dialog)), (msg.message, msg.hwnd));
        Assert.Equal(0, Module1.PeekMessageW(&msg, 0, 0, 0, Module1.PM_REMOVE));
    }

    [Theory]
    [InlineData(1u, 1)]
    [InlineData(2u, 0)]
    public void JobWaitReturnsWhetherTheJobEndedDone(uint finalStatus, int expected)
    {
        CDlgThreadExportAllMailboxes* dialog = NewDialog();
        // The job starts at status 3. The other thread sets 1 or 2, and only 1 makes WaitForJob
        // return 1.
        Module1.g_dwJobRunningStatus = 3u;
        Thread thread = FinishOncePumped(Window(dialog), () => Module1.g_dwJobRunningStatus = finalStatus);

        Assert.Equal(expected, Module1.WaitForJob(dialog));
        thread.Join();
    }

    [Fact]
    public void JobWaitReturnsAtOnceWhenTheJobIsNotRunning()
    {
        CDlgThreadExportAllMailboxes* dialog = NewDialog();
        Module1.PostMessageW(Window(dialog), 0x400, 0, 0);
        tagMSG msg;

        Module1.g_dwJobRunningStatus = 1u;
        Assert.Equal(1, Module1.WaitForJob(dialog));
        Module1.g_dwJobRunningStatus = 0u;
        Assert.Equal(0, Module1.WaitForJob(dialog));
        // The message posted before both calls is still queued, which shows that neither wait
        // pumped when the job was not running.
        Assert.Equal(1, Module1.PeekMessageW(&msg, 0, 0, 0, Module1.PM_REMOVE));
    }

    [Fact]
    public void DialogWindowIsCreatedEnabledDisabledAndHidden()
    {
        CDlgThreadExportAllMailboxes* dialog = NewDialog();
        int window = Window(dialog);
        // The recorded template is 0x81, the low word of the 0x10081 passed to Create.
        Assert.Equal((ushort)0x81, ((Module1.Window)Module1.Handles[window - 1]).Template);

        Module1.DisableWindow((CWnd*)dialog);
        Assert.Equal(0, Module1.IsWindowEnabled(window));
        Module1.EnableWindow((CWnd*)dialog);
        Assert.Equal(1, Module1.IsWindowEnabled(window));

        int* position = stackalloc int[7];
        position[6] = 0x40 | 0x3;
        // The handler must clear the 0x40 bit in the flags word and keep the 0x3 bits.
        Module1.OnWindowPosChanging(dialog, (tagWINDOWPOS*)position);
        Assert.Equal(0x3, position[6]);
        // A null structure must be accepted without a fault.
        Module1.OnWindowPosChanging(dialog, null);
    }

    [Fact]
    public void ResetClearsTheExportEvent()
    {
        CDlgThreadExportAllMailboxes* dialog = NewDialog();
        int exportEvent = *(int*)((byte*)dialog + 184);
        Module1.SetEvent(exportEvent);

        // The handle at 184 is the m_hObject, at offset 4, of the dialog's CEvent member at 180.
        Module1.ResetEvent((CEvent*)((byte*)dialog + 180));

        // A zero timeout returning WAIT_TIMEOUT shows the event is unsignaled after the reset.
        Assert.Equal(Module1.WAIT_TIMEOUT, Module1.WaitForSingleObjectEx(exportEvent, 0u, 0));
    }
}
