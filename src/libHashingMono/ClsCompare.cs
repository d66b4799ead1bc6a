/*
 * Pairs frame fingerprints from two samples and scores each pair with clsPHash.Similarity. Compare
 * lines up the two samples in frame order from given start positions and steps through both
 * together. CompareByGrouping instead matches each distinct hash of the first sample to its most
 * similar hash in the second. It also reports what share of those best matches reach a threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace libHashingMono
{
    public class clsCompare
    {
        public int ID1 { get; set; }
        public int ID2 { get; set; }
        public ulong Huella1 { get; set; }
        public ulong Huella2 { get; set; }
        public double Similitud { get; set; }
        
        public static List<clsCompare> Compare(List<clsFileHash> Sample1, List<clsFileHash> Sample2,int Seed1,int Seed2)
        {

            var aReturn = new List<clsCompare>();
            // Sorting assigns new lists to the parameters, so the caller's lists are unchanged,
            // and Seed1 and Seed2 are positions in frame order, not frame IDs.
            Sample1 = Sample1.OrderBy(o => o.IDFrame).ToList();
            Sample2 = Sample2.OrderBy(o => o.IDFrame).ToList();

            int aCounter = 0;
            // The walk ends when either list runs out. For example, Seed1 = 2 and Seed2 = 5 with
            // 10 and 8 items pairs 2-5, 3-6 and 4-7, then stops at position 8 and returns three
            // entries.
            for (int i = Seed1; i < Sample1.Count; i++)
            {
                int aPos2 = Seed2 + aCounter;
                if (aPos2 >= Sample2.Count)
                {
                    break;
                }
                var aNew = new clsCompare();
                aNew.Huella1 = Sample1[i].Hash;
                aNew.Huella2 = Sample2[aPos2].Hash;
                aNew.ID1 = Sample1[i].IDFrame;
                aNew.ID2 = Sample2[aPos2].IDFrame;
                aNew.Similitud = libHashingMono.clsPHash.Similarity(aNew.Huella1, aNew.Huella2);
                aReturn.Add(aNew);
                aCounter++;
            }
            return aReturn;

            
        }
        public static List<clsCompare> CompareByGrouping(List<clsFileHash> Sample1, List<clsFileHash> Sample2, int MinimoPorcentaje, out double PorcentajeMayor)
        {
            PorcentajeMayor = 0;
            var aReturn = new List<clsCompare>();
            // Duplicates are removed, so a hash repeated across many frames counts once in the
            // percentage; ID1 and ID2 stay 0 in these results.
            var lstA = Sample1.Select(o => o.Hash).Distinct().ToList();
            var lstB = Sample2.Select(o => o.Hash).Distinct().ToList();
            foreach (var aHuella1 in lstA)
            {
                var aListFinal = new List<clsCompare>(); 
                foreach(var aHuella2 in lstB)
                {
                    var aNew = new clsCompare();
                    aNew.Huella1 = aHuella1;
                    aNew.Huella2 = aHuella2;
                    aNew.Similitud = libHashingMono.clsPHash.Similarity(aNew.Huella1, aNew.Huella2);
                    aListFinal.Add(aNew);

                }
                // Only the best match for this hash is kept, and OrderByDescending is stable, so
                // ties keep the first in lstB order; an empty Sample2 gives null and adds nothing.
                var aVal = aListFinal.OrderByDescending(o => o.Similitud).FirstOrDefault();
                if (aVal != null)
                {
                    aReturn.Add(aVal);
                }
            }

            // MinimoPorcentaje is compared directly with Similitud, so the caller must pass it on
            // the same scale Similarity returns.
            int aTotal = aReturn.Where(o=>o.Similitud >= MinimoPorcentaje).Count();

            // Share of distinct first-sample hashes whose best match reaches the threshold: 3 of 4
            // gives 75; an empty Sample1 gives 0 / 0 in double arithmetic, which is NaN.
            PorcentajeMayor = aTotal * 100.0 / lstA.Count;
            return aReturn;
        }
    }
}
