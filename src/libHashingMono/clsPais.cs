/*
 * Holds a country record of numeric id, name and a TC value, plus a fixed built-in list of
 * countries. Lookups rebuild that list on each call and search it by id. An unknown id gives an
 * empty name, not an error.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace libHashingMono
{
    public class clsPais
    {
        public clsPais()
        {
        }


        #region "propiedades"
        public int IDPais { get; set; }
        public string Pais { get; set; }
        public double TC { get; set; }

        #endregion

        #region "constructores"
        /// <summary>
        /// _TC is an int stored in the double TC, so this constructor can only set whole values.
        /// </summary>
        public clsPais(int _IDPais, string _Nombre, int _TC)
        {
            IDPais = _IDPais;
            Pais = _Nombre;
            TC = _TC;
        }

        #endregion

        #region "Funciones Públicas"

        public string CadenaPais
        {
            get
            {
                // Gives a display string such as "52 - MEXICO".
                return this.IDPais + " - " + this.Pais;
            }
        }


        #endregion

        #region "Métodos STATIC"
        /// <summary>
        /// Returns a new list on each call, so callers may change it without touching other
        /// callers. Every entry has TC 1.
        /// </summary>
        public static List<clsPais> ListaPaises()
        {
            List<clsPais> Paises = new List<clsPais>();
            Paises.Add(new clsPais(1, "USA", 1));
            Paises.Add(new clsPais(52, "MEXICO", 1));
            Paises.Add(new clsPais(502, "GUATEMALA", 1));
            Paises.Add(new clsPais(503, "EL SALVADOR", 1));
            Paises.Add(new clsPais(504, "HONDURAS", 1));
            Paises.Add(new clsPais(505, "NICARAGUA", 1));
            Paises.Add(new clsPais(506, "COSTA RICA", 1));
            Paises.Add(new clsPais(507, "PANAMA", 1));
            Paises.Add(new clsPais(57, "COLOMBIA", 1));
            Paises.Add(new clsPais(593, "ECUADOR", 1));
            Paises.Add(new clsPais(51, "PERU", 1));
            Paises.Add(new clsPais(591, "BOLIVIA", 1));
            Paises.Add(new clsPais(56, "CHILE", 1));
            Paises.Add(new clsPais(54, "ARGENTINA", 1));
            Paises.Add(new clsPais(598, "URUGUAY", 1));
            Paises.Add(new clsPais(595, "PARAGUAY", 1));
            Paises.Add(new clsPais(58, "VENEZUELA", 1));
            Paises.Add(new clsPais(55, "BRASIL", 1));
            Paises.Add(new clsPais(809, "REP DOMINICANA", 1));
            Paises.Add(new clsPais(34, "ESPAÑA", 1));

            return Paises;
        }

        public static string GetCountryName(int IDCountry)
        {
            // Takes the first entry whose id matches.
            clsPais fCountry = clsPais.ListaPaises().Where(o => o.IDPais == IDCountry).FirstOrDefault();

            // An unknown id gives an empty string rather than null.
            if (fCountry == null)
                return "";

            return fCountry.Pais;
        }

        #endregion
    }
}
