/*
 * Settings dialog for making labels readable. Three radios choose how leader lines are used, a
 * checkbox enables a gap value, and another checkbox widens the obstacles to the whole drawing.
 * The nested Stan object holds the radios, the mode description and the gap controls, so its
 * handlers keep the description and the gap input's enabled state in step with the choices. Button
 * clicks, including „Wskaż z mapy”, are only reported by control name through Nui.Fire, and the
 * dialog reads no values itself.
 */
using System;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	// Uczytelnia napisy: ustawienie odnośników przesunętych napisów, odstęp między nimi i tryb pracy.
	internal sealed class UczytelnijForm : NuiForm
	{
		/// <summary>
		/// Shared by the radio and checkbox handlers; its fields are filled in the constructor
		/// before any handler is attached.
		/// </summary>
		private sealed class Stan
		{
			public RadioButton[] opcje;

			public DLabel opis;

			public DInput odstep;

			public DCheck zOdstepem;

			internal void Odswiez()
			{
				// opcje[i] matches Tryby[i], so the checked radio picks its own description; with
				// no radio checked the text is left as it was.
				for (int i = 0; i < opcje.Length; i++)
				{
					if (opcje[i].Checked)
					{
						opis.Text = Tryby[i].Item2;
					}
				}
				odstep.Enabled = zOdstepem.Checked;
			}

			internal void PrzyZmianieOpcji(object s, EventArgs e)
			{
				Odswiez();
			}

			internal void PrzyZmianieOdstepu(object s, EventArgs e)
			{
				Odswiez();
			}
		}

		private const string Title = "NORREMEX – Uczytelnij napisy";

		private const int W = 520;

		private const int H = 490;

		private const string OdstepDomyslny = "0.1";

		private const string Uwagi = "Miejsce wstawienia napisu musi odpowiadać współrzędnym jego punktu – aby uniknąć błędów najlepiej skorzystać z funkcji importu. Funkcji można używać wielokrotnie: przy ponownym użyciu zapamiętuje pierwotne ułożenie napisów i rozpoczyna pracę od poczatku.";

		private const string PodpowiedzWyboru = "Okno może pozostać otwarte. Aby zaznaczyć wiele obiektów naraz, użyj opcji AutoCAD „Wybierz podobne”, a potem użyj przycisku „Wskaż z mapy”.";

		private static readonly (string, string)[] Tryby = new(string, string)[3]
		{
			("Bez odnośników", "Napis jest tylko lekko przesuwany obok swojego punktu – bez odnośników."),
			("Odnośnik, gdy brak miejsca", "Najpierw próba przesunięcia; gdy brakuje miejsca, napis dostaje odnośnik."),
			("Odnośnik dla każdego", "Każdy nachodzący napis jest odsuwany i dostaje odnośnik.")
		};

		public UczytelnijForm()
			: base("Form21", Title, W, H, false, 12)
		{
			Stan stan = new Stan();
			DCard kartaUwag = Frame("FrameUwagi", 12, 10, 496, 104, "Zanim zaczniesz");
			kartaUwag.Znak = "\uE946";
			kartaUwag.Linia = true;
			DLabel etykietaUwag = Add(new DLabel
			{
				Zawijaj = true,
				AutoSize = false
			}, "LabelUwagi", 24, 40, 472, 64, Uwagi);
			etykietaUwag.ForeColor = Theme.Text;
			DCard kartaZakresu = Frame("FrameZakres", 12, 122, 496, 106, "Zakres pracy");
			kartaZakresu.Znak = "\uE707";
			kartaZakresu.Linia = true;
			DInput wskazane = Add(new DInput
			{
				ReadOnly = true
			}, "TextBox1", 24, 152, 330, 28, "wskaż punkty i napisy..");
			DButton wskaz = Btn("TextButton1", 358, 152, 138, 28, "Wskaż z mapy", "Zaznacz na rysunku punkty i napisy do uczytelnienia");
			wskaz.Znak = "\uE707";
			Wiersz(wskazane, wskaz);
			Add(new DLabel
			{
				Zawijaj = true,
				AutoSize = false
			}, "LabelPodpowiedz", 24, 186, 472, 32, PodpowiedzWyboru).ForeColor = Theme.TextDim;
			DCard kartaNapisow = Frame("FrameNapisy", 12, 236, 496, 92, "Ustawienia uczytelniania");
			kartaNapisow.Znak = "\uE8D2";
			kartaNapisow.Linia = true;
			// Column edges of the three radios: radio i spans krawedzie[i] to krawedzie[i + 1], e.g. the
			// first is 160 - 24 = 136 wide.
			int[] krawedzie = { 24, 160, 334, 496 };
			stan.opcje = new RadioButton[Tryby.Length];
			for (int i = 0; i < Tryby.Length; i++)
			{
				// The middle mode, „Odnośnik, gdy brak miejsca”, is the starting choice.
				stan.opcje[i] = Add(new DRadio
				{
					First = (i == 0),
					Last = (i == Tryby.Length - 1),
					Checked = (i == 1)
				}, "OptionButton" + (i + 1), krawedzie[i], 266, krawedzie[i + 1] - krawedzie[i], 28, Tryby[i].Item1);
			}
			stan.opis = Add(new DLabel
			{
				Zawijaj = true,
				AutoSize = false
			}, "LabelOpisTrybu", 24, 300, 472, 20, "");
			stan.opis.ForeColor = Theme.TextDim;
			DCard kartaOgolna = Frame("FrameOgolne", 12, 336, 496, 98, "Ustawienia ogólne");
			kartaOgolna.Znak = "\uE713";
			kartaOgolna.Linia = true;
			stan.zOdstepem = Add(new DCheck(), "CheckBox15", 24, 366, 220, 26, "Dodaj odstęp między napisami");
			stan.odstep = Add(new DInput
			{
				Jednostka = "m",
				Liczby = DInput.TrybLiczb.Dodatnie
			}, "TextBox2", 248, 366, 100, 26, OdstepDomyslny);
			Tips.SetToolTip(stan.odstep, "Odstęp między obrysami napisów [jednostki rysunku]");
			DCheck wszystkieKolizje = Add(new DCheck(), "CheckBox16", 24, 398, 472, 26, "Uwzględniaj wszystkie elementy na rysunku jako kolizję");
			Tips.SetToolTip(wszystkieKolizje, "Przeszkodami są wszystkie obiekty rysunku, nie tylko wybrane punkty i napisy");
			// „Anuluj” is registered as the cancel button, while „Wykonaj” is reported only
			// through its click handler.
			Button anuluj = Btn("TextButton3", 300, 446, 100, 32, "Anuluj");
			Button wykonaj = Btn("TextButton2", 408, 446, 100, 32, "Wykonaj", "Uczytelnij wybrane napisy z ustawieniami powyżej", primary: true);
			Anuluj = anuluj;
			// Zapamietuj gets the six setting controls before the change handlers are attached and
			// before Odswiez runs, so whatever state they hold at this point is what the first
			// Odswiez shows.
			Zapamietuj(stan.opcje[0], stan.opcje[1], stan.opcje[2], stan.zOdstepem, stan.odstep, wszystkieKolizje);
			foreach (RadioButton radioButton in stan.opcje)
			{
				radioButton.CheckedChanged += stan.PrzyZmianieOpcji;
			}
			stan.zOdstepem.CheckedChanged += stan.PrzyZmianieOdstepu;
			// Without this first call the description would stay empty and the gap input would
			// ignore the checkbox until the user changes something.
			stan.Odswiez();
			Stretch();
			foreach (Control c in new Control[] { wskaz, wykonaj, anuluj })
			{
				Click(c);
			}
		}

		/// <summary>
		/// A click on a disabled control is ignored; otherwise the form name and control name go to
		/// Nui.Fire.
		/// </summary>
		private void Click(Control c)
		{
			c.Click += delegate
			{
				if (c.Enabled)
				{
					Nui.Fire(Name, c.Name, "OnClicked", true);
				}
			};
		}
	}
}
