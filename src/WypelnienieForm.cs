using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	// Wypełnianie wskazanego obszaru: rodzaj wypełnienia z listy lub kafelków, kierunek kresek i podgląd.
	internal sealed class WypelnienieForm : NuiForm
	{
		private const string Title = "NORREMEX – Wypełnij obiekt";

		private const int W = 680;

		private const int H = 542;

		/// <summary>
		/// Placeholder of the area field until an area is picked.
		/// </summary>
		private const string BrakObszaru = "wskaż obszar..";

		// Znaki Segoe: poprzedni/następny bok, obrót i szukaj – DButton.Znak / DInput.Znak.
		private const int ZnPoprzedni = 59243;

		private const int ZnNastepny = 59244;

		private const int ZnObrot = 59309;

		private const int ZnSzukaj = 59169;

		private const string OpisKreskowania = "Kreskowanie dopasowuje się do zmian obrysu.";

		private const string PodpBok = "Bok wybierzesz przyciskami albo kliknięciem na podglądzie.";

		private const string PodpLinia = "Klikaj punkty linii na podglądzie, prawy przycisk – koniec.";

		private const string PodpSkarpa = "Kliknij na podglądzie boki górnej krawędzi (grzbietu).";

		/// <summary>
		/// Y positions of the option rows; the hidable bands below use the same edges.
		/// </summary>
		private const int YRodzaj = 318;

		private const int YA = 356;

		private const int YB = 390;

		private const int YC = 424;

		private const int YD = 452;

		private const int YKoniec = 486;

		private readonly DRadio ob4;

		private readonly DRadio ob5;

		private readonly Control tb2;

		private readonly Control tb3;

		private readonly Control tb4;

		private readonly Control lSkarpaPodp;

		private readonly Control ch1;

		private readonly Control lPodp;

		private readonly Control lOpis;

		private readonly DCard kOpcje;

		private readonly DCard kRodzaj;

		private readonly Pas pasB;

		private readonly Pas pasC;

		private readonly Pas pasD;

		private readonly Pas pasRodzaj;

		private readonly DPodgladWypelnienia pg;

		private readonly DInput szukaj;

		private readonly DInput wybrany;

		private readonly DListView lista;

		private readonly DKafelki kafelki;

		// Wskazany rodzaj (wspólny dla kafelków i listy).
		private ZnakUmowny Wybrany => wszystkie.Find((ZnakUmowny z) => z.Kod == wybrany?.Text);

		// ustawiane na czas programowej zmiany zaznaczenia listy i kodu.
		private bool zmianaZKodu;

		private void Filtruj()
		{
			string text = (szukaj?.Text ?? "").Trim().ToLowerInvariant();
			// An empty search shows everything; otherwise case-insensitive match on name or code.
			widoczne = wszystkie.FindAll((ZnakUmowny z) => text.Length == 0 || z.Nazwa.ToLowerInvariant().Contains(text) || z.Kod.ToLowerInvariant().Contains(text));
			zmianaZKodu = true;
			lista.BeginUpdate();
			lista.Items.Clear();
			foreach (ZnakUmowny item in widoczne)
			{
				lista.Items.Add(new ListViewItem(item.Nazwa)
				{
					ToolTipText = item.Kod
				});
			}
			lista.EndUpdate();
			// Reselects the current code only when it passed the filter; otherwise the list stays
			// unselected.
			int i = widoczne.FindIndex((ZnakUmowny z) => z.Kod == wybrany.Text);
			if (i >= 0)
			{
				lista.Items[i].Selected = true;
				lista.Items[i].Focused = true;
			}
			zmianaZKodu = false;
			kafelki.Odswiez();
		}

		// Wszystkie znaki wczytanej palety i te, które przeszły filtr wyszukiwania.
		private List<ZnakUmowny> wszystkie = new List<ZnakUmowny>();

		private List<ZnakUmowny> widoczne = new List<ZnakUmowny>();

		public WypelnienieForm()
			: base("Form25", "NORREMEX – Wypełnij obiekt", 680, 542)
		{
			DCard dCard = Frame("FrameObszar", 12, 10, 380, 72, "Obszar");
			DInput dInput = Add(new DInput
			{
				ReadOnly = true
			}, "TextBox1", 24, 40, 228, 28, "wskaż obszar..");
			Button button = Btn("TextButton1", 256, 40, 124, 28, "Wskaż z mapy", "Wskaż na rysunku zamkniętą polilinię – obrys wypełnienia");
			((DButton)button).Znak = "\uE707";
			Wiersz(dInput, button);
			kRodzaj = Frame("FrameRodzaj", 12, 90, 380, 228, "Rodzaj wypełnienia");
			szukaj = Add(new DInput
			{
				Znak = ((char)ZnSzukaj).ToString(),
				Kasowanie = true
			}, "TextBox3", 24, 120, 356, 26);
			Tips.SetToolTip(szukaj, "Szukaj wypełnienia po nazwie lub kodzie (np. trawnik, OTZK)");
			lista = Add(new DListView
			{
				MultiSelect = false,
				HideSelection = false
			}, "ListViewRodzaje", 24, 152, 356, 154);
			lista.Columns.Add("Rodzaj", 300);
			// Creates the list's handle before it is hidden, so the tiles bound to it can use it.
			_ = lista.Handle;
			Widocznosc(lista, on: false);
			kafelki = Add(new DKafelki
			{
				Lista = lista,
				KafelekW = 60,
				KafelekH = 64,
				MiniaturaH = 42,
				Rozciagaj = true,
				MalyPodpis = true,
				Wciecie = 3,
				Miniatura = delegate(Graphics g, Rectangle r, int w, Color kolor)
				{
					// Tile index is checked against the filtered list, which can shrink between
					// redraws.
					if (w >= 0 && w < widoczne.Count)
					{
						ZnakiUmowne.Rysuj(g, r, widoczne[w], kolor);
					}
				}
			}, "KafelkiRodzajow", 24, 152, 356, 154);
			// Hidden holder of the chosen code; remembered between runs and can be set from
			// outside.
			wybrany = Add(new DInput
			{
				ReadOnly = true
			}, "TextBox2", 24, 152, 40, 26);
			Widocznosc(wybrany, on: false);
			// Hidden label whose text carries the palette; changing it reloads the kinds.
			DLabel lr = Add(new DLabel(), "LabelRodzaje", 24, 152, 40, 20);
			Widocznosc(lr, on: false);
			kOpcje = Frame("FrameOpcje", 12, 326, 380, 160, "Kierunek stopni");
			ob4 = Add(new DRadio
			{
				Checked = true,
				First = true,
				Grupa = "kierunek"
			}, "OptionButton4", 24, 356, 178, 28, "Wzdłuż boku");
			ob5 = Add(new DRadio
			{
				Last = true,
				Grupa = "kierunek"
			}, "OptionButton5", 202, 356, 178, 28, "Linia kierunku");
			lOpis = Add(new DLabel
			{
				AutoSize = false
			}, "LabelOpis", 24, 356, 356, 22, "Kreskowanie dopasowuje się do zmian obrysu.");
			lOpis.ForeColor = Theme.TextDim;
			lSkarpaPodp = Add(new DLabel
			{
				AutoSize = false
			}, "LabelSkarpaPodp", 24, 356, 356, 22, "Kliknij na podglądzie boki górnej krawędzi (grzbietu).");
			lSkarpaPodp.ForeColor = Theme.TextDim;
			tb2 = Btn("TextButton2", 24, 390, 114, 28, "Poprzedni bok", "Kreski wzdłuż poprzedniego boku obrysu");
			tb3 = Btn("TextButton3", 142, 390, 114, 28, "Następny bok", "Kreski wzdłuż następnego boku obrysu");
			tb4 = Btn("TextButton4", 260, 390, 120, 28, "Obróć o 90°", "Kreski prostopadle do obecnego kierunku");
			((DButton)tb2).Znak = ((char)ZnPoprzedni).ToString();
			((DButton)tb3).Znak = ((char)ZnNastepny).ToString();
			((DButton)tb4).Znak = ((char)ZnObrot).ToString();
			lPodp = Add(new DLabel
			{
				AutoSize = false
			}, "LabelPodp", 24, 424, 356, 22, "Bok wybierzesz przyciskami albo kliknięciem na podglądzie.");
			lPodp.ForeColor = Theme.TextDim;
			ch1 = Add(new DCheck
			{
				Checked = true
			}, "CheckBox1", 24, 452, 356, 22, "Grupuj kreski");
			Tips.SetToolTip(ch1, "Włączone – całe wypełnienie zaznacza jedno kliknięcie; wyłączone – kreski jako osobne linie");
			// Bands that collapse inside the options card when their rows are hidden.
			pasB = UkrywanyPas(390, 424, kOpcje);
			pasC = UkrywanyPas(424, 452, kOpcje);
			pasD = UkrywanyPas(452, 482, kOpcje);
			Frame("FramePodglad", 400, 10, 268, 476, "Podgląd");
			pg = Add(new DPodgladWypelnienia(), "Podglad", 412, 40, 244, 434, "T Wskaż obszar na rysunku");
			pg.KlikBoku += i => Nui.Fire(Name, "Podglad", "OnClicked", true, i);
			pg.NarysowanaLinia += s => Nui.Fire(Name, "Podglad", "OnDraw", true, s);
			Button button2 = Btn("TextButton6", 460, 498, 100, 32, "Anuluj");
			Button button3 = Btn("TextButton7", 568, 498, 100, 32, "Wypełnij", "Wypełnij wskazany obszar", primary: true);
			Zatwierdz = button3;
			Anuluj = button2;
			DCheck dCheck = Add(new DCheck(), "CheckBox2", 24, 120, 20, 20, "rodzaj z palety");
			Widocznosc(dCheck, on: false);
			// When the hidden "kind from palette" box is ticked, the whole kind card and its band
			// are hidden.
			pasRodzaj = UkrywanyPas(90, 318, kRodzaj);
			dCheck.CheckedChanged += delegate
			{
				Widocznosc(kRodzaj, !dCheck.Checked);
				PokazPas(pasRodzaj, !dCheck.Checked);
			};
			// Remembering the code field lets the last kind come back; its change event runs once
			// the palette loads.
			Zapamietuj(wybrany, ob4, ob5, ch1);
			UkladOpcji();
			Stretch();
			RadioButton[] array = new RadioButton[2] { ob4, ob5 };
			foreach (RadioButton rb in array)
			{
				RadioButton c = rb;
				c.CheckedChanged += delegate
				{
					// Only the radio that becomes checked relays the layout, so a switch does it
					// once.
					if (c.Checked)
					{
						UkladOpcji();
					}
				};
				c.Click += delegate
				{
					Nui.Fire(Name, c.Name, "OnClicked", true);
				};
			}
			// Nowa paleta rodzajów: wczytanie, pierwszy kod, gdy wskazanego brak, lista i układ opcji.
			lr.TextChanged += delegate
			{
				WczytajRodzaje(lr.Text);
				// An unknown or empty remembered code falls back to the palette's first kind.
				if (Wybrany == null && wszystkie.Count > 0)
				{
					wybrany.Text = wszystkie[0].Kod;
				}
				Filtruj();
				UkladOpcji();
			};
			// Wyszukiwarka po nazwie i kodzie.
			szukaj.TextChanged += delegate
			{
				Filtruj();
			};
			// Wybór wiersza wskazuje rodzaj i zgłasza zmianę.
			lista.SelectedIndexChanged += delegate
			{
				if (!zmianaZKodu)
				{
					int num = (lista.SelectedIndices.Count > 0) ? lista.SelectedIndices[0] : (-1);
					// Reselecting the already chosen kind raises no event.
					if (num >= 0 && num < widoczne.Count && widoczne[num].Kod != wybrany.Text)
					{
						// Raised around the write so the code field's own handler does not
						// refilter the list being clicked.
						zmianaZKodu = true;
						wybrany.Text = widoczne[num].Kod;
						zmianaZKodu = false;
						UkladOpcji();
						Nui.Fire(Name, "ListViewRodzaje", "OnSelChanged", true);
					}
				}
			};
			// Kod wpisany z zewnątrz odświeża zaznaczenie i układ opcji.
			wybrany.TextChanged += delegate
			{
				if (!zmianaZKodu)
				{
					Filtruj();
					UkladOpcji();
				}
			};
			ZglaszajKlikniecia();
		}

		// Znaki palety z tekstu etykiety.
		private void WczytajRodzaje(string tekst)
		{
			wszystkie = ZnakiUmowne.Czytaj(tekst);
		}

		// Układ karty opcji: schody wybierają „Wzdłuż boku”/„Linia kierunku”; skarpa dostaje podpis
		// w tym samym miejscu; inne rodzaje – sam opis.
		private void UkladOpcji()
		{
			ZnakUmowny znakUmowny = Wybrany;
			// Only kinds of category "schody" use the direction options; "skarpa" gets its hint
			// and grouping only.
			bool dwa = znakUmowny?.Kategoria == "schody";
			bool skarpa = znakUmowny?.Kategoria == "skarpa";
			bool wzdluzBoku = !ob5.Checked;
			kOpcje.Text = (dwa ? "Kierunek stopni" : (skarpa ? "Górna krawędź skarpy" : "Opis"));
			kOpcje.Invalidate();
			Widocznosc(lOpis, !dwa && !skarpa);
			Widocznosc(lSkarpaPodp, skarpa);
			Control[] array = new Control[3] { ob4, ob5, lPodp };
			foreach (Control c in array)
			{
				Widocznosc(c, dwa);
			}
			Control[] array2 = new Control[3] { tb2, tb3, tb4 };
			foreach (Control c2 in array2)
			{
				Widocznosc(c2, dwa && wzdluzBoku);
			}
			Widocznosc(ch1, dwa || skarpa);
			lPodp.Text = (wzdluzBoku ? "Bok wybierzesz przyciskami albo kliknięciem na podglądzie." : "Klikaj punkty linii na podglądzie, prawy przycisk – koniec.");
			PokazPas(pasB, dwa && wzdluzBoku);
			PokazPas(pasC, dwa);
			PokazPas(pasD, dwa || skarpa);
			// Any layout change stops a line being drawn on the preview.
			pg?.PrzerwijRysowanie();
		}
	}
}
