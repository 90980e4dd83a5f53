/*
 * Window that lists detected installations as a checklist and lets the user add a folder. It runs
 * Actualizador.Actualizar on each checked path and appends the results to a read-only text box.
 * The constructor fills the list with the path argument first and then Detector's results,
 * checking only the first entry. Actualizar warns when PuntoZero runs in a chosen folder, then
 * updates each path. If a failure message starts with "Sin permiso" and the process isn't an
 * administrator, it offers to restart elevated. Fixed coordinates and anchors let the list stretch
 * sideways and the result box grow with the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ActualizaXslt
{
    class Ventana : Form
    {
        /// <summary>
        /// Items are plain path strings; later code casts them back with Cast&lt;string&gt;.
        /// </summary>
        readonly CheckedListBox lista = new CheckedListBox();
        readonly TextBox resultado = new TextBox();
        readonly Button btnBuscar = new Button();
        readonly Button btnActualizar = new Button();
        readonly Button btnCerrar = new Button();

        internal Ventana(string rutaArg)
        {
            Text = "Actualizar archivos xslt de PuntoZero";
            ClientSize = new Size(620, 400);
            MinimumSize = new Size(500, 350);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9f);

            var lblTitulo = new Label
            {
                Text = "Instalaciones de PuntoZero encontradas (marque en cuáles reemplazar la carpeta "
                     + Programa.CarpetaSAT + " y el archivo " + Programa.ArchivoCO + "):",
                Location = new Point(12, 10),
                Size = new Size(596, 34),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };

            lista.Location = new Point(12, 48);
            lista.Size = new Size(596, 120);
            lista.CheckOnClick = true;
            lista.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            btnBuscar.Text = "Buscar otra ruta...";
            btnBuscar.Location = new Point(12, 176);
            btnBuscar.Size = new Size(140, 30);
            btnBuscar.Click += (s, e) => BuscarRuta();

            btnActualizar.Text = "Actualizar";
            btnActualizar.Location = new Point(372, 176);
            btnActualizar.Size = new Size(115, 30);
            btnActualizar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnActualizar.Click += (s, e) => Actualizar();

            btnCerrar.Text = "Cerrar";
            btnCerrar.Location = new Point(493, 176);
            btnCerrar.Size = new Size(115, 30);
            btnCerrar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCerrar.Click += (s, e) => Close();

            resultado.Location = new Point(12, 216);
            resultado.Size = new Size(596, 172);
            resultado.Multiline = true;
            resultado.ReadOnly = true;
            resultado.ScrollBars = ScrollBars.Vertical;
            resultado.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Controls.AddRange(new Control[]
            { lblTitulo, lista, btnBuscar, btnActualizar, btnCerrar, resultado });

            // Enter runs the update and Escape closes the window.
            AcceptButton = btnActualizar;
            CancelButton = btnCerrar;

            // Primero la ruta que pasó por argumento y las que se detectaron
            if (rutaArg != null && Detector.EsRutaPZ(rutaArg))
                lista.Items.Add(Path.GetFullPath(rutaArg), true);

            foreach (var ruta in Detector.Detectar())
                if (!lista.Items.Cast<string>().Any(x => x.Equals(ruta, StringComparison.OrdinalIgnoreCase)))
                    lista.Items.Add(ruta, lista.Items.Count == 0);

            // Loads every embedded file just to count the SAT ones for the message.
            int cantidadSAT = Actualizador.Embebidos()
                .Count(e => e.Key.StartsWith(Programa.PrefijoSAT, StringComparison.OrdinalIgnoreCase));
            Escribir("Archivos que trae este programa: " + cantidadSAT + " en "
                     + Programa.CarpetaSAT + " + " + Programa.ArchivoCO + ".");
            if (lista.Items.Count == 0)
                Escribir("No se encontró PuntoZero automáticamente. "
                         + "Use «Buscar otra ruta...» y elija la carpeta donde está " + Programa.ExePZ + ".");
        }

        void BuscarRuta()
        {
            using (var dlg = new FolderBrowserDialog
            { Description = "Seleccione la carpeta donde está " + Programa.ExePZ })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // Selected paths aren't passed through GetFullPath, so a duplicate is found only
                // by text comparison that ignores case.
                var ruta = dlg.SelectedPath.TrimEnd('\\');
                if (!Detector.EsRutaPZ(ruta))
                {
                    var r = MessageBox.Show(this, "En esa carpeta no está " + Programa.ExePZ
                        + ". ¿Usarla de todos modos?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    // A folder without the executable may still be used. Actualizar will write the
                    // files there anyway.
                    if (r != DialogResult.Yes) return;
                }
                int i = lista.Items.Cast<string>().ToList()
                    .FindIndex(x => x.Equals(ruta, StringComparison.OrdinalIgnoreCase));
                // An existing entry is checked again instead of being added twice.
                if (i < 0) i = lista.Items.Add(ruta);
                lista.SetItemChecked(i, true);
            }
        }

        void Actualizar()
        {
            var marcadas = lista.CheckedItems.Cast<string>().ToList();
            if (marcadas.Count == 0)
            {
                MessageBox.Show(this, "Marque al menos una ruta.", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The warning lists only checked folders where a running instance was found or its
            // module couldn't be read.
            var abiertas = marcadas.Where(Detector.PZAbiertoEn).ToList();
            if (abiertas.Count > 0)
            {
                var r = MessageBox.Show(this,
                    "PuntoZero está abierto en:\r\n" + string.Join("\r\n", abiertas)
                    + "\r\n\r\nSe recomienda cerrarlo antes de continuar. ¿Continuar de todos modos?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (r != DialogResult.Yes) return;
            }

            // Updates run on the UI thread, so the window doesn't respond until all paths are
            // done.
            Cursor = Cursors.WaitCursor;
            bool faltaPermiso = false;
            int errores = 0;

            foreach (var ruta in marcadas)
            {
                string mensaje;
                if (Actualizador.Actualizar(ruta, out mensaje))
                    Escribir("CORRECTO  " + ruta + "\r\n    " + mensaje);
                else
                {
                    errores++;
                    Escribir("ERROR     " + ruta + "\r\n    " + mensaje);
                    // Relies on the message prefix that Actualizador uses for
                    // UnauthorizedAccessException.
                    if (mensaje.StartsWith("Sin permiso")) faltaPermiso = true;
                }
            }
            Cursor = Cursors.Default;

            if (faltaPermiso && !Programa.EsAdministrador())
            {
                var r = MessageBox.Show(this, "No hubo permiso para escribir en alguna carpeta. "
                    + "¿Volver a abrir el programa como administrador?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (r == DialogResult.Yes)
                {
                    try
                    {
                        // The runas verb with shell execute asks UAC for elevation. The new
                        // instance starts without arguments, so it detects paths again.
                        Process.Start(new ProcessStartInfo(Application.ExecutablePath)
                        { Verb = "runas", UseShellExecute = true });
                        Close();
                        return;
                    }
                    catch (System.ComponentModel.Win32Exception) { /* canceló el UAC */ }
                }
            }

            // The summary reflects every path: a single failure gives the error icon.
            MessageBox.Show(this, errores == 0
                    ? "Archivos actualizados correctamente."
                    : "Hubo errores; revise el detalle.",
                Text, MessageBoxButtons.OK,
                errores == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        /// <summary>
        /// A multiline TextBox needs \r\n to break lines; AppendText also scrolls to the end.
        /// </summary>
        void Escribir(string texto)
        {
            resultado.AppendText(texto + "\r\n");
        }
    }
}
