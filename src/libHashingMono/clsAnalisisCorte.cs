/*
 * Holds the results of cut detection over a video and parses two text formats into them.
 * clsAnalisisCorte reads a tab-separated list of start and end frames into DetalleCorte ranges.
 * clsFrameAnalisis reads a comma-separated file with one row of measurements per frame. Neither
 * parser fails on bad rows: the first drops them and the second keeps them partly filled, so
 * callers get partial results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace libHashingMono
{
    public class clsAnalisisCorte
    {

        /// <summary>
        /// Reads ranges from the third line onward. Each line loses its \r and is split on tabs,
        /// and its first two fields become FrameI and FrameF, e.g. "120\t450" gives 120 and 450.
        /// Lines that fail to convert, including a trailing empty line, are skipped, and a null
        /// argument leaves Detalles empty.
        /// </summary>
        public clsAnalisisCorte(string Resultados)
        {
            this.Detalles = new List<DetalleCorte>();
            try
            {

              
            string[] arregloResultados = Resultados.Split('\n');

            for (int i = 2; i < arregloResultados.Length; i++)
            {
                try
                {
                    arregloResultados[i] = arregloResultados[i].Replace("\r", "");
                    string[] Reg = arregloResultados[i].Split('\t');
                    DetalleCorte d = new DetalleCorte();
                    d.FrameI = Convert.ToInt32(Reg[0]);
                    d.FrameF = Convert.ToInt32(Reg[1]);
                    this.Detalles.Add(d);

                }
                catch (Exception)
                {
                }
            }

            }
            catch (Exception ex)
            {
                
            }

        }

        /// <summary>
        /// Leaves Detalles as an empty list so it is never null after construction.
        /// </summary>
        public clsAnalisisCorte()
        {
            this.Detalles = new List<DetalleCorte>();
        }

        public string Canal { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime FechaHora { get; set; }
        public int IDPais { get; set; }

        
        public List<DetalleCorte> Detalles { get; set; }
        public int TotalFrames { get; set; }

    }

    /// <summary>
    /// One range of frames; AnalisisCortesByLogoRAM sets both ends to frame numbers inside the
    /// range.
    /// </summary>
    public class DetalleCorte
    {
        public DetalleCorte()
        {
        }

        public int FrameI { get; set; }
        public int FrameF { get; set; }
    }

    public class clsFrameAnalisis
    {
        public clsFrameAnalisis()
        {
        }

        public ulong IDRegistro { get; set; }
        public int frame { get; set; }
        public int brightness { get; set; }
        public int scene_change { get; set; }
        public int logo { get; set; }
        public int uniform { get; set; }
        public int sound { get; set; }
        public int minY { get; set; }
        public int MaxY { get; set; }
        public int ar_ratio { get; set; }
        public int goodEdge { get; set; }
        public int isblack { get; set; }
        public int cutscene { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int hasBright { get; set; }
        public int dimCount { get; set; }
        public double pts { get; set; }

        /// <summary>
        /// Returns null only when the file is missing; otherwise it returns one item per line after
        /// the first. A row that fails partway is still added, with the fields read before the
        /// failure and zeros for the rest. A trailing blank line therefore yields an all-zero item
        /// with frame 0 and logo 0.
        /// </summary>
        public static List<clsFrameAnalisis> GetDetallesFromCSVFile(string strArchivo)
        {
            if (System.IO.File.Exists(strArchivo) == false)
            {
                return null;
            }
            else
            {
                string text = System.IO.File.ReadAllText(strArchivo);
                string[] arr = text.Split('\n');
                List<clsFrameAnalisis> analisis = new List<clsFrameAnalisis>();
                for (int i = 1; i < arr.Length; i++)
                {
                    clsFrameAnalisis item = new clsFrameAnalisis();
                    try
                    {
                        String[] per = arr[i].Split(',');
                        item.frame = Convert.ToInt32(per[0]);
                        item.brightness = Convert.ToInt32(per[1]);
                        item.scene_change = Convert.ToInt32(per[2]);
                        item.logo = Convert.ToInt32(per[3]);
                        item.uniform = Convert.ToInt32(per[4]);
                        item.sound = Convert.ToInt32(per[5]);
                        item.minY = Convert.ToInt32(per[6]);
                        item.MaxY = Convert.ToInt32(per[7]);
                        item.ar_ratio = Convert.ToInt32(per[8]);
                        item.goodEdge = Convert.ToInt32(per[9]);
                        item.isblack = Convert.ToInt32(per[10]);
                        item.cutscene = Convert.ToInt32(per[11]);
                        item.minX = Convert.ToInt32(per[12]);
                        item.maxX = Convert.ToInt32(per[13]);
                        item.hasBright = Convert.ToInt32(per[14]);
                        item.dimCount = Convert.ToInt32(per[15]);
                        // The invariant culture fixes "." as the decimal separator on any machine
                        // locale. A trailing \r from CRLF line ends is accepted as trailing white
                        // space.
                        item.pts = Convert.ToDouble(per[16], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                      
                    }
                    analisis.Add(item);
                }

                return analisis;
            }
        }


    }
}
