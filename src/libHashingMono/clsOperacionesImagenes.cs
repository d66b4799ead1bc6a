/*
 * Resizes, crops and averages the colours of bitmaps, and compares colours as a 0 to 100 score.
 * The file-path methods load a Bitmap, do the work and dispose the source, while the Image methods
 * work on an image the caller still owns. The resize and crop methods return a new Bitmap, or null
 * when any step throws, so callers must check for null. GetColorFromImage reduces an image to one
 * mean colour, and CompareColors scores two such colours, so the two can be chained to compare
 * pictures.
 */
using System;
using System.Drawing;
using System.IO;



namespace libHashingMono
{
    public class clsOperacionesImagenes
    {
        public clsOperacionesImagenes()
        {
        }

        public static Bitmap ReducirTamanoFromFile(string strImageFileName, int width, int height)
        {
            Image imgPhoto;
            Bitmap bmPhotoNormal;

            try
            {
                // Image.FromFile keeps the file open while the returned Image lives, so it is
                // disposed once the resized copy is drawn.
                imgPhoto = Image.FromFile(strImageFileName);
                // Decoding goes through the Image path, so resizing rules live in one place.
                bmPhotoNormal = ReducirTamanoFromImage(imgPhoto, width, height);
                imgPhoto.Dispose();

            }
            catch (Exception ex)
            {
                bmPhotoNormal = null;
            }

            return bmPhotoNormal;
        }

        public static Bitmap CropFromFile(string strImageFileName, int width, int height, int x, int y)
        {
            // The using disposes the loaded file bitmap once Clone has produced the returned copy,
            // including when null is returned.
            using (Bitmap bmpOri = new Bitmap(strImageFileName))
            try
            {
                // The rectangle must lie inside the source; any exception from Clone returns null.
                return bmpOri.Clone(new System.Drawing.Rectangle(x, y, width, height), System.Drawing.Imaging.PixelFormat.Undefined);
            }
            catch (Exception ex)
            {
                string er = ex.ToString();
                return null;
            }
        }


        public static Bitmap CropFromCenterFromFile(string strImageFileName, int width, int height)
        {
            using (Bitmap bmpOri = new Bitmap(strImageFileName))
            try
            {
                // For a 640x480 source and a 100x100 crop, cx=320, cy=240, tax=270 and tay=190.
                // Integer division rounds odd sizes down, so a 101 wide crop also starts at 270.
                int cx = (bmpOri.Width / 2);
                int cy = (bmpOri.Height / 2);
                int tax = cx - (width / 2);
                int tay = cy - (height / 2);
                return bmpOri.Clone(new System.Drawing.Rectangle(tax, tay, width, height), System.Drawing.Imaging.PixelFormat.Undefined);
            }
            catch (Exception ex)
            {
                string er = ex.ToString();
                return null;
            }
        }


        public static Bitmap ReducirTamanoFromImage(Image img, int width, int height)
        {
            Bitmap newImage;
            Graphics g;
            try
            {
                // The result always has exactly width by height pixels and no alpha channel; the
                // aspect ratio is not kept, so the picture is stretched to fit.
                newImage = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                g = Graphics.FromImage(newImage);

                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                g.DrawImage(img, 0, 0, width, height);
                // Disposed before return so the caller gets a bitmap with no open drawing surface.
                g.Dispose();

                return newImage;
            }
            catch (Exception ex)
            {

                return null;
            }

        }



        public static Bitmap CropFromImage(Image img, int width, int height, int x, int y)
        {
            // The crop works only when img is really a Bitmap.
            Bitmap bmpOri = img as Bitmap;
            try
            {
                // Reuses the variable for the copy; the caller's img is not disposed here.
                bmpOri = bmpOri.Clone(new System.Drawing.Rectangle(x, y, width, height), System.Drawing.Imaging.PixelFormat.Undefined);
                return bmpOri;
            }
            catch (Exception ex)
            {
                string er = ex.ToString();
                return null;
            }
        }


        public static Bitmap CropFromCenterFromImage(Image img, int width, int height)
        {
            Bitmap bmpOri = img as Bitmap;
            try
            {
                int cx = (bmpOri.Width / 2);
                int cy = (bmpOri.Height / 2);
                int tax = cx - (width / 2);
                int tay = cy - (height / 2);
                bmpOri = bmpOri.Clone(new System.Drawing.Rectangle(tax, tay, width, height), System.Drawing.Imaging.PixelFormat.Undefined);
                return bmpOri;
            }
            catch (Exception ex)
            {
                string er = ex.ToString();
                return null;
            }
        }



        public static Color GetColorFromImage(Image img)
        {
            // The pixel count is the divisor that turns channel sums into means.
            int sumaPixelBase = img.Width * img.Height;
            Bitmap bmp = img as Bitmap;

            // long sums avoid overflow: a channel can add up to 255 per pixel.
            long ColorR = 0;
            long ColorB = 0;
            long ColorG = 0;

            // GetPixel reads one pixel per call, so the cost grows with Width times Height.
            for (int x = 0; x < img.Width; x++)
            {
                for (int y = 0; y < img.Height; y++)
                {
                    Color pixel = bmp.GetPixel(x, y);
                    ColorR = ColorR + pixel.R;
                    ColorB = ColorB + pixel.B;
                    ColorG = ColorG + pixel.G;
                }
            }
            // Integer division truncates: channel sums of 3 over 2 pixels give 1. Alpha is ignored
            // and the result is opaque.
            ColorR = ColorR / sumaPixelBase;
            ColorB = ColorB / sumaPixelBase;
            ColorG = ColorG / sumaPixelBase;
            return Color.FromArgb((int)ColorR, (int)ColorG, (int)ColorB);

        }



        /// <summary>
        /// Same averaging as the Image overload, without the cast.
        /// </summary>
        public static Color GetColorFromImage(Bitmap bmp)
        {
            int sumaPixelBase = bmp.Width * bmp.Height;

            long ColorR = 0;
            long ColorB = 0;
            long ColorG = 0;

            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color pixel = bmp.GetPixel(x, y);
                    ColorR = ColorR + pixel.R;
                    ColorB = ColorB + pixel.B;
                    ColorG = ColorG + pixel.G;
                }
            }
            ColorR = ColorR / sumaPixelBase;
            ColorB = ColorB / sumaPixelBase;
            ColorG = ColorG / sumaPixelBase;
            return Color.FromArgb((int)ColorR, (int)ColorG, (int)ColorB);

        }



        public static double CompareColors(Color a, Color b)
        {
            // Sums absolute channel differences, from 0 to 765.
            double dblDiferencia = Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);
            // Normalised so identical colours give 1. Pure red against black: 255/765 is about
            // 0.333, leaving 0.667, so the score is about 66.7.
            dblDiferencia = 1 - (dblDiferencia / (255 * 3));
            double dblAfinidad = 100 * dblDiferencia;
            return dblAfinidad;
        }



        /// <summary>
        /// Obtiene la resolución de una imagen en Fisico
        /// </summary>
        public static Tuple<int, int> get_Size(string strImageFileName)
        {
            try
            {
                // The using releases the file once the size is read.
                using (Bitmap bmpOri = new Bitmap(strImageFileName))
                    return Tuple.Create(bmpOri.Width, bmpOri.Height);
            }
            catch (Exception ex)
            {
                // (-1, -1) marks a file that could not be opened as a bitmap.
                return Tuple.Create(-1, -1);
            }
        }

    }
}
