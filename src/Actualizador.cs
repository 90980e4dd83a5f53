/*
 * Replaces an installation's xsltSAT folder and xsltco.xslt file with copies embedded as resources
 * in this assembly. Embebidos gathers the matching resources. Actualizar writes the folder's files
 * to a ".nuevo" staging folder and reads each one back to verify it. It then moves the old folder
 * into a timestamped backup and moves the staged folder into place, and repeats this for the
 * single file. On any exception it tries to restore the old folder and remove staging leftovers,
 * and it reports the result through its out message instead of throwing.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System;
using System.Collections.Generic;

namespace ActualizaXslt
{
    static class Actualizador
    {
        // Carga los recursos embebidos: un par nombre->contenido por cada archivo
        internal static Dictionary<string, byte[]> Embebidos()
        {
            // Keys ignore case, so the lookups by Programa.ArchivoCO in Actualizar match however
            // the resource name is cased.
            var dict = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            var ensamblado = Assembly.GetExecutingAssembly();

            // Only resources named exactly ArchivoCO or starting with PrefijoSAT are kept. Every
            // other resource is skipped.
            foreach (var nombre in ensamblado.GetManifestResourceNames())
            {
                if (nombre.Equals(Programa.ArchivoCO, StringComparison.OrdinalIgnoreCase)
                    || nombre.StartsWith(Programa.PrefijoSAT, StringComparison.OrdinalIgnoreCase))
                {
                    using (var s = ensamblado.GetManifestResourceStream(nombre))
                    using (var ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        // The key keeps the full resource name, prefix included. Actualizar
                        // removes the prefix to get the file name inside the folder.
                        dict[nombre] = ms.ToArray();  // ej. "xsltSAT/cfdv40.xslt"
                    }
                }
            }
            return dict;
        }

        // Reemplaza la carpeta xsltSAT completa y xsltco.xslt, respaldando los anteriores.
        internal static bool Actualizar(string rutaPZ, out string mensaje)
        {
            string carpetaDestino  = Path.Combine(rutaPZ, Programa.CarpetaSAT);
            string carpetaTemporal = carpetaDestino + ".nuevo";
            string archivoDestino  = Path.Combine(rutaPZ, Programa.ArchivoCO);
            // The yyyyMMdd_HHmmss format gives one backup folder per second of start time, under
            // Respaldo_xslt in the installation.
            string carpetaRespaldo = Path.Combine(rutaPZ, "Respaldo_xslt", DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            // Set only after the existing folder has really been moved into the backup. The catch
            // block restores only in that case, so a failure before the move never touches the
            // installed folder.
            bool sePuedeDeshacer = false;

            try
            {
                var embebidos = Embebidos();
                var archivosSAT = embebidos.Where(e => e.Key.StartsWith(Programa.PrefijoSAT,
                    StringComparison.OrdinalIgnoreCase)).ToList();

                // Both the SAT files and the single file are required. Without them nothing on
                // disk is changed.
                if (archivosSAT.Count == 0 || !embebidos.ContainsKey(Programa.ArchivoCO))
                {
                    mensaje = "El programa no trae los archivos embebidos (compílelo con Compilar.ps1).";
                    return false;
                }

                // A staging folder left by an earlier failed run is removed first, so stale files
                // can't be mixed with the new ones.
                if (Directory.Exists(carpetaTemporal))
                    Directory.Delete(carpetaTemporal, true);
                Directory.CreateDirectory(carpetaTemporal);

                foreach (var arch in archivosSAT)
                {
                    // Strips the prefix, e.g. key "xsltSAT/cfdv40.xslt" becomes the file
                    // cfdv40.xslt inside the staging folder.
                    var rutaTemporal = Path.Combine(
                        carpetaTemporal,
                        arch.Key.Substring(Programa.PrefijoSAT.Length));
                    File.WriteAllBytes(rutaTemporal, arch.Value);
                }

                // Every written file is read back and compared. A mismatch throws before anything
                // installed is moved, and the catch then deletes the staging folder.
                foreach (var arch in archivosSAT)
                {
                    var rutaTemporal = Path.Combine(carpetaTemporal, arch.Key.Substring(Programa.PrefijoSAT.Length));
                    if (!IgualA(rutaTemporal, arch.Value))
                        throw new IOException("No se pudo verificar " + arch.Key);
                }

                Directory.CreateDirectory(carpetaRespaldo);
                if (Directory.Exists(carpetaDestino))
                {
                    Directory.Move(carpetaDestino, Path.Combine(carpetaRespaldo, Programa.CarpetaSAT));
                    sePuedeDeshacer = true;
                }

                // From here on the new folder is in place. A later failure leaves it installed,
                // because the catch restores only when the destination folder is missing.
                Directory.Move(carpetaTemporal, carpetaDestino);

                var archivoTemporal = archivoDestino + ".nuevo";
                File.WriteAllBytes(archivoTemporal, embebidos[Programa.ArchivoCO]);
                if (!IgualA(archivoTemporal, embebidos[Programa.ArchivoCO]))
                    throw new IOException("No se pudo verificar " + Programa.ArchivoCO);

                if (File.Exists(archivoDestino))
                {
                    // The old file is copied to the backup before deletion. Clearing the
                    // attributes lets Delete succeed on a read-only file.
                    File.Copy(archivoDestino, Path.Combine(carpetaRespaldo, Programa.ArchivoCO), true);
                    File.SetAttributes(archivoDestino, FileAttributes.Normal);
                    File.Delete(archivoDestino);
                }

                File.Move(archivoTemporal, archivoDestino);

                mensaje = string.Format(
                    "{0} archivos en {1} y {2} reemplazados. Respaldo en {3}",
                    archivosSAT.Count, Programa.CarpetaSAT, Programa.ArchivoCO, carpetaRespaldo);
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    string respaldoSAT = Path.Combine(carpetaRespaldo, Programa.CarpetaSAT);
                    // Restores the backed-up folder only if this run moved it away and nothing
                    // took its place.
                    if (sePuedeDeshacer && !Directory.Exists(carpetaDestino) && Directory.Exists(respaldoSAT))
                        Directory.Move(respaldoSAT, carpetaDestino);

                    if (Directory.Exists(carpetaTemporal)) Directory.Delete(carpetaTemporal, true);
                    if (File.Exists(archivoDestino + ".nuevo")) File.Delete(archivoDestino + ".nuevo");
                }
                catch { }

                // Ventana.Actualizar looks for the "Sin permiso" prefix to offer an elevated
                // restart, so that text must stay at the start.
                mensaje = ex is UnauthorizedAccessException
                    ? "Sin permiso para escribir en la carpeta. Ejecute el programa como administrador. (" + ex.Message + ")"
                    : ex.Message;
                return false;
            }
        }

        static bool IgualA(string archivo, byte[] contenido)
        {
            var actual = File.ReadAllBytes(archivo);
            // The length check rejects a truncated write before the byte-by-byte comparison.
            return actual.Length == contenido.Length && actual.SequenceEqual(contenido);
        }
    }
}
