/*
 * Copies the five byte fields of a BoardAudiometerInfoTonale into a snapshot whose properties only
 * its own constructors can set; the parameterless constructor leaves every field at zero.
 */
namespace WelvoVex
{
    public class BoardInfoTonale
    {
        public BoardInfoTonale() { }
        public BoardInfoTonale(BoardAudiometerInfoTonale stato)
        {
            this.esame = stato.esame;
            this.dbstep = stato.dbstep;
            this.lockmode = stato.lockmode;
            this.track = stato.track;
            this.ucl = stato.ucl;
        }
        public byte esame { get; private set; }
        public byte dbstep { get; private set; }
        public byte lockmode { get; private set; }
        public byte track { get; private set; }
        public byte ucl { get; private set; }
    }
}
