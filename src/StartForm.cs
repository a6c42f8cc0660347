/*
 * Builds the welcome window that explains where the ribbon tab is, with two settings checkboxes
 * and three buttons. Every button forwards OnClicked through Nui.Fire, and each checkbox forwards
 * its state as an extra argument. The window only reports actions and keeps no state of its own.
 */
using System.Windows.Forms;

namespace NORREMEX.UI
{
	/// <summary>
	/// Ekran powitalny (Form7): opis karty NORREMEX na wstążce AutoCAD-a z obrazkiem, ustawienia
	/// (automatyczne aktualizacje, log konsoli) i przyciski „Co nowego”, „Zamknij” i „Dodaj zakładkę”.
	/// </summary>
	internal sealed class StartForm : NuiForm
	{
		private const string Title = "NORREMEX";
		private const int W = 560;
		private const int H = 424;
		private const string Opis = "Narzędzia NORREMEX są na wstążce AutoCAD-a, na karcie „Narzędzia geodezyjne”:";
		private const string Brak = "Nie masz tej karty? Dodaj ją automatycznie przyciskiem „Dodaj zakładkę”.";

		public StartForm() : base("Form7", Title, W, H, false, 12)
		{
			var fWst = Frame("FrameWstazka", 12, 10, 536, 274, "Wstążka AutoCAD-a", false);
			fWst.Znak = "\uE946"; fWst.Linia = true;
			Lbl("LabelOpis", 24, 40, 512, 20, Opis, false);
			Add<DObraz>(new DObraz { Oryginal = true, Image = Obrazy.Wstazka() },
				"PictureWstazka", 24, 64, 512, 174);
			Lbl("LabelBrak", 24, 246, 512, 28, Brak);

			var fUst = Frame("FrameUstawienia", 12, 292, 536, 80, "Ustawienia", false);
			fUst.Znak = "\uE713"; fUst.Linia = true;
			var chAktualizacje = Add<DCheck>(new DCheck(), "CheckBox1", 24, 322, 250, 22, "Automatyczne aktualizacje");
			var chLog = Add<DCheck>(new DCheck(), "CheckBox2", 286, 322, 250, 22, "Log konsoli");
			Tips.SetToolTip(chAktualizacje, "Sprawdzaj i instaluj nowe wersje narzędzi NORREMEX");
			Tips.SetToolTip(chLog, "Zapisuj przebieg pracy z wiersza poleceń do pliku logu");

			var brZamknij = Btn("TextButton1", 316, 382, 100, 32, "Zamknij", null, false);
			var brDodaj = Btn("TextButton2", 424, 382, 124, 32, "Dodaj zakładkę",
				"Dodaj kartę „Narzędzia geodezyjne” do wstążki AutoCAD-a", true);
			// Binds the Escape key to the close button's click, so Escape goes through the same
			// handler that fires OnClicked.
			Anuluj = brZamknij; // Escape = Zamknij
			var brCoNowego = Btn("TextButton3", 12, 382, 124, 32, "Co nowego",
				"Zmiany w kolejnych wersjach narzędzi NORREMEX", false);

			Stretch();
			foreach (var c in new Control[] { brZamknij, brDodaj, brCoNowego })
			{
				Click(c);
			}
			foreach (var cb in new[] { chAktualizacje, chLog })
			{
				// Sends 1 when the box is checked and 0 otherwise; foreach creates a fresh cb for
				// each pass, so each handler reports its own checkbox.
				cb.Click += (_, _) => Nui.Fire(Name, cb.Name, "OnClicked", true, cb.Checked ? 1 : 0);
			}
		}

		private void Click(Control c)
		{
			c.Click += (_, _) =>
			{
				// A disabled button fires nothing, matching the helper used in the other forms.
				if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked");
			};
		}
	}
}
