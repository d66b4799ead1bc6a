/*
 * Wraps command-line calls to an ffmpeg executable whose path each method receives as
 * ArchivoFFMPEG. The calls convert or scale a video, shrink it to 160x140, re-encode it at fixed
 * bitrates, split it into numbered JPEG frames and join such frames back into a video. Each method
 * builds an argument string, starts the process through the shell and blocks until it exits. It
 * then reports the elapsed seconds through an out parameter. The returned path or "OK" means only
 * that the process ran and exited, because the exit code is not read. ExtraerImagenes and
 * UnirImagenes share the Suffix_%d.jpg naming, so frames written by one can be read by the other.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace libHashingMono
{
    public class clsFFMPEG
    {
        public clsFFMPEG()
        {
        }

        /// <summary>
        /// Exceptions, such as a missing ffmpeg path, propagate from this method and from
        /// Paso_ComprimirArchivo. The three methods below catch them and return the message
        /// instead.
        /// </summary>
        public static string ConvertirArchivoMP4(string Archivo, string Destino, string ArchivoFFMPEG, out double Tiempo, int AspectRatio, int CRF = 22)
        {

            #region "Comprimir"
            FileInfo fiFile = new FileInfo(Archivo);
            Stopwatch swSegundos = new Stopwatch();
            swSegundos.Start();

            // Default case: width is divided by AspectRatio and -1 keeps the aspect, so 2 turns a
            // 1280-wide frame into 640 wide; CRF is ignored here.
            string Parametros = " -i  \"" + fiFile.FullName + "\" -vf scale=iw/" + AspectRatio + ":-1  -strict experimental  \"" + Destino + "\" ";

            // With 0 or 1 the scaling string is replaced, so iw/0 never reaches ffmpeg. The video
            // is re-encoded with libx264 at the given CRF and the audio is copied.
            if (AspectRatio == 0 || AspectRatio == 1)
            {
                Parametros = "-i \"" + fiFile.FullName + "\" -c:v libx264 -crf " + CRF + " -c:a copy \"" + Destino + "\" ";
            }

            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = ArchivoFFMPEG;
            start.Arguments = Parametros;
            start.WindowStyle = ProcessWindowStyle.Normal;
            start.UseShellExecute = true;
            // With UseShellExecute set, output cannot be redirected, and WaitForExit holds the
            // caller until ffmpeg ends.
            Process proceso = Process.Start(start);
            proceso.WaitForExit();

            // Only minutes and seconds of the elapsed time are printed, so hours drop out of the
            // message, while Tiempo gets total seconds.
            Console.WriteLine("Proceso de Compresion de Video Finalizado en " + swSegundos.Elapsed.Minutes + ":" + swSegundos.Elapsed.Seconds);
            Tiempo = swSegundos.Elapsed.TotalSeconds;

            return Destino;

            #endregion
        }

        public static string Paso_ComprimirArchivo(string Archivo, string DirectorioComprimidos,string ArchivoFFMPEG, out double Tiempo)
        {
            #region "Comprimir"
            FileInfo fiFile = new FileInfo(Archivo);
            Stopwatch swSegundos = new Stopwatch();
            swSegundos.Start();
            // The output keeps the input's base name with a .mp4 extension, and -s forces 160x140
            // whatever the source aspect.
            string Destino =  Path.Combine(DirectorioComprimidos, Path.GetFileNameWithoutExtension(fiFile.Name) + ".mp4");
            string Parametros = " -i \"" + fiFile.FullName + "\" -s 160x140 \"" + Destino + "\" ";

            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = ArchivoFFMPEG;
            start.Arguments = Parametros;
            start.WindowStyle = ProcessWindowStyle.Normal;
            start.UseShellExecute = true;
            Process proceso = Process.Start(start);
            proceso.WaitForExit();
            Console.WriteLine("Proceso de Compresion de Video Finalizado en " + swSegundos.Elapsed.Minutes + ":" + swSegundos.Elapsed.Seconds);

            Tiempo = swSegundos.Elapsed.TotalSeconds;

            return Destino;

            #endregion
        }
        /// <summary>
        /// Errors are returned as the exception message with Tiempo left at 0. Success returns "OK"
        /// rather than the destination path.
        /// </summary>
        public static string ComprimirArchivoSinConvertir(string Archivo,string Destino, string ArchivoFFMPEG, out double Tiempo)
        {
            Tiempo = 0;
            try
            {
                #region "Comprimir"
                FileInfo fiFile = new FileInfo(Archivo);
                Stopwatch swSegundos = new Stopwatch();
                swSegundos.Start();
                // Video at 1200 kbit/s and audio at 128 kbit/s.
                string Parametros = " -i \"" + fiFile.FullName + "\" -ab 128k -b:v 1200k \"" + Destino + "\" ";

                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = ArchivoFFMPEG;
                start.Arguments = Parametros;
                start.WindowStyle = ProcessWindowStyle.Normal;
                start.UseShellExecute = true;
                
                Process proceso = Process.Start(start);
                proceso.WaitForExit();
                Tiempo = swSegundos.Elapsed.TotalSeconds;

                return "OK";

                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        public static string ExtraerImagenes(string Archivo, string DirDestino, string Suffix, string ArchivoFFMPEG, out double Tiempo)
        {
            Tiempo = 0;
            try
            {
                #region "Extraer"
                Stopwatch swSegundos = new Stopwatch();
                swSegundos.Start();
                FileInfo fiFile = new FileInfo(Archivo);
                // Creates the output folder if missing before ffmpeg writes frames into it.
                if (!Directory.Exists(DirDestino))
                {
                    Directory.CreateDirectory(DirDestino);
                }
                string ArchivosFrames = Path.Combine(DirDestino, Suffix );

                // The image2 pattern numbers frames from 1, giving Suffix_1.jpg, Suffix_2.jpg and
                // so on; the GetID methods later read that number back as the frame ID.
                string Parametros = " -i \"" + fiFile.FullName + "\" -f image2 -c:v mjpeg \"" + ArchivosFrames + "_%d.jpg\"";

                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = ArchivoFFMPEG;
                start.Arguments = Parametros;
                start.WindowStyle = ProcessWindowStyle.Normal;
                start.UseShellExecute = true;
                Process proceso = Process.Start(start);
                proceso.WaitForExit();
                Tiempo = swSegundos.Elapsed.TotalSeconds;

                return "OK";

                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        public static string UnirImagenes(string Archivo, string DirOrigen,string Suffix, string ArchivoFFMPEG, out double Tiempo,string r="25")
        {
            Tiempo = 0;
            try
            {
                #region "Unir"
                Stopwatch swSegundos = new Stopwatch();
                swSegundos.Start();
                FileInfo fiFile = new FileInfo(Archivo);
                // A missing source folder returns a message without starting ffmpeg.
                if (!Directory.Exists(DirOrigen))
                {
                    return "Directorio de Imagenes a comprimir no existe";
                }
                string ArchivosFrames = Path.Combine(DirOrigen , Suffix + "_%d.jpg");
                // r is the rate at which the numbered images are read, so the default 25 turns 250
                // frames into a 10-second video.
                string Parametros = " -r \"" + r + "\" -i  \"" + ArchivosFrames + "\" -c:v libx264 -pix_fmt yuv420p \"" + Archivo + "\"";

                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = ArchivoFFMPEG;
                start.Arguments = Parametros;
                start.WindowStyle = ProcessWindowStyle.Normal;
                start.UseShellExecute = true;
                
                Process proceso = Process.Start(start);
                proceso.WaitForExit();
                Tiempo = swSegundos.Elapsed.TotalSeconds;

                return "OK";
                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
