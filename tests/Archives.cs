using System.IO;

internal unsafe delegate void Serializer(CArchive* ar);

/// <summary>
/// Records on the stand-in heap, zeroed as the program's own allocations are, and archives over
/// memory streams.
/// </summary>
internal static unsafe class Archives
{
    internal static T* New<T>() where T : unmanaged
    {
        return (T*)Module1.@new((uint)sizeof(T));
    }

    internal static MemoryStream Store(Serializer serialize)
    {
        MemoryStream stream = new MemoryStream();
        CArchive ar = new CArchive(stream, CArchive.store);
        serialize(&ar);
        ar.Close();
        stream.Position = 0;
        return stream;
    }

    internal static void Load(Stream stream, Serializer serialize)
    {
        CArchive ar = new CArchive(stream, CArchive.load);
        serialize(&ar);
        ar.Close();
    }

    // The size of the heap block at the address, 0 when none is allocated there. Tests run in
    // parallel, so it takes the heap's lock.
    internal static uint BlockSize(uint address)
    {
        lock (Module1.HeapBlocks)
        {
            Module1.HeapBlocks.TryGetValue(address, out uint size);
            return size;
        }
    }

    internal static string Text(void* record, int index)
    {
        return ((ATL.CStringW*)record + index)->ToString();
    }

    internal static void SetText(void* record, int index, string text)
    {
        ((ATL.CStringW*)record + index)->Assign(text);
    }
}
