/*
 * Entry point that chooses between a console-only silent mode and the Ventana window. It also
 * holds the names the other classes share: the executable that marks an installation, the folder
 * and file being replaced, and the resource prefix that Actualizador strips. In silent mode the
 * path comes from the argument or from Detector, each path goes through Actualizador.Actualizar,
 * and the exit code reports the outcome.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;

namespace ActualizaXslt
{
    static class Programa
    {
        internal const string ExePZ = "PuntoZeroEvo.exe";
        internal const string CarpetaSAT = "xsltSAT";
        internal const string ArchivoCO = "xsltco.xslt";

        // Prefijo de los archivos embebidos que corresponden a la carpeta SAT
        internal const string PrefijoSAT = "xsltSAT/";

        /// <summary>
        /// WinForms dialogs such as FolderBrowserDialog and the COM shell object in Detector need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Modo silencioso: actualiza por línea de comando, sin ventana
            //   ActualizaXslt.exe /s            -> la instalación que detecte
            //   ActualizaXslt.exe /s C:\ruta    -> esa ruta
            //   ActualizaXslt.exe /s /todas     -> todas las detectadas
            var silencioso = args.Any(a => a.Equals("/s", StringComparison.OrdinalIgnoreCase)
                                        || a.Equals("-s", StringComparison.OrdinalIgnoreCase));

            // The first argument without a leading / or - is the path, so the /s and /todas
            // switches never count as paths.
            var ruta = args.FirstOrDefault(a => !a.StartsWith("/") && !a.StartsWith("-"));

            if (silencioso)
            {
                var todas = args.Any(a => a.Equals("/todas", StringComparison.OrdinalIgnoreCase));
                return Silencioso(ruta, todas);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Ventana(ruta));
            return 0;
        }

        static int Silencioso(string rutaArg, bool todas)
        {
            // Exit codes: 2 when there is nothing to update, 1 when any update failed, 0 when all
            // succeeded.
            if (rutaArg != null && !Detector.EsRutaPZ(rutaArg))
            {
                Console.WriteLine("En " + rutaArg + " no está " + ExePZ + ".");
                return 2;
            }

            var rutas = rutaArg != null
                ? new System.Collections.Generic.List<string> { rutaArg }
                : Detector.Detectar();

            if (rutas.Count == 0)
            {
                Console.WriteLine("No se encontró la instalación de PuntoZero.");
                return 2;
            }

            // Without /todas only the first path is updated, in Detector's probe order.
            if (!todas) rutas = rutas.Take(1).ToList();

            int estado = 0;
            foreach (var ruta in rutas)
            {
                string mensaje;
                if (Actualizador.Actualizar(ruta, out mensaje))
                    Console.WriteLine("OK  " + ruta + "  " + mensaje);
                else
                {
                    Console.WriteLine("ERR " + ruta + "  " + mensaje);
                    estado = 1;
                }
            }
            return estado;
        }

        /// <summary>
        /// Ventana uses this to decide whether to offer an elevated restart after a permission
        /// failure.
        /// </summary>
        internal static bool EsAdministrador()
        {
            var p = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return p.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
