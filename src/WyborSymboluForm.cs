using System.Windows.Forms;

namespace NORREMEX.UI
{
	/// <summary>
	/// Wybór symbolu punktu w trzech zakładkach: Ogólne, Baza BDOT i Baza GESUT – lista i kafelki
	/// z miniaturami symboli; podpowiedź o prawym przycisku myszy pod zakładkami.
	/// </summary>
	internal sealed class WyborSymboluForm : NuiForm
	{
		private const string Title = "NORREMEX – Wybierz symbol";
		private const int W = 480;
		private const int H = 620;
		private const int KafelekW = 96;
		private const int KafelekH = 122;
		private const int MiniaturaH = 72;
		private const string Podpowiedz = "Kliknij prawym przyciskiem myszy na symbol BDOT lub GESUT, aby wyświetlić jego opis.";
		private static readonly string[] NazwyZakladek = { "Ogólne", "Baza BDOT", "Baza GESUT" };
		/// <summary>
		/// First symbol code of each tab, so the tile in row w of tab z draws code Kody0[z] + w;
		/// for example, row 5 on the BDOT tab is 2005.
		/// </summary>
		private static readonly int[] Kody0 = { 1000, 2000, 3000 };

		private readonly DListView[] listy = new DListView[3];
		private readonly DKafelki[] kafelki = new DKafelki[3];

		public WyborSymboluForm() : base("Form5", Title, W, H, true, 12)
		{
			var pasekZakladek = Zakladki("TabStrip1", 12, 10, 456, 30, NazwyZakladek);
			pasekZakladek.Kolumny = 3;
			pasekZakladek.Zmiana += nr => Nui.Fire(Name, "TabStrip1", "OnChanged", true, nr);

			for (var z = 0; z < 3; z++)
			{
				// The controls added after this call belong to tab z; Zakladka(-1) after the loop
				// ends the tab assignment.
				Zakladka(z);
				var kod0 = Kody0[z];
				// Ramka, lista i kafelki zakładki – nazwy z numerem zakładki (FrameLista1–3, ListView1–3, Kafelki1–3).
				var fLista = Frame("FrameLista" + (z + 1), 12, 48, 456, 480, NazwyZakladek[z], false);
				fLista.Linia = true;
				var lv = Add<DListView>(new DListView { MultiSelect = false, HideSelection = false },
					"ListView" + (z + 1), 24, 78, 432, 438);
				lv.Columns.Add("Symbol", 330);
				// Reading Handle creates the list's window while it is hidden, before the tiles
				// use it as their source.
				_ = lv.Handle; // wymusza utworzenie uchwytu listy
				Widocznosc(lv, false);
				listy[z] = lv;

				// Kafelki z miniaturami symboli zakładki.
				var kaf = Add<DKafelki>(new DKafelki
				{
					Lista = lv,
					KafelekW = KafelekW,
					KafelekH = KafelekH,
					MiniaturaH = MiniaturaH,
					Miniatura = (g, r, wiersz, kolor) => MiniaturaSymbolu.RysujWybor(g, r, kod0 + wiersz, kolor)
				}, "Kafelki" + (z + 1), 24, 78, 432, 438);
				kafelki[z] = kaf;
				// Copied to a local so the right-click handler does not capture the loop's lv.
				var nazwaLv = lv.Name;
				// Double-clicking a tile confirms through the OK button, so it respects that
				// button's Enabled state.
				kaf.Dwuklik += w => PerformOk();
				// Prawy klik na symbolu BDOT lub GESUT – zdarzenie OnRightClick listy.
				if (z > 0) kaf.PrawyKlik += w => Nui.Fire(Name, nazwaLv, "OnRightClick", true, w, 0);
			}

			Zakladka(-1);
			// Podpowiedź o prawym przycisku myszy – pod zakładkami.
			var lPodp = Add<DLabel>(new DLabel { Zawijaj = true, AutoSize = false },
				"LabelPodpowiedz", 12, 536, 456, 32, Podpowiedz);
			lPodp.ForeColor = Theme.TextDim;
			var brDziennik = Btn("TextButton2", 12, 576, 200, 32, "Otwórz dziennik ustaw", "Otwórz Dziennik Ustaw (PDF) z opisem symboli");
			brDziennik.Znak = "\uE8A5";
			var brOk = Btn("TextButton1", 220, 576, 248, 32, "OK", "Wybierz zaznaczony symbol", true);
			// Makes the OK button the confirm button for this window.
			Zatwierdz = brOk;
			foreach (var c in new Control[] { brOk, brDziennik })
			{
				Click(c);
			}

			// Zmiana rozmiaru okna.
			Stretch(new Control[] { Find("FrameLista1"), Find("FrameLista2"), Find("FrameLista3"), kafelki[0], kafelki[1], kafelki[2] },
				new Control[] { lPodp, brOk, brDziennik });
		}

		private void PerformOk()
		{
			var b = (Button)Find("TextButton1");
			if (b.Enabled) b.PerformClick();
		}

		// Przy każdym pokazaniu okna listy są czyszczone, a kafelki odświeżane.
		protected override void PrzyPokazaniu()
		{
			// The lists are emptied on every show and refilled from outside, so any earlier
			// selection does not carry over.
			for (var i = 0; i < listy.Length; i++)
			{
				listy[i].Items.Clear();
				kafelki[i].Odswiez();
			}
		}

		private void Click(Control c)
		{
			c.Click += (_, _) =>
			{
				if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked");
			};
		}
	}
}
