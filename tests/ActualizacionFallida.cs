/*
 * Checks that a failed update returns false with a message and leaves no ".nuevo" staging copies,
 * by placing a directory where the program's file must be written.
 */
using System.IO;
using Xunit;

namespace ActualizaXslt
{
    public class ActualizacionFallida : ConCarpetaTemporal
    {
        [Fact]
        public void DevuelveElErrorYNoDejaArchivosNuevos()
        {
            var inst = Instalacion("inst");
            // Una carpeta donde debe ir el archivo impide terminar.
            var co = Path.Combine(inst, Programa.ArchivoCO);
            Directory.CreateDirectory(co);

            string mensaje;
            // Actualizar reports failure through its return value and puts the reason in mensaje.
            Assert.False(Actualizador.Actualizar(inst, out mensaje));

            Assert.False(string.IsNullOrWhiteSpace(mensaje));
            Assert.DoesNotContain("embebidos", mensaje);
            Assert.False(Directory.Exists(Path.Combine(inst, Programa.CarpetaSAT + ".nuevo")));
            Assert.False(File.Exists(co + ".nuevo"));
        }
    }
}
