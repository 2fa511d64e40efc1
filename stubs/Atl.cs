// Stand-in for ATL's CStringW and COleDateTime, in the 32-bit layout Module1 reaches by offset,
// with the CString members it calls (Assign and Compare).
using System;
using System.Runtime.InteropServices;

namespace ATL
{
    /// <summary>
    /// CStringW: 4 bytes, the address of its null-terminated UTF-16 text on the stand-in heap. An
    /// address of 0 is the empty string, so zeroed memory holds empty strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal unsafe struct CStringW
    {
        private uint m_pszData;

        public override string ToString()
        {
            return m_pszData == 0 ? string.Empty : new string((char*)m_pszData);
        }

        internal void Assign(string text)
        {
            Release();
            if (!string.IsNullOrEmpty(text))
            {
                char* data = (char*)Module1.@new((uint)(text.Length + 1) * 2u);
                text.AsSpan().CopyTo(new Span<char>(data, text.Length));
                m_pszData = (uint)data;
            }
        }

        /// <summary>
        /// The destructor's work: frees the text and leaves the empty string.
        /// </summary>
        internal void Release()
        {
            if (m_pszData != 0)
            {
                Module1.delete(m_pszData, 0);
                m_pszData = 0;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct COleDateTime
    {
        internal double m_dt;
        internal int m_status;
    }
}

internal partial class Module1
{
    internal static unsafe ATL.CStringW* Assign(ATL.CStringW* d, char* psz)
    {
        d->Assign(psz == null ? null : new string(psz));
        return d;
    }

    internal static unsafe ATL.CStringW* Assign(ATL.CStringW* d, ATL.CStringW* src)
    {
        d->Assign(src->ToString());
        return d;
    }

    internal static unsafe int Compare(ATL.CStringW* d, char* psz)
    {
        return Math.Sign(string.CompareOrdinal(d->ToString(), new string(psz)));
    }
}
