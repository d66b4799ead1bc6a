/*
 * Finds where a reference sequence of per-frame hash and color samples (lstV) appears inside a
 * searched sequence (lstP). Each hit becomes a clsMonitoreo whose time, channel and IDPais come
 * from the decoded record ID. For each cuadrante, get_Candidates compares one reference sample
 * against every searched sample. get_GrupoALL then pairs a run of samples starting at each
 * candidate, and get_GroupEvaluation approves the candidate when the averaged scores all exceed
 * Similitud. get_Monitoreo tags the hits and, within each cuadrante, keeps only the
 * higher-similarity hit of any two lying closer than FramesDuracion plus 30 frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibObjects;

namespace libHashingMono
{
    /// <summary>
    /// Holds the inputs for one comparison. All fields are set once in the constructor, and the
    /// methods only read them while they fill the clsMonitoreo objects they create.
    /// </summary>
    public class clsMatcherV4
    {
        private ulong IDRegistro;
        private List<clsHashColor> lstP;
        private List<clsHashColor> lstV;
        private List<int> lstCuadrantes;
        /// <summary>
        /// One threshold applies to the hash score and to every color score, the color scores being
        /// on a 0-100 scale; the default is 85.
        /// </summary>
        private double Similitud;
        private int IDVersion;
        /// <summary>
        /// Length of the reference in frames. It sets Duracion and the spacing used when close hits
        /// are removed.
        /// </summary>
        private int FramesDuracion;


        public clsMatcherV4(List<clsHashColor> _lstP, List<clsHashColor> _lstV, ulong _IDRegistro, List<int> CuadrantesAUsar, int _IDVersion,int _FramesDuracion, double _Similitud = 85)
        {
            IDRegistro = _IDRegistro;
            lstP = _lstP;
            lstV = _lstV;
            lstCuadrantes = CuadrantesAUsar;
            Similitud = _Similitud;
            FramesDuracion = _FramesDuracion;
            IDVersion = _IDVersion;
        }

        /// <summary>
        /// IDRegistro must decode through clsGrabacion.GetFromIDRegistro, because objGrabacion is
        /// read for every hit. Cuadrantes run in ascending order, which matters for pHash: it does
        /// no search of its own and only re-checks frames already found by cuadrantes with smaller
        /// values, so if it comes first or alone it yields nothing.
        /// </summary>
        public List<clsMonitoreo> get_Monitoreo()
        {
            clsGrabacion objGrabacion = clsGrabacion.GetFromIDRegistro(IDRegistro);

            List<clsMonitoreo> result = new List<clsMonitoreo>();

            //Procesamos Centroide 99
            foreach (int Cuadrante in lstCuadrantes.OrderBy(o => o).ToList())
            {
                if (Cuadrante == (int)TiposCorte.pHash)
                {
                    //Obtener Los IDFrames a evaluar
                    List<int> CandidatosPrevios = result.Select(o => o.IDFrame).Distinct().ToList();
                    // CandidatosPrevios holds the distinct frames found by earlier cuadrantes.
                    // Each is re-evaluated on the pHash samples and kept only if that evaluation
                    // approves it.
                    List<clsMonitoreo> Final = get_MonitoreoByCuadrante((int)TiposCorte.pHash, CandidatosPrevios);
                    foreach (clsMonitoreo obj in Final)
                    {
                        obj.IDVersion = IDVersion;
                        // This is integer division: FramesDuracion 450 gives Duracion 15, and 29
                        // gives 0.
                        obj.Duracion = FramesDuracion / 30;
                        obj.Cuadrante = (int)TiposCorte.pHash;
                        obj.IDCanal = objGrabacion.Canal;
                        obj.IDPais = objGrabacion.IDPais;
                        // Frame numbers become seconds at 29.97 frames per second, so frame 899
                        // adds about 30.0 s to HoraInicio.
                        obj.FechaHora = objGrabacion.HoraInicio.AddSeconds(obj.IDFrame / 29.97);
                        obj.IDRegistro = IDRegistro;

                        result.Add(obj);
                    }
                }
                else
                {
                    List<clsMonitoreo> Buffer = get_MonitoreoByCuadrante(Cuadrante);
                    foreach (clsMonitoreo obj in Buffer)
                    {
                        obj.IDVersion = IDVersion;
                        obj.Duracion = FramesDuracion / 30;
                        obj.Cuadrante = Cuadrante;
                        obj.IDCanal = objGrabacion.Canal;
                        obj.IDPais = objGrabacion.IDPais;
                        obj.FechaHora = objGrabacion.HoraInicio.AddSeconds(obj.IDFrame / 29.97);
                        obj.IDRegistro = IDRegistro;

                        result.Add(obj);
                    }
                }
            }


            //hacer la prueba de eliminar los que esten muy cercanos
            foreach (int Cuadrante in lstCuadrantes)
            {
                List<clsMonitoreo> Buffer;
                bool Repetir = true;
                while (Repetir)
                {
                    Repetir = false;
                    // The hits are re-read from result after every removal, because a removal
                    // changes who the neighbours are. Since they are sorted by IDFrame, only
                    // adjacent pairs need checking.
                    Buffer = result.Where(o => o.Cuadrante == Cuadrante).OrderBy(o => o.IDFrame).ToList();
                    if (Buffer.Count > 1)
                    {
                        // Two hits conflict when the later one starts fewer than FramesDuracion +
                        // 30 frames after the earlier. With FramesDuracion 450, frames 1000 and
                        // 1400 conflict (1000 > 920), while 1000 and 1500 do not (1000 > 1020 is
                        // false).
                        for (int i = 0; i < Buffer.Count - 1; i++)
                        {
                            //si hay uno mostrado antes de algun otro
                            if (Buffer[i].IDFrame > Buffer[i + 1].IDFrame - FramesDuracion - 30 )
                            {
                                //Vemos cual tiene mayor similitud y el que tiene menos similitud lo borramos
                                if (Buffer[i].Similitud > Buffer[i + 1].Similitud)
                                {
                                    //borramos el buffer de la pos i+1
                                    result.Remove(Buffer[i + 1]);
                                }
                                else
                                {
                                    //borramos el buffer de la posición i
                                    result.Remove(Buffer[i]);
                                }
                                //Re Ejecutamos el ciclo
                                Repetir = true;
                                // The scan restarts after each single removal and stops once no
                                // adjacent pair in the cuadrante conflicts. When Similitud is
                                // equal, the earlier hit (Buffer[i]) is the one dropped.
                                break;
                            }
                            
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Differs from get_Monitoreo in two ways: it walks the cuadrantes in descending order, and
        /// it runs the full candidate search for every cuadrante, pHash included. Tagging and
        /// close-hit removal work the same way.
        /// </summary>
        [Obsolete]
        public List<clsMonitoreo> get_Monitoreo_Old()
        {
            clsGrabacion objGrabacion = clsGrabacion.GetFromIDRegistro(IDRegistro);
            
            List<clsMonitoreo> result = new List<clsMonitoreo>();

            foreach (int Cuadrante in lstCuadrantes.OrderByDescending(o=>o).ToList())
            {
                List<clsMonitoreo> Buffer = get_MonitoreoByCuadrante(Cuadrante);
                foreach (clsMonitoreo obj in Buffer)
                {
                    obj.IDVersion = IDVersion;
                    obj.Duracion = FramesDuracion / 30;
                    obj.Cuadrante = Cuadrante;
                    obj.IDCanal =objGrabacion.Canal;
                    obj.IDPais =objGrabacion.IDPais;
                    obj.FechaHora = objGrabacion.HoraInicio.AddSeconds(obj.IDFrame / 29.97);
                    obj.IDRegistro = IDRegistro;

                    result.Add(obj);
                }
            }

            //hacer la prueba de eliminar los que esten muy cercanos
            foreach (int Cuadrante in lstCuadrantes)
            {
                List<clsMonitoreo> Buffer;
                bool Repetir = true;
                while (Repetir)
                {
                    Repetir = false;
                    Buffer = result.Where(o => o.Cuadrante == Cuadrante).OrderBy(o => o.IDFrame).ToList();
                    if (Buffer.Count > 1)
                    {
                        for (int i = 0; i < Buffer.Count - 1; i++)
                        {
                            //si hay uno mostrado antes de algun otro
                            if (Buffer[i].IDFrame > Buffer[i + 1].IDFrame - FramesDuracion - 30)
                            {
                                //Vemos cual tiene mayor similitud y el que tiene menos similitud lo borramos
                                if (Buffer[i].Similitud > Buffer[i + 1].Similitud)
                                {
                                    //borramos el buffer de la pos i+1
                                    result.Remove(Buffer[i + 1]);
                                }
                                else
                                {
                                    //borramos el buffer de la posición i
                                    result.Remove(Buffer[i]);
                                }
                                //Re Ejecutamos el ciclo
                                Repetir = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get Cadena temporal de un cuadrante
        /// </summary>
        /// <param name="Cuadrante"></param>
        /// <returns></returns>
        private List<clsMonitoreo> get_MonitoreoByCuadrante(int Cuadrante)
        {
            // Samples are filtered to those whose ID equals the cuadrante. Every candidate from
            // get_Candidates is evaluated, and a null evaluation (any failure inside) or an
            // unapproved one is dropped.
            List<clsMonitoreo> result = new List<clsMonitoreo>();

            List<clsHashColor> lstPN = lstP.Where(o => o.ID == Cuadrante).ToList();
            List<clsHashColor> lstVN = lstV.Where(o => o.ID == Cuadrante).ToList();
            List<Tuple<int, TimeSpan, double>> Candidatos = get_Candidates(Similitud, lstPN, lstVN);

            foreach (Tuple<int, TimeSpan, double> Candidato in Candidatos)
            {

                Tuple<int, double, double, double, double, bool , string> Evaluacion = get_GroupEvaluation(Candidato.Item1, Similitud, lstPN, lstVN);
                if (Evaluacion != null)
                {
                    if (Evaluacion.Item6)
                    {
                        // Red takes Item3, Blue Item4 and Green Item5, matching the R, B, G order
                        // that get_GroupEvaluation returns.
                        result.Add(new clsMonitoreo() { IDFrame = Candidato.Item1, Similitud = Evaluacion.Item2 ,AnalisisSegundos = Evaluacion.Item7  ,Red = Evaluacion.Item3 ,  Blue = Evaluacion.Item4 ,  Green = Evaluacion.Item5 });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works like the overload above but skips get_Candidates and evaluates the given frame
        /// numbers directly. An empty list gives an empty result.
        /// </summary>
        private List<clsMonitoreo> get_MonitoreoByCuadrante(int Cuadrante, List<int> CandidatosPrevios)
        {
            List<clsMonitoreo> result = new List<clsMonitoreo>();

            List<clsHashColor> lstPN = lstP.Where(o => o.ID == Cuadrante).ToList();
            List<clsHashColor> lstVN = lstV.Where(o => o.ID == Cuadrante).ToList();
            

            foreach (int Candidato in CandidatosPrevios)
            {
                Tuple<int, double, double, double, double, bool, string> Evaluacion = get_GroupEvaluation(Candidato, Similitud, lstPN, lstVN);
                if (Evaluacion != null)
                {
                    if (Evaluacion.Item6)
                    {
                        result.Add(new clsMonitoreo() { IDFrame = Candidato, Similitud = Evaluacion.Item2, AnalisisSegundos = Evaluacion.Item7 , Red = Evaluacion.Item3 ,  Blue = Evaluacion.Item4 ,  Green = Evaluacion.Item5 });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// lstV must hold at least 31 samples, since lstV[30] is the single reference and it is
        /// read before the loop without a catch. A searched sample qualifies when its hash score
        /// and each color score exceed Similitud. A color score is 100 minus the channel difference
        /// scaled by 100/255, so red 200 against 180 scores about 92.2; at the default 85 a
        /// difference of 38 passes (85.1) and 39 fails (84.7).
        /// </summary>
        private static List<Tuple<int, TimeSpan, double>> get_Candidates(double Similitud, List<clsHashColor> lstP, List<clsHashColor> lstV)
        {
            List<Tuple<int, TimeSpan, double>> result = new List<Tuple<int, TimeSpan, double>>();

            clsHashColor hc = lstV[30];
            double Hash = 0;
            double R = 0;
            double G = 0;
            double B = 0;

            for (int i = 0; i < lstP.Count; i++)
            {
                Hash = clsFP.Similarity(hc.Hash, lstP[i].Hash);
                R = 100 - Math.Abs(hc.Red - lstP[i].Red) * (100.0 / 255.0);
                B = 100 - Math.Abs(hc.Blue - lstP[i].Blue) * (100.0 / 255.0);
                G = 100 - Math.Abs(hc.Green - lstP[i].Green) * (100.0 / 255.0);

                if (Hash > Similitud && R > Similitud && G > Similitud && B > Similitud)
                {
                    // Each tuple holds the searched frame, its time at 29.97 fps and the hash
                    // score.
                    result.Add(Tuple.Create(lstP[i].IDFrame, TimeSpan.FromSeconds(lstP[i].IDFrame / 29.97), Hash));
                }
            }
            return result;
        }

        /// <summary>
        /// Approval rests on the group averages, not on the per-sample flags. Any exception returns
        /// null, including Average on an empty group, which happens when lstV has 45 or fewer
        /// samples. The tuple is frame, hash, R, B, G, approval and the block string.
        /// </summary>
        private static Tuple<int, double, double, double, double, bool,string> get_GroupEvaluation(int IDFrameInicial,
                                                                                                  double Similitud,
                                                                                                  List<clsHashColor> lstP,
                                                                                                  List<clsHashColor> lstV)
        {
            // Evaluamos que los cuadros siguientes de Hash
            // y RGB se asemejen mas que la Similitud
            // Esto para nos garantice que el contenido se parezca bastante
            //Agregando tambien los RGB

            try
            {
                List<Tuple<int, int, double, double, double, double, bool>> grupoALL = get_GrupoALL(IDFrameInicial, Similitud, lstP, lstV);
                //calculamos los promedios
                double Hash = grupoALL.Average(o => o.Item3);
                double R = grupoALL.Average(o => o.Item4);
                double B = grupoALL.Average(o => o.Item5);
                double G = grupoALL.Average(o => o.Item6);

                //evaluamos si estan arriba de la similitud
                bool Aprobado = Hash > Similitud && R > Similitud && G > Similitud && B > Similitud;

                int cont = 0;               //Contador para generar los Minutos
                string strTemporal = "";    //Hash de tiempo
                double Suma = 0;            //Suma del tiempo
                // Builds "block:average hash;" for every 30 entries, e.g. 95 entries give blocks
                // 0, 1 and 2. A trailing partial block is never emitted.
                for (int i = 0; i < grupoALL.Count; i++)
                {
                    if (i > 0 && i % 30 == 0)
                    {
                        // N0 rounds to a whole number in the current culture's format, so an
                        // average of 95.6 becomes 96.
                        strTemporal = strTemporal + cont + ":" + (Suma / 30).ToString("N0") + ";";
                        cont++;
                        Suma = 0;
                    }
                    Suma = Suma + grupoALL[i].Item3;
                }

                return Tuple.Create(IDFrameInicial, Hash, R, B, G, Aprobado ,strTemporal);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /*Este Metodo devolvera todos los pasos en el FOR del grupo*/
        private static List<Tuple<int, int, double, double, double, double, bool>> get_GrupoALL(int IDFrameInicial,
                                                                                                  double Similitud,
                                                                                                  List<clsHashColor> lstP,
                                                                                                  List<clsHashColor> lstV)
        {
            List<Tuple<int, int, double, double, double, double, bool>> result = new List<Tuple<int, int, double, double, double, double, bool>>();
            List<clsHashColor> ListaAuxiliar = new List<clsHashColor>();

            //Dato temporal del Hash
            double H = 0;
            //Dato temporal del RED
            double R = 0;
            //Dato temporal del BLUE
            double B = 0;
            //Dato temporal del GREEN
            double G = 0;
            bool Aprobado = false;

            // Takes lstV.Count - 45 consecutive searched samples starting at index IDFrameInicial
            // - 1, so the filtered lstP is expected to hold frame n at position n - 1. Running
            // past its end throws, and the caller turns that into null.
            for (int i = 0; i < lstV.Count - 45; i++)
            {
                ListaAuxiliar.Add(lstP[i + IDFrameInicial - 1]);
            }

            for (int i = 0; i < ListaAuxiliar.Count; i++)
            {
                // Searched sample i is paired with reference sample i + 29. With 100 reference
                // samples, the 55 searched samples are compared against lstV[29] through lstV[83].
                H = clsFP.Similarity(lstV[i + 29].Hash, ListaAuxiliar[i].Hash);

                //Red
                R = 100 - Math.Abs(lstV[i + 29].Red - ListaAuxiliar[i].Red) * (100.0 / 255.0);

                //Blue
                B = 100 - Math.Abs(lstV[i + 29].Blue - ListaAuxiliar[i].Blue) * (100.0 / 255.0);

                //Green 
                G = 100 - Math.Abs(lstV[i + 29].Green - ListaAuxiliar[i].Green) * (100.0 / 255.0);

                Aprobado = H > Similitud && R > Similitud && B > Similitud && G > Similitud;

                // The tuple order is searched frame, reference frame, hash, R, B, G and flag,
                // which is the order get_GroupEvaluation averages from.
                result.Add(Tuple.Create(ListaAuxiliar[i].IDFrame,lstV[i + 29].IDFrame, H,R,B,G, Aprobado));
            }

            return result;
        }
    }
}
