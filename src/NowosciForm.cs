/*
 * Read-only changelog window: a resizable card with a DNowosci list, and one button that serves as
 * both confirm and cancel and closes the window.
 */
using System.Windows.Forms;

namespace NORREMEX.UI
{
	// „Co nowego”: dziennik zmian w kolejnych wersjach.
	internal sealed class NowosciForm : NuiForm
	{
		private const string Title = "NORREMEX – Co nowego";

		private const int W = 600;

		private const int H = 540;

		private const string IkonaGwiazdka = "\uE734";

		public NowosciForm()
			: base("Form23", Title, W, H, zmiennyRozmiar: true)
		{
			DCard karta = Frame("FrameNowosci", 12, 10, 576, 472, "Co nowego w NORREMEX");
			karta.Znak = IkonaGwiazdka;
			karta.Linia = true;
			Label opis = Lbl("LabelOpis", 24, 40, 552, 22, "");
			DNowosci lista = Add(new DNowosci(), "Lista", 24, 66, 552, 404);
			// The label starts empty and gets its text only from the list's Wczytano event.
			lista.Wczytano += t => opis.Text = t;
			Button zamknij = Btn("TextButton1", 488, 494, 100, 32, "Zamknij", null, primary: true);
			Zatwierdz = Anuluj = zamknij;
			zamknij.Click += delegate
			{
				Close();
			};
			Stretch(new Control[] { karta, lista }, new Control[] { zamknij });
		}
	}
}
