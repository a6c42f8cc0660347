// Zastępuje AutoCAD-a (Autodesk.AutoCAD.Colors, .Windows): paleta ACI, palety narzędzi (ustawienie minimum nie zmienia ich rozmiaru), wybór koloru, okno główne – napisane dla tego projektu, nie kod AutoCAD-a.
using System;
using System.Drawing;
using System.Windows.Forms;
using AutoCADStandIn;
using AcColor = Autodesk.AutoCAD.Colors.Color;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock, ByColor, ByAci }

    public sealed class Color
    {
        private static readonly string[] Nazwy = { "red", "yellow", "green", "cyan", "blue", "magenta", "white" };
        private readonly ColorMethod metoda;

        private Color(ColorMethod metoda, short indeks) { this.metoda = metoda; ColorIndex = indeks; }

        public static Color FromColorIndex(ColorMethod method, short index) => new Color(method, index);
        public short ColorIndex { get; }
        public bool IsByAci => metoda == ColorMethod.ByAci;
        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(unchecked((int)0xFF000000) | EntityColor.LookUpRgb((byte)ColorIndex));
        public string ColorNameForDisplay => ColorIndex >= 1 && ColorIndex <= 7 ? Nazwy[ColorIndex - 1] : ColorIndex.ToString();
    }

    public struct EntityColor
    {
        private static readonly double[] Jasnosc = { 1, 0.65, 0.5, 0.3, 0.15 };

        /// <summary>
        /// Kolor ACI jako 0xRRGGBB: 1–6 barwy podstawowe co 60°, 7 biały, 8–9 szare, 250–255 szarości od 20% do 100%;
        /// 10–249 to 24 odcienie co 15°, w każdym 5 jasności (parzyste pełne, nieparzyste z połową nasycenia).
        /// </summary>
        public static int LookUpRgb(byte colorIndex)
        {
            int i = colorIndex;
            if (i == 0) return 0;
            if (i == 7) return 0xFFFFFF;
            if (i == 8 || i == 9) return (i == 8 ? 128 : 192) * 0x10101;
            if (i >= 250) return (int)((0.2 + 0.16 * (i - 250)) * 255) * 0x10101;
            double h = i < 7 ? (i - 1) * 60 : (i - 10) / 10 * 15, v = i < 7 ? 255 : 255 * Jasnosc[i % 10 / 2], m = i > 9 && i % 2 == 1 ? v / 2 : 0;
            int K(double n)
            {
                double k = (n + h / 60) % 6;
                return (int)(v - (v - m) * Math.Max(0, Math.Min(1, Math.Min(k, 4 - k))));
            }
            return K(5) << 16 | K(3) << 8 | K(1);
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum DockSides { None = 0, Left = 1, Right = 2 }

    [Flags]
    public enum PaletteSetStyles { ShowPropertiesMenu = 1, ShowAutoHideButton = 2, ShowCloseButton = 4 }

    /// <summary>Okno główne programu (Host ustawia Lisp.MainForm); bez niego uchwyt jest zerowy.</summary>
    public class Window
    {
        internal Window() { }
        public IntPtr Handle => Lisp.MainForm?.Handle ?? IntPtr.Zero;
    }

    /// <summary>Paleta jako pływające okno narzędziowe nad oknem głównym; nie dokuje się, zamknięcie ją chowa.</summary>
    public class PaletteSet : Form
    {
        public PaletteSet(string name, string cmd, Guid toolId)
        {
            Text = name;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
        }

        public PaletteSetStyles Style { get; set; }
        public DockSides DockEnabled { get; set; }
        /// <summary>
        /// Dock, Anchored, AutoRollUp and RolledUp are fixed values in this stub, and Style and
        /// DockEnabled are only stored. In AutoCAD these reflect and control the palette's real
        /// docking and roll-up state.
        /// </summary>
        public new DockSides Dock => DockSides.None;
        public bool Anchored => false;
        public bool AutoRollUp => false;
        public bool RolledUp => false;

        /// <summary>Jak w AutoCAD-zie ustawienie minimum nie zmienia rozmiaru palety (Form od razu by się do niego powiększył); zmianę rozmiaru przez użytkownika minimum dalej ogranicza.</summary>
        public override Size MinimumSize
        {
            get => base.MinimumSize;
            set { Size rozmiar = Size; base.MinimumSize = value; Size = rozmiar; }
        }

        /// <summary>
        /// This stub ignores the name and makes each control fill the whole window, whereas AutoCAD
        /// shows every added palette as its own named tab.
        /// </summary>
        public void Add(string name, Control control)
        {
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
        }

        protected override void SetVisibleCore(bool value)
        {
            if (value && Owner == null) Owner = Lisp.MainForm;
            base.SetVisibleCore(value);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); }
            base.OnFormClosing(e);
        }
    }

    /// <summary>Zwykłe okno modalne wybierające numer ACI 1–255.</summary>
    public class ColorDialog
    {
        [Flags]
        public enum ColorTabs { ACITab = 1 }

        public AcColor Color { get; set; }
        public bool IncludeByBlockByLayer { get; set; }
        /// <summary>
        /// This stub ignores the tabs argument and only stores IncludeByBlockByLayer, whereas
        /// AutoCAD's colour dialog uses them to choose its tabs and to offer ByLayer and ByBlock.
        /// </summary>
        public void SetDialogTabs(ColorTabs tabs) { }

        public DialogResult ShowDialog()
        {
            using (var f = new Form { Text = "Wybierz kolor", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                                      ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(220, 84) })
            {
                var nr = new NumericUpDown { Minimum = 1, Maximum = 255, Location = new Point(10, 12), Width = 60,
                                             Value = Math.Max(1, Math.Min(255, (int)(Color?.ColorIndex ?? 7))) };
                var wzor = new Panel { Location = new Point(80, 12), Size = new Size(130, 22), BorderStyle = BorderStyle.FixedSingle };
                nr.ValueChanged += (s, e) => wzor.BackColor = AcColor.FromColorIndex(Colors.ColorMethod.ByAci, (short)nr.Value).ColorValue;
                wzor.BackColor = AcColor.FromColorIndex(Colors.ColorMethod.ByAci, (short)nr.Value).ColorValue;
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(54, 50) };
                var anuluj = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Location = new Point(135, 50) };
                f.Controls.AddRange(new Control[] { nr, wzor, ok, anuluj });
                f.AcceptButton = ok;
                f.CancelButton = anuluj;
                DialogResult w = f.ShowDialog(Lisp.MainForm);
                if (w == DialogResult.OK) Color = AcColor.FromColorIndex(Colors.ColorMethod.ByAci, (short)nr.Value);
                return w;
            }
        }
    }
}
