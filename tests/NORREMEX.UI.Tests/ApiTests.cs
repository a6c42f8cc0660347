using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCADStandIn;
using Xunit;

namespace NORREMEX.UI.Tests
{
    /// <summary>Funkcje nui-… wywoływane tak jak z linii poleceń AutoCAD-a (NETLOAD wtyczki, potem LISP).</summary>
    public class ApiTests
    {
        /// <summary>
        /// The static constructor loads the plugin assembly once, before the first test in this
        /// class runs, so every nui- function is registered.
        /// </summary>
        static ApiTests() => Lisp.Load(typeof(Api).Assembly);

        /// <summary>Wynik wyrażenia LISP-u, jak go drukuje linia poleceń.</summary>
        private static string L(string wyrazenie) => Lisp.Evaluate(wyrazenie);

        /// <summary>Co akcja dopisała do linii poleceń.</summary>
        private static string Linia(Action a)
        {
            // The log length is remembered before the action and only the suffix is returned.
            // Output from earlier tests therefore does not leak into the comparison.
            int n = Lisp.Log.Length;
            a();
            return Lisp.Log.ToString(n, Lisp.Log.Length - n);
        }

        private static void Czekaj(Func<bool> warunek)
        {
            // Reaching the five-second limit does not fail the test by itself; the assertion that
            // follows reports the failure.
            var s = Stopwatch.StartNew();
            while (!warunek() && s.ElapsedMilliseconds < 5000) Application.DoEvents();
        }

        [Fact]
        public void Okno_i_paleta_pokazuja_sie_i_zamykaja()
        {
            string linia = Linia(() =>
            {
                // Form7 and Form3 take the same path. Show and IsActive both print T, Close prints
                // nil, and IsActive afterwards prints nil.
                foreach (string f in new[] { "Form7", "Form3" })
                {
                    Assert.Equal("T", L("(nui-Form-Show \"" + f + "\")"));
                    Assert.Equal("T", L("(nui-Form-IsActive \"" + f + "\")"));
                    Assert.Equal("nil", L("(nui-Form-Close \"" + f + "\")"));
                    Assert.Equal("nil", L("(nui-Form-IsActive \"" + f + "\")"));
                }
            });
            // An empty capture is not required, only that no "NORREMEX:" error message was written
            // during the four calls.
            Assert.DoesNotContain("NORREMEX:", linia);
        }

        [Fact]
        public void Zegar_okna_wola_OnTimer_od_razu_a_zatrzymany_nie()
        {
            int ile = 0;
            // Handlers are looked up by the name c:<form>#OnTimer, so registering this name
            // catches Form9's timer ticks.
            Lisp.Register("c:Form9#OnTimer", rb => { ile++; return null; });
            L("(nui-Form-StartTimer \"Form9\" 1)");
            Czekaj(() => ile > 0);
            Assert.Equal(1, ile);
            // The timer is restarted with 30 and stopped before any messages are pumped. The
            // following 200 ms of pumping must leave the count at 1, proving the stopped timer
            // delivers nothing.
            L("(nui-Form-StartTimer \"Form9\" 30)");
            L("(nui-Form-StopTimer \"Form9\")");
            var s = Stopwatch.StartNew();
            while (s.ElapsedMilliseconds < 200) Application.DoEvents();
            Assert.Equal(1, ile);
        }

        [Fact]
        public void Kontrolki_tekst_podpis_wartosc_dostepnosc_widocznosc_i_obrazek()
        {
            L("(nui-Form-Show \"Form4\")");
            Assert.True(Nui.Ctrl("Form4/LabelKolor").Visible);
            L("(nui-Control-SetText \"Form4/TextBox2\" \"punkty\")");
            L("(nui-Control-SetCaption \"Form4/LabelWstaw\" \"Opis:\")");
            L("(nui-Control-SetValue \"Form4/CheckBox4\" 0)");
            L("(nui-Control-SetEnabled \"Form4/TextButton2\" nil)");
            L("(nui-Control-SetVisible \"Form4/LabelKolor\" nil)");
            // Text values come back quoted, as the command line prints strings. SetValue 0 on the
            // checkbox reads back as "0".
            Assert.Equal(("\"punkty\"", "\"Opis:\"", "0", false, false),
                (L("(nui-Control-GetText \"Form4/TextBox2\")"), L("(nui-Control-GetCaption \"Form4/LabelWstaw\")"),
                 L("(nui-Control-GetValue \"Form4/CheckBox4\")"), Nui.Ctrl("Form4/TextButton2").Enabled, Nui.Ctrl("Form4/LabelKolor").Visible));

            // Obrazek symbolu: kod 2001 to wiersz 1 listy zakładki BDOT okna wyboru symbolu.
            L("(nui-ListView-FillList \"Form5/ListView2\" '((\"Latarnia\" 0) (\"Hydrant\" 0)))");
            // The same button is set twice: 2001 shows "Hydrant" from the list filled above, and
            // 1000 shows "Brak".
            L("(nui-Control-SetPicture \"Form4/GraphicButton6\" 2001)");
            Assert.Equal("Hydrant", Nui.Ctrl("Form4/LabelSymbol").Text);
            L("(nui-Control-SetPicture \"Form4/GraphicButton6\" 1000)");
            Assert.Equal("Brak", Nui.Ctrl("Form4/LabelSymbol").Text);
            L("(nui-Control-SetPicture \"Form10/PictureBox1\" 3004)");
            Assert.NotNull(((PictureBox)Nui.Ctrl("Form10/PictureBox1")).Image);
            L("(nui-Control-SetVisible \"Form4/LabelKolor\" T)");
            Assert.True(Nui.Ctrl("Form4/LabelKolor").Visible);
            L("(nui-Form-Close \"Form4\")");
        }

        [Fact]
        public void Listy_rozwijane_i_lista_kolorow()
        {
            // The number 5 among the strings is not counted as an item. FindStringExact "C" gives
            // 2, the index of "c", which also shows that the search ignores letter case. GetLBText
            // 3 is nil because only three items remain.
            L("(nui-Control-SetList \"Form4/ComboBox1\" \"a\" \"b\" 5 \"c\")");
            L("(nui-ComboBox-SetCurSel \"Form4/ComboBox1\" 1)");
            Assert.Equal(("1", "2", "\"a\"", "nil", "\"b\""),
                (L("(nui-ComboBox-GetCurSel \"Form4/ComboBox1\")"), L("(nui-ComboBox-FindStringExact \"Form4/ComboBox1\" \"C\")"),
                 L("(nui-ComboBox-GetLBText \"Form4/ComboBox1\" 0)"), L("(nui-ComboBox-GetLBText \"Form4/ComboBox1\" 3)"),
                 L("(nui-ComboBox-GetEBText \"Form4/ComboBox1\")")));
            // Nowa lista zachowuje wybór o tym samym tekście (bez względu na wielkość liter).
            L("(nui-Control-SetList \"Form4/ComboBox1\" \"x\" \"B\")");
            Assert.Equal("1", L("(nui-ComboBox-GetCurSel \"Form4/ComboBox1\")"));
            L("(nui-ComboBox-Clear \"Form4/ComboBox1\")");
            // After Clear, FindStringExact answers -1, whereas GetLBText out of range answers nil.
            Assert.Equal("-1", L("(nui-ComboBox-FindStringExact \"Form4/ComboBox1\" \"x\")"));

            L("(nui-ImageComboBox-SetCurSel \"Form4/ImageCombo1\" 4)");
            // Selecting index 4 in the colour combo gives ACI 5 in its Aci property.
            Assert.Equal(("4", 5), (L("(nui-ImageComboBox-GetCurSel \"Form4/ImageCombo1\")"), ((ColorCombo)Nui.Ctrl("Form4/ImageCombo1")).Aci));
        }

        [Fact]
        public void Lista_wypelnianie_dodawanie_usuwanie_wybor_obrazki_sortowanie_kolumny()
        {
            const string lv = "\"Form11/ListView1\"";
            L("(nui-Form-Show \"Form11\")");
            L("(nui-ListView-AddColumns " + lv + " '((\"Nr\" 0 60) (\"X\" 1 80) (\"Y\" 2 80)))");
            // Each row lists its text, its image index and then its subitems. The empty row ()
            // adds nothing, so the count is 3, not 4.
            L("(nui-ListView-FillList " + lv + " '((\"2\" 0 \"10\" \"5\") (\"10\" 1 \"2\" \"7\") () (\"1\" 0 \"3\" \"1\")))");
            Assert.Equal(("3", "3"), (L("(nui-ListView-GetColumnCount " + lv + ")"), L("(nui-ListView-GetCount " + lv + ")")));
            // AddItem returns the new row's index, 3. The image argument 2 is what GetItemImage
            // later reports for that row.
            Assert.Equal("3", L("(nui-ListView-AddItem " + lv + " 2 \"7\" \"1\" \"9\")"));
            L("(nui-ListView-SetItemImage " + lv + " 0 0 1)");
            Assert.Equal(("1", "2"), (L("(nui-ListView-GetItemImage " + lv + " 0)"), L("(nui-ListView-GetItemImage " + lv + " 3)")));

            // Sorting by text puts "10" before "2": the order becomes 1, 10, 2, 7, so row 0 is "1"
            // and row 2 is "2". Sorting numerically afterwards gives 1, 2, 7, 10, so row 3 is
            // "10".
            L("(nui-ListView-SortTextItems " + lv + " 0 T)");
            Assert.Equal("(\"1\" \"3\" \"1\")", L("(nui-ListView-GetRowItems " + lv + " 0)"));
            Assert.Equal("(\"2\" \"10\" \"5\")", L("(nui-ListView-GetRowItems " + lv + " 2)"));
            L("(nui-ListView-SortNumericItems " + lv + " 0 T)");
            Assert.Equal("(\"10\" \"2\" \"7\")", L("(nui-ListView-GetRowItems " + lv + " 3)"));

            L("(nui-ListView-SetCurSel " + lv + " 2)");
            // Row 2 after the numeric sort is the one added with "7". GetSelectedNths lists
            // indices, while GetSelectedItems lists first-column texts.
            Assert.Equal(("2", "1", "(2)", "(\"7\")"),
                (L("(nui-ListView-GetCurSel " + lv + ")"), L("(nui-ListView-GetSelCount " + lv + ")"),
                 L("(nui-ListView-GetSelectedNths " + lv + ")"), L("(nui-ListView-GetSelectedItems " + lv + ")")));
            L("(nui-ListView-DeleteItem " + lv + " 0)");
            // Deleting row 0 leaves 3 rows. Asking for row 9, which does not exist, gives one
            // empty string per column rather than nil.
            Assert.Equal(("3", "(\"\" \"\" \"\")"), (L("(nui-ListView-GetCount " + lv + ")"), L("(nui-ListView-GetRowItems " + lv + " 9)")));
            L("(nui-ListView-Clear " + lv + ")");
            Assert.Equal(("0", "nil"), (L("(nui-ListView-GetCount " + lv + ")"), L("(nui-ListView-GetSelectedNths " + lv + ")")));
            L("(nui-Form-Close \"Form11\")");
        }

        [Fact]
        public void Drzewo_dodaje_rodzicow_i_podaje_wybrany()
        {
            const string t = "\"Form18/ListView1\"";
            L("(nui-Form-Show \"Form18\")");
            // From each sublist only its first string becomes a parent, so "pomijane" is dropped.
            // A plain string argument adds one parent.
            L("(nui-Tree-AddParent " + t + " '((\"a\" \"pomijane\") (\"b\")))");
            L("(nui-Tree-AddParent " + t + " \"c\")");
            Assert.Equal(("3", "nil"), (L("(nui-ListView-GetCount " + t + ")"), L("(nui-Tree-GetSelectedItem " + t + ")")));
            L("(nui-ListView-SetCurSel " + t + " 2)");
            // Looking up the label by the text "b" returns "b", while looking it up by index 1
            // returns nil.
            Assert.Equal(("\"c\"", "\"b\"", "nil"), (L("(nui-Tree-GetSelectedItem " + t + ")"),
                L("(nui-Tree-GetItemLabel " + t + " \"b\")"), L("(nui-Tree-GetItemLabel " + t + " 1)")));
            L("(nui-Tree-Clear " + t + ")");
            Assert.Equal("0", L("(nui-ListView-GetCount " + t + ")"));
            L("(nui-Form-Close \"Form18\")");
        }

        [Fact]
        public void Komunikat_zwraca_kod_przycisku()
        {
            // The message box is modal, so the test cannot click it afterwards. Instead, a
            // WinForms timer polls every 50 ms for a visible Komunikat and presses its "Nie"
            // button from inside the modal loop.
            var zegar = new Timer { Interval = 50 };
            zegar.Tick += (s, e) =>
            {
                var f = Application.OpenForms.OfType<Komunikat>().FirstOrDefault(k => k.Visible);
                if (f == null) return;
                zegar.Stop();
                f.Controls.OfType<Button>().First(b => b.Text == "Nie").PerformClick();
            };
            zegar.Start();
            // Style 4 is the Win32 Yes/No button set, and 7 is the Win32 code for No.
            try { Assert.Equal("7", L("(nui-MessageBox \"Usunąć punkty?\" \"NORREMEX\" 4)")); }
            finally { zegar.Dispose(); }
        }

        [Fact]
        public void Zdarzenia_trafiaja_do_LISP_u_przez_linie_polecen_albo_wprost()
        {
            L("(nui-Form-Show \"Form7\")");
            string linia = Linia(() =>
            {
                ((Button)Nui.Ctrl("Form7/TextButton1")).PerformClick();
                var ch = (CheckBox)Nui.Ctrl("Form7/CheckBox2");
                ch.Checked = false;
                // CheckBox has no public PerformClick, so OnClick is invoked by reflection. It
                // toggles the box that was just cleared back to checked, which is why the handler
                // receives 1.
                typeof(CheckBox).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ch, new object[] { EventArgs.Empty });
                // Passing true queues the event as a command-line call. The file name's
                // backslashes and quotes appear escaped in the echoed expression.
                Nui.Fire("Form4", "ListView1", "OnDropFiles", true, "C:\\dane\\\"a\".txt", 2.5);
                // RunPending reports the three queued calls. Each appears in the log as its
                // expression followed by the printed result, nil.
                Assert.Equal(3, Lisp.RunPending());
            });
            Assert.Equal("(c:Form7/TextButton1#OnClicked)\nnil\n(c:Form7/CheckBox2#OnClicked 1)\nnil\n"
                + "(c:Form4/ListView1#OnDropFiles \"C:\\\\dane\\\\\\\"a\\\".txt\" 2.5)\nnil\n", linia);

            // Bez linii poleceń: od razu przez Invoke, z wartościami LISP-u; brak obsługi się pomija.
            object[] argumenty = null;
            Lisp.Register("c:Form1/TextBox6#OnUpdate", rb => { argumenty = rb.AsArray().Select(v => v.Value).ToArray(); return null; });
            L("(nui-Control-SetText \"Form1/TextBox6\" \"12,5 m\")");
            Assert.Equal(new object[] { "12,5 m" }, argumenty);
            argumenty = null;
            // Setting the same text a second time still calls OnUpdate, because argumenty was
            // reset to null and is filled again.
            L("(nui-Control-SetText \"Form1/TextBox6\" \"12,5 m\")");
            Assert.Equal(new object[] { "12,5 m" }, argumenty);
            // Passing false with no handler registered for OnBrakObslugi is expected to complete
            // without an exception or log entry.
            Nui.Fire("Form7", null, "OnBrakObslugi", false, 1);
            L("(nui-Form-Close \"Form7\")");
        }

        [Fact]
        public void Przycisk_opcji_z_LISP_u_i_klikniety_odznacza_reszte_grupy()
        {
            // The two option values are concatenated, so "01" means only OptionButton7 is set.
            string Wartosci() => L("(nui-Control-GetValue \"Form8/OptionButton6\")") + L("(nui-Control-GetValue \"Form8/OptionButton7\")");
            L("(nui-Control-SetValue \"Form8/OptionButton7\" 1)");
            Assert.Equal("01", Wartosci());
            // OnClick is invoked through reflection on OptionButton6, the way a user click would
            // reach it. The result "10" shows the other button in the group was cleared.
            typeof(RadioButton).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Nui.Ctrl("Form8/OptionButton6"), new object[] { EventArgs.Empty });
            Assert.Equal("10", Wartosci());
        }

        [Fact]
        public void Kreator_formatu_wykrywa_kolumny_z_tekstu_przykladu()
        {
            // The sample has two lines of five semicolon-separated fields. The detector sets
            // OptionButton3, puts ";" as the separator, and gives the spin buttons the column
            // numbers 1, 3, 2, 4 and 5 in the order read here.
            L("(nui-Control-SetText \"Form6/TextBox2\" \"P1;7400100.5;5600200.25;101.2;slup\\nP2;7400110.0;5600210.75;100.9;studnia\")");
            Assert.Equal(("1", "\";\"", "1", "3", "2", "4", "5"),
                (L("(nui-Control-GetValue \"Form6/OptionButton3\")"), L("(nui-Control-GetText \"Form6/TextBox1\")"),
                 L("(nui-Control-GetValue \"Form6/SpinButton1\")"), L("(nui-Control-GetValue \"Form6/SpinButton3\")"),
                 L("(nui-Control-GetValue \"Form6/SpinButton2\")"), L("(nui-Control-GetValue \"Form6/SpinButton4\")"),
                 L("(nui-Control-GetValue \"Form6/SpinButton5\")")));
        }

        [Fact]
        public void Zmiana_COLORTHEME_przemalowuje_utworzone_okna()
        {
            // The parent of FrameWstazka is the content area whose background the theme controls.
            // It is compared with Theme.Back before, during and after the theme change.
            Control tresc = Nui.Ctrl("Form7/FrameWstazka").Parent;
            Assert.Equal(Theme.Back, tresc.BackColor);
            try
            {
                // COLORTHEME 0 switches to the dark theme. Windows that already exist, including
                // Form3's tab strip container, must follow it.
                L("(setvar \"COLORTHEME\" 0)");
                Assert.True(Theme.JestCiemny);
                Assert.Equal(Theme.Back, tresc.BackColor);
                Assert.Equal(Theme.Back, Nui.Ctrl("Form3/TabStrip1").Parent.BackColor);
            }
            finally { L("(setvar \"COLORTHEME\" 1)"); }
            Assert.Equal(Theme.Back, tresc.BackColor);
        }

        [Fact]
        public void Bledy_wywolan_daja_komunikat_i_nil()
        {
            // An unknown function name returns null, and its message lands in the log before the
            // captured part, as the final assertion checks.
            Assert.Null(Api.Call("Nieznana", null));
            string linia = Linia(() =>
            {
                Assert.Equal("nil", L("(nui-Control-SetText \"Form7/TextBox1\")"));
                Assert.Equal("nil", L("(nui-Form-IsActive \"Form99\")"));
                Assert.Equal("nil", L("(nui-Control-GetText \"Form7/Brak\")"));
                Assert.Equal("nil", L("(nui-Gml \"zapisz\" \"a.gml\")"));
            });
            // Every error is written as a newline and a "NORREMEX:" message, directly followed by
            // the nil that the call prints.
            Assert.Equal("\nNORREMEX: nui-Control-SetText: za mało argumentów.nil\n\nNORREMEX: brak okna Form99nil\n"
                + "\nNORREMEX: brak kontrolki Form7/Braknil\n\nNORREMEX: nui-Gml: nieznana podkomenda: zapisznil\n", linia);
            Assert.EndsWith("NORREMEX: nui-Nieznana nie jest jeszcze obsługiwana.", Lisp.Log.ToString().Substring(0, Lisp.Log.Length - linia.Length));
        }
    }
}
