/*
 * Offers an update. On each showing the form fills the version line. Unless an install is already
 * queued, it starts Aktualizacja.Pobierz, whose three callbacks (notes file, progress, finish) run
 * on a background thread and go through Ui to the UI thread. The download number in numer is
 * captured per showing, so callbacks from an earlier showing are dropped. Both install buttons
 * stay disabled until the finish callback reports no error, and either one then hands over to
 * Instaluj.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	// „Nowa wersja jest dostępna”: co się zmieniło i wybór „Po zamknięciu AutoCAD-a / Zainstaluj teraz”.
	// Pobieranie rusza od razu po pokazaniu okna.
	internal sealed class AktualizacjaForm : NuiForm
	{
		private const string Title = "NORREMEX – Aktualizacja";

		private const int W = 600;

		private const int H = 560;

		private const string IkonaPobierz = "\uE896";

		private readonly Label wersja;

		private readonly Label opis;

		private readonly Label stan;

		private readonly DNowosci lista;

		private readonly DPasekPostepu pasek;

		private readonly Button teraz;

		private readonly Button poZamknieciu;

		private readonly Button pozniej;

		// każde pokazanie i ukrycie okna unieważnia odpowiedzi wcześniejszych pobrań.
		private int numer;

		private string nowa = "";

		private string biezaca = "";

		private string adres = "";

		public AktualizacjaForm()
			: base("Form24", Title, W, H, zmiennyRozmiar: true)
		{
			DCard karta = Frame("FrameAktualizacja", 12, 10, 576, 492, "Nowa wersja NORREMEX");
			karta.Znak = IkonaPobierz;
			karta.Linia = true;
			wersja = Lbl("LabelWersja", 24, 40, 552, 22, "");
			wersja.Font = new Font(FontName, FontSize, FontStyle.Bold);
			opis = Lbl("LabelOpis", 24, 64, 552, 20, "", true);
			lista = Add(new DNowosci(), "Lista", 24, 88, 552, 354);
			lista.Wczytano += t => opis.Text = t;
			pasek = Add(new DPasekPostepu(), "Pasek", 24, 456, 552, 8);
			stan = Lbl("LabelStan", 24, 470, 552, 22, "", true);
			pozniej = Btn("TextButton1", 12, 514, 100, 32, "Później", "Zamknij okno – zainstalujesz później (przypomnienie zostaje w paletach NORREMEX)");
			poZamknieciu = Btn("TextButton2", 248, 514, 184, 32, "Po zamknięciu AutoCAD-a", "Pracuj dalej – instalacja ruszy sama, gdy zamkniesz AutoCAD-a");
			teraz = Btn("TextButton3", 440, 514, 148, 32, "Zainstaluj teraz", "Zamyka AutoCAD-a (zapyta o zapis rysunków), instaluje nową wersję i uruchamia AutoCAD-a ponownie", primary: true);
			Anuluj = pozniej;
			Zatwierdz = teraz;
			pozniej.Click += delegate
			{
				Close();
			};
			poZamknieciu.Click += delegate
			{
				Instaluj(teraz: false);
			};
			teraz.Click += delegate
			{
				Instaluj(teraz: true);
			};
			Root.VisibleChanged += delegate
			{
				if (!Root.Visible)
				{
					numer++;
					Aktualizacja.Przerwij();
				}
			};
			Stretch(new Control[] { karta, lista }, new Control[] { pasek, stan, pozniej, poZamknieciu, teraz });
		}

		/// <summary>
		/// PrzyPokazaniu reads these fields, so values set after the form appears only take effect
		/// at the next showing; null is stored as empty text.
		/// </summary>
		internal void Ustaw(string nowaWersja, string biezacaWersja, string adresSerwera)
		{
			nowa = nowaWersja ?? "";
			biezaca = biezacaWersja ?? "";
			adres = adresSerwera ?? "";
		}

		protected override void PrzyPokazaniu()
		{
			wersja.Text = "Dostępna jest wersja " + nowa + " (masz zainstalowaną " + biezaca + ").";
			opis.Text = "";
			Widocznosc(lista, on: false);
			pasek.Wartosc = -1.0;
			Przyciski(gotowe: false);
			// Forces the window handle to exist before the download starts, because Ui drops every
			// callback while Root.IsHandleCreated is false.
			_ = Root.Handle;
			// With an installer already queued, no download runs and numer is not advanced; only
			// „Zainstaluj teraz” is enabled, so the user can still choose to close AutoCAD now.
			if (Aktualizacja.InstalatorCzeka)
			{
				stan.Text = "Instalacja jest już zaplanowana – ruszy po zamknięciu AutoCAD-a.";
				teraz.Enabled = true;
				return;
			}
			stan.Text = "Pobieranie aktualizacji…";
			// Example: the first showing sets numer to 1 and hiding bumps it to 2, so a progress
			// callback still tagged 1 that arrives afterwards is ignored.
			int nrPobrania = ++numer;
			Aktualizacja.Pobierz(adres, nowa, delegate(string pn)
			{
				Ui(nrPobrania, delegate
				{
					PokazNowosci(pn);
				});
			}, delegate(long ile, long calosc)
			{
				Ui(nrPobrania, delegate
				{
					Postep(ile, calosc);
				});
			}, delegate(string blad)
			{
				Ui(nrPobrania, delegate
				{
					Koniec(blad);
				});
			});
		}

		// aktualizacja idzie z tła; zmiana ekranu – na wątku UI. Wartowania: okno zniszczone i przerwane żądanie.
		private void Ui(int n, Action a)
		{
			// Skips the update when the window is gone or has no handle, since BeginInvoke needs
			// one. The number is compared inside the posted delegate on the UI thread, so a hide
			// between posting and running still cancels the update.
			if (Root.IsDisposed || !Root.IsHandleCreated)
			{
				return;
			}
			try
			{
				Root.BeginInvoke(new Action(delegate
				{
					if (n == numer)
					{
						try
						{
							a();
						}
						catch (Exception ex)
						{
							Nui.Msg("aktualizacja: " + ex.Message);
						}
					}
				}));
			}
			catch
			{
			}
		}

		private void PokazNowosci(string plik)
		{
			if (plik == null)
			{
				opis.Text = "Opis zmian jest chwilowo niedostępny.";
			}
			else
			{
				// DNowosci receives the notes file and both versions packed into one
				// pipe-separated string, and its Wczytano event then writes the description label;
				// with a null file the list stays hidden.
				lista.Text = plik + "|" + biezaca + "|" + nowa;
				Widocznosc(lista, on: true);
			}
		}

		private void Postep(long ile, long calosc)
		{
			// Example: 5242880 of 10485760 bytes gives 0.5 and „5,0 z 10,0 MB”; an unknown or zero
			// total gives -1 and shows only the received amount.
			pasek.Wartosc = calosc > 0 ? (double)ile / calosc : -1.0;
			stan.Text = "Pobieranie aktualizacji… " + Mb(ile) + ((calosc > 0) ? (" z " + Mb(calosc)) : "") + " MB";
		}

		private void Koniec(string blad)
		{
			// A null error means success; on failure the install buttons stay disabled, so
			// „Później” is the only way out.
			if (blad == null)
			{
				pasek.Wartosc = 1.0;
				stan.Text = "Aktualizacja pobrana i sprawdzona – wybierz, kiedy ją zainstalować.";
				Przyciski(gotowe: true);
			}
			else
			{
				pasek.Wartosc = -1.0;
				stan.Text = "Nie udało się pobrać aktualizacji: " + blad + ".";
			}
		}

		private void Przyciski(bool gotowe)
		{
			teraz.Enabled = gotowe;
			poZamknieciu.Enabled = gotowe;
		}

		private void Instaluj(bool teraz)
		{
			// When the installer is already waiting it is not started again, only told whether to
			// restart AutoCAD; the dialog closes and the chosen follow-up runs.
			string blad = Aktualizacja.Instaluj(teraz);
			if (blad != null)
			{
				stan.Text = "Nie udało się uruchomić instalatora: " + blad + ".";
				return;
			}
			Close();
			if (teraz)
			{
				Aktualizacja.ZamknijAutocada();
			}
			else
			{
				// MdiActiveDocument is null when no drawing is open, and the ?. then skips the
				// command-line note.
				Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\nNORREMEX: wersja " + nowa + " zostanie zainstalowana po zamknięciu AutoCAD-a.");
			}
		}

		// polska liczba do komunikatu (0,0 MB) – jedno miejsce po przecinku.
		private static readonly CultureInfo Pl = new CultureInfo("pl-PL");

		/// <summary>
		/// Converts bytes to mebibytes with one decimal in Polish format, e.g. 1572864 gives „1,5”.
		/// </summary>
		private static string Mb(long b)
		{
			return ((double)b / 1048576.0).ToString("0.0", Pl);
		}
	}
}
