    /// <summary>
    /// Holds two internal constant tool version labels and has no behavior.
    /// </summary>
    internal class Timpaniimp_ProcessedByFody
    {
        #region Fields

        internal const string FodyVersion = "6.9.3.0";
        internal const string Costura = "6.2.0";

        #endregion Fields
    }
