/*
 * Adds to IDatabase a settable callback, SelectClientAction, that returns a bool.
 */
using System;

namespace Common.Interfaces.Data
{
    public interface ILocalDatabase : IDatabase
    {
        Func<bool> SelectClientAction { get; set; }
    }
}
