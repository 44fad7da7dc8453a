/*
 * Splits a board channel-status record into separate fields for level, frequency, transducer,
 * output, input, signal, pulse mode and side. There is one constructor for each record layout. The
 * two layouts place the transducer and output codes differently, and they pack the signal,
 * pulse-mode and side bits of composed at different widths.
 */
namespace WelvoVex
{
    public class BoardInfoCanale
    {
        public int db { get; private set; }
        public int freq { get; private set; }
        public byte trasduttore { get; private set; }
        public byte output { get; private set; }
        public byte input { get; private set; }
        public byte signal { get; private set; }
        public byte pulsemode { get; private set; }
        public byte side { get; private set; }

        public BoardInfoCanale()
        {

        }

        public BoardInfoCanale(BoardAudiometerInfoChannel stato)
        {
            this.db = stato.db;
            this.freq = stato.freq;

            // The high nibble is the transducer and the low nibble is the output, so trasd_output
            // 0x23 gives transducer 2 and output 3.
            this.trasduttore = (byte)((stato.trasd_output >> 4) & 0xF);
            this.output = (byte)((stato.trasd_output >> 0) & 0xF);
            this.input = (byte)((stato.input_type >> 0) & 0xFF);

            this.signal = (byte)((stato.composed >> 0) & 0x1);
            this.pulsemode = (byte)((stato.composed >> 1) & 0x3);
            // Pulse mode uses bits 1–2 here, so side starts at bit 3; composed 0x1B gives signal
            // 1, pulse mode 1 and side 3.
            this.side = (byte)((stato.composed >> 3) & 0x3);

        }

        public BoardInfoCanale(BoardAudiometerInfoChannel_rev4 stato)
        {
            this.db = stato.db;
            this.freq = stato.freq;

            this.trasduttore = (byte)((stato.trasduttore >> 0) & 0xFF);
            this.output = (byte)((stato.out_type >> 0) & 0xFF);
            this.input = (byte)((stato.input_type >> 0) & 0xFF);

            this.signal = (byte)((stato.composed >> 0) & 0x1);
            // In this layout pulse mode is three bits wide (bits 1–3), which moves side up to bits
            // 4–5.
            this.pulsemode = (byte)((stato.composed >> 1) & 0x7);
            this.side = (byte)((stato.composed >> 4) & 0x3);

        }
    }
        
}
