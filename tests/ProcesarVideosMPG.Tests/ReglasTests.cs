/*
 * Pins the parsing and serialization rules of the library types with fixed inputs and exact
 * expected values. It uses no files or external tools. Each test round-trips values through an
 * encode and decode pair, and also checks the edges where bad input must give null, 0 or an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using libHashingMono;
using LibObjects;
using Xunit;

namespace ProcesarVideosMPG.Tests
{
    public class ReglasTests
    {
        [Fact]
        public void LibSerialize_IdaYVuelta()
        {
            var corte = new DetalleCorte { FrameI = 5, FrameF = 400 };
            // FrameF is checked on the XML form and FrameI on the byte-array form, so a field
            // dropped by either encoder fails the test.
            Assert.Equal(400, LibSerialize<DetalleCorte>.FromXML(LibSerialize<DetalleCorte>.ToXML(corte)).FrameF);
            Assert.Equal(5, LibSerialize<DetalleCorte>.FromArray(LibSerialize<DetalleCorte>.ToArray(corte)).FrameI);

            var lista = new List<DetalleCorte> { corte, new DetalleCorte { FrameI = 900, FrameF = 1300 } };
            var vuelta = LibSerialize<DetalleCorte>.XMLToList(LibSerialize<DetalleCorte>.ListToXML(lista));
            Assert.Equal(new[] { 5, 900 }, vuelta.ConvertAll(o => o.FrameI));
            Assert.Equal(2, LibSerialize<DetalleCorte>.ArrayToList(LibSerialize<DetalleCorte>.ListToArray(lista)).Count);

            // Bytes that are not well-formed yield null from ArrayToList, not an exception.
            Assert.Null(LibSerialize<DetalleCorte>.ArrayToList(System.Text.Encoding.UTF8.GetBytes("<no es xml")));
        }

        [Fact]
        public void Grabacion_IDRegistroDeIdaYVuelta()
        {
            // Country 502, 1 Feb 2024, channel 7 at 14:30 must give 502240321430007 both from the
            // recording file name and from ConstruirIDRegistro. The string form must parse back to
            // the same values.
            var g = clsGrabacion.GetGrabacionMyth("/tmp/7_202402011430_x.ts", 502);
            Assert.Equal(502240321430007UL, g.IDRegistro);
            Assert.Equal(7, g.Canal);
            Assert.Equal(new DateTime(2024, 2, 1, 14, 30, 0), g.HoraInicio);
            Assert.Equal(g.IDRegistro, clsGrabacion.ConstruirIDRegistro(502, new DateTime(2024, 2, 1), 7, 14, 30));

            var back = clsGrabacion.GetGrabacionFromIDRegistro("502240321430007");
            Assert.Equal(502, back.IDPais);
            Assert.Equal(7, back.Canal);
            Assert.Equal(g.HoraInicio, back.HoraInicio);
            Assert.Equal(g.HoraInicio, clsGrabacion.GetFromIDRegistro(g.IDRegistro).HoraInicio);

            // A 7-character id and an id with a letter inside both yield null.
            Assert.Null(clsGrabacion.GetGrabacionFromIDRegistro("5022403"));
            Assert.Null(clsGrabacion.GetGrabacionFromIDRegistro("50224A321430007"));
        }

        [Fact]
        public void Grabacion_RadioYCanal()
        {
            // Day, month and year follow the channel in that order, so 05_03_2024 is 5 March. The
            // hn prefix gives 504, while an unknown prefix gives 0.
            var r = clsGrabacion.GetFromRadioString("hn_x_12_05_03_2024_18_45.mp3");
            Assert.Equal(504, r.IDPais);
            Assert.Equal(12, r.Canal);
            Assert.Equal(new DateTime(2024, 3, 5, 18, 45, 0), r.HoraInicio);
            Assert.Equal(0, clsGrabacion.GetFromRadioString("xx_x_3_05_03_2024_18_45.mp3").IDPais);

            Assert.Equal(7, clsGrabacion.GetIDCanalTV("CANAL7 HD"));
            Assert.Equal(0, clsGrabacion.GetIDCanalTV("TELEVISION"));
        }

        [Fact]
        public void FileHash_TextoDeIdaYVuelta()
        {
            var lista = new List<clsFileHash> { new clsFileHash("/x/img_12.jpg", 345UL), new clsFileHash(3, ulong.MaxValue) };
            Assert.Equal(12, lista[0].IDFrame);
            string texto = clsFileHash.ConvertListToText(lista);
            // Entries are written sorted by IDFrame, so 3 comes before 12 although it was added
            // second. Each entry is IDFrame,0,Hash plus a semicolon, and ulong.MaxValue is written
            // in full.
            Assert.Equal("3,0," + ulong.MaxValue + ";12,0,345;", texto);
            var vuelta = clsFileHash.ConvertTextToList(texto);
            Assert.Equal(2, vuelta.Count);
            Assert.Equal(345UL, vuelta[1].Hash);
        }

        [Fact]
        public void HashColor_CSVDeIdaYVuelta()
        {
            var lista = new List<clsHashColor>
            {
                new clsHashColor { IDFrame = 9, ID = 2, Hash = 77, Red = 1, Blue = 2, Green = 3 },
                new clsHashColor { IDFrame = 4, ID = 0, Hash = ulong.MaxValue, Red = 250, Blue = 0, Green = 10 }
            };
            // The trailing garbage entry is dropped and the result is sorted by IDFrame, so 4
            // comes first.
            var vuelta = clsHashColorOperations.GetListFromCSV(clsHashColorOperations.ListToCSV(lista) + "basura;");
            Assert.Equal(2, vuelta.Count);
            Assert.Equal(4, vuelta[0].IDFrame);
            Assert.Equal(ulong.MaxValue, vuelta[0].Hash);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { vuelta[1].Red, vuelta[1].Blue, vuelta[1].Green });

            // This overload stamps each entry with the given ID, 99 here.
            var pHash = clsHashColorOperations.GetListFromCSV(clsHashColorOperations.ListToCSV(new List<clsFileHash> { new clsFileHash(5, 42) }, 99));
            Assert.Equal(99, pHash[0].ID);
            Assert.Equal(42UL, pHash[0].Hash);
        }

        [Fact]
        public void Pais_StdDev_Bloques()
        {
            Assert.Equal("HONDURAS", clsPais.GetCountryName(504));
            Assert.Equal("", clsPais.GetCountryName(999));
            Assert.Equal("506 - COSTA RICA", clsPais.ListaPaises().Find(o => o.IDPais == 506).CadenaPais);

            // For 2, 4, 6 the squared deviations from the mean 4 sum to 8. Dividing by n-1 gives
            // 4, whose root is 2, so this is the sample deviation. A single value must give 0.
            Assert.Equal(2, new[] { 2.0, 4, 6 }.StdDev(o => o), 6);
            Assert.Equal(0, new[] { 5.0 }.StdDev(o => o));

            // Identical start and end times still give 900 and 2700, so IDFrameF does not map the
            // same instant as IDFrameI.
            var b = new clsBloquePrograma { HoraI = new DateTime(2024, 1, 1, 0, 1, 0), HoraF = new DateTime(2024, 1, 1, 0, 1, 0) };
            Assert.Equal(900, b.IDFrameI);
            Assert.Equal(2700, b.IDFrameF);
        }
    }
}
