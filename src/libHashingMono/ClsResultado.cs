/*
 * Property bag with no behavior, holding an elapsed time, standard deviation and mean of
 * similarity, a seed, IDs, a time, a group and a streak count.
 */
using System;

namespace libHashingMono
{
    public class clsResultado
    {
        public TimeSpan Tiempo { get; set; }
        public double DesviacionStandard { get; set; }
        public double PromedioSimilitud { get; set; }
        public int Seed { get; set; }
        public ulong IDVersion { get; set; }
        public ulong IDRegistro { get; set; }
        public DateTime Hora { get; set; }
        public int DuracionV { get; set; }
        public int Grupo { get; set; }
        public int Streak { get; set; }
    }
}
