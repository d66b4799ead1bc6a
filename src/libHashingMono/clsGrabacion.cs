/*
 * Models one recording by its channel, start time, numeric IDPais and source file, and converts
 * between those fields and a single numeric record ID. The ID is built as decimal text and then
 * parsed as a ulong: IDPais, the year minus 2000 in two digits, the day of year in three, hour and
 * minute in two each, and the channel in three. GetGrabacionFromIDRegistro slices that same text
 * back apart. Objects can also be filled from a recording file name or from a radio-style name
 * split on underscores. Most parsers catch their own errors and return either null or a partly
 * filled object.
 */
using System;
using System.IO;
/*Clase para Guardar el ID del registro Analizado*/

namespace libHashingMono
{
    public class clsGrabacion
    {
        public int Canal { get; set; }

        public DateTime HoraInicio { get; set; }
        public DateTime HoraFinal { get; set; }
        public int IDPais { get; set; }

        public string Archivo { get; set; }
        public ulong IDRegistro { get; set; }

        public double FileSize { get; set; }

        public string FileName { get; set; }
        /// <summary>
        /// Builds a new FileInfo from Archivo on every read. Returns null when Archivo is null or
        /// empty.
        /// </summary>
        public FileInfo FileInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(Archivo))
                {
                    return new FileInfo(Archivo);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Expects a name like "12_201503041530.ts": the part before the first underscore is the
        /// channel, and the next part starts with yyyyMMddHHmm. Example: channel 12, 2015-03-04
        /// 15:30 and IDPais 502 give IDRegistro 502150631530012, with 063 as the day of year. Any
        /// exception is logged and the object is returned with only the fields set before the
        /// failure. An empty Archivo fails at FileInfo.Name because FileInfo is then null.
        /// </summary>
        public static clsGrabacion GetGrabacionMyth(string Archivo, int IDPais)
        {
            clsGrabacion Grabacion = new clsGrabacion();

            try
            {
                Grabacion.IDPais = IDPais;

                Grabacion.Archivo = Archivo;

                int Anio, Mes, Dia, Hora, Minuto;

                //Extraer la hora de la grabacion
                string FileName = Grabacion.FileInfo.Name;
                string[] parts = FileName.Split('_');

                //Capturar el canal
                Grabacion.Canal = Convert.ToInt32(parts[0]);

                //Capturar la hora inicial de la grabacion
                Anio = Convert.ToInt32(parts[1].Substring(0, 4));
                Mes = Convert.ToInt32(parts[1].Substring(4, 2));
                Dia = Convert.ToInt32(parts[1].Substring(6, 2));
                Hora = Convert.ToInt32(parts[1].Substring(8, 2));
                Minuto = Convert.ToInt32(parts[1].Substring(10, 2));

                Grabacion.HoraInicio = new DateTime(Anio, Mes, Dia, Hora, Minuto, 00);

                //Generar el ID de registro
                string strIDRegistro = IDPais.ToString() +
                                        (Grabacion.HoraInicio.Year - 2000).ToString("00") +
                                        Grabacion.HoraInicio.DayOfYear.ToString("000") + //dia del año
                                        Grabacion.HoraInicio.Hour.ToString("00") +
                                        Grabacion.HoraInicio.Minute.ToString("00") +
                                        Grabacion.Canal.ToString("000");

                ulong IDRegistro;
                // A year before 2000 or a negative IDPais puts a minus sign into the text, so the
                // parse fails and the ID becomes 0. The check below treats 0 as the failure
                // marker.
                if (!ulong.TryParse(strIDRegistro, out IDRegistro))
                {
                    IDRegistro = 0;
                }

                Grabacion.IDRegistro = IDRegistro;

                if (Grabacion.IDRegistro == 0)
                {
                    System.Console.WriteLine("No pudimos procesar el IDRegistro");
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine("No se puede crear el Objeto Grabacion {0} \nError:{1} ", Archivo, e.Message);
            }

            return Grabacion;
        }

        /// <summary>
        /// Uses the same layout as GetGrabacionMyth, but hour and minute come from separate
        /// arguments and only Year and DayOfYear are read from Fecha. On a failed parse TryParse
        /// leaves 0, which is returned.
        /// </summary>
        public static ulong ConstruirIDRegistro(int IDPais, DateTime Fecha, int IDCanal, int Hora, int Minutes)
        {
            string strIDRegistro = IDPais.ToString() +
                                        (Fecha.Year - 2000).ToString("00") +
                                        Fecha.DayOfYear.ToString("000") + //dia del año
                                        Hora.ToString("00") +
                                        Minutes.ToString("00") +
                                        IDCanal.ToString("000");

            ulong IDRegistro;
            ulong.TryParse(strIDRegistro, out IDRegistro);

            return IDRegistro;
        }

        public static clsGrabacion GetGrabacionFromIDRegistro(string strIDRegistro)
        {
            try
            {
                ulong IDRegistro = 0;

                // A non-numeric string returns null before any slicing. A string too short for a
                // substring throws, and the catch turns that into null.
                if (!ulong.TryParse(strIDRegistro, out IDRegistro))
                {
                    return null;
                }

                clsGrabacion Grabacion = new clsGrabacion();

                // Decoding assumes exactly three IDPais digits: positions 0-2 IDPais, 3-4 year,
                // 5-7 day of year, 8-9 hour, 10-11 minute and 12-14 channel. For 502150631530012
                // this gives IDPais 502, year 2015, day 63 (4 March), 15:30 and channel 12.
                Grabacion.IDPais = Convert.ToInt32(strIDRegistro.Substring(0, 3));

                int Anio = Convert.ToInt32(strIDRegistro.Substring(3, 2)) + 2000;
                int DiaDelAnio = Convert.ToInt32(strIDRegistro.Substring(5, 3));
                int Hora, Minutos;

                // The day of year is added as days to 1 January, so DateTime itself handles leap
                // years.
                Grabacion.HoraInicio = new DateTime(Anio, 1, 1).AddDays(DiaDelAnio - 1);

                Hora = Convert.ToInt32(strIDRegistro.Substring(8, 2));
                Minutos = Convert.ToInt32(strIDRegistro.Substring(10, 2));

                Grabacion.HoraInicio = Grabacion.HoraInicio.AddHours(Hora).AddMinutes(Minutos);

                Grabacion.Canal = Convert.ToInt32(strIDRegistro.Substring(12, 3));

                Grabacion.IDRegistro = Convert.ToUInt64(strIDRegistro);

                return Grabacion;
            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
                return null;
            }
        }

        public static clsGrabacion GetFromIDRegistro(ulong IDRegistro)
        {
            try
            {
                // ulong.ToString writes no leading zeros, so the leading digits must be the IDPais
                // digits, as the builders above produce.
                return GetGrabacionFromIDRegistro(IDRegistro.ToString());

            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
                return null;
            }
        }

        #region "Radio"


        /// <summary>
        /// Takes the first space-separated word and strips "CANAL" from it, so "CANAL7 X" gives 7.
        /// Any parse failure yields 0.
        /// </summary>
        public static int GetIDCanalTV(string Cadena)
        {
            int Canal = 0;

            try
            {
                string[] s = Cadena.Split(' ');
                Canal = Convert.ToInt32(s[0].Replace("CANAL", ""));
                return Canal;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads names like "GT_x_12_04_03_2015_15_30.mp3", where parts 2 to 7 are channel, day,
        /// month, year, hour and minute. The minute is taken before the first dot. IDRegistro is
        /// not set here.
        /// </summary>
        public static clsGrabacion GetFromRadioString(String Cadena)
        {
            clsGrabacion Grabacion = new clsGrabacion();

            try
            {
                int Year, Month, Day, Hour, Minutes;

                string[] parts = Cadena.Split('_');

                Grabacion.Canal = Convert.ToInt32(parts[2]);

                Day = Convert.ToInt32(parts[3]);
                Month = Convert.ToInt32(parts[4]);
                Year = Convert.ToInt32(parts[5]);

                Hour = Convert.ToInt32(parts[6]);

                string[] parts2 = parts[7].Split('.');
                Minutes = Convert.ToInt32(parts2[0]);

                Grabacion.HoraInicio = new DateTime(Year, Month, Day, Hour, Minutes, 00);

                // The prefix before the first underscore, compared case-insensitively, picks
                // IDPais from the five codes below, and any other prefix leaves it 0. The prefix
                // is matched only after the date parses, so a malformed date also leaves IDPais at
                // 0 and the partly filled object is returned.
                switch (parts[0].ToUpper())
                {
                    case "GT":
                        Grabacion.IDPais = 502;
                        break;
                    case "ES":
                        Grabacion.IDPais = 503;
                        break;
                    case "HN":
                        Grabacion.IDPais = 504;
                        break;
                    case "NI":
                        Grabacion.IDPais = 505;
                        break;
                    case "CR":
                        Grabacion.IDPais = 506;
                        break;
                }
            }
            catch (Exception)
            {

            }

            return Grabacion;
        }

        #endregion
    }

}
