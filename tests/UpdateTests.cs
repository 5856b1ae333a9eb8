using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.velnovio.elredor.webplus.updater;
using Xunit;

// The updater against the update server stand-in (stubs/updateserver.py), reached through a proxy
// setting as shared/PROJECT.md says. The window tests need a display (xvfb-run) and xdotool.
public class UpdateTests
{
    /// <summary>
    /// Four levels up from the folder of the test binary, where the stubs folder is found.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    static readonly string Stubs = Path.Combine(Root, "stubs");
    // Mono stores the titles' accented letters wrongly in WM_NAME, which xdotool searches, so the
    // pattern has no accented letter; getwindowname reads them right.
    const string Titles = "^(Error (cr.*tico)?|Info|Advert.*ncia)$";

    [Fact]
    public void RequesterAnswersItsFourQueries()
    {
        int port = FreePort();
        Process server = Server(port, Path.Combine(Stubs, "updates.json"));
        try
        {
            // This proxy is set for the whole test process, so the requester's HTTP calls go to
            // the local server whatever host their URLs name.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            MIBRequester mib = new MIBRequester();
            SystemVersion latest = mib.getLatestVersion().items.Single();
            Assert.Equal("3.1", latest.majorversion + "." + latest.minorversion);
            // Asking for version 3.0 must give the id "v30" from updates.json.
            Assert.Equal("v30", mib.getVersionId(new SystemVersion { majorversion = 3, minorversion = 0 }).items.Single().idsystemversion);
            SystemVersionChangeList changes = mib.getVersionChanges(latest);
            Assert.Equal(0, changes.rc);
            Assert.Equal("[MESSAGE]Actualizando a Web+ 3.1", changes.items[0].description);
            Assert.Equal("http://mi.updates.example:8080/webplus/", mib.getVersionUrls(latest).items.Single().url);
        }
        finally { server.Kill(); }
    }

    [Fact]
    public void ExampleUpdateRunsEveryKindAndStartsWebplus()
    {
        string app = AppFolder();
        List<string> titles = Run(app, Path.Combine(Stubs, "updates.json"));
        // Two information dialogs and no error. The checks below show a file copied in, renamed, a
        // temporary folder removed and a command run.
        Assert.Equal(new[] { "Info", "Info" }, titles);
        Assert.Equal(File.ReadAllBytes(Path.Combine(Stubs, "files/marca.sh")), File.ReadAllBytes(Path.Combine(app, "actualizacion/renombrado.sh")));
        Assert.False(File.Exists(Path.Combine(app, "actualizacion/marca.sh")));
        Assert.False(Directory.Exists(Path.Combine(app, "temporal")));
        Assert.True(File.Exists(Path.Combine(app, "actualizacion/ejecutado.txt")));
        // webplus.exe may write its mark after the updater has ended, so the test polls for up to
        // ten seconds (50 × 200 ms).
        for (int i = 0; i < 50 && !File.Exists(Path.Combine(app, "webplus-started")); i++) Thread.Sleep(200);
        Assert.True(File.Exists(Path.Combine(app, "webplus-started")));
    }

    [Fact]
    public void NonCriticalErrorsEndInAWarningAfterTheRest()
    {
        string app = AppFolder();
        // The copy fails because its source file does not exist. The directory made after it must
        // still appear, and the run ends with a warning and without starting webplus.
        List<string> titles = Run(app, DataFile("[COPY]${appdir}/falta.txt > ${appdir}/copia.txt", "[MAKEDIR]${appdir}/despues"));
        // "Error " with a trailing space is the plain error title, matched by Titles with its
        // optional group empty.
        Assert.Equal(new[] { "Error ", "Adverténcia" }, titles);
        Assert.True(Directory.Exists(Path.Combine(app, "despues")));
        Assert.False(File.Exists(Path.Combine(app, "webplus-started")));
    }

    [Fact]
    public void FailedDownloadsAreErrorsAndUnknownLengthsDownload()
    {
        string app = AppFolder();
        // DataFile serves files without a Content-Length. The first download must arrive byte for
        // byte, and the second names a missing file and must give an error.
        List<string> titles = Run(app, DataFile("[DOWNLOAD]http://mi.updates.example:8080/files/updateserver.py > ${appdir}/descargado.py",
            "[DOWNLOAD]http://mi.updates.example:8080/files/falta.sh > ${appdir}/falta.sh"));
        Assert.Equal(new[] { "Error ", "Adverténcia" }, titles);
        Assert.Equal(File.ReadAllBytes(Path.Combine(Stubs, "updateserver.py")), File.ReadAllBytes(Path.Combine(app, "descargado.py")));
    }

    [Fact]
    public void CriticalFailuresCloseTheProgram()
    {
        // The server can't be reached: one critical error, then the program ends.
        Assert.Equal(new[] { "Error crítico" }, Run(AppFolder(), null));
        // A rule with no '>'.
        Assert.Equal("Error crítico", Run(AppFolder(), DataFile("[COPY]${appdir}/falta.txt")).First());
        // An error that ends the worker.
        Assert.Equal(new[] { "Error crítico" }, Run(AppFolder(), DataFile("[EXECUTE]/bin/true")));
    }

    // Runs the updater from the folder app against a stand-in serving dataFile (none: nothing
    // answers), clicks OK on every dialog, and gives the titles of the dialogs in order.
    static List<string> Run(string app, string dataFile)
    {
        int port = FreePort();
        var titles = new List<string>();
        Process server = dataFile == null ? null : Server(port, dataFile);
        try
        {
            // The updater is started directly, not through a shell, so Path.Combine gives its
            // exact path, quoted for spaces.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(app, "webplusupdater.exe") + "\"") { UseShellExecute = false };
            // Putting stubs first in PATH means any program the updater starts by name is looked
            // up there before the system folders.
            info.EnvironmentVariables["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            using (Process updater = Process.Start(info))
            {
                var seen = new HashSet<string>();
                // Polls every 200 ms for at most 150 rounds, about 30 seconds, and stops as soon
                // as the updater exits.
                for (int i = 0; i < 150 && !updater.HasExited; i++)
                {
                    Thread.Sleep(200);
                    // The buttons are found before the titles. A dialog that appears between the
                    // two searches still gets its title recorded now, and its OK is clicked in the
                    // next round.
                    string[] buttons = Xdotool("search --name ^OK$");
                    // seen.Add is true only for a window id not seen before, so each dialog's
                    // title is added once even though it stays open across rounds.
                    foreach (string w in Xdotool("search --name \"" + Titles + "\"").Where(seen.Add))
                        titles.Add(Xdotool("getwindowname " + w).FirstOrDefault());
                    foreach (string w in buttons)
                        Xdotool("mousemove --window " + w + " 5 5 click 1");
                }
                bool ended = updater.HasExited;
                // A hung updater is killed before the assert fails, so it does not outlive the
                // test.
                if (!ended) updater.Kill();
                Assert.True(ended, "the updater did not end");
            }
        }
        finally { server?.Kill(); }
        return titles;
    }

    static string[] Xdotool(string arguments)
    {
        var info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        using (Process p = Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Gives one window id or name per line, or an empty array when xdotool prints nothing.
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    // A new folder with the updater and a webplus.exe that marks its start.
    static string AppFolder()
    {
        string app = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(app);
        // The test references the updater assembly through fmain, so its file is copied in under
        // the name the updater is started with.
        File.Copy(typeof(fmain).Assembly.Location, Path.Combine(app, "webplusupdater.exe"));
        File.WriteAllText(Path.Combine(app, "webplus.exe"), "#!/bin/sh\necho started > \"$(dirname \"$0\")/webplus-started\"\n");
        // Without the execute bit the script could not be run as webplus.exe.
        Process.Start("chmod", "+x \"" + Path.Combine(app, "webplus.exe") + "\"").WaitForExit();
        return app;
    }

    // A data file with version 3.1 whose instructions are the given ones; its files are those of
    // stubs/, sent without Content-Length.
    static string DataFile(params string[] changes)
    {
        string path = Path.GetTempFileName();
        // Each instruction goes into the JSON inside quotes with no escaping, so an instruction
        // must not contain a double quote or a backslash.
        File.WriteAllText(path, "{\"login\": \"YOUR_FILE_LOGIN\", \"password\": \"YOUR_FILE_PASSWORD\", \"lengths\": false, \"files\": \"" + Stubs +
            "\", \"versions\": [{\"idsystemversion\": \"v31\", \"idsystem\": 2, \"majorversion\": 3, \"minorversion\": 1, \"release\": \"\", \"releasedate\": 0, \"urls\": []," +
            " \"changes\": [" + string.Join(", ", changes.Select(c => "\"" + c + "\"")) + "]}]}");
        return path;
    }

    static Process Server(int port, string dataFile)
    {
        Process server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, "updateserver.py") + "\" " + port + " \"" + dataFile + "\"") { UseShellExecute = false });
        // Waits until the port accepts a connection, trying 50 times 100 ms apart (about 5
        // seconds). If it never does, the process is returned anyway.
        for (int i = 0; i < 50; i++)
        {
            try { new TcpClient("127.0.0.1", port).Close(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        return server;
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port. Stopping the listener releases it so
        // the server can bind it next.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
