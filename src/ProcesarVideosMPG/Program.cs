/*
 * Runs clsFP.AverageHash on sixteen image paths (img_1 to img_8 and their "(copy)" files) and
 * prints the elapsed milliseconds. It then loads img_3 and img_6 as Image objects and hashes each
 * with clsHashColorOperations.AverageHash. Finally it prints both hashes and their Similarity
 * score, pausing for Enter between stages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;

using libHashingMono;

namespace ProcesarVideosMPG
{
    public class Program
    {


        public static void ProgramaInicio()
        {

            Stopwatch sw = new Stopwatch();
            sw.Start();


            string ImgPath;
            string ImgPath2;

            for (int i = 1; i <= 8; i++)
            {
                ImgPath = "/home/usuario/Pictures/img_" + i + ".jpg";
                ulong hash1 = clsFP.AverageHash(ImgPath);
            }

            for (int i = 1; i <= 8; i++)
            {
                ImgPath2 = "/home/usuario/Pictures/img_" + i + " (copy).jpg";
                ulong hash1 = clsFP.AverageHash(ImgPath2);
            }


            // The stopwatch is never stopped, so this reading covers both loops, all sixteen hash
            // calls.
            Console.WriteLine(sw.ElapsedMilliseconds);

            // Waits for Enter before the second, per-image stage starts.
            Console.ReadLine();


            string ImgPath3 = "/home/usuario/Pictures/img_3.jpg";
            string ImgPath6 = "/home/usuario/Pictures/img_6.jpg";

            // Both images stay open until both hashes and the similarity are done, then are
            // disposed.
            Image ImgHash3 = Image.FromFile(ImgPath3);
            Image ImgHash6 = Image.FromFile(ImgPath6);
            Color PixColor3;
            Color PixColor6;

            ulong hash3 = clsHashColorOperations.AverageHash(ImgHash3, out PixColor3);
            Console.WriteLine("Hash1 : "+hash3);

            Console.ReadLine();
            ulong hash6 = clsHashColorOperations.AverageHash(ImgHash6, out PixColor6);
            Console.WriteLine("Hash2 : " + hash6);



            // Similarity takes the two ulong hashes from the color-operations class, not from the
            // path-based calls above.
            double S = clsFP.Similarity(hash3, hash6);

            Console.WriteLine("Similitud: " + S);
            ImgHash3.Dispose();
            ImgHash6.Dispose();

            Console.ReadLine();



        }
    }
}
