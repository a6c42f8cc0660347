/*
 * Four dialog windows built on NuiForm, each laid out entirely in its constructor at fixed pixel
 * positions: server file browser, server login, boundary trim, and overview sketches. User actions
 * are not handled locally but reported through Nui.Fire as the form's Name, the control's name and
 * an event name such as "OnClicked", so the actual work happens wherever Nui routes those events.
 * The sketch form also keeps state between uses: selected controls are passed to Zapamietuj, and
 * the paper choice is saved through ZapiszStan whenever it changes and read back through
 * CzytajStan. Its full paper list is requested lazily, at most once per form instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Pliki z serwera — foldery po lewej, pliki po prawej.</summary>
    internal sealed class PlikiSerweraForm : NuiForm
    {
        private const string Title = "NORREMEX – Pliki z serwera";
        private const int W = 720, H = 480;

        public PlikiSerweraForm() : base("Form14", Title, W, H, true, 12)
        {
            var drzewo = Frame("FrameFoldery", 12, 10, 236, 414, "Foldery");
            drzewo.Znak = "\uED25";
            drzewo.Linia = true;
            var listaFolderow = Add<DListView>(new DListView
            {
                FullRowSelect = true, MultiSelect = false, HideSelection = false,
                HeaderStyle = ColumnHeaderStyle.None,
            }, "TreeControl1", 24, 40, 212, 372);
            listaFolderow.Columns.Add("Folder", 200);
            listaFolderow.NoweKolumny();

            var pliki = Frame("FramePliki", 256, 10, 452, 414, "Pliki");
            pliki.Znak = "\uE753";
            pliki.Linia = true;
            var lv = Add<DListView>(new DListView
            {
                FullRowSelect = true, MultiSelect = false, HideSelection = false,
                HeaderStyle = ColumnHeaderStyle.None,
            }, "ListView1", 268, 40, 428, 372);
            lv.Columns.Add("Plik", 420);
            lv.NoweKolumny();

            var anuluj = Btn("TextButton2", 492, 436, 100, 32, "Anuluj");
            var import = Btn("TextButton1", 600, 436, 108, 32, "Importuj",
                "Wczytaj zaznaczony plik do importu", primary: true);
            Anuluj = anuluj;
            Stretch(new Control[] { drzewo, pliki, listaFolderow, lv }, new Control[] { import, anuluj });

            // SelectedIndexChanged also fires when the selection is cleared, so the empty case
            // returns early. The folder is identified by the item's text, which is sent as both
            // event arguments.
            listaFolderow.SelectedIndexChanged += (s, e) =>
            {
                if (listaFolderow.SelectedItems.Count == 0) return;
                var sciezka = listaFolderow.SelectedItems[0].Text;
                Nui.Fire(Name, "TreeControl1", "OnSelChanged", true, sciezka, sciezka);
            };
            lv.MouseDoubleClick += (s, e) =>
            {
                // HitTest is used so a double-click on empty space in the list, where Item is
                // null, fires nothing. Only the clicked item's index is sent, with 0 as the second
                // argument.
                var h = lv.HitTest(e.Location);
                if (h.Item == null) return;
                Nui.Fire(Name, "ListView1", "OnDblClicked", true, h.Item.Index, 0);
            };
            foreach (Control c in new Control[] { import, anuluj })
            {
                // Since C# 5 a foreach variable is fresh on every pass, so each lambda captures
                // its own button rather than the last one. The Enabled check stops a disabled
                // button from reporting a click.
                c.Click += (s, e) => { if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked", true); };
            }
        }
    }

    /// <summary>Logowanie do serwera.</summary>
    internal sealed class LogowanieForm : NuiForm
    {
        private const string Title = "NORREMEX – Logowanie";
        private const int W = 340, H = 262;

        public LogowanieForm() : base("Form16", Title, W, H, false, 12)
        {
            var c = Frame("FrameLogowanie", 12, 10, 316, 198, "Zaloguj się do serwera");
            c.Znak = "\uE753";
            c.Linia = true;
            Lbl("LabelLogin", 24, 40, 292, 16, "Login", bold: true);
            Add<DInput>(new DInput(), "TextBox1", 24, 58, 292, 28);
            Lbl("LabelHaslo", 24, 94, 292, 16, "Hasło", bold: true);
            // Haslo is set only on the second field, so that field alone is treated as the
            // password input.
            Add<DInput>(new DInput { Haslo = true }, "TextBox2", 24, 112, 292, 28);
            var cz = Add<DCheck>(new DCheck(), "CheckBox1", 24, 150, 292, 22, "Zapamiętaj mnie");
            Tips.SetToolTip(cz, "Kolejne logowania bez podawania danych (logowanie automatyczne)");
            var zaloguj = Btn("TextButton1", 208, 218, 120, 32, "Zaloguj", primary: true);
            // Only Zatwierdz is assigned on this form; no cancel button is created.
            Zatwierdz = zaloguj;
            zaloguj.Click += (s, e) => { if (zaloguj.Enabled) Nui.Fire(Name, zaloguj.Name, "OnClicked", true); };
            Stretch();
        }
    }

    /// <summary>Boundary trim.</summary>
    internal sealed class BoundaryTrimForm : NuiForm
    {
        private const string Title = "NORREMEX – Boundary trim";
        private const int W = 520, H = 404;
        private const string Uwaga = "Obiektów mLine i Wipeout nie da się przyciąć ze względu na ich właściwości – można je pominąć, usunąć albo zamienić na zwykłe linie i przyciąć.";

        public BoundaryTrimForm() : base("Form17", Title, W, H, false, 12)
        {
            var granica = Frame("FrameGranica", 12, 10, 496, 72, "Granica ucięcia");
            granica.Znak = "\uE707";
            granica.Linia = true;
            // The field is read-only and starts with the prompt text, so it changes only when the
            // boundary is picked with the button beside it.
            var pole = Add<DInput>(new DInput { ReadOnly = true }, "TextBox1", 24, 40, 330, 28, "wybierz granicę ucięcia");
            var wskaz = Btn("TextButton3", 358, 40, 138, 28, "Wskaż z mapy",
                "Wskaż na rysunku zamkniętą polilinię – granicę ucięcia");
            wskaz.Znak = "\uE707";
            Wiersz(pole, wskaz);

            var metoda = Frame("FrameMetoda", 12, 90, 496, 132, "Metoda przycięcia");
            metoda.Znak = "\uE8C6";
            metoda.Linia = true;
            Lbl("LabelUsun", 24, 120, 472, 16, "Przytnij i usuń obiekty", bold: true);
            // The four method options form two rows of two. The first row trims and removes, the
            // second only trims, and each row offers outside or inside the boundary. All four
            // share Grupa "metoda", while the next frame's options use "obiekty"; First and Last
            // mark the ends of each row.
            Add<DRadio>(new DRadio { Checked = true, First = true, Grupa = "metoda" }, "OptionButton4", 24, 138, 236, 28, "na zewnątrz granicy");
            Add<DRadio>(new DRadio { Last = true, Grupa = "metoda" }, "OptionButton5", 260, 138, 236, 28, "wewnątrz granicy");
            Lbl("LabelTylko", 24, 172, 472, 16, "Tylko przytnij obiekty (bez usuwania)", bold: true);
            Add<DRadio>(new DRadio { First = true, Grupa = "metoda" }, "OptionButton6", 24, 190, 236, 28, "na zewnątrz granicy");
            Add<DRadio>(new DRadio { Last = true, Grupa = "metoda" }, "OptionButton7", 260, 190, 236, 28, "wewnątrz granicy");

            var obiekty = Frame("FrameObiekty", 12, 230, 496, 114, "Obiekty, których nie można przyciąć");
            obiekty.Znak = "\uE946";
            obiekty.Linia = true;
            Add<DRadio>(new DRadio { Checked = true, First = true, Grupa = "obiekty" }, "OptionButton1", 24, 260, 120, 28, "Zignoruj");
            Add<DRadio>(new DRadio { Grupa = "obiekty" }, "OptionButton2", 144, 260, 110, 28, "Usuń");
            Add<DRadio>(new DRadio { Last = true, Grupa = "obiekty" }, "OptionButton3", 254, 260, 242, 28, "Konwertuj na linie i przytnij");
            // The note wraps inside a fixed 472x36 box, because AutoSize is off, and uses the
            // dimmer theme colour.
            Add<DLabel>(new DLabel { Zawijaj = true, AutoSize = false }, "LabelUwaga", 24, 296, 472, 36, Uwaga)
                .ForeColor = Theme.TextDim;

            var anuluj = Btn("TextButton2", 300, 360, 100, 32, "Anuluj");
            var wykonaj = Btn("TextButton1", 408, 360, 100, 32, "Wykonaj",
                "Przytnij obiekty do wskazanej granicy", primary: true);
            Zatwierdz = wykonaj;
            Anuluj = anuluj;
            Stretch();
            // The "Wskaż z mapy" button is wired the same way as the two bottom buttons and fires
            // OnClicked under its own name.
            foreach (Control c in new Control[] { wykonaj, anuluj, wskaz })
                Klik(c);
        }

        /// <summary>
        /// Adds a click handler that reports OnClicked for the control only while it is enabled.
        /// </summary>
        private void Klik(Control c)
        {
            c.Click += (s, e) => { if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked", true); };
        }
    }

    /// <summary>Szkice przeglądowe.</summary>
    internal sealed class SzkicePrzegladoweForm : NuiForm
    {
        private const string Title = "NORREMEX – Szkice przeglądowe";
        private const int W = 520, H = 602;
        private const string Papier = "ISO_expand_A4_(210.00_x_297.00_MM)";
        private const string BrakZakresu = "wybierz poligon..";
        /// <summary>
        /// Set to true once the paper list has been requested and never reset here. Later shows of
        /// the form or later drop-downs therefore do not ask again.
        /// </summary>
        private bool listaPapierow;

        /// <summary>
        /// Each row becomes a label and an input in the "Dane do tabelki" frame. Rows with
        /// Zapamietaj true (voivodeship, city, and the two person fields) are also handed to
        /// Zapamietuj.
        /// </summary>
        private static readonly (string Nazwa, string Opis, bool Zapamietaj)[] Dane =
        {
            ("TextBox2", "Numer KERG", false),
            ("TextBox3", "Nazwa obiektu", false),
            ("TextBox4", "Data pomiaru", false),
            ("TextBox5", "Województwo", true),
            ("TextBox6", "Miasto", true),
            ("TextBox7", "Obręb", false),
            ("TextBox8", "Osoba wykonująca pomiar", true),
            ("TextBox9", "Osoba sprawdzająca", true),
        };

        public SzkicePrzegladoweForm() : base("Form19", Title, W, H, false, 12)
        {
            // Zakres szkiców
            Frame("FrameZakres", 12, 10, 496, 72, "Zakres szkiców");
            var pole = Add<DInput>(new DInput { ReadOnly = true }, "TextBox1", 24, 40, 344, 28, BrakZakresu);
            var wskaz = Btn("TextButton1", 372, 40, 124, 28, "Wskaż z mapy",
                "Wskaż na rysunku polilinię (poligon) określającą zakres szkiców");
            wskaz.Znak = "\uE707";
            Wiersz(pole, wskaz);

            // Arkusz
            Frame("FrameArkusz", 12, 90, 496, 170, "Arkusz");
            Lbl("LabelPapier", 24, 120, 472, 16, "Rozmiar papieru", bold: true);
            var papier = Add<DCombo>(new DCombo { MaxDropDownItems = 20 },
                "ComboBox1", 24, 138, 472, 26);
            // The combo starts with a single item: the last saved paper if CzytajStan returns one,
            // otherwise the default name. Selecting index 0 makes the combo show a value before
            // the full list arrives.
            papier.Items.Add(CzytajStan("ComboBox1") ?? Papier);
            papier.SelectedIndex = 0;
            Lbl("LabelOrientacja", 24, 172, 260, 16, "Orientacja papieru", bold: true);
            Lbl("LabelSkala", 300, 172, 196, 16, "Skala (papier : teren)", bold: true);
            var aut = Add<DRadio>(new DRadio { Checked = true, First = true }, "OptionButton1", 24, 190, 100, 28, "Automatyczna");
            var pion = Add<DRadio>(new DRadio(), "OptionButton2", 124, 190, 80, 28, "Pionowa");
            var poz = Add<DRadio>(new DRadio { Last = true }, "OptionButton3", 204, 190, 80, 28, "Pozioma");
            Tips.SetToolTip(aut, "Najlepsza orientacja dla każdego szkicu (w jednym zestawie mogą być pionowe i poziome)");
            // Both scale fields accept only positive numbers and start at 1 : 500.
            var skPapier = Add<DInput>(new DInput { Liczby = DInput.TrybLiczb.Dodatnie }, "TextBox10", 300, 190, 90, 28, "1");
            var dwukropek = Lbl("LabelDwukropek", 390, 190, 16, 28, ":", bold: false);
            dwukropek.TextAlign = ContentAlignment.MiddleCenter;
            var skTeren = Add<DInput>(new DInput { Liczby = DInput.TrybLiczb.Dodatnie }, "TextBox11", 406, 190, 90, 28, "500");
            foreach (var skala in new[] { skPapier, skTeren })
            {
                skala.Wyrownanie = HorizontalAlignment.Center;
                skala.CzcionkaPola = new Font(FontName, 11f, FontStyle.Bold);
            }
            var ukryjWarstwy = Add<DCheck>(new DCheck { Checked = true }, "CheckBox1", 24, 226, 472, 22,
                "Ukryj wszystkie warstwy na szkicu przeglądowym");

            // Dane do tabelki
            Frame("FrameDane", 12, 268, 496, 280, "Dane do tabelki");
            // These are the controls whose values are kept between uses: the orientation options,
            // both scale fields, the hide-layers box, and the flagged data fields added in the
            // loop below. The paper combo is saved separately.
            var doZapamietania = new System.Collections.Generic.List<Control>
            {
                aut, pion, poz, skPapier, skTeren, ukryjWarstwy,
            };
            for (int i = 0; i < Dane.Length; i++)
            {
                var (nazwa, opis, zapamietaj) = Dane[i];
                // Rows are 30 px apart. For example, i = 7 (TextBox9) gives y = 508, and with
                // height 26 it ends at 534, inside the frame that ends at 268 + 280 = 548.
                int y = 298 + i * 30;
                Lbl("Label" + nazwa, 24, y, 200, 26, opis);
                var poleDanych = Add<DInput>(new DInput(), nazwa, 228, y, 268, 26);
                if (zapamietaj)
                    doZapamietania.Add(poleDanych);
                if (nazwa == "TextBox4")
                    Tips.SetToolTip(poleDanych, "np. 04.11.2026");
            }

            var anuluj = Btn("TextButton3", 300, 558, 100, 32, "Anuluj");
            var wykonaj = Btn("TextButton2", 408, 558, 100, 32, "Wykonaj", primary: true);
            Zatwierdz = wykonaj;
            Anuluj = anuluj;
            Zapamietuj(doZapamietania.ToArray());

            // Zmiana papieru — od razu zapamiętaj, nie czekaj na Wykonaj.
            papier.SelectedIndexChanged += (s, e) =>
            {
                // SelectedIndex is -1 when the selection is cleared; that case is not saved, so an
                // empty text never overwrites the stored paper.
                if (papier.SelectedIndex >= 0)
                    ZapiszStan("ComboBox1", papier.Text);
            };

            Stretch();
            // The list is requested when the form becomes visible and again on drop-down,
            // whichever comes first. The listaPapierow flag turns every later call into a no-op.
            Root.VisibleChanged += (s, e) => { if (Root.Visible) WczytajPapiery(); };
            papier.DropDown += (s, e) => WczytajPapiery();
            Klik(wskaz);
            Klik(wykonaj);
            Klik(anuluj);
        }

        private void WczytajPapiery()
        {
            // The flag is set only after the request is actually sent, so calls deferred by the
            // LISP check below still go through later.
            if (listaPapierow) return;
            // Nie w trakcie poprzedniego wywołania LISP.
            if (Nui.LispDepth > 0)
            {
                // This is a WinForms Timer, so Tick runs on the UI thread. It fires once, stops
                // and disposes itself, then retries; the check repeats every 100 ms until
                // LispDepth drops to 0.
                var czekaj = new Timer { Interval = 100 };
                czekaj.Tick += (s, e) => { czekaj.Stop(); czekaj.Dispose(); WczytajPapiery(); };
                czekaj.Start();
                return;
            }
            listaPapierow = true;
            Nui.Fire(Name, "ComboBox1", "OnDropDown", false);
        }

        /// <summary>
        /// Same click wiring as in BoundaryTrimForm: OnClicked is reported only while the control
        /// is enabled.
        /// </summary>
        private void Klik(Control c)
        {
            c.Click += (s, e) => { if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked", true); };
        }
    }
}
