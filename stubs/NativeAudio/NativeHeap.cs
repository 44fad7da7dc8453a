// Stand-in for the native C++ heap (operator new/delete) that the decompiled C++/CLI code calls.
// Memory is real unmanaged memory, zeroed on allocation.
using System;
using System.Runtime.InteropServices;

public static unsafe class NativeHeap
{
    public static void* New(int size)
    {
        byte* memory = (byte*)Marshal.AllocHGlobal(size);
        for (int i = 0; i < size; i++)
            memory[i] = 0;
        return memory;
    }

    public static void Delete(void* memory, int size)
    {
        if (memory != null)
            Marshal.FreeHGlobal((IntPtr)memory);
    }
}
