/*
 * Tests the cloud helpers against S3. They cover listing version videos per country code, finding
 * which versions have fingerprint files and which are incomplete, upload, download and move with
 * clsAWSS3, and the version-4 and programming-4 fingerprint uploads that also record counts in the
 * database. Each test clears its prefixes with the AWS CLI through Util.Aws before uploading the
 * files it checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using libHashingMono;
using Xunit;

namespace ProcesarVideosMPG.Tests
{
    // Pais 507 (pa): el programa no lo procesa, asi que estas pruebas no se cruzan con la corrida de Main.
    public class NubeTests
    {
        /// <summary>
        /// Each uploaded file contains its own name and keeps that name under the destination
        /// prefix.
        /// </summary>
        static void Subir(string nombre, string destino)
        {
            string archivo = Path.Combine(Util.Carpeta("subir"), nombre);
            File.WriteAllText(archivo, nombre);
            Util.Aws("s3 cp " + archivo + " s3://" + destino + nombre);
        }

        [Fact]
        public void S3Item_ListadosYHuellas()
        {
            // Clears both prefixes so the listings see only this test's files.
            Util.Aws("s3 rm --recursive s3://videoteca.example/videoteca/pa/");
            Util.Aws("s3 rm --recursive s3://sarv/huellas_versiones/507/");
            foreach (string nombre in new[] { "5001.mpg", "5001.mp4", "5002.mpg", "abc.mpg", "5001_thumb.jpg", "LEEME" })
                Subir(nombre, "videoteca.example/videoteca/pa/");
            foreach (string c in new[] { "0", "1", "2", "3", "4", "5", "99" })
                Subir("5001_" + c + ".txt", "sarv/huellas_versiones/507/");
            Subir("5002_99.txt", "sarv/huellas_versiones/507/");

            var items = ProcesarVideosMPG.clsS3Item.GetFilesOnCloud("pa");
            // Only numeric IDs with .mpg or .mp4 are listed; the non-numeric name, the thumbnail
            // and the extensionless file are skipped.
            Assert.Equal(new[] { "5001.mp4", "5001.mpg", "5002.mpg" }, items.Select(o => o.NombreArchivo).OrderBy(o => o));
            Assert.Equal("videoteca/pa/5002.mpg", items.Single(o => o.IDVersion == "5002").Key);
            Assert.Equal(".mp4", items.Single(o => o.NombreArchivo == "5001.mp4").Extension);

            string archivo = Path.Combine(Util.Carpeta("listado"), "lista.json");
            // The raw listing is also written to the file, and abc.mpg still appears there. Only
            // version 5001, the one with an .mp4, is returned.
            var mp4 = ProcesarVideosMPG.clsS3Item.GetFilesOnCloud("pa", ref archivo);
            Assert.Equal("5001", mp4.Single().IDVersion);
            Assert.Contains("abc.mpg", File.ReadAllText(archivo));

            // An ID counts once it has any fingerprint file, so 5002 appears with only _99.
            Assert.Equal(new long[] { 5001, 5002 }, ProcesarVideosMPG.clsS3Item.get_IDVersionesOnS3(507).OrderBy(o => o));
            // 5002 lacks quadrants 0 to 5, so it is incomplete and is returned by its .mpg; 5001
            // has all seven files.
            var incompletas = ProcesarVideosMPG.clsS3Item.get_IDVersionesOnS3_Incomplete(507, "pa");
            Assert.Equal("5002.mpg", incompletas.Single().NombreArchivo);
        }

        [Fact]
        public void AWSS3_SubirBajarMover()
        {
            string dir = Util.Carpeta("aws");
            string archivo = Path.Combine(dir, "dato.txt");
            File.WriteAllText(archivo, "contenido");
            Util.Aws("s3 rm --recursive s3://sarv/pruebas/");
            double t;
            // The key is the folder plus the file name.
            Assert.Equal("OK", clsAWSS3.UploadFile(archivo, "sarv", "pruebas/s3", out t));
            Assert.Contains("pruebas/s3/dato.txt", Util.S3Lista("sarv/pruebas/"));

            string bajado = Path.Combine(dir, "bajado.txt");
            Assert.Equal(bajado, clsAWSS3.DownloadFile("pruebas/s3/dato.txt", "sarv", bajado, out t));
            Assert.Equal("contenido", File.ReadAllText(bajado));

            // The returned key starts with a slash, and the original key is gone afterwards.
            Assert.Equal("/pruebas/movido/dato.txt", clsAWSS3.MoveFile("pruebas/s3/dato.txt", "sarv", "pruebas/movido/dato.txt", out t));
            string lista = Util.S3Lista("sarv/pruebas/");
            Assert.Contains("pruebas/movido/dato.txt", lista);
            Assert.DoesNotContain("pruebas/s3/dato.txt", lista);
        }

        [Fact]
        public void HuellasVersion4YProgramacion4_SubenArchivosYCuentan()
        {
            // 4 frames times quadrants 0, 3 and 99 gives 12 hashes, with Hash = frame.
            var huellas = new List<clsHashColor>();
            for (int frame = 1; frame <= 4; frame++)
                foreach (int c in new[] { 0, 3, 99 })
                    huellas.Add(new clsHashColor { IDFrame = frame, ID = c, Hash = (ulong)frame });
            string archivo = Path.Combine(Util.Carpeta("huellas4"), "5003_COLOR.txt");
            File.WriteAllText(archivo, clsHashColorOperations.ListToCSV(huellas));
            Util.Aws("s3 rm --recursive s3://sarv/huellas_versiones/507/");

            double t;
            // One file and one row per quadrant present, with NumHuellas = 4 frames; repeating the
            // call still leaves 3 rows.
            Assert.Equal("OK", DAL_Datos.InsertHuellasVersion4(507, 5003, archivo, out t));
            Assert.Equal("OK", Util.ConComa(() => DAL_Datos.InsertHuellasVersion4(507, 5003, archivo, out t)));
            string lista = Util.S3Lista("sarv/huellas_versiones/507/");
            foreach (string c in new[] { "0", "3", "99" })
                Assert.Contains("huellas_versiones/507/5003_" + c + ".txt", lista);
            Assert.Equal(3, Util.Cuenta("Select Count(*) From tbl_detalleversiones4 Where IDVersion=5003 and IDPais=507 and NumHuellas=4"));

            // Channel 9 and the 12:00 start come from the file name, as the row check below shows.
            var g = clsGrabacion.GetGrabacionMyth("/tmp/9_202403101200_y.ts", 507);
            Assert.Equal("OK", Util.ConComa(() => DAL_Datos.InsertHuellasProgramacion4(507, g.IDRegistro, archivo, out t)));
            Assert.Contains("huellas_programacion/" + g.IDRegistro + "_99.txt", Util.S3Lista("sarv/huellas_programacion/"));
            Assert.Equal(3, Util.Cuenta("Select Count(*) From tbl_DetalleProgramacion4 Where IDCanal=9 and FechaHora='2024-03-10 12:00:00' and IDRegistro=" + g.IDRegistro));
        }
    }
}
