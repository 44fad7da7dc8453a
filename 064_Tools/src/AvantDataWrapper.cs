/*
 * Declares an empty public class with no fields, methods or state.
 */
using System.Windows;

namespace Tools
{
    public class AvantDataWrapper
    {
    }
}
