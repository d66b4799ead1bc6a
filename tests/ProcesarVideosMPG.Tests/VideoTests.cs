/*
 * Runs the video pipeline end to end on clips that ffmpeg builds from lavfi sources, so ffmpeg and
 * comskip must be on the path. The first test converts, compresses, extracts frames and joins them
 * again, checking paths, frame counts and picture sizes. The second feeds comskip output through
 * the cut and per-frame analyses. It checks that each overload agrees on files and frame numbers.
 */
using System;
using System.IO;
using System.Linq;
using libHashingMono;
using LibObjects;
using Xunit;

namespace ProcesarVideosMPG.Tests
{
    public class VideoTests
    {
        /// <summary>
        /// The filter text goes right after -f lavfi -i, so it can carry extra inputs and mapping.
        /// The default is 320x240 at 30 fps for 1 s, which is 30 frames.
        /// </summary>
        static string VideoCorto(string dir, string filtro = "testsrc2=s=320x240:r=30:d=1")
        {
            string video = Path.Combine(dir, "fuente.mpg");
            Util.Ffmpeg("-f lavfi -i " + filtro + " " + video);
            return video;
        }

        [Fact]
        public void FFMPEG_ConvierteExtraeYUne()
        {
            string dir = Util.Carpeta("ffmpeg");
            string video = VideoCorto(dir);
            double t;
            string mp4 = Path.Combine(dir, "mitad.mp4");
            // With 2 and 22 the frames come out at 160x120, half the source size.
            Assert.Equal(mp4, clsFFMPEG.ConvertirArchivoMP4(video, mp4, "ffmpeg", out t, 2, 22));
            Assert.Equal("OK", clsFFMPEG.ExtraerImagenes(mp4, Path.Combine(dir, "mitad"), "img", "ffmpeg", out t));
            Assert.Equal(Tuple.Create(160, 120), clsOperacionesImagenes.get_Size(Path.Combine(dir, "mitad", "img_1.jpg")));

            string h264 = Path.Combine(dir, "h264.mp4");
            clsFFMPEG.ConvertirArchivoMP4(video, h264, "ffmpeg", out t, 1, 30);
            Assert.Equal("OK", clsFFMPEG.ExtraerImagenes(h264, Path.Combine(dir, "h264"), "img", "ffmpeg", out t));
            // With 1 and 30 the clip keeps all 30 frames at 320x240, numbered img_1 to img_30.
            Assert.Equal(30, Directory.GetFiles(Path.Combine(dir, "h264")).Length);
            Assert.Equal(Tuple.Create(320, 240), clsOperacionesImagenes.get_Size(Path.Combine(dir, "h264", "img_30.jpg")));

            // Writes the input's base name with an mp4 extension into the given folder, at a
            // pinned 160x140 frame size.
            string comprimido = clsFFMPEG.Paso_ComprimirArchivo(video, Path.Combine(dir), "ffmpeg", out t);
            Assert.Equal(Path.Combine(dir, "fuente.mp4"), comprimido);
            clsFFMPEG.ExtraerImagenes(comprimido, Path.Combine(dir, "chico"), "img", "ffmpeg", out t);
            Assert.Equal(Tuple.Create(160, 140), clsOperacionesImagenes.get_Size(Path.Combine(dir, "chico", "img_1.jpg")));

            Assert.Equal("OK", clsFFMPEG.ComprimirArchivoSinConvertir(video, Path.Combine(dir, "sin.mp4"), "ffmpeg", out t));
            // Un segundo a 1200 kbit/s, no a 1200 bit/s
            Assert.True(new FileInfo(Path.Combine(dir, "sin.mp4")).Length > 30000);

            string unido = Path.Combine(dir, "unido.mp4");
            // The 30 images, joined and split again, must still give 30 frames. A missing image
            // folder must not return OK.
            Assert.Equal("OK", clsFFMPEG.UnirImagenes(unido, Path.Combine(dir, "h264"), "img", "ffmpeg", out t, "10"));
            Assert.Equal("OK", clsFFMPEG.ExtraerImagenes(unido, Path.Combine(dir, "unido"), "img", "ffmpeg", out t));
            Assert.Equal(30, Directory.GetFiles(Path.Combine(dir, "unido")).Length);
            Assert.NotEqual("OK", clsFFMPEG.UnirImagenes(unido, Path.Combine(dir, "no_existe"), "img", "ffmpeg", out t));
        }

        [Fact]
        public void ComSkip_CortesYAnalisisPorLogo()
        {
            string dir = Util.Carpeta("comskip");
            // 6 s of pattern, 1 s of black and 6 s of bars make 13 s, about 390 frames at 30 fps.
            // That is why the last frame must be above 300.
            string video = VideoCorto(dir, "testsrc2=s=320x240:r=30:d=6 -f lavfi -i color=black:s=320x240:r=30:d=1 -f lavfi -i smptebars=s=320x240:r=30:d=6 " +
                "-filter_complex [0:v][1:v][2:v]concat=n=3:v=1[v] -map [v]");
            var g = clsGrabacion.GetGrabacionMyth("/tmp/7_202402011430_x.ts", 504);
            double t;

            string texto = clsComSkip.Paso_BuscarCortesComSkip(video, g, "comskip", dir, out t);
            Assert.StartsWith("FILE PROCESSING COMPLETE", texto);
            var cortes = new clsAnalisisCorte(texto).Detalles;
            Assert.NotEmpty(cortes);

            string csv;
            // Writes IDRegistro_ANALISISC.xml with the same FrameF values as parsing comskip's
            // text directly. The OK-returning overload reports that same path.
            string xml = clsComSkip.Paso_BuscarCortesComSkip(video, "comskip", dir, out t, out csv, g);
            Assert.Equal(Path.Combine(dir, g.IDRegistro + "_ANALISISC.xml"), xml);
            Assert.Equal(cortes.Select(o => o.FrameF), LibSerialize<DetalleCorte>.XMLToList(File.ReadAllText(xml)).Select(o => o.FrameF));
            string analisis;
            Assert.Equal("OK", clsComSkip.Paso_BuscarCortesComSkip(video, "comskip", dir, out t, out csv, out analisis, g));
            Assert.Equal(xml, analisis);
            Assert.Equal(Path.Combine(dir, "ComSkip_fuente", "fuente.csv"), csv);

            var frames = clsFrameAnalisis.GetDetallesFromCSVFile(csv);
            int ultimo = frames.Max(o => o.frame);
            Assert.True(ultimo > 300);
            // El PTS con punto decimal se lee igual en una cultura de coma decimal
            string fila = Path.Combine(dir, "fila.csv");
            // The last field of the data row, 0.233567, is the PTS.
            File.WriteAllText(fila, "frame,brightness\n7,134,0,1,0,-1,10,230,1,0,0,0,10,310,0,0,0.233567\n");
            Assert.Equal(0.233567, Util.ConComa(() => clsFrameAnalisis.GetDetallesFromCSVFile(fila))[0].pts);
            // Sin logo en todo el video: un solo corte largo hasta el ultimo cuadro
            var porLogo = clsComSkip.AnalisisCortesByLogoRAM(csv);
            Assert.Equal(ultimo, porLogo.Single().FrameF);

            string ram = clsComSkip.Paso_HacerAnalisisCorteByLogoRAM(csv, dir, g);
            Assert.Equal(ultimo, LibSerialize<DetalleCorte>.XMLToList(File.ReadAllText(ram)).Single().FrameF);
            string refRam = "";
            Assert.Equal("OK", clsComSkip.Paso_HacerAnalisisCorteByLogoRAM(csv, dir, ref refRam, g));
            Assert.Equal(ram, refRam);

            // A missing CSV gives null here, and the Paso method returns a message instead of a
            // path.
            Assert.Null(clsComSkip.AnalisisCortesByLogoRAM(Path.Combine(dir, "no.csv")));
            Assert.Equal("No se proceso el detalle por logo", clsComSkip.Paso_HacerAnalisisCorteByLogoRAM(Path.Combine(dir, "no.csv"), dir, g));
        }
    }
}
