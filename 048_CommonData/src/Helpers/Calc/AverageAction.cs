/*
 * Callback that averages a new and an old value, both by reference, with weight alpha.
 */
namespace Common.Data.Helpers.Calc
{
    public delegate void AverageAction<T>(ref T newValue, ref T oldValue, double alpha);
}
