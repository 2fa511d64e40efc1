// The project's structs, sized as the 32-bit build lays them out. Module1 reaches their fields by
// offset, so they declare no named fields.
using System.Runtime.InteropServices;

/// <summary>
/// The export dialog: a CDialog with its window handle at 32 and the export's event handle at 184.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 188)]
internal unsafe struct CDlgThreadExportAllMailboxes
{
    // One message map for the class, as MFC keeps it; the base map is CDialog's.
    internal static readonly AFX_MSGMAP* messageMap = AFX_MSGMAP.Create(CDialog.messageMap);
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct CDlgThreadExportMailboxInO365
{
}

internal struct CDravilixGsuiteItemConversion
{
}

internal struct CDravilixLogWriter
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct CLogWriter
{
}

internal struct ST_DIVIDE_RECURRENCE_DATA
{
}

internal struct ST_BYDATA_DATA
{
}

/// <summary>
/// Five CStrings at 0 to 16, six ints at 20 to 40 and four longs at 48 to 72.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct ST_FOLDER_DUP_MAP
{
}

/// <summary>
/// Nine CStrings at 0 to 32 and a uint at 36.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct ST_SEND_FOLDER_ITEM_DETAIL
{
}

/// <summary>
/// A CString name at 0 and a uint count at 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ST_SEND_MAILBOX_DETAIL
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ST_SEND_FOLDER_DETAIL
{
}

/// <summary>
/// A CString name at 0 and a uint status at 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ST_SEND_JOB_STATUS_DETAIL
{
}

[StructLayout(LayoutKind.Sequential, Size = 144)]
internal struct ST_GSUIT_TO_O365_MIGRATION_JOB
{
}

[StructLayout(LayoutKind.Sequential, Size = 160)]
internal struct ST_GSUIT_TO_O365_FILTER
{
}

[StructLayout(LayoutKind.Sequential, Size = 208)]
internal struct ST_GOOGLE_DRIVE_TO_ONE_DRIVE_MIGRATION_FILTER
{
}

/// <summary>
/// Four ints, four CStrings, six ints, four longs and four doubles; the thread counts are the ints
/// at indexes 2 and 3.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 120)]
internal struct ST_MIGRATION_JOB_THREAD_COUNT
{
}

/// <summary>
/// The addresses of two CArrays at 0 and 4, a CString name at 8 and an int at 12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct ST_GSUIT_TO_O365_MB_NAME
{
}

/// <summary>
/// An int, then fifteen CStrings.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct ST_ONLINE_LICENSE_REGISTORY
{
}

/// <summary>
/// The from and to dates, two COleDateTime values.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct ST_FILTER_DATE_RANGE
{
}
