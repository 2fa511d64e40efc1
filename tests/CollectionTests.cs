/*
 * Tests the collection helpers: a string map, element comparison, list clearing and the list node
 * allocator. Records come from New, and lists are built by hand on raw heap blocks. BlockSize
 * reads the allocator's block table, so a result of 0 shows that a block was freed.
 */
using System;
using Xunit;
using static Archives;

public unsafe class CollectionTests
{
    [Fact]
    public void StringMapSetsOverwritesAndReadsKeys()
    {
        CMapStringToString* map = New<CMapStringToString>();
        fixed (char* alpha = "alpha", beta = "beta", one = "1", two = "2", three = "3")
        {
            Module1.SetAt(map, alpha, one);
            Module1.SetAt(map, beta, two);
            // Setting alpha a second time replaces its value, so GetOrAdd must return 3 and not 1.
            Module1.SetAt(map, alpha, three);

            Assert.Equal("3", Module1.GetOrAdd(map, alpha)->ToString());
            Assert.Equal("2", Module1.GetOrAdd(map, beta)->ToString());
        }
    }

    [Fact]
    public void CompareElementsMatchesWholeStringsOnly()
    {
        ATL.CStringW key = default;
        key.Assign("alpha");
        fixed (char* same = "alpha", other = "alphA")
        {
            char* sameKey = same;
            char* otherKey = other;
            // An exact match gives 1. A key whose last letter differs only in case gives 0, so the
            // comparison is case-sensitive.
            Assert.Equal(1, Module1.CompareElements(&key, &sameKey));
            Assert.Equal(0, Module1.CompareElements(&key, &otherKey));
            Assert.Throws<ArgumentException>(() => Module1.CompareElements(null, null));
        }
    }

    [Fact]
    public void RemoveAllEmptiesListsWithNodesAndFreesTheirBlocks()
    {
        byte* first = NewList(out uint firstBlock);
        byte* second = NewList(out uint secondBlock);

        Module1.RemoveAll((el*)first);
        Module1.RemoveAll((em*)second);

        // RemoveAll must zero the 20 bytes from offset 4, which hold the head, tail, count and
        // block link, for both list types.
        Assert.Equal(new byte[20], new Span<byte>(first + 4, 20).ToArray());
        Assert.Equal(new byte[20], new Span<byte>(second + 4, 20).ToArray());
        Assert.Equal(0u, BlockSize(firstBlock));
        Assert.Equal(0u, BlockSize(secondBlock));
    }

    // A CList with two nodes in one plex block {next block 0, nodes from 4}.
    private static byte* NewList(out uint block)
    {
        byte* list = (byte*)Module1.@new(28u);
        // The block is 4 + 2 * 12 = 28 bytes: a next-block word and then two 12-byte nodes. The
        // head sits at +4 and the tail at +16. The head's next points to the tail, and the tail's
        // prev points to the head.
        block = (uint)Module1.@new(4u + 2u * 12u);
        uint head = block + 4u;
        uint tail = block + 16u;
        *(uint*)head = tail;
        *(uint*)(tail + 4u) = head;
        *(uint*)(list + 4) = head;
        *(uint*)(list + 8) = tail;
        *(int*)(list + 12) = 2;
        *(uint*)(list + 20) = block;
        return list;
    }

    [Fact]
    public void NodeAllocatorServesSmallAndLargeRequestsAndTheListFreesItsHead()
    {
        std._List_node* small = Module1.Allocate(null, 2u);
        std._List_node* large = Module1.Allocate(null, 342u);

        // Requests grow by 12 bytes per node: 2 gives 24 and 342 gives 4104. The large request
        // also comes back 32-byte aligned.
        Assert.True(BlockSize((uint)small) >= 24u);
        Assert.True(BlockSize((uint)large) >= 4104u);
        Assert.Equal(0u, (uint)large % 32u);
        Assert.True(Module1.Allocate(null, 0u) == null);
        // 0x15555556 * 12 is 0x100000008, which passes 32 bits, so the size overflow throws
        // instead of allocating a small block.
        Assert.Throws<OutOfMemoryException>(() => Module1.Allocate(null, 0x15555556u));

        // The list's second word holds the head node, and FreeHeadNode must release that node's
        // block.
        std.list* list = New<std.list>();
        *((uint*)list + 1) = (uint)small;
        Module1.FreeHeadNode(list);
        Assert.Equal(0u, BlockSize((uint)small));
    }
}
