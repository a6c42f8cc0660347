/*
 * Dialog with two placement choices for lines and polylines and two for arcs, each shown as a
 * picture tile. The clicks on its two buttons are reported by control name through Nui.Fire, and
 * no values are read back in this code.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	internal sealed class CzolowkiForm : NuiForm
	{
		private const string Title = "NORREMEX – Wstaw czołówki";

		private const int W = 440;

		private const int H = 418;

		private const string Opis = "Czołówki są wstawiane jako wymiary w stylu wymiarowania „czolowki” (tworzonym, gdy go brak). Po kliknięciu „Wstaw czołówki” wskaż linie, polilinie i łuki.";

		/// <summary>
		/// Each entry holds the control name, caption, tooltip and the kind number passed to
		/// Ikony.Czolowka; kinds 1–2 are for lines and 3–4 for arcs.
		/// </summary>
		private static readonly (string, string, string, int)[] Linie = new(string, string, string, int)[2]
		{
			("OptionButton1", "nad linią", "Czołówka nad linią – po górnej stronie na rysunku, bez względu na kierunek linii", 1),
			("OptionButton2", "pod linią", "Czołówka pod linią – po dolnej stronie na rysunku, bez względu na kierunek linii", 2)
		};

		private static readonly (string, string, string, int)[] Luki = new(string, string, string, int)[2]
		{
			("OptionButton3", "wewnątrz łuku", "Czołówka po wewnętrznej stronie łuku", 3),
			("OptionButton4", "na zewnątrz łuku", "Czołówka po zewnętrznej stronie łuku", 4)
		};

		public CzolowkiForm()
			: base("Form22", Title, W, H)
		{
			Add(new DLabel
			{
				Zawijaj = true,
				AutoSize = false
			}, "LabelOpis", 12, 8, 416, 48, Opis).ForeColor = Theme.TextDim;
			// The cards start at y 64 and 216 and are each 144 high, so they do not overlap.
			Grupa("FrameLinie", 64, "Linie i polilinie", Linie);
			Grupa("FrameLuki", 216, "Łuki", Luki);
			Button anuluj = Btn("TextButton2", 200, 376, 100, 32, "Anuluj");
			Button wstaw = Btn("TextButton1", 308, 376, 120, 32, "Wstaw czołówki", "Zapisz ustawienia i wskaż obiekty na rysunku", primary: true);
			Zatwierdz = wstaw;
			Anuluj = anuluj;
			Stretch();
			foreach (Control c in new Control[] { wstaw, anuluj })
			{
				c.Click += delegate
				{
					// Clicks on a disabled button are not reported.
					if (c.Enabled)
					{
						Nui.Fire(Name, c.Name, "OnClicked", true);
					}
				};
			}
		}

		private void Grupa(string nazwaKarty, int y, string tytul, (string, string, string, int)[] opcje)
		{
			// Każda czołówka stoi na kafelku z rysunkiem (DObrazWyboru; rysunek nadaje Ikony.Czolowka).
			Frame(nazwaKarty, 12, y, 416, 144, tytul).Linia = true;
			// Tiles sit 200 apart starting at x 24, so the second one starts at 224; the first
			// tile of each card starts checked.
			for (int i = 0; i < opcje.Length; i++)
			{
				var (name, text, tip, rodzaj) = opcje[i];
				DObrazWyboru kafelek = Add(new DObrazWyboru
				{
					Checked = (i == 0)
				}, name, 24 + i * 200, y + 30, 192, 102, text);
				kafelek.Rysunek = delegate (Graphics g, Rectangle r, Color linia, Color wyr)
				{
					// rodzaj is a per-iteration local, so each tile keeps its own number.
					Ikony.Czolowka(g, r, linia, wyr, rodzaj);
				};
				Tips.SetToolTip(kafelek, tip);
			}
		}
	}
}
