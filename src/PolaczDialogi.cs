/*
 * Builds two fixed-layout WinForms windows on the NuiForm base: a point-export palette and a
 * dialog for the export file's column order and separator. Each constructor places controls at
 * absolute coordinates through the base helpers, then wires control events to Nui.Fire calls that
 * carry the form name, a control name, an event name and arguments. The reactions to those events
 * are handled outside these classes. The forms themselves only manage local layout: which option
 * bands are visible, which controls stretch with the window, and a few visibility and tooltip
 * links between controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Okno Eksportu punktów.</summary>
    internal sealed class ExportForm : NuiForm
    {
        private const string Title = "NORREMEX – Eksport punktów";
        /// <summary>
        /// W and H are the window size passed to the base. DokladnoscDomyslna is an index into
        /// Dokladnosci, so 3 preselects "0.000".
        /// </summary>
        private const int W = 344, H = 944, DokladnoscDomyslna = 3;

        /// <summary>
        /// Cast to char at the height field to become its one-character symbol.
        /// </summary>
        private const int ZnWysTekstu = 0xE8E9;
        /// <summary>
        /// Shown as literal text rather than a glyph, because the precision combo sets ZnakTekst =
        /// true.
        /// </summary>
        private const string ZnDokladnosc = "#.#";
        /// <summary>
        /// Default row width, in the field's "m" unit.
        /// </summary>
        private const string SzerRzedu = "2.0";
        private const string TekstZmianaRysunku = "Zmieniono rysunek";
        private const string TekstPlikZamkniety = "Plik eksportu został zamknięty.\nKliknij, aby ukryć ten komunikat.";

        private static readonly Guid PaletteGuid = new Guid("3D9A41C7-6B25-4E8F-A1D3-92C07E5B8F64");
        /// <summary>
        /// The index equals the number of decimal places, e.g. index 3 → "0.000" → three places.
        /// </summary>
        private static readonly string[] Dokladnosci = { "0", "0.0", "0.00", "0.000", "0.0000" };
        private static readonly string ZnakOs = '\uE9D9'.ToString();
        private static readonly string ZnakOdwroc = '\uE8AB'.ToString();
        private static readonly string ZnakStart = '\uE7B7'.ToString();
        private static readonly string ZnakPodglad = '\uE890'.ToString();
        /// <summary>
        /// Kolejnosci, KolejnosciOpisy and KolejnosciZnaki are parallel arrays of five entries. The
        /// combo index also selects the band in pasyKol, so reordering one array requires
        /// reordering all of them.
        /// </summary>
        private static readonly string[] Kolejnosci =
            { "Bez sortowania", "Kolejność rysowania", "Wzdłuż polilinii", "Rzędami", "Najbliższy sąsiad" };
        private static readonly string[] KolejnosciOpisy =
        {
            "tak, jak AutoCAD zwrócił zaznaczone obiekty",
            "od najstarszego (albo najnowszego) obiektu",
            "po kilometrażu na wskazanej polilinii",
            "z góry na dół, w rzędzie od lewej do prawej",
            "od punktu startowego, potem zawsze do najbliższego nieponumerowanego"
        };
        private static readonly string[] KolejnosciZnaki =
            { '\uE8CB'.ToString(), '\uE81C'.ToString(), '\uE9D9'.ToString(), '\uE8A9'.ToString(), '\uE7B7'.ToString() };

        /// <summary>
        /// Controls are created under fixed names such as TextBox4 or ComboBox1. Find lookups and
        /// every Nui.Fire call use these names, so renaming a control silently breaks those links.
        /// </summary>
        public ExportForm() : base("Form1", Title, PaletteGuid, W, H, 12)
        {
            // Glyph font for the small icon buttons, assigned to them near the end of the
            // constructor.
            var czcionkaZnakow = new Font("Segoe MDL2 Assets", 10f);

            // Ustawienia ogólne
            Frame("FrameUstawienia", 12, 10, 320, 86, "Ustawienia ogólne");
            Lbl("LabelWysTekstu", 24, 40, 146, 16, "Wysokość tekstu");
            Lbl("LabelDokladnosc", 174, 40, 146, 16, "Dokładność");
            // Accepts only positive numbers. It starts at 0.3.
            var wysokosc = Add(new DInput { Znak = ((char)ZnWysTekstu).ToString(), KolorZnaku = Theme.KolorUstawien, Liczby = DInput.TrybLiczb.Dodatnie },
                "TextBox4", 24, 58, 146, 26, "0.3");
            Tips.SetToolTip(wysokosc, "Wysokość tekstu opisu punktu na rysunku");
            var dokladnosc = Add(
                new DCombo { Znak = ZnDokladnosc, ZnakTekst = true, KolorZnaku = Theme.KolorUstawien },
                "ComboBox1", 174, 58, 146, 26);
            dokladnosc.Items.AddRange(Dokladnosci);
            // Must run after AddRange, otherwise index 3 would be out of range.
            dokladnosc.SelectedIndex = DokladnoscDomyslna;
            Tips.SetToolTip(dokladnosc, "Dokładność – liczba miejsc po przecinku");

            // Numeracja punktu i informacje
            Frame("FrameNumeracja", 12, 104, 320, 174, "Numerowanie punktu i informacje");
            Lbl("LabelPrzedrostek", 24, 134, 93, 16, "Przedrostek");
            Lbl("LabelNumer", 125, 134, 94, 16, "Numer");
            Lbl("LabelPrzyrostek", 227, 134, 93, 16, "Przyrostek");
            Add(new DInput(), "TextBox1", 24, 152, 93, 26);
            // Integer-only start number, initially 1.
            Add(new DInput { Liczby = DInput.TrybLiczb.Calkowite }, "TextBox2", 125, 152, 94, 26, "1");
            Add(new DInput(), "TextBox3", 227, 152, 93, 26);
            var lbZ = Lbl("LabelWysokosc", 125, 180, 163, 16, "Współrzędna Z (rzędna)");
            Lbl("LabelKod", 24, 180, 93, 16, "Kod");
            // Signed numbers are allowed here, because an elevation can be negative.
            var tbZ = Add(new DInput { Liczby = DInput.TrybLiczb.ZeZnakiem }, "TextBox9", 125, 198, 163, 26);
            // Has no text; its Ikona drawer provides the picture instead.
            var gbZ = Btn("GraphicButton1", 292, 198, 28, 26, "", "Pobierz wartość z napisu na rysunku do pola Współrzędna Z");
            gbZ.Ikona = Ikony.MapaTekst;
            Add(new DInput(), "TextBox8", 24, 198, 93, 26);
            Tips.SetToolTip(lbZ, "Rzędna Z zapisywana do pikiety. Puste pole = rzędna Z wskazanego punktu.");
            Tips.SetToolTip(tbZ, "Rzędna Z zapisywana do pikiety. Puste pole = rzędna Z wskazanego punktu.");
            Lbl("LabelWarstwa", 24, 226, 182, 16, "Warstwa");
            Lbl("LabelKolor", 210, 226, 110, 16, "Kolor");
            Add(new DInput(), "TextBox7", 24, 244, 182, 26, "!norremex");
            Add(new ColorCombo(), "ImageCombo1", 210, 244, 110, 26);

            // Sposób pobierania punktów
            Frame("FrameTryb", 12, 286, 320, 352, "Sposób pobierania punktów");
            // Starts with empty text that is filled in elsewhere. A click on it is forwarded to
            // gbFormat further down.
            var lbFormat = Lbl("LabelFormat", 24, 316, 262, 28, "", false);
            lbFormat.Cursor = Cursors.Hand;
            Tips.SetToolTip(lbFormat, "Kolejność kolumn i separator w pliku eksportu (otwarty plik: według jego nagłówka). Kliknij, aby zmienić.");
            var gbFormat = Btn("GraphicButton2", 290, 316, 30, 28, "\uE713", "Ustawienia formatu pliku");
            Wiersz(lbFormat, gbFormat);
            Add(new DSeparator(), "SeparatorTryb", 24, 344, 296, 8);
            // These three radios choose the point source. Only ob4 ("Z obszaru") reveals the area
            // options below.
            var ob3 = Add(new DRadio { Checked = true, First = true }, "OptionButton3", 24, 352, 90, 28, "Ręcznie");
            var ob4 = Add(new DRadio(), "OptionButton4", 114, 352, 116, 28, "Z obszaru");
            var ob1 = Add(new DRadio { Last = true }, "OptionButton1", 230, 352, 90, 28, "Eksport osi");
            Lbl("LabelPobierajZ", 24, 384, 120, 16, "Pobieraj z:");

            Lbl("LabelKolejnosc", 24, 472, 76, 26, "Kolejność:");
            var cbKol = Add(new DCombo { Znaki = KolejnosciZnaki }, "ComboBoxKol", 100, 472, 186, 26);
            Btn("GraphicButtonKolPodglad", 290, 471, 30, 28, ZnakPodglad,
                "Podgląd numeracji: zaznacz obszar – na rysunku ścieżka numeracji od punktu nr 1 (nic nie jest zapisywane)");
            cbKol.Items.AddRange(Kolejnosci);
            // Setting the limit to the item count lets all five orders show without a scrollbar.
            cbKol.MaxDropDownItems = Kolejnosci.Length;
            cbKol.SelectedIndex = 0;
            // Builds the tooltip from the same index in the name and description arrays. Math.Max
            // maps SelectedIndex −1 (no selection) to entry 0, so the lookup never goes out of
            // range.
            void PokazKol() => Tips.SetToolTip(cbKol, Kolejnosci[Math.Max(0, cbKol.SelectedIndex)] + " – " +
                                                      KolejnosciOpisy[Math.Max(0, cbKol.SelectedIndex)]);
            cbKol.SelectedIndexChanged += (s, e) => PokazKol();
            // Sets the initial tooltip, since SelectedIndexChanged fired before this handler
            // existed.
            PokazKol();
            // This pair carries Grupa "rys", unlike the three source radios, which set no group.
            Add(new DRadio { Checked = true, First = true, Grupa = "rys" }, "OptionButtonRysStare", 24, 504, 148, 28, "od najstarszego");
            Add(new DRadio { Last = true, Grupa = "rys" }, "OptionButtonRysNowe", 172, 504, 148, 28, "od najnowszego");
            // Read-only display whose text is changed outside this constructor.
            var tbOs = Add(new DInput { ReadOnly = true, Znak = ZnakOs }, "TextBoxOs", 24, 536, 194, 28, "polilinia: nie wskazano");
            var gbOsW = Btn("GraphicButtonOsWskaz", 222, 536, 30, 28, "", "Wskaż polilinię numeracji na rysunku (także linię, łuk)");
            // Enabled is read inside the drawing lambda at paint time, so the colour follows later
            // enable changes. The glyph is drawn in a rectangle grown by 4 px on each side.
            gbOsW.Ikona = (g, r, c, t) => Theme.RysujZnakPogrubiony(g, Rectangle.Inflate(r, 4, 4), "\uE707",
                                                  gbOsW.Enabled ? Theme.AkcentIkony : Theme.Disabled, 11f, 0.6f);
            var gbOsO = Btn("GraphicButtonOsOdwroc", 256, 536, 30, 28, ZnakOdwroc, "Odwróć kierunek numeracji (polilinia na rysunku bez zmian)");
            var gbOsU = Btn("GraphicButtonOsUsun", 290, 536, 30, 28, "\uE711", "Usuń wybór polilinii");
            Wiersz(tbOs, gbOsU, gbOsO, gbOsW);
            Tips.SetToolTip(tbOs, "Polilinia numeracji zapamiętana w rysunku: punkty po kilometrażu na niej, w przekroju od lewej do prawej. Zielona strzałka na rysunku pokazuje początek i kierunek numeracji.");
            Lbl("LabelRzad", 24, 568, 76, 28, "szerokość");
            // Row width, positive numbers only, defaulting to SzerRzedu.
            var tbRz = Add(new DInput { Jednostka = "m", Liczby = DInput.TrybLiczb.Dodatnie }, "TextBoxRzad", 100, 568, 76, 28, SzerRzedu);
            Tips.SetToolTip(tbRz, "Szerokość rzędu: punkty w pasie tej szerokości (licząc od pierwszego punktu rzędu) tworzą jeden rząd");
            Add(new DRadio { Checked = true, First = true, Grupa = "rzad" }, "OptionButtonRzadGora", 180, 568, 70, 28, "od góry");
            Add(new DRadio { Last = true, Grupa = "rzad" }, "OptionButtonRzadDol", 250, 568, 70, 28, "od dołu");
            var tbStart = Add(new DInput { ReadOnly = true, Znak = ZnakStart }, "TextBoxStart", 24, 600, 228, 28, "start: nie wskazano");
            var gbStW = Btn("GraphicButtonStartWskaz", 256, 600, 30, 28, "", "Wskaż punkt startowy numeracji");
            gbStW.Ikona = (g, r, c, t) => Theme.RysujZnakPogrubiony(g, Rectangle.Inflate(r, 4, 4), "\uE707",
                                                  gbStW.Enabled ? Theme.AkcentIkony : Theme.Disabled, 11f, 0.6f);
            var gbStU = Btn("GraphicButtonStartUsun", 290, 600, 30, 28, "\uE711", "Usuń punkt startowy");
            Wiersz(tbStart, gbStU, gbStW);
            Tips.SetToolTip(tbStart, "Numeracja od punktu najbliższego punktowi startowemu, potem zawsze do najbliższego nieponumerowanego. Zielony kwadrat na rysunku pokazuje punkt startowy.");
            // These six source checkboxes lie at y 402–446, inside the band hidden together with
            // the area mode.
            Add(new DCheck { Checked = true }, "CheckBox5", 24, 402, 141, 22, "wierzchołków polilinii");
            Add(new DCheck { Checked = true }, "CheckBox6", 24, 424, 141, 22, "wierzchołków linii");
            Add(new DCheck { Checked = true }, "CheckBox7", 24, 446, 141, 22, "punktów");
            Add(new DCheck { Checked = true }, "CheckBox8", 167, 402, 153, 22, "środka okręgów");
            Add(new DCheck(), "CheckBox1", 167, 424, 153, 22, "przecięć linii/polilinii");
            Add(new DCheck(), "CheckBox3", 167, 446, 153, 22, "bloków (pkt wstawienia)");

            // Które pasy opcji są widoczne zależy od wybranej kolejności/źródła:
            // Kolejność nie wymaga nic (linia 0 pozostaje pusta); w pozostałych
            // trybach pokazują się wyłącznie potrzebne elementy.
            var pasZaznaczenie = UkrywanyPas(380, 502);
            // Indexed by cbKol.SelectedIndex. Each band covers one option row: y 504, 536, 568 and
            // 600.
            var pasyKol = new[]
            {
                null,                                     // 0 bez sortowania – bez dodatkowych elementów
                UkrywanyPas(502, 534),                    // 1 rysunek: Od…
                UkrywanyPas(534, 566),                    // 2 oś: Polilinia / Odwróć
                UkrywanyPas(566, 598),                    // 3 rzędami: szerokość / góra-dół
                UkrywanyPas(598, 630)                     // 4 przy punkcie: Startowy / Start
            };
            // Shows the area band only while ob4 is checked. Each order band is shown only when
            // ob4 is checked and its index equals the selection. Example: ob4 checked with index 3
            // leaves only 566–598 (width plus top/bottom) visible; switching to ob3 hides all
            // bands.
            void PokazPasy()
            {
                PokazPas(pasZaznaczenie, ob4.Checked);
                // Starts at 1 to skip the null entry for "Bez sortowania".
                for (int k = 1; k < pasyKol.Length; k++)
                    PokazPas(pasyKol[k], ob4.Checked && cbKol.SelectedIndex == k);
            }
            cbKol.SelectedIndexChanged += (s, e) => PokazPasy();
            // Any of the three radios can change ob4.Checked, so each one triggers a
            // recomputation.
            foreach (var rb in new[] { ob1, ob3, ob4 }) rb.CheckedChanged += (s, e) => PokazPasy();
            // Applies the rules once for the initial state.
            PokazPasy();

            // Plik eksportu
            var fraFile = Frame("FramePlik", 12, 646, 320, 180, "Plik eksportu");
            // Read-only path display. Its text changes are reported as OnUpdate with relay false
            // further down.
            var tx6 = Add(new DInput { ReadOnly = true, Tag = "OnUpdate" }, "TextBox6", 24, 676, 194, 28);
            var lb4 = Btn("Label4", 222, 676, 30, 28, '\uE70F'.ToString(), "Otwórz plik w Notatniku");
            var tb2 = Btn("TextButton2", 256, 676, 30, 28, '\uE711'.ToString(), "Zamknij plik");
            var tb3 = Btn("TextButton3", 290, 676, 30, 28, '\uED25'.ToString(),
                                           "Wybierz lub utwórz plik eksportu");
            Wiersz(tx6, tb3, tb2, lb4);
            // Starts hidden. PoZmianieWidocznosci makes Label4 follow its visibility.
            Widocznosc(tb2, false);
            var lv = Add(new DListView { FullRowSelect = true, MultiSelect = false, HideSelection = false,
                                         HeaderStyle = ColumnHeaderStyle.Nonclickable }, "ListView1",
                                         24, 712, 296, 104);
            // Both labels overlay the list area and start hidden. Their clicks are reported
            // through ZglaszajKlikniecia.
            var lbZm = Lbl("Label6", 28, 736, 288, 22, TekstZmianaRysunku, false);
            lbZm.Font = new Font(FontName, 10f, FontStyle.Bold);
            lbZm.TextAlign = ContentAlignment.MiddleCenter;
            var lbZam = Lbl("Label9", 28, 760, 288, 40, TekstPlikZamkniety, true);
            lbZam.TextAlign = ContentAlignment.TopCenter;
            lbZm.Visible = lbZam.Visible = false;
            lbZm.Cursor = lbZam.Cursor = Cursors.Hand;

            // Pobrane punkty + wielkie „0” + Wskaż punkty (przyspawane do dołu)
            var lbLic = Lbl("LabelLicznik", 12, 842, 160, 22, "Pobrane punkty", false);
            lbLic.Font = new Font(FontName, 10f);
            var lbIlosc = Lbl("Label10", 212, 834, 120, 36, "0", false);
            lbIlosc.TextAlign = ContentAlignment.MiddleRight;
            lbIlosc.ForeColor = Theme.Accent;
            lbIlosc.Font = new Font(FontName, 22, FontStyle.Bold);
            var tb1 = Btn("TextButton1", 12, 874, 320, 34, "Wskaż punkty", primary: true);
            // Shares the row with the full-width tb1 and covers its right part. It starts hidden.
            var tb4 = Btn("TextButton4", 224, 874, 108, 34, "Usuń punkt");

            Widocznosc(tb4, false);
            // The list's delete action becomes available through a predicate on tb4.Enabled, so
            // the action buttons are refreshed whenever that changes.
            tb4.EnabledChanged += (s, e) => lv.OdswiezAkcje();
            // Sends the same event as a real double-click, with row index w and column 0.
            lv.DodajAkcje('\uE71E'.ToString(), Theme.Link,
                w => Nui.Fire(Name, "ListView1", "OnDblClicked", relay: true, w, 0));
            // Acts as a click on TextButton4, and is offered only while tb4 is enabled.
            lv.DodajAkcje('\uE74D'.ToString(), Theme.Usun,
                w => Nui.Fire(Name, "TextButton4", "OnClicked", relay: true), () => tb4.Enabled);


            // Stopka
            var czcionkaStopki = new Font(FontName, 8f);
            var lbVer = Lbl("Label15", 12, 922, 112, 16, "ver.", true);
            lbVer.Cursor = Cursors.Hand;
            Tips.SetToolTip(lbVer, "Okna NORREMEX – wersja z " + Nui.Kompilacja);
            var lbLata = Lbl("LabelLata", 124, 922, 84, 16, "© 2023–2026", true);
            lbLata.TextAlign = ContentAlignment.MiddleCenter;
            var lbAut = Lbl("Label5", 208, 922, 124, 16, "made by Jan Kowalski", true);
            lbAut.TextAlign = ContentAlignment.MiddleRight;
            lbLata.Font = lbAut.Font = lbVer.Font = czcionkaStopki;
            // The glyph font is shared by all small icon buttons in one assignment chain.
            gbZ.Font = gbFormat.Font = tb3.Font = tb2.Font = lb4.Font
                    = gbOsO.Font = gbOsU.Font = gbStU.Font
                    = Find("GraphicButtonKolPodglad").Font = czcionkaZnakow;
            Fixed(gbZ, gbFormat, tb3, tb2, lb4,
                        Find("GraphicButtonOsWskaz"), gbOsO, gbOsU,
                        Find("GraphicButtonStartWskaz"), gbStU,
                        Find("GraphicButtonKolPodglad"));
            // Passes the editable settings (text fields, combos, radios, checkboxes, row width) to
            // Zapamietuj. Read-only displays, the file path and the list are left out.
            Zapamietuj(Find("TextBox1"), Find("TextBox2"), Find("TextBox3"), Find("TextBox8"), tbZ, wysokosc, dokladnosc,
                       Find("TextBox7"), Find("ImageCombo1"), ob3, ob4, ob1,
                       Find("CheckBox5"), Find("CheckBox6"), Find("CheckBox7"), Find("CheckBox8"),
                       Find("CheckBox1"), Find("CheckBox3"), cbKol,
                       Find("OptionButtonRysStare"), Find("OptionButtonRysNowe"),
                       tbRz, Find("OptionButtonRzadGora"), Find("OptionButtonRzadDol"));
            // The value returned for the footer labels is handed on to Stopka together with them.
            var tekstAkt = PasekAktualizacji(lbVer, lbLata, lbAut);
            Stopka(lbVer, lbLata, lbAut, tekstAkt);
            // Plik eksportu i pole listy rozciągają się z wysokością okna
            Stretch(new Control[] { fraFile, lv }, new Control[] { lbLic, lbIlosc, tb1, tb4 });
            ZglaszajKlikniecia(lbZm, lbZam, lbVer);
            // Kliknięcie w etykietę otwiera okno formatu
            lbFormat.Click += (s, e) => { if (gbFormat.Enabled) gbFormat.PerformClick(); };
            // Uses Click, not CheckedChanged, so one event with argument 1 is sent per click on a
            // radio.
            foreach (var rb in new[] { ob1, ob3, ob4 })
                rb.Click += (s, e) => Nui.Fire(Name, rb.Name, "OnClicked", relay: true, 1);
            tx6.TextChanged += (s, e) => Nui.Fire(Name, "TextBox6", "OnUpdate", relay: false, tx6.Text);
            // Double-clicks on an action area or on empty space are ignored. The column is the
            // sub-item's index, e.g. a hit on the third column gives kol 2; with no sub-item it is
            // 0.
            lv.MouseDoubleClick += (s, e) =>
            {
                if (lv.NaAkcji(e.Location)) return;
                var hit = lv.HitTest(e.Location);
                if (hit.Item == null) return;
                int kol = hit.SubItem == null ? 0 : hit.Item.SubItems.IndexOf(hit.SubItem);
                Nui.Fire(Name, "ListView1", "OnDblClicked", relay: true, hit.Item.Index, kol);
            };
        }

        /// <summary>
        /// Keeps the close-file button and the open-in-Notepad button showing and hiding together.
        /// </summary>
        protected override void PoZmianieWidocznosci(Control c, bool widoczna)
        {
            if (c.Name == "TextButton2") Widocznosc(Find("Label4"), widoczna);
        }
    }

    /// <summary>Okno Formatu pliku eksportu.</summary>
    internal sealed class FormatEksportuForm : NuiForm
    {
        private const int W = 560, H = 388;

        /// <summary>
        /// Each tuple holds the spin name, position-field name and label text. The row index plus
        /// one is the initial position: Nazwa 1, X 2, Y 3, Z 4, Kod 5.
        /// </summary>
        private static readonly (string Spin, string Pole, string Nazwa)[] Wiersze =
        {
            ("SpinButton1", "TextBox3", "Nazwa"),
            ("SpinButton2", "TextBox4", "X"),
            ("SpinButton3", "TextBox5", "Y"),
            ("SpinButton4", "TextBox6", "Z"),
            ("SpinButton5", "TextBox7", "Kod")
        };

        public FormatEksportuForm() : base("Form20", "NORREMEX – Format pliku eksportu", W, H, false, 12)
        {
            Frame("FrameKolejnosc", 12, 10, 200, 216, "Kolejność danych", false);
            for (int i = 0; i < Wiersze.Length; i++)
            {
                var (spin, pole, nazwa) = Wiersze[i];
                // Rows are 36 px apart, so the last row (i = 4) sits at y 184, inside the frame
                // ending at 226.
                int y = 40 + i * 36;
                Lbl("Label" + nazwa, 24, y, 70, 28, nazwa, false);
                // Read-only: the position shown here changes only in response to the spin events.
                var nr = Add(new DInput { ReadOnly = true }, pole, 100, y, 60, 28, (i + 1).ToString());
                nr.Wyrownanie = HorizontalAlignment.Center;
                nr.CzcionkaPola = new Font(FontName, 11f, FontStyle.Bold);
                var s = Add(new DSpin { Value = i + 1 }, spin, 164, y, 36, 28);
                // spin is declared inside the loop body, so each handler captures its own row's
                // name rather than the last one.
                s.Zmiana += (v, d) => Nui.Fire(Name, spin, "OnChanged", relay: true, v, d);
            }

            var fraSep = Frame("FrameSeparator", 12, 234, 200, 100, "Separator", false);
            var obSpacja = Add(new DRadio { Checked = true, First = true }, "OptionButton1", 24, 264, 58, 28, "Spacja");
            var obTab = Add(new DRadio(), "OptionButton2", 82, 264, 58, 28, "Tab");
            var obInny = Add(new DRadio { Last = true }, "OptionButton3", 140, 264, 60, 28, "Inny");
            var sepWlasny = Add(new DInput(), "TextBox1", 24, 298, 176, 26);
            Tips.SetToolTip(sepWlasny, "Separator „Inny” - np. ; lub ,");

            Frame("FramePodglad", 220, 10, 328, 324, "Podgląd pliku", false);
            Add(new DMemo(), "TextBox2", 232, 40, 304, 282);

            var anuluj = Btn("TextButton4", 340, 344, 100, 32, "Anuluj");
            var ok = Btn("TextButton3", 448, 344, 100, 32, "OK", primary: true);
            // Registers the two buttons with the base as this dialog's confirm and cancel buttons.
            Zatwierdz = ok; Anuluj = anuluj;
            Stretch();
            Click(ok);
            Click(anuluj);

            foreach (var rb in new[] { obSpacja, obTab, obInny })
                rb.Click += (s, e) => Nui.Fire(Name, rb.Name, "OnClicked", relay: true, 1);
            // The band from 296 to 326 covers the custom separator field at 298–324. It is visible
            // only while "Inny" is checked.
            var paInny = UkrywanyPas(296, 326, fraSep);
            obInny.CheckedChanged += (s, e) => PokazPas(paInny, obInny.Checked);
            // Applies the initial hidden state, since "Spacja" starts checked.
            PokazPas(paInny, obInny.Checked);
            sepWlasny.TextChanged += (s, e) =>
            {
                // Only edits made while the field has focus are sent, so text set from code does
                // not come back as OnEditChanged.
                if (sepWlasny.ContainsFocus) Nui.Fire(Name, "TextBox1", "OnEditChanged", relay: true, sepWlasny.Text);
            };
        }

        /// <summary>
        /// A click is sent only while the control is enabled.
        /// </summary>
        private void Click(Control c) => c.Click += (s, e) => { if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked", relay: true); };
    }
}
