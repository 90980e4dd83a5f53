using System;
using System.IO;

namespace ActualizaXslt
{
    // Cada prueba trabaja en una carpeta temporal propia, que se borra al terminar.
    public abstract class ConCarpetaTemporal : IDisposable
    {
        protected readonly string Raiz = Path.Combine(Path.GetTempPath(), "ActualizaXslt." + Guid.NewGuid().ToString("N"));

        protected ConCarpetaTemporal() { Directory.CreateDirectory(Raiz); }

        // Una instalación: una carpeta con el ejecutable que nombra Programa.ExePZ (vacío).
        protected string Instalacion(string nombre)
        {
            var ruta = Path.Combine(Raiz, nombre);
            Directory.CreateDirectory(ruta);
            File.WriteAllText(Path.Combine(ruta, Programa.ExePZ), "");
            return ruta;
        }

        public void Dispose() { Directory.Delete(Raiz, true); }
    }
}
