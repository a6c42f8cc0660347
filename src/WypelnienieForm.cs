/*
 * Dialog for filling an outline: a searchable list of fill kinds shown as picture tiles, an
 * options card whose contents depend on the chosen kind, and a preview. Some controls are hidden
 * and act only through their change events. Text put into lRodzaje loads a new palette, text put
 * into wybrany selects a kind by code, and the zPalety checkbox hides the kind card. User choices
 * leave through Nui.Fire, and every change of kind or direction runs UkladOpcji so only the
 * options that kind uses are shown.
 */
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
		/// Y positions of the rows in the options card; each hideable band runs from one row's Y to
		/// the next, e.g. pasB covers 390 to 424.
		/// </summary>
		private const int YRodzaj = 318;

		private const int YA = 356;

		private const int YB = 390;

		private const int YC = 424;

		private const int YD = 452;

		private const int YKoniec = 486;

		private readonly DRadio obWzdluz;

		private readonly DRadio obLinia;

		private readonly DButton brPoprzedni;

		private readonly DButton brNastepny;

		private readonly DButton brObroc;

		private readonly Control lSkarpaPodp;

		private readonly Control grupuj;

		private readonly Control lPodp;

		private readonly Control lOpis;

		private readonly DCard kOpcje;

		private readonly DCard kRodzaj;

		private readonly Pas pasB;

		private readonly Pas pasC;

		private readonly Pas pasD;

		private readonly Pas pasRodzaj;

		private readonly DPodgladWypelnienia podglad;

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
			// Blank search text keeps every sign; otherwise a sign passes when its name or code
			// contains the text, ignoring case, e.g. „otzk” finds code OTZK.
			string fraza = (szukaj?.Text ?? "").Trim().ToLowerInvariant();
			widoczne = wszystkie.FindAll((ZnakUmowny z) => fraza.Length == 0 || z.Nazwa.ToLowerInvariant().Contains(fraza) || z.Kod.ToLowerInvariant().Contains(fraza));
			// The flag stops the SelectedIndexChanged handler from treating this rebuild and
			// reselection as a user choice.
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
			// List rows are in the same order as widoczne, so this index is also the row to
			// select; when the chosen code is filtered out, nothing is selected but wybrany keeps
			// its code.
			int i = widoczne.FindIndex((ZnakUmowny z) => z.Kod == wybrany.Text);
			if (i >= 0)
			{
				lista.Items[i].Selected = true;
				lista.Items[i].Focused = true;
			}
			zmianaZKodu = false;
			// The tiles draw from widoczne through Miniatura, so they must be refreshed after it
			// changes.
			kafelki.Odswiez();
		}

		// Wszystkie znaki wczytanej palety i te, które przeszły filtr wyszukiwania.
		private List<ZnakUmowny> wszystkie = new List<ZnakUmowny>();

		private List<ZnakUmowny> widoczne = new List<ZnakUmowny>();

		public WypelnienieForm()
			: base("Form25", Title, W, H)
		{
			Frame("FrameObszar", 12, 10, 380, 72, "Obszar");
			DInput obszar = Add(new DInput
			{
				ReadOnly = true
			}, "TextBox1", 24, 40, 228, 28, BrakObszaru);
			DButton wskaz = Btn("TextButton1", 256, 40, 124, 28, "Wskaż z mapy", "Wskaż na rysunku zamkniętą polilinię – obrys wypełnienia");
			wskaz.Znak = "\uE707";
			Wiersz(obszar, wskaz);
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
			// Forces the list's handle to be created even though the list stays hidden behind the
			// tiles.
			_ = lista.Handle;
			Widocznosc(lista, on: false);
			// The tiles cover the same rectangle as the hidden list and are linked to it through
			// Lista.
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
					// Guards against tile indexes outside the current filtered list.
					if (w >= 0 && w < widoczne.Count)
					{
						ZnakiUmowne.Rysuj(g, r, widoczne[w], kolor);
					}
				}
			}, "KafelkiRodzajow", 24, 152, 356, 154);
			// Hidden box holding the chosen sign code; Zapamietuj receives it and Wybrany looks it
			// up.
			wybrany = Add(new DInput
			{
				ReadOnly = true
			}, "TextBox2", 24, 152, 40, 26);
			Widocznosc(wybrany, on: false);
			DLabel lRodzaje = Add(new DLabel(), "LabelRodzaje", 24, 152, 40, 20);
			Widocznosc(lRodzaje, on: false);
			kOpcje = Frame("FrameOpcje", 12, 326, 380, 160, "Kierunek stopni");
			obWzdluz = Add(new DRadio
			{
				Checked = true,
				First = true,
				Grupa = "kierunek"
			}, "OptionButton4", 24, YA, 178, 28, "Wzdłuż boku");
			obLinia = Add(new DRadio
			{
				Last = true,
				Grupa = "kierunek"
			}, "OptionButton5", 202, YA, 178, 28, "Linia kierunku");
			lOpis = Add(new DLabel
			{
				AutoSize = false
			}, "LabelOpis", 24, YA, 356, 22, OpisKreskowania);
			lOpis.ForeColor = Theme.TextDim;
			lSkarpaPodp = Add(new DLabel
			{
				AutoSize = false
			}, "LabelSkarpaPodp", 24, YA, 356, 22, PodpSkarpa);
			lSkarpaPodp.ForeColor = Theme.TextDim;
			brPoprzedni = Btn("TextButton2", 24, YB, 114, 28, "Poprzedni bok", "Kreski wzdłuż poprzedniego boku obrysu");
			brNastepny = Btn("TextButton3", 142, YB, 114, 28, "Następny bok", "Kreski wzdłuż następnego boku obrysu");
			brObroc = Btn("TextButton4", 260, YB, 120, 28, "Obróć o 90°", "Kreski prostopadle do obecnego kierunku");
			brPoprzedni.Znak = ((char)ZnPoprzedni).ToString();
			brNastepny.Znak = ((char)ZnNastepny).ToString();
			brObroc.Znak = ((char)ZnObrot).ToString();
			lPodp = Add(new DLabel
			{
				AutoSize = false
			}, "LabelPodp", 24, YC, 356, 22, PodpBok);
			lPodp.ForeColor = Theme.TextDim;
			grupuj = Add(new DCheck
			{
				Checked = true
			}, "CheckBox1", 24, YD, 356, 22, "Grupuj kreski");
			Tips.SetToolTip(grupuj, "Włączone – całe wypełnienie zaznacza jedno kliknięcie; wyłączone – kreski jako osobne linie");
			// These bands of the options card are shown or hidden by UkladOpcji through PokazPas.
			pasB = UkrywanyPas(YB, YC, kOpcje);
			pasC = UkrywanyPas(YC, YD, kOpcje);
			pasD = UkrywanyPas(YD, 482, kOpcje);
			Frame("FramePodglad", 400, 10, 268, 476, "Podgląd");
			podglad = Add(new DPodgladWypelnienia(), "Podglad", 412, 40, 244, 434, "T Wskaż obszar na rysunku");
			// A click on a side sends the side index, and a drawn line sends its string, as an
			// extra event argument.
			podglad.KlikBoku += i => Nui.Fire(Name, "Podglad", "OnClicked", true, i);
			podglad.NarysowanaLinia += s => Nui.Fire(Name, "Podglad", "OnDraw", true, s);
			Button anuluj = Btn("TextButton6", 460, 498, 100, 32, "Anuluj");
			Button wypelnij = Btn("TextButton7", 568, 498, 100, 32, "Wypełnij", "Wypełnij wskazany obszar", primary: true);
			Zatwierdz = wypelnij;
			Anuluj = anuluj;
			DCheck zPalety = Add(new DCheck(), "CheckBox2", 24, 120, 20, 20, "rodzaj z palety");
			Widocznosc(zPalety, on: false);
			pasRodzaj = UkrywanyPas(90, YRodzaj, kRodzaj);
			// Ticking the hidden palette checkbox hides the kind card together with its band from
			// y 90 to 318.
			zPalety.CheckedChanged += delegate
			{
				Widocznosc(kRodzaj, !zPalety.Checked);
				PokazPas(pasRodzaj, !zPalety.Checked);
			};
			Zapamietuj(wybrany, obWzdluz, obLinia, grupuj);
			UkladOpcji();
			Stretch();
			foreach (RadioButton c in new RadioButton[] { obWzdluz, obLinia })
			{
				c.CheckedChanged += delegate
				{
					// Only the radio that becomes checked rebuilds the layout, so switching
					// direction runs UkladOpcji once.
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
			lRodzaje.TextChanged += delegate
			{
				WczytajRodzaje(lRodzaje.Text);
				// When the new palette lacks the current code, its first sign becomes the choice;
				// an empty palette leaves the code unchanged.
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
					// The index is -1 when nothing is selected, e.g. between deselecting one row
					// and selecting another; such events and reselecting the current code are
					// ignored.
					int nr = lista.SelectedIndices.Count > 0 ? lista.SelectedIndices[0] : -1;
					if (nr >= 0 && nr < widoczne.Count && widoczne[nr].Kod != wybrany.Text)
					{
						// The flag keeps wybrany's own TextChanged handler from rebuilding the
						// list in the middle of this selection event.
						zmianaZKodu = true;
						wybrany.Text = widoczne[nr].Kod;
						zmianaZKodu = false;
						UkladOpcji();
						Nui.Fire(Name, "ListViewRodzaje", "OnSelChanged", true);
					}
				}
			};
			// Kod wpisany z zewnątrz odświeża zaznaczenie i układ opcji.
			wybrany.TextChanged += delegate
			{
				// Skipped while the form sets the code itself.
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
			// Only replaces wszystkie; widoczne and the list catch up at the next Filtruj.
			wszystkie = ZnakiUmowne.Czytaj(tekst);
		}

		// Układ karty opcji: schody wybierają „Wzdłuż boku”/„Linia kierunku”; skarpa dostaje podpis
		// w tym samym miejscu; inne rodzaje – sam opis.
		private void UkladOpcji()
		{
			ZnakUmowny znak = Wybrany;
			// A null sign, from an empty palette or an unknown code, counts as neither kind and
			// gets the plain description layout.
			bool schody = znak?.Kategoria == "schody";
			bool skarpa = znak?.Kategoria == "skarpa";
			bool wzdluzBoku = !obLinia.Checked;
			kOpcje.Text = schody ? "Kierunek stopni" : (skarpa ? "Górna krawędź skarpy" : "Opis");
			// Repaints the card so the new title appears.
			kOpcje.Invalidate();
			Widocznosc(lOpis, !schody && !skarpa);
			Widocznosc(lSkarpaPodp, skarpa);
			foreach (Control c in new Control[] { obWzdluz, obLinia, lPodp })
			{
				Widocznosc(c, schody);
			}
			// Example: stairs with „Linia kierunku” hide the side buttons and band B but keep the
			// radios, hint, grouping and bands C and D; a slope shows only its hint, grouping and
			// band D.
			foreach (Control c in new Control[] { brPoprzedni, brNastepny, brObroc })
			{
				Widocznosc(c, schody && wzdluzBoku);
			}
			Widocznosc(grupuj, schody || skarpa);
			lPodp.Text = wzdluzBoku ? PodpBok : PodpLinia;
			PokazPas(pasB, schody && wzdluzBoku);
			PokazPas(pasC, schody);
			PokazPas(pasD, schody || skarpa);
			podglad?.PrzerwijRysowanie();
		}
	}
}
