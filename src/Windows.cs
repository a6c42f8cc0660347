/*
 * Builds two fixed-layout dialogs on the NuiForm base: a well card entry form and a plan section
 * division form. Each constructor places named controls at design-time coordinates through the
 * base helpers, calls Stretch, and only then attaches click handlers. A handler forwards a click
 * to Nui.Fire with the form's Name, the control's Name and "OnClicked", and does so only while the
 * control is enabled. Text inputs, radio buttons and the manhole pictures get no such handler. Row
 * and column indices generate the numbered control names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NORREMEX.UI
{
    /// <summary>Karta tworzenia karty studni NORREMEX (Form8).</summary>
    internal sealed class KartaStudniForm : NuiForm
    {
        private const string Title = "NORREMEX – Karta studni";
        private const int W = 920, H = 830;

        /// <summary>
        /// Initial text of the well diameter input, which is shown in millimetres.
        /// </summary>
        private const string SrednicaStudni = "1200";

        /// <summary>
        /// Inlet/outlet rows step 34 px from y 566, so the sixth row spans 736–762, inside the
        /// frame that ends at 774.
        /// </summary>
        private const int Wierszy = 6;

        private const string IkonaDaneKarty = "\uE8A5";
        private const string IkonaWloty = "\uE8AB";
        private const string IkonaUtworz = "\uE73E";

        public KartaStudniForm() : base("Form8", Title, W, H)
        {
            // Left edges of four 209-px columns with 12-px gaps, e.g. 24 + 209 + 12 = 245; the
            // last column ends at 687 + 209 = 896.
            int[] kolumnyX = { 24, 245, 466, 687 };

            // === Rodzaj włazu ===
            Sekcja(Frame("FrameWlaz", 12, 10, 896, 154, "Rodzaj włazu"), null, Ikony.StudniaMala);
            // Five 164-px pictures sit on a 177-px step; the last spans 732–896, and only the
            // first starts checked.
            for (int n = 0; n < Wlazy.Length; n++)
            {
                // A copy is made inside the body because a lambda capturing n would see the shared
                // for-variable's final value, 5, in every picture.
                int i = n + 1;
                var opt = Add(new DObrazWyboru { Checked = i == 1 }, "OptionButton" + i, 24 + n * 177, 40, 164, 112, Wlazy[n].nazwa);
                // The colour is chosen on each paint, so it follows the option's current Enabled
                // state.
                opt.Rysunek = (g, r, linia, wyr) => Ikony.Wlaz(g, r, linia, wyr,
                    opt.Enabled ? Theme.Text : Theme.Disabled, i);
                Tips.SetToolTip(opt, Wlazy[n].podpowiedz);
            }

            // === Dane karty ===
            Sekcja(Frame("FrameDane", 12, 172, 896, 186, "Dane karty"), IkonaDaneKarty);
            var wyczPrac = Wyczysc("GraphicButton27", 172, "Wyczyść numer, rok, godło, ID zgłoszenia i adres; " +
                                                          "kanalizacja deszczowa (wykonawcy prac zostają)");
            Lbl("LabelNumer", kolumnyX[0], 202, 209, 16, "Numer studni", true);
            Lbl("LabelRok", kolumnyX[1], 202, 209, 16, "Rok wykonania studni", true);
            Lbl("LabelGodlo", kolumnyX[2], 202, 209, 16, "Godło mapy", true);
            Lbl("LabelKerg", kolumnyX[3], 202, 209, 16, "ID zgłoszenia (KERG)", true);
            // A 179-px input, a 4-px gap and a 26-px button fill the 209-px column; the level
            // fields below use the same split.
            var numer = Add(new DInput(), "TextBox7", kolumnyX[0], 220, 179, 26);                // numer studni
            var btnNum = Pobierz("GraphicButton25", kolumnyX[0] + 183, 220, "Pobierz numer studni z napisu na rysunku");
            Wiersz(numer, btnNum);
            Add(new DInput(), "TextBox5", kolumnyX[1], 220, 209, 26);                            // rok wykonania
            Add(new DInput(), "TextBox3", kolumnyX[2], 220, 209, 26);                            // godło mapy
            Add(new DInput(), "TextBox4", kolumnyX[3], 220, 209, 26);                            // ID zgłoszenia KERG

            Lbl("LabelKanalizacja", kolumnyX[0], 252, 209, 16, "Rodzaj kanalizacji", true);
            Lbl("LabelAdres", kolumnyX[1], 252, 651, 16, "Miasto, ulica, numer domu", true);
            // Both options share Grupa "kan" and carry First and Last respectively; deszczowa
            // starts selected.
            Add(new DRadio { Checked = true, First = true, Grupa = "kan" }, "OptionButton6", kolumnyX[0], 270, 105, 26, "deszczowa");
            Add(new DRadio { Last = true, Grupa = "kan" }, "OptionButton7", kolumnyX[0] + 105, 270, 104, 26, "sanitarna");
            Add(new DInput(), "TextBox6", kolumnyX[1], 270, 651, 26);                            // adres

            Lbl("LabelPolowe", kolumnyX[0], 302, 430, 16, "Wykonawca prac polowych", true);
            Lbl("LabelKameralne", kolumnyX[2], 302, 430, 16, "Wykonawca prac kameralnych", true);
            // polowe and kameralne are kept for the Zapamietuj call after the layout.
            var polowe = Add(new DInput(), "TextBox1", kolumnyX[0], 320, 430, 26);               // prace polowe
            var kameralne = Add(new DInput(), "TextBox2", kolumnyX[2], 320, 430, 26);            // prace kameralne

            // === Dane studni ===
            Sekcja(Frame("FrameStudnia", 12, 366, 896, 136, "Dane studni"), "\uE707");
            var wyczSt = Wyczysc("GraphicButton9", 366, "Wyczyść współrzędne, rzędne i średnicę studni");
            Lbl("LabelXYWlazu", kolumnyX[0], 396, 209, 16, "Współrzędne włazu", true);
            Lbl("LabelXYStudni", kolumnyX[1], 396, 209, 16, "Współrzędne studni", true);
            Lbl("LabelSrednica", kolumnyX[2], 396, 209, 16, "Średnica studni", true);
            // X and Y fields are 87 px wide with a 4-px gap; the pick button at +183 ends the pair
            // at the column's 209 px.
            Wspolrzedna("TextBox49", kolumnyX[0], 414, "X", 87);                                // X włazu
            Wspolrzedna("TextBox50", kolumnyX[0] + 91, 414, "Y", 87);                            // Y włazu
            var wskWl = Wskaz("GraphicButton10", kolumnyX[0] + 183, 414, "Wskaż na rysunku współrzędne włazu");
            Wspolrzedna("TextBox8", kolumnyX[1], 414, "X", 87);                                  // X studni
            Wspolrzedna("TextBox9", kolumnyX[1] + 91, 414, "Y", 87);                             // Y studni
            var wskSt = Wskaz("GraphicButton1", kolumnyX[1] + 183, 414, "Wskaż na rysunku współrzędne studni");
            Add(new DInput { Jednostka = "mm", Liczby = DInput.TrybLiczb.Dodatnie }, "TextBox48", kolumnyX[2], 414, 209, 26, SrednicaStudni); // średnica studni

            Lbl("LabelRzWlazu", kolumnyX[0], 446, 209, 16, "Rzędna włazu", true);
            Lbl("LabelRzDna", kolumnyX[1], 446, 209, 16, "Dno studni", true);
            Lbl("LabelDnoJako", kolumnyX[2], 446, 209, 16, "Dno podane jako", true);
            Add(new DInput { Jednostka = "m", Liczby = DInput.TrybLiczb.ZeZnakiem }, "TextBox10", kolumnyX[0], 464, 179, 26);   // rzędna włazu
            var rzWl = Pobierz("GraphicButton11", kolumnyX[0] + 183, 464, "Pobierz rzędną włazu z napisu na rysunku");
            Add(new DInput { Jednostka = "m", Liczby = DInput.TrybLiczb.ZeZnakiem }, "TextBox11", kolumnyX[1], 464, 179, 26);   // rzędna dna
            var rzDna = Pobierz("GraphicButton12", kolumnyX[1] + 183, 464, "Pobierz wartość dna z napisu na rysunku");
            // This is a second group, "dno"; rzędna starts selected.
            Add(new DRadio { First = true, Grupa = "dno" }, "OptionButton8", kolumnyX[2], 464, 105, 26, "głębokość");
            Add(new DRadio { Checked = true, Last = true, Grupa = "dno" }, "OptionButton9", kolumnyX[2] + 105, 464, 104, 26, "rzędna");

            // === Wloty i wyloty ===
            Sekcja(Frame("FrameWloty", 12, 510, 896, 264, "Wloty i wyloty"), IkonaWloty);
            var wyczWl = Wyczysc("GraphicButton8", 510, "Wyczyść dane wszystkich wlotów i wylotów");
            Lbl("LabelNazwa", 46, 540, 142, 16, "Nazwa", true);
            Lbl("LabelKierunek", 200, 540, 104, 16, "Kierunek", true);
            Lbl("LabelXY", 316, 540, 198, 16, "Współrzędne", true);
            Lbl("LabelRura", 526, 540, 218, 16, "Rura: głębokość / rzędna", true);
            Lbl("LabelSrednicaRury", 756, 540, 66, 16, "Średnica", true);
            Lbl("LabelMaterial", 830, 540, 66, 16, "Materiał", true);
            // Separator under the column headers, spanning 24–896.
            Add(new DSeparator(), "SeparatorWloty", 24, 557, 872, 7);
            // Collects each command button that must report clicks; each row adds three more,
            // giving 8 + 18 = 26.
            var statyczne = new List<System.Windows.Forms.Control> { wyczPrac, btnNum, wskWl, wskSt, rzWl, rzDna, wyczSt, wyczWl };
            for (int i = 0; i < Wierszy; i++)
            {
                int y = 566 + i * 34;
                int pierwsze = 18 + 5 * i; // TextBox18–47 to piątki pól wiersza: Y, X, głębokość, materiał, średnica
                Lbl("LabelWiersz" + (i + 1), 24, y, 20, 26, (i + 1) + ".", true);
                // Name fields are TextBox12–17, one per row.
                var nazwa = Add(new DInput(), "TextBox" + (12 + i), 46, y, 112, 26);                 // nazwa wlotu/wylotu
                // GraphicButton13–18 read the name; the same row also holds GraphicButton2–7 for
                // picking and 19–24 for reading a value.
                var btnNazwa = Pobierz("GraphicButton" + (13 + i), 162, y, "Pobierz nazwę z napisu na rysunku");
                Wiersz(nazwa, btnNazwa);
                // Group names are unique per row ("k0", "r0", …), so each row's pairs are kept
                // apart from other rows'.
                string grK = "k" + i, grR = "r" + i;
                // Direction pairs take OptionButton10–21 (10 + 2i and 11 + 2i); the depth/level
                // pairs below take 22–33.
                Add(new DRadio { Checked = true, First = true, Grupa = grK, Subtelny = true }, "OptionButton" + (10 + 2 * i), 200, y, 52, 26, "wlot");
                Add(new DRadio { Last = true, Grupa = grK, Subtelny = true }, "OptionButton" + (11 + 2 * i), 252, y, 52, 26, "wylot");
                // X takes pierwsze + 1 and Y takes pierwsze, the reverse of the on-screen order.
                Wspolrzedna("TextBox" + (pierwsze + 1), 316, y, "X", 82);                            // X wlotu/wylotu
                Wspolrzedna("TextBox" + pierwsze, 402, y, "Y", 82);                                  // Y wlotu/wylotu
                var wsk = Wskaz("GraphicButton" + (2 + i), 488, y, "Wskaż na rysunku współrzędne wlotu/wylotu nr " + (i + 1));
                Add(new DRadio { Checked = true, First = true, Grupa = grR, Subtelny = true }, "OptionButton" + (22 + 2 * i), 526, y, 54, 26, "głęb.");
                Add(new DRadio { Last = true, Grupa = grR, Subtelny = true }, "OptionButton" + (23 + 2 * i), 580, y, 54, 26, "rzędna");
                // Depth or level field at pierwsze + 2, e.g. TextBox20 in the first row.
                Add(new DInput { Jednostka = "m", Liczby = DInput.TrybLiczb.ZeZnakiem }, "TextBox" + (pierwsze + 2), 638, y, 76, 26);  // głębokość rury
                var rzWlot = Pobierz("GraphicButton" + (19 + i), 718, y, "Pobierz wartość z napisu na rysunku");
                // Diameter takes pierwsze + 4 although it is shown before material at pierwsze +
                // 3: the first row uses TextBox22 for diameter and TextBox21 for material.
                Add(new DInput { Jednostka = "mm", Liczby = DInput.TrybLiczb.Dodatnie }, "TextBox" + (pierwsze + 4), 756, y, 66, 26);
                Add(new DInput(), "TextBox" + (pierwsze + 3), 830, y, 66, 26);                       // materiał rury
                statyczne.Add(btnNazwa);
                statyczne.Add(wsk);
                statyczne.Add(rzWlot);
            }

            // Anuluj is handed to the base's Anuluj property and gets its click handler separately
            // below, not through statyczne.
            var anuluj = Btn("TextButton2", 664, 786, 100, 32, "Anuluj");
            var utworz = Btn("TextButton1", 772, 786, 136, 32, "Utwórz kartę", "Sprawdź dane i wskaż punkt początkowy karty na rysunku", primary: true);
            utworz.Znak = IkonaUtworz;
            Anuluj = anuluj;
            Zapamietuj(polowe, kameralne);

            Stretch();
            Click(utworz);
            Click(anuluj);
            foreach (var c in statyczne) Click(c);
        }

        /// <summary>Wiersz współrzędnych: pole X i Y oznaczone literami.</summary>
        private void Wspolrzedna(string nazwa, int x, int y, string os, int w = 100)
        {
            // Coordinate input: the axis letter is shown as text through Znak with ZnakTekst, and
            // the height is fixed at 26.
            Add(new DInput { Znak = os, ZnakTekst = true, Liczby = DInput.TrybLiczb.ZeZnakiem }, nazwa, x, y, w, 26);
        }

        /// <summary>Przycisk wskazania punktu na rysunku.</summary>
        private System.Windows.Forms.Button Wskaz(string nazwa, int x, int y, string tip)
        {
            // A 26 × 26 button without text; the glyph is drawn by Ikona.
            var b = Btn(nazwa, x, y, 26, 26, "", tip);
            // The glyph rectangle is inflated by 4 px on every side, making it 8 px larger than r
            // in each dimension; the colour follows Enabled on each paint.
            b.Ikona = (g, r, linia, tekst) =>
                Theme.RysujZnakPogrubiony(g, System.Drawing.Rectangle.Inflate(r, 4, 4),
                    "\uE707", b.Enabled ? Theme.AkcentIkony : Theme.Disabled, 11f, 0.6f);
            return b;
        }

        /// <summary>Przycisk pobrania wartości z napisu na rysunku (ikona mapy z napisem).</summary>
        private System.Windows.Forms.Button Pobierz(string nazwa, int x, int y, string tip)
        {
            var b = Btn(nazwa, x, y, 26, 26, "", tip);
            b.Ikona = Ikony.MapaTekst;
            return b;
        }

        /// <summary>Ikona i linia w tytule sekcji.</summary>
        private static void Sekcja(DCard k, string znak,
            Action<Graphics, Rectangle, Color> rysunek = null)
        {
            // Three of the four card sections pass a glyph string; the manhole section passes null
            // together with a drawing delegate.
            k.Znak = znak;
            k.RysunekZnaku = rysunek;
            k.Linia = true;
        }

        /// <summary>Przycisk czyszczenia sekcji karty (prawy górny róg).</summary>
        private System.Windows.Forms.Button Wyczysc(string nazwa, int y, string tip)
        {
            // Right-aligned: 812 + 84 = 896, the content edge, and 2 px below the section's top y.
            var b = Btn(nazwa, 812, y + 2, 84, 21, "Wyczyść", tip);
            b.Znak = "\uE74D";   // Delete
            b.Usuwanie = true;
            return b;
        }

        private void Click(System.Windows.Forms.Control c)
        {
            // Enabled is checked at click time, so a control disabled after construction fires
            // nothing.
            c.Click += (s, e) => { if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked"); };
        }

        /// <summary>
        /// Order sets the 1-based index passed to Ikony.Wlaz and the names OptionButton1–5.
        /// </summary>
        private static readonly (string nazwa, string podpowiedz)[] Wlazy =
        {
            ("Jak studnia", "Właz w środku – taki sam jak studnia"),
            ("Większy", "Właz w środku – większy od studni"),
            ("Mniejszy", "Właz w środku – mniejszy od studni"),
            ("Z prawej", "Właz po prawej stronie, patrząc z biegiem spadku (w stronę wylotu)"),
            ("Z lewej", "Właz po lewej stronie, patrząc z biegiem spadku (w stronę wylotu)"),
        };
    }

    /// <summary>Podział sekcyjny planu sytuacyjno-wysokościowego (Form9).</summary>
    internal sealed class PodzialSekcyjnyForm : NuiForm
    {
        private const string Title = "NORREMEX – Podział sekcyjny";
        private const int W = 420, H = 242;

        /// <summary>Czcionka nazw skal.</summary>
        private const float CzcionkaSkali = 11f;

        public PodzialSekcyjnyForm() : base("Form9", Title, W, H)
        {
            // Both frames span 12–408 in a 420-wide form.
            var skala = Frame("FrameSkala", 12, 10, 396, 94, "Skala sekcji");
            skala.RysunekZnaku = Ikony.Sekcje;
            skala.Linia = true;
            var statyczne = new List<System.Windows.Forms.Control>();
            // Five 68-px scale buttons sit on a 76-px step; the last spans 328–396.
            for (int i = 0; i < Skale.Length; i++)
            {
                // Named TextButton1–5 and captioned with the scale, e.g. 1:500 for the first.
                var b = Btn("TextButton" + (i + 1), 24 + i * 76, 40, 68, 52, "1:" + Skale[i],
                    "Sekcja mapy 1:" + Skale[i] + " (układ 2000) – wskazuj punkty na rysunku, Enter kończy");
                // Each scale button gets its own bold font in the base's FontName.
                b.Font = new System.Drawing.Font(FontName, CzcionkaSkali, FontStyle.Bold);
                statyczne.Add(b);
            }

            var krzyz = Frame("FrameKrzyz", 12, 112, 396, 76, "Siatka krzyży");
            krzyz.RysunekZnaku = Ikony.KrzyzOpis;
            krzyz.Linia = true;
            // TextButton6 spans the frame's full content width, 24–396.
            var opisz = Btn("TextButton6", 24, 142, 372, 34, "Opisz krzyż",
                "Wskazuj środki krzyży siatki – opis współrzędnych X, Y; Enter kończy");
            opisz.RysunekZnaku = Ikony.KrzyzOpis;
            statyczne.Add(opisz);

            // Unlike the card form, Anuluj here reports through the same Click loop as the other
            // buttons.
            var anuluj = Btn("TextButton7", 308, 198, 100, 32, "Anuluj");
            Anuluj = anuluj;
            statyczne.Add(anuluj);

            Stretch();
            foreach (var c in statyczne) Click(c);
        }

        private void Click(System.Windows.Forms.Control c)
        {
            // Uses the same enabled check and Fire call as the card form's Click.
            c.Click += (s, e) => { if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked"); };
        }

        /// <summary>Skale sekcji podziału (mianownik).</summary>
        private static readonly string[] Skale = { "500", "1000", "2000", "5000", "10000" };
    }
}
