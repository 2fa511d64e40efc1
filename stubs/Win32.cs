// Stand-in for the Win32 calls Module1 makes: one message queue, windows that only keep their
// enabled state, and events. Handles are small ints into one table.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct tagWINDOWPOS
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagMSG
{
    internal int hwnd;
    internal uint message;
    internal int wParam;
    internal int lParam;
    internal uint time;
    internal int ptX;
    internal int ptY;
}

internal partial class Module1
{
    internal const uint PM_REMOVE = 0x1;
    internal const uint WAIT_TIMEOUT = 0x102;

    internal class Window
    {
        internal ushort Template;
        internal bool Enabled = true;
    }

    // Handle h is entry h - 1, so 0 stays the null handle.
    internal static readonly List<object> Handles = new List<object>();
    internal static readonly List<tagMSG> MessageQueue = new List<tagMSG>();

    private static int AddHandle(object target)
    {
        lock (Handles)
        {
            Handles.Add(target);
            return Handles.Count;
        }
    }

    private static T FromHandle<T>(int h)
    {
        lock (Handles)
        {
            return (T)Handles[h - 1];
        }
    }

    /// <summary>
    /// Makes a dialog window from a template id. The stand-in has no module instance or dialog
    /// procedure, so it takes the template and the parent alone.
    /// </summary>
    internal static int CreateDialogW(ushort lpTemplateName, int hWndParent)
    {
        return AddHandle(new Window { Template = lpTemplateName });
    }

    internal static int PostMessageW(int hWnd, uint Msg, int wParam, int lParam)
    {
        lock (MessageQueue)
        {
            MessageQueue.Add(new tagMSG { hwnd = hWnd, message = Msg, wParam = wParam, lParam = lParam });
        }
        return 1;
    }

    internal static unsafe int PeekMessageW(tagMSG* lpMsg, int hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg)
    {
        lock (MessageQueue)
        {
            int i = MessageQueue.FindIndex(m => (hWnd == 0 || m.hwnd == hWnd)
                && (wMsgFilterMin == 0 && wMsgFilterMax == 0 || m.message >= wMsgFilterMin && m.message <= wMsgFilterMax));
            if (i < 0)
            {
                return 0;
            }
            *lpMsg = MessageQueue[i];
            if ((wRemoveMsg & PM_REMOVE) != 0)
            {
                MessageQueue.RemoveAt(i);
            }
            return 1;
        }
    }

    /// <summary>
    /// The stand-in's windows have no window procedure, so a dispatched message is consumed.
    /// </summary>
    internal static unsafe int DispatchMessageW(tagMSG* lpMsg)
    {
        return 0;
    }

    /// <summary>
    /// Returns nonzero when the window was disabled before the call.
    /// </summary>
    internal static int EnableWindow(int hWnd, int bEnable)
    {
        Window window = FromHandle<Window>(hWnd);
        bool wasDisabled = !window.Enabled;
        window.Enabled = bEnable != 0;
        return wasDisabled ? 1 : 0;
    }

    internal static int IsWindowEnabled(int hWnd)
    {
        return FromHandle<Window>(hWnd).Enabled ? 1 : 0;
    }

    internal static unsafe int CreateEventW(void* lpEventAttributes, int bManualReset, int bInitialState, char* lpName)
    {
        return AddHandle(new EventWaitHandle(bInitialState != 0, bManualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset));
    }

    internal static int SetEvent(int hEvent)
    {
        return FromHandle<EventWaitHandle>(hEvent).Set() ? 1 : 0;
    }

    internal static int ResetEvent(int hEvent)
    {
        return FromHandle<EventWaitHandle>(hEvent).Reset() ? 1 : 0;
    }

    /// <summary>
    /// Returns 0 when the object is signalled within the time, WAIT_TIMEOUT otherwise. The stand-in
    /// queues no asynchronous calls, so being alertable changes nothing.
    /// </summary>
    internal static uint WaitForSingleObjectEx(int hHandle, uint dwMilliseconds, int bAlertable)
    {
        return FromHandle<WaitHandle>(hHandle).WaitOne((int)dwMilliseconds) ? 0u : WAIT_TIMEOUT;
    }
}
