/*
 * Writes fake uninstaller entries under the current user's Uninstall key, runs Detector.Detectar
 * and checks which install folders it returns. Each entry gets a unique GUID-based subkey name,
 * recorded in claves so the finally block deletes every created key even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ActualizaXslt
{
    // Entradas del desinstalador en el registro del usuario actual (Mono lo guarda en ~/.mono/registry).
    public class Deteccion : ConCarpetaTemporal
    {
        const string Desinstalar = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        readonly List<string> claves = new List<string>();

        /// <summary>
        /// Adds one entry with the given DisplayName; a null ubicacion or desinstalar leaves that
        /// value unset.
        /// </summary>
        void Entrada(string nombre, string ubicacion, string desinstalar)
        {
            var clave = Desinstalar + "ActualizaXslt.Pruebas." + Guid.NewGuid().ToString("N");
            claves.Add(clave);
            using (var k = Registry.CurrentUser.CreateSubKey(clave))
            {
                k.SetValue("DisplayName", nombre);
                if (ubicacion != null) k.SetValue("InstallLocation", ubicacion);
                if (desinstalar != null) k.SetValue("UninstallString", desinstalar);
            }
        }

        [Fact]
        public void EncuentraLasInstalacionesQueNombraElDesinstalador()
        {
            // El nombre del ejecutable lleva el nombre que se busca en DisplayName.
            var nombre = Path.GetFileNameWithoutExtension(Programa.ExePZ) + " 4";
            var porUbicacion = Instalacion("ubicacion");
            var porLog = Instalacion("log");
            var deOtro = Instalacion("otro");
            var sinPrograma = Path.Combine(Raiz, "sin");
            Directory.CreateDirectory(sinPrograma);

            try
            {
                Entrada(nombre, porUbicacion, null);
                // Same location as the previous entry, plus an UninstallString naming a log in
                // another folder; that folder is expected to be found from the log path.
                Entrada(nombre, porUbicacion, "st6unst.exe -n \"" + Path.Combine(porLog, "ST6UNST.LOG") + "\"");
                Entrada("Otro programa", deOtro, null);
                Entrada(nombre, sinPrograma, null);

                var rutas = Detector.Detectar();

                // Assert.Single with a value requires porUbicacion exactly once, although two
                // entries name it.
                Assert.Single(rutas, porUbicacion);
                Assert.Contains(porLog, rutas);
                Assert.DoesNotContain(deOtro, rutas);
                Assert.DoesNotContain(sinPrograma, rutas);
            }
            finally
            {
                foreach (var clave in claves) Registry.CurrentUser.DeleteSubKeyTree(clave);
            }
        }
    }
}
