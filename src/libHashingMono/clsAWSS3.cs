/*
 * Drives the AWS command-line tool to copy files to and from S3 and to move objects within a
 * bucket. Each public method builds an "aws s3" argument string with both paths quoted by
 * Entrecomillar. It then starts the tool through the shell, blocks until it exits and reports the
 * elapsed seconds through Tiempo. None of them reads the tool's exit code or output, so a process
 * that has finished counts as done.
 */
using System;
using System.Diagnostics;

namespace libHashingMono
{
    public class clsAWSS3
    {
        public clsAWSS3()
        {
        }

        /// <summary>
        /// Wraps a value in double quotes for a command line. Inner quotes become \" and trailing
        /// backslashes are doubled so the closing quote is not escaped. Example: C:\tmp\ ends in
        /// one backslash and becomes "C:\tmp\\"; null becomes an empty quoted string.
        /// </summary>
        private static string Entrecomillar(string valor)
        {
            string v = (valor ?? "").Replace("\"", "\\\"");
            int barras = v.Length - v.TrimEnd('\\').Length;
            return "\"" + v + new string('\\', barras) + "\"";
        }

        public static string UploadFile(string Archivo, string Bucket, string Destino, out double Tiempo)
        {
            Tiempo = 0;
            try
            {
                if (!Destino.EndsWith("/"))
                {
                    Destino += "/";
                }
                Stopwatch s = new Stopwatch();
                s.Start();

                // The grant gives read access to the AllUsers group, so the uploaded object can be
                // read publicly.
                var line = "s3 cp " + Entrecomillar(Archivo) + " " + Entrecomillar("s3://" + Bucket + "/" + Destino) + " --grants read=uri=http://acs.amazonaws.com/groups/global/AllUsers";

                System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
                start.FileName = "aws";
                start.Arguments = line;
                start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                start.UseShellExecute = true;
                System.Diagnostics.Process proceso = System.Diagnostics.Process.Start(start);

                proceso.WaitForExit();
                proceso.Dispose();
                Console.WriteLine("Proceso de Upload Finalizado en " + s.Elapsed.Minutes + ":" + s.Elapsed.Seconds);

                Tiempo = s.Elapsed.TotalSeconds;
                // Only an exception, such as a failure to start the tool, replaces "OK" with its
                // message; Tiempo then stays 0.
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static string DownloadFile(string Key, string Bucket, string Destino, out double Tiempo)
        {
            if (!Key.StartsWith("/"))
            {
                Key = "/" + Key;
            }
            Stopwatch s = new Stopwatch();
            s.Start();

            string Origen = "s3://" + Bucket + Key;

            var line = "s3 cp " + Entrecomillar(Origen) + " " + Entrecomillar(Destino);

            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
            start.FileName = "aws";
            start.Arguments = line;
            start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            start.UseShellExecute = true;
            System.Diagnostics.Process proceso = System.Diagnostics.Process.Start(start);

            proceso.WaitForExit();
            proceso.Dispose();
            Console.WriteLine("Proceso de Upload Finalizado en " + s.Elapsed.Minutes + ":" + s.Elapsed.Seconds);

            Tiempo = s.Elapsed.TotalSeconds;
            // Returns the local target it was given, whatever the copy's outcome.
            return Destino;


        }

        public static string MoveFile(string Key, string Bucket, string Destino, out double Tiempo)
        {
            if (!Key.StartsWith("/"))
            {
                Key = "/" + Key;
            }

            // Both paths get the same leading slash, so source and destination stay in one bucket;
            // the Destino returned includes the added slash.
            if (!Destino.StartsWith("/"))
            {
                Destino = "/" + Destino;
            }

            Stopwatch s = new Stopwatch();
            s.Start();

            string Seleccion = "s3://" + Bucket + Key;
            string DestinoS3 = "s3://" + Bucket + Destino;
            var line = "s3 mv " + Entrecomillar(Seleccion) + " " + Entrecomillar(DestinoS3);

            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
            start.FileName = "aws";
            start.Arguments = line;
            start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            start.UseShellExecute = true;
            System.Diagnostics.Process proceso = System.Diagnostics.Process.Start(start);

            proceso.WaitForExit();
            proceso.Dispose();
            Console.WriteLine("Proceso de Upload Finalizado en " + s.Elapsed.Minutes + ":" + s.Elapsed.Seconds);

            Tiempo = s.Elapsed.TotalSeconds;
            return Destino;
        }

    }
}
