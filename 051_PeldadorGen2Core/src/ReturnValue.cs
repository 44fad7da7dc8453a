namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Command return value reported to the application (see ExtensionMethods.AsReturnValue).
    /// </summary>
    public enum ReturnValue
    {
        NONE,
        SUCCESS,
        UNKNOWN,
        BUSY,
        EXE_ERROR,
        BAD_STATE,
        BAD_PARAM,
        EXE_PENDING,
        HW_ERROR
    }
}
