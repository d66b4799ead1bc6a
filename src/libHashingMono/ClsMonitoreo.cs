/*
 * Property bag with no behavior, pairing record and version IDs with a timestamp, duration,
 * similarity score, frame number, Cuadrante value, a text field and red, green and blue values.
 */
using System;

namespace libHashingMono
{
    public class clsMonitoreo
    {
        public ulong IDentificador { get; set; }
        

        public ulong IDRegistro { get; set; }
        public int IDVersion { get; set; }
        public DateTime FechaHora { get; set; }
        public int IDCanal { get; set; }
        public int Duracion { get; set; }
        public int IDPais { get; set; }
        public double Similitud { get; set; }
        public int IDFrame { get; set; }
        public int Cuadrante { get; set; }

        public string AnalisisSegundos { get; set; }

        public double Red { get; set; }
        public double Blue { get; set; }
        public double Green { get; set; }

    }
}
