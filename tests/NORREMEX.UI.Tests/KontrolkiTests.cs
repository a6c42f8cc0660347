/*
 * These tests check the custom WinForms controls by driving them without a user. Protected
 * handlers such as ProcessDialogKey, OnKeyDown, OnPaint and OnKeyPress are called through
 * reflection. The modal Komunikat dialog is answered from a timer that ticks inside the dialog's
 * own message loop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace NORREMEX.UI.Tests;

public class KontrolkiTests
{
    // Komunikat.Pokaz pokazuje okno modalnie; zegar działa w jego pętli komunikatów i „naciska” klawisz.
    static int Pokaz(int flagi, Action<Form> akcja)
    {
        // A WinForms Timer ticks on the UI thread, so it keeps firing while the modal dialog's
        // loop runs.
        var zegar = new Timer { Interval = 50 };
        zegar.Tick += (s, e) =>
        {
            var f = Application.OpenForms.OfType<Komunikat>().FirstOrDefault();
            // Ticks that come before the dialog appears just wait for the next one.
            if (f == null || !f.Visible) return;
            // The timer is stopped before the action runs, so the action runs only once per
            // dialog.
            zegar.Stop();
            akcja(f);
        };
        zegar.Start();
        // The finally block disposes the timer even if Pokaz throws.
        try { return Komunikat.Pokaz("Treść", "Tytuł", flagi); }
        finally { zegar.Dispose(); }
    }

    /// <summary>
    /// The flags and results follow the Win32 MessageBox values: 0/1/3/4 choose OK, OK-Cancel,
    /// Yes-No-Cancel or Yes-No, 0x100 and 0x200 pick the second or third button as default, and the
    /// results are 1 OK, 2 Cancel and 7 No. With Yes-No there is no Cancel, so Escape also returns
    /// 7.
    /// </summary>
    [Theory]
    [InlineData(0x000, "OK", "OK", 1, 1)]
    [InlineData(0x001, "OK Anuluj", "OK", 1, 2)]
    [InlineData(0x103, "Tak Nie Anuluj", "Nie", 7, 2)]
    [InlineData(0x204, "Tak Nie", "Nie", 7, 7)]   // przycisk domyślny poza zestawem — ostatni
    public void Komunikat_przyciski_domyslny_i_Escape_wedlug_flag(int flagi, string przyciski, string domyslny, int enter, int esc)
    {
        string napisy = null, wyrozniony = null;
        int wynikEnter = Pokaz(flagi, f =>
        {
            // Sorting by Left gives the buttons in on-screen order; Primary marks the default one.
            var b = f.Controls.OfType<DButton>().OrderBy(x => x.Left).ToList();
            napisy = string.Join(" ", b.Select(x => x.Text));
            wyrozniony = string.Join(" ", b.Where(x => x.Primary).Select(x => x.Text));
            typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(f, new object[] { Keys.Enter });
        });
        // Escape is tested in a second, separate dialog because Enter has already closed the
        // first.
        int wynikEsc = Pokaz(flagi, f => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(f, new object[] { new KeyEventArgs(Keys.Escape) }));
        Assert.Equal((przyciski, domyslny, enter, esc), (napisy, wyrozniony, wynikEnter, wynikEsc));
    }

    [Fact]
    public void DButton_usuwania_rysuje_wlasny_znak()
    {
        Rectangle? znak = null;
        // The RysunekZnaku callback records the rectangle it receives; the test checks only that
        // painting a button with Usuwanie set calls it.
        using var b = new DButton { Usuwanie = true, Text = "Wyczyść", Size = new Size(84, 21), RysunekZnaku = (g, r, c) => znak = r };
        using var obraz = new Bitmap(84, 21);
        using var g = Graphics.FromImage(obraz);
        typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(b, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, 84, 21)) });
        Assert.NotNull(znak);
    }

    [Theory]
    [InlineData("", "1.4.40", "Historia zmian programu NORREMEX (zainstalowana wersja 1.4.40)")]
    [InlineData("1.4.4", "1.4.40", "Nowości w wersjach 1.4.38 – 1.4.40:")]   // numerycznie 4 < 38; od wyłączone, do włączone
    [InlineData("1.4.40", "1.4.52", "Nowości w wersji 1.4.51:")]
    [InlineData("1.4.51", "1.4.60", "Nowości w wersji 1.4.60:")]            // brak wersji w przedziale
    public void DNowosci_wybiera_wersje_z_przedzialu(string od, string doW, string tytul)
    {
        string plik = Path.GetTempFileName();
        // The changelog lists versions out of order, including 1.5.0, and versions are compared
        // numerically. For example, "1.4.4" to "1.4.40" selects 1.4.38 and 1.4.40 but not 1.4.4 or
        // 1.5.0.
        File.WriteAllText(plik, "# opis zmian\n## 1.4.4 | 2024-01-02\n+ a\n## 1.4.38\n* b\n## 1.5.0\n- c\n## 1.4.51\nd\n## 1.4.40\n+ e\n   dalej e\n");
        try
        {
            string wynik = null;
            var n = new DNowosci();
            n.Wczytano += t => wynik = t;
            // Setting Text to "path | from | to" loads the file. The assertion relies on Wczytano
            // having fired by the time the setter returns, which is why the handler is attached
            // first.
            n.Text = plik + " | " + od + " | " + doW;
            Assert.Equal(tytul, wynik);
        }
        finally { File.Delete(plik); }
    }

    static DInput Pole(string tryb, string tekst) =>
        new DInput { Liczby = (DInput.TrybLiczb)Enum.Parse(typeof(DInput.TrybLiczb), tryb), Text = tekst };

    [Theory]
    [InlineData("Brak", "x = -12,5 mm", "x = -12,5 mm")]
    [InlineData("Calkowite", "x = -12,5 mm", "12")]
    [InlineData("Dodatnie", "x = -12,5 mm", "12.5")]
    [InlineData("ZeZnakiem", "x = -12,5 mm", "-12.5")]
    [InlineData("ZeZnakiem", "brak", "")]
    public void DInput_wyciaga_liczbe_z_nadanego_tekstu(string tryb, string tekst, string wynik)
    {
        Assert.Equal(wynik, Pole(tryb, tekst).Text);
    }

    [Theory]
    [InlineData("Dodatnie", "1", ',', "1.")]      // przecinek wpisany jako kropka
    [InlineData("Dodatnie", "1.5", '.', "1.5")]
    [InlineData("Dodatnie", "", '-', "")]
    [InlineData("ZeZnakiem", "", '-', "-")]
    [InlineData("ZeZnakiem", "-1", '-', "-1")]
    [InlineData("Brak", "x", '-', "x-")]
    public void DInput_przepuszcza_tylko_znaki_liczby(string tryb, string tekst, char znak, string wynik)
    {
        var pole = Pole(tryb, tekst).Controls.OfType<TextBox>().Single();
        // Moving the caret to the end makes the tested key act as an append.
        pole.SelectionStart = pole.Text.Length;
        var e = new KeyPressEventArgs(znak);
        // The rows show the filter's rules: a comma is stored as a dot, a minus is refused in
        // Dodatnie and refused again in ZeZnakiem after "-1", and Brak allows any character.
        typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pole, new object[] { e });
        // Znak nieobsłużony wstawiłoby samo pole tekstowe.
        Assert.Equal(wynik, e.Handled ? pole.Text : pole.Text + znak);
    }

    [Theory]
    [InlineData(true, false, "acbefd")]
    [InlineData(true, true, "cbeafd")]     // liczby (z przecinkiem) przed tekstem
    [InlineData(false, true, "dfabec")]    // malejąco: tekst przed liczbami, równe w pierwotnej kolejności
    public void DListView_sortuje_tekstowo_i_liczbowo(bool rosnaco, bool liczbowo, string kolejnosc)
    {
        var lv = new DListView();
        lv.Columns.Add("w");
        lv.Columns.Add("id");
        // Text ascending gives "10", "2,5", "9", "9", "A", "b" (a c b e f d). Numeric ascending
        // puts 2.5, 9, 9 and 10 before the text rows. Descending puts text first and keeps the two
        // 9s in their original order, b before e.
        foreach (var (w, id) in new[] { ("10", "a"), ("9", "b"), ("2,5", "c"), ("b", "d"), ("9", "e"), ("A", "f") })
            lv.Items.Add(new ListViewItem(new[] { w, id }));
        lv.Sortuj(0, rosnaco, liczbowo);
        Assert.Equal(kolejnosc, string.Concat(lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text)));
    }
}
