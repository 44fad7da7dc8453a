/*
 * UpdateLink hands an implementer a different link layer instance.
 */
namespace Peldador.Gen2.Core.Interfaces
{
    internal interface ILinkUpdater
    {
        void UpdateLink(ILinkLayer link);
    }
}
