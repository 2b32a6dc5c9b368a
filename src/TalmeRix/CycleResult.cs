/*
 * Holds one cycle's scores. Calac fills the compression levels in its first loop, then writes the
 * respiration levels and HasAREval into the same objects when breaths are configured.
 */
namespace TalmeRix
{
    public class CycleResult
    {
        public int Cycle { get; set; }
        public double LocationLevel { get; set; }
        public double IntervalLevel { get; set; }
        public double DepthLevel { get; set; }
        public double RelaxLevel { get; set; }
        public double CompressionLevel { get; set; }
        public bool HasAREval { get; set; }
        public double RespirationTimeLevel { get; set; }
        public double RespirationIhHTimeLevel { get; set; }
        public double RespirationExHTimeLevel { get; set; }
        public double BreatheCapacityLevel { get; set; }
        public double PS1Level { get; set; }
        public double PS2Level { get; set; }
        public double HOTLevel { get; set; }
    }
}
