/*
 * xUnit tests that write records into heap blocks by raw offsets, run them through Module1's
 * store, load, serialize and cleanup routines, and check the bytes or values that come back. The
 * Archives helpers (New, SetText, Text, Store, Load, BlockSize) create zeroed records, set and
 * read CStrings by slot index, and wrap a MemoryStream in a CArchive of the matching mode.
 * Round-trip tests load from the stream a Store call returns. The other tests build the stream
 * with BinaryWriter, so they fix the exact byte layout a load expects.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using static Archives;

public unsafe class ArchiveTests
{
    [Fact]
    public void ThreadCountsRoundTripWithCountsCorrected()
    {
        // With four ints, then four CStrings at 16 to 28, six ints at 32 to 52, longs at 56 to 80
        // and doubles at 88 to 112, int 13 is the last of the six ints, long 10 is the last long
        // and double 14 is the last double.
        ST_MIGRATION_JOB_THREAD_COUNT* stored = New<ST_MIGRATION_JOB_THREAD_COUNT>();
        int* ints = (int*)stored;
        // Int 2 is left at 0 so the store has a zero thread count to turn into 5.
        ints[0] = 1;
        ints[3] = 7;
        // CString slot 5 is byte 20, the second of the four strings.
        SetText(stored, 5, "folder");
        ints[13] = 13;
        *((long*)stored + 10) = 10L;
        *((double*)stored + 14) = 1.5;

        MemoryStream stream = Store(ar => Module1.Store(stored, ar));
        // Bytes 8 to 11 of the stream are int 2, so the stream already holds 5 rather than 0.
        Assert.Equal(5, BitConverter.ToInt32(stream.ToArray(), 8));
        ST_MIGRATION_JOB_THREAD_COUNT* loaded = New<ST_MIGRATION_JOB_THREAD_COUNT>();
        Load(stream, ar => Module1.Load(loaded, ar));

        int* back = (int*)loaded;
        // The 5 is expected back after the load; ints 0, 1, 3 and 13 come back unchanged.
        Assert.Equal(new[] { 1, 0, 5, 7, 13 }, new[] { back[0], back[1], back[2], back[3], back[13] });
        Assert.Equal("folder", Text(loaded, 5));
        Assert.Equal(10L, *((long*)loaded + 10));
        Assert.Equal(1.5, *((double*)loaded + 14));
    }

    [Fact]
    public void LoadedThreadCountAboveTenBecomesFive()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        // The four leading ints, with an 11 where the first thread count goes.
        foreach (int value in new[] { 0, 0, 11, 7 })
        {
            writer.Write(value);
        }
        // Four empty strings, six ints, four longs and four doubles.
        writer.Write(new byte[4 * 4 + 6 * 4 + 4 * 8 + 4 * 8]);
        // The stream is rewound after writing, or the load would start at its end and read
        // nothing.
        stream.Position = 0;
        ST_MIGRATION_JOB_THREAD_COUNT* loaded = New<ST_MIGRATION_JOB_THREAD_COUNT>();

        Load(stream, ar => Module1.Load(loaded, ar));

        // 11 is above ten, so the test expects 5; the 7 in int 3 stays.
        Assert.Equal(5, ((int*)loaded)[2]);
        Assert.Equal(7, ((int*)loaded)[3]);
    }

    [Fact]
    public void SendDetailsRoundTrip()
    {
        ST_SEND_FOLDER_ITEM_DETAIL* item = New<ST_SEND_FOLDER_ITEM_DETAIL>();
        for (int i = 0; i < 9; i++)
        {
            SetText(item, i, "field" + i);
        }
        *(uint*)((byte*)item + 36) = 36u;
        ST_SEND_MAILBOX_DETAIL* mailbox = New<ST_SEND_MAILBOX_DETAIL>();
        SetText(mailbox, 0, "mailbox");
        *(uint*)((byte*)mailbox + 4) = 4u;
        ST_SEND_FOLDER_DETAIL* folder = New<ST_SEND_FOLDER_DETAIL>();
        SetText(folder, 0, "folder");
        *(uint*)((byte*)folder + 4) = 8u;

        // All three records go into one archive, so they must be loaded in the same order and each
        // load must read exactly what its store wrote.
        MemoryStream stream = Store(ar =>
        {
            Module1.Serialize(item, ar);
            Module1.Serialize(mailbox, ar);
            Module1.Serialize(folder, ar);
        });
        ST_SEND_FOLDER_ITEM_DETAIL* itemBack = New<ST_SEND_FOLDER_ITEM_DETAIL>();
        ST_SEND_MAILBOX_DETAIL* mailboxBack = New<ST_SEND_MAILBOX_DETAIL>();
        ST_SEND_FOLDER_DETAIL* folderBack = New<ST_SEND_FOLDER_DETAIL>();
        Load(stream, ar =>
        {
            Module1.Serialize(itemBack, ar);
            Module1.Serialize(mailboxBack, ar);
            Module1.Serialize(folderBack, ar);
        });

        for (int i = 0; i < 9; i++)
        {
            Assert.Equal("field" + i, Text(itemBack, i));
        }
        Assert.Equal(36u, *(uint*)((byte*)itemBack + 36));
        Assert.Equal("mailbox", Text(mailboxBack, 0));
        Assert.Equal(4u, *(uint*)((byte*)mailboxBack + 4));
        Assert.Equal("folder", Text(folderBack, 0));
        Assert.Equal(8u, *(uint*)((byte*)folderBack + 4));
    }

    [Fact]
    public void SendDetailCleanupsReleaseTheNames()
    {
        void* job = New<ST_SEND_JOB_STATUS_DETAIL>();
        void* mailbox = New<ST_SEND_MAILBOX_DETAIL>();
        void* folder = New<ST_SEND_FOLDER_DETAIL>();
        foreach (IntPtr record in new[] { (IntPtr)job, (IntPtr)mailbox, (IntPtr)folder })
        {
            SetText((void*)record, 0, "name");
        }
        // The text addresses are kept so that their blocks can be checked after the records are
        // cleared.
        uint[] names = { *(uint*)job, *(uint*)mailbox, *(uint*)folder };

        Module1.Destroy((ST_SEND_JOB_STATUS_DETAIL*)job);
        Module1.Destroy((ST_SEND_MAILBOX_DETAIL*)mailbox);
        Module1.Destroy((ST_SEND_FOLDER_DETAIL*)folder);

        // Each record's first 4 bytes, its CString, must be 0 again: the empty string.
        Assert.Equal(new uint[3], new[] { *(uint*)job, *(uint*)mailbox, *(uint*)folder });
        // A size of 0 is expected for each old text address.
        Assert.All(names, name => Assert.Equal(0u, BlockSize(name)));
    }

    [Fact]
    public void FolderDuplicateMapLoadsInItsReadOrder()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        for (int i = 0; i < 5; i++)
        {
            // Each name is a length of 2, then its two UTF-16 characters, for example "n0" as 4
            // bytes.
            writer.Write(2);
            writer.Write(Encoding.Unicode.GetBytes("n" + i));
        }
        // Each value equals the offset it is expected at, so any int placed at the wrong offset
        // fails. The order shows the load reads the ints at 32 to 40 before those at 20 to 28.
        foreach (int offset in new[] { 32, 36, 40, 20, 24, 28 })
        {
            writer.Write(offset);
        }
        foreach (long offset in new[] { 48L, 56L, 64L, 72L })
        {
            writer.Write(offset);
        }
        stream.Position = 0;
        ST_FOLDER_DUP_MAP* map = New<ST_FOLDER_DUP_MAP>();

        Load(stream, ar => Module1.Load(map, ar));

        for (int i = 0; i < 5; i++)
        {
            Assert.Equal("n" + i, Text(map, i));
        }
        for (int offset = 20; offset <= 40; offset += 4)
        {
            Assert.Equal(offset, *(int*)((byte*)map + offset));
        }
        for (int offset = 48; offset <= 72; offset += 8)
        {
            Assert.Equal(offset, *(long*)((byte*)map + offset));
        }
    }

    [Fact]
    public void FolderDuplicateMapDeleteFreesOnlyWithTheDeleteBit()
    {
        ST_FOLDER_DUP_MAP* map = New<ST_FOLDER_DUP_MAP>();
        SetText(map, 4, "name");
        // CString slot 4 is byte 16, the fifth string.
        uint name = *((uint*)map + 4);

        // With flag 0, Delete is expected to return the record and release its strings while the
        // record's block stays mapped.
        Assert.True(Module1.Delete(map, 0u) == map);
        Assert.NotEqual(0u, BlockSize((uint)map));
        Assert.Equal("", Text(map, 4));
        Assert.Equal(0u, BlockSize(name));

        // Flag bit 0 set is expected to free the record itself too.
        Module1.Delete(map, 1u);
        Assert.Equal(0u, BlockSize((uint)map));
    }

    // Each spec item names fields by kind: f a flag byte by offset, s a CString, i an int, l a
    // long and d a double by index; "a-b" is a run of indexes.
    [Theory]
    [InlineData(0, 144, "f0-1 s6-9 i1 s2-5 d5-7 s16-19 i20-27 l14-17")]
    [InlineData(1, 160, "f4-6 f36-42 s11-14 i15-22 l12-15 d16-19")]
    [InlineData(2, 208, "f4-8 f68-69 f71 f70 d10 i19 f72 i22 f92-93 s24-27 i28-35 l18-21 d22-25")]
    public void JobAndFilterStoresWriteFieldsInOrder(int store, int size, string spec)
    {
        byte* record = (byte*)Module1.@new((uint)size);
        foreach ((char kind, int index) in Fields(spec))
        {
            switch (kind)
            {
                // An odd offset gets 0x80 plus its offset, for example 0x81 at offset 1, and an
                // even one gets 0. Because 1 is read back for odd offsets, the store is expected
                // to write any nonzero flag as 1.
                case 'f': record[index] = (byte)(index % 2 == 0 ? 0 : 0x80 | index); break;
                case 's': SetText(record, index, "s" + index); break;
                case 'i': *((int*)record + index) = 1000 + index; break;
                case 'l': *((long*)record + index) = 100000L + index; break;
                case 'd': *((double*)record + index) = index + 0.25; break;
            }
        }

        BinaryReader reader = new BinaryReader(Store(ar =>
        {
            switch (store)
            {
                case 0: Module1.Store((ST_GSUIT_TO_O365_MIGRATION_JOB*)record, ar); break;
                case 1: Module1.Store((ST_GSUIT_TO_O365_FILTER*)record, ar); break;
                default: Module1.Store((ST_GOOGLE_DRIVE_TO_ONE_DRIVE_MIGRATION_FILTER*)record, ar); break;
            }
        }));

        foreach ((char kind, int index) in Fields(spec))
        {
            switch (kind)
            {
                case 'f': Assert.Equal(index % 2, reader.ReadByte()); break;
                // Each string is read as an int count of characters, then twice that many bytes of
                // UTF-16.
                case 's': Assert.Equal("s" + index, Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadInt32() * 2))); break;
                case 'i': Assert.Equal(1000 + index, reader.ReadInt32()); break;
                case 'l': Assert.Equal(100000L + index, reader.ReadInt64()); break;
                case 'd': Assert.Equal(index + 0.25, reader.ReadDouble()); break;
            }
        }
        // The position at the end proves the store wrote nothing beyond the listed fields.
        Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
    }

    private static System.Collections.Generic.IEnumerable<(char, int)> Fields(string spec)
    {
        foreach (string item in spec.Split(' '))
        {
            // "s6-9" splits into "6" and "9" and gives indexes 6 to 9. "i1" has no dash, so
            // range[^1] is range[0] and it gives index 1 alone.
            string[] range = item.Substring(1).Split('-');
            for (int index = int.Parse(range[0]); index <= int.Parse(range[^1]); index++)
            {
                yield return (item[0], index);
            }
        }
    }

    [Fact]
    public void FilterDateRangeRoundTripKeepsBothDates()
    {
        // The two COleDateTime values take 16 bytes each, a double, an int and padding, so
        // range[1] starts at byte 16 of the 32-byte record.
        ATL.COleDateTime* range = (ATL.COleDateTime*)New<ST_FILTER_DATE_RANGE>();
        range[0].m_dt = 45000.5;
        range[1].m_dt = 45100.25;
        // A nonzero status on the second date checks that status and date are kept apart.
        range[1].m_status = 1;

        MemoryStream stream = Store(ar => Module1.Serialize((ST_FILTER_DATE_RANGE*)range, ar));
        ATL.COleDateTime* loaded = (ATL.COleDateTime*)New<ST_FILTER_DATE_RANGE>();
        Load(stream, ar => Module1.Serialize((ST_FILTER_DATE_RANGE*)loaded, ar));

        Assert.Equal((45000.5, 0), (loaded[0].m_dt, loaded[0].m_status));
        Assert.Equal((45100.25, 1), (loaded[1].m_dt, loaded[1].m_status));
    }

    [Fact]
    public void MailboxNameRoundTripCarriesItsArrays()
    {
        ST_GSUIT_TO_O365_MB_NAME* stored = New<ST_GSUIT_TO_O365_MB_NAME>();
        *(int*)stored = NewArray(0x11, 0x22, 0x33);
        *((int*)stored + 1) = NewArray(0x44);
        SetText(stored, 2, "mailbox");
        *((int*)stored + 3) = 9;

        MemoryStream stream = Store(ar => Module1.Serialize(stored, ar));
        // The loaded record needs CArrays already in place, because the load writes into the
        // arrays at the stored addresses.
        ST_GSUIT_TO_O365_MB_NAME* loaded = New<ST_GSUIT_TO_O365_MB_NAME>();
        *(int*)loaded = NewArray();
        *((int*)loaded + 1) = NewArray();
        Load(stream, ar => Module1.Serialize(loaded, ar));

        Assert.Equal("mailbox", Text(loaded, 2));
        Assert.Equal(9, *((int*)loaded + 3));
        Assert.Equal(new[] { 0x11, 0x22, 0x33 }, Elements(*(int*)loaded));
        Assert.Equal(new[] { 0x44 }, Elements(*((int*)loaded + 1)));
    }

    // A CArray {vptr 0, m_pData 4, m_nSize 8, m_nMaxSize 12, m_nGrowBy 16} at a 32-bit address.
    private static int NewArray(params int[] elements)
    {
        // 20 zeroed bytes, so vptr, m_nMaxSize and m_nGrowBy stay 0.
        int* array = (int*)Module1.@new(20u);
        // An empty array keeps m_pData at 0, matching what a load of count 0 sets.
        if (elements.Length != 0)
        {
            int* data = (int*)Module1.@new((uint)elements.Length * 4u);
            elements.CopyTo(new Span<int>(data, elements.Length));
            array[1] = (int)data;
        }
        array[2] = elements.Length;
        return (int)array;
    }

    private static int[] Elements(int array)
    {
        int* fields = (int*)(uint)array;
        // m_pData and m_nSize give the elements as they are in memory after a load.
        return new Span<int>((int*)(uint)fields[1], fields[2]).ToArray();
    }

    [Fact]
    public void PointerArraysRejectShortReadsAndNullArrays()
    {
        int* elements = stackalloc int[2];
        // Six bytes can't fill two 4-byte elements, so the read comes up short and cause 3 is
        // expected.
        Load(new MemoryStream(new byte[6]), ar =>
        {
            Assert.Equal(3, Assert.Throws<CArchiveException>(() => Module1.SerializeElements(ar, (ST_DIVIDE_RECURRENCE_DATA**)elements, 2)).m_cause);
        });
        Load(new MemoryStream(new byte[6]), ar =>
        {
            Assert.Equal(3, Assert.Throws<CArchiveException>(() => Module1.SerializeElements(ar, (ST_BYDATA_DATA**)elements, 2)).m_cause);
        });
        Store(ar =>
        {
            // Storing one element from a null array is expected to throw ArgumentException instead
            // of reading through the null pointer.
            Assert.Throws<ArgumentException>(() => Module1.SerializeElements(ar, (ST_DIVIDE_RECURRENCE_DATA**)null, 1));
            Assert.Throws<ArgumentException>(() => Module1.SerializeElements(ar, (ST_BYDATA_DATA**)null, 1));
        });
    }
}
