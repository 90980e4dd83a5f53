/*
 * Builds a list of folders that hold PuntoZeroEvo.exe by probing sources in a fixed order: this
 * program's own folder, running processes, shortcuts on the desktops and start menus, uninstall
 * registry entries, and a PuntoZeroEVO folder at each fixed drive root. Every candidate goes
 * through Agregar. Agregar normalizes it, keeps it only if the executable exists there, and drops
 * case-insensitive duplicates, so list order follows probe order and silent mode takes the first
 * entry. Errors in each probe are swallowed so that one unreadable source does not stop the rest.
 * PZAbiertoEn separately checks whether a running instance lives in a given folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ActualizaXslt
{
    static class Detector
    {
        // Devuelve las rutas de instalación de PuntoZero encontradas (sin repetidas).
        // Se busca: el lugar donde está este programa, un proceso abierto, el
        // escritorio/menú de inicio, el registro y la carpeta PuntoZeroEVO de cada disco.
        internal static List<string> Detectar()
        {
            var rutas = new List<string>();

            // 1) Carpeta donde está el propio programa
            Agregar(rutas, AppDomain.CurrentDomain.BaseDirectory);

            // 2) Proceso de PuntoZero en ejecución
            try
            {
                // Reading MainModule can throw for processes of other users or another bitness.
                // The inner try skips just that process.
                foreach (var p in Process.GetProcesses())
                {
                    try
                    {
                        // The prefix test also matches other names that start with PuntoZeroEvo.
                        // Agregar then keeps only folders where the exact executable exists.
                        if (p.ProcessName.StartsWith("PuntoZeroEvo", StringComparison.OrdinalIgnoreCase))
                            Agregar(rutas, Path.GetDirectoryName(p.MainModule.FileName));
                    }
                    catch { }
                }
            }
            catch { }

            // 3) Escritorio, menú de inicio y todos los accesos directos cuyo
            //    destino sea PuntoZeroEvo.exe
            var carpetas = new[]
            {
                Environment.SpecialFolder.DesktopDirectory,
                Environment.SpecialFolder.CommonDesktopDirectory,
                Environment.SpecialFolder.StartMenu,
                Environment.SpecialFolder.CommonStartMenu
            };
            // GetFolderPath returns an empty string for a folder that doesn't exist, and
            // RutasDeAccesosDirectos answers that with an empty list.
            foreach (var sf in carpetas)
            {
                string carpeta = Environment.GetFolderPath(sf);
                foreach (var ruta in RutasDeAccesosDirectos(carpeta))
                    Agregar(rutas, ruta);
            }

            // 4) Carpeta de instalación registrada por el desinstalador
            foreach (var ruta in RutasDelRegistro())
                Agregar(rutas, ruta);

            // 5) Carpeta PuntoZeroEVO en la raíz de cada disco duro
            foreach (var unidad in DriveInfo.GetDrives())
            {
                try
                {
                    // Only fixed drives that are ready are probed, so removable, network and empty
                    // drives are never touched.
                    if (unidad.DriveType == DriveType.Fixed && unidad.IsReady)
                        Agregar(rutas, Path.Combine(unidad.RootDirectory.FullName, "PuntoZeroEVO"));
                }
                catch { }
            }

            // May be empty, which callers treat as "not found".
            return rutas;
        }

        // Recorre la carpeta (y sus subcarpetas) de accesos directos y resuelve
        // cada .lnk con el Shell de Windows; conserva el que apunte a PuntoZeroEvo.exe.
        static IEnumerable<string> RutasDeAccesosDirectos(string carpeta)
        {
            var rutas = new List<string>();
            if (string.IsNullOrEmpty(carpeta) || !Directory.Exists(carpeta))
                return rutas;

            // Declared outside the try so the finally block can release the COM object even after
            // an exception.
            object shell = null;
            try
            {
                // Late binding through the ProgID and InvokeMember needs no compile-time reference
                // to the script host. If the ProgID isn't registered, the result is simply empty.
                var tipo = Type.GetTypeFromProgID("WScript.Shell");
                if (tipo == null) return rutas;
                shell = Activator.CreateInstance(tipo);

                foreach (var lnk in ArchivosLnk(carpeta))
                {
                    try
                    {
                        // CreateShortcut on an existing .lnk path loads that shortcut, and
                        // TargetPath then gives its target. For non-file targets it is empty, so
                        // the name test fails.
                        object acceso = tipo.InvokeMember("CreateShortcut",
                            System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
                        string destino = Convert.ToString(acceso.GetType().InvokeMember("TargetPath",
                            System.Reflection.BindingFlags.GetProperty, null, acceso, null));

                        // Both conditions are required: the file name starts with PuntoZeroEvo and
                        // the path ends in .exe. The folder of that target is returned.
                        if (Path.GetFileName(destino).StartsWith("PuntoZeroEvo", StringComparison.OrdinalIgnoreCase)
                            && destino.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                            rutas.Add(Path.GetDirectoryName(destino));
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                if (shell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shell);
            }

            return rutas;
        }

        /// <summary>
        /// Recursive. Each call has its own try, so an unreadable subfolder loses only its own
        /// subtree while files already found are kept.
        /// </summary>
        static IEnumerable<string> ArchivosLnk(string carpeta)
        {
            var lista = new List<string>();
            try
            {
                lista.AddRange(Directory.GetFiles(carpeta, "*.lnk"));
                foreach (var sub in Directory.GetDirectories(carpeta))
                    lista.AddRange(ArchivosLnk(sub));
            }
            catch { }
            return lista;
        }

        // Lee en el registro la carpeta de instalación de PuntoZero.
        static IEnumerable<string> RutasDelRegistro()
        {
            var rutas = new List<string>();
            // Both the native and the 32-bit registry views are read. A path missing under a root
            // gives null and is skipped.
            string[] claves =
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (var raiz in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (var clave in claves)
                {
                    try
                    {
                        using (var k = raiz.OpenSubKey(clave))
                        {
                            if (k == null) continue;

                            foreach (var sub in k.GetSubKeyNames())
                            {
                                using (var p = k.OpenSubKey(sub))
                                {
                                    if (p == null) continue;
                                    // Convert.ToString turns a missing value into an empty string,
                                    // so an entry without DisplayName fails both name tests and is
                                    // skipped.
                                    string nombre = Convert.ToString(p.GetValue("DisplayName"));
                                    if (nombre.IndexOf("Punto Zero", StringComparison.OrdinalIgnoreCase) < 0
                                        && nombre.IndexOf("PuntoZero", StringComparison.OrdinalIgnoreCase) < 0)
                                        continue;

                                    string inst = Convert.ToString(p.GetValue("InstallLocation"));
                                    // Whitespace-only locations are ignored; Agregar still
                                    // verifies the executable.
                                    if (inst.Trim().Length > 0) rutas.Add(inst);

                                    // Takes the quoted path ending in ST6UNST.LOG, e.g. a value
                                    // containing "X:\Carpeta\ST6UNST.LOG" yields X:\Carpeta.
                                    var m = Regex.Match(Convert.ToString(p.GetValue("UninstallString")),
                                        @"""([^""]+ST6UNST\.LOG)""", RegexOptions.IgnoreCase);
                                    if (m.Success)
                                        rutas.Add(Path.GetDirectoryName(m.Groups[1].Value));
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            return rutas;
        }

        /// <summary>
        /// Normalizes by trimming spaces and trailing backslashes and then calling GetFullPath, so
        /// "C:\PZ\" and "c:\pz" count as one folder. A path that makes these calls throw is
        /// dropped.
        /// </summary>
        static void Agregar(List<string> rutas, string ruta)
        {
            try
            {
                if (string.IsNullOrEmpty(ruta)) return;
                ruta = Path.GetFullPath(ruta.Trim().TrimEnd('\\'));
                if (!EsRutaPZ(ruta)) return;
                if (rutas.Any(r => r.Equals(ruta, StringComparison.OrdinalIgnoreCase))) return;
                rutas.Add(ruta);
            }
            catch { }
        }

        /// <summary>
        /// Only the presence of the executable file is checked.
        /// </summary>
        internal static bool EsRutaPZ(string ruta)
        {
            return File.Exists(Path.Combine(ruta, Programa.ExePZ));
        }

        // ¿Está corriendo PuntoZero en esa carpeta?
        internal static bool PZAbiertoEn(string ruta)
        {
            try
            {
                // Matches by exact process name and compares the folder with the given path
                // ignoring case. That path must have no trailing backslash to match.
                foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Programa.ExePZ)))
                {
                    try
                    {
                        if (Path.GetDirectoryName(p.MainModule.FileName)
                                .Equals(ruta, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    catch { return true; }
                }
            }
            catch { }
            return false;
        }
    }
}
