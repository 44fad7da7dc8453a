/*
 * Plain data holder for an examiner's name and initials.
 */
namespace Impedance.Titan.ApplicationData
{
    public class Examiner
    {
        public string Name { get; set; }
        public string Initials { get; set; }
    }
}
