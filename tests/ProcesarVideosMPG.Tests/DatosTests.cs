/*
 * Round-trip tests for DAL_Datos against the database. Each test writes fingerprints, recordings,
 * cuts or logs, then reads them back through DAL_Datos or through raw SQL via Util.Escalar and
 * Util.Cuenta. One shared Grabacion, built from a file name and country 504, supplies the
 * IDRegistro and HoraInicio used by most tests. Tests that reuse fixed version IDs delete their
 * rows first, so row counts start from a known state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using libHashingMono;
using Xunit;

namespace ProcesarVideosMPG.Tests
{
    public class DatosTests
    {
        /// <summary>
        /// Shared by every test, so all of them write under the same IDRegistro.
        /// </summary>
        static readonly clsGrabacion Grabacion = clsGrabacion.GetGrabacionMyth("/tmp/7_202402011430_x.ts", 504);

        /// <summary>
        /// Writes 3 frames by 3 quadrants, giving 9 hashes where Hash = frame*10 + quadrant (frame
        /// 2, quadrant 1 gives 21) and Red = frame. Returns the file path that the file-based
        /// insert methods read.
        /// </summary>
        static string ArchivoColor(string nombre)
        {
            var huellas = new List<clsHashColor>();
            for (int frame = 1; frame <= 3; frame++)
                for (int cuadrante = 0; cuadrante < 3; cuadrante++)
                    huellas.Add(new clsHashColor { IDFrame = frame, ID = cuadrante, Hash = (ulong)(frame * 10 + cuadrante), Red = frame });
            string archivo = Path.Combine(Util.Carpeta(nombre), "huellas.txt");
            File.WriteAllText(archivo, clsHashColorOperations.ListToCSV(huellas));
            return archivo;
        }

        [Fact]
        public void Versiones_HuellasDeIdaYVuelta()
        {
            // Removes leftovers from earlier runs so the exact counts below hold.
            Util.Escalar("Delete From tbl_DetalleVersiones2 Where IDVersion In (9101,9102); Delete From tbl_BaseVersiones Where IDVersion=9102;");
            var lista = new List<clsFileHash> { new clsFileHash(2, 222), new clsFileHash(1, 111) };
            Assert.Equal("OK", DAL_Datos.InsertHuellasVersion2(9101, lista, 504));
            // The second insert of the same two-hash list still leaves one row for 9101. The
            // insert replaces rather than appends, and the whole list is kept in a single row.
            Assert.Equal("OK", DAL_Datos.InsertHuellasVersion2(9101, lista, 504));
            Assert.Equal(1, Util.Cuenta("Select Count(*) From tbl_DetalleVersiones2 Where IDVersion=9101"));
            Assert.Contains(9101UL, DAL_Datos.get_IDVersionesOnDB(504));
            string error;
            Assert.Contains(9101UL, DAL_Datos.GetVersionesConHuellasEnDB(out error));
            // Hashes come back in frame order (111 before 222) even though frame 2 was listed
            // first. The requested quadrant, 99, is stamped into every ID.
            var pHash = DAL_Datos.get_HuellasFromVersion(9101, 99, out error);
            Assert.Equal(new ulong[] { 111, 222 }, pHash.Select(o => o.Hash));
            Assert.All(pHash, o => Assert.Equal(99, o.ID));

            // Huellas por cuadro de una version vigente
            Util.Escalar("Insert Into tbl_DetalleVersiones2(IDVersion,IDPais,IDFrame,Huella) Values (9102,504,1,18446744073709551615),(9102,504,2,5);" +
                "Insert Into tbl_BaseVersiones(IDVersion,esVigente) Values (9102,1)");
            // 9102 appears only because its base row has esVigente=1. ID carries the version
            // number, and ulong.MaxValue round-trips even though it lies outside the signed 64-bit
            // range.
            var todas = DAL_Datos.GetHuellasVersionAll(504, out error);
            Assert.Equal("", error);
            Assert.Equal(new ulong[] { ulong.MaxValue, 5 }, todas.Where(o => o.ID == 9102).OrderBy(o => o.IDFrame).Select(o => o.Hash));

            string archivo = ArchivoColor("versiones");
            double t;
            Assert.Equal("OK", DAL_Datos.InsertHuellasVersion3(504, 9101, archivo, out t));
            // Two inserts of 9 hashes still leave 3 rows: one row per quadrant, replaced on
            // repeat.
            Assert.Equal("OK", DAL_Datos.InsertHuellasVersion3(504, 9101, archivo, out t));
            Assert.Equal(3, Util.Cuenta("Select Count(*) From tbl_DetalleVersiones3 Where IDVersion=9101"));
            // Quadrant 2 returns 12, 22 and 32 in frame order, and the third entry keeps Red = 3
            // from frame 3.
            var cuadrante2 = DAL_Datos.get_HuellasFromVersion(9101, 2, out error);
            Assert.Equal(new ulong[] { 12, 22, 32 }, cuadrante2.Select(o => o.Hash));
            Assert.Equal(3, cuadrante2[2].Red);
        }

        [Fact]
        public void Programacion_HuellasDeIdaYVuelta()
        {
            ulong id = Grabacion.IDRegistro;
            double t;
            Assert.Equal("OK", DAL_Datos.InsertHuellasProgramacion(504, id, new List<clsFileHash> { new clsFileHash(7, 70), new clsFileHash(3, 30) }, out t));
            string error;
            // Frames come back sorted (3 then 7) although 7 was inserted first.
            Assert.Equal(new[] { 3, 7 }, DAL_Datos.get_HuellasFromProgramming(id, 99, out error).Select(o => o.IDFrame));

            var color = new List<clsHashColor> { new clsHashColor { IDFrame = 4, ID = 5, Hash = 9, Green = 200 }, new clsHashColor { IDFrame = 4, ID = 0, Hash = 1 } };
            // Only the entry whose ID matches the quadrant argument 5 is read back (hence Single),
            // and its Green value survives. An empty list returns a message instead of "OK".
            Assert.Equal("OK", DAL_Datos.InsertHuellasProgramacion3(504, id, color, 5, out t));
            Assert.Equal(200, DAL_Datos.get_HuellasFromProgramming(id, 5, out error).Single().Green);
            Assert.Equal("No hay huellas", DAL_Datos.InsertHuellasProgramacion3(504, id, new List<clsHashColor>(), 5, out t));

            Assert.Equal("OK", DAL_Datos.IngresarHuellasColor(504, id, ArchivoColor("programacion"), out t));
            Assert.Equal(new ulong[] { 11, 21, 31 }, DAL_Datos.get_HuellasFromProgramming(id, 1, out error).Select(o => o.Hash));
            // Quadrant 1 yields 11, 21 and 31 from the file, stored as a single row for that
            // quadrant and record.
            Assert.Equal(1, Util.Cuenta("Select Count(*) From tbl_DetalleProgramacion3 Where Cuadrante=1 and IDRegistro=" + id));
        }

        [Fact]
        public void Grabaciones_RegistroYMonitoreo()
        {
            ulong id = Grabacion.IDRegistro;
            // Clears monitoring rows so the final count of 2 is exact.
            Util.Escalar("Delete From tbl_Monitoreo3 Where IDRegistro=" + id);
            DateTime inicio = DateTime.Now;
            // Start and end are 45 minutes apart, and TiempoProceso is stored as 45.
            // UpdateStatusEnRegistroBase appends its text to the comment after a space.
            Assert.Equal("OK", DAL_Datos.InsertRegistroBase(Grabacion, inicio, inicio.AddMinutes(45), 10, "inicio", 1, "pruebas"));
            Assert.Equal("OK", DAL_Datos.UpdateStatusEnRegistroBase(Grabacion, "revisado"));
            Assert.Equal("inicio revisado", Util.Escalar("Select Comentario From tbl_BaseProgramacion Where IDRegistro=" + id));
            Assert.Equal(45.0, Convert.ToDouble(Util.Escalar("Select TiempoProceso From tbl_BaseProgramacion Where IDRegistro=" + id)), 3);

            // A time 20 minutes after the start finds the record; one hour after does not.
            Assert.Equal(new[] { id }, DAL_Datos.get_IDRegistros(504, Grabacion.HoraInicio.AddMinutes(20), 7));
            Assert.Empty(DAL_Datos.get_IDRegistros(504, Grabacion.HoraInicio.AddHours(1), 7));

            // Before InsertMonitoreo the record is pending; once monitoring rows exist it no
            // longer is. The cutoff is one minute before the insert, in UTC.
            DateTime antes = inicio.ToUniversalTime().AddMinutes(-1);
            Assert.Contains(id, DAL_Datos.get_IDRegistrosPendingMonitoring(504, antes));
            var m = new clsMonitoreo { IDVersion = 1001, Duracion = 3, FechaHora = Grabacion.HoraInicio, IDCanal = 7, IDPais = 504, Similitud = 97.5, IDentificador = 5 };
            // The same object passed twice gives two rows, so duplicates are not merged.
            Assert.Equal("OK", DAL_Datos.InsertMonitoreo(new List<clsMonitoreo> { m, m }, id));
            Assert.DoesNotContain(id, DAL_Datos.get_IDRegistrosPendingMonitoring(504, antes));
            Assert.Equal(2, Util.Cuenta("Select Count(*) From tbl_Monitoreo3 Where Identificador=5 and IDVersion=1001 and IDRegistro=" + id));
        }

        [Fact]
        public void Cortes_HorasDesdeCuadros()
        {
            // Frames convert at 29.97 per second: 2997 becomes +100 s, 5994 becomes +200 s and
            // 11988 becomes +400 s. Blocks come back ordered by start, and the repeated insert
            // does not add a second pair.
            var cortes = new List<DetalleCorte> { new DetalleCorte { FrameI = 8991, FrameF = 11988 }, new DetalleCorte { FrameI = 2997, FrameF = 5994 } };
            Assert.Equal("OK", DAL_Datos.IngresarAnalisisCorte(Grabacion, cortes));
            Assert.Equal("OK", DAL_Datos.IngresarAnalisisCorte(Grabacion, cortes));
            string error;
            var bloques = DAL_Datos.GetBloquesByIDRegistro(Grabacion.IDRegistro, out error);
            Assert.Equal(2, bloques.Count);
            Assert.Equal(Grabacion.HoraInicio.AddSeconds(100), bloques[0].HoraI);
            Assert.Equal(Grabacion.HoraInicio.AddSeconds(200), bloques[0].HoraF);
            Assert.Equal(Grabacion.HoraInicio.AddSeconds(400), bloques[1].HoraF);
        }

        [Fact]
        public void Logs_CadaFormaEscribeSuFila()
        {
            // A fresh marker means the counts only see rows from this run.
            string marca = Guid.NewGuid().ToString("N");
            Assert.Equal("OK", DAL_Datos.UpdateStatus(marca, "407001", "pruebas", 504));
            Assert.Equal("OK", DAL_Datos.UpdateStatus(marca, "407001", "pruebas", 504, 7));
            Assert.Equal("OK", DAL_Datos.UpdateStatus(marca, "407001", "pruebas", 504, 7, "paso", 12, DateTime.Now));
            // Each overload writes one row. With an empty step, the row stores Paso as "N/A".
            Assert.Equal("OK", DAL_Datos.UpdateStatus(marca, "407001", "pruebas", 504, 7, "", 12, DateTime.Now, -703, Grabacion.IDRegistro));
            Assert.Equal(4, Util.Cuenta("Select Count(*) From tbl_Logs2 Where Mensaje='" + marca + "'"));
            Assert.Equal("N/A", Util.Escalar("Select Paso From tbl_Logs2 Where Codigo=-703 and Mensaje='" + marca + "'"));

            // A file size of 123456789 is read back from TamanoArchivo.
            Assert.Equal("OK", DAL_Datos.UpdateStatusGrabacion(marca, "407001", "pruebas", 504, 7, Grabacion, 1, 123456789));
            Assert.Equal(123456789L, Util.Cuenta("Select TamanoArchivo From tbl_LogGrabacion Where Comentario='" + marca + "'"));

            Assert.Equal("OK", DAL_Datos.UpdateStatusVideoFileDirectory(marca, 504, "<a/>", 3, 1.5));
            Assert.Equal("OK", Util.ConComa(() => DAL_Datos.UpdateStatusVideoFileDirectory(marca, 504, "<b/>", 4, 2.5)));
            // After the second call only "<b/>" remains, so each computer keeps a single row.
            Assert.Equal("<b/>", Util.Escalar("Select group_concat(xml) From tbl_LogArchivosVideosBase Where IDComputadora='" + marca + "'"));

            // The first ten characters of the marker serve as the type, and 42 files are read back
            // from that row.
            Assert.Equal("OK", DAL_Datos.InsertStatusFileS3(599, marca.Substring(0, 10), 42, 0));
            Assert.Equal(42, Util.Cuenta("Select NumeroArchivos From tbl_Log_StatusS3 Where Tipo='" + marca.Substring(0, 10) + "'"));
        }
    }
}
