/*
 * Stages of a progress report, from preparing through writing to finished or restart, plus three
 * error outcomes. Zero is Undefined.
 */
namespace Common.Interfaces.Enums
{
    public enum ProgressState
    {
        Undefined = 0,
        Preparing = 1,
        Writing = 2,
        Finished = 3,
        Restarting = 4,
        RestartDone = 5,
        ComunicationError = 6,
        WriteError = 7,
        ConnectionError = 8
    }
}
