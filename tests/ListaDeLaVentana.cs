/*
 * Opens the window for one install folder and checks that its only checked list shows that folder
 * as the first, checked item, and that its only text box reports how many embedded keys start with
 * PrefijoSAT.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ActualizaXslt
{
    // Necesita pantalla: las pruebas corren bajo Xvfb.
    public class ListaDeLaVentana : ConCarpetaTemporal
    {
        [Fact]
        public void MuestraLaRutaDadaMarcadaYCuantosArchivosTrae()
        {
            var inst = Instalacion("inst");
            int archivosSAT = Actualizador.Embebidos().Keys.Count(k => k.StartsWith(Programa.PrefijoSAT));

            using (var ventana = new Ventana(inst))
            {
                var lista = ventana.Controls.OfType<CheckedListBox>().Single();
                Assert.Equal(inst, lista.Items[0]);
                Assert.True(lista.GetItemChecked(0));
                Assert.Contains("Archivos que trae este programa: " + archivosSAT + " en",
                    ventana.Controls.OfType<TextBox>().Single().Text);
            }
        }
    }
}
