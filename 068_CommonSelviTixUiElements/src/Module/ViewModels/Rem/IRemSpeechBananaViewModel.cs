namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A graph that draws the speech area: in SPL through the transform of the client's
    /// audiogram, or the plain speech area of an HL graph.
    /// </summary>
    public interface IRemSpeechBananaViewModel
    {
        SpeechBananaTransform SpeechBananaTransform { get; set; }

        bool ShowHLSpeechBanana { get; set; }
    }
}
