/*
 * Runs an external cut-detection executable on a recording and turns the results into cut lists
 * saved as XML. The three Paso_BuscarCortesComSkip overloads start the executable with the video
 * and an output folder, wait for it, then read the .txt it leaves there. Two of them parse that
 * text with clsAnalisisCorte and serialize the ranges with LibSerialize to a file named from the
 * recording's IDRegistro. The Paso_HacerAnalisisCorteByLogoRAM overloads instead load a per-frame
 * CSV through AnalisisCortesByLogoRAM and save long runs of logo-free frames as XML. The
 * BuscarCortes steps catch exceptions and report elapsed seconds through Tiempo.
 */
using LibObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace libHashingMono
{
    public class clsComSkip
    {

        public clsComSkip()
        {
        }
        /// <summary>
        /// Ejecuta el comskip 
        /// </summary>
        /// <param name="strArchivo">Archivo a analizar</param>
        /// <param name="objG">Grabacion para obtener el IDRegistro </param>
        /// <param name="ArchivoComSkip"> La aplicacion de comskip </param>
        /// <param name="DirectorioTrabajo"> El directorio temporal de trabajo</param>
        public static string Paso_BuscarCortesComSkip(string strArchivo, clsGrabacion objG, string ArchivoComSkip, string DirectorioTrabajo, out double Tiempo)
        {
            FileInfo fi = new FileInfo(strArchivo);
            System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
            s.Start();
            try
            {
                // Each recording gets its own folder under TMPComSkip named by IDRegistro, e.g.
                // /work/TMPComSkip/1234, so output for different recordings stays apart.
                string directory = Path.Combine(DirectorioTrabajo, "TMPComSkip", "" + objG.IDRegistro);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                DirectoryInfo d = new DirectoryInfo(directory);
                string nFileName = Path.GetFileNameWithoutExtension(fi.FullName);
                string FileTxt = Path.Combine(d.FullName, nFileName + ".txt");
                // Deleting the old .txt first means the read after the run sees only this run's
                // output. If the executable writes none, ReadAllText throws and the method returns
                // null.
                if (File.Exists(FileTxt))
                {
                    File.Delete(FileTxt);
                }
                // Quoting keeps paths with spaces intact. The code then expects the .txt in the
                // output folder under the input's base name, e.g. 1234.mpg gives 1234.txt.
                string Arg = " \"" + fi.FullName + "\" --verbose=10 --detectmethod=71 --csvout" + " --output=\"" + directory + "\"";

                Console.WriteLine("Estamos por procesar los comerciales a {0} hacia {1}", strArchivo, FileTxt);
                Process P = new Process();
                P.EnableRaisingEvents = false;
                P.StartInfo.FileName = ArchivoComSkip;
                P.StartInfo.Arguments = Arg;
                P.Start();
                // Blocks until the executable exits. Its exit code is not read, so the result
                // depends only on the .txt being present.
                P.WaitForExit();
                P.Dispose();

                string Resultados = File.ReadAllText(FileTxt);
                Tiempo = s.Elapsed.TotalSeconds;
                return Resultados;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                Tiempo = s.Elapsed.TotalSeconds;
                return null;
            }
        }

        /// <summary>
        /// Works in a folder named ComSkip_&lt;input base name&gt;. Instead of the raw text, it
        /// returns the path of the XML with the parsed cut ranges, or null on any error. ArchivoCSV
        /// is set to "" first so it has a value even when an exception is caught.
        /// </summary>
        public static string Paso_BuscarCortesComSkip(string strArchivo, string ArchivoComSkip, string DirectorioTrabajo, out double Tiempo, out string ArchivoCSV, clsGrabacion g)
        {
            FileInfo fi = new FileInfo(strArchivo);
            System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
            s.Start();
            ArchivoCSV = "";
            try
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                // Example: strArchivo /data/1234.mpg with DirectorioTrabajo /work gives folder
                // /work/ComSkip_1234 and text file /work/ComSkip_1234/1234.txt.
                string directory = System.IO.Path.Combine(DirectorioTrabajo, "ComSkip_" + name);
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                DirectoryInfo d = new DirectoryInfo(directory);
                string nFileName = System.IO.Path.GetFileNameWithoutExtension(fi.FullName);

                string FileTxt = System.IO.Path.Combine(d.FullName, nFileName + ".txt");
                if (System.IO.File.Exists(FileTxt))
                {
                    System.IO.File.Delete(FileTxt);
                }

                string Arg = " \"" + fi.FullName + "\" --verbose=10 --detectmethod=71 --csvout" + " --output=\"" + directory + "\"";

                Process P = new Process();
                P.EnableRaisingEvents = false;
                P.StartInfo.FileName = ArchivoComSkip;
                P.StartInfo.Arguments = Arg;
                P.Start();
                P.WaitForExit();
                P.Dispose();

                string Resultados = System.IO.File.ReadAllText(FileTxt);

                Console.WriteLine("Leyendo lectura del archivo");
                // The XML goes into the working directory itself, not the output folder, named
                // <IDRegistro>_ANALISISC.xml; any earlier file of that name is deleted before
                // writing.
                string ArchivoLogoByFrame = Path.Combine(DirectorioTrabajo, "" + g.IDRegistro + "_ANALISISC" + ".xml");
                Console.WriteLine("done...Leyendo lectura del archivo");
                if (File.Exists(ArchivoLogoByFrame))
                {
                    File.Delete(ArchivoLogoByFrame);
                }
                // Ranges are read from the third line onward and malformed lines are dropped, so
                // an empty list may still be written out as XML.
                clsAnalisisCorte AC = new clsAnalisisCorte(Resultados);
                string cadXMLByLogo = LibSerialize<DetalleCorte>.ListToXML(AC.Detalles);
                File.WriteAllText(ArchivoLogoByFrame, cadXMLByLogo);

                Console.WriteLine("calculando presencia de archivo csv");
                // The CSV path is handed back whether or not the file exists; its existence is
                // only logged, so callers must check before reading it.
                ArchivoCSV = System.IO.Path.Combine(d.FullName, nFileName + ".csv");
                Console.WriteLine(ArchivoCSV);
                var ExisteCSV = System.IO.File.Exists(ArchivoCSV);
                Console.WriteLine(ExisteCSV.ToString());

                Tiempo = s.Elapsed.TotalSeconds;
                return ArchivoLogoByFrame;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                Tiempo = s.Elapsed.TotalSeconds;
                return null;
            }
        }

        /// <summary>
        /// Same steps as the overload above, but returns "OK" or the exception message. The XML
        /// path comes back through ArchivoAnalisis, which is "" on failure.
        /// </summary>
        public static string Paso_BuscarCortesComSkip(string strArchivo, string ArchivoComSkip, string DirectorioTrabajo, out double Tiempo, out string ArchivoCSV, out string ArchivoAnalisis, clsGrabacion g)
        {
            FileInfo fi = new FileInfo(strArchivo);
            System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
            s.Start();
            ArchivoCSV = "";
            try
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                string directory = System.IO.Path.Combine(DirectorioTrabajo, "ComSkip_" + name);
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                DirectoryInfo d = new DirectoryInfo(directory);
                string nFileName = System.IO.Path.GetFileNameWithoutExtension(fi.FullName);

                string FileTxt = System.IO.Path.Combine(d.FullName, nFileName + ".txt");
                if (System.IO.File.Exists(FileTxt))
                {
                    System.IO.File.Delete(FileTxt);
                }

                string Arg = " \"" + fi.FullName + "\" --verbose=10 --detectmethod=71" +
                    " --csvout" + " --output=\"" + directory + "\"";

                Console.WriteLine("Estamos por procesar los comerciales a {0} hacia {1}", strArchivo, FileTxt);

                Process P = new Process();
                P.EnableRaisingEvents = false;
                P.StartInfo.FileName = ArchivoComSkip;
                P.StartInfo.Arguments = Arg;
                P.Start();
                P.WaitForExit();
                P.Dispose();

                string Resultados = System.IO.File.ReadAllText(FileTxt);

                    Console.WriteLine("Leyendo lectura del archivo");
                    string ArchivoLogoByFrame = Path.Combine(DirectorioTrabajo, "" + g.IDRegistro + "_ANALISISC" + ".xml");
                    Console.WriteLine("done...Leyendo lectura del archivo");
                    if (File.Exists(ArchivoLogoByFrame))
                    {
                        File.Delete(ArchivoLogoByFrame);
                    }
                    clsAnalisisCorte AC = new clsAnalisisCorte(Resultados);
                    string cadXMLByLogo = LibSerialize<DetalleCorte>.ListToXML(AC.Detalles);
                    File.WriteAllText(ArchivoLogoByFrame, cadXMLByLogo);


                    Console.WriteLine("calculando presencia de archivo csv");
                    ArchivoCSV = System.IO.Path.Combine(d.FullName, nFileName + ".csv");
                    Console.WriteLine(ArchivoCSV);
                    var ExisteCSV = System.IO.File.Exists(ArchivoCSV);
                    Console.WriteLine(ExisteCSV.ToString());


                    Tiempo = s.Elapsed.TotalSeconds;
                    ArchivoAnalisis = ArchivoLogoByFrame;
                    return "OK";

            }
            catch (Exception ex)
            {
                ArchivoAnalisis = "";
                Console.WriteLine("Error: " + ex.Message);
                Tiempo = s.Elapsed.TotalSeconds;
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds cut ranges from the per-frame CSV at strArchivo and logs each as minutes and
        /// seconds. It writes them to &lt;IDRegistro&gt;_ANALISISRAM.xml in DirectorioTrabajo and
        /// returns that path. A missing CSV makes it return a message string instead, so the result
        /// is either a path or text. Exceptions from writing are not caught.
        /// </summary>
        public static string Paso_HacerAnalisisCorteByLogoRAM(string strArchivo, string DirectorioTrabajo, clsGrabacion g)
        {
            List<DetalleCorte> cortes = AnalisisCortesByLogoRAM(strArchivo);

            if (cortes == null)
            {
                return "No se proceso el detalle por logo";
            }
            else
            {
                foreach (var corte in cortes)
                {
                    // Frame numbers become time at 29.97 frames per second, e.g. frame 1798 is
                    // about 59.99 s and prints as 00:59. Minutes and Seconds are TimeSpan
                    // components, so hours are not shown.
                    TimeSpan I = TimeSpan.FromSeconds(corte.FrameI / 29.97);
                    TimeSpan F = TimeSpan.FromSeconds(corte.FrameF / 29.97);
                    Console.WriteLine("De {0:00}:{1:00} a {2:00}:{3:00} --> Duracion {4:00}:{5:00}", I.Minutes, I.Seconds, F.Minutes, F.Seconds, (F - I).Minutes, (F - I).Seconds);
                }

                string ArchivoLogoByFrame = Path.Combine(DirectorioTrabajo, "" + g.IDRegistro + "_ANALISISRAM" + ".xml");
                string cadXMLByLogo = LibSerialize<DetalleCorte>.ListToXML(cortes);
                if (File.Exists(ArchivoLogoByFrame))
                {
                    File.Delete(ArchivoLogoByFrame);
                }
                File.WriteAllText(ArchivoLogoByFrame, cadXMLByLogo);
                return ArchivoLogoByFrame;
                

            }
        }
        /// <summary>
        /// Same as the overload above, but returns "OK" and passes the XML path through
        /// ArchivoByLogo. When the CSV is missing it returns the message and leaves ArchivoByLogo
        /// as it was.
        /// </summary>
        public static string Paso_HacerAnalisisCorteByLogoRAM(string strArchivo, string DirectorioTrabajo,ref string ArchivoByLogo, clsGrabacion g)
        {
            List<DetalleCorte> cortes = AnalisisCortesByLogoRAM(strArchivo);

            if (cortes == null)
            {
                return "No se proceso el detalle por logo";
            }
            else
            {
                foreach (var corte in cortes)
                {
                    TimeSpan I = TimeSpan.FromSeconds(corte.FrameI / 29.97);
                    TimeSpan F = TimeSpan.FromSeconds(corte.FrameF / 29.97);
                    Console.WriteLine("De {0:00}:{1:00} a {2:00}:{3:00} --> Duracion {4:00}:{5:00}", I.Minutes, I.Seconds, F.Minutes, F.Seconds, (F - I).Minutes, (F - I).Seconds);
                }

                string ArchivoLogoByFrame = Path.Combine(DirectorioTrabajo, "" + g.IDRegistro + "_ANALISISRAM" + ".xml");
                string cadXMLByLogo = LibSerialize<DetalleCorte>.ListToXML(cortes);
                if (File.Exists(ArchivoLogoByFrame))
                {
                    File.Delete(ArchivoLogoByFrame);
                }
                File.WriteAllText(ArchivoLogoByFrame, cadXMLByLogo);
                ArchivoByLogo = ArchivoLogoByFrame;
                return "OK";

            }
        }


        /// <summary>
        /// Turns per-frame rows into ranges of frames without a logo. Returns null when the CSV is
        /// missing and an empty list when no row has logo 0.
        /// </summary>
        public static List<DetalleCorte> AnalisisCortesByLogoRAM(string strArchivocsv)
        {
                List<clsFrameAnalisis> analisis = clsFrameAnalisis.GetDetallesFromCSVFile(strArchivocsv);
                if (analisis == null)
                {
                    return null;
                }
                else
                {
                    // Sorting by frame lets runs of consecutive numbers be found in a single pass.
                    List<clsFrameAnalisis> F = analisis.Where(o => o.logo == 0).OrderBy(o => o.frame).ToList();
                    Console.WriteLine("Hay {0} frames sin logo", F.Count);
                    if (F.Count == 0)
                    {
                        return new List<DetalleCorte>();
                    }
                    List<DetalleCorte> cc = new List<DetalleCorte>();
                    DetalleCorte d = new DetalleCorte();
                    d.FrameI = F[0].frame;
                    // A new run starts wherever a frame is not exactly one more than the one
                    // before it, e.g. frames 10,11,12,20,21 give ranges 10–12 and 20–21. A
                    // repeated frame number also starts a new run, so 5,5 gives 5–5 twice.
                    for (int i = 1; i < F.Count; i++)
                    {

                        if (F[i].frame != F[i - 1].frame + 1)
                        {
                            d.FrameF = F[i - 1].frame;
                            cc.Add(d);
                            d = new DetalleCorte();
                            d.FrameI = F[i].frame;
                        }

                    }
                    // Closes the run still open after the loop. With a single logo-free frame this
                    // yields one range whose start equals its end.
                    d.FrameF = F[F.Count - 1].frame;
                    cc.Add(d);
            Console.WriteLine("Quedan {0} grupos", cc.Count);
            // Keeps runs whose FrameF minus FrameI is at least 30 * 10 = 300 frames, about 10 s at
            // the 29.97 rate used above. For example, 100–399 spans 299 and is dropped, while
            // 100–400 is kept.
            List<DetalleCorte> grandes = cc.Where(o => (o.FrameF - o.FrameI) >= (30 * 10)).ToList();

            Console.WriteLine("Quedan {0} grupos de mas de 1 segundo", grandes.Count);

            return grandes;
                }
        }
    }
}
