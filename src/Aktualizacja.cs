using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using IoPath = System.IO.Path;

namespace NORREMEX.UI
{
    // Aktualizacja wtyczki: pobranie listy zmian, pliku sumy i instalatora
    // do folderu tymczasowego użytkownika (ze sprawdzeniem sumy SHA256),
    // uruchomienie instalatora, który czeka na zamknięcie AutoCADa
    // (/CZEKAJ=pid), oraz zamknięcie AutoCADa. Plik uruchom.txt (program
    // i argumenty AutoCADa) pozwala instalatorowi uruchomić AutoCADa ponownie.
    internal static class Aktualizacja
    {
        private const string PlikInstalatora = "NORREMEX_Setup.exe";
        private const string PlikSumy = "NORREMEX_Setup.sha256";
        // Lista zmian pobierana razem z aktualizacją (opcjonalna).
        private const string PlikNowosci = "NORREMEX_NOWOSCI.txt";
        internal static string SciezkaNowosci
        {
            get { return IoPath.Combine(Folder, PlikNowosci); }
        }
        private const string PlikUruchom = "uruchom.txt";
        private const string NazwaProcesuInstalatora = "NORREMEX_Setup";
        private const int CzasPolaczenia = 15000; // ms
        private const int CzasOdczytu = 30000;    // ms, na porcje danych
        internal static readonly string Folder = IoPath.Combine(IoPath.GetTempPath(), "NORREMEX_aktualizacja");

        private static CancellationTokenSource cts;
        private static bool przejscie; // samoczynne pobranie w tej sesji już poszło

        // Czy proces instalatora już działa (czeka na zamknięcie AutoCADa).
        internal static bool InstalatorCzeka
        {
            get
            {
                try
                {
                    return Process.GetProcessesByName(NazwaProcesuInstalatora).Length > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        // Pobieranie w tle: najpierw lista zmian (opcjonalna – jej brak nie
        // przerywa aktualizacji), potem plik sumy i instalator sprawdzony sumą
        // SHA256, a gdy podano 'nowa' – także wersją pliku. postep: (pobrano,
        // rozmiar albo -1 gdy nieznany); koniec: null – bez błędu, inaczej
        // krótki opis błędu. Po anulowaniu 'koniec' nie jest wywoływane.
        internal static void Pobierz(string adres, string nowa, Action<string> nowosci, Action<long, long> postep, Action<string> koniec)
        {
            // Cancels any earlier download first; otherwise its task would still be writing into
            // the folder this one is about to empty.
            Przerwij();
            // The task keeps its own source, so a later Przerwij or Pobierz that replaces cts
            // cannot change the cancellation checks of this run.
            CancellationTokenSource anulowanie = cts = new CancellationTokenSource();
            Task.Run(() =>
            {
                string blad = null;
                try
                {
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                    Directory.CreateDirectory(Folder);
                    // Clears the folder, including a uruchom.txt left by an earlier Instaluj and
                    // any half-downloaded .czesc file. A file that is locked is left in place.
                    foreach (string plik in Directory.GetFiles(Folder))
                    {
                        try { File.Delete(plik); } catch { }
                    }

                    string listaPlik = null;
                    try
                    {
                        PobierzPlik(Url(adres, PlikNowosci), SciezkaNowosci, null, anulowanie.Token);
                        listaPlik = SciezkaNowosci;
                    }
                    catch when (!anulowanie.IsCancellationRequested)
                    {
                    }
                    anulowanie.Token.ThrowIfCancellationRequested();
                    nowosci?.Invoke(listaPlik);

                    string sumaPlik = IoPath.Combine(Folder, PlikSumy);
                    PobierzPlik(Url(adres, PlikSumy), sumaPlik, null, anulowanie.Token);
                    // Only the first whitespace-separated token is used, so both a bare hash and
                    // the "hash  filename" form work. It is lowercased to match the lowercase hex
                    // from Sha256.
                    string suma = File.ReadAllText(sumaPlik).Trim().Split(' ', '\t', '\r', '\n')[0].ToLowerInvariant();
                    // A SHA-256 digest is 32 bytes, which is 64 hex characters.
                    if (suma.Length != 64)
                        throw new InvalidDataException("nieprawidłowy plik sumy kontrolnej na serwerze");

                    string cel = IoPath.Combine(Folder, PlikInstalatora);
                    // The installer is saved under a temporary name and renamed only after all
                    // checks pass. Instaluj therefore never finds an unverified file under the
                    // installer name.
                    string czesc = cel + ".czesc";
                    PobierzPlik(Url(adres, PlikInstalatora), czesc, postep, anulowanie.Token);
                    if (Sha256(czesc) != suma)
                    {
                        try { File.Delete(czesc); } catch { }
                        throw new InvalidDataException("pobrany instalator jest uszkodzony (suma kontrolna się nie zgadza) – spróbuj ponownie później");
                    }
                    if (!string.IsNullOrEmpty(nowa))
                    {
                        // instalator musi mieć co najmniej wersję z pliku wersji;
                        // nowszy jest dopuszczalny – plik wersji mógł dojechać później.
                        string wtyczka = FileVersionInfo.GetVersionInfo(czesc).FileVersion ?? "";
                        // A negative result means the downloaded installer is older than 'nowa'.
                        if (DNowosci.Porownaj(DNowosci.Liczby(wtyczka), DNowosci.Liczby(nowa)) < 0)
                        {
                            try { File.Delete(czesc); } catch { }
                            throw new InvalidDataException("na serwerze jest jeszcze instalator wersji " + wtyczka + " zamiast " + nowa + " – spróbuj ponownie za kilka minut");
                        }
                    }
                    // File.Move throws if the target already exists, so an older installer is
                    // removed first.
                    if (File.Exists(cel)) File.Delete(cel);
                    File.Move(czesc, cel);
                }
                catch when (anulowanie.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception ex)
                {
                    blad = Opis(ex);
                }
                // Cancellation can also arrive after the try block has finished; in that case
                // 'koniec' is still not called.
                if (!anulowanie.IsCancellationRequested)
                {
                    try
                    {
                        // An exception thrown by the callback is swallowed so it cannot escape the
                        // background task.
                        koniec?.Invoke(blad);
                    }
                    catch { }
                }
            });
        }

        // Przerywa trwające pobieranie (zrywa połączenie HTTP).
        internal static void Przerwij()
        {
            CancellationTokenSource c = cts;
            // cts is cleared before Cancel, so a second call does nothing.
            cts = null;
            if (c == null) return;
            try
            {
                c.Cancel();
            }
            catch { }
        }

        // Uruchamia pobrany instalator, który czeka na zamknięcie AutoCADa
        // (/CZEKAJ=pid). Przy 'uruchom' zapisuje uruchom.txt, żeby instalator
        // uruchomił potem AutoCADa ponownie. Zwraca null albo opis błędu.
        internal static string Instaluj(bool uruchom)
        {
            try
            {
                string exe = IoPath.Combine(Folder, PlikInstalatora);
                string uruchomPlik = IoPath.Combine(Folder, PlikUruchom);
                if (!File.Exists(exe))
                    return "brak pobranego instalatora";

                Process ja = Process.GetCurrentProcess();
                // plik uruchom.txt tylko wtedy, gdy instalator ma uruchomić
                // AutoCADa ponownie – pozostawiony plik uruchamiałby go
                // przy kolejnej instalacji
                if (uruchom)
                {
                    // The file is written as UTF-8 with a byte order mark, so a path or profile
                    // name with non-ASCII characters can be read back.
                    File.WriteAllLines(uruchomPlik, new[]
                    {
                        ja.MainModule.FileName,
                        ArgumentyAutocada()       // np. /p "profil"
                    }, new UTF8Encoding(true));
                }
                else if (File.Exists(uruchomPlik))
                {
                    File.Delete(uruchomPlik);
                }
                if (InstalatorCzeka)
                    return null; // instalator już czeka – drugi nic nie zrobi, a uruchom.txt przeczyta po zamknięciu AutoCADa

                // Shell execute lets Windows show an elevation prompt if the installer asks for
                // administrator rights.
                Process.Start(new ProcessStartInfo(exe,
                    "/SILENT /SP- /NORESTART /CZEKAJ=" + ja.Id + (uruchom ? " /URUCHOM=1" : ""))
                {
                    UseShellExecute = true,
                    WorkingDirectory = Folder
                });
                return null;
            }
            catch (Exception ex)
            {
                return Opis(ex);
            }
        }

        // Zamyka AutoCADa poleceniem QUIT (dwa ESC-i najpierw przerywają
        // trwające polecenie); bez aktywnego rysunku – bezpośrednio.
        internal static void ZamknijAutocada()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                // \x3 is Ctrl+C, which AutoCAD treats as cancel. "_." selects the built-in English
                // command name, and the trailing space acts as Enter.
                doc.SendStringToExecute("\x3\x3_.QUIT ", true, false, false);
            }
            else
            {
                Application.Quit();
            }
        }

        // Samoczynne pobranie i uruchomienie instalatora (bez ponownego
        // uruchamiania AutoCADa) – raz na sesję, po błędzie możliwa kolejna
        // próba. false = nie ruszono (już było albo instalator czeka).
        internal static bool Przejscie(string adres)
        {
            if (przejscie || InstalatorCzeka)
                return false;
            // The flag is set before the download starts, so a second call made while it is still
            // running also returns false.
            przejscie = true;
            Pobierz(adres, null, null, null, blad =>
            {
                if (blad == null) // aktualizacja pobrana
                    blad = Instaluj(false);
                if (blad != null) przejscie = false; // porażka – później kolejna próba
            });
            return true;
        }

        private static string Url(string adres, string plik)
        {
            // znacznik czasu, żeby serwer ani pośrednik nie odsyłał
            // kopii z pamięci podręcznej
            return (adres ?? "").TrimEnd('/') + "/" + plik + "?t=" + DateTime.UtcNow.Ticks;
        }

        // Pobiera plik z raportowaniem postępu; anulowanie zrywa połączenie.
        private static void PobierzPlik(string url, string cel, Action<long, long> postep, CancellationToken tok)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = CzasPolaczenia;
            req.ReadWriteTimeout = CzasOdczytu;
            req.UserAgent = "NORREMEX-Aktualizacja";
            req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            // The registration is disposed when the download ends, so a later Cancel cannot abort
            // a finished request.
            using (tok.Register(() =>
            {
                // po anulowaniu – zrywa połączenie od razu,
                // bez czekania na timeout
                try { req.Abort(); } catch { }
            }))
            using (var odp = (HttpWebResponse)req.GetResponse())
            using (var strumien = odp.GetResponseStream())
            using (var zapis = File.Create(cel))
            {
                long suma = odp.ContentLength; // -1 gdy serwer nie podał rozmiaru
                long pobrano = 0;
                // 81920 bytes is the default buffer size of Stream.CopyTo. It stays below the
                // 85000-byte large object heap threshold.
                byte[] bufor = new byte[81920];
                int n;
                int ostatnio = Environment.TickCount;
                while ((n = strumien.Read(bufor, 0, bufor.Length)) > 0)
                {
                    // After Abort, Read may return early; this check reports the result as a
                    // cancellation rather than as a short file.
                    tok.ThrowIfCancellationRequested();
                    zapis.Write(bufor, 0, n);
                    pobrano += n;
                    // postęp co ~0,1 s (i na końcu), a nie po każdym kawałku
                    if (postep != null && Environment.TickCount - ostatnio > 100)
                    {
                        ostatnio = Environment.TickCount;
                        postep(pobrano, suma);
                    }
                }
                tok.ThrowIfCancellationRequested();
                // A final report is always sent, so the caller sees the full byte count even when
                // the last chunk came within 100 ms.
                postep?.Invoke(pobrano, suma);
            }
        }

        private static string Sha256(string plik)
        {
            using (var zrodlo = File.OpenRead(plik))
            using (var sha = SHA256.Create())
            {
                byte[] bajty = sha.ComputeHash(zrodlo);
                var sb = new StringBuilder(64);
                foreach (var b in bajty)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        // Argumenty bieżącego procesu do pliku uruchom.txt: wszystko z linii komend
        // po nazwie programu (np. /p "profil"); nazwa programu może być w cudzysłowie.
        private static string ArgumentyAutocada()
        {
            string linia = Environment.CommandLine.TrimStart();
            // Example: "C:\a b\acad.exe" /p "profil" gives end = index after the closing quote,
            // and the result is /p "profil". With no arguments, or no closing quote, the result is
            // an empty string.
            int koniec = linia.StartsWith("\"") ? linia.IndexOf('"', 1) + 1 : linia.IndexOf(' ');
            return koniec > 0 && koniec < linia.Length ? linia.Substring(koniec).Trim() : "";
        }

        private static string Opis(Exception ex)
        {
            var wex = ex as WebException;
            if (wex != null)
            {
                var odp = wex.Response as HttpWebResponse;
                if (odp != null)
                {
                    if (odp.StatusCode != HttpStatusCode.NotFound)
                        return "serwer aktualizacji odpowiedział błędem " + ((int)odp.StatusCode).ToString();
                    // AbsolutePath leaves out the ?t= query, so only the bare file name is shown.
                    return "na serwerze nie ma pliku aktualizacji (" + IoPath.GetFileName(odp.ResponseUri.AbsolutePath) + ")";
                }
                switch (wex.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.Timeout:
                        return "brak połączenia z serwerem aktualizacji – sprawdź internet";
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                        return "nie udało się nawiązać bezpiecznego połączenia (https) z serwerem aktualizacji";
                }
            }
            // Any other error falls back to the exception's own message.
            return ex.Message;
        }
    }
}
