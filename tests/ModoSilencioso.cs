/*
 * Runs the program's entry point in silent mode on two folders under the temporary root and checks
 * the disk afterwards. The folder holding the program must end up with every embedded SAT file and
 * the CO file, old content kept in a backup and no ".nuevo" entries left. The folder without it
 * must return 2 and stay untouched. Test parallelization is disabled for the whole assembly, and
 * the process-wide current directory is restored in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActualizaXslt
{
    public class ModoSilencioso : ConCarpetaTemporal
    {
        [Fact]
        public void ActualizaLaRutaDadaConRespaldoYRechazaUnaCarpetaSinElPrograma()
        {
            var inst = Instalacion("inst");
            Directory.CreateDirectory(Path.Combine(inst, Programa.CarpetaSAT));
            File.WriteAllText(Path.Combine(inst, Programa.CarpetaSAT, "viejo.xslt"), "viejo");
            File.WriteAllText(Path.Combine(inst, Programa.ArchivoCO), "co viejo");
            var sin = Path.Combine(Raiz, "sin");
            Directory.CreateDirectory(sin);
            File.WriteAllText(Path.Combine(sin, Programa.ArchivoCO), "ajeno");

            var actual = Environment.CurrentDirectory;
            // The /s arguments are relative names, expected to refer to folders under Raiz.
            Environment.CurrentDirectory = Raiz;
            try
            {
                var main = typeof(Programa).Assembly.EntryPoint;
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { "/s", "inst" } }));
                Assert.Equal(2, main.Invoke(null, new object[] { new[] { "/s", "sin" } }));
            }
            finally { Environment.CurrentDirectory = actual; }

            var embebidos = Actualizador.Embebidos();
            var sat = embebidos.Keys.Where(k => k.StartsWith(Programa.PrefijoSAT)).ToList();
            Assert.NotEmpty(sat);
            // Embedded SAT keys minus the prefix must match the folder's file names exactly, so
            // viejo.xslt must be gone from it.
            Assert.Equal(sat.Select(k => k.Substring(Programa.PrefijoSAT.Length)).OrderBy(n => n),
                Directory.GetFiles(Path.Combine(inst, Programa.CarpetaSAT)).Select(Path.GetFileName).OrderBy(n => n));
            foreach (var k in sat)
                Assert.Equal(embebidos[k], File.ReadAllBytes(Path.Combine(inst, Programa.CarpetaSAT, k.Substring(Programa.PrefijoSAT.Length))));
            Assert.Equal(embebidos[Programa.ArchivoCO], File.ReadAllBytes(Path.Combine(inst, Programa.ArchivoCO)));

            // Exactly one subfolder of Respaldo_xslt is expected, holding the previous SAT folder
            // and CO file.
            var respaldo = Directory.GetDirectories(Path.Combine(inst, "Respaldo_xslt")).Single();
            Assert.Equal("viejo", File.ReadAllText(Path.Combine(respaldo, Programa.CarpetaSAT, "viejo.xslt")));
            Assert.Equal("co viejo", File.ReadAllText(Path.Combine(respaldo, Programa.ArchivoCO)));
            Assert.Empty(Directory.GetFileSystemEntries(inst, "*.nuevo", SearchOption.AllDirectories));

            Assert.Equal(new[] { Path.Combine(sin, Programa.ArchivoCO) }, Directory.GetFileSystemEntries(sin));
            Assert.Equal("ajeno", File.ReadAllText(Path.Combine(sin, Programa.ArchivoCO)));
        }
    }
}
