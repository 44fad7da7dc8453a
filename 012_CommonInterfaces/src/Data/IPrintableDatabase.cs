/*
 * Extends IDatabase with a print operation that takes string arguments and returns a bool.
 */
using System;
using System.Diagnostics.Eventing.Reader;

namespace Common.Interfaces.Data
{
    public interface IPrintableDatabase : IDatabase
    {
        bool ExecutePrint(String[] args);
    }
}
