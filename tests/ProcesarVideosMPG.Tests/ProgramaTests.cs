/*
 * End-to-end tests of the ProcesarVideosMPG executable. The CorridaMain fixture clears buckets,
 * tables and local files, uploads a video set per country and runs the program twice, keeping both
 * console outputs. ProgramaTests then checks those outputs plus the log file, S3 listings, written
 * mail files, status counts and health reports. IClassFixture builds the fixture once, so every
 * test inspects the same two runs.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ProcesarVideosMPG.Tests
{
    /// <summary>
    /// Corre ProcesarVideosMPG.exe dos veces, con la entrada cerrada, contra los stand-ins.
    /// </summary>
    public class CorridaMain
    {
        /// <summary>
        /// Folder where the run leaves its mail files and health.log.
        /// </summary>
        public const string Datos = "/var/lib/pvmpg-stubs/";
        /// <summary>
        /// Deleted before the runs so the log holds only their entries.
        /// </summary>
        public const string ArchivoLog = "/home/quasario/Documents/logQUASARIO_Versiones2.txt";
        public readonly string Salida, SegundaSalida;

        /// <summary>
        /// Two seconds of test pattern at 30 fps in the given size, copied to S3.
        /// </summary>
        static void Mpg(string dir, string nombre, string tamano, string destino)
        {
            string archivo = Path.Combine(dir, nombre);
            Util.Ffmpeg("-f lavfi -i testsrc2=s=" + tamano + ":r=30:d=2 " + archivo);
            Util.Aws("s3 cp " + archivo + " s3://" + destino);
        }

        static string Correr() => Util.Ejecutar("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProcesarVideosMPG.exe"), "");

        public CorridaMain()
        {
            // Clears every country prefix the run reads, the trash and all version fingerprints.
            foreach (string p in new[] { "hn", "gt", "es", "cr", "ni" })
                Util.Aws("s3 rm --recursive s3://videoteca.example/videoteca/" + p + "/");
            Util.Aws("s3 rm --recursive s3://videoteca.example/trash/");
            Util.Aws("s3 rm --recursive s3://sarv/huellas_versiones/");
            Util.Escalar("Delete From tbl_detalleversiones4 Where IDVersion In (1001,2002,3003,4004); Delete From tbl_Log_StatusS3 Where IDPais Between 502 And 506");
            if (Directory.Exists(Datos + "correos")) Directory.Delete(Datos + "correos/", true);
            Directory.CreateDirectory(Datos + "correos");
            File.WriteAllText(Datos + "health.log", "");
            if (Directory.Exists("/home/quasario/Videos/DescargaVersiones")) Directory.Delete("/home/quasario/Videos/DescargaVersiones", true);
            File.Delete(ArchivoLog);

            string dir = Util.Carpeta("main");
            // 1001 is a normal video, 2002 has the wrong size, 3003 and 4004 get prepared
            // fingerprints, and 2005 below is not a video at all.
            Mpg(dir, "1001.mpg", "720x480", "videoteca.example/videoteca/hn/");
            Mpg(dir, "2002.mpg", "640x360", "videoteca.example/videoteca/gt/");
            Mpg(dir, "3003.mpg", "720x480", "videoteca.example/videoteca/cr/");
            Mpg(dir, "4004.mpg", "720x480", "videoteca.example/videoteca/es/");
            File.WriteAllText(Path.Combine(dir, "2005.mpg"), "no es un video");
            Util.Aws("s3 cp " + Path.Combine(dir, "2005.mpg") + " s3://videoteca.example/videoteca/gt/");
            // 3003 gets all seven quadrant files, so only its .mp4 is missing. 4004 gets only
            // quadrant 99, so it counts as incomplete.
            foreach (string c in new[] { "0", "1", "2", "3", "4", "5", "99" })
            {
                File.WriteAllText(Path.Combine(dir, "3003_" + c + ".txt"), "1," + c + ",1,0,0,0;");
                Util.Aws("s3 cp " + Path.Combine(dir, "3003_" + c + ".txt") + " s3://sarv/huellas_versiones/506/");
            }
            File.WriteAllText(Path.Combine(dir, "4004_99.txt"), "1,99,1,0,0,0;");
            Util.Aws("s3 cp " + Path.Combine(dir, "4004_99.txt") + " s3://sarv/huellas_versiones/503/");

            // The second run shows that finished work is not repeated.
            Salida = Correr();
            SegundaSalida = Correr();
        }
    }

    public class ProgramaTests : IClassFixture<CorridaMain>
    {
        readonly CorridaMain corrida;
        public ProgramaTests(CorridaMain c) { corrida = c; }

        /// <summary>
        /// Quadrants 0 to 5 plus 99, seven file names.
        /// </summary>
        static string[] Cuadrantes(string prefijo) =>
            new[] { "0", "1", "2", "3", "4", "5", "99" }.Select(c => prefijo + "_" + c + ".txt").ToArray();

        [Fact]
        public void Inicio_EscribeElLog()
        {
            Assert.StartsWith("ProcesadorVideosMPG_V3.0", corrida.Salida);
            string log = File.ReadAllText(CorridaMain.ArchivoLog);
            Assert.Contains("Procesando hn", log);
            Assert.Contains("Actualizacion de status MPG: OK", log);
            Assert.DoesNotContain("Error anadiendo el log", corrida.Salida);
        }

        [Fact]
        public void Pendientes_HuellasMP4YThumbnail()
        {
            string sarv = Util.S3Lista("sarv/huellas_versiones/");
            Assert.All(Cuadrantes("huellas_versiones/504/1001"), a => Assert.Contains(a, sarv));
            // Two seconds at 30 fps is 60 frames; 59 allows one frame less.
            Assert.Equal(7, Util.Cuenta("Select Count(*) From tbl_detalleversiones4 Where IDVersion=1001 and IDPais=504 and NumHuellas>=59"));
            string hn = Util.S3Lista("videoteca.example/videoteca/hn/");
            Assert.Contains("videoteca/hn/1001.mp4", hn);
            Assert.Contains("videoteca/hn/1001_thumb.jpg", hn);
            // Solo tenia la huella 99: la pasada de huellas incompletas la completa
            Assert.All(Cuadrantes("huellas_versiones/503/4004"), a => Assert.Contains(a, sarv));
            Assert.Contains("Procesando IDVersion 1001", corrida.Salida);
            Assert.DoesNotContain("Procesando IDVersion", corrida.SegundaSalida);
        }

        [Fact]
        public void PasadaMP4_ProcesaLaQueNoTieneMP4()
        {
            Assert.Contains("videoteca/cr/3003.mp4", Util.S3Lista("videoteca.example/videoteca/cr/"));
            Assert.Contains("Debemos procesar http://videoteca.example/videoteca/cr/3003.mpg", corrida.Salida);
        }

        [Fact]
        public void ErrorDeTamano_MueveALaBasuraYEnviaCorreos()
        {
            string basura = Util.S3Lista("videoteca.example/trash/");
            // Both the wrongly sized video and the non-video go to the trash, leaving no .mpg in
            // that country.
            Assert.Contains("trash/mpgs/2002.mpg", basura);
            // Sin cuadros (no es un video) tambien es un error
            Assert.Contains("trash/mpgs/2005.mpg", basura);
            Assert.DoesNotContain(".mpg", Util.S3Lista("videoteca.example/videoteca/gt/"));
            var correos = Directory.GetFiles(CorridaMain.Datos + "correos").Select(File.ReadAllText).ToList();
            // One mail to the country supervisor and one to the general supervisor, each listing
            // both errors.
            Assert.Equal(2, correos.Count);
            foreach (string para in new[] { "supervisor.gt@example.com", "supervisor.general@example.com" })
            {
                string correo = correos.Single(o => o.Contains("Para: " + para + "\n"));
                Assert.Contains("Asunto: Resumen de Errores en la digitalizacion de versiones", correo);
                Assert.Contains("version 2002, el tamano no es el correcto: 640x360", correo);
                Assert.Contains("version 2005, el tamano no es el correcto", correo);
            }
        }

        [Fact]
        public void Estado_ConteosYReportes()
        {
            // 502's videos were all moved to the trash, so its count is 0; 505 received no
            // uploads.
            foreach (var p in new[] { Tuple.Create(502, 0), Tuple.Create(503, 1), Tuple.Create(504, 1), Tuple.Create(505, 0), Tuple.Create(506, 1) })
                Assert.Equal(p.Item2, Util.Cuenta("Select NumeroArchivos From tbl_Log_StatusS3 Where Tipo='MPG' and IDPais=" + p.Item1 + " Limit 1"));

            string[] reportes = File.ReadAllLines(CorridaMain.Datos + "health.log");
            foreach (string codigo in new[] { "700", "701", "702", "703", "704", "-703", "705" })
                Assert.Contains(reportes, r => r.Contains("&Codigo=" + codigo + "&"));
            // For the size error in 502, the version number 2002 is reported in the IDRegistro
            // field.
            Assert.Contains(reportes, r => r.Contains("IDPais=502&") && r.Contains("Codigo=-703&") && r.EndsWith("IDRegistro=2002"));
        }
    }
}
