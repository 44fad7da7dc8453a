/*
 * One test: TitanImpSource deserializes its Data bytes into tymp or reflex results.
 */
namespace Impedance.Titan
{
    public class Test
    {
        public string Name { get; set; }

        public string DataFormat { get; set; }
        
        public byte[] Data { get; set; }

        public Ear Side { get; set; }
    }
}
