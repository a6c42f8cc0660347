/*
 * Builds a docked tool palette for the AutoCAD editor. A strip of six tabs holds cards of tool
 * buttons, checkboxes and inputs, with a general-settings card (text height, precision, tolerance)
 * and a footer shown outside the tabs. Cards are stacked top to bottom by Karta, which advances a
 * shared y cursor. Buttons whose tools read the general settings get small marks and a tooltip
 * suffix through ZnacznikiUst and Uzywa. The first tab shows a searchable catalogue of map
 * symbols. Symbol data arrives as text in a hidden label, is parsed into znaki, and is filtered by
 * category or search into widoczne, which feeds both a hidden ListView and a tile view drawn over
 * it.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;

namespace NORREMEX.UI
{
    using static Theme;

    /// <summary>Pasek narzędzi – zakładki z kartami narzędzi i wykazem znaków umownych.</summary>
    internal sealed class PasekNarzedziForm : NuiForm
    {
        const string Title = "NORREMEX – Narzędzia";
        /// <summary>
        /// Panel width and height in pixels, and the width reserved for each tab's icon glyph. The
        /// footer is placed from H, 24 pixels above the bottom edge.
        /// </summary>
        const int W = 344, H = 991, SzerZakladkiIkony = 25;

        const string AdresKodowDxf = "https://help.autodesk.com/view/OARX/2025/ENU/?guid=GUID-7D07C886-FD1D-4A0C-A7AB-B4D21F18E484";
        const string TipWysokosc = "Wysokość tekstu", TipDokladnosc = "Dokładność – liczba miejsc po przecinku", TipTolerancja = "Tolerancja błędu [m]";

        // znaki na przyciskach (Segoe MDL2 Assets)
        const int ZnRysuj = 0xE70F, ZnPobierz = 0xE895, ZnLinia = 0xE8AD, ZnPunkt = 0xE81D, ZnKatProsty = 0xE7A8;
        /// <summary>
        /// More glyph code points for the icons on buttons and inputs. Each is cast to char and
        /// turned into a one-character string where it is used.
        /// </summary>
        const int ZnDokument = 0xE8A5, ZnSiatka = 0xE8A9, ZnRozbij = 0xE945, ZnMapa = 0xE826, ZnObrot = 0xE7AD;
        const int ZnLinie = 0xE7BC, ZnMiotla = 0xEA99, ZnLacze = 0xE71B, ZnPlus = 0xE710, ZnWiele = 0xE8B3;
        const int ZnZeruj = 0xE72C, ZnWskaz = 0xE8B0, ZnKalkulator = 0xE8EF, ZnZamien = 0xE8AB, ZnWykres = 0xE9D9;
        const int ZnFlaga = 0xE7C1, ZnPinezka = 0xE7B7, ZnTekst = 0xE8D2, ZnKropka = 0xE7C8, ZnWyslij = 0xE898;
        const int ZnKreskowanie = 0xE9D2, ZnNozyczki = 0xE8C6, ZnWysTekstu = 0xE8E9, ZnPlusMinus = 0xE94D;
        const int ZnKod = 0xE943, ZnInfo = 0xE946, ZnZarowka = 0xE82F, ZnPedzel = 0xE771;
        /// <summary>
        /// The precision mark is literal text, not a glyph code point, so it is passed as a string
        /// and drawn as text (see ListaZnak and ZnacznikiUst).
        /// </summary>
        const string ZnDokladnosc = "#.#";
        const int ZnSzukaj = 0xE721;

        // siatka rozmieszczenia: dwie kolumny (X1/X2, szer. W2), trzy kolumny (K1/K2/K3, szer. W3), pełna szerokość WP
        const int X1 = 24, X2 = 174, W2 = 146;
        /// <summary>
        /// The three columns start at 24, 124 and 224 and are 96 wide, leaving 4-pixel gaps, so the
        /// last one ends at 320. The two-column grid (24 and 174, width 146) ends at the same edge.
        /// </summary>
        const int K1 = 24, K2 = 124, K3 = 224, W3 = 96;
        /// <summary>
        /// WP equals 320 minus 24, the full inner width of a card. HK is the height of a tile and
        /// RK the step between tile rows (74 plus a 4-pixel gap). Gora is the top of the first card
        /// on every tab. Odstep is the vertical gap Karta leaves between cards.
        /// </summary>
        const int WP = 296, HK = 74, RK = 78, Gora = 143, Odstep = 8;

        /// <summary>
        /// Fixed identifier passed to the base form together with the title and size.
        /// </summary>
        static readonly Guid PaletteGuid = new Guid("8E4B2D19-7C3A-4F65-B0E2-5A9D71C4E3F8");

        /// <summary>
        /// One radio button per entry of KategorieZnakow, at the same index. FiltrujZnaki maps the
        /// checked index to that entry's status key.
        /// </summary>
        readonly DRadio[] kategorie = new DRadio[4];   // BDOT500 · GESUT · EGiB · Inne
        /// <summary>
        /// znaki holds every parsed symbol. widoczne holds the filtered subset, and its index
        /// always equals the row index in listaZnakow, which the selection handler and the tile
        /// thumbnails rely on.
        /// </summary>
        List<ZnakUmowny> znaki = new List<ZnakUmowny>(), widoczne = new List<ZnakUmowny>();
        DInput szukaj, wybranyZnak;
        Label nazwaZnaku;

        /// <summary>
        /// Tab captions and their icon glyphs are parallel arrays, matched by index.
        /// </summary>
        static readonly string[]  NazwyZakladek = { "Rysuj i wstaw", "Obliczenia i modyfikacja", "Niweleta", "Pomiary", "GML", "Dev" };
        static readonly int[] IkonyZakladek = { 0xE70F, 0xE8D2, 0xE9D2, 0xECC6, 0xE909, 0xE943 };
        /// <summary>
        /// The index of a precision entry equals the number of decimal places, so index 3 (the
        /// default in the constructor) means three places. The units order matches the two unit
        /// radio buttons.
        /// </summary>
        static readonly string[] Dokladnosci = { "0", "0.0", "0.00", "0.000" }, Jednostki = { "%", "‰" };
        static readonly string[] PunktZWysokoscia = { "początek linii", "koniec linii" };

        /// <summary>kategorie znaków umownych: nazwa przycisku · klucz kategorii (BDOT500/GESUT/EGiB/INNE)</summary>
        static readonly (string opis, string status)[] KategorieZnakow = { ("BDOT500", "BDOT500"), ("GESUT", "GESUT"), ("EGiB", "EGiB"), ("Inne", "INNE") };
        static readonly string[] WarstwyZnaku = { "bieżąca", "według kodu znaku" };
        DListView listaZnakow;
        DKafelki kafelkiZnakow;

        /// <summary>
        /// Flags can be combined, for example Ust.Wys | Ust.Dok | Ust.Tol for the 3D-polyline
        /// height card.
        /// </summary>
        [Flags]
        enum Ust
        {
            Brak = 0,
            Wys = 1,
            Dok = 2,
            Tol = 4,
        }

        /// <summary>
        /// Rebuilds the visible symbol list and keeps the current selection when possible. A
        /// non-empty search string overrides the category: it matches the name or code
        /// case-insensitively across all symbols. For example, typing "otzl" finds a symbol whose
        /// code is OTZL in any category. With an empty search, only symbols of the checked category
        /// remain.
        /// </summary>
        void FiltrujZnaki()
        {
            // The handlers that call this can fire while the constructor is still building
            // controls, before the list exists.
            if (listaZnakow == null) return;
            string kat = null;
            // Radio buttons are exclusive, so at most one is checked. If none is, kat stays null.
            for (int i = 0; i < kategorie.Length; i++)
                if (kategorie[i] != null && kategorie[i].Checked) kat = KategorieZnakow[i].status;
            string s = (szukaj?.Text ?? "").Trim().ToLowerInvariant();
            widoczne = znaki.FindAll(z => s.Length > 0 ? z.Nazwa.ToLowerInvariant().Contains(s) || z.Kod.ToLowerInvariant().Contains(s) : z.Kategoria == kat);
            // The previous code is read before the list is cleared, so the same symbol can be
            // selected again by code after refiltering.
            string byl = wybranyZnak?.Text;
            // BeginUpdate and EndUpdate batch the item changes into one repaint.
            listaZnakow.BeginUpdate();
            listaZnakow.Items.Clear();
            foreach (var z in widoczne)
                listaZnakow.Items.Add(new ListViewItem(z.Nazwa) { ToolTipText = z.Kod });
            listaZnakow.EndUpdate();
            int wybrany = widoczne.FindIndex(z => z.Kod == byl);
            // If the previous symbol was filtered out, fall back to the first visible one. An
            // empty result leaves wybrany at -1 and clears the code and the name.
            if (wybrany < 0 && widoczne.Count > 0) wybrany = 0;
            // Selecting the item raises SelectedIndexChanged, which already updates the code and
            // the name. The next two lines also cover the empty case, where no event fires.
            if (wybrany >= 0) { listaZnakow.Items[wybrany].Selected = true; listaZnakow.Items[wybrany].Focused = true; }
            if (wybranyZnak != null) wybranyZnak.Text = wybrany >= 0 ? widoczne[wybrany].Kod : "";
            PokazNazweZnaku(wybrany);
            // The tile view draws from widoczne, so it has to be refreshed after every refilter.
            kafelkiZnakow?.Odswiez();
        }

        /// <summary>
        /// Shows the symbol at row i as "name  (code)", for example "Trawnik  (XYZ)". An index of
        /// -1 or any index out of range blanks the label.
        /// </summary>
        void PokazNazweZnaku(int i)
        {
            if (nazwaZnaku != null)
                nazwaZnaku.Text = (i >= 0 && i < widoczne.Count) ? widoczne[i].Nazwa + "  (" + widoczne[i].Kod + ")" : "";
        }

        /// <summary>
        /// The constructor builds every control in one pass: tabs, the general-settings card, the
        /// six tab pages, then the footer. After that it wires remembered values and settings
        /// marks. Each Zakladka(i) call comes just before the controls of tab index i (0-based,
        /// matching NazwyZakladek). The -1 call surrounds the settings card and the footer.
        /// </summary>
        public PasekNarzedziForm() : base("Form3", Title, PaletteGuid, W, H, 12)
        {
            // Turns the glyph code points into one-character strings so they can be drawn as tab
            // icons.
            DTabStrip tab = Zakladki("TabStrip1", 12, 10, 320, 30, NazwyZakladek);
            tab.Ikony = Array.ConvertAll(IkonyZakladek, z => ((char)z).ToString());
            tab.SzerIkony = SzerZakladkiIkony;
            Zakladka(-1);
            // The settings card starts at 49 and is 86 high. Karta adds the 8-pixel gap, so the
            // cursor ends at 143, which is exactly Gora, where every tab's first card begins.
            int y = 49;

            // --- ustawienia ogólne ---
            int ust = Karta("FrameUstawienia", ref y, 86, "Ustawienia ogólne");
            Lbl("LabelWysTekstu", 24, ust + 30, W3, 16, TipWysokosc, bold: true);
            Lbl("LabelDokladnosc", K2, ust + 30, W3, 16, "Dokładność", bold: true);
            Lbl("LabelTolerancja", K3, ust + 30, W3, 16, "Tolerancja błędu", bold: true);
            // Text height field (default 0.3) and tolerance field (default 0.01 m) accept only
            // positive numbers, as set in PoleZnak. The precision list starts at index 3.
            PoleZnak("TextBox1", 24, ust + 48, W3, "0.3", ZnWysTekstu, TipWysokosc);
            ListaZnak("ComboBox3", K2, ust + 48, W3, Dokladnosci, 3, TipDokladnosc);
            PoleZnak("TextBox6", K3, ust + 48, W3, "0.01", ZnPlusMinus, TipTolerancja, jednostka: "m");
            Zakladka(0);

            // --- zakładka 1: Rysuj i wstaw ---
            y = Gora;
            // Cards on this tab stack from Gora: the symbol card takes 143 to 627, and y moves on
            // to 635 for the tools card.
            int rys = Karta("FrameSymbole", ref y, 484, "Rysuj symbol");
            for (int i = 0; i < KategorieZnakow.Length; i++)
            {
                // Category buttons sit side by side at x = 24, 98, 172 and 246, each HK wide,
                // together filling WP. BDOT500 (index 0) starts checked. First and Last mark the
                // ends of the group.
                kategorie[i] = Add(new DRadio { Checked = i == 0, First = i == 0, Last = i == KategorieZnakow.Length - 1, Grupa = "znakiKat" },
                    "OptionButton" + (40 + i), 24 + i * HK, rys + 30, HK, 28, KategorieZnakow[i].opis);
            }
            szukaj = Add(new DInput { Znak = ((char)ZnSzukaj).ToString(), Kasowanie = true }, "TextBox41", 24, rys + 64, WP, 26);
            Tips.SetToolTip(szukaj, "Szukaj znaku po nazwie lub kodzie (np. OTZL) – we wszystkich zakładkach");
            // Each keystroke refilters the list.
            szukaj.TextChanged += delegate { FiltrujZnaki(); };
            // Single selection keeps the selected index well defined. HideSelection false keeps
            // the selected row marked when the list loses focus.
            listaZnakow = Add(new DListView { MultiSelect = false, HideSelection = false }, "ListViewZnaki", 24, rys + 96, WP, 276);
            listaZnakow.Columns.Add("Znak", 280);
            // Reading Handle forces the native ListView to be created now, before it is hidden and
            // handed to the tile view.
            _ = listaZnakow.Handle;
            Widocznosc(listaZnakow, false);
            // The tile view occupies the same rectangle as the hidden list and uses it as its data
            // source. The thumbnail callback checks the row against widoczne because the list can
            // be refiltered at any time.
            kafelkiZnakow = Add(new DKafelki { Lista = listaZnakow, KafelekW = 48, KafelekH = 64, MiniaturaH = 42, Rozciagaj = true, MalyPodpis = true, Wciecie = 3,
                Miniatura = (g, r, wiersz, kolor) => { if (wiersz >= 0 && wiersz < widoczne.Count) ZnakiUmowne.Rysuj(g, r, widoczne[wiersz], kolor); } },
                "KafelkiZnakow", 24, rys + 96, WP, 276);
            listaZnakow.SelectedIndexChanged += delegate
            {
                // If nothing is selected, i is -1. The stored code is then kept, but the name
                // label is cleared.
                int i = listaZnakow.SelectedIndices.Count > 0 ? listaZnakow.SelectedIndices[0] : -1;
                if (i >= 0 && i < widoczne.Count) wybranyZnak.Text = widoczne[i].Kod;
                PokazNazweZnaku(i);
            };
            nazwaZnaku = Lbl("LabelNazwaZnaku", 24, rys + 374, WP, 22, "", bold: true);
            // The code input and the data label are hidden and share one spot behind the tiles.
            // They carry values rather than show them.
            wybranyZnak = Add(new DInput { ReadOnly = true }, "TextBox40", 24, rys + 126, 40, 26);   // ukryte – kod bieżącego znaku
            Widocznosc(wybranyZnak, false);
            DLabel daneZnakow = Add(new DLabel(), "LabelZnaki", 24, rys + 126, 40, 20);
            Widocznosc(daneZnakow, false);
            Lbl("LabelWarstwaZnaku", 24, rys + 402, 70, 26, "Warstwa", bold: false);
            DCombo warstwa = Add(new DCombo(), "ComboBox40", 98, rys + 402, 222, 26);
            warstwa.Items.AddRange(WarstwyZnaku);
            // The default is the current layer (index 0 of WarstwyZnaku).
            warstwa.SelectedIndex = 0;
            Tips.SetToolTip(warstwa, "Warstwa rysowanych znaków: bieżąca (wypełnienie obszaru – warstwa obrysu) albo o nazwie kodu znaku");
            Plaski("TextButton107", 24, rys + 436, W2, "Wypełnij obiekt", ZnPedzel, "Wypełnij obszar znakiem BDOT500: zakrzewienie, trawnik, schody, skarpa");
            var rysuj = Plaski("TextButton4", X2, rys + 436, W2, "Rysuj", ZnRysuj, "Rysuj wybrany znak (albo dwuklik na kafelku)", glowny: true);
            // Each change of the hidden label's text re-parses the whole symbol set and refilters,
            // keeping the selection by code.
            daneZnakow.TextChanged += delegate { znaki = ZnakiUmowne.Czytaj(daneZnakow.Text); FiltrujZnaki(); };
            // CheckedChanged fires both for the button being unchecked and for the one being
            // checked. Filtering only on the checked one runs it once per switch.
            foreach (DRadio r in kategorie) r.CheckedChanged += (s, e) => { if (((RadioButton)s).Checked) FiltrujZnaki(); };
            // Clicking a category clears the search text. That raises TextChanged, so the list
            // refilters by category, because a non-empty search would otherwise hide the category
            // choice.
            foreach (DRadio r in kategorie) r.Click += delegate { if (szukaj.Text.Length > 0) szukaj.Text = ""; };
            // A double-click on a tile acts like pressing the Draw button, but only while that
            // button is enabled.
            kafelkiZnakow.Dwuklik += w => { if (rysuj.Enabled) { TrwajacaFunkcja.Start(rysuj); Nui.Fire(Name, rysuj.Name, "OnClicked"); } };

            int narz = Karta("FrameNarzedziaR", ref y, 192, "Narzędzia");
            // The tools card sits under the symbol card: its top is 635 and y moves to 835.
            var ortogonalna = Kafel("TextButton8", 24, narz + 30, W3, "Metoda ortogonalna", ZnKatProsty);
            ortogonalna.RysunekZnaku = (g, r, c) => Ikony.Ortogonalna(g, r, c);
            Kafel("TextButton39", K2, narz + 30, W3, "Rozbij z wymiarami", ZnRozbij, "Rozbij bloki z zachowaniem wymiarów")
                .RysunekZnaku = (g, r, c) => Ikony.RozbijZWymiarami(g, r, c);
            Kafel("TextButton33", K3, narz + 30, W3, "Linia tnąca", ZnNozyczki);
            var wierzcholki = Kafel("TextButton24", 24, narz + 30 + RK, W3, "Punkty w wierzchołki", ZnKropka);
            // The hidden checkbox holds the "duplicate points" state. The tile shows it as an
            // inline option through Opcja, so the checkbox itself is never shown.
            DCheck powielaj = Add(new DCheck(), "CheckBox11", 28, narz + 30 + RK + 4, 20, 20, "powielaj punkty");
            Widocznosc(powielaj, false);
            wierzcholki.Opcja = powielaj;
            wierzcholki.OpcjaTekst = "powielaj";
            wierzcholki.OpcjaSrodek = true;
            Tips.SetToolTip(wierzcholki, "Wstaw punkty w wierzchołki. „powielaj punkty” – powielaj punkty na wspólnych wierzchołkach");

            int dok = Karta("FrameDokumentacja", ref y, 114, "Dokumentacja");
            Kafel("TextButton2", 24, dok + 30, W3, "Karta studni", ZnDokument, "Stwórz kartę studni");
            Kafel("TextButton38", K2, dok + 30, W3, "Szkice", ZnMapa, "Stwórz szkice + szkic przeglądowy")
                .RysunekZnaku = (g, r, c) => Ikony.Szkice(g, r, c);
            Kafel("TextButton3", K3, dok + 30, W3, "Podział sekcyjny", ZnSiatka, "Wstaw podział sekcyjny");
            Zakladka(1);

            // --- zakładka 2: Obliczenia i modyfikacja ---
            y = Gora;
            // Ust.Dok makes the card show the precision mark and list it in its tooltip.
            int obl = Karta("FrameObliczenia", ref y, 158, "Obliczenia na tekstach", Ust.Dok, "Dla dwóch tekstów, Tekst i wartość – dokładność wyniku");
            DRadio[] dzialania = new[] { Add(new DRadio { Checked = true, First = true }, "OptionButton1", 24, obl + 30, HK, 28, "+"), Add(new DRadio(), "OptionButton2", 98, obl + 30, HK, 28, "−"), Add(new DRadio(), "OptionButton3", 172, obl + 30, HK, 28, "×"), Add(new DRadio { Last = true }, "OptionButton4", 246, obl + 30, HK, 28, "÷") };
            // Index of the checked operation in the order +, −, ×, ÷. If none is checked,
            // FindIndex returns -1, which is clamped to 0 (addition).
            int RadioDzialania() => Math.Max(0, Array.FindIndex(dzialania, d => d.Checked));
            Lbl("LabelWartosc", 24, obl + 64, W2, 16, "Wartość", bold: true);
            Add(new DCheck(), "CheckBox10", X2, obl + 62, W2, 20, "dodaj przedrostek");
            // The value field accepts signed numbers and starts at 0.
            Add(new DInput { Liczby = DInput.TrybLiczb.ZeZnakiem }, "TextBox5", 24, obl + 82, W2, 26, "0");
            Add(new DInput(), "TextBox4", X2, obl + 82, W2, 26);
            var dwaTeksty = Plaski("TextButton19", 24, obl + 116, W2, "Dla dwóch tekstów", ZnKalkulator, "Wykonaj działanie na wartościach dwóch tekstów");
            var tekstIWartosc = Plaski("TextButton20", X2, obl + 116, W2, "Tekst i wartość", ZnKalkulator, "Wykonaj działanie na wartości tekstu i wartości z pola");
            dwaTeksty.RysunekZnaku = (g, r, c) => Ikony.DwaTeksty(g, r, c, RadioDzialania());
            tekstIWartosc.RysunekZnaku = (g, r, c) => Ikony.TekstIWartosc(g, r, c, RadioDzialania());
            // Both calculator buttons draw the selected operation in their icons, so they are
            // repainted whenever the operation changes.
            EventHandler odswiezKalkulator = delegate { dwaTeksty.Invalidate(); tekstIWartosc.Invalidate(); };
            foreach (var d in dzialania) d.CheckedChanged += odswiezKalkulator;

            int mod = Karta("FrameModyfikacja", ref y, 270, "Teksty i linie");
            Kafel("TextButton1", 24, mod + 30, W2, "Obróć tekst do linii", ZnObrot, "Obróć tekst względem linii")
                .RysunekZnaku = (g, r, c) => Ikony.ObrotTekstu(g, r, c);
            Kafel("TextButton29", X2, mod + 30, W2, "Grubości C-GEO", ZnLinie, "Zmień grubości C-GEO");
            Kafel("TextButton35", 24, mod + 30 + RK, W2, "Uczytelnij napisy", ZnMiotla)
                .RysunekZnaku = (g, r, c) => Ikony.Uczytelnij(g, r, c);
            var odnosnik = Kafel("TextButton34", X2, mod + 30 + RK, W2, "Wstaw odnośnik", ZnLacze);
            odnosnik.RysunekZnaku = (g, r, c) => Ikony.Odnosnik(g, r, c);
            // Same pattern as the vertex tile: a hidden checkbox is attached to the reference tile
            // as its inline option.
            DCheck zmianaTekstu = Add(new DCheck(), "CheckBox13", X2 + 4, mod + 30 + RK + 4, 20, 20, "zmień rozmiar tekstu odnośnika");
            Widocznosc(zmianaTekstu, false);
            odnosnik.Opcja = zmianaTekstu;
            odnosnik.OpcjaTekst = "zmień rozmiar tekstu";
            Tips.SetToolTip(odnosnik, "Wstaw odnośnik. „zmień rozmiar tekstu” – wysokość tekstu odnośnika z Ustawień ogólnych");
            var tbOpis = Kafel("TextButton13", 24, mod + 30 + 2 * RK, W2, "Opis wysokości", ZnTekst, "Wstaw opis wysokości punktów");

            // --- zakładka 3: Niweleta ---
            Zakladka(2);
            y = Gora;
            // On this tab the units are chosen with two radio buttons, but the value lives in the
            // hidden ComboBox1, which is the control whose value is remembered.
            int spadek = Karta("FrameSpadek", ref y, 122, "Wstaw spadek", Ust.Wys | Ust.Dok, "Wybierz linię, Wybierz punkty – opis spadku");
            Add(new DCheck { Checked = true }, "CheckBox1", 24, spadek + 30, W2, 22, "wstaw czołówki");
            Add(new DCheck(), "CheckBox2", 24, spadek + 52, W2, 22, "rysuj linię");
            Lista("ComboBox1", X2, spadek + 38, W2, Jednostki, 0);
            ComboBox cbJedn = (ComboBox)Find("ComboBox1");
            Widocznosc(cbJedn, false);
            // procent/promil jako przyciski opcji powiązane z ukrytą listą jednostek
            DRadio[] jedn = new[] { Add(new DRadio { Checked = true, First = true }, "OptionJednostka0", X2, spadek + 38, 73, 28, Jednostki[0]),
                Add(new DRadio { Last = true }, "OptionJednostka1", X2 + 73, spadek + 38, 73, 28, Jednostki[1]) };
            Tips.SetToolTip(jedn[0], "Spadek w procentach");
            Tips.SetToolTip(jedn[1], "Spadek w promilach");
            for (int i = 0; i < jedn.Length; i++)
            {
                // Copies the loop index so each handler keeps its own index.
                int nr = i;
                // The radio updates the hidden list only when they differ, which stops the two
                // handlers from calling each other endlessly.
                jedn[nr].CheckedChanged += (s, e) => { if (jedn[nr].Checked && cbJedn.SelectedIndex != nr) cbJedn.SelectedIndex = nr; };
            }
            // Keeps the radios in step when the list changes from outside, for example when a
            // remembered value is restored. Out-of-range indices are clamped into 0..1, so -1
            // checks the percent button.
            cbJedn.SelectedIndexChanged += delegate
            {
                int nr = Math.Max(0, Math.Min(jedn.Length - 1, cbJedn.SelectedIndex));
                if (!jedn[nr].Checked) jedn[nr].Checked = true;
            };
            var spadekLinia = Plaski("TextButton7", 24, spadek + 80, W2, "Wybierz linię", ZnLinia, "Wstaw spadek – wybierz linię");
            var spadekPunkty = Plaski("TextButton27", X2, spadek + 80, W2, "Wybierz punkty", ZnPunkt, "Wstaw spadek – wybierz dwa punkty");
            spadekLinia.RysunekZnaku = (g, r, c) => Ikony.Linia(g, r, c);
            spadekPunkty.RysunekZnaku = (g, r, c) => Ikony.Punkt(g, r, c);

            int przelicz = Karta("FramePrzelicz", ref y, 170, "Przeliczanie spadku (tylko linie)", Ust.Wys | Ust.Dok, "Przelicz spadek – opisy wysokości");
            Lbl("LabelSpadekProc", 24, przelicz + 30, W3, 16, "Spadek", bold: true);
            Lbl("LabelOffsetZ", K2, przelicz + 30, W3, 16, "Offset osi Z", bold: true);
            Lbl("LabelPunktZ", K3, przelicz + 30, W3, 16, "Znana wysokość", bold: true);
            Add(new DInput { Jednostka = "%", Liczby = DInput.TrybLiczb.ZeZnakiem }, "TextBox2", 24, przelicz + 48, W3, 26, "0.00");   // spadek może być ujemny
            Add(new DInput { Jednostka = "m", Liczby = DInput.TrybLiczb.ZeZnakiem }, "TextBox3", K2, przelicz + 48, W3, 26, "0.000");
            // The known height is taken at the start of the line (index 0) or at its end (index
            // 1).
            Lista("ComboBox4", K3, przelicz + 48, W3, PunktZWysokoscia, 0);
            Add(new DCheck { Checked = true }, "CheckBox6", 24, przelicz + 80, WP, 22, "wstaw opis wysokości punktu początkowego");
            Add(new DCheck { Checked = true }, "CheckBox5", 24, przelicz + 102, WP, 22, "wstaw opis wysokości obliczonego punktu");
            Plaski("TextButton15", 24, przelicz + 128, W2, "Przelicz spadek", ZnZarowka, "Przelicz spadek");
            Plaski("TextButton16", X2, przelicz + 128, W2, "Zamień wierzchołki", ZnZamien, "Zamień wierzchołki");

            int kmp = Karta("FramePunkty", ref y, 114, "Kilometraż");
            var kilometraz = Kafel("TextButton26", 24, kmp + 30, W2, "Kilometraż punktów", ZnFlaga, "Oblicz kilometraż dla punktów względem wybranej linii");
            Kafel("TextButton14", X2, kmp + 30, W2, "Kilometraż dynamiczny", ZnPinezka);

            int rzut = Karta("FrameRzutowanie", ref y, 84, "Rzutowanie prostopadłe");
            Add(new DCheck { Checked = true }, "CheckBox7", 24, rzut + 30, W2, 22, "rysuj linię");
            Add(new DCheck { Checked = true }, "CheckBox12", 24, rzut + 52, W2, 22, "przepisz wysokość");
            Plaski("TextButton17", X2, rzut + 36, W2, "Rzutuj punkty", ZnWskaz, "Wybierz punkty oraz linię do zrzutowania prostopadłego");

            int wys3d = Karta("FrameWysokosc3D", ref y, 84, "Wysokość punktów z 3Dpolyline", Ust.Wys | Ust.Dok | Ust.Tol, "Oblicz wysokość – opis, dokładność i tolerancja położenia na 3Dpolyline");
            Add(new DCheck { Checked = true }, "CheckBox9", 24, wys3d + 30, W2, 22, "zmień wysokość");
            Add(new DCheck { Checked = true }, "CheckBox8", 24, wys3d + 52, W2, 22, "wstaw opis wysokości");
            Tips.SetToolTip(Find("CheckBox9"), "Zmień wysokość punktu na obliczoną");
            Tips.SetToolTip(Find("CheckBox8"), "Wstaw opis wysokości dla punktu");
            Plaski("TextButton18", X2, wys3d + 36, W2, "Oblicz wysokość", ZnZarowka, "Oblicz wysokość dla punktów z 3Dpolyline");

            int prof = Karta("FrameProfil", ref y, 84, "Profil z 3Dpolyline", Ust.Wys, "Rysuj profil – wysokość opisów");
            // The two scale labels and their inputs are 71 wide and share the left half of the
            // card. The inputs accept only positive numbers and default to 1.
            Label lSkalaX = Lbl("LabelSkalaX", 24, prof + 30, 71, 16, "Wsp. X", bold: true), lSkalaY = Lbl("LabelSkalaY", 99, prof + 30, 71, 16, "Wsp. Y", bold: true);
            Tips.SetToolTip(lSkalaX, "Współczynnik osi X (pikietaż)");
            Tips.SetToolTip(lSkalaY, "Współczynnik osi Y (rzędne)");
            Add(new DInput { Liczby = DInput.TrybLiczb.Dodatnie }, "TextBox11", 24, prof + 48, 71, 26, "1");
            Add(new DInput { Liczby = DInput.TrybLiczb.Dodatnie }, "TextBox13", 99, prof + 48, 71, 26, "1");
            Plaski("TextButton25", X2, prof + 45, W2, "Rysuj profil", ZnWykres, "Rysuj profil na podstawie 3Dpolyline");
            Zakladka(3);

            // --- zakładka 4: Pomiary ---
            y = Gora;
            // Sum rows show a running total, and clicking the value inserts it into the drawing.
            // The reset button sits at the right edge of the same row.
            int dl = Karta("FrameDlugosci", ref y, 132, "Sumowanie długości linii", Ust.Wys | Ust.Dok, "Wstawienie sumy na rysunek (klik w wartość)");
            Label sumaDlugosci = Suma("LabelSumaDl", "Label28", dl + 30, "0 m");
            Add(new DCheck { Checked = true }, "CheckBox3", 24, dl + 64, WP, 22, "zmień kolor linii na aktualny");
            Plaski("TextButton10", 24, dl + 90, W2, "Dodaj jedną", ZnPlus, "Dodaj długość jednej linii");
            Plaski("TextButton36", X2, dl + 90, W2, "Dodaj wiele", ZnWiele, "Dodaj długości wielu linii");
            Zeruj("TextButton9", dl + 32);

            int pow = Karta("FramePowierzchni", ref y, 132, "Sumowanie powierzchni", Ust.Wys | Ust.Dok, "Wstawienie sumy na rysunek (klik w wartość)");
            Label sumaPowierzchni = Suma("LabelSumaPow", "Label32", pow + 30, "0 m²");
            Add(new DCheck { Checked = true }, "CheckBox4", 24, pow + 64, WP, 22, "zmień kolor obrysu na aktualny");
            Plaski("TextButton12", 24, pow + 90, W2, "Dodaj jedną", ZnPlus, "Dodaj powierzchnię jednego obiektu");
            Plaski("TextButton37", X2, pow + 90, W2, "Dodaj wiele", ZnWiele, "Dodaj powierzchnie wielu obiektów");
            Zeruj("TextButton11", pow + 32);

            int slup = Karta("FrameSlupy", ref y, 114, "Kontrola słupów w osi");
            Kafel("TextButton30", 24, slup + 30, W3, "Wskaż słupy i osie", ZnWskaz)
                .RysunekZnaku = (g, r, c) => Ikony.SlupyWOsi(g, r, c);

            int odch = Karta("FrameOdchylki", ref y, 138, "Wymiaruj odchyłki");
            Lbl("LabelWarstwaOdchylek", 24, odch + 30, WP, 16, "Warstwa, na której leżą linie do odchyłek", bold: true);
            // The layer list and the pick button share one row. The 262-pixel list and the
            // 30-pixel button at x 290 end at 320.
            var warstwaOdchylek = Add(new DComboWarstw(), "ComboBox2", 24, odch + 48, 262, 26);
            var wskazWarstwe = Btn("GraphicButton1", 290, odch + 48, 30, 26, "", "Wskaż obiekt na rysunku – jego warstwa trafi do listy");
            wskazWarstwe.Ikona = Ikony.WarstwaZObiektu;
            Wiersz(warstwaOdchylek, wskazWarstwe);
            Lbl("LabelProg", 24, odch + 80, W2, 16, "Próg odchyłki", bold: true);
            Add(new DInput { Jednostka = "m", Liczby = DInput.TrybLiczb.Dodatnie }, "TextBox8", 24, odch + 98, W2, 26, "0.015");
            var odchylkiPunkty = Plaski("TextButton6", X2, odch + 95, W2, "Wskaż punkty", ZnPunkt, "Wymiaruj odchyłki – wskaż punkty");
            odchylkiPunkty.RysunekZnaku = (g, r, c) => Ikony.Punkt(g, r, c);
            Zakladka(4);

            // --- zakładka 5: GML ---
            y = Gora;
            int gml = Karta("FrameGml", ref y, 134, "Dane GML");
            // The GML tile is created disabled, and the label below explains that it is not
            // available yet.
            Kafel("TextButton106", 24, gml + 30, W3, "Wczytaj GML", ZnPobierz, "Wczytaj plik GML z ośrodka (EGiB, GESUT, BDOT500) – obiekty z atrybutami na warstwach według klas").Enabled = false;
            Lbl("LabelGmlWkrotce", 24, gml + 30 + HK + 6, WP, 16, "W przygotowaniu – dostępne w kolejnej wersji", bold: true);
            Zakladka(5);

            // --- zakładka 6: Dev ---
            y = Gora;
            // Dev tiles are laid out in rows at offsets 30, 30+RK, 30+2·RK and 30+3·RK. The link
            // label sits in the gap of the second row, next to the logs tile.
            int dev = Karta("FrameDev", ref y, 348, "Serwis");
            Kafel("TextButton21", 24, dev + 30, W3, "DXF GROUP", ZnKod);
            Kafel("TextButton22", K2, dev + 30, W3, "DXF GROUP2", ZnKod);
            Kafel("TextButton23", K3, dev + 30, W3, "Object info", ZnInfo);
            Kafel("TextButton28", 24, dev + 30 + RK, W3, "Wyślij logi", ZnWyslij);
            Kafel("TextButton100", 24, dev + 30 + 156, W3, "Test", ZnRysuj, "Opis w dymku");
            Kafel("TextButton101", K2, dev + 30 + 156, W3, "Test 2", ZnRysuj, "Przycisk testowy 2");
            Kafel("TextButton102", K3, dev + 30 + 156, W3, "Test 3", ZnRysuj, "Przycisk testowy 3");
            Kafel("TextButton103", 24, dev + 30 + 234, W3, "Test 4", ZnRysuj, "Przycisk testowy 4");
            Kafel("TextButton104", K2, dev + 30 + 234, W3, "Test 5", ZnRysuj, "Przycisk testowy 5");
            Kafel("TextButton105", K3, dev + 30 + 234, W3, "Test 6", ZnRysuj, "Przycisk testowy 6");
            // link do strony z kodami grup DXF
            Label dxfKody = Lbl("LabelDxfKody", K2, dev + 30 + RK + 28, 196, 18, "Kody grup DXF ↗", bold: false);
            // Styled as a hyperlink: link color, underlined font and a hand cursor. The tooltip
            // shows the target address.
            dxfKody.ForeColor = Theme.Link;
            dxfKody.Font = new Font(FontName, 9f, FontStyle.Underline);
            dxfKody.Cursor = Cursors.Hand;
            Tips.SetToolTip(dxfKody, AdresKodowDxf);
            // Opens the address with the default shell handler. Any exception from Process.Start
            // is swallowed, so a failed launch does nothing.
            dxfKody.Click += delegate { try { Process.Start(AdresKodowDxf); } catch { /* brak przeglądarki – nic */ } };
            Zakladka(-1);

            // --- stopka: wersja, lata, autor ---
            const int yStop = H - 24;
            // The footer row sits 24 pixels above the bottom edge. Its three labels cover x 12–92,
            // 92–188 and 188–332, aligned left, center and right.
            Label wersja = Lbl("Label15", 12, yStop, 80, 16, "ver.", true);
            wersja.Cursor = Cursors.Hand;
            Label lata = Lbl("LabelLata", 92, yStop, W3, 16, "© 2023–2026", true);
            lata.TextAlign = ContentAlignment.MiddleCenter;
            Label autor = Lbl("Label5", 188, yStop, 144, 16, "made by Jan Nowicki", true);
            autor.TextAlign = ContentAlignment.MiddleRight;
            // One small font object is shared by all three footer labels.
            wersja.Font = lata.Font = autor.Font = new Font(FontName, 8f);
            Tips.SetToolTip(wersja, "Okna NORREMEX – wersja z " + Nui.Kompilacja);
            // The update bar is built from the footer labels and passed to Stopka along with them.
            Control pasek = PasekAktualizacji(wersja, lata, autor);
            Stopka(wersja, lata, autor, pasek);
            Naglowek(tab);
            Fixed(wskazWarstwe);

            // --- powiązania ustawień: zapamiętywanie wartości kontrolek ---
            Zapamietuj(Find("CheckBox1"), Find("CheckBox2"), Find("ComboBox1"), Find("CheckBox13"), Find("TextBox8"),
                Find("CheckBox3"), Find("CheckBox4"), Find("TextBox1"), Find("ComboBox3"), Find("TextBox6"),
                Find("TextBox2"), Find("TextBox3"), Find("ComboBox4"), Find("CheckBox6"), Find("CheckBox5"),
                Find("CheckBox7"), Find("CheckBox12"), Find("TextBox11"), Find("TextBox13"),
                Find("CheckBox9"), Find("CheckBox8"), Find("OptionButton1"), Find("OptionButton2"),
                Find("OptionButton3"), Find("OptionButton4"), Find("TextBox5"), Find("CheckBox10"), Find("TextBox4"), Find("CheckBox11"));
            // A second group of remembered values: the four symbol-category radios and the
            // symbol-layer list. The first group covers the settings, checkboxes and inputs on the
            // other tabs, including the hidden units list and the vertex option.
            Zapamietuj(kategorie[0], kategorie[1], kategorie[2], kategorie[3], Find("ComboBox40"));
            Stretch();
            // These tiles read general settings without sitting on a card marked for them, so each
            // one gets its own marks. Uzywa appends to the tooltip, so it must run after the
            // tooltip is set and only once per button.
            Uzywa(ortogonalna, Ust.Wys); Uzywa(odnosnik, Ust.Wys); Uzywa(kilometraz, Ust.Wys);
            Uzywa(tbOpis, Ust.Wys | Ust.Dok);
            ZglaszajKlikniecia(sumaDlugosci, sumaPowierzchni, wersja);
        }

        /// <summary>
        /// Adds a card at the cursor and returns its top edge. The cursor moves past the card and
        /// the gap. For example, y = 143 and h = 484 return 143 and leave y at 635. Controls inside
        /// are placed relative to the returned value. Marks and their description are added only
        /// when uzywa is not Ust.Brak.
        /// </summary>
        int Karta(string nazwa, ref int y, int h, string tytul, Ust uzywa = Ust.Brak, string opis = null)
        {
            int p = y;
            DCard fr = Frame(nazwa, 12, p, 320, h, tytul, true);
            if (uzywa != Ust.Brak)
            {
                fr.Znaczniki = ZnacznikiUst(uzywa, out string nazwy);
                fr.OpisZnacznikow = "Korzysta z ustawień ogólnych: " + nazwy +
                    (string.IsNullOrEmpty(opis) ? "" : Environment.NewLine + opis.Replace("|", Environment.NewLine)); // znak | oddziela wiersze.
            }
            y += h + Odstep;
            return p;
        }

        /// <summary>znaczniki ustawień ogólnych używanych przez opcję wraz z listą ich nazw</summary>
        (string znak, bool mala)[] ZnacznikiUst(Ust uzywa, out string nazwy)
        {
            // Marks follow a fixed order: height, precision, tolerance. Only the precision mark is
            // text and drawn small. For example, Wys | Dok gives two marks and the names "wysokość
            // tekstu, dokładność". Brak gives an empty array and an empty string.
            var lista = new List<(string, bool)>();
            var nazwyLista = new List<string>();
            if (uzywa.HasFlag(Ust.Wys)) { lista.Add((((char)ZnWysTekstu).ToString(), false)); nazwyLista.Add("wysokość tekstu"); }
            if (uzywa.HasFlag(Ust.Dok)) { lista.Add((ZnDokladnosc, true)); nazwyLista.Add("dokładność"); }
            if (uzywa.HasFlag(Ust.Tol)) { lista.Add((((char)ZnPlusMinus).ToString(), false)); nazwyLista.Add("tolerancja"); }
            nazwy = string.Join(", ", nazwyLista);
            return lista.ToArray();
        }

        /// <summary>oznacza przycisk znacznikami ustawień ogólnych i dopisuje ich opis do podpowiedzi</summary>
        void Uzywa(DButton b, Ust uzywa)
        {
            // The suffix is added to the existing tooltip, or to the button text when there is no
            // tooltip.
            b.Znaczniki = ZnacznikiUst(uzywa, out string nazwy);
            string opis = Tips.GetToolTip(b);
            Tips.SetToolTip(b, (string.IsNullOrEmpty(opis) ? b.Text : opis) + Environment.NewLine + "Korzysta z ustawień ogólnych: " + nazwy);
        }

        /// <summary>kafelek z ikoną u góry i etykietą pod nią</summary>
        DButton Kafel(string nazwa, int x, int y, int w, string tekst, int znak, string tip = null, bool glowny = false)
        {
            // Tiles are always HK high, and the tooltip falls back to the caption. Main tiles also
            // get a bold 9-point font.
            var b = Btn(nazwa, x, y, w, HK, tekst, tip ?? tekst, glowny);
            b.Znak = ((char)znak).ToString();
            b.Kafelek = true;
            if (glowny) b.Font = new Font(FontName, 9f, FontStyle.Bold);
            return b;
        }

        /// <summary>płaski przycisk z ikoną Segoe MDL2 Assets</summary>
        DButton Plaski(string nazwa, int x, int y, int w, string tekst, int znak, string tip = null, bool glowny = false)
        {
            // Flat buttons are 32 high. Unlike Kafel, the tooltip is passed through as given, even
            // when it is null.
            var b = Btn(nazwa, x, y, w, 32, tekst, tip, glowny);
            b.Znak = ((char)znak).ToString();
            return b;
        }

        /// <summary>
        /// A settings input: positive numbers only, the glyph drawn in the settings color, and an
        /// optional unit such as "m".
        /// </summary>
        void PoleZnak(string nazwa, int x, int y, int w, string tekst, int znak, string tip, string jednostka = null)
        {
            DInput pole = Add(new DInput { Znak = ((char)znak).ToString(), Jednostka = jednostka, KolorZnaku = KolorUstawien, Liczby = DInput.TrybLiczb.Dodatnie }, nazwa, x, y, w, 26, tekst);
            Tips.SetToolTip(pole, tip);
        }

        /// <summary>
        /// The glyph here is the text mark "#.#", so ZnakTekst tells the list to draw it as text
        /// rather than as a single icon character.
        /// </summary>
        void ListaZnak(string nazwa, int x, int y, int w, string[] pozycje, int domyslna, string tip)
        {
            DCombo lista = Add(new DCombo { Znak = ZnDokladnosc, ZnakTekst = true, KolorZnaku = KolorUstawien }, nazwa, x, y, w, 26);
            lista.Items.AddRange(pozycje);
            lista.SelectedIndex = domyslna;
            Tips.SetToolTip(lista, tip);
        }

        /// <summary>
        /// A plain dropdown with a preselected entry. It has no glyph and no tooltip.
        /// </summary>
        void Lista(string nazwa, int x, int y, int w, string[] pozycje, int domyslna)
        {
            DCombo lista = Add(new DCombo(), nazwa, x, y, w, 26);
            lista.Items.AddRange(pozycje);
            lista.SelectedIndex = domyslna;
        }

        /// <summary>przycisk zerowania licznika pomiarów</summary>
        Button Zeruj(string nazwa, int y)
        {
            // The reset glyph is the button text, so the button font is switched to the icon font
            // to render it. Like the layer pick button, it is 30 wide at x 290 and goes through
            // Fixed.
            Button z = Btn(nazwa, 290, y, 30, 26, ((char)ZnZeruj).ToString(), "Zeruj licznik");
            z.Font = new Font("Segoe MDL2 Assets", 10f);
            Fixed(z);
            return z;
        }

        /// <summary>wiersz „Suma …” w zakładce Pomiary – wynik po prawej, klik = wstaw na rysunek</summary>
        Label Suma(string nazwaOpisu, string nazwaWartosci, int y, string zero)
        {
            // The caption is shifted 7 pixels down to line up with the 30-high value label. The
            // value is right-aligned in the 196 pixels from x 88 and starts with the given zero
            // text, such as "0 m". It is returned so its clicks can be reported.
            Lbl(nazwaOpisu, 24, y + 7, 60, 18, "Suma", bold: true);
            var w = Lbl(nazwaWartosci, 88, y, WP - 100, 30, zero);
            w.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            w.ForeColor = Accent;
            w.Font = new Font(FontName, 15f, FontStyle.Bold);
            w.Cursor = Cursors.Hand;
            Tips.SetToolTip(w, "Kliknij, aby wstawić sumę na rysunek");
            return w;
        }
    }
}
