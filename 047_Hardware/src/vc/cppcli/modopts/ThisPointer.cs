/*
 * Declares an internal class whose only member is an empty constructor, so it holds no state.
 */
namespace vc.cppcli.modopts {
    
    internal class ThisPointer
    {
        public ThisPointer()
        {
        }
    }
}
