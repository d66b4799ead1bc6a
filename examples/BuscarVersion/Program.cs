/*
 * Extracts the frames of two videos into a per-run temporary folder and fingerprints them. It then
 * searches for the first video (the version) inside the second (the recording) with clsMatcherV4,
 * prints each match and saves the list as XML. Huellas produces one list of color hashes per
 * video, sorted by frame. Main passes both lists to the matcher along with a record ID and the
 * version's length in frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using libHashingMono;
using LibObjects;

namespace BuscarVersion
{
    /// <summary>
    /// Ejemplo de las librerias: busca una version (anuncio) dentro de una grabacion mas larga.
    /// Uso: mono BuscarVersion.exe version.mpg grabacion.mpg
    /// </summary>
    class Program
    {
        /// <summary>
        /// The extraction time returned through the out parameter is not used here.
        /// </summary>
        static List<clsHashColor> Huellas(string video, string dir)
        {
            double tiempo;
            clsFFMPEG.ExtraerImagenes(video, dir, "img", "ffmpeg", out tiempo);
            // El buscador espera los cuadros en orden
            return clsHashColorOperations.GetHashesFromDir(dir).OrderBy(o => o.IDFrame).ToList();
        }

        static void Main(string[] args)
        {
            // The tick count makes the folder unique per run, so images from earlier runs are not
            // mixed in.
            string trabajo = Path.Combine(Path.GetTempPath(), "BuscarVersion_" + DateTime.Now.Ticks);
            // args[0] is the version and args[1] the recording; with fewer than two arguments this
            // throws.
            List<clsHashColor> version = Huellas(args[0], Path.Combine(trabajo, "version"));
            List<clsHashColor> grabacion = Huellas(args[1], Path.Combine(trabajo, "grabacion"));

            // As the matcher test shows, matches report country 504, channel 7, and a time of
            // today 20:00 plus IDFrame/29.97 seconds.
            ulong IDRegistro = clsGrabacion.ConstruirIDRegistro(504, DateTime.Today, 7, 20, 0);
            // Each frame yields one hash per quadrant, so counting quadrant 0 gives the version's
            // length in frames.
            int frames = version.Count(o => o.ID == 0);
            var matcher = new clsMatcherV4(grabacion, version, IDRegistro, new List<int> { 0, 1, 2, 3, 4, 5 }, 1001, frames);
            List<clsMonitoreo> encontrados = matcher.get_Monitoreo();

            foreach (clsMonitoreo m in encontrados)
            {
                Console.WriteLine("Cuadrante {0}: cuadro {1}, {2:HH:mm:ss.f}, similitud {3:N1}", m.Cuadrante, m.IDFrame, m.FechaHora, m.Similitud);
            }
            // Written to the current directory and overwritten on every run.
            File.WriteAllText("monitoreo.xml", LibSerialize<clsMonitoreo>.ListToXML(encontrados));
            Console.WriteLine("{0} coincidencias en monitoreo.xml", encontrados.Count);
        }
    }
}
