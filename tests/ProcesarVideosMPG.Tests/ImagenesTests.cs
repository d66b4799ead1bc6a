/*
 * Tests clsOperacionesImagenes: size reading, resizing, cropping from files and images, average
 * color and color comparison. Also tests clsHashColorOperations, which produces six hashes per
 * frame. A generated 100x80 PNG, red on the left and blue on the right, makes the expected colors
 * exact because PNG is lossless.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using libHashingMono;
using Xunit;

namespace ProcesarVideosMPG.Tests
{
    public class ImagenesTests
    {
        // 100x80: mitad izquierda roja, mitad derecha azul
        static string Imagen(string dir)
        {
            string archivo = Path.Combine(dir, "roja_azul.png");
            using (var b = new Bitmap(100, 80))
            using (var g = Graphics.FromImage(b))
            {
                g.Clear(Color.FromArgb(0, 0, 255));
                g.FillRectangle(new SolidBrush(Color.FromArgb(255, 0, 0)), 0, 0, 50, 80);
                b.Save(archivo, ImageFormat.Png);
            }
            return archivo;
        }

        /// <summary>
        /// Only R, G and B are compared, so alpha is ignored.
        /// </summary>
        static void ColorIgual(int r, int g, int b, Color c) => Assert.Equal(new[] { r, g, b }, new int[] { c.R, c.G, c.B });

        [Fact]
        public void Operaciones_TamanoRecortesYColor()
        {
            string dir = Util.Carpeta("imagenes");
            string archivo = Imagen(dir);
            Assert.Equal(Tuple.Create(100, 80), clsOperacionesImagenes.get_Size(archivo));
            File.WriteAllText(Path.Combine(dir, "mala.jpg"), "x");
            // An unreadable file gives (-1,-1) and a null bitmap instead of throwing.
            Assert.Equal(Tuple.Create(-1, -1), clsOperacionesImagenes.get_Size(Path.Combine(dir, "mala.jpg")));
            Assert.Null(clsOperacionesImagenes.ReducirTamanoFromFile(Path.Combine(dir, "mala.jpg"), 10, 8));

            Bitmap chica = clsOperacionesImagenes.ReducirTamanoFromFile(archivo, 10, 8);
            Assert.Equal(new Size(10, 8), chica.Size);
            // Column 1 of the 10-pixel-wide result lies in the red left half.
            ColorIgual(255, 0, 0, chica.GetPixel(1, 4));

            // Arguments are width, height, x and y: (50,80,0,0) is the red half, and (10,10,90,70)
            // is the blue bottom-right corner.
            ColorIgual(255, 0, 0, clsOperacionesImagenes.GetColorFromImage(clsOperacionesImagenes.CropFromFile(archivo, 50, 80, 0, 0)));
            ColorIgual(0, 0, 255, clsOperacionesImagenes.GetColorFromImage(clsOperacionesImagenes.CropFromFile(archivo, 10, 10, 90, 70)));
            // x 90 plus width 20 passes the 100-pixel edge, so no partial crop is returned.
            Assert.Null(clsOperacionesImagenes.CropFromFile(archivo, 20, 20, 90, 0));
            // A 20-pixel center crop is half red and half blue; 255/2 truncates to 127.
            ColorIgual(127, 0, 127, clsOperacionesImagenes.GetColorFromImage(clsOperacionesImagenes.CropFromCenterFromFile(archivo, 20, 20)));
            Assert.Null(clsOperacionesImagenes.CropFromCenterFromFile(archivo, 200, 20));

            using (Image img = Image.FromFile(archivo))
            {
                ColorIgual(127, 0, 127, clsOperacionesImagenes.GetColorFromImage(img));
                Assert.Equal(new Size(4, 4), clsOperacionesImagenes.ReducirTamanoFromImage(img, 4, 4).Size);
                // Starting at x 60 lies wholly in the blue half; starting at x 90 with width 30
                // overflows.
                ColorIgual(0, 0, 255, clsOperacionesImagenes.GetColorFromImage(clsOperacionesImagenes.CropFromImage(img, 30, 30, 60, 10)));
                Assert.Equal(new Size(10, 6), clsOperacionesImagenes.CropFromCenterFromImage(img, 10, 6).Size);
                Assert.Null(clsOperacionesImagenes.CropFromImage(img, 30, 30, 90, 10));
            }

            // Mas de 8,4 millones de pixeles blancos: la suma de un canal no cabe en un int
            using (var grande = new Bitmap(3000, 2900))
            {
                using (var g = Graphics.FromImage(grande)) g.Clear(Color.White);
                ColorIgual(255, 255, 255, clsOperacionesImagenes.GetColorFromImage(grande));
                ColorIgual(255, 255, 255, clsOperacionesImagenes.GetColorFromImage((Image)grande));
            }

            Assert.Equal(0, clsOperacionesImagenes.CompareColors(Color.Black, Color.White));
            // Alpha 10 does not lower the score, so alpha is not compared.
            Assert.Equal(100, clsOperacionesImagenes.CompareColors(Color.Red, Color.FromArgb(10, 255, 0, 0)));
            // One channel off by 153 of 255 gives 80, matching 100 minus the mean channel
            // difference as a percentage: 153/3 = 51, and 51/255 = 20%.
            Assert.Equal(80, clsOperacionesImagenes.CompareColors(Color.FromArgb(0, 0, 0), Color.FromArgb(153, 0, 0)), 6);
        }

        [Fact]
        public void HashColor_SeisHuellasPorCuadro()
        {
            string dir = Util.Carpeta("color");
            // 0.1 s at 30 fps gives 3 frames; the uppercase .JPG copy yields no hashes.
            Util.Ffmpeg("-f lavfi -i testsrc2=s=720x480:r=30:d=0.1 " + Path.Combine(dir, "img_%d.jpg"));
            File.Copy(Path.Combine(dir, "img_1.jpg"), Path.Combine(dir, "img_9.JPG"));

            var uno = clsHashColorOperations.GetHashesFromFile(Path.Combine(dir, "img_1.jpg"));
            // Six hashes per frame, quadrants 0 to 5, each tagged with the frame number and file
            // name.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, uno.ConvertAll(o => o.ID));
            Assert.All(uno, o => { Assert.Equal(1, o.IDFrame); Assert.Equal("img_1.jpg", o.Data); });
            Assert.Empty(clsHashColorOperations.GetHashesFromFile(Path.Combine(dir, "img_9.JPG")));
            // Un cuadro mas chico que los recortes no deja huellas a medias
            string chico = Path.Combine(Util.Carpeta("color_chico"), "img_1.jpg");
            // Too small for the crops, so the frame gives no hashes at all.
            Util.Ffmpeg("-f lavfi -i testsrc2=s=320x240:r=30:d=0.1 -frames:v 1 " + chico);
            Assert.Empty(clsHashColorOperations.GetHashesFromFile(chico));

            string error;
            var todas = clsHashColorOperations.GetHashesFromDir(dir, out error);
            Assert.Equal("OK", error);
            // 3 frames times 6 quadrants; the .JPG file adds nothing through either entry point.
            Assert.Equal(18, todas.Count);
            Assert.Equal(18, clsHashColorOperations.GetHashes(new System.Collections.Generic.List<string>(Directory.GetFiles(dir))).Count);

            Color promedio;
            using (Image img = Image.FromFile(Path.Combine(dir, "img_1.jpg")))
                Assert.Equal(uno[0].Hash, clsHashColorOperations.AverageHash(img, out promedio));
            Assert.Equal(uno[0].Red, promedio.R);
        }
    }
}
