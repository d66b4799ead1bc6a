/*
 * Turns a start and end time into frame indices: seconds within the hour, widened by 30 seconds
 * each side, times 30.
 */
using System;

namespace libHashingMono
{
    public class clsBloquePrograma
    {
        public UInt64 IDRegistro { get; set; }
        public DateTime HoraI { get; set; }
        public DateTime HoraF { get; set; }
        public int IDFrameI
        {
            get
            {
                // Hours are ignored, so 02:10 gives (130 - 30) * 30 = 3000, and a start before
                // second 30 of an hour gives a negative value.
                return (HoraI.Minute * 60 + HoraI.Second - 30)*30;
            }
        }

        public int IDFrameF
        {
            get
            {
                return (HoraF.Minute * 60 + HoraF.Second + 30)*30;
            }
        }

    }
}
