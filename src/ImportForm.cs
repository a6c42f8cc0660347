/*
 * Builds the point-import window and forwards every user action to Nui.Fire as the form name, a
 * control name and an event name, so the form itself never imports anything. The point list and
 * the file drop zone occupy the same rectangle, and UzgodnijZawartosc shows exactly one of them
 * based on the item count, rewriting the caption under them. The description checkboxes, text
 * height, precision and colour feed UstawPodglad, which redraws a sample point label on every
 * change. A new symbol arrives through PoZmianieObrazka, which stores its code for the symbol
 * button's drawing and for the preview.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	/// <summary>
	/// Import punktów (Form4): lista punktów do importu ze strefą upuszczania pliku, ustawienia opisu
	/// (numer/rzędna/kod), warstwa, kolor, wysokość tekstu, dokładność, symbol, podgląd pikiety
	/// i przycisk "Importuj punkty".
	/// </summary>
	internal sealed class ImportForm : NuiForm
	{
		private const string Title = "NORREMEX – Import punktów";
		private const int W = 760;
		private const int H = 626;
		/// <summary>
		/// Index into Dokladnosci, not a digit count; index 3 selects "0.000", and because each
		/// index equals its number of decimal places, the preview also reads it as 3 decimals.
		/// </summary>
		private const int DokladnoscDomyslna = 3;
		private const int ZnWysTekstu = 0xE8E9;
		private const string ZnDokladnosc = "#.#";
		private const string PrzykladNazwa = "Numer";
		private const string PrzykladH = "123.456";
		private const string PrzykladKod = "Kod";
		/// <summary>
		/// UstawPodglad uses the selected index directly as the decimal count, so entries must stay
		/// ordered from 0 to 3 places.
		/// </summary>
		private static readonly string[] Dokladnosci = { "0", "0.0", "0.00", "0.000" };

		private readonly DLabel lSymbol;
		private readonly DPodgladPikiety podglad;
		private readonly DListView lv;
		private readonly DStrefaPliku strefa;
		private readonly Label lZaznaczone;
		private readonly DChip chNazwa;
		private readonly DChip chH;
		private readonly DChip chKod;
		private readonly DInput wysokosc;
		private readonly DCombo dokladnosc;
		private readonly ColorCombo kolor;
		/// <summary>
		/// Stays null until the end of the constructor, so PoZmianieObrazka calls it with ?. and
		/// skips the refresh if it runs earlier.
		/// </summary>
		private Action? odswiezPodglad;
		/// <summary>
		/// The symbol button's drawing lambda reads this field at paint time, so PoZmianieObrazka
		/// only needs to set it and invalidate the button.
		/// </summary>
		private int kodSymbolu = 1000;

		public ImportForm() : base("Form4", Title, W, H, true, 12)
		{
			var wiekszy = new Font("Segoe MDL2 Assets", 11f);

			// --- Punkty do importu (lista wybieralna + przyciski akcji) --------------------------
			var fPunkty = Frame("FramePunkty", 12, 10, 736, 300, "Punkty do importu");
			var brPlik = Btn("GraphicButton1", 24, 40, 30, 28, "\uED25", "Wczytaj punkty z pliku", false);
			var brSerwer = Btn("GraphicButton5", 58, 40, 30, 28, "\uE753", "Wczytaj punkty z serwera", false);
			var brZaznacz = Btn("GraphicButton2", 100, 40, 30, 28, "", "Zaznacz / odznacz wszystkie punkty", false);
			var brUsun = Btn("GraphicButton3", 134, 40, 30, 28, "", "Usuń zaznaczone punkty z listy", false);
			var brCzysc = Btn("GraphicButton4", 168, 40, 30, 28, "", "Wyczyść listę", false);
			brZaznacz.Ikona = Ikony.ZaznaczWszystkie;
			brUsun.Ikona = Ikony.UsunZaznaczone;
			brCzysc.Ikona = Ikony.WyczyscListe;
			// Same bounds as strefa below; UzgodnijZawartosc keeps only one of the two visible.
			lv = Add<DListView>(new DListView
			{
				KolumnaWyboru = true,
				MalowanieWyboru = true,
				KolumnaRosnaca = 1,
				FullRowSelect = true,
				MultiSelect = true,
				HideSelection = false
			}, "ListView1", 24, 76, 712, 200);
			strefa = Add<DStrefaPliku>(new DStrefaPliku
			{
				Opis = "albo wczytaj go przyciskiem folderu powyżej – lub kliknij tutaj"
			}, "StrefaPliku", 24, 76, 712, 200, "Przeciągnij tutaj plik z punktami");
			lZaznaczone = Lbl("LabelZaznaczone", 24, 282, 712, 18, "");

			// --- Ustawienia opisu ----------------------------------------------------------------
			var fUst = Frame("FrameUstawienia", 12, 318, 440, 230, "Ustawienia opisu");
			Lbl("LabelWstaw", 24, 348, 416, 16, "Co wstawić przy punkcie:");
			chNazwa = Add<DChip>(new DChip { Checked = true }, "CheckBox1", 24, 366, 100, 30, PrzykladNazwa);
			chH = Add<DChip>(new DChip(), "CheckBox2", 132, 366, 200, 30, "Współrzędna Z (rzędna)");
			chKod = Add<DChip>(new DChip(), "CheckBox3", 340, 366, 100, 30, PrzykladKod);
			Add<DSeparator>(new DSeparator(), "SeparatorUstawienia", 24, 400, 416, 12);
			Lbl("LabelWarstwa", 24, 414, 172, 16, "Importuj na warstwę");
			Lbl("LabelKolor", 200, 414, 120, 16, "Kolor");
			var warstwa = Add<DInput>(new DInput(), "TextBox2", 24, 432, 172, 26, "!import");
			kolor = Add<ColorCombo>(new ColorCombo(), "ImageCombo1", 200, 432, 120, 26);
			Lbl("LabelWysTekstu", 24, 464, 172, 16, "Wysokość tekstu");
			Lbl("LabelDokladnosc", 200, 464, 120, 16, "Dokładność");
			wysokosc = Add<DInput>(new DInput
			{
				Znak = ((char)ZnWysTekstu).ToString(),
				KolorZnaku = Theme.KolorUstawien,
				Liczby = DInput.TrybLiczb.Dodatnie
			}, "TextBox1", 24, 482, 172, 26, "0.3");
			dokladnosc = Add<DCombo>(new DCombo
			{
				Znak = ZnDokladnosc,
				ZnakTekst = true,
				KolorZnaku = Theme.KolorUstawien
			}, "ComboBox1", 200, 482, 120, 26);
			Tips.SetToolTip(wysokosc, "Wysokość tekstu opisu punktu na rysunku");
			Tips.SetToolTip(dokladnosc, "Dokładność – liczba miejsc po przecinku");
			dokladnosc.Items.AddRange(Dokladnosci);
			dokladnosc.SelectedIndex = DokladnoscDomyslna;
			var ch3D = Add<DCheck>(new DCheck { Checked = true }, "CheckBox4", 24, 516, 296, 22,
				"Importuj obiekty 3D (punkt z rzędną Z)");
			// --- Symbol (przycisk‑podgląd + nazwa) ------------------------------------------------
			Lbl("LabelSymbolTytul", 328, 414, 112, 16, "Symbol");
			var brSym = Btn("GraphicButton6", 328, 432, 112, 52, "", "Zmień symbol wstawiany w punktach", false);
			// Captures the field rather than its current value, so each repaint draws whatever
			// kodSymbolu holds at that moment.
			brSym.Rysunek = (g, r, kolor) => MiniaturaSymbolu.RysujWybor(g, r, kodSymbolu, kolor);
			lSymbol = Lbl("LabelSymbol", 328, 488, 112, 34, "Brak", false);
			lSymbol.Zawijaj = true;
			lSymbol.TextAlign = ContentAlignment.TopCenter;

			// --- Podgląd pikiety -----------------------------------------------------------------
			var fPodglad = Frame("FramePodglad", 460, 318, 288, 230, "Podgląd pikiety");
			podglad = Add<DPodgladPikiety>(new DPodgladPikiety(), "PodgladPikiety", 472, 348, 264, 188);
			Tips.SetToolTip(podglad, "Pikieta po imporcie (przykładowe dane): punkt, symbol i opisy w prawdziwej skali");

			// --- Przycisk główny i stopka --------------------------------------------------------
			var brImportuj = Btn("TextButton2", 12, 558, 736, 36, "Importuj punkty", null, true);

			var mala = new Font(FontName, 8f);
			var lVer = Lbl("Label15", 12, 604, 200, 16, "ver.");
			lVer.Cursor = Cursors.Hand;
			var lLata = Lbl("LabelLata", 300, 604, 160, 16, "© 2023–2026");
			lLata.TextAlign = ContentAlignment.MiddleCenter;
			var lZrobione = Lbl("Label5", 540, 604, 208, 16, "made by Paweł Garrivan");
			lZrobione.TextAlign = ContentAlignment.MiddleRight;
			lVer.Font = lLata.Font = lZrobione.Font = mala;
			Tips.SetToolTip(lVer, "Okna NORREMEX – wersja z " + Nui.Kompilacja);

			foreach (var b in new[] { brPlik, brSerwer, brZaznacz, brUsun, brCzysc })
			{
				b.Font = wiekszy;
			}

			PrzyLewej(brPlik, brSerwer, brZaznacz, brUsun, brCzysc);
			Zapamietuj(warstwa, kolor, wysokosc, dokladnosc, chNazwa, chH, chKod, ch3D);
			var pasek = PasekAktualizacji(lVer, lLata, lZrobione);
			Stretch(new Control[] { fPunkty, lv, strefa },
				new Control[] { lZaznaczone, fUst, fPodglad, brImportuj, lVer, lLata, lZrobione, pasek });

			// Podgląd pikiety na żywo – z przykładowymi danymi.
			chNazwa.CheckedChanged += (_, _) => UstawPodglad();
			chH.CheckedChanged += (_, _) => UstawPodglad();
			chKod.CheckedChanged += (_, _) => UstawPodglad();
			wysokosc.TextChanged += (_, _) => UstawPodglad();
			dokladnosc.SelectedIndexChanged += (_, _) => UstawPodglad();
			kolor.AciZmieniony += (_, _) => UstawPodglad();
			kolor.SelectedIndexChanged += (_, _) => UstawPodglad();
			// Assigned after the handlers are attached and before the first refresh, making later
			// PoZmianieObrazka calls redraw the preview.
			odswiezPodglad = UstawPodglad;
			// Draws the preview once from the default settings, since no change event has fired
			// yet.
			UstawPodglad();

			// Zawartość listy: stan listy, podpisy i układ (w tym przełączenie ze strefy na listę).
			lv.ZmianaDanych += UzgodnijZawartosc;
			// Sets the caption and picks list or drop zone for the starting content; ZmianaDanych
			// repeats this whenever the list data changes.
			UzgodnijZawartosc();

			// Upuszczanie pliku z punktami na listę lub strefę; nazwa pliku trafia do zdarzenia OnDropFiles.
			foreach (var c in new Control[] { lv, strefa })
			{
				c.AllowDrop = true;
				c.DragEnter += StrefaWlaczPrzeciaganie;
				// Re-evaluates on every mouse move so the cursor shows Copy only while an existing
				// file is dragged.
				c.DragOver += (_, e) => e.Effect = PlikZPrzeciagania(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
				// Clears the highlight and restores the caption that StrefaWlaczPrzeciaganie
				// replaced with the drop hint.
				c.DragLeave += (_, _) => { strefa.Aktywna = false; UzgodnijZawartosc(); };
				c.DragDrop += StrefaUpuszczone;
			}

			// Kliknięcie w pustą strefę działa jak przycisk "Wczytaj punkty".
			strefa.Click += (_, _) => Nui.Fire(Name, "GraphicButton1", "OnClicked");

			Click(brPlik);
			Click(brZaznacz);
			Click(brUsun);
			Click(brCzysc);
			Click(brSerwer);
			Click(brSym);
			Click(brImportuj);
			Click(lVer);
			warstwa.PoleFokus += (_, _) => Nui.Fire(Name, "TextBox2", "OnSetFocus", false);
			warstwa.PoleBezFokusu += (_, _) => Nui.Fire(Name, "TextBox2", "OnKillFocus", false);
			// Kliknięcie nagłówka kolumny listy.
			lv.ColumnClick += (_, e) => Nui.Fire(Name, "ListView1", "OnColumnClick", true, e.Column);
		}

		/// <summary>
		/// Handles only the symbol button; Obrazy.Kod turns the picture number into a symbol code,
		/// which both the button drawing and the preview then use.
		/// </summary>
		internal override void PoZmianieObrazka(Control c, int numer)
		{
			// Przycisk‑podgląd symbolu: kod i nazwa wybranego symbolu.
			if (c.Name != "GraphicButton6")
			{
				return;
			}
			var kod = Obrazy.Kod(numer);
			kodSymbolu = kod;
			c.Invalidate();
			// Nazwa symbolu pod przyciskiem; kod symbolu w podglądzie pikiety.
			lSymbol.Text = Obrazy.Nazwa(kod);
			podglad.Symbol = kod;
			odswiezPodglad?.Invoke();
		}

		/// <summary>Podgląd pikiety aktualizowany na bieżąco – z przykładowymi danymi.</summary>
		private void UstawPodglad()
		{
			podglad.Nazwa = PrzykladNazwa;
			podglad.H = PrzykladH;
			podglad.Kod = PrzykladKod;
			podglad.PokazNazwe = chNazwa.Checked;
			podglad.PokazH = chH.Checked;
			podglad.PokazKod = chKod.Checked;
			// Accepts a comma or a dot, so "0,3" parses as 0.3 under the invariant culture;
			// unparsable text leaves wys at 0 because TryParse sets its out value to 0 on failure.
			double.TryParse(wysokosc.Text.Replace(',', '.'),
				NumberStyles.Float, CultureInfo.InvariantCulture, out var wys);
			podglad.WysTekstu = wys;
			// SelectedIndex is -1 when nothing is chosen, which Math.Max turns into 0 decimals.
			podglad.Dokladnosc = Math.Max(0, dokladnosc.SelectedIndex);
			podglad.Kolor = ColorCombo.Rgb(kolor.Aci);
			podglad.Invalidate();
		}

		/// <summary>Podpis pod listą i przełączanie między listą a strefą upuszczania pliku.</summary>
		private void UzgodnijZawartosc()
		{
			var ile = lv.Items.Count;
			// With 5 items and 2 checked, the caption reads "Zaznaczone do importu: 2 z 5".
			lZaznaczone.Text = ile == 0
				? "Brak punktów na liście"
				: "Zaznaczone do importu: " + lv.LiczbaZaznaczonych() + " z " + ile;
			// Changes visibility only when it disagrees with the item count; for example, 3 items
			// with the list hidden shows the list and hides the zone.
			if (ile > 0 != lv.Visible || ile == 0 != strefa.Visible)
			{
				Widocznosc(lv, ile > 0);
				Widocznosc(strefa, ile == 0);
			}
		}

		private void StrefaWlaczPrzeciaganie(object? sender, DragEventArgs e)
		{
			// Same test as DragOver; only an acceptable file lights up the zone and replaces the
			// caption with the drop hint.
			e.Effect = PlikZPrzeciagania(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
			if (e.Effect == DragDropEffects.Copy)
			{
				lZaznaczone.Text = "Upuść plik, aby wczytać punkty";
				strefa.Aktywna = true;
			}
		}

		private void StrefaUpuszczone(object? sender, DragEventArgs e)
		{
			// Resets the highlight and caption before checking the file, so they are restored even
			// when the drop is rejected.
			strefa.Aktywna = false;
			UzgodnijZawartosc();
			var plik = PlikZPrzeciagania(e);
			if (plik != null)
			{
				Nui.Fire(Name, "ListView1", "OnDropFiles", true, plik);
			}
		}

		private void Click(Control c)
		{
			c.Click += (_, _) =>
			{
				// Disabled controls raise nothing, even though WinForms may still deliver Click
				// for custom-painted controls.
				if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked");
			};
		}

		/// <summary>Ścieżka pierwszego przeciąganego pliku, jeśli istnieje; w przeciwnym razie null.</summary>
		internal static string? PlikZPrzeciagania(DragEventArgs e)
		{
			// Uses only the first dropped path and requires File.Exists, so a folder or a missing
			// file yields null and the drop is ignored.
			if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return null;
			var sciezki = e.Data.GetData(DataFormats.FileDrop) as string[];
			return sciezki != null && sciezki.Length > 0 && File.Exists(sciezki[0])
				? sciezki[0] : null;
		}
	}
}
