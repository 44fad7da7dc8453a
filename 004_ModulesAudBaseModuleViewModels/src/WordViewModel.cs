using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels;

/// <summary>
/// A view model for the words in a speech test
/// </summary>
public class WordViewModel : PropertyChangeHelper
{
    /// <summary>
    /// Constructor
    /// </summary>
    public WordViewModel()
    {
    }
    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="word"> The word in this test </param>
    public WordViewModel(IWord word)
    {
        // Text reads through Word, so it is null until a word is set by this constructor or the
        // setter.
        Word = word;
    }
    /// <summary>
    /// The definition of the word
    /// </summary>
    public IWord Word { get; set; }
    /// <summary>
    /// Name of the word
    /// </summary>
    public string Text => Word?.Text;
    /// <summary>
    /// The field name differs from the property, but this flag backs IsPlayed and raises change
    /// notification only through SetProperty.
    /// </summary>
    private bool m_scored;
    /// <summary>
    /// Indicates if this word is played
    /// </summary>
    public bool IsPlayed
    {
        get => m_scored;
        set => SetProperty(value, ref m_scored, nameof(IsPlayed));
    }
}
