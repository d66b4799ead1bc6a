using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProcesarVideosMPG.Tests
{
    static class Util
    {
        public static string Carpeta(string nombre)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pvmpg_tests", nombre);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Ejecutar(string programa, string argumentos, string entrada = null)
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
                var error = p.StandardError.ReadToEndAsync();
                string salida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, programa + " " + argumentos + ": " + error.Result);
                return salida + error.Result;
            }
        }

        public static object Escalar(string sql)
        {
            using (var conn = new MySql.Data.MySqlClient.MySqlConnection("server=db.example;User Id=sa;password=<password>;database=dbphash"))
            {
                conn.Open();
                return new MySql.Data.MySqlClient.MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        public static long Cuenta(string sql) => Convert.ToInt64(Escalar(sql));

        public static string Aws(string argumentos) => Ejecutar("aws", argumentos);

        public static string S3Lista(string prefijo)
        {
            var psi = new ProcessStartInfo("aws", "s3 ls --recursive s3://" + prefijo) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi)) { string s = p.StandardOutput.ReadToEnd(); p.WaitForExit(); return s; }
        }

        public static void Ffmpeg(string argumentos) => Ejecutar("ffmpeg", "-y -loglevel error " + argumentos);
    }
}
