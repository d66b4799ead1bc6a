/*
 * Fetches per-country video listings from HTTP services and turns them into clsS3Item objects
 * identified by IDVersion. Both GetFilesOnCloud overloads download a JSON array of items, fill
 * Extension from NombreArchivo and derive IDVersion from that name, but they keep different
 * subsets. get_IDVersionesOnS3 and get_IDVersionesOnS3_Incomplete read comma-separated numeric IDs
 * from a monitoring service. The second of these also joins its IDs against the GetFilesOnCloud
 * list to pick out .mpg files. Every call is a blocking download, and the methods share no state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProcesarVideosMPG
{
    public class clsS3Item
    {
        public clsS3Item()
        {
        }

        /// <summary>
        /// Both GetFilesOnCloud overloads overwrite this from NombreArchivo on the items they
        /// return, and get_IDVersionesOnS3_Incomplete matches on its text.
        /// </summary>
        public string IDVersion { get; set; }

        public string NombreArchivo { get; set; }
        public string Key { get; set; }
        public string URL { get; set; }

        /// <summary>
        /// Set from NombreArchivo through FileInfo.Extension, so it keeps the leading dot, e.g.
        /// ".mpg" for "1234.mpg".
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Downloads the list for Pais and saves the raw response to the path in ArchivoListaVideos
        /// before parsing it. It returns only items whose Key ends in "mp4". ArchivoListaVideos is
        /// only read, never reassigned, and download, write and parse errors reach the caller.
        /// </summary>
        public static List<clsS3Item> GetFilesOnCloud(string Pais, ref string ArchivoListaVideos)
        {
            string resultado;
            using (System.Net.WebClient Cliente = new System.Net.WebClient())
            {
                resultado = Cliente.DownloadString("http://videolist-a.example/api/S3Items/" + Pais);
            }
            File.WriteAllText(ArchivoListaVideos, resultado);
            clsS3Item[] items = Newtonsoft.Json.JsonConvert.DeserializeObject<clsS3Item[]>(resultado);
            List<clsS3Item> items2 = new List<clsS3Item>();
            foreach (var item in items)
            {
                FileInfo fi = new FileInfo(item.NombreArchivo);
                item.Extension = fi.Extension;
                // The filter tests Key, while IDVersion is cut from NombreArchivo, e.g. "1234.mp4"
                // gives "1234".
                if (item.Key.EndsWith("mp4"))
                {
                    item.IDVersion = item.NombreArchivo.Replace(".mp4", "");
                    items2.Add(item);
                }
            }
            return items2;
        }

        /// <summary>
        /// Keeps any item whose name without its extension parses as an int, e.g. "1234.mpg" gives
        /// "1234" and is kept, while "promo.mpg" is dropped. Errors are written to the console and
        /// thrown again.
        /// </summary>
        public static List<clsS3Item> GetFilesOnCloud(string Pais)
        {
            string url = "http://videolist.example/api/S3Items/" + Pais;
            try
            {
                string resultado;
                using (System.Net.WebClient Cliente = new System.Net.WebClient())
                {
                    resultado = Cliente.DownloadString(url);
                }
                clsS3Item[] items = Newtonsoft.Json.JsonConvert.DeserializeObject<clsS3Item[]>(resultado);
                List<clsS3Item> items2 = new List<clsS3Item>();
                foreach (var item in items)
                {
                    int ii = 0;
                    FileInfo fi = new FileInfo(item.NombreArchivo);
                    item.Extension = fi.Extension;
                    // Replace removes every occurrence of the extension text, not just the suffix.
                    // A name with no extension keeps the whole name.
                    item.IDVersion = fi.Extension == "" ? item.NombreArchivo : item.NombreArchivo.Replace(fi.Extension, "");
                   
                    // IDs above int.MaxValue (2147483647) fail this test, so those files are left
                    // out.
                    if (  int.TryParse(item.IDVersion, out ii))
                    {
                        items2.Add(item);
                    }
                }
                return items2;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Get Files on Cloud" + ex.Message);
                throw ex;
            }
        }


        /// <summary>
        /// Obtiene todos los IDVersion que existen en los servidores de Amazon S3 para el país indicado
        /// </summary>
        public static List<long> get_IDVersionesOnS3(int IDPais)
        {
            // Any download failure is swallowed, and the method returns whatever was parsed, which
            // is an empty list if the request failed.
            string resultado = "";
            List<long> ListadoIDVersiones = new List<long>();
            try
            {
                string url = "http://monitor.example/registrosmonitoreo/get_IDVersionesOnS3?IDPais=" + IDPais;
                using (System.Net.WebClient Cliente = new System.Net.WebClient())
                {
                    resultado = Cliente.DownloadString(url);
                }
                {
                    long ii = 0;
                    // Pieces that are not longs are skipped, e.g. "12,abc,34" gives [12, 34];
                    // long.TryParse accepts surrounding spaces.
                    foreach (var s in resultado.Split(','))
                    {
                        if (long.TryParse(s,out ii))
                        {
                            ListadoIDVersiones.Add(ii);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
            return ListadoIDVersiones;
        }

        /// <summary>
        /// Obtiene los clsS3Item .mpg de un determinado país cuyos IDVersion figuran como incompletos
        /// </summary>
        public static List<clsS3Item> get_IDVersionesOnS3_Incomplete(int IDPais,string strPais)
        {
            string resultado = "";
            // The cloud list is fetched outside the try, so a failure here reaches the caller. A
            // failure while fetching the incomplete IDs below is only logged; it leaves the ID
            // list empty, and the method returns no candidates.
            List<clsS3Item> ListaFinal = clsS3Item.GetFilesOnCloud(strPais);
            List<clsS3Item> ArchivosCandidatos = new List<clsS3Item>();
            List<long> ListadoIDVersiones = new List<long>();
            try
            {
                string url = "http://monitor.example/registrosmonitoreo/get_IDVersionesOnS3_Incomplete?IDPais=" + IDPais;
                using (System.Net.WebClient Cliente = new System.Net.WebClient())
                {
                    resultado = Cliente.DownloadString(url);
                }
                {
                    long ii = 0;
                    foreach (var s in resultado.Split(','))
                    {
                        if (long.TryParse(s, out ii))
                        {
                            ListadoIDVersiones.Add(ii);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            foreach (var IDVersion in ListadoIDVersiones)
            {
                // Compares IDVersion text with the ID's decimal form, e.g. 1234 matches "1234.mpg"
                // but not "1234.mp4". Only the first match per ID is taken, and IDs with no
                // matching file are skipped.
                clsS3Item Item = ListaFinal.Where(o => o.IDVersion == IDVersion.ToString() && o.Extension == ".mpg").FirstOrDefault();
                if (Item!=null)
                {
                    ArchivosCandidatos.Add(Item);
                }
            }
            return ArchivosCandidatos;
        }
    }
}
