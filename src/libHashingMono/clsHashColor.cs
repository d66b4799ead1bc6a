/*
 * Computes 8x8 average hashes and average colors for JPEG frames, one for the whole frame and one
 * for each of five fixed regions. Each result carries the frame number taken from the file name.
 * GetHashes and the two GetHashesFromDir overloads feed files one by one to GetHashesFromFile. It
 * crops the regions through clsOperacionesImagenes and hashes each crop with AverageHash.
 * ListToCSV and GetListFromCSV write and read the results as comma-separated records ending in
 * semicolons. The clsFileHash overload of ListToCSV uses the same six-field layout, so
 * GetListFromCSV reads either kind.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace libHashingMono
{
    /// <summary>
    /// ID is the region number: 0 for the whole frame and 1 to 5 for the crops. Data keeps the
    /// source file name.
    /// </summary>
    public class clsHashColor
    {
        public int IDFrame { get; set; }
        public int ID { get; set; }
        public ulong Hash { get; set; }
        public int Red { get; set; }
        public int Blue { get; set; }
        public int Green { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Same rule as clsFileHash.GetID: the number after the last underscore, or 0 when it is
        /// absent or anything throws.
        /// </summary>
        public static int GetID(string FileName)
        {
            int ID = 0;
            try
            {
                FileInfo fiInfo = new FileInfo(FileName);
                string aName = System.IO.Path.GetFileNameWithoutExtension(fiInfo.Name);
                var aParts = aName.Split('_');
                var aNumero = aParts[aParts.Length - 1];
                int.TryParse(aNumero, out ID);
            }
            catch (Exception ex)
            {

            }
            return ID;
        }
    }
    public class clsHashColorOperations
    {
        public static List<clsHashColor> GetHashes(List<string> Archivos)
        {
            var aList = new BlockingCollection<clsHashColor>();

            int aCount = 0;
            foreach (string aFile in Archivos)
            {
                aCount++;
                var aHashes = GetHashesFromFile(aFile);
                // A non-JPEG or failing file contributes nothing, since GetHashesFromFile hands
                // back an empty list in those cases.
                if (aHashes != null)
                {
                    foreach (var aHash in aHashes)
                    {
                        aList.Add(aHash);
                    }
                }
                // Progress is printed every 1000 files, so 2500 files print at 1000 and 2000 only.
                if (aCount % 1000 == 0)
                {
                    Console.WriteLine("Procesando imagen {0} de {1}", aCount, Archivos.Count);
                }
            }
            return aList.ToList();
        }
        /// <summary>
        /// Exceptions inside the loop are caught: ErrorHuellas gets the message and the hashes
        /// gathered so far are still returned. Directory.GetFiles runs before the try, so a missing
        /// directory still throws.
        /// </summary>
        public static List<clsHashColor> GetHashesFromDir(string Dir, out string ErrorHuellas)
        {
            ErrorHuellas = "";
            var aFiles = Directory.GetFiles(Dir).ToList();
            var aList = new List<clsHashColor>();
            try
            {
                int aCount = 0;
                foreach (string aFile in aFiles)
                {
                    aCount++;
                    var aHashes = GetHashesFromFile(aFile);
                    if (aHashes != null)
                    {
                        aList.AddRange(aHashes);
                    }

                    if (aCount % 1000 == 0)
                    {

                        // The carriage return moves back to the start of the line, so each
                        // progress report overwrites the previous one.
                        Console.Write("\r" + "Procesando imagen {0} de {1}", aCount, aFiles.Count );
                    }
                }

                ErrorHuellas = "OK";
            }
            catch (Exception ex)
            {
                ErrorHuellas = ex.Message;
            }

            return aList;
        }
        /// <summary>
        /// Same loop without error capture, so any exception reaches the caller and the partial
        /// list is lost.
        /// </summary>
        public static List<clsHashColor> GetHashesFromDir(string Dir)
        {
            var aFiles = Directory.GetFiles(Dir).ToList();
            var aList = new List<clsHashColor>();
            int aCount = 0;
            foreach (string aFile in aFiles)
            {

                aCount++;
                var aHashes = GetHashesFromFile(aFile);
                if (aHashes != null)
                {
                    aList.AddRange(aHashes);
                }

                if (aCount % 1000 == 0)
                {
                    Console.WriteLine("Procesando imagen {0} de {1}", aCount, aFiles.Count);
                }
            }

            return aList;
        }
        /// <summary>
        /// Produces up to six hashes per image: the whole frame, then regions 1 to 5. The extension
        /// check is case-sensitive, so ".JPG" returns an empty list. If an exception occurs part
        /// way, for example on a frame smaller than the regions, the hashes already added are
        /// dropped and the list comes back empty.
        /// </summary>
        public static List<clsHashColor> GetHashesFromFile(string ImageFileName)
        {
            var aReturn = new List<clsHashColor>();

            FileInfo fiInfo = new FileInfo(ImageFileName);
            if (fiInfo.Extension != ".jpg")
            {
                return aReturn;
            }
            int aID = clsHashColor.GetID(ImageFileName);
            try
            {
                Image img = System.Drawing.Image.FromFile(ImageFileName);

                int aWidth = img.Width;
                int aHeight = img.Height;


                var oHashC = new clsHashColor();
                System.Drawing.Color aColor;
                oHashC.ID = 0;
                // Whole-frame hash goes first with region ID 0, before any crop.
                oHashC.Hash = AverageHash(img, out aColor);
                oHashC.Red = aColor.R;
                oHashC.Blue = aColor.B;
                oHashC.Green = aColor.G;

                aReturn.Add(oHashC);


                // aStart is 220 by default, 180 for 640-wide frames and 100 for 352-wide frames.
                // It is the first argument of the first three crops and also spaces their fourth
                // arguments at aStart2, aStart2 + aStart and aStart2 + 2 * aStart, which is 30,
                // 210 and 390 at width 640.
                int aStart = 220;
                int aHeightC = 360;
                int aStart2 = 30;
                if (aWidth == 640)
                {
                    aStart = 180;
                }
                if (aWidth == 352)
                {
                    aStart = 100;
                }

                Bitmap bit1 = clsOperacionesImagenes.CropFromImage(img, aStart, aHeightC, aStart2, 100);
                aReturn.Add(GetHashFromImg(bit1, 1));
                // Each crop is disposed right after hashing because only its hash and color are
                // kept.
                bit1.Dispose();

                Bitmap bit2 = clsOperacionesImagenes.CropFromImage(img, aStart, aHeightC, aStart2 + aStart, 100);
                aReturn.Add(GetHashFromImg(bit2, 2));
                bit2.Dispose();

                Bitmap bit3 = clsOperacionesImagenes.CropFromImage(img, aStart, aHeightC, aStart2 + aStart * 2, 100);
                aReturn.Add(GetHashFromImg(bit3, 3));
                bit3.Dispose();

                Bitmap bit4 = clsOperacionesImagenes.CropFromCenterFromImage(img, 320, 320);
                aReturn.Add(GetHashFromImg(bit4, 4));
                bit4.Dispose();

                // Region 5 uses aWidth - 30 as its first argument, so unlike the other crops it
                // follows the frame width.
                Bitmap bit5 = clsOperacionesImagenes.CropFromImage(img, aWidth - 30, 80, 25, 370);
                aReturn.Add(GetHashFromImg(bit5, 5));
                bit5.Dispose();

                img.Dispose();

                // Frame number and file name are stamped on the entries only after every crop has
                // succeeded.
                foreach (var oHash in aReturn)
                {
                    oHash.IDFrame = aID;
                    oHash.Data = fiInfo.Name;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Problema en calculo de huella Color: " + ex.Message);
                aReturn.Clear();
            }
            return aReturn;
        }
        /// <summary>
        /// One line per record as IDFrame,ID,Hash,Red,Blue,Green; with blue before green, the order
        /// GetListFromCSV reads.
        /// </summary>
        public static string ListToCSV(List<clsHashColor> lst)
        {
            var aReturn = new StringBuilder();

            // Sorting is by frame only; OrderBy is stable, so regions 0 to 5 keep their order
            // within each frame.
            lst = lst.OrderBy(o => o.IDFrame).ToList();
            foreach (var oCodigo in lst)
            {
                aReturn.AppendLine(
                    oCodigo.IDFrame + "," +
                    oCodigo.ID + "," +
                    oCodigo.Hash + "," + oCodigo.Red + "," + oCodigo.Blue + "," + oCodigo.Green + ";");
            }

            return aReturn.ToString();
        }
        public static List<clsHashColor> GetListFromCSV(string csv)
        {
            var aReturn = new List<clsHashColor>();

            // Every record after the first starts with the line break AppendLine added. Replace
            // strips "\n", and a leftover "\r" is whitespace that Convert.ToInt32 accepts. The
            // final piece holds only a line break, fails to parse and is skipped by the catch.
            var aCodigos = csv.Split(';');
            var aSep = new char[] { ',' };

            foreach (var aCodigo in aCodigos)

                try
                {
                    if (String.IsNullOrEmpty(aCodigo))
                    {
                        continue;
                    }
                    var Codigo = aCodigo.Replace("\n", "");
                    var oCod = new clsHashColor();
                    var aParts = Codigo.Split(aSep);
                    oCod.IDFrame = Convert.ToInt32(aParts[0]);
                    oCod.ID = Convert.ToInt32(aParts[1]);
                    oCod.Hash = Convert.ToUInt64(aParts[2]);
                    oCod.Red = Convert.ToInt32(aParts[3]);
                    oCod.Blue = Convert.ToInt32(aParts[4]);
                    oCod.Green = Convert.ToInt32(aParts[5]);
                    aReturn.Add(oCod);
                }
                catch (Exception ex)
                {

                }
            return aReturn;
        }
        /// <summary>
        /// Writes clsFileHash entries in the same six-field layout, with Cuadrante in the ID column
        /// and 0 for all three colors.
        /// </summary>
        public static string ListToCSV(List<clsFileHash> lst, int Cuadrante)
        {
            var aReturn = new StringBuilder();

            lst = lst.OrderBy(o => o.IDFrame).ToList();
            foreach (var oCodigo in lst)
            {
                aReturn.AppendLine(
                    oCodigo.IDFrame + "," +
                    Cuadrante + "," +
                    oCodigo.Hash + ",0,0,0;");
            }

            return aReturn.ToString();
        }

 
        /// <summary>
        /// Hashes one cropped image and tags the result with its region number.
        /// </summary>
        private static clsHashColor GetHashFromImg(Image img, int ID)
        {
            var oHashC = new clsHashColor();

            System.Drawing.Color aColor;
            oHashC.ID = ID;
            oHashC.Hash = AverageHash(img, out aColor);

            oHashC.Red = aColor.R;
            oHashC.Blue = aColor.B;
            oHashC.Green = aColor.G;
            return oHashC;
        }

        /// <summary>
        /// Scales the image to an 8x8 thumbnail and grays each pixel with weights 0.3, 0.59 and
        /// 0.11. It then sets one bit for each pixel at or above the mean gray. The returned color
        /// is computed by GetColorFromImage on the thumbnail, not on the full image.
        /// </summary>
        public static ulong AverageHash(Image theImage, out System.Drawing.Color color)
        {
            Bitmap b = new Bitmap(8, 8, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Graphics g = Graphics.FromImage(b);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.DrawImage(theImage, 0, 0, 8, 8);
            color = clsOperacionesImagenes.GetColorFromImage(b);

            byte[] gpixels = new byte[64];
            uint gAvg = 0;



            ulong hash = 0;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    System.Drawing.Color pixel = b.GetPixel(j, i);
                    uint gray = (uint)(pixel.R * 0.3 + pixel.G * 0.59 + pixel.B * 0.11);
                    gpixels[j + i * 8] = (byte)gray;
                    gAvg += gray;
                }
            }
            // Integer division truncates: sums of 8000 and 8010 both give 125. The largest
            // possible sum, 64 * 255 = 16320, fits easily in uint.
            gAvg /= 64;

            for (var i = 0; i < 64; i++)
            {
                if (gpixels[i] >= gAvg)
                {
                    // Subtraction binds tighter than the shift, so this is 1UL << (63 - i): pixel
                    // row i, column j lands on bit 63 - (8i + j), and the top-left pixel is the
                    // highest bit.
                    hash |= 1UL << (64 - 1) - i;
                }
            }
            // Prints the hash twice on one line as value=value on every call, so each frame prints
            // six such lines.
            Console.WriteLine("{0}={0}", hash);
            b.Dispose();
            g.Dispose();
            return hash;
        }
    }
}
