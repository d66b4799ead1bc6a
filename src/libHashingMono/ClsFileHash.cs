/*
 * Holds one frame fingerprint (frame number, numeric ID and 64-bit hash) and converts lists of
 * them to and from a semicolon-separated text form. The file-name constructor takes the frame
 * number from the trailing underscore-separated number of the name, the pattern ExtraerImagenes
 * writes as Suffix_N.jpg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Concurrent;

namespace libHashingMono
{
    public class clsFileHash
    {
        public clsFileHash()
        {

        }
        public clsFileHash(string _FileName, ulong _Hash)
        {
            this.FileName = _FileName;
            this.Hash = _Hash;
            // FileName must be assigned first because GetID reads it.
            this.IDFrame = GetID();
        }
        public clsFileHash(int _ID, ulong _Hash)
        {
            this.IDFrame = _ID;
            this.Hash = _Hash;
        }
        /// <summary>
        /// None of the constructors set ID; it is filled only by ConvertTextToList.
        /// </summary>
        public ulong ID { get; set; }
        public int IDFrame { get; set; }
        public string FileName { get; set; }
        public ulong Hash { get; set; }
        /// <summary>
        /// Takes the piece after the last underscore of the name without its extension, so
        /// "clip_42.jpg" gives 42; a name with no trailing number, or any exception, leaves 0.
        /// </summary>
        public int GetID()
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
        /// <summary>
        /// Each record is written as IDFrame,ID,Hash followed by a semicolon, in ID then frame
        /// order, which is the field order ConvertTextToList reads back.
        /// </summary>
        public static string ConvertListToText(List<clsFileHash> lst)
        {
            var lstSort = lst.OrderBy(o => o.ID).ThenBy(o => o.IDFrame).ToList();

            StringBuilder texto = new StringBuilder();
            foreach (var oCod in lstSort)
            {
                texto.Append(oCod.IDFrame + "," + oCod.ID + "," + oCod.Hash + ";");
            }
            return texto.ToString();
        }
        public static List<clsFileHash> ConvertTextToList(string Texto)
        {
            var lstReturn = new List<clsFileHash>();
            // The final semicolon leaves an empty last piece. Split always returns at least one
            // element, so an empty or malformed record reaches Convert, throws and is dropped by
            // the catch.
            var aCodigos = Texto.Split(';');

            foreach (var aCodigo in aCodigos)

                try
                {
                    var aHuellas = aCodigo.Split(',');
                    if (aHuellas.Length == 0)
                    {
                        continue;
                    }
                    var oFileHash = new clsFileHash();
                    oFileHash.IDFrame = Convert.ToInt32(aHuellas[0]);
                    oFileHash.ID = Convert.ToUInt64(aHuellas[1]);
                    oFileHash.Hash = Convert.ToUInt64(aHuellas[2]);
                    lstReturn.Add(oFileHash);
                }
                catch (Exception ex)
                {

                }
            return lstReturn;
        }

    }
}
