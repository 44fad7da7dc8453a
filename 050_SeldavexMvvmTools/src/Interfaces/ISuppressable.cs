namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// An object whose notifications can be held back.
    /// </summary>
    public interface ISuppressable
    {
        /// <summary>Holds notifications back (true) or releases one hold (false); holds nest.</summary>
        void Suppress(bool suppress, bool updateOnRelease = true);
    }
}
