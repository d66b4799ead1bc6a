/*
 * Tests the fingerprint code. They cover pHash per frame on ffmpeg-generated images, comparison by
 * position and by grouping, and clsMatcherV4 finding a version inside a synthetic recording. The
 * console ProgramaInicio is checked through its printed similarity. Images and videos come from
 * ffmpeg lavfi test sources via Util.Ffmpeg, so no media files are needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using libHashingMono;
using Xunit;

namespace ProcesarVideosMPG.Tests
{
    public class HuellasTests
    {
        [Fact]
        public void PHash_UnaHuellaPorCuadro()
        {
            string dir = Util.Carpeta("phash");
            // One second at 10 fps gives img_1 to img_10. img_11 is an exact copy of frame 1 and
            // img_12 its negative.
            Util.Ffmpeg("-f lavfi -i testsrc2=size=320x240:rate=10:duration=1 " + Path.Combine(dir, "img_%d.jpg"));
            File.Copy(Path.Combine(dir, "img_1.jpg"), Path.Combine(dir, "img_11.jpg"));
            Util.Ffmpeg("-i " + Path.Combine(dir, "img_1.jpg") + " -vf negate " + Path.Combine(dir, "img_12.jpg"));

            string error;
            var hashes = clsPHash.GetpHashesParallel(dir, out error);
            Assert.Equal("", error);
            // IDFrame comes from the number in the file name, covering all 12 files.
            Assert.Equal(Enumerable.Range(1, 12), hashes.Select(o => o.IDFrame).OrderBy(o => o));
            var h = hashes.ToDictionary(o => o.IDFrame, o => o.Hash);
            Assert.Equal(100, clsPHash.Similarity(h[1], h[11]));
            // Negating the gray values flips the sign of every DCT coefficient except the constant
            // term, so most bits change relative to the median.
            Assert.True(clsFP.Similarity(h[1], h[12]) < 50);
            Assert.True(clsPHash.Similarity(h[1], h[2]) > 80);

            // A .jpg that is not an image fails inside the loop; its message reaches error while
            // the other files still hash.
            File.WriteAllText(Path.Combine(dir, "img_13.jpg"), "no soy una imagen");
            clsPHash.GetpHashesParallel(dir, out error);
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Compare_PorPosicionYPorGrupo()
        {
            var a = new List<clsFileHash> { new clsFileHash(2, 0xFFFF0000FFFF0000), new clsFileHash(1, 0UL), new clsFileHash(3, 0xF0F0F0F0F0F0F0F0) };
            var b = new List<clsFileHash> { new clsFileHash(1, 0xFFFF0000FFFF0000), new clsFileHash(2, 0xF0F0F0F0F0F0F0F0) };

            // Traced from the results, the last two arguments act as offsets into a and b after
            // sorting by frame. Offset 1 in a pairs a's frames 2 and 3 with b's frames 1 and 2,
            // both identical. Offset 1 in b leaves only one pair.
            var porPosicion = clsCompare.Compare(a, b, 1, 0);
            Assert.Equal(new[] { 2, 3 }, porPosicion.Select(o => o.ID1));
            Assert.Equal(new[] { 100.0, 100.0 }, porPosicion.Select(o => o.Similitud));
            Assert.Single(clsCompare.Compare(a, b, 0, 1));

            double porcentaje;
            // With threshold 90, two of a's three hashes have an exact match in b, giving 200/3
            // percent. Hash 0 differs from both of b's hashes in 32 of 64 bits, so its best score
            // is 50.
            var grupos = clsCompare.CompareByGrouping(a, b, 90, out porcentaje);
            Assert.Equal(3, grupos.Count);
            Assert.Equal(200.0 / 3, porcentaje, 6);
            Assert.Equal(50, grupos.Single(o => o.Huella1 == 0).Similitud);
        }

        static void Video(string archivo, string fuentes, string filtro)
        {
            // The filter string can close its own quote and append further options, as the -map
            // usage below does.
            Util.Ffmpeg(fuentes + " -filter_complex \"" + filtro + "\" -r 30 -q:v 2 " + archivo);
        }

        [Fact]
        public void MatcherV4_EncuentraLaVersionEnLaGrabacion()
        {
            string dir = Util.Carpeta("matcher");
            string version = Path.Combine(dir, "version.mpg");
            string relleno = "-f lavfi -i color=c=navy:s=720x480:r=30:d=2 ";
            // Three seconds at 30 fps gives the 90 frames passed as the version length below.
            Util.Ffmpeg("-f lavfi -i testsrc2=s=720x480:r=30:d=3 -q:v 2 " + version);
            string grabacion = Path.Combine(dir, "grabacion.mpg");
            Video(grabacion, relleno + "-i " + version + " " + relleno, "[0:v][1:v][2:v]concat=n=3:v=1[v]\" -map \"[v]");
            string otra = Path.Combine(dir, "otra.mpg");
            // Same padding as the recording but different content in the middle, so no match is
            // expected.
            Video(otra, relleno + "-f lavfi -i smptebars=s=720x480:r=30:d=3 " + relleno, "[0:v][1:v][2:v]concat=n=3:v=1[v]\" -map \"[v]");

            double t;
            var huellas = new Dictionary<string, List<clsHashColor>>();
            foreach (string nombre in new[] { "version", "grabacion", "otra" })
            {
                clsFFMPEG.ExtraerImagenes(Path.Combine(dir, nombre + ".mpg"), Path.Combine(dir, nombre), "img", "ffmpeg", out t);
                huellas[nombre] = clsHashColorOperations.GetHashesFromDir(Path.Combine(dir, nombre)).OrderBy(o => o.IDFrame).ToList();
            }

            ulong idRegistro = clsGrabacion.ConstruirIDRegistro(504, new DateTime(2024, 5, 10), 7, 20, 15);
            var encontrados = new clsMatcherV4(huellas["grabacion"], huellas["version"], idRegistro, new List<int> { 0 }, 1001, 90).get_Monitoreo();
            var m = Assert.Single(encontrados);
            Assert.InRange(m.IDFrame, 89, 93);
            Assert.Equal(1001, m.IDVersion);
            Assert.Equal(504, m.IDPais);
            Assert.Equal(7, m.IDCanal);
            // The time is the record's start plus IDFrame/29.97 seconds; frame 90 is about 3.003 s
            // after 20:15.
            Assert.Equal(new DateTime(2024, 5, 10, 20, 15, 0).AddSeconds(m.IDFrame / 29.97), m.FechaHora);

#pragma warning disable 612
            // Warning 612 is the obsolete-member warning; the older method must find the same
            // frame.
            Assert.Equal(m.IDFrame, Assert.Single(new clsMatcherV4(huellas["grabacion"], huellas["version"], idRegistro, new List<int> { 0 }, 1001, 90).get_Monitoreo_Old()).IDFrame);
#pragma warning restore 612
            Assert.Empty(new clsMatcherV4(huellas["otra"], huellas["version"], idRegistro, new List<int> { 0 }, 1001, 90).get_Monitoreo());
        }

        [Fact]
        public void ProgramaInicio_ImprimeLaSimilitud()
        {
            Directory.CreateDirectory("/home/usuario/Pictures");
            // Eight half-black, half-white images, with image 6 inverted, each saved together with
            // a copy.
            for (int i = 1; i <= 8; i++)
            {
                using (var b = new Bitmap(64, 64))
                using (var g = Graphics.FromImage(b))
                {
                    g.Clear(i == 6 ? Color.White : Color.Black);
                    g.FillRectangle(i == 6 ? Brushes.Black : Brushes.White, 32, 0, 32, 64);
                    b.Save("/home/usuario/Pictures/img_" + i + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                File.Copy("/home/usuario/Pictures/img_" + i + ".jpg", "/home/usuario/Pictures/img_" + i + " (copy).jpg", true);
            }
            var salida = new StringWriter();
            TextWriter antes = Console.Out;
            Console.SetOut(salida);
            // Supplies empty lines for whatever the program reads from the console.
            Console.SetIn(new StringReader("\n\n\n"));
            try { Program.ProgramaInicio(); }
            finally { Console.SetOut(antes); }
            // Image 6 is the color inverse of the others, so complementary hashes can occur; some
            // printed similarity must be exactly 0.
            Assert.Contains("Similitud: 0" + Environment.NewLine, salida.ToString());
        }
    }
}
