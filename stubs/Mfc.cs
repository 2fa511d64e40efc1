// Stand-in for the MFC pieces Module1 calls: CArchive and its exceptions, the CMap, CList and
// CArray instantiations, and the window classes, in their 32-bit layouts.
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// An archive over a .NET stream. Bit 0 of m_nMode at offset 24 is set when loading.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
internal struct CArchive
{
    internal const int store = 0;
    internal const int load = 1;

    [FieldOffset(0)]
    private IntPtr m_pFile;

    [FieldOffset(24)]
    internal int m_nMode;

    internal CArchive(Stream stream, int nMode)
    {
        m_pFile = GCHandle.ToIntPtr(GCHandle.Alloc(stream));
        m_nMode = nMode;
    }

    internal Stream File
    {
        get { return (Stream)GCHandle.FromIntPtr(m_pFile).Target; }
    }

    internal void Close()
    {
        GCHandle.FromIntPtr(m_pFile).Free();
        m_pFile = IntPtr.Zero;
    }
}

internal class CArchiveException : Exception
{
    internal readonly int m_cause;

    internal CArchiveException(int cause) : base("Archive exception, cause " + cause + ".")
    {
        m_cause = cause;
    }
}

/// <summary>
/// CMap&lt;CString, LPCWSTR, CString, LPCWSTR&gt;: the address of a chain of 12-byte blocks {next,
/// key, value}.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CMapStringToString
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct el
{
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct CNode
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct em
{
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct CNode
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct CWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct CDialog
{
    internal static readonly unsafe AFX_MSGMAP* messageMap = AFX_MSGMAP.Create(null);
    internal static readonly unsafe CRuntimeClass* classCDialog = CRuntimeClass.Create("CDialog");
}

internal struct CDataExchange
{
}

/// <summary>
/// A message map: the address of its base map at 0 and of its entries at 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal unsafe struct AFX_MSGMAP
{
    internal uint pBaseMap;
    internal uint lpEntries;

    internal static AFX_MSGMAP* Create(AFX_MSGMAP* baseMap)
    {
        AFX_MSGMAP* map = (AFX_MSGMAP*)Module1.@new(8u);
        map->pBaseMap = (uint)baseMap;
        return map;
    }
}

/// <summary>
/// A class's run-time information: the address of its ANSI class name at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal unsafe struct CRuntimeClass
{
    internal uint m_lpszClassName;

    internal static CRuntimeClass* Create(string className)
    {
        CRuntimeClass* runtimeClass = (CRuntimeClass*)Module1.@new((uint)className.Length + 5u);
        byte* name = (byte*)runtimeClass + 4;
        System.Text.Encoding.ASCII.GetBytes(className, new Span<byte>(name, className.Length));
        runtimeClass->m_lpszClassName = (uint)name;
        return runtimeClass;
    }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CEvent
{
}

internal partial class Module1
{
    /// <summary>
    /// CArchive::Write.
    /// </summary>
    internal static unsafe void Write(CArchive* ar, void* lpBuf, uint nMax)
    {
        ar->File.Write(new ReadOnlySpan<byte>(lpBuf, checked((int)nMax)));
    }

    /// <summary>
    /// CArchive::Read: the bytes read, fewer than asked at the stream's end.
    /// </summary>
    internal static unsafe uint Read(CArchive* ar, void* lpBuf, uint nMax)
    {
        return (uint)ar->File.ReadAtLeast(new Span<byte>(lpBuf, checked((int)nMax)), (int)nMax, false);
    }

    /// <summary>
    /// CArchive::operator&lt;&lt; for plain values, raw and little-endian.
    /// </summary>
    internal static unsafe void Write<T>(CArchive* ar, T value) where T : unmanaged
    {
        Write(ar, &value, (uint)sizeof(T));
    }

    /// <summary>
    /// CArchive::operator&gt;&gt; for plain values; a short read is the end of the file.
    /// </summary>
    internal static unsafe void Read<T>(CArchive* ar, T* value) where T : unmanaged
    {
        if (Read(ar, value, (uint)sizeof(T)) != (uint)sizeof(T))
        {
            AfxThrowArchiveException(ArchiveExceptionEndOfFile, null);
        }
    }

    /// <summary>
    /// Stores a CString as its length, then its UTF-16 text.
    /// </summary>
    internal static unsafe void WriteString(CArchive* ar, ATL.CStringW* s)
    {
        string text = s->ToString();
        Write(ar, text.Length);
        fixed (char* chars = text)
        {
            Write(ar, chars, (uint)text.Length * 2u);
        }
    }

    internal static unsafe void ReadString(CArchive* ar, ATL.CStringW* s)
    {
        int length;
        Read(ar, &length);
        char[] chars = new char[length];
        fixed (char* buffer = chars)
        {
            if (Read(ar, buffer, (uint)length * 2u) != (uint)length * 2u)
            {
                AfxThrowArchiveException(ArchiveExceptionEndOfFile, null);
            }
        }
        s->Assign(new string(chars));
    }

    /// <summary>
    /// Stores a COleDateTime as its status, then its date.
    /// </summary>
    internal static unsafe void WriteDate(CArchive* ar, ATL.COleDateTime dateSrc)
    {
        Write(ar, dateSrc.m_status);
        Write(ar, dateSrc.m_dt);
    }

    internal static unsafe void ReadDate(CArchive* ar, ATL.COleDateTime* dateSrc)
    {
        Read(ar, &dateSrc->m_status);
        Read(ar, &dateSrc->m_dt);
    }

    internal static unsafe void AfxThrowArchiveException(int cause, char* fileName)
    {
        throw new CArchiveException(cause);
    }

    internal static void AfxThrowInvalidArgException()
    {
        throw new ArgumentException("Invalid argument.");
    }

    /// <summary>
    /// CMap::operator[]: the value stored under the key, added as an empty string when the key is
    /// new.
    /// </summary>
    internal static unsafe ATL.CStringW* GetOrAdd(CMapStringToString* d, char* key)
    {
        for (uint block = *(uint*)d; block != 0; block = *(uint*)block)
        {
            if (CompareElements((ATL.CStringW*)(block + 4), &key) != 0)
            {
                return (ATL.CStringW*)(block + 8);
            }
        }
        uint added = (uint)@new(12u);
        *(uint*)added = *(uint*)d;
        Assign((ATL.CStringW*)(added + 4), key);
        *(uint*)d = added;
        return (ATL.CStringW*)(added + 8);
    }

    /// <summary>
    /// CPlex::FreeDataChain: frees each block of the chain, the next block's address being at 0.
    /// </summary>
    internal static unsafe void FreeDataChain(int p)
    {
        while (p != 0)
        {
            int next = *(int*)(uint)p;
            delete((uint)p, 0);
            p = next;
        }
    }

    /// <summary>
    /// CArray&lt;ST_DIVIDE_RECURRENCE_DATA*&gt;::Serialize, for the array at the 32-bit address
    /// given.
    /// </summary>
    internal static unsafe void SerializeDivideRecurrenceArray(int arrayAddress, CArchive* ar)
    {
        int* array = (int*)(uint)arrayAddress;
        SerializeArrayCount(array, ar);
        SerializeElements(ar, (ST_DIVIDE_RECURRENCE_DATA**)(uint)array[1], array[2]);
    }

    /// <summary>
    /// CArray&lt;ST_BYDATA_DATA*&gt;::Serialize, for the array at the 32-bit address given.
    /// </summary>
    internal static unsafe void SerializeByDataArray(int arrayAddress, CArchive* ar)
    {
        int* array = (int*)(uint)arrayAddress;
        SerializeArrayCount(array, ar);
        SerializeElements(ar, (ST_BYDATA_DATA**)(uint)array[1], array[2]);
    }

    /// <summary>
    /// Stores a CArray's count {vptr 0, m_pData 4, m_nSize 8, m_nMaxSize 12, m_nGrowBy 16}, or
    /// loads it and makes m_pData hold that many 4-byte elements.
    /// </summary>
    private static unsafe void SerializeArrayCount(int* array, CArchive* ar)
    {
        if ((ar->m_nMode & CArchive.load) == 0)
        {
            Write(ar, array[2]);
            return;
        }
        int count;
        Read(ar, &count);
        if (array[1] != 0)
        {
            delete((uint)array[1], 0);
        }
        array[1] = count == 0 ? 0 : (int)(uint)@new((uint)count * 4u);
        array[2] = count;
        array[3] = count;
    }

    /// <summary>
    /// CWnd::OnWindowPosChanging's default handling, which the stand-in's windows do not need.
    /// </summary>
    internal static unsafe void OnWindowPosChanging(CWnd* d)
    {
    }

    /// <summary>
    /// CDialog::Create by template id: makes the window and stores its handle at offset 32.
    /// </summary>
    internal static unsafe int Create(CDialog* d, ushort lpszTemplateName, CWnd* pParentWnd)
    {
        *(int*)((byte*)d + 32) = CreateDialogW(lpszTemplateName, pParentWnd == null ? 0 : *(int*)((byte*)pParentWnd + 32));
        return 1;
    }

    internal static unsafe CRuntimeClass* GetDialogRuntimeClass()
    {
        return CDialog.classCDialog;
    }
}
