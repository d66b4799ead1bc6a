/*
 * Helpers for the integration tests. They make a fresh scratch folder, run an external program and
 * check its exit code, read one MySQL value, wrap aws and ffmpeg, and run code under a
 * comma-decimal culture. Parallel runs are off because these helpers change the thread culture.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProcesarVideosMPG.Tests
{
    static class Util
    {
        /// <summary>
        /// Any folder from an earlier run is wiped, so each test must pass its own name.
        /// </summary>
        public static string Carpeta(string nombre)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pvmpg_tests", nombre);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Ejecutar(string programa, string argumentos, string entrada = null, bool exigirExito = true)
        {
            var psi = new ProcessStartInfo(programa, argumentos)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            using (var p = Process.Start(psi))
            {
                if (entrada != null) p.StandardInput.Write(entrada);
                p.StandardInput.Close();
                // Stderr is read asynchronously while stdout is drained, so a program that fills
                // the stderr pipe cannot block. Stdin was closed first, so a program reading input
                // sees end of stream.
                var error = p.StandardError.ReadToEndAsync();
                string salida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Returns stdout followed by stderr.
                Assert.True(!exigirExito || p.ExitCode == 0, programa + " " + argumentos + ": " + error.Result);
                return salida + error.Result;
            }
        }

        public static object Escalar(string sql)
        {
            // Reads the dbphash connection string from config and disposes the connection after
            // one read.
            using (var conn = new MySql.Data.MySqlClient.MySqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["dbphash"].ConnectionString))
            {
                conn.Open();
                return new MySql.Data.MySqlClient.MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        /// <summary>
        /// A null scalar converts to 0.
        /// </summary>
        public static long Cuenta(string sql) => Convert.ToInt64(Escalar(sql));

        public static string Aws(string argumentos) => Ejecutar("aws", argumentos);

        // aws s3 ls sale con 1 cuando el prefijo no tiene objetos
        public static string S3Lista(string prefijo) => Ejecutar("aws", "s3 ls --recursive s3://" + prefijo, null, false);

        /// <summary>
        /// -y overwrites existing outputs.
        /// </summary>
        public static void Ffmpeg(string argumentos) => Ejecutar("ffmpeg", "-y -loglevel error " + argumentos);

        // Corre la llamada con una cultura de coma decimal y punto de miles
        public static T ConComa<T>(Func<T> llamada)
        {
            CultureInfo antes = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // The finally block restores the culture even when the call throws.
            try { return llamada(); }
            finally { Thread.CurrentThread.CurrentCulture = antes; }
        }
    }
}
