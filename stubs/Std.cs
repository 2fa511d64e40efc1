// Stand-in for the STL list types of the 32-bit program that Module1 reaches by offset.
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// A list: {proxy 0, head node 4, size 8}.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct list
    {
    }

    /// <summary>
    /// A list node: {next 0, prev 4, value 8}.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct _List_node
    {
    }

    /// <summary>
    /// The node allocator, which holds no state.
    /// </summary>
    internal struct allocator
    {
    }
}
