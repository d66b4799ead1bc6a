/*
 * Runs a batch that finds MPG videos in per-country cloud folders, turns them into fingerprint
 * data, an MP4 and a thumbnail, and reports progress along the way. Main works through five
 * country codes in three phases. ProcesarPendientes picks MPGs whose IDVersion has no fingerprints
 * yet, plus versions with incomplete ones. ProcesarPais picks MPGs with no matching .mp4, and
 * StatusPaisS3 records MPG counts. Both selection paths hand versions to ProcesarItem, which runs
 * the Paso_ steps in order on a local work folder keyed by IDVersion and clears it before and
 * after. Progress goes to a local log file, to a status web endpoint through UpdateStatus, and to
 * email summaries of errors.
 */
using System;
using System.IO;
using System.Threading;
using libHashingMono;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Data;
using ProcesarVideosMPG;
using System.Linq;
using System.Net;
using System.Text;

namespace ProcesarVideosMPG
{
    /// <summary>
    /// Holds all state in static fields, so every method shares the same log path, session number
    /// and busy flag.
    /// </summary>
    class MainClass
    {
        /// <summary>
        /// Sent as NombrePrograma in every UpdateStatus call and printed once at start.
        /// </summary>
        static string NombreDePrograma = "ProcesadorVideosMPG_V3.0";
        /// <summary>
        /// Set only by Main_old and Procesar, and used only to print when the next timer run is
        /// due.
        /// </summary>
        static DateTime NextIteracion;
        /// <summary>
        /// Guard for Procesar: a timer tick that arrives while a run is in progress returns without
        /// doing any work.
        /// </summary>
        static bool isBusy = false;
        /// <summary>
        /// Shared by WriteToLog and by the three-day reset in Main and Procesar; the reset
        /// recreates the file empty.
        /// </summary>
        static string ArchivoLog = "/home/quasario/Documents/logQUASARIO_Versiones2.txt";
        /// <summary>
        /// Set once in Main, and sent by UpdateStatus as the IDCanal query value of every report;
        /// Main_old does not set it, so there it stays 0.
        /// </summary>
        static int Sesion = 0;

        public static void Main(string[] args)
        {
            Console.WriteLine(NombreDePrograma);
            // Day of year plus the current second: day 45 at second 30 gives 75. Values fall
            // between 1 and 425 and can repeat across days, since day 46 at second 29 also gives
            // 75.
            Sesion = DateTime.Now.DayOfYear + DateTime.Now.Second;
            try
            {
                // Makes sure the log folder exists before FileInfo and File.Create touch the log
                // file.
                if (!Directory.Exists("/home/quasario/Documents/"))
                {
                    Directory.CreateDirectory("/home/quasario/Documents/");
                }

                // hacemos un algoritmo para limpiar el log cada 3 dias
                FileInfo fiLog = new FileInfo(ArchivoLog);
                // Resets the log once its file is more than three days old. A missing log reports
                // a creation time far in the past, so the test also passes then and an empty log
                // is created; File.Delete does nothing when the file is absent.
                if ((DateTime.Now.ToUniversalTime() - fiLog.CreationTimeUtc).TotalDays > 3)
                {
                    File.Delete(ArchivoLog);
                    Thread.Sleep(1000);
                    // Close releases the handle that File.Create returns, so WriteToLog can append
                    // to the file later.
                    File.Create(ArchivoLog).Close();
                }
            }
            catch(Exception exFile)
            {
                // A failed log setup is only printed and processing continues; WriteToLog later
                // catches its own append errors.
                System.Console.WriteLine("No puedo crear el nuevo archivo de Log");
            }

            try
            {
                // Times the whole run; the elapsed minutes go with the closing 705 report.
                Stopwatch zw = new Stopwatch();
                zw.Start();

                // Status codes pair start and end: 700/705 for the run, 701/702 per country and
                // 703/704 per version. Negative codes mark the failure variants.
                UpdateStatus("Inicio de procesos de MPG", "407001", NombreDePrograma, 407, Sesion, "ProcesarMain", 0, DateTime.Now.ToUniversalTime(), 700, 0);
                // Pending and incomplete fingerprints are handled for every country before any
                // MP4-only pass. Country 504 is handled first and again after 503, so its pending
                // list is fetched and worked twice per run.
                ProcesarPendientes(504, "hn");
                ProcesarPendientes(502, "gt");
                ProcesarPendientes(503, "es");
                ProcesarPendientes(504, "hn");
                ProcesarPendientes(506, "cr");
                ProcesarPendientes(505, "ni");
                // Each call lists the cloud itself, so whether a version is picked depends on the
                // .mp4 objects present at that moment, including any uploaded by
                // ProcesarPendientes above.
                ProcesarPais(502, "gt");
                ProcesarPais(503, "es");
                ProcesarPais(504, "hn");
                ProcesarPais(506, "cr");
                ProcesarPais(505, "ni");
                // Reached only when no country call throws. ProcesarPendientes has no catch of its
                // own, so an exception there skips the remaining countries, this report and the
                // status counts.
                UpdateStatus("Procesada Iteracion de MPG", "407001", NombreDePrograma, 407, Sesion, "ProcesarMain", zw.Elapsed.TotalMinutes, DateTime.Now.ToUniversalTime(), 705, 0);

                // StatusPaisS3 catches its own errors, so one country failing does not stop the
                // others.
                StatusPaisS3(502, "gt");
                StatusPaisS3(503, "es");
                StatusPaisS3(504, "hn");
                StatusPaisS3(505, "ni");
                StatusPaisS3(506, "cr");
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Problema en Procesar..." + ex.Message);
            }
               
            System.Console.WriteLine("Todo terminado");
            // Waits for a line of input before the process exits.
            System.Console.ReadLine();

        }

        /// <summary>
        /// Timer-driven variant of Main. It writes status counts at once, then schedules Procesar
        /// every ten minutes and ProcesarStatusS3 every hour, both first firing after one second.
        /// It keeps the process alive until a line reading q is entered.
        /// </summary>
        public static void Main_old(string[] args)
        {
            NextIteracion = DateTime.Now;

            if (!File.Exists(ArchivoLog))
            {
                File.Create(ArchivoLog).Close();
            }

            WriteToLog("Version 0.0.5");

            // StatusBase
            StatusPaisS3(502, "gt");
            StatusPaisS3(503, "es");
            StatusPaisS3(504, "hn");
            StatusPaisS3(505, "ni");
            StatusPaisS3(506, "cr");

            Console.WriteLine("Iniciamos procesos...");
            TimerCallback callback2 = new TimerCallback(ProcesarStatusS3);
            // Hourly tick; ProcesarStatusS3 itself decides whether the current hour is one to act
            // on.
            Timer Ticker2 = new Timer(callback2, null, 1000, 1000 * 60*60);

            // Ten-minute ticks can arrive while a long run is still going; the isBusy check in
            // Procesar makes those ticks return early.
            TimerCallback callback = new TimerCallback(Procesar);
            //Que tal cada 10 minutos
            Timer Ticker = new Timer(callback, null, 1000, 1000 * 60*10);

            // Each ReadLine blocks, so the loop re-checks only after a line is entered; meanwhile
            // the timers keep firing on pool threads.
            do
            {
                  // Este bucle es solo para impedir que se cierre el programa.
            } while (Console.ReadLine() != "q");
        }

        /// <summary>
        /// Timer callback for one full pass over all countries. NextIteracion is set before the
        /// busy check, so even a skipped tick moves the displayed next time. The closing status
        /// report is sent only by ticks that actually did the work.
        /// </summary>
        public static void Procesar(object State)
        {
            NextIteracion = DateTime.Now.AddMinutes(10);
            Stopwatch ZW = new Stopwatch();
            ZW.Start();
            if (isBusy)
            {
                return;
            }

           
            isBusy = true;

            try
            {
                FileInfo fiLog = new FileInfo(ArchivoLog);
                // Same three-day log reset as in Main, with a two-second pause instead of one.
                if ((DateTime.Now.ToUniversalTime() - fiLog.CreationTimeUtc).TotalDays > 3)
                {
                    File.Delete(ArchivoLog);
                    Thread.Sleep(2000);
                    File.Create(ArchivoLog).Close();
                }
            }
            catch
            {
                System.Console.WriteLine("No puedo crear el nuevo archivo de Log");
            }

            Console.WriteLine("Ejecutando Proceso...");

            // An exception from any country ends the remaining calls in this block, but the catch
            // lets execution reach the line below that clears isBusy, so later ticks can still
            // run.
            try
            {

                ProcesarPendientes(502, "gt");
                ProcesarPendientes(503, "es");
                ProcesarPendientes(504, "hn");
                ProcesarPendientes(506, "cr");
                ProcesarPendientes(505, "ni");
                ProcesarPais(502, "gt");
                ProcesarPais(503, "es");
                ProcesarPais(504, "hn");
                ProcesarPais(506, "cr");
                ProcesarPais(505, "ni");
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Problema en Procesar..." + ex.Message);
            }
            Console.WriteLine("Done");
            isBusy = false;
            Console.WriteLine("Siguiente iteracion a las " + NextIteracion.ToShortTimeString());

            UpdateStatus("Procesada Iteracion de MPG", "407001", NombreDePrograma, 407, 0, "ProcesarMain", ZW.Elapsed.TotalMinutes, DateTime.Now.ToUniversalTime(), 705, 0);

        }

        /// <summary>
        /// Handles versions that have an MPG but no MP4 in the country's cloud folder, up to 100
        /// per call, and emails one summary of the per-item errors. Any exception from the listing
        /// or the loop ends the pass for this country and is reported with code -702.
        /// </summary>
        private static void ProcesarPais(int IDPais, string strPais)
        {
            Console.WriteLine("Procesando " + strPais);
            WriteToLog("Procesando " + strPais);
            int Contador = 0;
            Stopwatch ZW = new Stopwatch();
            UpdateStatus("Iniciando procesos para  " + strPais, "407001", NombreDePrograma, IDPais, 0, "ProcesarItemp", 0, DateTime.Now.ToUniversalTime(), 701, 0);
            try
            {
                Console.WriteLine("Recopilando lista de archivos del server...");
                List<clsS3Item> S3Archivos = clsS3Item.GetFilesOnCloud(strPais);
                // Extension matching is exact: .mpg and .MPG count, but other casings such as .Mpg
                // do not, and only lowercase .mp4 counts as an existing MP4.
                List<clsS3Item> S3VersionesListaMPG = S3Archivos.Where(o => (o.Extension == ".mpg" || o.Extension == ".MPG")).ToList();
                List<clsS3Item> S3VersionesListaMP4 = S3Archivos.Where(o => (o.Extension == ".mp4")).ToList();
                //calculamos la diferencia
                List<clsS3Item> S3VersionesListaNoConsolidad = new List<clsS3Item>();
                // Unlike ProcesarPendientes, an MPG counts as unprocessed here when no .mp4 with
                // the same IDVersion exists.
                foreach (var item in S3VersionesListaMPG)
                {
                    // A linear search for each MPG, so m MPGs and n MP4s cost m times n
                    // comparisons.
                    var MP4Existente = S3VersionesListaMP4.Where(o => o.IDVersion == item.IDVersion).FirstOrDefault();
                    if (MP4Existente == null)
                    {
                        S3VersionesListaNoConsolidad.Add(item);
                    }
                }

                WriteToLog("\tHay " + S3VersionesListaNoConsolidad.Count + " archivos a procesar.");

                ZW.Start();
                
                List<string> ListadoErrores = new List<string>();
                // Take(100) below caps every call at 100 items whatever the count. This note is
                // logged only above 200, so a list of 150 is also cut to 100 without any log line.
                if (S3VersionesListaNoConsolidad.Count > 200)
                {
                    WriteToLog("Al ser mayor de 200, solo haremos 100");
                }

                // Items are taken in listing order; any whose MP4 is still missing next time is
                // selected again.
                foreach (clsS3Item item in S3VersionesListaNoConsolidad.Take(100))
                {
                    string MiError = "";
                    Contador++;
                    // ProcesarItem downloads from Item.URL, so the URL must be set before the
                    // call.
                    item.URL = "http://videoteca.example/videoteca/" + strPais + "/" + item.NombreArchivo;

                    Console.WriteLine("Debemos procesar {0}. {1} de {2}", item.URL, Contador, S3VersionesListaNoConsolidad.Count);
                    ProcesarItem(item, IDPais, strPais, out MiError);

                    if (!string.IsNullOrEmpty(MiError))
                    {
                        ListadoErrores.Add(MiError);
                    }
                }

                //ACA DEBEMOS HACER EL RESUMEN DE LOS EMAILS
                if (ListadoErrores.Count > 0)
                {
                    // One email per country per call, with each error on its own line; nothing is
                    // sent when no item reported an error.
                    StringBuilder sb = new StringBuilder();
                    foreach (string Error in ListadoErrores)
                    {
                        sb.AppendLine(Error);
                    }
                    SendEmail(sb.ToString(), "Resumen de Errores en la digitalizacion de versiones", IDPais);
                }

                // Contador counts attempted items, failed ones included, and also fills the Metodo
                // text, for example "100 videos procesados". Tiempo is in seconds here, while the
                // run-level reports use minutes.
                UpdateStatus("Finalizados procesos para  " + strPais, "407001", NombreDePrograma, IDPais, Contador, Contador.ToString() + " videos procesados", ZW.Elapsed.TotalSeconds, DateTime.Now.ToUniversalTime(), 702, 0);

                // Prints the size of the whole selected list, not Contador: with 150 selected and
                // 100 attempted it shows 150. Minutes is only the minute part of the elapsed span,
                // so a 75-minute run shows as 15:xx.
                Console.WriteLine("Procesados {0} archivos en {1}:{2}", S3VersionesListaNoConsolidad.Count, ZW.Elapsed.Minutes.ToString("00"), ZW.Elapsed.Seconds.ToString("00"));
                WriteToLog(string.Format("\tProcesados {0} archivos en {1}:{2}", S3VersionesListaNoConsolidad.Count, ZW.Elapsed.Minutes.ToString("00"), ZW.Elapsed.Seconds.ToString("00")));
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                WriteToLog("\tError: " + ex.Message);
                // Code -702 marks a country pass that threw, and Contador tells how many items it
                // had reached.
                UpdateStatus("Error en el procesos para  " + strPais + ": " + ex.Message, "407001", NombreDePrograma, IDPais, Contador, "ProcesarItemp", ZW.Elapsed.TotalSeconds, DateTime.Now.ToUniversalTime(), -702, 0);
            }
        }

        /// <summary>
        /// Runs the whole pipeline for one version in order: download the MPG, extract frames,
        /// check frame size, build and store fingerprints, convert to MP4, pick a thumbnail, upload
        /// both, and clean up. Every work path is derived from IDVersion, so two items with the
        /// same IDVersion share and overwrite the same files. Any exception, such as
        /// Convert.ToInt32 on a non-numeric IDVersion, is caught, printed and followed by a
        /// four-second pause, and Error stays empty.
        /// </summary>
        private static void ProcesarItem(clsS3Item Item,int IDPais, string strPais, out string Error )
        {
            Error = "";
            try
            {
                // Work root shared with ProcesarMP4_Only, ProcesarHuellas_Only and
                // ProcesarItemP_old. They all use the same file names, so they must not run on the
                // same version at the same time.
                string raiz = @"/home/quasario/Videos/DescargaVersiones/";
                if (!Directory.Exists(raiz))
                {
                    Directory.CreateDirectory(raiz);
                }

                // Frame folder for this version: extraction writes here, and the size check, both
                // fingerprint steps and the thumbnail read from it.
                string rutaOutput = Path.Combine(raiz, Item.IDVersion);

                string rutaHuellas = Path.Combine(raiz, "Huellas");
                if (!Directory.Exists(rutaHuellas))
                {
                    Directory.CreateDirectory(rutaHuellas);
                }

                // The downloaded MPG keeps its listed name and is not among the files removed
                // before or after processing, so it stays on disk. On a later run,
                // Paso_DescargarArchivo reuses it instead of downloading again.
                string ArchivoDestino = Path.Combine(raiz, Item.NombreArchivo);
                string pHashesFile = Path.Combine(rutaHuellas, Item.IDVersion + "_FP.txt");
                string HashesColorFile = Path.Combine(rutaHuellas, Item.IDVersion + "_COLOR.txt");
                string ArchivoMP4Destino =Path.Combine(raiz, Item.IDVersion + ".mp4");
                string ArchivoThumb = Path.Combine(raiz, Item.IDVersion + "_thumb.jpg");

                //Limpiamos lo que encontramos sobrante
                if (Directory.Exists(rutaOutput))
                    Directory.Delete(rutaOutput, true);

                // Removing stale outputs first matters because Paso_CrearMP4 judges success by the
                // MP4 existing afterwards, so a leftover file would hide a failed conversion.
                if (File.Exists(ArchivoMP4Destino))
                    File.Delete(ArchivoMP4Destino);

                if (File.Exists(pHashesFile))
                    File.Delete(pHashesFile);

                if (File.Exists(HashesColorFile))
                    File.Delete(HashesColorFile);

                if (File.Exists(ArchivoThumb))
                    File.Delete(ArchivoThumb);

                // Throws for a non-numeric IDVersion before any step runs, and the catch at the
                // end swallows it.
                int IDVersion = Convert.ToInt32(Item.IDVersion);
                string strError = "";

                Console.WriteLine("Paso 1: {0}", Item.URL);
                Stopwatch ZW = new Stopwatch();
                ZW.Start();
                UpdateStatus("Iniciando procesos para version " + IDVersion, "407001", NombreDePrograma, IDPais, 0, "ProcesarItemp", 0, DateTime.Now.ToUniversalTime(), 703, IDVersion);

                Paso_DescargarArchivo(Item.URL, ArchivoDestino, out strError);
                Console.WriteLine(strError);

                Console.WriteLine("Paso 2");
                Paso_ExtraerImagenes(ArchivoDestino, rutaOutput, out strError);
                Console.WriteLine(strError);

                Console.WriteLine("Paso 2.5: Calculo de Tamano de Imagen");
                Tuple<int, int> Tamano;
                // Only this size check and the fingerprint result set Error. A failed download or
                // extraction leaves no frames and fails the size check as 0x0. Failures in MP4,
                // thumbnail or upload are only printed, and the caller sees them as success.
                if (!esTamanoOK(rutaOutput, out Tamano))
                {
                    Error = "Error en el proceso de las huellas de la version " + Item.IDVersion + ", el tamano no es el correcto: " + Tamano.Item1 + "x" + Tamano.Item2;
                    System.Console.WriteLine("Error en el proceso de las huellas de la version " + Item.IDVersion + ", el tamano no es el correcto: " + Tamano.Item1 + "x" + Tamano.Item2);
                    UpdateStatus("Error en el proceso de las huellas de la version " + Item.IDVersion + ", el tamano no es el correcto: " + Tamano.Item1 + "x" + Tamano.Item2, "407001", NombreDePrograma, IDPais, 0, "ProcesarItem", 0, DateTime.Now, -703, IDVersion);
                }
                else
                {

                    Console.WriteLine("Paso 3");
                    // Both fingerprint steps run in turn, even when the first one fails; each
                    // writes its own CSV file.
                    bool pHashOK = Paso_CrearHuellasPHash(rutaOutput, pHashesFile, out strError);
                    Console.WriteLine(strError);

                    Console.WriteLine("Paso 4");
                    bool pHashColorOK = Paso_CrearHuellasColor(rutaOutput, HashesColorFile, out strError);
                    Console.WriteLine(strError);

                    if (pHashColorOK && pHashOK)
                    {
                        Console.WriteLine("Paso 6");
                        // The results of the two inserts are only printed, and code 704 is
                        // reported even if an insert threw inside its step.
                        Paso_InsertHuellasDB(IDVersion, pHashesFile, IDPais, out strError);
                        Console.WriteLine(strError);

                        Console.WriteLine("Paso 7");
                        Paso_InsertHuellasColorDB(IDPais, IDVersion, HashesColorFile, out strError);
                        Console.WriteLine(strError);

                        //Para dar soporte al proceso de mejoramiento de las huellas.
                        UpdateStatus("Procesada las huellas de  la version " + IDVersion, "407001", NombreDePrograma, IDPais, 0, "ProcesarItemp", ZW.Elapsed.TotalSeconds, DateTime.Now.ToUniversalTime(), 704, IDVersion);
                    }
                    else
                    {
                        // strError here holds the color step's message, so a failure of the pHash
                        // step alone is not described in this text.
                        Error = "No se puede procesar las huellas de la version " + IDVersion + " error no definido " + strError;
                        System.Console.WriteLine("No se puede procesar las huellas de la version " + IDVersion );
                        UpdateStatus("No puedo procesar las huellas de  la version " + IDVersion + " aparentemente las huellas no estan completas", "407001", NombreDePrograma, IDPais, 0, "ProcesarItempP", 0, DateTime.Now.ToUniversalTime(), -704, IDVersion);
                    }
                }

                Console.WriteLine("Paso 5");
                
                // Conversion and thumbnail run after both branches above, so they are attempted
                // even for a version whose size check failed.
                Paso_CrearMP4(ArchivoDestino, ArchivoMP4Destino, out strError);
                Console.WriteLine(strError);

                Console.WriteLine("Paso 5.5");
                // Copies one of the extracted frames, so it must run before the cleanup below
                // deletes the frame folder.
                Paso_CrearThumbnail(rutaOutput, ArchivoThumb, out strError);
                Console.WriteLine(strError);


                Console.WriteLine("Paso 8");

                // Upload results are only printed. A failed MP4 upload leaves the version without
                // an .mp4 in the cloud, so ProcesarPais selects it again later.
                Paso_UploadMP4(ArchivoMP4Destino, strPais, out strError);
                Console.WriteLine(strError);

                Console.WriteLine("Paso 9");

                Paso_UploadThumbNail(ArchivoThumb, strPais, out strError);
                Console.WriteLine(strError);

                //Limpieza

                Console.WriteLine(ArchivoMP4Destino);
                Console.WriteLine(ArchivoThumb);
                Console.WriteLine(pHashesFile);
                Console.WriteLine(HashesColorFile);
                // Only per-version outputs are removed; the Huellas folder itself and the
                // downloaded MPG remain.
                if (Directory.Exists(rutaOutput))
                    Directory.Delete(rutaOutput, true);

                if (File.Exists(ArchivoMP4Destino))
                    File.Delete(ArchivoMP4Destino);

                if (File.Exists(pHashesFile))
                    File.Delete(pHashesFile);

                if (File.Exists(HashesColorFile))
                    File.Delete(HashesColorFile);

                if (File.Exists(ArchivoThumb))
                    File.Delete(ArchivoThumb);
            }
            catch(Exception ex)
            {
                Console.WriteLine("No puedo procesar {0} debido a {1}", Item.IDVersion, ex.Message);
                // Pauses four seconds after a failure before control returns to the caller's loop.
                Thread.Sleep(4000);

            }
        }

        /// <summary>
        /// Runs only the download, MP4 conversion, thumbnail and uploads for one version, without
        /// extraction or fingerprints, using the same work paths as ProcesarItem. The caller must
        /// set Item.URL. Unlike ProcesarItem, this method has no try block, so an exception such as
        /// Convert.ToInt32 on a non-numeric IDVersion reaches the caller.
        /// </summary>
        public static void ProcesarMP4_Only(clsS3Item Item, int IDPais, string strPais)
        {
            string raiz = @"/home/quasario/Videos/DescargaVersiones/";
            if (!Directory.Exists(raiz))
            {
                Directory.CreateDirectory(raiz);
            }

            string rutaOutput = Path.Combine(raiz, Item.IDVersion);

            string rutaHuellas = Path.Combine(raiz, "Huellas");
            if (!Directory.Exists(rutaHuellas))
            {
                Directory.CreateDirectory(rutaHuellas);
            }

            string ArchivoDestino = Path.Combine(raiz, Item.NombreArchivo);
            string pHashesFile = Path.Combine(rutaHuellas, Item.IDVersion + "_FP.txt");
            string HashesColorFile = Path.Combine(rutaHuellas, Item.IDVersion + "_COLOR.txt");
            string ArchivoMP4Destino = Path.Combine(raiz, Item.IDVersion + ".mp4");
            string ArchivoThumb = Path.Combine(raiz, Item.IDVersion + "_thumb.jpg");

            //Limpiamos lo que encontramos sobrante
            if (Directory.Exists(rutaOutput))
                Directory.Delete(rutaOutput, true);

            if (File.Exists(ArchivoMP4Destino))
                File.Delete(ArchivoMP4Destino);

            if (File.Exists(pHashesFile))
                File.Delete(pHashesFile);

            if (File.Exists(HashesColorFile))
                File.Delete(HashesColorFile);

            if (File.Exists(ArchivoThumb))
                File.Delete(ArchivoThumb);

            int IDVersion = Convert.ToInt32(Item.IDVersion);
            string strError = "";

            Console.WriteLine("Paso 1: {0}", Item.URL);
            Paso_DescargarArchivo(Item.URL, ArchivoDestino, out strError);
            Console.WriteLine(strError);



            Console.WriteLine("Paso 5");
            Paso_CrearMP4(ArchivoDestino, ArchivoMP4Destino, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 5.5");
            Paso_CrearThumbnail(rutaOutput, ArchivoThumb, out strError);
            Console.WriteLine(strError);


            Console.WriteLine("Paso 8");

            Paso_UploadMP4(ArchivoMP4Destino, strPais, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 9");

            Paso_UploadThumbNail(ArchivoThumb, strPais, out strError);
            Console.WriteLine(strError);

            //Limpieza

            Console.WriteLine(ArchivoMP4Destino);
            Console.WriteLine(ArchivoThumb);
            Console.WriteLine(pHashesFile);
            Console.WriteLine(HashesColorFile);
            if (Directory.Exists(rutaOutput))
                Directory.Delete(rutaOutput, true);

            if (File.Exists(ArchivoMP4Destino))
                File.Delete(ArchivoMP4Destino);

            if (File.Exists(pHashesFile))
                File.Delete(pHashesFile);

            if (File.Exists(HashesColorFile))
                File.Delete(HashesColorFile);

            if (File.Exists(ArchivoThumb))
                File.Delete(ArchivoThumb);
        }

        /// <summary>
        /// Runs the download, frame extraction, both fingerprint steps and both database inserts
        /// for one version, with no size check and no MP4 or thumbnail. Step results are only
        /// printed, so the inserts run even when the fingerprints are incomplete. Exceptions
        /// outside the steps, such as from Convert.ToInt32 or the file deletions, reach the caller.
        /// </summary>
        public static void ProcesarHuellas_Only( clsS3Item Item, int IDPais, string strPais)
        {
            string raiz = @"/home/quasario/Videos/DescargaVersiones/";
            if (!Directory.Exists(raiz))
            {
                Directory.CreateDirectory(raiz);
            }

            string rutaOutput = Path.Combine(raiz, Item.IDVersion);

            string rutaHuellas = Path.Combine(raiz, "Huellas");
            if (!Directory.Exists(rutaHuellas))
            {
                Directory.CreateDirectory(rutaHuellas);
            }

            string ArchivoDestino = Path.Combine(raiz, Item.NombreArchivo);
            string pHashesFile = Path.Combine(rutaHuellas, Item.IDVersion + "_FP.txt");
            string HashesColorFile = Path.Combine(rutaHuellas, Item.IDVersion + "_COLOR.txt");
            string ArchivoMP4Destino = Path.Combine(raiz, Item.IDVersion + ".mp4");
            string ArchivoThumb = Path.Combine(raiz, Item.IDVersion + "_thumb.jpg");

            //Limpiamos lo que encontramos sobrante
            if (Directory.Exists(rutaOutput))
                Directory.Delete(rutaOutput, true);

            if (File.Exists(ArchivoMP4Destino))
                File.Delete(ArchivoMP4Destino);

            if (File.Exists(pHashesFile))
                File.Delete(pHashesFile);

            if (File.Exists(HashesColorFile))
                File.Delete(HashesColorFile);

            if (File.Exists(ArchivoThumb))
                File.Delete(ArchivoThumb);

            int IDVersion = Convert.ToInt32(Item.IDVersion);
            string strError = "";

            Console.WriteLine("Paso 1: {0}", Item.URL);
            Paso_DescargarArchivo(Item.URL, ArchivoDestino, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 2");
            Paso_ExtraerImagenes(ArchivoDestino, rutaOutput, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 3");

            Paso_CrearHuellasPHash(rutaOutput, pHashesFile, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 4");
            Paso_CrearHuellasColor(rutaOutput, HashesColorFile, out strError);
            Console.WriteLine(strError);


            Console.WriteLine("Paso 6");
            Paso_InsertHuellasDB(IDVersion, pHashesFile, IDPais, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 7");
            Paso_InsertHuellasColorDB(IDPais, IDVersion, HashesColorFile, out strError);
            Console.WriteLine(strError);

            Console.WriteLine(ArchivoMP4Destino);
            Console.WriteLine(ArchivoThumb);
            Console.WriteLine(pHashesFile);
            Console.WriteLine(HashesColorFile);
            if (Directory.Exists(rutaOutput))
                Directory.Delete(rutaOutput, true);

            if (File.Exists(ArchivoMP4Destino))
                File.Delete(ArchivoMP4Destino);

            if (File.Exists(pHashesFile))
                File.Delete(pHashesFile);

            if (File.Exists(HashesColorFile))
                File.Delete(HashesColorFile);

            if (File.Exists(ArchivoThumb))
                File.Delete(ArchivoThumb);
        }

        //*******************   PASOS ************************//

        private static bool Paso_DescargarArchivo(string URL, string ArchivoDestino, out string Error)
        {
            // An existing file at ArchivoDestino counts as already downloaded, whatever its
            // contents, and no request is made. Error stays "OK" on both success paths and holds
            // the exception message on failure.
            Error = "OK";
            try
            {
                if (File.Exists(ArchivoDestino))
                {
                    return true;
                }

                WebClient wc = new WebClient();
                wc.DownloadFile(URL, ArchivoDestino);
                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever ExtraerImagenes does not throw; how many frames were written is
        /// judged later by esTamanoOK and the fingerprint steps. The elapsed time it reports is
        /// discarded.
        /// </summary>
        private static bool Paso_ExtraerImagenes(string ArchivoMPG, string DirImagenes, out string Error)
        {
            Error = "OK";
            double Transcurrido = 0;
            try
            {
                clsFFMPEG.ExtraerImagenes(ArchivoMPG, DirImagenes, "img", "ffmpeg", out Transcurrido);
                return true;
            }
            catch (Exception ex)
            {

                Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Hashes every file in the folder and writes the CSV before judging the result, so the
        /// file exists even on failure. Success needs an empty error from GetpHashesParallel and
        /// exactly one hash per file: 250 files with 249 hashes returns false with "Las Huellas no
        /// estan completas".
        /// </summary>
        private static bool Paso_CrearHuellasPHash(string DirImagenes, string ArchivoHuellas, out string Error)
        {

            Error = "OK";
            try
            {
                List<clsFileHash> Hashes = clsPHash.GetpHashesParallel(DirImagenes, out Error);

                int HashesCount = Hashes.Count;
                int ImagenesCount = Directory.GetFiles(DirImagenes).Length;
                bool HashesCompletas = HashesCount == ImagenesCount;

                string FileCSV = clsHashColorOperations.ListToCSV(Hashes, (int)TiposCorte.pHash);
                File.WriteAllText(ArchivoHuellas, FileCSV);

                if (string.IsNullOrEmpty(Error))
                {
                    if (HashesCompletas)
                    {
                        Error = "OK";
                        return true;
                    }
                    else
                    {
                        Error = "Las Huellas no estan completas";
                        return false;
                    }
                }
                else
                    return false;



            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Accepts the color hashes when there are at least six per frame for all but one frame,
        /// using integer division. With 100 frames it needs Hashes.Count / 6 &gt;= 99: 594 hashes
        /// pass, while 593 gives 98 and fails. An empty folder gives 0 &gt;= -1, which passes. The
        /// CSV is written either way, and on success Error keeps whatever GetHashesFromDir set.
        /// </summary>
        private static bool Paso_CrearHuellasColor(string DirImagenes, string ArchivoHuellasColor, out string Error)
        {
            Error = "OK";

            try
            {
                int CantidadImagenes = Directory.GetFiles(DirImagenes).Length;
                List<clsHashColor> Hashes = clsHashColorOperations.GetHashesFromDir(DirImagenes, out Error);
                bool HashesCompletas = ((Hashes.Count / 6) >= (CantidadImagenes - 1));
                string FileCSV = clsHashColorOperations.ListToCSV(Hashes);
                File.WriteAllText(ArchivoHuellasColor, FileCSV);

                if (!HashesCompletas)
                {
                    Error = "Las Huellas no estan completas";
                }

                return HashesCompletas;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Success is judged only by the output file existing afterwards, which is meaningful
        /// because callers delete any earlier MP4 first. The 2 and 22 are passed through to
        /// ConvertirArchivoMP4 unchanged.
        /// </summary>
        private static bool Paso_CrearMP4(string ArchivoMPG, string ArchivoMP4, out string Error)
        {
            Error = "OK";
            Double Transcurrido = 0;
            try
            {
                clsFFMPEG.ConvertirArchivoMP4(ArchivoMPG, ArchivoMP4, "ffmpeg", out Transcurrido, 2, 22);
                if (File.Exists(ArchivoMP4))
                {
                    return true;
                }
                else
                {
                    Error = "ERROR";
                    return false;
                }

            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies one extracted frame as the thumbnail, overwriting any existing one: index 30 when
        /// there are more than 30 files, otherwise the last file. With 12 files it copies index 11;
        /// with 31 it copies index 30. Files come in Directory.GetFiles order, which is not
        /// guaranteed to be sorted. An empty or missing folder throws, and the method returns false
        /// with that message.
        /// </summary>
        private static bool Paso_CrearThumbnail(string DirImagenes, string ArchivoThumb, out string Error)
        {
            try
            {
                Error = "OK";
                string[] Imagenes = Directory.GetFiles(DirImagenes);
                int ThumbNo = 30;
                if (Imagenes.Length <= ThumbNo)
                {
                    ThumbNo = Imagenes.Length - 1;
                }
                File.Copy(Imagenes[ThumbNo], ArchivoThumb, true);

                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever InsertHuellasVersion4 does not throw. The text it returns becomes
        /// Error, so callers must read Error to learn the database result.
        /// </summary>
        private static bool Paso_InsertHuellasDB(int IDVersion, string ArchivoHuellas, int IDPais, out string Error)
        {
            Error = "OK";
            double Tiempo = 0;
            try
            {
                Error = DAL_Datos.InsertHuellasVersion4(IDPais, IDVersion, ArchivoHuellas, out Tiempo);
                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sends the color CSV through the same InsertHuellasVersion4 call used for the pHash file,
        /// with the same rule: true unless it throws.
        /// </summary>
        private static bool Paso_InsertHuellasColorDB(int IDPais, int IDVersion, string ArchivoHuellasColor, out string Error)
        {
            Error = "OK";
            double Tiempo = 0;

            try
            {
                Error = DAL_Datos.InsertHuellasVersion4(IDPais, IDVersion, ArchivoHuellasColor, out Tiempo);
                return true;

            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Uploads into the videoteca folder for the given country. Error holds the text UploadFile
        /// returns, and the result is true unless the call throws.
        /// </summary>
        private static bool Paso_UploadMP4(string ArchivoMP4, string Pais, out string Error)
        {
            double Tiempo = 0;
            Error = "";
            try
            {

                Error = clsAWSS3.UploadFile(ArchivoMP4, "videoteca.example", "videoteca/" + Pais, out Tiempo);

                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Same upload as Paso_UploadMP4, applied to the thumbnail and sent to the same country
        /// folder.
        /// </summary>
        private static bool Paso_UploadThumbNail(string ArchivoThumb, string Pais, out string Error)
        {
            double Tiempo = 0;
            Error = "";
            try
            {

                Error = clsAWSS3.UploadFile(ArchivoThumb, "videoteca.example", "videoteca/" + Pais, out Tiempo);

                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Hourly callback that refreshes the MPG counts only when the local hour is 12, 19 or 23.
        /// With an hourly period each of those hours gets one tick; ticks in any other hour do
        /// nothing.
        /// </summary>
        private static void ProcesarStatusS3(Object state)
        {

            if (DateTime.Now.Hour == 12 || DateTime.Now.Hour == 19 || DateTime.Now.Hour == 23)
            {
                StatusPaisS3(502, "gt");
                StatusPaisS3(503, "es");
                StatusPaisS3(504, "hn");
                StatusPaisS3(505, "ni");
                StatusPaisS3(506, "cr");
            }


        }

        /// <summary>
        /// Counts the MPG objects in one country's cloud listing, stores the count with type "MPG"
        /// through InsertStatusFileS3, and logs the database reply. Errors are logged and
        /// swallowed, so callers can loop over countries without a try block.
        /// </summary>
        private static void StatusPaisS3(int IDPais, string strPais)
        {
            try
            {
                List<clsS3Item> liVersiones = clsS3Item.GetFilesOnCloud(strPais);
                List<clsS3Item> liVersionesMPG = liVersiones.Where(o => (o.Extension == ".mpg" || o.Extension == ".MPG")).ToList();
                string Result = DAL_Datos.InsertStatusFileS3(IDPais, "MPG", liVersionesMPG.Count(), 0);
                WriteToLog("Actualizacion de status MPG: " + Result);
            }
            catch (Exception ex)
            {
                WriteToLog("error actualizando el status: " + ex.Message);
            }
        }

        /// <summary>
        /// Despite the name, returns MPGs that lack only an MP4 with the same IDVersion.
        /// </summary>
        public static List<clsS3Item> VersionesQueNoEstanNiEnMP4NiHuellas(int IDPais, string strPais)
        {
            Console.WriteLine("Recopilando lista de archivos del server...");
            List<clsS3Item> S3Archivos = clsS3Item.GetFilesOnCloud(strPais);
            List<clsS3Item> S3VersionesListaMPG = S3Archivos.Where(o => (o.Extension == ".mpg" || o.Extension == ".MPG")).ToList();
            List<clsS3Item> S3VersionesListaMP4 = S3Archivos.Where(o => (o.Extension == ".mp4")).ToList();
            List<clsS3Item> MiResponse = new List<clsS3Item>();

            foreach (var item in S3VersionesListaMPG)
            {
                // An MP4 matches on IDVersion alone, whatever its file name.
                var MP4Existente = S3VersionesListaMP4.Where(o => o.IDVersion == item.IDVersion).FirstOrDefault();
                if (MP4Existente == null)
                {
                    MiResponse.Add(item);
                }
            }
            return MiResponse;
        }

        /// <summary>
        /// Lists the MPGs whose IDVersion is absent from get_IDVersionesOnS3 and sets each one's
        /// download URL. FirstOrDefault yields 0 when no ID matches, so an IDVersion of 0 always
        /// counts as lacking fingerprints. Convert.ToInt64 throws for a non-numeric IDVersion,
        /// which ends the call.
        /// </summary>
        public static List<clsS3Item> VersionesQueNoTienenHuellas(int IDPais, string strPais)
        {
            Console.WriteLine("Recopilando datos de archivos MPG que no tienen huellas...");
            List<clsS3Item> S3Archivos = clsS3Item.GetFilesOnCloud(strPais);
            List<clsS3Item> S3VersionesListaMPG = S3Archivos.Where(o => (o.Extension == ".mpg" || o.Extension == ".MPG")).ToList();
            List<long> S3VersionesListaHuellasIDVersion = clsS3Item.get_IDVersionesOnS3(IDPais);

            List<clsS3Item> MiResponse = new List<clsS3Item>();

            foreach (var item in S3VersionesListaMPG)
            {
                var IDConHuellas = S3VersionesListaHuellasIDVersion.Where(o => o == Convert.ToInt64(item.IDVersion)).FirstOrDefault();
                if (IDConHuellas == default(long))
                {
                    MiResponse.Add(item);
                    item.URL = "http://videoteca.example/videoteca/" + strPais + "/" + item.NombreArchivo;
                }
            }
            return MiResponse;
        }

        /// <summary>
        /// Supplies the second work list of ProcesarPendientes.
        /// </summary>
        public static List<clsS3Item> VersionesQueNoTienenHuellasCompletas(int IDPais, string strPais)
        {
            return clsS3Item.get_IDVersionesOnS3_Incomplete(IDPais, strPais);
        }

        /// <summary>
        /// Works in two passes per country. First, MPGs whose IDVersion has no fingerprints are
        /// processed, up to 100, and any that reports an error has its MPG moved under
        /// /trash/mpgs/. Second, every version reported with incomplete fingerprints is
        /// reprocessed, with no cap and no move. Errors from both passes go into one email. There
        /// is no try block, so a listing or move failure stops the method and reaches the caller.
        /// </summary>
        public static void ProcesarPendientes(int IDPais, string strPais)
        {
            UpdateStatus("Procesando Pendientes", "407001", NombreDePrograma, IDPais, 0, "ProcesarPendientes", 0, DateTime.Now.ToUniversalTime(), 701, 0);
            Stopwatch ZW = new Stopwatch();
            ZW.Start();
            Console.WriteLine("Recopilando datos para procesar pendientes para " + strPais);
            List<clsS3Item> S3Archivos = clsS3Item.GetFilesOnCloud(strPais);
            List<clsS3Item> S3VersionesListaMPG = S3Archivos.Where(o => (o.Extension == ".mpg" || o.Extension == ".MPG")).ToList();
            List<long> S3VersionesListaHuellasIDVersion = clsS3Item.get_IDVersionesOnS3(IDPais);

            List<clsS3Item> MiResponse = new List<clsS3Item>();

            foreach (var item in S3VersionesListaMPG)
            {
                // The same selection as VersionesQueNoTienenHuellas, including its rule that a
                // match of 0 reads as no match.
                var IDConHuellas = S3VersionesListaHuellasIDVersion.Where(o => o == Convert.ToInt64(item.IDVersion)).FirstOrDefault();
                if (IDConHuellas == default(long))
                {
                    MiResponse.Add(item);
                    item.URL = "http://videoteca.example/videoteca/" + strPais + "/" + item.NombreArchivo;
                }
            }

            Console.WriteLine("Tenemos {0} versiones que procesar", MiResponse.Count);
            List<string> ListadoErrores = new List<string>();
            string MiError = "";

           
                // As in ProcesarPais, the cap of 100 applies at any count, and this note is logged
                // only above 200.
                if (MiResponse.Count > 200)
                {
                    WriteToLog("Hay demasiados pendientes, solo haremos los primeros 100");
                }

                // ProcesarItem reassigns MiError on every call, so it reflects only the current
                // item.
                foreach (clsS3Item item in MiResponse.Take(100))
                {
                    Console.WriteLine("Procesando IDVersion {0}", item.IDVersion);

                    ProcesarItem(item, IDPais, strPais, out MiError);

                    //Si no procesa el MPG enviar a otra carpeta
                    if (!string.IsNullOrEmpty(MiError))
                    {
                        ListadoErrores.Add(MiError);
                        double Tiempo = 0;

                        // The target keeps the file name under the trash path. The move uses
                        // item.Key as its source, so the object is identified by its listing key,
                        // not by the URL.
                        string sTargetD = "/trash/mpgs/" + item.NombreArchivo;
                        clsAWSS3.MoveFile(item.Key,"videoteca.example", sTargetD, out Tiempo);

                    }
                }

                Console.WriteLine("Versiones con MPG pendientes procesadas");

                //Version con huellas incompletas
                List<clsS3Item> MiResponse2 = VersionesQueNoTienenHuellasCompletas(IDPais, strPais);

                Console.WriteLine("Tenemos {0} versiones que procesar que no tienen huellas completas", MiResponse2.Count);
                
                // No cap and no trash move here: every version in the list is reprocessed, and
                // failures are only collected for the email.
                foreach (clsS3Item item in MiResponse2)
                {
                    // ProcesarItem downloads from Item.URL, so the URL is built here from the
                    // country code and the file name.
                    item.URL = "http://videoteca.example/videoteca/" + strPais + "/" + item.NombreArchivo;
                    ProcesarItem(item, IDPais, strPais, out MiError);
                    if (!string.IsNullOrEmpty(MiError)) 
                    {
                        ListadoErrores.Add(MiError);
                    }
                }
            

            //ACA DEBEMOS HACER EL RESUMEN DE LOS EMAILS
            if (ListadoErrores.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string Error in ListadoErrores)
                {
                    sb.AppendLine(Error);
                }
                SendEmail(sb.ToString(), "Resumen de Errores en la digitalizacion de versiones", IDPais);
            }

            // The closing report reuses the text "Procesando Pendientes" and differs from the
            // opening one only by code 702 and the elapsed minutes.
            UpdateStatus("Procesando Pendientes", "407001", NombreDePrograma, IDPais, 0, "ProcesarPendientes", ZW.Elapsed.TotalMinutes, DateTime.Now.ToUniversalTime(), 702, 0);
        }

        /// <summary>
        /// Per-version pipeline that always builds and stores fingerprints, and also converts,
        /// picks a thumbnail and uploads when ProcesarMP4 is true. It has no size check, does not
        /// look at any step's result, and reports code 704 in every case. A missing NombreArchivo
        /// falls back to IDVersion plus ".mpg", for example 1234.mpg.
        /// </summary>
        private static void ProcesarItemP_old(clsS3Item Item, int IDPais, string strPais, bool ProcesarMP4)
        {
            Console.WriteLine("Procesaremos la version " + Item.IDVersion + " para las huellas. MP4=" + ProcesarMP4.ToString());
            string raiz = @"/home/quasario/Videos/DescargaVersiones/";
            if (!Directory.Exists(raiz))
            {
                Directory.CreateDirectory(raiz);
            }

            string rutaOutput = Path.Combine(raiz, Item.IDVersion);

            string rutaHuellas = Path.Combine(raiz, "Huellas");
            if (!Directory.Exists(rutaHuellas))
            {
                Directory.CreateDirectory(rutaHuellas);
            }

            if (string.IsNullOrEmpty(Item.NombreArchivo))
            {
                Item.NombreArchivo = Item.IDVersion + ".mpg";
            }

            string ArchivoDestino = Path.Combine(raiz, Item.NombreArchivo);
            string pHashesFile = Path.Combine(rutaHuellas, Item.IDVersion + "_FP.txt");
            string HashesColorFile = Path.Combine(rutaHuellas, Item.IDVersion + "_COLOR.txt");
            string ArchivoMP4Destino = Path.Combine(raiz, Item.IDVersion + ".mp4");
            string ArchivoThumb = Path.Combine(raiz, Item.IDVersion + "_thumb.jpg");

            //Limpiamos lo que encontramos sobrante
            if (Directory.Exists(rutaOutput))
                Directory.Delete(rutaOutput, true);

            if (File.Exists(ArchivoMP4Destino))
                File.Delete(ArchivoMP4Destino);

            if (File.Exists(pHashesFile))
                File.Delete(pHashesFile);

            if (File.Exists(HashesColorFile))
                File.Delete(HashesColorFile);

            if (File.Exists(ArchivoThumb))
                File.Delete(ArchivoThumb);

            int IDVersion = Convert.ToInt32(Item.IDVersion);
            string strError = "";

            Console.WriteLine("Paso 1: {0}", Item.URL);
            Paso_DescargarArchivo(Item.URL, ArchivoDestino, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 2");
            Paso_ExtraerImagenes(ArchivoDestino, rutaOutput, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 3");

            Paso_CrearHuellasPHash(rutaOutput, pHashesFile, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 4");
            Paso_CrearHuellasColor(rutaOutput, HashesColorFile, out strError);
            Console.WriteLine(strError);


            Console.WriteLine("Paso 6");
            Paso_InsertHuellasDB(IDVersion, pHashesFile, IDPais, out strError);
            Console.WriteLine(strError);

            Console.WriteLine("Paso 7");
            Paso_InsertHuellasColorDB(IDPais, IDVersion, HashesColorFile, out strError);
            Console.WriteLine(strError);
            if (ProcesarMP4)
            {
                Console.WriteLine("Paso 5");
                Paso_CrearMP4(ArchivoDestino, ArchivoMP4Destino, out strError);
                Console.WriteLine(strError);

                Console.WriteLine("Paso 5.5");
                Paso_CrearThumbnail(rutaOutput, ArchivoThumb, out strError);
                Console.WriteLine(strError);

                Console.WriteLine("Paso 8");

                Paso_UploadMP4(ArchivoMP4Destino, strPais, out strError);
                Console.WriteLine(strError);

                Console.WriteLine("Paso 9");

                Paso_UploadThumbNail(ArchivoThumb, strPais, out strError);
                Console.WriteLine(strError);
            }
            //Para dar soporte al proceso de mejoramiento de las huellas.
            UpdateStatus("Procesada las huellas de  la version " + IDVersion, "407001", NombreDePrograma, IDPais, 0, "ProcesarItempP", 0, DateTime.Now.ToUniversalTime(), 704, IDVersion);

            //Limpieza

            Console.WriteLine(ArchivoMP4Destino);
            Console.WriteLine(ArchivoThumb);
            Console.WriteLine(pHashesFile);
            Console.WriteLine(HashesColorFile);
            if (Directory.Exists(rutaOutput))
                Directory.Delete(rutaOutput, true);

            if (File.Exists(ArchivoMP4Destino))
                File.Delete(ArchivoMP4Destino);

            if (File.Exists(pHashesFile))
                File.Delete(pHashesFile);

            if (File.Exists(HashesColorFile))
                File.Delete(HashesColorFile);

            if (File.Exists(ArchivoThumb))
                File.Delete(ArchivoThumb);
        }      
        //****************************************************** OTRAS COSAS **************************************************************

        private static int GetIDPais(string Pais, out string PaisGrande)
        {
            // Maps a two-letter code, case-insensitively, to its numeric country ID and upper-case
            // name: "hn" gives 504 and HONDURAS. Any other code returns 0 with an empty name, and
            // a null code throws from ToUpper.
            PaisGrande = "";
            int MiRetorno = 0;
            switch (Pais.ToUpper())
            {
                case "GT":
                    PaisGrande = "GUATEMALA";
                    MiRetorno = 502;
                    break;
                case "ES":
                    PaisGrande = "EL SALVADOR";
                    MiRetorno = 503;
                    break;
                case "HN":
                    PaisGrande = "HONDURAS";
                    MiRetorno = 504;
                    break;
                case "NI":
                    PaisGrande = "NICARAGUA";
                    MiRetorno = 505;
                    break;
                case "CR":
                    PaisGrande = "COSTA RICA";
                    MiRetorno = 506;
                    break;
            }
            return MiRetorno;

        }

        /// <summary>
        /// Checks only the first file the directory returns, and accepts it when its height is
        /// exactly 480 pixels, whatever the width. An empty directory returns false with Tamano
        /// 0x0.
        /// </summary>
        private static bool esTamanoOK(string DirectorioImagenes, out Tuple<int, int> Tamano)
        {
            // With no frames the size is reported as 0x0.
            Tamano = Tuple.Create(0, 0);
            // Directory.GetFiles returns files in no guaranteed order, so which frame gets
            // measured is not fixed.
            string[] Archivos = Directory.GetFiles(DirectorioImagenes);
            if (Archivos.Length > 0)
            {
                Tamano = clsOperacionesImagenes.get_Size(Archivos[0]);

                if (Tamano.Item2 == 480)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Prefixes the local time and appends the message to ArchivoLog, then echoes it. The text
        /// already ends in a newline, so the console shows a blank line after it. Append failures
        /// are printed and swallowed, so logging never stops processing.
        /// </summary>
        public static void WriteToLog(string Message)
        {
            try
            {
                Message = DateTime.Now.ToString() + ": " + Message + "\n";
                File.AppendAllText(ArchivoLog, Message);

                Console.WriteLine(Message);
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error anadiendo el log: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports one event to the status web endpoint as a GET request. It returns the response
        /// body, or the exception message when anything inside fails, and never throws. The query
        /// sends Sesion in the IDCanal field and IDVersion as IDRegistro. FechaHoraArchivo is
        /// formatted with the current culture.
        /// </summary>
        public static string UpdateStatus(string Mensaje, string IDComputadora, string NombrePrograma, int IDPais, int IDCanal, string Metodo, double Tiempo, DateTime FechaHoraArchivo, int Codigo, int IDVersion)
        {
            string Response = "";
            try
            {
                string Url = "http://health.example/UpdateStatus/ReportToLog";
                // Text values are URL-encoded. Tiempo is sent as a whole number:
                // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                var fullUrl = string.Format("{0}?Mensaje={1}&IDComputadora={2}&NombrePrograma={3}&IDPais={4}&IDCanal={5}&Metodo={6}&Tiempo={7}&FechaHoraArchivo={8}&Codigo={9}&IDRegistro={10}",
                    Url,
                    Uri.EscapeDataString(Mensaje),
                    Uri.EscapeDataString(IDComputadora),
                    Uri.EscapeDataString(NombrePrograma),
                    IDPais,
                    Sesion,
                    Uri.EscapeDataString(Metodo),
                    Convert.ToInt32(Tiempo),
                    Uri.EscapeDataString(FechaHoraArchivo.ToString()),
                    Codigo,
                    IDVersion);

                // Each report uses its own WebClient, which is disposed after the single request.
                using (WebClient wc = new WebClient())
                {
                    Response = wc.DownloadString(fullUrl);
                }
            }
            catch (Exception e)
            {
                Response = e.Message;
                Console.WriteLine("Error en el reporte de status:" + e.Message);
            }
            return Response;
        }

        /// <summary>
        /// Sends the same message twice: first to the general supervisor, whose result is
        /// discarded, then to the country's address, whose result is returned. An IDPais outside
        /// 502 to 506 leaves the country address empty, and whatever that send raises comes back as
        /// an error string.
        /// </summary>
        public static string SendEmail(string Mensaje, string Asunto, int IDPais)
        {
            string email = "";
            switch (IDPais)
            {
                case 502:
                    email = "supervisor.gt@example.com";
                    break;
                case 503:
                    email = "supervisor.es@example.com";
                    break;
                case 504:
                    email = "supervisor.hn@example.com";
                    break;
                case 505:
                    email = "supervisor.ni@example.com";
                    break;
                case 506:
                    email = "supervisor.cr@example.com";
                    break;
            }
            //Copia para el supervisor general
           EnviarAnyMail("supervisor.general@example.com", Asunto, Mensaje);
            
            return EnviarAnyMail(email, Asunto, Mensaje);
        }

        /// <summary>
        /// Sends plain-text mail through an SMTP server on port 587 with TLS enabled, logging in as
        /// the sender. It returns "OK" or "Error con" followed by the destination and the message.
        /// Both catches produce the same format, so callers can tell success only by comparing the
        /// result with "OK".
        /// </summary>
        public static string EnviarAnyMail(string destino, string Asunto, string mensaje, string Origen = "notificaciones@example.com", string pass = "<SMTP_PASSWORD>")
        {
            try
            {
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient("smtp.gmail.com", 587);
                smtp.EnableSsl = true;
                System.Net.NetworkCredential nc = new System.Net.NetworkCredential(Origen, pass);
                smtp.Credentials = nc;
                smtp.Send(Origen, destino, Asunto, mensaje);
                return "OK";

            }
            catch (System.Net.Mail.SmtpException se)
            {
                return "Error con " + destino + " " + se.Message;
            }
            catch (Exception ex)
            {
                return "Error con " + destino + " " + ex.Message;

            }
        }

    }
}
