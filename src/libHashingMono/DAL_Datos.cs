/*
 * Stores and reads video hash data and processing logs in a MySQL database through static methods,
 * each of which opens its own short-lived connection from one shared connection string. Most
 * writers replace rather than add: a single command text deletes the rows for a key and then
 * inserts the new ones, so repeating a call leaves one current set. Readers fill a DataTable, turn
 * columns or delimited Texto values into clsFileHash or clsHashColor lists, and sort them in
 * memory. Most methods call HayInternet first and report problems as returned text or an out Error
 * string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using System.Diagnostics;
using System.IO;
namespace libHashingMono
{
    /// <summary>
    /// All members are static and share connBase, so instances carry no state of their own.
    /// </summary>
    public class DAL_Datos
    {

        // The connection string is the "dbphash" setting in the .config file of the program that
        // loads this library.
        private static string connBase = System.Configuration.ConfigurationManager.ConnectionStrings["dbphash"]?.ConnectionString;


        /// <summary>
        /// Nothing is initialised here; callers use the static methods directly.
        /// </summary>
        public DAL_Datos()
        {
        }

        /// <summary>
        /// Returns each distinct IDVersion found in tbl_DetalleVersiones2, across all countries, in
        /// ascending order. Without connectivity it returns an empty list with Error "No internet
        /// access". If the database step throws, the message is printed and copied to Error, and
        /// the list holds whatever rows were converted before the exception.
        /// </summary>
        public static List<ulong> GetVersionesConHuellasEnDB(out string Error)
        {
            // Error starts empty, so callers can treat an empty string as success.
            Error = "";
            List<ulong> L = new List<ulong>();
            // The check sits before the try, so an offline call never builds a connection.
            if (!HayInternet()) { Error = "No internet access"; return L; }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    string sql = "SELECT IDVersion  FROM tbl_DetalleVersiones2  Group By IDVersion Order By IDVersion ";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    // CommandTimeout is in seconds, so 3600 lets a query run up to one hour. Every
                    // command in this class uses the same value.
                    cmd.CommandTimeout = 3600;
                    DataTable dt = new DataTable();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    // Fill opens the closed connection itself and closes it again afterwards,
                    // which is why no explicit Open appears in the readers.
                    da.Fill(dt);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // GROUP BY makes each IDVersion appear once, and ORDER BY keeps the list
                        // ascending.
                        L.Add(Convert.ToUInt64(dt.Rows[i]["IDVersion"]));
                    }
                }
            }
            catch (Exception Ex) { Console.WriteLine(Ex.Message); Error = Ex.Message; }
            return L;
        }

        /// <summary>
        /// Returns one clsFileHash per Huella row for versions whose tbl_BaseVersiones row has the
        /// given IDPais and esVigente=1. The rows are ordered by IDVersion, so all rows of one
        /// version are contiguous. Errors are handled as in GetVersionesConHuellasEnDB.
        /// </summary>
        public static List<clsFileHash> GetHuellasVersionAll(int IDPais, out string Error)
        {
            Error = "";
            List<clsFileHash> L = new List<clsFileHash>();
            if (!HayInternet()) { Error = "No internet access"; return L; }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    string sql = "SELECT Huella, IDFrame, tbl_DetalleVersiones2.IDVersion  FROM `tbl_DetalleVersiones2` Inner Join tbl_BaseVersiones On tbl_BaseVersiones.IDVersion = tbl_DetalleVersiones2.IDVersion  Where IDPais=" +
                        IDPais + " and esVigente=1  Order By tbl_DetalleVersiones2.IDVersion";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    DataTable dt = new DataTable();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    da.Fill(dt);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        clsFileHash obj = new clsFileHash();
                        obj.ID = Convert.ToUInt64(dt.Rows[i]["IDVersion"]);
                        // Columns are read by position: index 1 is IDFrame and index 0 is Huella,
                        // matching the SELECT order. Reordering the select list would swap these
                        // two values.
                        obj.IDFrame = Convert.ToInt32(dt.Rows[i][1]);
                        obj.Hash = Convert.ToUInt64(dt.Rows[i][0]);
                        L.Add(obj);
                    }
                }
            }
            catch (Exception Ex) { Console.WriteLine(Ex.Message); Error = Ex.Message; }
            return L;
        }

        /// <summary>
        /// Reads the tbl_Cortes intervals stored for one IDRegistro, which IngresarAnalisisCorte
        /// writes, and returns them sorted by HoraI. Unlike the two readers above, an exception
        /// here only sets Error and is not printed.
        /// </summary>
        public static List<clsBloquePrograma> GetBloquesByIDRegistro(ulong IDRegistro, out string Error)
        {
            Error = "";
            List<clsBloquePrograma> L = new List<clsBloquePrograma>();
            if (!HayInternet()) { Error = "No internet access"; return L; }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    string sql = "SELECT IDRegistro, HoraI,HoraF FROM `tbl_Cortes`  Where IDRegistro =" + IDRegistro;

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    DataTable dt = new DataTable();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    da.Fill(dt);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        clsBloquePrograma obj = new clsBloquePrograma();
                        obj.IDRegistro = Convert.ToUInt64(dt.Rows[i]["IDRegistro"]);
                        obj.HoraI = Convert.ToDateTime(dt.Rows[i]["HoraI"]);
                        obj.HoraF = Convert.ToDateTime(dt.Rows[i]["HoraF"]);
                        L.Add(obj);
                    }
                }
            }
            catch (Exception Ex) { Error = Ex.Message; }
            // The sort runs even after a failure, so the caller always gets a sorted list,
            // possibly empty.
            return L.OrderBy(o => o.HoraI).ToList();
        }

        /// <summary>
        /// Replaces all tbl_DetalleVersiones2 rows for IDVersion with one row whose Texto is the
        /// whole list serialised by clsFileHash.ConvertListToText; get_HuellasVersionPHASH reads
        /// that Texto back. The delete filters on IDVersion alone, so rows of that version under
        /// any IDPais are removed. Returns "OK" or the exception message.
        /// </summary>
        public static string InsertHuellasVersion2(int IDVersion, List<clsFileHash> lstHuellas, int IDPais)
        {
            if (!HayInternet()) { return "No internet access"; }
            string R = "";

            string HuellasTexto = clsFileHash.ConvertListToText(lstHuellas);
            try
            {
                // The delete and the insert are one command text separated by ';' and run in one
                // ExecuteNonQuery call, so a second call for the same IDVersion replaces the row
                // instead of adding another.
                string sql = "Delete From tbl_DetalleVersiones2 Where IDVersion=" + IDVersion + ";";
                sql = sql + "Insert Into tbl_DetalleVersiones2(IDVersion, IDPais, Texto) Values (" + IDVersion + "," + IDPais + ",@Texto)";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    // The potentially large Texto is passed as a parameter, while the integer ids
                    // are concatenated into the SQL text.
                    cmd.Parameters.Add(new MySqlParameter("@Texto", HuellasTexto));
                    cmd.CommandTimeout = 3600;
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                R = "OK";
            }
            catch (Exception Ex) { R = Ex.Message; }

            return R;
        }

        /// <summary>
        /// Reads a CSV file of clsHashColor records, groups them by their ID value, which is used
        /// as Cuadrante, and stores each group's CSV as one tbl_DetalleVersiones3 row keyed by
        /// IDVersion, Cuadrante and IDPais. Tiempo gets the elapsed seconds on every exit after the
        /// connectivity check. A file that yields no records returns "No hay huellas". An exception
        /// returns its message followed by the last SQL text built.
        /// </summary>
        public static string InsertHuellasVersion3(int IDPais, int IDVersion, string ArchivoConHuellas, out double Tiempo)
        {
            Tiempo = 0;
            if (!HayInternet()) { return "No internet access"; }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string sql = "";
            string resultado = "OK";

            try
            {

                string Texto = File.ReadAllText(ArchivoConHuellas);
                // The file read and the parse are inside the try, so a missing or unreadable file
                // comes back as an error string, not an exception.
                List<clsHashColor> huellas = clsHashColorOperations.GetListFromCSV(Texto);

                if (huellas.Count == 0)
                {
                    Tiempo = sw.Elapsed.TotalSeconds;
                    // Tiempo is set before returning, so the caller gets elapsed seconds even for
                    // an empty file.
                    return "No hay huellas";
                }
                // Distinct keeps the order in which IDs first appear, so groups are written in
                // that order. For example, IDs 3,1,3,2 are written as Cuadrante 3, then 1, then 2.
                var dist = huellas.Select(o => o.ID).Distinct();
                foreach (int Cuadrante in dist)
                {
                    // Each group rescans the whole list, so the work grows with the number of
                    // records times the number of distinct IDs.
                    List<clsHashColor> data = huellas.Where(o => o.ID == Cuadrante).ToList();
                    string TextoCuadrante = clsHashColorOperations.ListToCSV(data);
                    // Each Cuadrante gets its own connection and command. If one fails, groups
                    // already written stay in the table and the loop stops at the failing group.
                    using (MySqlConnection conn = new MySqlConnection(connBase))
                    {
                        sql = "Delete From tbl_DetalleVersiones3 Where IDVersion=" + IDVersion + " and Cuadrante=" + Cuadrante + " and IDPais=" + IDPais + ";" +
                            "Insert Into tbl_DetalleVersiones3(IDVersion,Cuadrante, Texto, IDPais) Values(@IDVersion,@Cuadrante,@Detalle, " + IDPais + ")";
                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(sql, conn);
                        MySqlParameter prm1 = new MySqlParameter("@IDVersion", IDVersion);
                        MySqlParameter prm2 = new MySqlParameter("@Cuadrante", Cuadrante);
                        MySqlParameter prm3 = new MySqlParameter("@Detalle", TextoCuadrante);
                        cmd.Parameters.Add(prm1);
                        cmd.Parameters.Add(prm2);
                        cmd.Parameters.Add(prm3);

                        cmd.CommandTimeout = 3600;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                    // Minutes and Seconds are components of the elapsed time, so 75 seconds prints
                    // as 01:15, and the minutes wrap after an hour.
                    Console.WriteLine("Ingreso de Datos en DB para IDVersion {2} en {0:00}:{1:00}",
                        sw.Elapsed.Minutes, sw.Elapsed.Seconds, IDVersion);
                    Tiempo = sw.Elapsed.TotalSeconds;
                    resultado = "OK";
                }
            }
            catch (Exception Ex)
            {
                Tiempo = sw.Elapsed.TotalSeconds;
                // The SQL appended here is the last command built, which shows the Cuadrante in
                // progress. It is empty if the failure came before the loop, for example while
                // reading the file.
                resultado = Ex.Message + " " + sql;
            }


            return resultado;
        }

        /// <summary>
        /// Works like InsertHuellasVersion3, except that each Cuadrante's CSV is written to a file
        /// "{IDVersion}_{Cuadrante}.txt" beside the input file and sent through
        /// clsAWSS3.UploadFile. tbl_detalleversiones4 then receives only the record count and a
        /// size value, not the text. Any upload result other than "OK" ends the call at once with a
        /// message naming the version and the Cuadrante.
        /// </summary>
        public static string InsertHuellasVersion4(int IDPais, int IDVersion, string ArchivoConHuellas, out double Tiempo)
        {
            Tiempo = 0;
            if (!HayInternet()) { return "No internet access"; }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string sql = "";
            string resultado = "OK";

            try
            {

                string Texto = File.ReadAllText(ArchivoConHuellas);
                List<clsHashColor> huellas = clsHashColorOperations.GetListFromCSV(Texto);

                if (huellas.Count == 0)
                {
                    Tiempo = sw.Elapsed.TotalSeconds;
                    return "No hay huellas";
                }
                var dist = huellas.Select(o => o.ID).Distinct();
                foreach (int Cuadrante in dist)
                {
                    List<clsHashColor> data = huellas.Where(o => o.ID == Cuadrante).ToList();
                    // The file name does not include IDPais, and the file goes in the input file's
                    // folder; WriteAllText overwrites any existing file with that name.
                    string NombreArchivo = IDVersion + "_" + Cuadrante + ".txt";
                    string TextoCuadrante = clsHashColorOperations.ListToCSV(data);

                    FileInfo fi = new FileInfo(ArchivoConHuellas);
                    string FileNamePath = Path.Combine(fi.DirectoryName, NombreArchivo);
                    File.WriteAllText(FileNamePath, TextoCuadrante);
                    // FileInfo is created after the write, so Length below reports the size of the
                    // text just written.
                    FileInfo fiArchivo = new FileInfo(FileNamePath);

                    // The out Tiempo set by the upload is later replaced by the stopwatch total,
                    // so the caller sees overall elapsed seconds, not upload time.
                    string rs = clsAWSS3.UploadFile(FileNamePath, "sarv", "huellas_versiones/" + IDPais, out Tiempo);
                    if (rs != "OK")
                    {
                        // This early return comes before File.Delete, so the per-Cuadrante file
                        // stays on disk in that case.
                        resultado = "No puedo cargar las huellas de la version " + IDVersion + " cuadrante " + Cuadrante + ": " + rs;
                        return resultado;
                    }
                    using (MySqlConnection conn = new MySqlConnection(connBase))
                    {
                        sql = "Delete From tbl_detalleversiones4 Where IDVersion=" + IDVersion + " and Cuadrante=" + Cuadrante + " and IDPais=" + IDPais + ";" +
                            "Insert Into tbl_detalleversiones4(IDVersion,Cuadrante, IDPais, NumHuellas,TamanoFile)  Values(" + IDVersion + "," + Cuadrante + "," + IDPais + "," + data.Count + ",@TamanoFile)";


                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(sql, conn);
                        // The size stored is bytes divided by 1E5; for example, a 250000-byte file
                        // is recorded as 2.5. InsertHuellasProgramacion4 divides by 1E6 instead,
                        // so the two TamanoFile columns use different scales.
                        cmd.Parameters.Add(new MySqlParameter("@TamanoFile", fiArchivo.Length / 1E5));
                        cmd.CommandTimeout = 3600;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                    Console.WriteLine("Ingreso de Datos en DB para IDVersion {2} en {0:00}:{1:00}",
                        sw.Elapsed.Minutes, sw.Elapsed.Seconds, IDVersion);
                    // The temporary file is removed only after both the upload and the database
                    // step have succeeded.
                    File.Delete(FileNamePath);

                    Tiempo = sw.Elapsed.TotalSeconds;
                    resultado = "OK";
                }
            }
            catch (Exception Ex)
            {
                Tiempo = sw.Elapsed.TotalSeconds;
                // As in InsertHuellasVersion3, the message carries the last SQL built, so it also
                // shows which Cuadrante's row was being replaced.
                resultado = Ex.Message + " " + sql;
            }


            return resultado;
        }


        /// <summary>
        /// Builds, but does not run, SQL text that would replace the tbl_DetalleVersiones2 rows for
        /// IDVersion with one (IDVersion, IDFrame, Huella) tuple per list item. A null list or one
        /// with fewer than 5 items returns an empty string with an empty error. Without
        /// connectivity, the error text itself is returned as the command string. The error out
        /// parameter serves as a progress trace and is reset on success, so after an exception it
        /// shows how far the loop got.
        /// </summary>
        [Obsolete]
        private static string ComandoInsertDetalleHuellasVersion(int IDVersion, List<clsFileHash> lst, out string error)
        {
            error = "";
            if (!HayInternet()) { error = "No internet access"; return error; }
            try
            {
                if (lst == null) { return ""; }
                if (lst.Count < 5) { return ""; }

                error = error + "Verificado lst:" + lst.Count;
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("Delete From tbl_DetalleVersiones2 Where IDVersion=" + IDVersion + ";");

                sb.Append("Insert Into tbl_DetalleVersiones2 (IDVersion,IDFrame, Huella) Values ");

                clsFileHash Hash = null;
                // The loop stops one short, so every tuple except the last ends with ','. The last
                // one is appended below with ';'. With 5 items, items 0 through 3 get commas and
                // item 4 closes the statement.
                for (int i = 0; i < lst.Count - 1; i++)
                {
                    error = "Haciendo huella " + i;
                    Hash = lst[i];
                    sb.Append("(" + IDVersion.ToString() + "," + Hash.IDFrame + "," + Hash.Hash.ToString() + "),");
                }
                error = error + " Primera parte del sql finalizada  ";

                Hash = lst[lst.Count - 1];
                sb.Append("(" + IDVersion.ToString() + "," + Hash.IDFrame + "," + Hash.Hash.ToString() + ");");
                error = "";
                return sb.ToString();
            }
            catch (Exception Ex) { error = error + Ex.Message; }

            return "";
        }

        /// <summary>
        /// Replaces the tbl_BaseProgramacion row for nR.IDRegistro with one built from the
        /// clsGrabacion and the timing arguments. On failure it prints the message together with
        /// the SQL and returns "Error en Ingreso RegistroBase " plus the message.
        /// </summary>
        public static string InsertRegistroBase(clsGrabacion nR, DateTime HoraInicio, DateTime HoraFinal, int NumeroHuellas, string Comentario,
            int IDComputadora, string NombrePrograma)
        {
            if (!HayInternet()) { return "No internet access"; }
            string sql = "";
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    sql = "Delete From tbl_BaseProgramacion Where IDRegistro=" + nR.IDRegistro + ";Insert Into tbl_BaseProgramacion (" +
                        "Canal, Fecha, Hora, IDMedio, IDPais, IDRegistro, IDComputadora, HoraInicio, HoraFinal,HoraCreacion, " +
                        "TiempoProceso, NumeroHuellas, Comentario, NombrePrograma)  Values (" +
                        "@Canal, @Fecha, @Hora, @IDMedio, @IDPais, @IDRegistro, @IDComputadora, @HoraInicio, @HoraFinal,@HoraCreacion, " +
                        "@TiempoProceso, @NumeroHuellas, @Comentario, @NombrePrograma)";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    MySqlParameter prm1 = new MySqlParameter("@Canal", nR.Canal);
                    // Fecha and Hora come from the recording's own HoraInicio, while the
                    // HoraInicio and HoraFinal columns come from the arguments converted to UTC.
                    // Both IDMedio and Canal receive nR.Canal.
                    MySqlParameter prm2 = new MySqlParameter("@Fecha", nR.HoraInicio.Date);
                    MySqlParameter prm3 = new MySqlParameter("@Hora", nR.HoraInicio);
                    MySqlParameter prm4 = new MySqlParameter("@IDMedio", nR.Canal);
                    MySqlParameter prm5 = new MySqlParameter("@IDPais", nR.IDPais);
                    MySqlParameter prm6 = new MySqlParameter("@IDRegistro", nR.IDRegistro);
                    MySqlParameter prm7 = new MySqlParameter("@IDcomputadora", IDComputadora);
                    MySqlParameter prm8 = new MySqlParameter("@HoraInicio", HoraInicio.ToUniversalTime());
                    MySqlParameter prm9 = new MySqlParameter("@HoraFinal", HoraFinal.ToUniversalTime());
                    // HoraCreacion is the moment of the call, in UTC.
                    MySqlParameter prmA = new MySqlParameter("@HoraCreacion", DateTime.Now.ToUniversalTime());
                    // TiempoProceso is measured in minutes from the unconverted arguments; for
                    // example, 10:00 to 10:45 gives 45.0. A HoraFinal earlier than HoraInicio
                    // gives a negative value.
                    MySqlParameter prmB = new MySqlParameter("@TiempoProceso", (HoraFinal - HoraInicio).TotalMinutes);
                    MySqlParameter prmC = new MySqlParameter("@NumeroHuellas", NumeroHuellas);
                    MySqlParameter prmD = new MySqlParameter("@Comentario", Comentario);
                    MySqlParameter prmE = new MySqlParameter("@NombrePrograma", NombrePrograma);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(prm3);
                    cmd.Parameters.Add(prm4);
                    cmd.Parameters.Add(prm5);
                    cmd.Parameters.Add(prm6);
                    cmd.Parameters.Add(prm7);
                    cmd.Parameters.Add(prm8);
                    cmd.Parameters.Add(prm9);
                    cmd.Parameters.Add(prmA);
                    cmd.Parameters.Add(prmB);
                    cmd.Parameters.Add(prmC);
                    cmd.Parameters.Add(prmD);
                    cmd.Parameters.Add(prmE);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error en Ingreso RegistroBase " + Ex.Message + " sql=" + sql);
                return "Error en Ingreso RegistroBase " + Ex.Message;
            }
        }

        /// <summary>
        /// Appends Mensaje to the existing Comentario of the row with nR.IDRegistro, separated by
        /// one space, using MySQL CONCAT; for example, "inicio" plus "fin" becomes "inicio fin". If
        /// no row matches, nothing changes and "OK" is still returned.
        /// </summary>
        public static string UpdateStatusEnRegistroBase(clsGrabacion nR, string Mensaje)
        {
            if (!HayInternet()) { return "No internet access"; }
            try
            {
                string Sql = "";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    Sql = "Update tbl_BaseProgramacion Set Comentario= CONCAT(Comentario ,' ', @Mensaje" +
                        ") Where IDRegistro=" + nR.IDRegistro;
                    MySqlCommand cmd = new MySqlCommand(Sql, conn);
                    cmd.Parameters.Add(new MySqlParameter("@Mensaje", Mensaje));
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception Ex) { return Ex.Message; }
            return "OK";
        }


        /// <summary>
        /// Replaces the single tbl_DetalleProgramacion2 row for IDRegistro with the whole hash list
        /// serialised by clsFileHash.ConvertListToText; get_HuellasProgramacionPHASH is the
        /// matching reader. An empty list returns "No hay huellas" without touching the table, so
        /// any earlier row stays.
        /// </summary>
        public static string InsertHuellasProgramacion(int IDPais, ulong IDRegistro, List<clsFileHash> huellas, out double Tiempo)
        {
            Tiempo = 0;
            if (!HayInternet()) { return "No internet access"; }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string sql = "";
            string resultado = "";

            try
            {
                // A null list throws here; the exception is caught below, so the result is its
                // message followed by an empty SQL string.
                if (huellas.Count == 0)
                {
                    Tiempo = sw.Elapsed.TotalSeconds;
                    return "No hay huellas";
                }
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    sql = "Delete From tbl_DetalleProgramacion2 Where IDRegistro=" + IDRegistro + ";" +
                        "Insert Into tbl_DetalleProgramacion2(IDRegistro, Texto) Values(@IDRegistro,@Detalle)";

                    string Texto = clsFileHash.ConvertListToText(huellas);

                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    MySqlParameter prm1 = new MySqlParameter("@IDRegistro", IDRegistro);
                    MySqlParameter prm2 = new MySqlParameter("@Detalle", Texto);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.CommandTimeout = 3600;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                // This console line reports total elapsed time in the same minutes:seconds form as
                // the other writers.
                Console.WriteLine("Ingreso de Datos en DB en {0:00}:{1:00}", sw.Elapsed.Minutes, sw.Elapsed.Seconds);
                Tiempo = sw.Elapsed.TotalSeconds;
                resultado = "OK";
            }
            catch (Exception Ex)
            {
                Tiempo = sw.Elapsed.TotalSeconds;
                resultado = Ex.Message + " " + sql;
            }


            return resultado;
        }

        /// <summary>
        /// Stores only the records whose ID equals Cuadrante, as one tbl_DetalleProgramacion3 row
        /// for (IDRegistro, Cuadrante) that replaces the previous one. The empty check covers the
        /// whole list, so if no record has that ID, the row is still replaced with whatever
        /// ListToCSV returns for an empty list.
        /// </summary>
        public static string InsertHuellasProgramacion3(int IDPais, ulong IDRegistro, List<clsHashColor> huellas,
            int Cuadrante, out double Tiempo)
        {
            Tiempo = 0;
            if (!HayInternet()) { return "No internet access"; }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string sql = "";
            string resultado = "";

            try
            {
                if (huellas.Count == 0)
                {
                    Tiempo = sw.Elapsed.TotalSeconds;
                    return "No hay huellas";
                }
                var data = huellas.Where(o => o.ID == Cuadrante).ToList();
                string Texto = clsHashColorOperations.ListToCSV(data);

                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    sql = "Delete From tbl_DetalleProgramacion3 Where IDRegistro=" + IDRegistro + " and Cuadrante=" + Cuadrante + ";" +
                        "Insert Into tbl_DetalleProgramacion3(IDRegistro,Cuadrante, Texto) Values(@IDRegistro,@Cuadrante,@Detalle)";

                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    MySqlParameter prm1 = new MySqlParameter("@IDRegistro", IDRegistro);
                    MySqlParameter prm2 = new MySqlParameter("@Cuadrante", Cuadrante);
                    MySqlParameter prm3 = new MySqlParameter("@Detalle", Texto);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(prm3);

                    cmd.CommandTimeout = 3600;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                Console.WriteLine("Ingreso de Datos en DB en {0:00}:{1:00}", sw.Elapsed.Minutes, sw.Elapsed.Seconds);
                Tiempo = sw.Elapsed.TotalSeconds;
                resultado = "OK";
            }
            catch (Exception Ex)
            {
                Tiempo = sw.Elapsed.TotalSeconds;
                resultado = Ex.Message + " " + sql;
            }


            return resultado;
        }

        /// <summary>
        /// Reads a CSV file of clsHashColor records and, for each distinct ID, replaces the
        /// tbl_DetalleProgramacion3 row for (IDRegistro, Cuadrante). This is the same storage
        /// InsertHuellasProgramacion3 writes for one Cuadrante, done here for every Cuadrante in
        /// the file. Timing, empty-file handling and error results follow InsertHuellasVersion3.
        /// </summary>
        public static string IngresarHuellasColor(int IDPais, ulong IDRegistro, string ArchivoConHuellas, out double Tiempo)
        {
            Tiempo = 0;
            if (!HayInternet()) { return "No internet access"; }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string sql = "";
            string resultado = "OK";

            try
            {

                string Texto = File.ReadAllText(ArchivoConHuellas);
                List<clsHashColor> huellas = clsHashColorOperations.GetListFromCSV(Texto);

                if (huellas.Count == 0)
                {
                    Tiempo = sw.Elapsed.TotalSeconds;
                    return "No hay huellas";
                }
                var dist = huellas.Select(o => o.ID).Distinct();
                foreach (int Cuadrante in dist)
                {
                    List<clsHashColor> data = huellas.Where(o => o.ID == Cuadrante).ToList();
                    string TextoCuadrante = clsHashColorOperations.ListToCSV(data);
                    using (MySqlConnection conn = new MySqlConnection(connBase))
                    {
                        sql = "Delete From tbl_DetalleProgramacion3 Where IDRegistro=" + IDRegistro + " and Cuadrante=" + Cuadrante + ";" +
                            "Insert Into tbl_DetalleProgramacion3(IDRegistro,Cuadrante, Texto) Values(@IDRegistro,@Cuadrante,@Detalle)";
                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(sql, conn);
                        MySqlParameter prm1 = new MySqlParameter("@IDRegistro", IDRegistro);
                        MySqlParameter prm2 = new MySqlParameter("@Cuadrante", Cuadrante);
                        MySqlParameter prm3 = new MySqlParameter("@Detalle", TextoCuadrante);
                        cmd.Parameters.Add(prm1);
                        cmd.Parameters.Add(prm2);
                        cmd.Parameters.Add(prm3);

                        cmd.CommandTimeout = 3600;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                    Console.WriteLine("Ingreso de Datos en DB en {0:00}:{1:00}",
                        sw.Elapsed.Minutes, sw.Elapsed.Seconds);
                    Tiempo = sw.Elapsed.TotalSeconds;
                    resultado = "OK";
                }
            }
            catch (Exception Ex)
            {
                Tiempo = sw.Elapsed.TotalSeconds;
                resultado = Ex.Message + " " + sql;
            }


            return resultado;
        }

        /// <summary>
        /// File-based counterpart of IngresarHuellasColor. Each Cuadrante's CSV is written to
        /// "{IDRegistro}_{Cuadrante}.txt" beside the input, uploaded through clsAWSS3.UploadFile
        /// under "huellas_programacion", and then recorded in tbl_DetalleProgramacion4 with record
        /// count, size, channel and start time. An upload failure returns at once with a message.
        /// The delete key here is (IDRegistro, Cuadrante), without IDPais.
        /// </summary>
        public static string InsertHuellasProgramacion4(int IDPais, ulong IDRegistro, string ArchivoConHuellas, out double Tiempo)
        {
            Tiempo = 0;
            if (!HayInternet()) { return "No internet access"; }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string sql = "";
            string resultado = "OK";

            try
            {
                // The recording is loaded before the file, so its Canal and HoraInicio can fill
                // IDCanal and FechaHora. An exception from this lookup ends the call as an error
                // string.
                clsGrabacion objG = clsGrabacion.GetFromIDRegistro(IDRegistro);
                string Texto = File.ReadAllText(ArchivoConHuellas);
                List<clsHashColor> huellas = clsHashColorOperations.GetListFromCSV(Texto);

                if (huellas.Count == 0)
                {
                    Tiempo = sw.Elapsed.TotalSeconds;
                    return "No hay huellas";
                }
                // sw2 times each step separately (upload, then database) for the console, while sw
                // keeps the running total returned in Tiempo.
                Stopwatch sw2 = new Stopwatch();
                var dist = huellas.Select(o => o.ID).Distinct();
                foreach (int Cuadrante in dist)
                {
                    sw2.Restart();
                    List<clsHashColor> data = huellas.Where(o => o.ID == Cuadrante).ToList();
                    string TextoCuadrante = clsHashColorOperations.ListToCSV(data);

                    FileInfo fi = new FileInfo(ArchivoConHuellas);
                    // As in the version upload, WriteAllText overwrites any file with this name,
                    // and the file stays behind if the upload fails.
                    string FileNamePath = Path.Combine(fi.DirectoryName, IDRegistro + "_" + Cuadrante + ".txt");
                    File.WriteAllText(FileNamePath, TextoCuadrante);
                    FileInfo fiArchivo = new FileInfo(FileNamePath);

                    string rs = clsAWSS3.UploadFile(FileNamePath, "sarv", "huellas_programacion", out Tiempo);
                    if (rs != "OK")
                    {
                        resultado = "No puedo cargar las huellas del Programa " + IDRegistro + " cuadrante " + Cuadrante + ": " + rs;
                        return resultado;
                    }

                    Console.WriteLine("Carga de archivo de huellas color a S3 en " + sw2.Elapsed.TotalSeconds + " sec.");
                    sw2.Restart();
                    using (MySqlConnection conn = new MySqlConnection(connBase))
                    {
                        sql = " Delete From tbl_DetalleProgramacion4 Where IDRegistro=" + IDRegistro + " and Cuadrante=" + Cuadrante + "; " +
                            "Insert Into tbl_DetalleProgramacion4(IDRegistro,Cuadrante, IDPais, NumHuellas,TamanoFile,IDCanal, FechaHora)  Values(" +
                            IDRegistro + "," + Cuadrante + "," + IDPais + "," + data.Count + ",@TamanoFile," + objG.Canal + ",@FechaHora)";


                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(sql, conn);
                        MySqlParameter prm1 = new MySqlParameter("@FechaHora", objG.HoraInicio);
                        cmd.Parameters.Add(prm1);
                        // The size is bytes divided by 1E6; for example, 250000 bytes becomes
                        // 0.25.
                        cmd.Parameters.Add(new MySqlParameter("@TamanoFile", fiArchivo.Length / 1E6));
                        cmd.CommandTimeout = 3600;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                    Console.WriteLine("Carga de archivo color a MySQL en " + sw2.Elapsed.TotalSeconds + " sec.");
                    Console.WriteLine("Ingreso de Datos en DB en {0:00}:{1:00}",
                        sw.Elapsed.Minutes, sw.Elapsed.Seconds);
                    File.Delete(FileNamePath);
                    Tiempo = sw.Elapsed.TotalSeconds;
                    resultado = "OK";
                }
            }
            catch (Exception Ex)
            {
                Tiempo = sw.Elapsed.TotalSeconds;
                resultado = Ex.Message + " " + sql;
            }


            return resultado;
        }

        /// <summary>
        /// Rewrites the tbl_Cortes intervals of one recording. All rows for objG.IDRegistro are
        /// deleted first, then each DetalleCorte is inserted in FrameI order, with frame numbers
        /// turned into timestamps. Here the connectivity check sits inside the try. An empty
        /// Detalles list leaves the recording with no rows and returns "OK".
        /// </summary>
        public static string IngresarAnalisisCorte(clsGrabacion objG, List<DetalleCorte> Detalles)
        {
            try
            {
                if (!HayInternet()) { return "No internet access"; }
                string sql = "Delete From tbl_Cortes Where IDRegistro=" + objG.IDRegistro + ";";

                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }



                // Each insert uses a new connection. If one fails, the delete and the earlier
                // inserts remain and the exception message is returned.
                foreach (DetalleCorte obj in Detalles.OrderBy(o => o.FrameI))
                {
                    // Frames become seconds at 29.97 frames per second, counted from the
                    // recording's HoraInicio. For example, FrameI 2997 gives HoraInicio plus 100
                    // seconds, and FrameF 5994 gives HoraInicio plus 200 seconds.
                    DateTime HoraI = objG.HoraInicio.AddSeconds(obj.FrameI / 29.97);
                    DateTime HoraF = objG.HoraInicio.AddSeconds(obj.FrameF / 29.97);

                    sql = "Insert into tbl_Cortes(IDRegistro, IDPais, Fecha, Hora, IDMedio, HoraI, HoraF) Values " +
                    "(@IDRegistro, @IDPais, @Fecha,@Hora,@IDMedio,@HoraI, @HoraF) ";

                    using (MySqlConnection conn = new MySqlConnection(connBase))
                    {
                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(sql, conn);
                        MySqlParameter prm1 = new MySqlParameter("@IDRegistro", objG.IDRegistro);
                        MySqlParameter prm2 = new MySqlParameter("@IDPais", objG.IDPais);
                        MySqlParameter prm3 = new MySqlParameter("@Fecha", objG.HoraInicio.Date);
                        MySqlParameter prm4 = new MySqlParameter("@Hora", objG.HoraInicio);
                        MySqlParameter prm5 = new MySqlParameter("@IDMedio", objG.Canal);
                        MySqlParameter prm6 = new MySqlParameter("@HoraI", HoraI);
                        MySqlParameter prm7 = new MySqlParameter("@HoraF", HoraF);

                        cmd.Parameters.Add(prm1);
                        cmd.Parameters.Add(prm2);
                        cmd.Parameters.Add(prm3);
                        cmd.Parameters.Add(prm4);
                        cmd.Parameters.Add(prm5);
                        cmd.Parameters.Add(prm6);
                        cmd.Parameters.Add(prm7);
                        cmd.CommandTimeout = 3600;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }

                return "OK";
            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }

        }


        /// <summary>
        /// Appends one log row to tbl_Logs2 with the current UTC time as Fecha. This overload and
        /// the three below differ only in the extra columns they fill. All of them return "OK" or
        /// the exception message.
        /// </summary>
        public static string UpdateStatus(string Mensaje, string IDComputadora, string NombrePrograma, int IDPais)
        {
            if (!HayInternet()) { return "No internet access"; }
            try
            {
                string sql = "Insert Into tbl_Logs2(IDComputadora,NombrePrograma,Fecha,IDPais,Mensaje) Values (" +
                    "@IDComputadora,@NombrePrograma,@Fecha," + IDPais + ",@Mensaje)";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    MySqlParameter prm1 = new MySqlParameter("@Fecha", DateTime.Now.ToUniversalTime());
                    MySqlParameter prm2 = new MySqlParameter("@Mensaje", Mensaje);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(new MySqlParameter("@IDComputadora", IDComputadora));
                    cmd.Parameters.Add(new MySqlParameter("@NombrePrograma", NombrePrograma));
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex) { return Ex.Message; }
        }


        /// <summary>
        /// Same as the overload above, plus IDCanal, which is concatenated into the value list.
        /// </summary>
        public static string UpdateStatus(string Mensaje, string IDComputadora, string NombrePrograma, int IDPais, int IDCanal)
        {
            if (!HayInternet()) { return "No internet access"; }
            try
            {
                string sql = "Insert Into tbl_Logs2(IDComputadora,NombrePrograma,Fecha,IDPais,Mensaje, IDCanal) Values (" +
                    "@IDComputadora,@NombrePrograma,@Fecha," + IDPais + ",@Mensaje," + IDCanal + ")";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    MySqlParameter prm1 = new MySqlParameter("@Fecha", DateTime.Now.ToUniversalTime());
                    MySqlParameter prm2 = new MySqlParameter("@Mensaje", Mensaje);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(new MySqlParameter("@IDComputadora", IDComputadora));
                    cmd.Parameters.Add(new MySqlParameter("@NombrePrograma", NombrePrograma));
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex) { return Ex.Message; }
        }


        /// <summary>
        /// Also records the step name Paso, an integer Tiempo, a second current-UTC value in Stamp,
        /// and the caller's FechaHoraArchivo as given, without UTC conversion.
        /// </summary>
        public static string UpdateStatus(string Mensaje, string IDComputadora, string NombrePrograma, int IDPais, int IDCanal, string Paso, int Tiempo, DateTime FechaHoraArchivo)
        {
            if (!HayInternet()) { return "No internet access"; }
            try
            {
                string sql = "Insert Into tbl_Logs2(IDComputadora,NombrePrograma,Fecha,IDPais,Mensaje, IDCanal, Paso, Tiempo, Stamp, FechaHoraArchivo) Values (" +
                    "@IDComputadora,@NombrePrograma,@Fecha," + IDPais + ",@Mensaje," + IDCanal + ",@Paso,@Tiempo,@Stamp, @FechaHoraArchivo)";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    MySqlParameter prm1 = new MySqlParameter("@Fecha", DateTime.Now.ToUniversalTime());
                    MySqlParameter prm2 = new MySqlParameter("@Mensaje", Mensaje);
                    MySqlParameter prm3 = new MySqlParameter("@Paso", Paso);
                    MySqlParameter prm4 = new MySqlParameter("@Tiempo", Tiempo);
                    // Fecha and Stamp each read DateTime.Now separately, so the two stored values
                    // can differ slightly.
                    MySqlParameter prm5 = new MySqlParameter("@Stamp", DateTime.Now.ToUniversalTime());
                    MySqlParameter prm6 = new MySqlParameter("@FechaHoraArchivo", FechaHoraArchivo);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(prm3);
                    cmd.Parameters.Add(prm4);
                    cmd.Parameters.Add(prm5);
                    cmd.Parameters.Add(prm6);
                    cmd.Parameters.Add(new MySqlParameter("@IDComputadora", IDComputadora));
                    cmd.Parameters.Add(new MySqlParameter("@NombrePrograma", NombrePrograma));
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex) { return Ex.Message; }
        }

        /// <summary>
        /// Variant that stores Metodo in the Paso column, upper-cased, and also records Codigo and
        /// IDRegistro. For example, "hash" is stored as "HASH".
        /// </summary>
        public static string UpdateStatus(string Mensaje, string IDComputadora, string NombrePrograma, int IDPais, int IDCanal, 
            string Metodo, int Tiempo, DateTime FechaHoraArchivo, int Codigo, ulong IDRegistro)
        {
            if (!HayInternet()) { return "No internet access"; }

            // The "N/A" default is needed because Metodo.ToUpper below would throw on null.
            if (string.IsNullOrEmpty(Metodo)) { Metodo = "N/A"; }
            try
            {
                string sql = "Insert Into tbl_Logs2(IDComputadora,NombrePrograma,Fecha,IDPais,Mensaje, IDCanal, Paso, Tiempo, Stamp, FechaHoraArchivo, Codigo,IDRegistro) Values (" +
                    "@IDComputadora,@NombrePrograma,@Fecha," + IDPais + ",@Mensaje," + IDCanal + ",@Metodo,@Tiempo,@Stamp, @FechaHoraArchivo, "+
                    Codigo+","+IDRegistro+")";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    MySqlParameter prm1 = new MySqlParameter("@Fecha", DateTime.Now.ToUniversalTime());
                    MySqlParameter prm2 = new MySqlParameter("@Mensaje", Mensaje);
                    MySqlParameter prm3 = new MySqlParameter("@Metodo", Metodo.ToUpper());
                    MySqlParameter prm4 = new MySqlParameter("@Tiempo", Tiempo);
                    MySqlParameter prm5 = new MySqlParameter("@Stamp", DateTime.Now.ToUniversalTime());
                    MySqlParameter prm6 = new MySqlParameter("@FechaHoraArchivo", FechaHoraArchivo);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(prm3);
                    cmd.Parameters.Add(prm4);
                    cmd.Parameters.Add(prm5);
                    cmd.Parameters.Add(prm6);
                    cmd.Parameters.Add(new MySqlParameter("@IDComputadora", IDComputadora));
                    cmd.Parameters.Add(new MySqlParameter("@NombrePrograma", NombrePrograma));
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex) { return Ex.Message; }
        }




        /// <summary>
        /// Logs one tbl_LogGrabacion row for a recording. Mensaje goes to Comentario, FechaHora
        /// comes from objG.HoraInicio, and the byte count TamanoArchivo is concatenated into the
        /// SQL. A null objG throws inside the try, so its message is returned.
        /// </summary>
        public static string UpdateStatusGrabacion(string Mensaje, string IDComputadora, string NombrePrograma, int IDPais, int IDCanal, 
            clsGrabacion objG, int Tipo, long TamanoArchivo)
        {
            if (!HayInternet()) { return "No internet access"; }
            try
            {
                string sql = "Insert Into tbl_LogGrabacion(IDComputadora,NombrePrograma,Stamp,IDPais,Comentario, IDCanal, FechaHora, TamanoArchivo) Values (" +
                    "@IDComputadora,@NombrePrograma,@Stamp," + IDPais + ",@Mensaje," + IDCanal + ",@FechaHora,"+TamanoArchivo+")";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    MySqlParameter prm1 = new MySqlParameter("@Stamp", DateTime.Now.ToUniversalTime());
                    MySqlParameter prm2 = new MySqlParameter("@Mensaje", Mensaje);
                    MySqlParameter prm3 = new MySqlParameter("@FechaHora", objG.HoraInicio);
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(prm3);
                    cmd.Parameters.Add(new MySqlParameter("@IDComputadora", IDComputadora));
                    cmd.Parameters.Add(new MySqlParameter("@NombrePrograma", NombrePrograma));

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex) { return Ex.Message; }
        }

        /// <summary>
        /// Keeps one tbl_LogArchivosVideosBase row per IDComputadora per UTC day. Rows whose Stamp
        /// falls on today's UTC date are deleted, then a new row with the xml text and the totals
        /// is inserted. Three calls in the same UTC day leave only the last call's row.
        /// </summary>
        public static string UpdateStatusVideoFileDirectory(string IDComputadora, int IDPais, string xml,int TotalArchivos, double TotalGB)
        {
            if (!HayInternet()) { return "No internet access"; }
            try
            {
               // FechaH is a date with a zero time part and is compared with Date(Stamp). Stamp is
               // written in UTC, so both sides refer to the same UTC day.
               DateTime FechaH = DateTime.Now.ToUniversalTime().Date;
                string sql = "Delete From tbl_LogArchivosVideosBase where IDComputadora=@IDComputadora and Date(Stamp)=@FechaH;";

                sql = sql + "Insert Into tbl_LogArchivosVideosBase(IDComputadora, IDPais, xml, TotalFiles, TotalGB, Stamp)"+
                    "Values (@IDComputadora,"+IDPais+",@xml, "+TotalArchivos+",@TotalGB, @Stamp)";

                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    MySqlParameter prm1 = new MySqlParameter("@FechaH", FechaH);
                    MySqlParameter prm2 = new MySqlParameter("@IDComputadora", IDComputadora);
                    MySqlParameter prm3 = new MySqlParameter("@xml", xml);
                    MySqlParameter prm4 = new MySqlParameter("@Stamp", DateTime.Now.ToUniversalTime());
                    cmd.Parameters.Add(new MySqlParameter("@TotalGB", TotalGB));
                    cmd.Parameters.Add(prm1);
                    cmd.Parameters.Add(prm2);
                    cmd.Parameters.Add(prm3);
                    cmd.Parameters.Add(prm4);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex) { return Ex.Message; }
        }

        /// <summary>
        /// Returns IDRegistro values of tbl_BaseProgramacion rows for the given country and channel
        /// whose Fecha equals Fecha's date and whose Hora falls in the same hour. For example, a
        /// Fecha at 14:35 matches rows with Hora from 14:00 to 14:59 on that day. There is no
        /// connectivity check or try block, so exceptions reach the caller.
        /// </summary>
        public static List<ulong> get_IDRegistros(int IDPais, DateTime Fecha,int IDCanal)
        {
            List<ulong> L=new List<ulong>();
            string sql = "Select IDRegistro From tbl_BaseProgramacion Where Fecha=@Fecha and IDPais="+IDPais+
                " and Hour(Hora)=" + Fecha.Hour + " and Canal="+IDCanal;
            using (MySqlConnection conn = new MySqlConnection(connBase))
            {
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // Fecha.Date drops the time so it matches the Fecha column, which
                // InsertRegistroBase fills from the recording's HoraInicio.Date.
                cmd.Parameters.Add(new MySqlParameter("@Fecha", Fecha.Date));
                DataTable dt = new DataTable();
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                cmd.CommandTimeout = 3600;
                da.Fill(dt);

                foreach (DataRow rowD in dt.Rows )
                {
                    L.Add(Convert.ToUInt64 (rowD[0]));
                }
            }
                return L;
        }

        /// <summary>
        /// Returns one recording's hashes for one Cuadrante in the clsHashColor shape. The value
        /// (int)TiposCorte.pHash selects the pHash text in tbl_DetalleProgramacion2, converted here
        /// with Red, Green and Blue set to 0. Any other value reads the tbl_DetalleProgramacion3
        /// rows for that Cuadrante. Both paths return lists sorted by IDFrame.
        /// </summary>
        public static List<clsHashColor> get_HuellasFromProgramming(ulong IDRegistro, int Cuadrante,out string Error)
        {
            List<clsHashColor> L=new List<clsHashColor>();
            Error = "";
            if (Cuadrante == (int)TiposCorte.pHash)
            {
                List<clsFileHash> huellas = get_HuellasProgramacionPHASH(IDRegistro, out Error);
                foreach (clsFileHash item in huellas)
                {
                    clsHashColor obj = new clsHashColor();
                    // item.ID is the pHash value that get_HuellasProgramacionPHASH assigns, so
                    // this gives the same ID as the literal assignment in get_HuellasFromVersion.
                    obj.ID = Convert.ToInt32( item.ID);
                    obj.IDFrame = item.IDFrame;
                    obj.Hash = item.Hash;
                    obj.Blue = 0;
                    obj.Green = 0;
                    obj.Red = 0;
                    L.Add(obj);
                }
            }
            else
            {
                L = get_HuellasProgramacionColor(IDRegistro, Cuadrante, out Error);
            }
            return L;
        }

        /// <summary>
        /// Parses the Texto of tbl_DetalleProgramacion2 for one IDRegistro. Records are separated
        /// by ';' and fields by ','; field 0 is IDFrame, field 2 is Hash, and field 1 is ignored.
        /// For example, "12,x,987" gives IDFrame 12 and Hash 987, while "12" alone throws on
        /// Data[2] and is printed and skipped without failing the call.
        /// </summary>
        private static List<clsFileHash> get_HuellasProgramacionPHASH(ulong IDRegistro, out string Error)
        {
            Error = "";
            List<clsFileHash> L = new List<clsFileHash>();
            if (!HayInternet()) { Error = "No internet access"; return L; }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    string sql = "SELECT IDRegistro, Texto FROM `tbl_DetalleProgramacion2`  Where IDRegistro =" + IDRegistro;

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    DataTable dt = new DataTable();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    da.Fill(dt);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string text = dt.Rows[i][1].ToString();

                        string[] rows = text.Split(';');
                        foreach (string row in rows)
                        {
                            try
                            {
                                // A trailing ';' produces an empty last element after Split, and
                                // it is skipped.
                                if (string.IsNullOrEmpty(row)) { continue; }
                                
                                string[] Data = row.Split(',');

                                clsFileHash obj = new clsFileHash();
                                obj.ID = (int)TiposCorte.pHash;
                                obj.IDFrame = Convert.ToInt32(Data[0]);
                                obj.Hash = Convert.ToUInt64(Data[2]);
                                L.Add(obj);
                            }
                            catch (Exception Ex)
                            {
                                Console.WriteLine(Ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex) { Error = Ex.Message; }
            // Records are returned sorted by IDFrame, whatever their order in the text.
            return L.OrderBy(o => o.IDFrame).ToList() ;
        }

        /// <summary>
        /// Reads the tbl_DetalleProgramacion3 Texto for (IDRegistro, Cuadrante) and parses it with
        /// clsHashColorOperations.GetListFromCSV. A missing row gives an empty list with an empty
        /// Error.
        /// </summary>
        private static List<clsHashColor> get_HuellasProgramacionColor(ulong IDRegistro, int Cuadrante,out string Error)
        {
            Error = "";
            List<clsHashColor> L = new List<clsHashColor>();
            if (!HayInternet()) { Error = "No internet access"; return L; }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    string sql = @"SELECT IDRegistro, Texto FROM `tbl_DetalleProgramacion3`  Where IDRegistro =" 
                        + IDRegistro + " and Cuadrante="+Cuadrante;

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    DataTable dt = new DataTable();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    da.Fill(dt);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string text = dt.Rows[i][1].ToString();
                        // Each row replaces L instead of adding to it, so when several rows match,
                        // only the last row's records are returned. The writers'
                        // delete-then-insert keeps one row per key.
                        L = clsHashColorOperations.GetListFromCSV(text);
                    }
                }
            }
            catch (Exception Ex) { Error = Ex.Message; }
            return L.OrderBy (o=>o.IDFrame ).ToList ();
        }

        /// <summary>
        /// Returns IDRegistro values of the country's recordings whose HoraInicio is strictly after
        /// Fecha and that have no row in tbl_Monitoreo3. The left join gives NULL on the monitoring
        /// side when nothing matches, and IsNull turns that into 1. Recordings already monitored
        /// give 0 and are skipped. Exceptions reach the caller.
        /// </summary>
        public static List<ulong> get_IDRegistrosPendingMonitoring(int IDPais, DateTime Fecha)
        {
            List<ulong> L = new List<ulong>();
            string sql = "Select " +
                " tbl_BaseProgramacion.IDRegistro, IsNull(tbl_Monitoreo3.IDRegistro)  From tbl_BaseProgramacion "+
                "Left Join tbl_Monitoreo3  on tbl_Monitoreo3.IDRegistro = tbl_BaseProgramacion.IDRegistro "+
                " Where tbl_BaseProgramacion.IDPais =" + IDPais + " and tbl_BaseProgramacion.HoraInicio > @Fecha";
            using (MySqlConnection conn = new MySqlConnection(connBase))
            {
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // InsertRegistroBase stores HoraInicio in UTC, so Fecha must also be in UTC for
                // the comparison to line up.
                cmd.Parameters.Add(new MySqlParameter("@Fecha", Fecha));
                DataTable dt = new DataTable();
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                cmd.CommandTimeout = 3600;
                da.Fill(dt);

                foreach (DataRow rowD in dt.Rows)
                {
                    // Only rows with no match in tbl_Monitoreo3 pass this test. Monitored
                    // recordings, which can appear once per monitoring row, are all filtered out.
                    if (Convert.ToInt32( rowD[1]) == 1)
                    {
                        L.Add(Convert.ToUInt64(rowD[0]));
                    }
                }
            }
            return L;
        }

        /// <summary>
        /// Returns the distinct IDVersion values in tbl_DetalleVersiones2 for one IDPais; the SQL
        /// does not order them. There is no connectivity check or try, so exceptions reach the
        /// caller.
        /// </summary>
        public static List<ulong> get_IDVersionesOnDB(int IDPais)
        {
            List<ulong> L = new List<ulong>();
            string sql = "Select IDVersion From tbl_DetalleVersiones2 Where IDPais=" + IDPais + " Group By IDVersion";
            using (MySqlConnection conn = new MySqlConnection(connBase))
            {
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                DataTable dt = new DataTable();
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                cmd.CommandTimeout = 3600;
                da.Fill(dt);

                foreach (DataRow rowD in dt.Rows)
                {
                    L.Add(Convert.ToUInt64(rowD[0]));
                }
            }
            return L;
        }

        /// <summary>
        /// Version counterpart of get_HuellasFromProgramming: the pHash value selects the
        /// tbl_DetalleVersiones2 text, and any other Cuadrante reads tbl_DetalleVersiones3.
        /// </summary>
        public static List<clsHashColor> get_HuellasFromVersion(int IDVersion, int Cuadrante, out string Error)
        {
            List<clsHashColor> L = new List<clsHashColor>();
            Error = "";
            if (Cuadrante == (int)TiposCorte.pHash)
            {
                List<clsFileHash> huellas = get_HuellasVersionPHASH(IDVersion, out Error);
                foreach (clsFileHash item in huellas)
                {
                    clsHashColor obj = new clsHashColor();
                    obj.ID = (int)TiposCorte.pHash;
                    obj.IDFrame = item.IDFrame;
                    obj.Hash = item.Hash;
                    obj.Blue = 0;
                    obj.Green = 0;
                    obj.Red = 0;
                    L.Add(obj);
                }
            }
            else
            {
                L = get_HuellasVersionColor(IDVersion, Cuadrante, out Error);
            }
            return L;
        }

        /// <summary>
        /// Uses the same parsing as get_HuellasProgramacionPHASH, but reads tbl_DetalleVersiones2,
        /// and skipped records are printed together with their text. The query filters on IDVersion
        /// alone.
        /// </summary>
        private static List<clsFileHash> get_HuellasVersionPHASH(int IDVersion, out string Error)
        {
            Error = "";
            List<clsFileHash> L = new List<clsFileHash>();
            if (!HayInternet()) { Error = "No internet access"; return L; }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    string sql = "SELECT IDVersion, Texto FROM `tbl_DetalleVersiones2`  Where IDVersion =" + IDVersion;

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    DataTable dt = new DataTable();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    da.Fill(dt);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string text = dt.Rows[i][1].ToString();

                        string[] rows = text.Split(';');
                        foreach (string row in rows)
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(row)) { continue; }

                                string[] Data = row.Split(',');

                                clsFileHash obj = new clsFileHash();
                                obj.ID = (int)TiposCorte.pHash;
                                obj.IDFrame = Convert.ToInt32(Data[0]);
                                obj.Hash = Convert.ToUInt64(Data[2]);
                                L.Add(obj);
                            }
                            catch (Exception Ex)
                            {
                                Console.WriteLine(Ex.Message + " Fila= " + row);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex) { Error = Ex.Message; }
            return L.OrderBy(o => o.IDFrame).ToList();
        }

        /// <summary>
        /// Reads the tbl_DetalleVersiones3 Texto for (IDVersion, Cuadrante) without filtering on
        /// IDPais. As in get_HuellasProgramacionColor, only the last matching row's records are
        /// kept.
        /// </summary>
        private static List<clsHashColor> get_HuellasVersionColor(int IDVersion, int Cuadrante, out string Error)
        {
            Error = "";
            List<clsHashColor> L = new List<clsHashColor>();
            if (!HayInternet()) { Error = "No internet access"; return L; }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    string sql = @"SELECT IDVersion, Texto FROM `tbl_DetalleVersiones3`  Where IDVersion =" 
                        + IDVersion + " and Cuadrante=" + Cuadrante;

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    DataTable dt = new DataTable();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    da.Fill(dt);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string text = dt.Rows[i][1].ToString();
                        L = clsHashColorOperations.GetListFromCSV(text);
                    }
                }
            }
            catch (Exception Ex) { Error = Ex.Message; }
            return L.OrderBy(o => o.IDFrame).ToList();
        }

        /// <summary>
        /// Replaces the tbl_Monitoreo3 rows of one recording. It loads the recording through
        /// clsGrabacion.GetFromIDRegistro, deletes its rows, then inserts one row per clsMonitoreo,
        /// each on its own connection. There is no connectivity check. Any exception, including one
        /// partway through the list, returns its message and leaves the earlier rows in place. An
        /// empty list just clears the recording.
        /// </summary>
        public static string InsertMonitoreo(List<clsMonitoreo> lst, ulong IDRegistro)
        {
            try
            {
                // The IDRegistro written is objG.IDRegistro from the loaded recording, so the
                // lookup must succeed before anything is deleted.
                clsGrabacion objG = clsGrabacion.GetFromIDRegistro(IDRegistro);
                string sql = "Delete From tbl_Monitoreo3 Where IDRegistro=" + objG.IDRegistro + ";";

                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = 3600;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }

                foreach (clsMonitoreo obj in lst)
                {
                    // The statement names the dbphash schema explicitly, so it targets that schema
                    // whatever default database the connection string selects.
                    sql = "INSERT INTO `dbphash`.`tbl_Monitoreo3`(`IDRegistro`,`IDVersion`,`Duracion`,`FechaHora`,`IDCanal`,`IDPais`,`Cuadrante`,`Similitud`,`Red`,`Green`,`Blue`,`Identificador`) ";
                    sql += "VALUES (@IDRegistro,@IDVersion,@Duracion,@FechaHora,@IDCanal,@IDPais,@Cuadrante,@Similitud,@Red,@Green,@Blue,@IDentificador); ";


                    using (MySqlConnection conn = new MySqlConnection(connBase))
                    {
                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(sql, conn);
                        MySqlParameter prm1 = new MySqlParameter("@IDRegistro", objG.IDRegistro);
                        MySqlParameter prm2 = new MySqlParameter("@IDVersion", obj.IDVersion);
                        MySqlParameter prm3 = new MySqlParameter("@Duracion", obj.Duracion);
                        MySqlParameter prm4 = new MySqlParameter("@FechaHora", obj.FechaHora);
                        MySqlParameter prm5 = new MySqlParameter("@IDCanal", obj.IDCanal);
                        MySqlParameter prm6 = new MySqlParameter("@IDPais", obj.IDPais);
                        MySqlParameter prm7 = new MySqlParameter("@Cuadrante", obj.Cuadrante);
                        MySqlParameter prm8 = new MySqlParameter("@Similitud", obj.Similitud);
                        MySqlParameter prm9 = new MySqlParameter("@Red", obj.Red);
                        MySqlParameter prmA = new MySqlParameter("@Green", obj.Green);
                        MySqlParameter prmB = new MySqlParameter("@Blue", obj.Blue);
                        MySqlParameter prmC = new MySqlParameter("@Identificador", obj.IDentificador);

                        cmd.Parameters.Add(prm1);
                        cmd.Parameters.Add(prm2);
                        cmd.Parameters.Add(prm3);
                        cmd.Parameters.Add(prm4);
                        cmd.Parameters.Add(prm5);
                        cmd.Parameters.Add(prm6);
                        cmd.Parameters.Add(prm7);
                        cmd.Parameters.Add(prm8);
                        cmd.Parameters.Add(prm9);
                        cmd.Parameters.Add(prmA);
                        cmd.Parameters.Add(prmB);
                        cmd.Parameters.Add(prmC);

                        cmd.CommandTimeout = 3600;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }

                return "OK";
            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }
        }

        /// <summary>
        /// Writes one tbl_Log_StatusS3 row with a type label, a file count and a size; only Tipo is
        /// passed as a parameter. There is no connectivity check. Returns "OK" or the exception
        /// message.
        /// </summary>
        public static string InsertStatusFileS3(int IDPais, string Tipo, int NumeroArchivos, int Size)
        {
            string sql = "";
            try
            {
                sql = "INSERT INTO `dbphash`.`tbl_Log_StatusS3`(`IDPais`,`Tipo`,`NumeroArchivos`,`SizeArchivos`) "+
                 " VALUES(" + IDPais+",@Tipo,"+NumeroArchivos+","+Size+");";
                using (MySqlConnection conn = new MySqlConnection(connBase))
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.Add(new MySqlParameter("@Tipo", Tipo));
                    cmd.CommandTimeout = 3600;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                return "OK";
            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }
        }
        /// <summary>
        /// Connectivity probe used by most methods: a DNS lookup of a fixed public host name, where
        /// any exception, including a failed resolution, gives false. It only tests that the name
        /// resolves, so it can return true while the database server is unreachable.
        /// </summary>
        public static bool HayInternet()
        {
            try
            {
                System.Net.Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
