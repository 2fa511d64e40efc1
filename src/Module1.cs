using System;
using System.Text;

internal partial class Module1
{
    // CArchiveException cause raised when fewer bytes than requested could be read.
    private const int ArchiveExceptionEndOfFile = 3;

    /// <summary>
    /// Pumps dialog messages between waits on the handle stored at offset 184, so the dialog keeps
    /// responding while it waits. Each wait lasts up to 200 ms, and the loop ends only when bzo
    /// returns true.
    /// </summary>
    internal static unsafe void btk(CDlgThreadExportAllMailboxes* d)
    {
        while (!bzo(*(int*)((byte*)d + 184), 200, true))
        {
            AllMBExportMessageLoop(d);
        }
    }

    /// <summary>
    /// Blocks while g_dwJobRunningStatus is 3. It returns 1 only if the status it finally reads is
    /// 1, and 0 for any other status.
    /// </summary>
    internal static unsafe int bti(CDlgThreadExportAllMailboxes* d)
    {
        uint r;
        var result = 0;
        r = g_dwJobRunningStatus;
        // If the status is not 3 on entry, the method returns at once without pumping messages.
        if (r == 3u)
        {
            do
            {
                ++result;
                // Messages are pumped on every fifth pass and the thread sleeps 10 ms on the other
                // four. That gives roughly 40 ms of sleep between pumps, plus the time the pump
                // itself takes.
                if (result == 5)
                {
                    result = 0;
                    AllMBExportMessageLoop(d);
                }
                else
                {
                    System.Threading.Thread.Sleep(10);
                }
                r = g_dwJobRunningStatus;
            }
            while (r == 3u);
        }
        return r == 1u ? 1 : 0;
    }

    internal static unsafe void bth(CDlgThreadExportAllMailboxes* d)
    {
        // The message is posted only after the wait loop in btk has ended, so whatever handles
        // 0x510 runs after that wait is over.
        btk(d);
        PostMessageW(*(int*)((byte*)d + 32), 0x510, 0, 0);
    }

    internal static unsafe void btl(CDlgThreadExportAllMailboxes* d, tagWINDOWPOS* lpwndpos)
    {
        // The base handler runs before the flag is cleared. Later changes to the flag would be
        // missed if they happened after this point.
        cgz((CWnd*)d);
        if (lpwndpos != null)
        {
            // Clear SWP_SHOWWINDOW so the dialog stays hidden.
            *(int*)((byte*)lpwndpos + 24) &= ~0x40;
        }
    }

    internal static unsafe void bsy(CDlgThreadExportAllMailboxes* d, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* bsz(CDlgThreadExportAllMailboxes* d)
    {
        return bta();
    }

    internal static unsafe void btd(CDlgThreadExportAllMailboxes* d)
    {
    }

    internal static unsafe void bte(CDlgThreadExportAllMailboxes* d)
    {
    }

    internal static unsafe int btm(CDialog* d, uint nIDTemplate, CWnd* pParentWnd)
    {
        // Narrows the template ID to 16 bits. IDs above 0xFFFF lose their high bits.
        return btm(d, (ushort)nIDTemplate, pParentWnd);
    }

    internal static unsafe void btn(CWnd* d)
    {
        EnableWindow(*(int*)((byte*)d + 32), 1);
    }

    internal static unsafe void bto(CWnd* d)
    {
        EnableWindow(*(int*)((byte*)d + 32), 0);
    }

    internal static unsafe int btp(CEvent* d)
    {
        return ResetEvent(*((int*)d + 1));
    }

    internal static unsafe CRuntimeClass* btr()
    {
        return che();
    }

    internal static unsafe void btw(CDlgThreadExportMailboxInO365* d, CDataExchange* pDX)
    {
    }

    /// <summary>
    /// Load counterpart for ST_FOLDER_DUP_MAP. The ints at offsets 32, 36 and 40 are read before
    /// those at 20, 24 and 28, so the writer must emit them in this same order, not in memory
    /// order.
    /// </summary>
    internal static unsafe void bmc(ST_FOLDER_DUP_MAP* d, CArchive* ar)
    {
        bfo(ar, (ATL.w*)d);
        bfo(ar, (ATL.w*)((byte*)d + 4));
        bfo(ar, (ATL.w*)((byte*)d + 8));
        bfo(ar, (ATL.w*)((byte*)d + 12));
        bfo(ar, (ATL.w*)((byte*)d + 16));
        bfg(ar, (int*)((byte*)d + 32));
        bfg(ar, (int*)((byte*)d + 36));
        bfg(ar, (int*)((byte*)d + 40));
        bfg(ar, (int*)((byte*)d + 20));
        bfg(ar, (int*)((byte*)d + 24));
        bfg(ar, (int*)((byte*)d + 28));
        bfg(ar, (long*)((byte*)d + 48));
        bfg(ar, (long*)((byte*)d + 56));
        bfg(ar, (long*)((byte*)d + 64));
        bfg(ar, (long*)((byte*)d + 72));
    }

    internal static unsafe void* bmg(ST_FOLDER_DUP_MAP* d, uint A_0)
    {
        bmf(d);

        // Bit 0 of the flag decides whether the 0x50-byte block is freed. Without it only the
        // cleanup in bmf runs. The pointer is returned in both cases, even when its memory has
        // been freed.
        if ((A_0 & 0x1) != 0)
        {
            delete(d, 0x50u);
        }

        return d;
    }

    /// <summary>
    /// Field order here must match the read order in bmt exactly. The archive has no field tags, so
    /// any reorder shifts every later value.
    /// </summary>
    internal static unsafe void bms(ST_SEND_FOLDER_ITEM_DETAIL* d, CArchive* ar)
    {
        // Write Strings
        bfe(ar, (ATL.w*)d);
        bfe(ar, (ATL.w*)((byte*)d + 4));
        bfe(ar, (ATL.w*)((byte*)d + 8));
        bfe(ar, (ATL.w*)((byte*)d + 12));
        bfe(ar, (ATL.w*)((byte*)d + 16));
        bfe(ar, (ATL.w*)((byte*)d + 20));
        bfe(ar, (ATL.w*)((byte*)d + 24));
        bfe(ar, (ATL.w*)((byte*)d + 28));
        bfe(ar, (ATL.w*)((byte*)d + 32));
        bfd(ar, *(uint*)((byte*)d + 36));
    }

    internal static unsafe void bmt(ST_SEND_FOLDER_ITEM_DETAIL* d, CArchive* ar)
    {
        bfo(ar, (ATL.w*)d);
        bfo(ar, (ATL.w*)((byte*)d + 4));
        bfo(ar, (ATL.w*)((byte*)d + 8));
        bfo(ar, (ATL.w*)((byte*)d + 12));
        bfo(ar, (ATL.w*)((byte*)d + 16));
        bfo(ar, (ATL.w*)((byte*)d + 20));
        bfo(ar, (ATL.w*)((byte*)d + 24));
        bfo(ar, (ATL.w*)((byte*)d + 28));
        bfo(ar, (ATL.w*)((byte*)d + 32));
        bfg(ar, (uint*)((byte*)d + 36));
    }

    internal static unsafe bool bmu(ST_SEND_FOLDER_ITEM_DETAIL* d, CArchive* ar)
    {
        // Bit 0 of the archive flags at offset 24 is clear when storing and set when loading. The
        // same test is used by every serializer in this file.
        if ((*(int*)((byte*)ar + 24) & 0x1) == 0)
        {
            bms(d, ar);
        }
        else
        {
            bmt(d, ar);
        }
        return true;
    }

    internal static unsafe bool bmr(ST_SEND_MAILBOX_DETAIL* d, CArchive* ar)
    {
        if ((*(int*)((byte*)ar + 24) & 0x1) == 0)
        {
            bmk(d, ar);
        }
        else
        {
            bmq(d, ar);
        }
        return true;
    }

    internal static unsafe bool bnk(ST_SEND_FOLDER_DETAIL* d, CArchive* ar)
    {
        if ((*(int*)((byte*)ar + 24) & 0x1) == 0)
        {
            bnc(d, ar);
        }
        else
        {
            bnj(d, ar);
        }
        return true;
    }

    internal static unsafe void bns(ST_SEND_JOB_STATUS_DETAIL* d)
    {
        bnt(d);
    }

    internal static unsafe void bny(ST_SEND_MAILBOX_DETAIL* d)
    {
        bnz(d);
    }

    internal static unsafe void boa(ST_SEND_FOLDER_DETAIL* d)
    {
        bob(d);
    }

    /// <summary>
    /// Store-only serializer. The two bool bytes are written as exactly 0 or 1, so any nonzero byte
    /// is stored as 1. Strings 6 to 9 are written before strings 2 to 5, and the reader has to
    /// follow that order.
    /// </summary>
    internal static unsafe void bol(ST_GSUIT_TO_O365_MIGRATION_JOB* d, CArchive* ar)
    {
        int p;
        int l;
        if (*((byte*)d) == 0)
        {
            p = 0;
        }
        else
        {
            p = 1;
        }

        bfd(ar, (byte)p);

        if (*((byte*)d + 1) == 0)
        {
            l = 0;
        }
        else
        {
            l = 1;
        }

        bfd(ar, (byte)l);
        bfe(ar, (ATL.w*)d + 6);
        bfe(ar, (ATL.w*)d + 7);
        bfe(ar, (ATL.w*)d + 8);
        bfe(ar, (ATL.w*)d + 9);
        bfd(ar, *((int*)d + 1));
        bfe(ar, (ATL.w*)d + 2);
        bfe(ar, (ATL.w*)d + 3);
        bfe(ar, (ATL.w*)d + 4);
        bfe(ar, (ATL.w*)d + 5);
        bfd(ar, *((double*)d + 5));
        bfd(ar, *((double*)d + 6));
        bfd(ar, *((double*)d + 7));
        bfe(ar, (ATL.w*)d + 16);
        bfe(ar, (ATL.w*)d + 17);
        bfe(ar, (ATL.w*)d + 18);
        bfe(ar, (ATL.w*)d + 19);
        bfd(ar, *((int*)d + 20));
        bfd(ar, *((int*)d + 21));
        bfd(ar, *((int*)d + 22));
        bfd(ar, *((int*)d + 23));
        bfd(ar, *((int*)d + 24));
        bfd(ar, *((int*)d + 25));
        bfd(ar, *((int*)d + 26));
        bfd(ar, *((int*)d + 27));
        bfd(ar, *((long*)d + 14));
        bfd(ar, *((long*)d + 15));
        bfd(ar, *((long*)d + 16));
        bfd(ar, *((long*)d + 17));
    }

    internal static unsafe void bon(ST_GSUIT_TO_O365_FILTER* d, CArchive* ar)
    {
        int cl;
        int l;
        int p;
        int q;
        int r;
        int n;
        int m;
        int k;
        int j;
        int z;
        // Each flag is normalized to 0 or 1 before it is written as a single byte. The ten flags
        // go out before the strings, ints, longs and doubles, and the reader must use the same
        // sequence.
        if (*((byte*)d + 4) == 0)
        {
            z = 0;
        }
        else
        {
            z = 1;
        }

        bfd(ar, (byte)z);

        if (*((byte*)d + 5) == 0)
        {
            j = 0;
        }
        else
        {
            j = 1;
        }
        bfd(ar, (byte)j);
        if (*((byte*)d + 6) == 0)
        {
            k = 0;
        }
        else
        {
            k = 1;
        }
        bfd(ar, (byte)k);
        if (*((byte*)d + 36) == 0)
        {
            m = 0;
        }
        else
        {
            m = 1;
        }
        bfd(ar, (byte)m);
        if (*((byte*)d + 37) == 0)
        {
            n = 0;
        }
        else
        {
            n = 1;
        }
        bfd(ar, (byte)n);
        if (*((byte*)d + 38) == 0)
        {
            r = 0;
        }
        else
        {
            r = 1;
        }
        bfd(ar, (byte)r);
        if (*((byte*)d + 39) == 0)
        {
            q = 0;
        }
        else
        {
            q = 1;
        }
        bfd(ar, (byte)q);
        if (*((byte*)d + 40) == 0)
        {
            p = 0;
        }
        else
        {
            p = 1;
        }
        bfd(ar, (byte)p);
        if (*((byte*)d + 41) == 0)
        {
            l = 0;
        }
        else
        {
            l = 1;
        }
        bfd(ar, (byte)l);
        if (*((byte*)d + 42) == 0)
        {
            cl = 0;
        }
        else
        {
            cl = 1;
        }
        bfd(ar, (byte)cl);
        bfe(ar, (ATL.w*)d + 11);
        bfe(ar, (ATL.w*)d + 12);
        bfe(ar, (ATL.w*)d + 13);
        bfe(ar, (ATL.w*)d + 14);
        bfd(ar, *((int*)d + 15));
        bfd(ar, *((int*)d + 16));
        bfd(ar, *((int*)d + 17));
        bfd(ar, *((int*)d + 18));
        bfd(ar, *((int*)d + 19));
        bfd(ar, *((int*)d + 20));
        bfd(ar, *((int*)d + 21));
        bfd(ar, *((int*)d + 22));
        bfd(ar, *((long*)d + 12));
        bfd(ar, *((long*)d + 13));
        bfd(ar, *((long*)d + 14));
        bfd(ar, *((long*)d + 15));
        bfd(ar, *((double*)d + 16));
        bfd(ar, *((double*)d + 17));
        bfd(ar, *((double*)d + 18));
        bfd(ar, *((double*)d + 19));
    }

    internal static unsafe void boq(ST_GOOGLE_DRIVE_TO_ONE_DRIVE_MIGRATION_FILTER* d, CArchive* ar)
    {
        int t;
        int cl;
        int l;
        int p;
        int q;
        int r;
        int n;
        int m;
        int k;
        int j;
        int z;
        if (*((byte*)d + 4) == 0)
        {
            j = 0;
        }
        else
        {
            j = 1;
        }

        bfd(ar, (byte)j);
        if (*((byte*)d + 5) == 0)
        {
            k = 0;
        }
        else
        {
            k = 1;
        }
        bfd(ar, (byte)k);
        if (*((byte*)d + 6) == 0)
        {
            m = 0;
        }
        else
        {
            m = 1;
        }
        bfd(ar, (byte)m);
        if (*((byte*)d + 7) == 0)
        {
            n = 0;
        }
        else
        {
            n = 1;
        }
        bfd(ar, (byte)n);
        if (*((byte*)d + 8) == 0)
        {
            r = 0;
        }
        else
        {
            r = 1;
        }
        bfd(ar, (byte)r);
        if (*((byte*)d + 68) == 0)
        {
            q = 0;
        }
        else
        {
            q = 1;
        }
        bfd(ar, (byte)q);
        if (*((byte*)d + 69) == 0)
        {
            p = 0;
        }
        else
        {
            p = 1;
        }
        bfd(ar, (byte)p);
        // The byte at offset 71 is written before the byte at offset 70. A matching reader has to
        // keep this swap, or the two flags trade places.
        if (*((byte*)d + 71) == 0)
        {
            l = 0;
        }
        else
        {
            l = 1;
        }
        bfd(ar, (byte)l);
        if (*((byte*)d + 70) == 0)
        {
            cl = 0;
        }
        else
        {
            cl = 1;
        }
        bfd(ar, (byte)cl);
        // The double at index 10 and the int at index 19 sit between the flag bytes. Moving them
        // changes the position of every later field in the stream.
        bfd(ar, *((double*)d + 10));
        bfd(ar, *((int*)d + 19));
        if (*((byte*)d + 72) == 0)
        {
            t = 0;
        }
        else
        {
            t = 1;
        }
        bfd(ar, (byte)t);
        bfd(ar, *((int*)d + 22));
        if (*((byte*)d + 92) == 0)
        {
            z = 0;
        }
        else
        {
            z = 1;
        }
        bfd(ar, (byte)z);
        if (*((byte*)d + 93) == 0)
        {
            j = 0;
        }
        else
        {
            j = 1;
        }
        bfd(ar, (byte)j);
        bfe(ar, (ATL.w*)d + 24);
        bfe(ar, (ATL.w*)d + 25);
        bfe(ar, (ATL.w*)d + 26);
        bfe(ar, (ATL.w*)d + 27);
        bfd(ar, *((int*)d + 28));
        bfd(ar, *((int*)d + 29));
        bfd(ar, *((int*)d + 30));
        bfd(ar, *((int*)d + 31));
        bfd(ar, *((int*)d + 32));
        bfd(ar, *((int*)d + 33));
        bfd(ar, *((int*)d + 34));
        bfd(ar, *((int*)d + 35));
        bfd(ar, *((long*)d + 18));
        bfd(ar, *((long*)d + 19));
        bfd(ar, *((long*)d + 20));
        bfd(ar, *((long*)d + 21));
        bfd(ar, *((double*)d + 22));
        bfd(ar, *((double*)d + 23));
        bfd(ar, *((double*)d + 24));
        bfd(ar, *((double*)d + 25));
    }

    internal static unsafe bool bot(ST_FILTER_DATE_RANGE* d, CArchive* ar)
    {
        // (IsStoring)
        if ((*(int*)((byte*)ar + 24) & 0x1) == 0)
        {
            // Each date is stored as a full COleDateTime value. The second one is the next
            // member, right after the first.
            cgv(ar, *((ATL.COleDateTime*)d));
            cgv(ar, *((ATL.COleDateTime*)d + 1));
        }
        else
        {
            cgw(ar, (ATL.COleDateTime*)d);
            cgw(ar, (ATL.COleDateTime*)d + 1);
        }
        return false;
    }

    /// <summary>
    /// The name string and the int go in the direction the archive mode picks. bdu and bgc receive
    /// the same archive in both modes, so their nested data follows the name and int in the stream.
    /// </summary>
    internal static unsafe bool bow(ST_GSUIT_TO_O365_MB_NAME* d, CArchive* ar)
    {
        if ((*(int*)((byte*)ar + 24) & 0x1) == 0)
        {
            bfe(ar, (ATL.w*)((byte*)d + 8));
            bfd(ar, *((int*)d + 3));
        }
        else
        {
            bfo(ar, (ATL.w*)((byte*)d + 8));
            bfg(ar, (int*)((byte*)d + 12));
        }
        bdu(*((int*)d + 0), ar);
        bgc(*((int*)d + 1), ar);
        return false;
    }

    /// <summary>
    /// Keeps both thread counts at indexes 2 and 3 within 1 to 10. Any value outside that range is
    /// reset to 5, not clamped to the nearest end. For example, 0 becomes 5, 12 becomes 5, and 7
    /// stays 7.
    /// </summary>
    internal static unsafe void boy(ST_MIGRATION_JOB_THREAD_COUNT* d)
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
    /// The counts are corrected after loading, so out-of-range values from a stored file never
    /// reach the caller.
    /// </summary>
    internal static unsafe void boz(ST_MIGRATION_JOB_THREAD_COUNT* d, CArchive* ar)
    {
        bfg(ar, (int*)d + 0);
        bfg(ar, (int*)d + 1);
        bfg(ar, (int*)d + 2);
        bfg(ar, (int*)d + 3);
        bfo(ar, (ATL.w*)d + 4);
        bfo(ar, (ATL.w*)d + 5);
        bfo(ar, (ATL.w*)d + 6);
        bfo(ar, (ATL.w*)d + 7);
        bfg(ar, (int*)d + 8);
        bfg(ar, (int*)d + 9);
        bfg(ar, (int*)d + 10);
        bfg(ar, (int*)d + 11);
        bfg(ar, (int*)d + 12);
        bfg(ar, (int*)d + 13);
        bfg(ar, (long*)d + 7);
        bfg(ar, (long*)d + 8);
        bfg(ar, (long*)d + 9);
        bfg(ar, (long*)d + 10);
        bfg(ar, (double*)d + 11);
        bfg(ar, (double*)d + 12);
        bfg(ar, (double*)d + 13);
        bfg(ar, (double*)d + 14);
        boy(d);
    }

    internal static unsafe void box(ST_MIGRATION_JOB_THREAD_COUNT* d, CArchive* ar)
    {
        // The counts are corrected before storing, so the archive never holds a thread count
        // outside 1 to 10. The write order below must mirror the read order in boz.
        boy(d);
        bfd(ar, *((int*)d + 0));
        bfd(ar, *((int*)d + 1));
        bfd(ar, *((int*)d + 2));
        bfd(ar, *((int*)d + 3));
        bfe(ar, (ATL.w*)d + 4);
        bfe(ar, (ATL.w*)d + 5);
        bfe(ar, (ATL.w*)d + 6);
        bfe(ar, (ATL.w*)d + 7);
        bfd(ar, *((int*)d + 8));
        bfd(ar, *((int*)d + 9));
        bfd(ar, *((int*)d + 10));
        bfd(ar, *((int*)d + 11));
        bfd(ar, *((int*)d + 12));
        bfd(ar, *((int*)d + 13));
        bfd(ar, *((long*)d + 7));
        bfd(ar, *((long*)d + 8));
        bfd(ar, *((long*)d + 9));
        bfd(ar, *((long*)d + 10));
        bfd(ar, *((double*)d + 11));
        bfd(ar, *((double*)d + 12));
        bfd(ar, *((double*)d + 13));
        bfd(ar, *((double*)d + 14));
    }

    /// <summary>
    /// The extension match ignores case but needs the URL to end with the extension. For example,
    /// "a.PNG" matches, but "a.png?x=1" does not.
    /// </summary>
    internal static unsafe bool bph(CDravilixGsuiteItemConversion* d, string url)
    {
        string[] l = new string[6];
        l[0] = ".jpg";
        l[1] = ".jpeg";
        l[2] = ".png";
        l[3] = ".gif";
        l[4] = ".bmp";
        l[5] = ".webp";
        for (int p = 0; p < l.Length; p++)
        {
            string t = l[p];
            if (url.ToLower().EndsWith(t))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Converts plain text to HTML. URLs become links, or img tags when they end in an image
    /// extension. Word runs that contain an '@' after the first character and a '.' after that '@'
    /// become mailto links. CRLF or LF becomes &lt;br/&gt;, and every other character is
    /// HTML-encoded. Null or empty input comes back unchanged, with no html or body wrapper.
    /// </summary>
    internal static unsafe string bpi(CDravilixGsuiteItemConversion* d, string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        System.Text.StringBuilder p = new System.Text.StringBuilder();
        int l = 0;
        while (l < input.Length)
        {
            // "<mailto:...>" tokens are matched case-insensitively and copied as encoded text, not
            // turned into links. If there is no closing '>', the rest of the input is encoded and
            // the scan stops.
            if (input.Substring(l).ToLower().StartsWith("<mailto:"))
            {
                int t = input.IndexOf('>', l);
                if (t == -1)
                {
                    AppendHtmlEncoded(p, input.Substring(l));
                    break;
                }
                string im = input.Substring(l, t - l + 1);
                AppendHtmlEncoded(p, im);
                l = t + 1;
                continue;
            }

            if (input.Substring(l).StartsWith("http://") || input.Substring(l).StartsWith("https://"))
            {
                int im = l;
                while (l < input.Length && !char.IsWhiteSpace(input[l]) && input[l] != '<')
                {
                    l++;
                }

                string im2 = input.Substring(im, l - im);
                if (bph(d, im2))
                {
                    p.Append("<img src=\"");
                    AppendHtmlEncoded(p, im2);
                    p.Append("\" alt=\"image\" style=\"max-width:100%;\" />");
                }
                else
                {
                    p.Append("<a href=\"");
                    AppendHtmlEncoded(p, im2);
                    p.Append("\" target=\"_blank\">");
                    AppendHtmlEncoded(p, im2);
                    p.Append("</a>");
                }
                continue;
            }

            if (char.IsLetterOrDigit(input[l]) || input[l] == '_' || input[l] == '.')
            {
                int im3 = l;
                while (l < input.Length && (char.IsLetterOrDigit(input[l]) || input[l] == '_' || input[l] == '.' || input[l] == '-' || input[l] == '@'))
                {
                    l++;
                    if (l >= input.Length)
                    {
                        break;
                    }
                }

                string im4 = input.Substring(im3, l - im3);
                int im5 = im4.IndexOf('@');
                int im6 = im4.LastIndexOf('.');
                if (im5 > 0 && im6 > im5)
                {
                    p.Append("<a href=\"mailto:");
                    AppendHtmlEncoded(p, im4);
                    p.Append("\">");
                    AppendHtmlEncoded(p, im4);
                    p.Append("</a>");
                }
                else
                {
                    AppendHtmlEncoded(p, im4);
                }
                continue;
            }

            // A CRLF pair yields one <br/>, not two. A lone CR is not treated as a line break and
            // is passed through the encoder.
            if (input[l] == '\r' && l + 1 < input.Length && input[l + 1] == '\n')
            {
                p.Append("<br/>");
                l += 2;
                continue;
            }

            if (input[l] == '\n')
            {
                p.Append("<br/>");
                l++;
            }
            else
            {
                AppendHtmlEncoded(p, input[l].ToString());
                l++;
            }
        }

        string input2 = p.ToString();
        string im7 = input2.ToLower();
        if (!im7.Contains("<html") && !im7.Contains("<body"))
        {
            input2 = "<html><body>" + input2 + "</body></html>";
        }

        return input2;
    }

    /// <summary>
    /// Encodes the five HTML-special characters, including both quote kinds. That lets the same
    /// text be placed inside double-quoted attributes as well as in element content.
    /// </summary>
    private static void AppendHtmlEncoded(System.Text.StringBuilder sb, string text)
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

    internal static unsafe void bqq(en* d, char* key, char* newValue)
    {
        cea(bqp(d, key), newValue);
    }

    internal static unsafe void bqx(std.ex* d)
    {
        uint l = (uint)(*((int*)d + 1));
        if (l != 0u)
        {
            delete(l, 12);
        }
    }

    internal static unsafe void bqa(el* d)
    {
        el.CNode* l = (el.CNode*)*(uint*)((byte*)d + 4);
        while (l != null)
        {
            l = (el.CNode*)*(uint*)l;
        }
        *((int*)d + 3) = 0;
        *((int*)d + 4) = 0;
        *((int*)d + 2) = 0;
        *((int*)d + 1) = 0;
        cfp(*((int*)d + 5));
        *((int*)d + 5) = 0;
    }

    internal static unsafe void bqh(em* d)
    {
        em.CNode* l = (em.CNode*)*(uint*)((byte*)d + 4);
        while (l != null)
        {
            l = (em.CNode*)*(uint*)l;
        }
        *((int*)d + 3) = 0;
        *((int*)d + 4) = 0;
        *((int*)d + 2) = 0;
        *((int*)d + 1) = 0;
        cfp(*((int*)d + 5));
        *((int*)d + 5) = 0;
    }

    /// <summary>
    /// Moves nCount 4-byte pointers through the archive as raw bytes. Chunks are capped at
    /// 0x1FFFFFFF elements, so the byte count t*4 (at most 0x7FFFFFFC) cannot overflow a uint. A
    /// null array is allowed only when nCount is 0.
    /// </summary>
    internal static unsafe void bpw(CArchive* ar, ST_DIVIDE_RECURRENCE_DATA** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }

        if ((*(int*)((byte*)ar + 24) & 0x1) == 0x0)
        {
            uint l = (uint)nCount;
            ST_DIVIDE_RECURRENCE_DATA** p = pElements;
            while (l > 0)
            {
                uint t;
                if (l >= 0x1FFFFFFFu)
                {
                    t = 0x1FFFFFFFu;
                }
                else
                {
                    t = (uint)l;
                }

                cgh(ar, p, t * 4u);
                l -= t;
                p = (ST_DIVIDE_RECURRENCE_DATA**)((byte*)p + t * 4u);
            }
        }
        else
        {
            uint q = (uint)nCount;
            ST_DIVIDE_RECURRENCE_DATA** r = pElements;
            while (q > 0)
            {
                uint n;
                if (q >= 0x1FFFFFFFu)
                {
                    n = 0x1FFFFFFFu;
                }
                else
                {
                    n = (uint)q;
                }

                uint m = n * 4u;
                // A short read throws an end-of-file archive exception, so partly loaded data is
                // never returned silently.
                if (cgj(ar, r, m) != m)
                {
                    AfxThrowArchiveException(ArchiveExceptionEndOfFile, null);
                }
                q -= n;
                r = (ST_DIVIDE_RECURRENCE_DATA**)((byte*)r + n * 4u);
            }
        }
    }

    /// <summary>
    /// Same chunked raw copy as bpw, for ST_BYDATA_DATA pointers.
    /// </summary>
    internal static unsafe void bqd(CArchive* ar, ST_BYDATA_DATA** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        
        if ((*(int*)((byte*)ar + 24) & 0x1) == 0x0)
        {
            uint l = (uint)nCount;
            ST_BYDATA_DATA** p = pElements;
            while (l > 0)
            {
                uint t;
                if (l >= 0x1FFFFFFFu)
                {
                    t = 0x1FFFFFFFu;
                }
                else
                {
                    t = (uint)l;
                }

                cgh(ar, p, t * 4u);
                l -= t;
                p = (ST_BYDATA_DATA**)((byte*)p + t * 4u);
            }
        }
        else
        {
            uint q = (uint)nCount;
            ST_BYDATA_DATA** r = pElements;
            while (q > 0)
            {
                uint n;
                if (q >= 0x1FFFFFFFu)
                {
                    n = 0x1FFFFFFFu;
                }
                else
                {
                    n = (uint)q;
                }

                uint m = n * 4u;
                if (cgj(ar, r, m) != m)
                {
                    AfxThrowArchiveException(ArchiveExceptionEndOfFile, null);
                }
                q -= n;
                r = (ST_BYDATA_DATA**)((byte*)r + n * 4u);
            }
        }
    }

    /// <summary>
    /// Returns 1 when ces reports 0 for the string and the pointed-to char pointer. Null arguments
    /// throw before anything is dereferenced.
    /// </summary>
    internal static unsafe int bql(ATL.w* pElement1, char** pElement2)
    {
        if (pElement1 == null || pElement2 == null)
        {
            AfxThrowInvalidArgException();
        }

        char* l = *((char**)pElement2);
        if (ces(pElement1, l) == 0)
        {
            return 1;
        }
        return 0;
    }

    internal static unsafe std.eu* bqz(std.ew* d, uint _Count)
    {
        // 0x15555555 * 12 is the largest element count whose byte size still fits in 32 bits.
        // Larger counts go to bjf first.
        if (_Count > 0x15555555u)
        {
            bjf();
        }

        uint l = (uint)(_Count * 12);
        // Requests of 4096 bytes or more take the bik path, and smaller nonzero requests use plain
        // new. A count of 0 returns null.
        if (l >= 4096)
        {
            return (std.eu*)bik(l);
        }
        else if (l != 0)
        {
            return (std.eu*)@new(l);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Copies the int field and fifteen strings. String 10 is copied last, after 11 to 15.
    /// </summary>
    internal static unsafe void brp(ST_ONLINE_LICENSE_REGISTORY* d, ST_ONLINE_LICENSE_REGISTORY* objST_ONLINE_LICENSE_REGISTORY)
    {
        *((int*)d + 0) = *((int*)objST_ONLINE_LICENSE_REGISTORY + 0);
        cea((ATL.w*)d + 1, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 1);
        cea((ATL.w*)d + 2, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 2);
        cea((ATL.w*)d + 3, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 3);
        cea((ATL.w*)d + 4, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 4);
        cea((ATL.w*)d + 5, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 5);
        cea((ATL.w*)d + 6, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 6);
        cea((ATL.w*)d + 7, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 7);
        cea((ATL.w*)d + 8, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 8);
        cea((ATL.w*)d + 9, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 9);
        cea((ATL.w*)d + 11, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 11);
        cea((ATL.w*)d + 12, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 12);
        cea((ATL.w*)d + 13, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 13);
        cea((ATL.w*)d + 14, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 14);
        cea((ATL.w*)d + 15, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 15);
        cea((ATL.w*)d + 10, (ATL.w*)objST_ONLINE_LICENSE_REGISTORY + 10);
    }

    internal static unsafe void brn(CDravilixLogWriter* d)
    {
    }

    /// <summary>
    /// Creates the log writer on the first call and returns the same instance afterwards. If the
    /// allocation yields null, arx stays null and the next call tries again.
    /// </summary>
    internal static unsafe CLogWriter* bse()
    {
        if (arx == null)
        {
            CLogWriter* l;
            CLogWriter* p = (CLogWriter*)@new(1u);
            bool t = false;
            try
            {
                if (p != null)
                {
                    l = bsd(p);
                }
                else
                {
                    l = null;
                }
                t = true;
            }
            finally
            {
                // If the constructor call throws, the 1-byte block is freed before the exception
                // propagates.
                if (!t)
                {
                    delete(p, 1u);
                }
            }
            arx = l;
        }

        return arx;
    }

    internal static unsafe CRuntimeClass* bst()
    {
        CRuntimeClass* cRuntimeClass = che();
        return cRuntimeClass;
    }
}
