/*
 * Declares a static class whose only member is a private static unsafe char pointer field.
 */
using System;
using uintptr_t = System.UIntPtr;
using size_t = System.UIntPtr;
using int64_t = System.Int64;
using uint16_t = System.UInt16;


namespace Tools
{
    public static class ExceptionConverter
    {
        private static unsafe char* EHeader;
    }
}
