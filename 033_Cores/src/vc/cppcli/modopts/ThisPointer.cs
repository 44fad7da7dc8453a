/*
 * Declares an empty internal class with only a default constructor.
 */
namespace vc.cppcli.modopts
{
    internal class ThisPointer
    {
        public ThisPointer()
        {
        }
    }
}
