/*
 * Copies the seven byte fields of a BoardAudiometerInfoVocale into a snapshot whose properties
 * only its constructors can set, so later changes to the source object do not show here; the
 * parameterless constructor leaves every field at zero.
 */
namespace WelvoVex
{
    public class BoardInfoVocale
    {
        public BoardInfoVocale() { }
        public BoardInfoVocale(BoardAudiometerInfoVocale stato)
        {
            this.modo = stato.modo;
            this.play = stato.play;
            this.play_index = stato.play_index;
            this.materiale = stato.materiale;
            this.lista = stato.lista;
            this.corrette = stato.corrette;
            this.sbagliate = stato.sbagliate;
        
        }
        public byte modo { get; private set; }
        public byte play { get; private set; }
        public byte play_index { get; private set; }
        public byte materiale { get; private set; }
        public byte lista { get; private set; }
        public byte corrette { get; private set; }
        public byte sbagliate { get; private set; }
    }
}
