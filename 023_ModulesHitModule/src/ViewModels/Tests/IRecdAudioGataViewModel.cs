namespace Modules.HitModule.ViewModels.Tests
{
    /// <summary>A test whose targets can take the client's measured RECD.</summary>
    public interface IRecdAudioGataViewModel
    {
        bool IsRecdAvailable { get; }

        bool UseRecd { get; set; }
    }

    /// <summary>A test whose targets can take the client's measured unaided gain (REUG).</summary>
    public interface IReurAudioGataViewModel
    {
        bool IsReugAvailable { get; }

        bool UseReug { get; set; }
    }
}
