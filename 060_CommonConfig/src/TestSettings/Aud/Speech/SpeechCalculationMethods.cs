namespace Common.Config.TestSettings.Aud.Speech
{
    /// <summary>
    /// How a speech recognition threshold is scored: whole sentences, half the key words, key words,
    /// or against the selected norm curve. Default stands for the method of the settings.
    /// </summary>
    public enum SrtCalcualtionMethod
    {
        Default,
        FullSent,
        HalfKey,
        Keys,
        Norm
    }

    /// <summary>
    /// How the word recognition score of a list is taken: the last word, the best word, or the best
    /// difference.
    /// </summary>
    public enum WrCalcualtionMethod
    {
        LastWord,
        BestWord,
        BestDiff
    }
}
