using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace libHashingMono
{
    /// <summary>
    /// Huella perceptual (pHash) de cada cuadro: la imagen se reduce a 32x32 en gris, se le aplica
    /// una DCT y los 64 coeficientes de baja frecuencia se comparan con su mediana.
    /// </summary>
    public class clsPHash
    {
        /// <summary>
        /// Calcula en paralelo una huella por cada .jpg de Dir. Error queda vacio si todo salio
        /// bien; si no, lleva el mensaje de la excepcion y se devuelve lo que se hizo.
        /// </summary>
        public static List<clsFileHash> GetpHashesParallel(string Dir, out string Error)
        {
            Error = "";
            var aList = new ConcurrentBag<clsFileHash>();
            var aErrores = new ConcurrentQueue<string>();
            try
            {
                var aFiles = Directory.GetFiles(Dir, "*.jpg");
                Parallel.ForEach(aFiles, aFile =>
                {
                    try
                    {
                        aList.Add(new clsFileHash(aFile, GetpHash(aFile)));
                    }
                    catch (Exception ex)
                    {
                        aErrores.Enqueue(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                aErrores.Enqueue(ex.Message);
            }
            string aError;
            if (aErrores.TryPeek(out aError))
            {
                Error = aError;
            }
            return aList.ToList();
        }

        private static ulong GetpHash(string ImageFileName)
        {
            const int N = 32;
            double[,] gris = new double[N, N];
            using (Image img = Image.FromFile(ImageFileName))
            using (Bitmap b = new Bitmap(N, N, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            using (Graphics g = Graphics.FromImage(b))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                g.DrawImage(img, 0, 0, N, N);
                for (int y = 0; y < N; y++)
                {
                    for (int x = 0; x < N; x++)
                    {
                        Color pixel = b.GetPixel(x, y);
                        gris[y, x] = pixel.R * 0.3 + pixel.G * 0.59 + pixel.B * 0.11;
                    }
                }
            }

            // DCT de las 8x8 frecuencias mas bajas
            double[] dct = new double[64];
            for (int u = 0; u < 8; u++)
            {
                for (int v = 0; v < 8; v++)
                {
                    double suma = 0;
                    for (int y = 0; y < N; y++)
                    {
                        for (int x = 0; x < N; x++)
                        {
                            suma += gris[y, x] * Math.Cos((2 * y + 1) * u * Math.PI / (2 * N)) * Math.Cos((2 * x + 1) * v * Math.PI / (2 * N));
                        }
                    }
                    dct[u * 8 + v] = suma;
                }
            }

            double mediana = dct.OrderBy(o => o).ToArray()[32];
            ulong hash = 0;
            for (int i = 0; i < 64; i++)
            {
                if (dct[i] >= mediana)
                {
                    hash |= 1UL << (64 - 1) - i;
                }
            }
            return hash;
        }

        /// <summary>
        /// Porcentaje de bits iguales: 100 para huellas iguales, 0 para complementos.
        /// </summary>
        public static double Similarity(ulong hash1, ulong hash2)
        {
            ulong diferencia = hash1 ^ hash2;
            int bits = 0;
            while (diferencia != 0)
            {
                bits++;
                diferencia &= diferencia - 1;
            }
            return (64 - bits) * 100.0 / 64;
        }
    }

    public class clsFP
    {
        public static ulong AverageHash(string ImagePath)
        {
            System.Drawing.Color aColor;
            using (Image img = Image.FromFile(ImagePath))
            {
                return clsHashColorOperations.AverageHash(img, out aColor);
            }
        }

        public static double Similarity(ulong hash1, ulong hash2)
        {
            return clsPHash.Similarity(hash1, hash2);
        }
    }
}
