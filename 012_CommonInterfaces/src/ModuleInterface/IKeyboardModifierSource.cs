namespace Common.Interfaces.ModuleInterface
{
    /// <summary>The source of the key modifiers, registered by the host.</summary>
    public interface IKeyboardModifierSource
    {
    }
}
