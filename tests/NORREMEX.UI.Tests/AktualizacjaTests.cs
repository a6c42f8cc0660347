using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Xunit;

namespace NORREMEX.UI.Tests;

public class AktualizacjaTests
{
    // Instalator (zastępnik z stubs/Instalator) ląduje obok testów jako odwołanie projektu.
    static readonly string Instalator = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NORREMEX_Setup.exe");

    // Serwer HTTP na 127.0.0.1 (wolny port) podający pliki folderu; brak pliku – 404.
    static HttpListener Serwer(string folder, out string adres)
    {
        // Binding a TcpListener to port 0 lets the system pick a free port. The listener is
        // stopped straight away so that HttpListener can take the same port under an http prefix.
        var t = new TcpListener(IPAddress.Loopback, 0);
        t.Start();
        adres = "http://127.0.0.1:" + ((IPEndPoint)t.LocalEndpoint).Port + "/";
        t.Stop();
        var s = new HttpListener();
        s.Prefixes.Add(adres);
        s.Start();
        // Each request is answered in turn on a background thread. Calling Stop on the returned
        // listener makes GetContext throw, the catch swallows it and the thread ends.
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var k = s.GetContext();
                    // Path.GetFileName keeps only the last URL segment, so only files lying
                    // directly in the folder can be served, whatever path the request names.
                    string plik = Path.Combine(folder, Path.GetFileName(k.Request.Url.AbsolutePath));
                    if (File.Exists(plik)) { byte[] b = File.ReadAllBytes(plik); k.Response.ContentLength64 = b.Length; k.Response.OutputStream.Write(b, 0, b.Length); }
                    else k.Response.StatusCode = 404;
                    k.Response.Close();
                }
            }
            catch { } // serwer zatrzymany
        }) { IsBackground = true }.Start();
        return s;
    }

    /// <summary>
    /// The cases are: a good download with a changelog, a good download without one, a digest that
    /// does not match, and a server version one major number above the installer's own FileVersion.
    /// </summary>
    [Theory]
    [InlineData(true, false, 0, "Aktualizacja pobrana i sprawdzona – wybierz", true, "Nowości w wersji")]
    [InlineData(false, false, 0, "Aktualizacja pobrana i sprawdzona – wybierz", true, "Opis zmian jest chwilowo niedostępny.")]   // serwer bez listy zmian
    [InlineData(true, true, 0, "Nie udało się pobrać aktualizacji: pobrany instalator jest uszkodzony", false, "Nowości w wersji")]
    [InlineData(true, false, 1, "Nie udało się pobrać aktualizacji: na serwerze jest jeszcze instalator wersji", false, "Nowości w wersji")]   // instalator starszy od nowej wersji
    public void Okno_pobiera_i_sprawdza_instalator(bool nowosci, bool zlaSuma, int wyzej, string stan, bool przyciski, string opis)
    {
        string wersja = FileVersionInfo.GetVersionInfo(Instalator).FileVersion;
        int[] l = DNowosci.Liczby(wersja);
        // The first number that Liczby returns is raised by wyzej. With wyzej 1 the announced
        // version is newer than the installer actually sitting on the server, which the window
        // must reject.
        l[0] += wyzej;
        string nowa = string.Join(".", l);
        string folder = Path.Combine(Path.GetTempPath(), "nrx_serwer_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.Copy(Instalator, Path.Combine(folder, "NORREMEX_Setup.exe"));
        string suma;
        // A bad case writes 64 zeros, which keeps the digest the right length but not the right
        // value. A good case writes the lowercase hex SHA-256 of the installer bytes.
        using (var sha = SHA256.Create()) suma = zlaSuma ? new string('0', 64) : string.Concat(sha.ComputeHash(File.ReadAllBytes(Instalator)).Select(b => b.ToString("x2")));
        // The line follows the sha256sum layout: the digest, two spaces, then the file name.
        File.WriteAllText(Path.Combine(folder, "NORREMEX_Setup.sha256"), suma + "  NORREMEX_Setup.exe\n");
        // The changelog has a section for the new version and one for 0.1. The description label
        // is expected to start with "Nowości w wersji" whenever this file exists.
        if (nowosci) File.WriteAllText(Path.Combine(folder, "NORREMEX_NOWOSCI.txt"), "## " + nowa + " | 2025-01-02\n+ nowa funkcja\n## 0.1\n- stara poprawka\n");
        var serwer = Serwer(folder, out string adres);
        try
        {
            // The window is opened through the API entry point with four LISP text values: "okno",
            // the new version, "0.1" and the server address.
            var rb = new ResultBuffer(new[] { "okno", nowa, "0.1", adres }.Select(s => new TypedValue((short)LispDataType.Text, s)).ToArray());
            Assert.NotNull(Api.Call("Aktualizacja", rb));
            Control c(string n) => Nui.Ctrl("Form24/" + n);
            var koniec = DateTime.Now.AddSeconds(30);
            // The loop gives the download at most 30 seconds, calling DoEvents so the window can
            // update its labels on the test thread.
            while (c("LabelStan").Text.StartsWith("Pobieranie") && DateTime.Now < koniec) { Application.DoEvents(); Thread.Sleep(10); }
            Assert.StartsWith(stan, c("LabelStan").Text);
            Assert.StartsWith(opis, c("LabelOpis").Text);
            // Both action buttons must share one state: enabled only after a verified download,
            // disabled after either failure.
            Assert.Equal((przyciski, przyciski), (c("TextButton2").Enabled, c("TextButton3").Enabled));
        }
        finally
        {
            // Closing the form, stopping the server and deleting the temporary folder run even
            // when an assertion fails, so the next case starts clean.
            Nui.Form("Form24").Close();
            serwer.Stop();
            Directory.Delete(folder, true);
        }
    }
}
