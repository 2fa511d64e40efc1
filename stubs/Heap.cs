// Stand-in for the C runtime heap (operator new and delete) and the STL's allocation helpers of the
// 32-bit program. The structs Module1 reaches hold heap addresses in 4 bytes, so every block is
// mapped below 4 GiB with mmap, and each delete unmaps its block again.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private const int PROT_READ = 0x1;
    private const int PROT_WRITE = 0x2;
    private const int MAP_PRIVATE = 0x02;
    private const int MAP_ANONYMOUS = 0x20;
    private const int MAP_FIXED_NOREPLACE = 0x100000;
    private const ulong HeapStart = 0x10000000;
    private const ulong HeapEnd = 0x100000000;

    // The size of each mapped block, by address, so that a delete without a size can unmap it.
    internal static readonly Dictionary<uint, uint> HeapBlocks = new Dictionary<uint, uint>();
    private static ulong heapNext = HeapStart;

    [DllImport("libc")]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    [DllImport("libc")]
    private static extern int munmap(IntPtr addr, UIntPtr length);

    /// <summary>
    /// Maps a zeroed block of whole pages at the next free address below 4 GiB. The search wraps
    /// round once, so addresses given back by delete are used again.
    /// </summary>
    internal static unsafe void* @new(uint size)
    {
        ulong length = ((ulong)Math.Max(size, 1u) + 0xFFFu) & ~0xFFFul;
        lock (HeapBlocks)
        {
            for (ulong tried = 0; tried < HeapEnd - HeapStart; tried += length)
            {
                if (heapNext + length > HeapEnd)
                {
                    heapNext = HeapStart;
                }
                IntPtr hint = (IntPtr)(long)heapNext;
                heapNext += length;
                IntPtr block = mmap(hint, (UIntPtr)length, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
                if (block == hint)
                {
                    HeapBlocks[(uint)block] = (uint)length;
                    return (void*)block;
                }
                // An older kernel takes the flag as a mere hint and may map the block elsewhere.
                if (block != (IntPtr)(-1))
                {
                    munmap(block, (UIntPtr)length);
                }
            }
        }
        throw new OutOfMemoryException();
    }

    internal static unsafe void delete(void* block, uint size)
    {
        delete((uint)block, (int)size);
    }

    internal static void delete(uint block, int size)
    {
        lock (HeapBlocks)
        {
            if (HeapBlocks.Remove(block, out uint length))
            {
                munmap((IntPtr)(long)block, (UIntPtr)length);
            }
        }
    }

    /// <summary>
    /// The STL's allocation of 4096 bytes and more. Blocks start on a page, so they are 32-byte
    /// aligned as it asks.
    /// </summary>
    internal static unsafe void* AllocateAligned(uint size)
    {
        return @new(size);
    }

    /// <summary>
    /// The STL's "bad array new length": the requested count does not fit the allocator.
    /// </summary>
    internal static void ThrowBadArrayNewLength()
    {
        throw new OutOfMemoryException("bad array new length");
    }
}
