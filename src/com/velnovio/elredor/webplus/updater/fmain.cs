using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace com.velnovio.elredor.webplus.updater
{
    public partial class fmain : Form
    {
        /// <summary>
        /// Filled once in fmain_Shown on the UI thread and only read afterwards by worker_DoWork,
        /// so the worker sees the finished list.
        /// </summary>
        List<SystemVersionChange> todolist;
        /// <summary>
        /// Shared by the UI thread and the worker; worker_DoWork uses its count to choose between
        /// launching Web+ and showing the warning summary.
        /// </summary>
        List<string> errors = new List<string>();

        public fmain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains the two server calls; a null result means one of them already reported a critical
        /// error and asked the form to close.
        /// </summary>
        private List<SystemVersionChange> downloadtodolist()
        {
            SystemVersion v = getversion();
            return v == null ? null : getchanges(v);
        }

        /// <summary>
        /// Only the first item of the returned list is used, and only when rc is 0; any other rc or
        /// an exception gives a critical error and null.
        /// </summary>
        private SystemVersion getversion()
        {
            MIBRequester mib = new MIBRequester();
            label2.Text = "Recogiendo datos de ultima versión desde servidor";
            SystemVersionList list = null;
            try
            {
                list = mib.getLatestVersion();
                if (list.rc == 0)
                {
                    label2.Text = "Última versión: " + list.items[0].majorversion + "." + list.items[0].minorversion;
                    return list.items[0];
                }
                else
                {
                    error("No se ha podido bajar la información de la última versión. Error informado por servidor de versiones : " + list.rc, true);
                }
            }
            catch (Exception ex)
            {
                error("Error excepcional intentando bajar información de versión. Error informado por el sistema: " + ex.Message, true);
            }
            return null;
        }

        /// <summary>
        /// Asks the server for the change instructions of version V; the items come back in the
        /// order worker_DoWork will run them.
        /// </summary>
        private List<SystemVersionChange> getchanges(SystemVersion V)
        {
            MIBRequester mib = new MIBRequester();
            setmaxinfo("Bajando instrucciones de actualización");
            SystemVersionChangeList list = null;
            try
            {
                list = mib.getVersionChanges(V);
                if (list.rc == 0)
                {
                    setmininfo("Instrucciones de actualizacion bajadas (" + list.items.Count + ")");
                    return list.items;
                }
                else
                {
                    error("No se han podido bajar las instrucciones de actualizacion a versión " + V.majorversion + "." + V.minorversion + ". Error informado por servidor de versiones : " + list.rc, true);
                }
            }
            catch (Exception ex)
            {
                error("Error excepcional intentando bajar instrucciones de actualización. Error informado por el sistema: " + ex.Message, true);
            }
            return null;
        }

        /// <summary>
        /// Builds the message with or without the critical suffix, shows it modally, and appends a
        /// numbered entry such as "1 - text" to errors. A critical error also asks the form to
        /// close through Invoke, so later steps in the caller still run until control returns.
        /// </summary>
        private void error(string s, bool critical)
        {
            string message = "ERROR " + (critical?"CRÍTICO":"") + ": " + s + (critical ? "\n\nLa actualización no puede continuar. Por favor póngase en contacto con atención al cliente VELNOVIO" : "" );
            MessageBox.Show(message, "Error " + (critical ? "crítico" : ""), MessageBoxButtons.OK, MessageBoxIcon.Error);
            errors.Add((errors.Count()+1) + " - " + s);
            if (critical) this.Invoke(new MethodInvoker(() => { Close(); }));
        }

        /// <summary>
        /// Forces a repaint so the gradient background is redrawn at the new size.
        /// </summary>
        private void fmain_Resize(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {
           Panel p = (Panel)sender;
            
           // The gradient runs from a pale blue-grey to white at an angle of -72 degrees across
           // the panel's client area; the brush is disposed after each paint.
           using (LinearGradientBrush bBackground =
                   new LinearGradientBrush(p.ClientRectangle,
                      Color.FromArgb(191, 213, 219), Color.White, -72f))
           {
                e.Graphics.FillRectangle(bBackground, p.ClientRectangle);
           }

            
        }

        /// <summary>
        /// The labels are set and Update is called before downloadtodolist because the server calls
        /// below block the UI thread, so without it the window would not repaint during them.
        /// </summary>
        private void fmain_Shown(object sender, EventArgs e)
        {
            setmaxinfo("Recogiendo datos de actualización");
            this.Update();
            todolist = downloadtodolist();
            // A null list means a critical error was already shown and Close was requested, so no
            // worker is started.
            if (todolist == null) return;
            // One progress step per instruction: with 8 instructions, Maximum is 8 and each
            // ReportProgress advances the bar by 1.
            progressBar1.Maximum= todolist.Count();
            progressBar1.Step = 1;
            // Create a background worker thread that ReportsProgress
            // Hook up the appropriate events.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.WorkerReportsProgress = true;

            // Call the background worker thread.
            worker.RunWorkerAsync();

        }

        /// <summary>
        /// Runs on a pool thread, so every UI change in the handlers it calls has to go through
        /// Invoke. Instructions run strictly in sequence because each handler blocks until its work
        /// is finished.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the BackgroundWorker object we need it to
            // report progress.
            BackgroundWorker worker = (BackgroundWorker)sender;

            // Start the time consuming process.
            foreach (SystemVersionChange todo in todolist)
            {
                // ReportProgress is raised after the instruction returns, so the bar counts
                // completed entries rather than started ones.
                processInstruction(todo);
                worker.ReportProgress(1);

            }
            setmaxinfofromworker("Actualizacion finalizada");
            setmininfofromworker("Finalizado");
            if (errors.Count() == 0)
            {
                MessageBox.Show("Actualización completada sin errores.\nWeb+ arrancará automaticamente.", "Info", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                //arrancar webplus
                var info = new ProcessStartInfo();
                // Web+ is started through cmd /C with a hidden window, from the path built on the
                // updater's own base directory.
                info.Arguments = "/C \"" + AppDomain.CurrentDomain.BaseDirectory + "\\webplus.exe\"";
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.FileName = "cmd";
                Process.Start(info);
            }
            else
            {
                string errorlist = "";
                foreach (string error in errors)
                    errorlist += error + "\n";
                MessageBox.Show("Actualización completada con errores no críticos. Por favor contactar con atención al cliente VELNOVIO con captura de pantalla de esta información:\n\n" + errorlist, "Adverténcia", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
            }

        }

        /// <summary>
        /// Tags are matched anywhere in the description and checked in this fixed order, so a
        /// description carrying several tags is handled by the first one listed here. Text with no
        /// known tag is only shown in the lower label.
        /// </summary>
        private void processInstruction(SystemVersionChange todo)
        {
            if (todo.description.IndexOf("[DOWNLOAD]") > -1)
            {
                //descargar
                processDownload(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[DELETE]") > -1)
            {
                //eliminar
                processDelete(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[EXECUTECMD]") > -1)
            {
                //executar comando
                processExecuteCMD(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[EXECUTE]") > -1)
            {
                //executar
                processExecute(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[MESSAGE]") > -1)
            {
                //mensaje en ventana principal
                processMessage(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[INFO]") > -1)
            {
                //mensaje en info
                processInfo(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[RENAME]") > -1)
            {
                //rename
                processRename(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[COPY]") > -1)
            {
                //copy
                processCopy(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[MAKEDIR]") > -1)
            {
                //makedir
                processMakedir(extractinfo(todo.description));
            }
            else if (todo.description.IndexOf("[REMOVEDIR]") > -1)
            {
                //removedir
                processRemovedir(extractinfo(todo.description));
            }
            else
            {
                setmininfofromworker(todo.description);
            }

        }

        /// <summary>
        /// Invoke blocks the worker until the UI thread has updated the upper label and repainted.
        /// </summary>
        private void setmaxinfofromworker(string s)
        {
            this.Invoke(new MethodInvoker(() => setmaxinfo(s)));
        }

        private void setmininfofromworker(string s)
        {
            this.Invoke(new MethodInvoker(() => setmininfo(s)));
        }

        /// <summary>
        /// Keeps the text after the first "]" and swaps ${appdir} for the base directory minus its
        /// last character. For example, with base "C:\App\", the input
        /// "[COPY]${appdir}\a.dll&gt;${appdir}\b.dll" yields "C:\App\a.dll&gt;C:\App\b.dll".
        /// </summary>
        private string extractinfo(string todo)
        {
            string h = AppDomain.CurrentDomain.BaseDirectory;
            h = h.Substring(0, h.Length - 1);
            return todo.Substring(todo.IndexOf("]") + 1).Replace("${appdir}", h);
        }

        /// <summary>
        /// The rule has the form "source &gt; target". The outer catch handles a rule without
        /// "&gt;" (partes[1] does not exist) as a critical error. The inner catch treats a failed
        /// copy as non-critical, and an existing target is overwritten.
        /// </summary>
        private void processCopy(string todo)
        {
            try
            {
                string[] partes = todo.Split('>');
                string donde = partes[0].Trim();
                string donde_guardar = partes[1].Trim();
                try
                {
                    setmininfofromworker("Copiando archivo " + donde + " a " + donde_guardar);
                    System.IO.File.Copy(donde, donde_guardar, true);
                }
                catch (Exception ex2)
                {
                    error("Error copiando archivo " + donde + " a " + donde_guardar + ".(" + ex2.Message + ")", false);
                }
            }
            catch (Exception)
            {
                error("Regla de actualización incorrecta", true);
            }

        }

        /// <summary>
        /// CreateDirectory also creates missing parent folders and does nothing if the folder
        /// exists; any failure is non-critical.
        /// </summary>
        private void processMakedir(string todo)
        {
            try
            {
                    setmininfofromworker("Creando directorio " + todo);
                    Directory.CreateDirectory(todo);
            }
            catch (Exception ex2)
            {
                error("Error creando directorio " + todo + ".(" + ex2.Message + ")", false);
            }
        }

        /// <summary>
        /// The recursive flag deletes the folder together with all files and subfolders inside it.
        /// </summary>
        private void processRemovedir(string todo)
        {
            try
            {
                    setmininfofromworker("Eliminando directorio " + todo);
                    Directory.Delete(todo, true);
            }
            catch (Exception ex2)
            {
                error("Error eliminando directorio " + todo + ".(" + ex2.Message + ")", false);
            }
        }


        /// <summary>
        /// Uses the same "source &gt; target" form and the same two levels of error handling as
        /// processCopy, but moves the file instead of copying it.
        /// </summary>
        private void processRename(string todo)
        {
            try
            {
                string[] partes = todo.Split('>');
                string donde = partes[0].Trim();
                string donde_guardar = partes[1].Trim();
                try
                {
                    setmininfofromworker("Renombrando archivo " + donde + " a " + donde_guardar);
                    System.IO.File.Move(donde, donde_guardar);
                }
                catch (Exception ex2)
                {
                    error("Error renombrando archivo " + donde + " a " + donde_guardar + ".(" + ex2.Message + ")", false);
                }
            }
            catch (Exception)
            {
                error("Regla de actualización incorrecta", true);
            }

        }

        /// <summary>
        /// The message box blocks the worker, so the next instruction waits until the user
        /// dismisses it.
        /// </summary>
        private void processInfo(string todo)
        {
            setmininfofromworker(todo);
            MessageBox.Show(todo, "Info", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
     }

        /// <summary>
        /// The rule has the form "url &gt; local path". The task is awaited synchronously on the
        /// worker, and an exception from a failed download surfaces as a non-critical error.
        /// </summary>
        private void processDownload(string todo)
        {
            System.Net.WebClient client = new System.Net.WebClient();
            client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            try
            {
                string[] partes = todo.Split('>');
                string url = partes[0].Trim();
                string donde_guardar = partes[1].Trim();
                try
                {
                    setmaxinfofromworker("Descargando " + Path.GetFileName(url));
                    Uri uri = new Uri(url);
                    var descarga = client.DownloadFileTaskAsync(uri, donde_guardar);
                    // During the download, the progress handler repurposes the bar to count
                    // kilobytes, so the per-instruction values are saved here.
                    int maximum_bak = progressBar1.Maximum;
                    int step_bak = progressBar1.Step;
                    int value_bak = progressBar1.Value;
                    descarga.GetAwaiter().GetResult(); // Espero; una descarga fallida lanza su error
                    MessageBox.Show("Descarga finalizada");
                    // Restores the per-instruction values saved above, so the following
                    // ReportProgress steps continue from the same position.
                    this.Invoke(new MethodInvoker(() => { progressBar1.Maximum = maximum_bak; progressBar1.Step = step_bak; progressBar1.Value = value_bak; }));
                }
                catch (Exception ex2)
                {
                    error("error descargando " + url + ".(" + ex2.Message + ")", false);
                }
            }
            catch (Exception)
            {
                error("Regla de actualización incorrecta", true);
            }
        }

        /// <summary>
        /// Scales both values to kilobytes. Math.Max keeps Maximum at least equal to Value when the
        /// total is unknown or smaller than the bytes received. For example, 2621440 of 5242880
        /// bytes gives Value 2560 of 5120 and the text "2,5 de 5 MB. 50% completo.", with the
        /// decimal mark set by the current culture.
        /// </summary>
        void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            this.Invoke(new MethodInvoker(() => {
                this.progressBar1.Maximum = (int)(Math.Max(e.TotalBytesToReceive, e.BytesReceived) / 1024);
                this.progressBar1.Value = (int)(e.BytesReceived / 1024);
            }));
            string descarga = "Descargando " + ((float)e.BytesReceived / 1048576).ToString("0.##") + " de " +
                               ((float)e.TotalBytesToReceive / 1048576).ToString("0.##") + " MB. " +
                               e.ProgressPercentage + "% completo.";
            setmininfofromworker(descarga);
        }

        /// <summary>
        /// File.Delete on a path that does not exist raises no exception, so only errors such as
        /// locked files or missing folders are reported.
        /// </summary>
        private void processDelete(string todo)
        {
            try
            {
                setmininfofromworker("Eliminando " + todo);
                System.IO.File.Delete(todo);
            }
            catch (Exception ex2)
            {
                error("error intentando eliminar archivo " + todo + ".(" + ex2.Message + ")", false);
            }
        }

        /// <summary>
        /// The whole rule text is the program to start, with no arguments, and the worker waits for
        /// it to exit before the next instruction.
        /// </summary>
        private void processExecuteCMD(string todo)
        {
            try
            {
                setmininfofromworker("Ejecutando " + todo);
                Process process = Process.Start(todo, "");
                process.WaitForExit();
            }
            catch (Exception ex2)
            {
                error("error ejecutando " + todo + ".(" + ex2.Message + ")", false);
            }
        }

        /// <summary>
        /// The rule has the form "program &gt; arguments", and the worker waits for the process to
        /// exit. Unlike the other two-part rules, the split here is outside the try.
        /// </summary>
        private void processExecute(string todo)
        {
            var partes = todo.Split('>');
            var donde = partes[0].Trim();
            var parametros = partes[1].Trim();
            try
            {
                setmininfofromworker("Ejecutando " + donde + " " + parametros );
                Process process = Process.Start(donde, parametros);
                process.WaitForExit();
            }
            catch (Exception ex2)
            {
                error("error ejecutando " + todo + ".(" + ex2.Message + ")", false);
            }
        }

        private void processMessage(string todo)
        {
            setmaxinfofromworker(todo);
        }

        /// <summary>
        /// e.Error is set when DoWork threw; otherwise the form closes once the worker's final
        /// message boxes have been dismissed.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null) error("Error excepcional durante la actualización. Error informado por el sistema: " + e.Error.Message, true);
            else this.Invoke(new MethodInvoker(() => { Close(); }));
        }

        /// <summary>
        /// Raised on the UI thread, so the bar is updated directly, one Step per finished
        /// instruction.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.PerformStep();
        }
 
        /// <summary>
        /// Sets the upper, bold label. Update repaints immediately, because the UI thread may be
        /// busy before the next message loop pass.
        /// </summary>
        private void setmaxinfo(string s)
        {
            label1.Text = s;
            this.Update();
        }

        private void setmininfo(string s)
        {
            label2.Text = s;
            this.Update();
        }
    }
}
