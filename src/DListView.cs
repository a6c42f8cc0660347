/*
 * Owner-drawn details list that keeps each row's tick state in the item's Tag (1 = ticked). It
 * paints its own header, rows, tick boxes, optional thumbnails and a strip of clickable icon
 * actions at the left of column 0, and it sizes its columns so that one column takes the remaining
 * width. Row additions and sorts are batched: Paczka suspends redraw with BeginUpdate and a posted
 * callback ends it after the current Windows message, while ZglosZmiane merges change
 * notifications into one posted ZmianaDanych. In painting mode WndProc takes over left-button
 * presses, drags and releases, so that click, Shift and drag ranges select rows and then flip
 * their ticks relative to the states recorded when the range began; a timer scrolls while the
 * pointer is past an edge. Column base widths live in baza and are rescaled by Dopasuj on every
 * resize or manual width change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    internal class DListView : ListView
    {
        /// <summary>
        /// When true, column 0 draws a centred tick box instead of text, and a click inside column
        /// 0 toggles that row's tick.
        /// </summary>
        public bool KolumnaWyboru;
        /// <summary>
        /// Optional drawer for a thumbnail in column 0, called with the graphics, the inset box,
        /// the row index and the text colour (white on selected rows); any exception it throws is
        /// swallowed.
        /// </summary>
        public Action<Graphics, Rectangle, int, Color> Miniatura;
        /// <summary>
        /// Passed through Theme.Px and reserved at the left of column 0 for the thumbnail,
        /// including a Theme.Px(4) margin on every side.
        /// </summary>
        public int SzerMiniatury = 52;
        /// <summary>
        /// Row height is applied only in OnHandleCreated through a 1-pixel-wide SmallImageList; a
        /// value of 0 or less means 24.
        /// </summary>
        public int WysokoscWiersza;
        private int sortKol = -1;                         // -1 = ten widok nie sortuje
        /// <summary>
        /// Direction of the header arrow; it is set together with sortKol by UstawSortowanie and
        /// only matters while sortKol &gt;= 0.
        /// </summary>
        private bool sortRosnaco = true;
        /// <summary>
        /// zgloszone stays true while a ZmianaDanych callback is posted but has not yet run;
        /// wPaczce stays true from BeginUpdate in Paczka to the posted EndUpdate, and while it is
        /// set UstawObraz skips per-row invalidation.
        /// </summary>
        private bool zgloszone, wPaczce;
        /// <summary>
        /// Last row added during the current batch; the end of the batch scrolls it into view and
        /// clears it.
        /// </summary>
        private ListViewItem ostatni;
        /// <summary>
        /// Width of one action cell before Theme.Px; AkcjaW divides the x offset by the scaled
        /// value to pick the action.
        /// </summary>
        internal const int AkcjaSzer = 26;

        /// <summary>
        /// Actions in the order added; action i is drawn in cell i counted from the row's left
        /// edge.
        /// </summary>
        private readonly List<Akcja> akcje = new List<Akcja>();
        /// <summary>
        /// Row and action under the pointer, -1 when there is none; OnDrawSubItem colours that icon
        /// with its Najechanie colour.
        /// </summary>
        private int najWiersz = -1, najAkcja = -1;
        /// <summary>
        /// Turns painting mode on only together with KolumnaWyboru (see Maluje).
        /// </summary>
        public bool MalowanieWyboru;
        /// <summary>
        /// Anchor of the current range, held as an item so that its index follows sorting;
        /// PoczatekOk checks that it is still in this list.
        /// </summary>
        private ListViewItem zakPocz;
        /// <summary>
        /// zakMysz is true during a left-drag started by MyszStart; zakShift records that the drag
        /// began as a Shift extension, which makes every step of the drag apply ticks.
        /// </summary>
        private bool zakMysz, zakShift;
        /// <summary>
        /// Last row the drag reached; MyszDo ignores repeats of it, so Zakres runs only when the
        /// end row changes.
        /// </summary>
        private int zakKoniec = -1;
        /// <summary>
        /// Prostokat adds GoraTresci back, so after autoscroll the frame start moves with the rows,
        /// for example a press at y 100 with the first row at 20 stores 80, and after scrolling the
        /// first row to -40 the start is at 40.
        /// </summary>
        private Point zakStartTresc;                      // punkt startu ramki wzgledem tresci listy
        /// <summary>
        /// Prostokat compares against this value to skip redundant overlay updates; Empty forces
        /// the next frame to show.
        /// </summary>
        private Rectangle zakProst = Rectangle.Empty;     // ostatnio pokazany prostokat
        /// <summary>
        /// Tick state each row had before the current range session touched it; Zakres flips ticks
        /// relative to these values, restores rows that leave the range, and NowyPoczatek clears
        /// the dictionary.
        /// </summary>
        private readonly Dictionary<ListViewItem, int> zakOryg = new Dictionary<ListViewItem, int>();

        /// <summary>
        /// Frame overlay, created lazily by Prostokat and disposed together with the handle.
        /// </summary>
        private DProstokatZaznaczenia nakladka;
        private Timer zakTimer;
        /// <summary>
        /// Guards the EnableWindow call in WndProc, since enabling the window can itself send
        /// WM_ENABLE back to it.
        /// </summary>
        private bool wlaczanie;
        /// <summary>
        /// Set when WndProc takes a left button press in painting mode, as it does under Windows.
        /// Under Mono the press goes to the list's inner row control and never reaches WndProc, so
        /// the click that follows toggles the tick in OnMouseClick instead.
        /// </summary>
        private bool wcisniecieWndProc;

        /// <summary>
        /// Native hook on the list's header window, used to paint the area past the last column and
        /// to repaint the sort arrow.
        /// </summary>
        private Naglowek naglowek;
        /// <summary>
        /// LVM_FIRST + 31: returns the handle of the list's header control.
        /// </summary>
        private const int LVM_GETHEADER = 0x1000 + 31;
        [DllImport("user32.dll")] private static extern nint SendMessage(nint h, int msg, nint w, nint l);
        /// <summary>
        /// Used in Dopasuj with bar 0 (SB_HORZ) to hide the horizontal scroll bar.
        /// </summary>
        [DllImport("user32.dll")] private static extern bool ShowScrollBar(nint h, int bar, bool show);

        public DListView()
        {
            View = View.Details;
            // With OwnerDraw on, OnDrawColumnHeader and OnDrawSubItem paint everything that is
            // visible.
            OwnerDraw = true;
            BackColor = Theme.Input;
            ForeColor = Theme.Text;
            BorderStyle = BorderStyle.None;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        // Kolumna wypelniajaca reszte szerokosci (-1 = ostatnia)
        public int KolumnaRosnaca = -1;

        // Stan pola wyboru wiersza (1 = zaznaczony)
        internal static int Obraz(ListViewItem it) => it.Tag is int n ? n : 0;

        // Ustawia stan pola wyboru wiersza i zglasza zmiane
        internal void UstawObraz(int wiersz, int obraz)
        {
            // Out-of-range indices are ignored, so callers may pass -1 or a stale index.
            if (wiersz < 0 || wiersz >= Items.Count) { return; }
            // Obraz reads a ticked row only from the int 1; any other Tag value, including a
            // non-int, counts as unticked.
            Items[wiersz].Tag = obraz;
            // During a batch the whole list is repainted at its end, so per-row invalidation is
            // skipped.
            if (!wPaczce) { Invalidate(Items[wiersz].Bounds); }
            ZglosZmiane();
        }

        // Liczba wierszy z zaznaczonym polem wyboru
        internal int LiczbaZaznaczonych()
        {
            int n = 0;
            // Walks all items on each call.
            foreach (ListViewItem it in Items) { if (Obraz(it) == 1) { n++; } }
            return n;
        }

        /// <summary>
        /// Raised through ZglosZmiane: with a handle, any number of changes during one Windows
        /// message yield one call after that message.
        /// </summary>
        public event Action ZmianaDanych;   // kazda zmiana zawartosci listy

        // Prosi o zgloszenie jednej zmiany po skonczeniu biezacego zdarzenia Windows
        internal void ZglosZmiane()
        {
            // A callback is already queued and will report this change too.
            if (zgloszone) { return; }
            // Without a handle nothing can be posted, so the event is raised at once, one time per
            // call.
            if (!IsHandleCreated) { ZmianaDanych?.Invoke(); return; }
            zgloszone = true;
            // The flag is cleared before the handlers run, so a change made inside a handler
            // queues a fresh notification.
            BeginInvoke(new Action(() => { zgloszone = false; ZmianaDanych?.Invoke(); }));
        }

        // ---------------------------------------------------------------- Wiersze

        // Dodaje wiersz do tabeli
        internal void Dodaj(ListViewItem it)
        {
            // The header arrow is cleared because the new row is appended at the end, not at its
            // sorted position.
            if (sortKol >= 0) { UstawSortowanie(-1, true); }   // nowy wiersz kasuje sortowanie
            Paczka();
            Items.Add(it);
            // Remembered so that the end of the batch scrolls to the newest row.
            ostatni = it;
            ZglosZmiane();
        }

        // Dodawanie wsadowe: tabela odswieza sie raz po biezacym zdarzeniu
        internal void Paczka()
        {
            // Only one batch runs at a time; without a handle no BeginUpdate is started and
            // changes repaint normally.
            if (wPaczce || !IsHandleCreated) { return; }
            wPaczce = true;
            BeginUpdate();
            // The lambda runs after the current message finishes, so all rows added in the
            // meantime share one redraw.
            BeginInvoke(new Action(() =>
            {
                wPaczce = false;
                EndUpdate();
                // A failure of EnsureVisible is ignored.
                try { ostatni?.EnsureVisible(); }
                catch { }
                ostatni = null;
                // Columns are refitted and the list repainted once for the whole batch.
                FillLastColumn();
                Invalidate();
            }));
        }

        // ---------------------------------------------------------------- Sortowanie

        // Sortuje wiersze stabilnie wedlug kolumny kol
        internal void Sortuj(int kol, bool rosnaco, bool liczbowo)
        {
            // An out-of-range column or fewer than two rows changes nothing, including the header
            // arrow.
            if (kol < 0 || kol >= Columns.Count || Items.Count < 2) { return; }

            var lista = new List<ListViewItem>();
            foreach (ListViewItem it in Items) { lista.Add(it); }
            // Original positions break ties, because List.Sort alone is not stable.
            var idx = new Dictionary<ListViewItem, int>();
            for (int i = 0; i < lista.Count; i++) { idx[lista[i]] = i; }

            // A row with fewer subitems than kol sorts as an empty string.
            string Tresc(ListViewItem it) => kol < it.SubItems.Count ? it.SubItems[kol].Text : "";
            int Porownaj(ListViewItem a, ListViewItem b)
            {
                string x = Tresc(a), y = Tresc(b);
                if (liczbowo)
                {
                    // A comma becomes a dot and parsing uses the invariant culture, so "12,5"
                    // reads as 12.5 and sorts after "9", whereas as text it would sort before it.
                    bool xLiczba = double.TryParse(x.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double xn);
                    bool yLiczba = double.TryParse(y.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double yn);
                    if (xLiczba && yLiczba) { return xn.CompareTo(yn); }
                    // When descending, Laczna negates this as well, which puts text before
                    // numbers.
                    if (xLiczba != yLiczba) { return xLiczba ? -1 : 1; }   // liczby przed tekstem
                }
                // Used when neither value parses or when liczbowo is false.
                return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
            }
            int Laczna(ListViewItem a, ListViewItem b)
            {
                int c = Porownaj(a, b);
                // Only the key comparison is reversed, and ties still keep the original order, so
                // a descending sort is stable too.
                if (!rosnaco) { c = -c; }
                return c != 0 ? c : idx[a].CompareTo(idx[b]);   // stabilnie
            }

            lista.Sort(Laczna);
            // Clearing and re-adding inside a batch repaints once after the current message.
            Paczka();
            Items.Clear();
            Items.AddRange(lista.ToArray());
            UstawSortowanie(kol, rosnaco);
            ZglosZmiane();
        }

        private void UstawSortowanie(int kol, bool rosnaco)
        {
            sortKol = kol;
            sortRosnaco = rosnaco;
            // Repaints the header so that OnDrawColumnHeader moves the arrow; skipped while no
            // header window exists.
            if (naglowek != null && naglowek.Handle != IntPtr.Zero) { InvalidateRect(naglowek.Handle, IntPtr.Zero, true); }
        }

        [DllImport("user32.dll")] private static extern bool InvalidateRect(nint h, nint r, bool erase);

        // ---------------------------------------------------------------- Pole wyboru

        private Rectangle PoleWyboru(ListViewItem it)
        {
            Rectangle r = it.GetBounds(ItemBoundsPortion.Entire);
            // The hit area spans the full width of column 0 from the row's left edge over the
            // row's height.
            return new Rectangle(r.X, r.Y, Columns.Count > 0 ? Columns[0].Width : 0, r.Height);
        }

        // ---------------------------------------------------------------- Akcje wiersza

        internal void DodajAkcje(string ikona, Color najechanie, Action<int> wykonaj, Func<bool> aktywna = null)
        {
            // NoweKolumny widens column 0 by the action width present when it runs, so actions are
            // added before it is called; a null aktywna means the action is always enabled.
            akcje.Add(new Akcja { Ikona = ikona, Najechanie = najechanie, Wykonaj = wykonaj, Aktywna = aktywna });
        }

        internal void OdswiezAkcje()
        {
            // Forgets the hovered action and resets the cursor; the next mouse move computes them
            // again.
            najWiersz = najAkcja = -1;
            Cursor = Cursors.Default;
            Invalidate();
        }

        /// <summary>
        /// Total width of the action strip: one Theme.Px(AkcjaSzer) cell per action.
        /// </summary>
        private int SzerAkcji => akcje.Count * Theme.Px(this, AkcjaSzer);

        private bool Aktywna(int a)
            => akcje[a].Aktywna is Func<bool> f ? f() : true;

        private (int wiersz, int akcja) AkcjaW(Point p)
        {
            // Maps a point to (row, action): if Theme.Px gives 26 and there are 3 actions, an x
            // offset of 60 from the row's left edge gives action 2, while points on no row or past
            // the strip give (-1, -1).
            if (akcje.Count == 0) { return (-1, -1); }
            var h = HitTest(p);
            if (h.Item == null) { return (-1, -1); }
            // The row's left edge moves with horizontal scrolling, so the offset is measured from
            // it rather than from the client edge.
            int x = p.X - h.Item.GetBounds(ItemBoundsPortion.Entire).X;
            if (x < 0 || x >= SzerAkcji) { return (-1, -1); }
            return (h.Item.Index, x / Theme.Px(this, AkcjaSzer));
        }

        internal bool NaAkcji(Point p) => AkcjaW(p).wiersz >= 0;

        // ---------------------------------------------------------------- Zaznaczenie

        // Gorna krawedz tresci listy (pierwszy wiersz pod naglowkiem)
        private int GoraTresci => Items.Count > 0 ? Items[0].Bounds.Top : 0;

        private void Prostokat(Point p)
        {
            // The top of the first visible row is used as a floor, so the frame never covers the
            // header.
            int gora = TopItem != null ? TopItem.Bounds.Top : 0;
            p = new Point(Math.Max(0, Math.Min(p.X, ClientSize.Width - 1)), Math.Max(gora, Math.Min(p.Y, ClientSize.Height - 1)));
            Point start = new Point(zakStartTresc.X, Math.Max(gora, Math.Min(zakStartTresc.Y + GoraTresci, ClientSize.Height - 1)));
            // The +1 on the right and bottom includes both end pixels, so a press without movement
            // gives a 1x1 frame.
            var r = Rectangle.FromLTRB(Math.Min(start.X, p.X), Math.Min(start.Y, p.Y), Math.Max(start.X, p.X) + 1, Math.Max(start.Y, p.Y) + 1);
            if (r == zakProst) { return; }
            zakProst = r;
            if (nakladka == null || nakladka.IsDisposed) { nakladka = new DProstokatZaznaczenia(); }
            // Shown in screen coordinates because the overlay is positioned on screen rather than
            // inside the list.
            nakladka.Pokaz(this, RectangleToScreen(r), Theme.Text);
        }

        private void ProstokatUsun()
        {
            zakProst = Rectangle.Empty;
            // Hides the overlay but keeps it for reuse.
            nakladka?.Ukryj();
        }

        private bool Maluje { get => MalowanieWyboru && KolumnaWyboru; }

        // Wiersz startu zakresu nadal nalezy do tej listy
        private bool PoczatekOk { get => zakPocz != null && zakPocz.ListView == this; }

        private void NowyPoczatek(ListViewItem it)
        {
            zakPocz = it;
            zakOryg.Clear();             // nowa sesja: zapamietane stany od nowa
        }

        // Zaznacza zakres wierszy; przy zastosuj odwraca pola wyboru w zakresie
        // wzgledem ich stanu sprzed rozpoczecia zakresu.
        private void Zakres(int a, int b, bool zastosuj)
        {
            if (Items.Count == 0) { return; }
            // Both ends are clamped, so callers may pass -1 or Items.Count; for example Shift+Down
            // on the last row yields the same range again.
            a = Math.Max(0, Math.Min(a, Items.Count - 1));
            b = Math.Max(0, Math.Min(b, Items.Count - 1));
            int min = Math.Min(a, b), max = Math.Max(a, b);
            BeginUpdate();
            try
            {
                // Odznacz wiersze spoza zakresu
                var teraz = new List<int>();
                // The indices are copied first, because clearing Selected changes SelectedIndices
                // while it is being enumerated.
                foreach (int i in SelectedIndices) { teraz.Add(i); }
                foreach (int i in teraz) { if (i < min || i > max) { Items[i].Selected = false; } }

                for (int i = min; i <= max; i++) { if (!Items[i].Selected) { Items[i].Selected = true; } }
                // Focus follows the moving end b, so keyboard extension continues from there.
                Items[b].Focused = true;

                if (zastosuj)
                {
                    foreach (var wpis in new List<KeyValuePair<ListViewItem, int>>(zakOryg))
                    {
                        // A row that left the range or the list gets its recorded state back and
                        // is forgotten; dragging from row 2 to 6 and back to 4 restores rows 5 and
                        // 6.
                        if (wpis.Key.ListView != this || wpis.Key.Index < min || wpis.Key.Index > max)
                        {
                            if (wpis.Key.ListView == this && Obraz(wpis.Key) != wpis.Value) { UstawObraz(wpis.Key.Index, wpis.Value); }
                            zakOryg.Remove(wpis.Key);
                        }
                    }
                    // Each row in the range is set to the opposite of its recorded state and is
                    // recorded on first entry, so repeating the same range leaves ticks unchanged
                    // and the drag can call Zakres at every step.
                    for (int i = min; i <= max; i++)
                    {
                        ListViewItem it = Items[i];
                        if (!zakOryg.ContainsKey(it)) { zakOryg[it] = Obraz(it); }
                        int nowy = zakOryg[it] == 1 ? 0 : 1;
                        if (Obraz(it) != nowy) { UstawObraz(i, nowy); }
                    }
                }
            }
            finally { EndUpdate(); }
            // Runs after EndUpdate; this scroll is what moves the list during autoscroll.
            Items[b].EnsureVisible();
        }

        /// <summary>
        /// Handles WM_LBUTTONDOWN in painting mode; returns true to consume the message, false to
        /// leave it to the default ListView handling.
        /// </summary>
        private bool MyszStart(Message m)
        {
            // wParam carries MK_ flags (8 is MK_CONTROL, 4 is MK_SHIFT); lParam holds x in the low
            // word and y in the high word.
            long xy = (long)m.LParam, klaw = (long)m.WParam;
            if ((klaw & 8) != 0) { return false; }          // z Ctrl - domyslna obsluga
            // The short casts keep negative coordinates.
            Point p = new Point((short)(xy & 0xffff), (short)(xy >> 16 & 0xffff));
            var h = HitTest(p);
            if (h.Item == null) { return false; }            // na puste
            // The press is consumed, so the list takes focus here, where the default handler would
            // have.
            if (!Focused) { Focus(); }
            int wiersz = h.Item.Index;
            // A Shift-click in the tick area takes the range path below instead.
            if ((klaw & 4) == 0 && PoleWyboru(h.Item).Contains(p))   // kliknieto w pole wyboru
            {
                UstawObraz(wiersz, Obraz(h.Item) == 1 ? 0 : 1);      // przelacz tylko ten wiersz
                // The clicked row becomes the anchor and the only selection; no drag starts, so
                // later moves do nothing.
                NowyPoczatek(h.Item);
                Zakres(wiersz, wiersz, false);
                return true;
            }
            zakShift = (klaw & 4) != 0 && PoczatekOk;        // wiersz startu nadal jest na liscie
            // The frame's start is stored before Zakres, whose EnsureVisible may scroll the list.
            zakStartTresc = new Point((short)(xy & 0xffff), (short)(xy >> 16 & 0xffff) - GoraTresci);
            if (zakShift) { Zakres(zakPocz.Index, wiersz, true); }   // zakres od startu do nowego wiersza
            else { NowyPoczatek(h.Item); Zakres(wiersz, wiersz, false); }
            // zakKoniec starts at the pressed row, so MyszKoniec applies ticks only if the drag
            // reached another row or began with Shift.
            zakKoniec = wiersz;
            zakMysz = true;
            zakProst = Rectangle.Empty;
            Capture = true;                                  // zakres idzie tez poza liste
            if (zakTimer == null)
            {
                zakTimer = new Timer { Interval = 60 };     // autoprzewijanie przy brzegu
                // The handler is attached once and the timer is reused; exceptions from one tick
                // are swallowed.
                zakTimer.Tick += (_, _) => { try { MyszKrawedz(); } catch { } };
            }
            zakTimer.Start();
            return true;
        }

        private void MyszDo(int i)
        {
            // Ignores out-of-range rows, repeats of the last end row and a lost anchor.
            if (!zakMysz || i < 0 || i >= Items.Count || i == zakKoniec || !PoczatekOk) { return; }
            zakKoniec = i;
            // With zakShift every step applies ticks; a plain drag only selects until release,
            // when MyszKoniec applies them.
            Zakres(zakPocz.Index, i, zakShift);
        }

        private void MyszRuch(Point p)
        {
            if (!zakMysz || Items.Count == 0 || TopItem == null) { return; }
            Prostokat(p);
            // Above the first visible row the end moves one row above it, and EnsureVisible in
            // Zakres scrolls, so each move event scrolls up one row.
            if (p.Y < TopItem.Bounds.Top) { MyszDo(TopItem.Index - 1); }     // nad lista - w gore
            else if (p.Y < ClientSize.Height)
            {
                // x is kept 2 px inside the client area, so HitTest still finds a row when the
                // pointer is left or right of the list.
                var h = HitTest(new Point(Math.Max(2, Math.Min(p.X, ClientSize.Width - 2)), p.Y));
                if (h.Item != null) { MyszDo(h.Item.Index); }
            }
        }

        private void MyszKrawedz()
        {
            // The timer stops itself once the drag has ended.
            if (!zakMysz) { zakTimer?.Stop(); return; }
            // If the button came up without a WM_LBUTTONUP reaching the list, the drag ends here
            // and its range is applied.
            if ((Control.MouseButtons & MouseButtons.Left) == 0) { MyszKoniec(true); return; }   // przycisk juz nie wcisniety
            if (Items.Count == 0 || TopItem == null) { return; }
            Point p = PointToClient(Cursor.Position);
            // Every 60 ms tick extends one row up while the pointer is above the rows, or below
            // the client area to the row after the last one hit, or to the last row.
            if (p.Y < TopItem.Bounds.Top) { MyszDo(TopItem.Index - 1); }
            else if (p.Y >= ClientSize.Height)
            {
                var h = HitTest(new Point(2, ClientSize.Height - 2));
                MyszDo(h.Item == null ? Items.Count - 1 : h.Item.Index + 1);
            }
            // The frame is redrawn after the scroll so that its start follows the content.
            Prostokat(p);
        }

        private void MyszKoniec(bool zastosuj)
        {
            bool bylo = zakMysz;
            zakMysz = false;
            zakTimer?.Stop();
            if (Capture) { Capture = false; }
            ProstokatUsun();
            // Zakres przeciagniety mysza (lub z Shift) zmienia pola wyboru
            if (zastosuj && bylo && PoczatekOk && zakKoniec >= 0 && (zakKoniec != zakPocz.Index || zakShift))
            {
                // A press on row 3 dragged to row 7 flips the ticks of rows 3 to 7 relative to
                // their states before the press; a press and release on row 3 alone only selects
                // it.
                Zakres(zakPocz.Index, zakKoniec, true);
                // The row selection is dropped once the ticks are applied.
                SelectedIndices.Clear();
            }
        }

        // Klawiatura: tylko przy malowaniu recznym
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Maluje && Items.Count > 0)
            {
                // Space toggles each selected row on its own, not relative to recorded states.
                if (e.KeyCode == Keys.Space && !e.Shift && !e.Control && SelectedIndices.Count > 0)
                {
                    foreach (int i in SelectedIndices) { UstawObraz(i, Obraz(Items[i]) == 1 ? 0 : 1); }
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
                if (e.Shift && !e.Control && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
                {
                    // The focused row is used first, then the first selected row, then row 0.
                    int fok = FocusedItem != null ? FocusedItem.Index : (SelectedIndices.Count > 0 ? SelectedIndices[0] : 0);
                    if (!PoczatekOk) { NowyPoczatek(Items[fok]); }
                    // With anchor 2 and focus 4, Shift+Down runs Zakres(2, 5) and flips rows 2 to
                    // 5 against their recorded states.
                    Zakres(zakPocz.Index, fok + (e.KeyCode == Keys.Down ? 1 : -1), true);
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // A plain navigation key in painting mode makes the focused row the new anchor.
            if (Maluje && !e.Shift && FocusedItem != null && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Home || e.KeyCode == Keys.End))
            {
                NowyPoczatek(FocusedItem);   // zwykly ruch klawiszem ustawia nowy poczatek zakresu
            }
        }

        // Akcje wiersza
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var (w, a) = AkcjaW(e.Location);
            // A disabled action gets neither hover colour nor hand cursor.
            if (w >= 0 && !Aktywna(a)) { w = a = -1; }      // nieaktywna akcja nie ma najechania ani kursora
            // Repaints only when the hover target changes; the whole list is then invalidated.
            if (w == najWiersz && a == najAkcja) { return; }
            najWiersz = w; najAkcja = a;
            Cursor = w >= 0 ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears the hover highlight when the pointer leaves the list.
            if (najWiersz >= 0) { OdswiezAkcje(); }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // The flag is read and cleared on every click, so it refers only to the press just
            // before this click.
            bool przezWndProc = wcisniecieWndProc;
            wcisniecieWndProc = false;
            if (e.Button != MouseButtons.Left) { return; }
            // The tick is toggled here outside painting mode, or in painting mode when WndProc
            // never saw the press.
            if (KolumnaWyboru && !(MalowanieWyboru && przezWndProc))
            {
                var h = HitTest(e.Location);       // w trybie malowania obsluguje to WndProc, jesli dostal wcisniecie
                if (h.Item != null && PoleWyboru(h.Item).Contains(e.Location))
                {
                    UstawObraz(h.Item.Index, Obraz(h.Item) == 1 ? 0 : 1);
                    return;
                }
            }
            var (w, a) = AkcjaW(e.Location);
            if (w < 0 || !Aktywna(a)) { return; }
            Items[w].Selected = true; Items[w].Focused = true;   // kontekst ma dzialac na klikniety wiersz
            // The action receives the row index.
            akcje[a].Wykonaj(w);
        }

        // ---------------------------------------------------------------- Malowanie reczne

        protected override void WndProc(ref Message m)
        {
            // Only painting mode intercepts messages; otherwise everything goes to the base
            // ListView.
            if (Maluje)
            {
                bool polkniete = false;
                try
                {
                    switch (m.Msg)
                    {
                        case 0x0201: wcisniecieWndProc = true; polkniete = MyszStart(m); break;   // lewy w dol
                        // Ctrl+double-click still reaches the default handling.
                        case 0x0203: polkniete = ((long)m.WParam & 8) == 0; break;       // dwuklik - bez domyslnej obslugi
                        case 0x0200:                                                     // ruch przy wcisnietym przycisku
                            if (zakMysz)
                            {
                                long xy = (long)m.LParam;
                                // Coordinates are decoded like in MyszStart.
                                MyszRuch(new Point((short)(xy & 0xffff), (short)(xy >> 16 & 0xffff)));
                                polkniete = true;
                            }
                            break;
                        // WM_LBUTTONUP ends the drag and applies its range.
                        case 0x0202: if (zakMysz) { MyszKoniec(true); polkniete = true; } break;
                    }
                }
                catch { }
                // Consumed messages never reach the base ListView, which bypasses its own
                // selection and drag behaviour.
                if (polkniete) { return; }
            }
            base.WndProc(ref m);
            // Lista wylaczona przez Windows jest wlaczana z powrotem
            if (m.Msg == 0x000A && m.WParam == IntPtr.Zero && !wlaczanie)
            {
                // After a WM_ENABLE that disabled the list, it is enabled again and repainted.
                wlaczanie = true;
                try { EnableWindow(Handle, true); } catch { }
                wlaczanie = false;
                Invalidate();
            }
            // After WM_PAINT, when the rows do not fill the list, the action strip's separator is
            // extended from the last row (or the header) to the bottom of the client area.
            if (m.Msg == 0x000F && akcje.Count > 0 && Columns.Count > 0)
            {
                try
                {
                    int koniec = 0;
                    // koniec is the bottom of the last row; with no rows it is the header height
                    // taken from its window rectangle.
                    if (Items.Count > 0) { koniec = Items[Items.Count - 1].Bounds.Bottom; }
                    else if (naglowek != null && naglowek.Handle != IntPtr.Zero && GetWindowRect(naglowek.Handle, out RECTL nr)) { koniec = nr.Bottom - nr.Top; }
                    if (koniec >= ClientSize.Height) { return; }                         // pelna - linie juz nalozone
                    // The x position uses the row's left edge plus the strip width, which matches
                    // the line OnDrawSubItem draws in each row.
                    int krawedz = (Items.Count > 0 ? Items[0].GetBounds(ItemBoundsPortion.Entire).X : 0) + SzerAkcji;
                    using var g = Graphics.FromHwnd(Handle);
                    Linia(g, krawedz, koniec, ClientSize.Height - 1, false);
                }
                catch { }
            }
        }

        [DllImport("user32.dll")] private static extern bool EnableWindow(nint h, bool wlacz);
        [StructLayout(LayoutKind.Sequential)]
        private struct RECTL { public int Left, Top, Right, Bottom; }
        [DllImport("user32.dll")] private static extern bool GetWindowRect(nint h, out RECTL r);

        // ---------------------------------------------------------------- Naglowek sortowania

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(nint h, string app, string idList);

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The image list, 1 pixel wide, exists only to set the row height.
            SmallImageList = new ImageList { ImageSize = new Size(1, Theme.Px(this, WysokoscWiersza > 0 ? WysokoscWiersza : 24)) };
            // The theme call is ignored if it fails.
            if (Theme.JestCiemny) { try { SetWindowTheme(Handle, "DarkMode_Explorer", null); } catch { } }
            // The handle can be recreated, so the old header is detached before hooking the one
            // returned by LVM_GETHEADER.
            naglowek?.ReleaseHandle();
            naglowek = new Naglowek();
            naglowek.AssignHandle(SendMessage(Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero));
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Zwolnij nakladke i odlacz naglowek razem z oknem listy
            try { nakladka?.Dispose(); } catch { }
            // Both are rebuilt by Prostokat and OnHandleCreated if the window comes back.
            nakladka = null;
            naglowek?.ReleaseHandle();
            naglowek = null;
            base.OnHandleDestroyed(e);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Under Mono a list whose window was made while hidden (nui-ListView-AddColumns calls
            // CreateGraphics) makes its header and row area only when first shown, the row area
            // on top, and restacks them only in its layout. The batch end redoes that layout, so
            // the header shows and takes clicks; under Windows it only repaints.
            if (Visible) { Paczka(); }
        }

        // Naglowek: po WM_PAINT domalowuje tlo za ostatnia kolumna

        private class Naglowek : NativeWindow
        {
            private const int WM_PAINT = 0x000F, WM_ERASEBKGND = 0x0014;
            private const int HDM_GETITEMCOUNT = 0x1200, HDM_GETITEMRECT = 0x1207;
            [StructLayout(LayoutKind.Sequential)]
            private struct RECT { public int Left, Top, Right, Bottom; }
            [DllImport("user32.dll")] private static extern nint SendMessage(nint h, int msg, nint w, ref RECT r);
            [DllImport("user32.dll")] private static extern nint SendMessage(nint h, int msg, nint w, nint l);
            [DllImport("user32.dll")] private static extern bool GetClientRect(nint h, out RECT r);
            protected override void WndProc(ref Message m)
            {
                // Erasing is skipped; the default paint and the fill below cover the whole header.
                if (m.Msg == WM_ERASEBKGND) { m.Result = (IntPtr)1; return; }   // tlo namalowane razem z obrazem
                base.WndProc(ref m);
                // The fill past the last column happens only after the default WM_PAINT.
                if (m.Msg != WM_PAINT) { return; }
                try
                {
                    if (!GetClientRect(Handle, out RECT r)) { return; }
                    int liczba = (int)SendMessage(Handle, HDM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero);
                    int koniec = 0;
                    if (liczba > 0)
                    {
                        RECT o = new RECT();
                        // wParam is the last item's index; its right edge marks where the header
                        // columns end.
                        if (SendMessage(Handle, HDM_GETITEMRECT, IntPtr.Zero + (liczba - 1), ref o) != IntPtr.Zero)
                        {
                            koniec = o.Right;
                        }
                    }
                    // With no columns koniec stays 0, so the whole header width is filled.
                    if (koniec >= r.Right) { return; }
                    using var g = Graphics.FromHwnd(Handle);
                    using (var tlo = new SolidBrush(Theme.Header)) { g.FillRectangle(tlo, koniec, 0, r.Right - koniec, r.Bottom); }
                }
                catch { }
            }
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            // Width changes made by Dopasuj itself are ignored, as are changes before baza is
            // recorded.
            if (wDopasowaniu || baza == null || e.ColumnIndex >= baza.Length) { return; }
            // A column resized by hand keeps its new width as its base; the stretch column is
            // always recomputed, so its width is never stored.
            if (e.ColumnIndex != Rosnaca) { baza[e.ColumnIndex] = Columns[e.ColumnIndex].Width; }
            FillLastColumn();
        }

        internal void MotywPaskow()
        {
            if (!IsHandleCreated) { return; }
            // Reapplies the window theme after a theme switch; does nothing before the handle
            // exists.
            try { SetWindowTheme(Handle, Theme.JestCiemny ? "DarkMode_Explorer" : "Explorer", null); } catch { }
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            using (var tlo = new SolidBrush(Theme.Header)) { e.Graphics.FillRectangle(tlo, e.Bounds); }
            // Column separator, drawn 2 px left of the right edge.
            using (var pen = new Pen(Theme.SiatkaNaglowek))
                e.Graphics.DrawLine(pen, e.Bounds.Right - 2, e.Bounds.Top + 4, e.Bounds.Right - 2, e.Bounds.Bottom - 5);
            var flagi = e.Header.TextAlign == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter
                : e.Header.TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;

            var opis = e.Bounds;
            // The header over the action strip stays empty with its own separator, and the title
            // starts after it.
            if (e.ColumnIndex == 0 && akcje.Count > 0)
            {
                using (var pen = new Pen(Theme.SiatkaNaglowek))
                    e.Graphics.DrawLine(pen, opis.X + SzerAkcji - 2, opis.Top + 4, opis.X + SzerAkcji - 2, opis.Bottom - 5);
                opis = new Rectangle(opis.X + SzerAkcji, opis.Y, Math.Max(0, opis.Width - SzerAkcji), opis.Height);
            }
            opis.Inflate(-6, 0);
            bool sortowana = e.ColumnIndex == sortKol;
            if (sortowana)
            {
                // The arrow is s wide and h tall, centred vertically at the right of the text
                // area; ascending points up, descending points down.
                int s = Theme.Px(this, 8), h = Theme.Px(this, 4);
                float x = opis.Right - s / 2f - 1, y = opis.Top + opis.Height / 2f;
                var trojkat = sortRosnaco
                    ? new[] { new PointF(x - s / 2f, y + h / 2f), new PointF(x + s / 2f, y + h / 2f), new PointF(x, y - h / 2f) }
                    : new[] { new PointF(x - s / 2f, y - h / 2f), new PointF(x + s / 2f, y - h / 2f), new PointF(x, y + h / 2f) };
                var wygladzanie = e.Graphics.SmoothingMode;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (var kolor = new SolidBrush(Theme.Accent)) { e.Graphics.FillPolygon(kolor, trojkat); }
                e.Graphics.SmoothingMode = wygladzanie;
                // The title area is narrowed by the arrow plus a gap, so the text ellipsis never
                // overlaps the arrow.
                opis = new Rectangle(opis.X, opis.Y, Math.Max(0, opis.Width - s - Theme.Px(this, 4)), opis.Height);
            }
            using (var czcionka = new Font("Segoe UI", 7.5f, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, e.Header.Text.ToUpperInvariant(), czcionka, opis, sortowana ? Theme.Text : Theme.TextDim, flagi | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
        }

        /// <summary>
        /// Left empty so that all row painting happens in OnDrawSubItem.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e) { }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            bool sel = e.Item.Selected;
            // Column 0 is drawn from the row's left edge with column 0's width, since the bounds
            // given for column 0 can span the whole row.
            Rectangle wiersz = e.ColumnIndex == 0 ? new Rectangle(e.Item.GetBounds(ItemBoundsPortion.Entire).X, e.Bounds.Y, Columns[0].Width, e.Bounds.Height) : e.Bounds;
            // Unselected rows alternate colours by index parity.
            using (var tlo = new SolidBrush(sel ? Theme.Accent : (e.ItemIndex % 2 == 0 ? Theme.Input : Theme.ListAlt)))
                e.Graphics.FillRectangle(tlo, wiersz);

            // Column 0 is always left-aligned, whatever its header says.
            var flagi = (e.ColumnIndex == 0 ? HorizontalAlignment.Left : e.Header.TextAlign) switch
            {
                HorizontalAlignment.Center => TextFormatFlags.HorizontalCenter,
                HorizontalAlignment.Right => TextFormatFlags.Right,
                _ => TextFormatFlags.Left,
            };
            Rectangle r = wiersz;
            if (e.ColumnIndex == 0 && akcje.Count > 0)
            {
                int ak = Theme.Px(this, AkcjaSzer);
                using (var ikony = new Font("Segoe MDL2 Assets", 9))
                {
                    for (int i = 0; i < akcje.Count; i++)
                    {
                        var obl = new Rectangle(r.X + i * ak, r.Y, ak, r.Height);
                        // Colour priority: disabled, then hovered, then white on a selected row,
                        // then dim.
                        Color kolor = !Aktywna(i) ? Theme.Disabled
                            : e.ItemIndex == najWiersz && i == najAkcja ? akcje[i].Najechanie
                            : sel ? Color.White : Theme.TextDim;
                        TextRenderer.DrawText(e.Graphics, akcje[i].Ikona, ikony, obl, kolor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                    }
                }
                Linia(e.Graphics, r.X + SzerAkcji, r.Top, r.Bottom - 1, sel);
                // Content after the strip starts past it.
                r = new Rectangle(r.X + SzerAkcji, r.Y, Math.Max(0, r.Width - SzerAkcji), r.Height);
            }
            if (e.ColumnIndex == 0 && KolumnaWyboru)
            {
                bool zaznaczone = Obraz(e.Item) == 1;
                int d = Theme.Px(this, 14);
                // The d x d box is centred in the column 0 cell; for example a 40 px cell 24 px
                // high with d 14 puts it at x + 13, y + 5.
                var pole = new Rectangle(wiersz.X + (wiersz.Width - d) / 2, wiersz.Y + (wiersz.Height - d) / 2, d, d);
                // zaznaczone pole wyroznione wypelnieniem
                Theme.Box(e.Graphics, pole, Theme.Px(this, 3),
                    zaznaczone ? (sel ? Color.White : Theme.Accent) : Theme.Input,
                    zaznaczone ? (sel ? Color.White : Theme.Accent) : (sel ? Color.White : Theme.Border));
                if (zaznaczone)
                {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var fajka = new Pen(sel ? Theme.Accent : Color.White, Math.Max(1.6f, d / 7f)))
                        e.Graphics.DrawLines(fajka, new[]
                        {
                            new PointF(pole.X + d * 0.24f, pole.Y + d * 0.52f),
                            new PointF(pole.X + d * 0.43f, pole.Y + d * 0.71f),
                            new PointF(pole.X + d * 0.77f, pole.Y + d * 0.31f),
                        });
                    e.Graphics.SmoothingMode = SmoothingMode.Default;
                }
                Linia(e.Graphics, wiersz.Right, wiersz.Top, wiersz.Bottom - 1, sel);
                // A tick column draws no text or thumbnail.
                return;
            }
            string napis = e.SubItem.Text;
            if (e.ColumnIndex == 0 && Miniatura != null)
            {
                int margines = Theme.Px(this, 4);
                int szer = Theme.Px(this, SzerMiniatury);
                // The thumbnail box is inset by the margin on every side of a szer-wide slot.
                try { Miniatura(e.Graphics, new Rectangle(r.X + margines, r.Y + margines, szer - 2 * margines, r.Height - 2 * margines), e.ItemIndex, sel ? Color.White : Theme.Text); }
                catch { }
                r = new Rectangle(r.X + szer, r.Y, Math.Max(0, r.Width - szer), r.Height);
                // Text beside a thumbnail is trimmed.
                napis = napis.Trim();
            }
            r.Inflate(-6, 0);
            TextRenderer.DrawText(e.Graphics, napis, Font, r, sel ? Color.White : Theme.Text, flagi | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
            Linia(e.Graphics, wiersz.Right, wiersz.Top, wiersz.Bottom - 1, sel);
        }

        /// <summary>
        /// Draws a separator at krawedz - 2 with a shadow at krawedz - 1; selected rows use a
        /// lighter accent line and no shadow.
        /// </summary>
        private static void Linia(Graphics g, int krawedz, int y0, int y1, bool sel)
        {
            using (var pen = new Pen(sel ? ControlPaint.Light(Theme.Accent, 0.30f) : Theme.Siatka)) { g.DrawLine(pen, krawedz - 2, y0, krawedz - 2, y1); }
            if (!sel) { using (var pen = new Pen(Theme.SiatkaCien)) { g.DrawLine(pen, krawedz - 1, y0, krawedz - 1, y1); } }
        }

        // ---------------------------------------------------------------- Akcje wiersza

        private class Akcja
        {
            /// <summary>
            /// Glyph text drawn with the Segoe MDL2 Assets font.
            /// </summary>
            public string Ikona;
            public Color Najechanie;
            public Action<int> Wykonaj;
            /// <summary>
            /// Null means the action is always enabled.
            /// </summary>
            public Func<bool> Aktywna;
        }

        // ---------------------------------------------------------- Kolumna rosnąca

        private int Rosnaca
        {
            // KolumnaRosnaca if it is in range, otherwise the last column; with no columns this is
            // -1.
            get { return KolumnaRosnaca >= 0 && KolumnaRosnaca < Columns.Count ? KolumnaRosnaca : Columns.Count - 1; }
        }

        /// <summary>
        /// True while Dopasuj runs, so the width changes it makes neither re-enter nor overwrite
        /// baza.
        /// </summary>
        private bool wDopasowaniu;

        // ---------------------------------------------------------------- Podział szerokości

        internal void NoweKolumny()
        {
            // Called after columns are built: clears sorting, widens column 0 by the action strip
            // and records the widths as bases.
            sortKol = -1;
            if (akcje.Count > 0 && Columns.Count > 0) { Columns[0].Width += SzerAkcji; }
            ZapamietajKolumny();
        }

        internal void ZapamietajKolumny()
        {
            // Base widths that Dopasuj scales from; the stretch column's entry is not used.
            baza = new int[Columns.Count];
            for (int i = 0; i < baza.Length; i++) { baza[i] = Columns[i].Width; }
        }

        private int[] baza;

        internal void FillLastColumn()
        {
            // Re-entry through OnColumnWidthChanged or OnResize returns here.
            if (wDopasowaniu) { return; }
            wDopasowaniu = true;
            // Exceptions from fitting are swallowed and the flag is always reset.
            try { Dopasuj(); }
            catch { }
            finally { wDopasowaniu = false; }
        }

        private void Dopasuj()
        {
            int liczba = Columns.Count;
            if (liczba == 0 || !IsHandleCreated) { return; }
            // If the column count changed since the last record, the current widths become the new
            // bases.
            if (baza == null || baza.Length != liczba) { ZapamietajKolumny(); }
            int rosnaca = Rosnaca;
            int szerokosc = ClientSize.Width;
            int suma = 0;
            for (int i = 0; i < liczba; i++) { if (i != rosnaca) { suma += baza[i]; } }

            int minSzerego = Theme.Px(this, 40);
            // When less than Theme.Px(40) would remain, all other columns shrink by one factor,
            // never below 0.2; a client width of 300 with bases 150 and 250 gives 260/400 = 0.65.
            float skala = szerokosc - suma < minSzerego && suma > 0 ? Math.Max(0.2f, (float)(szerokosc - minSzerego) / suma) : 1f;

            suma = 0;
            for (int i = 0; i < liczba; i++)
            {
                if (i == rosnaca) { continue; }
                // Each column stays at least 20 px; in the example 150 and 250 become 97 and 162.
                int szer = Math.Max(20, (int)(baza[i] * skala));
                if (Columns[i].Width != szer) { Columns[i].Width = szer; }
                suma += szer;
            }
            // The stretch column takes the rest minus 1 px, so the total stays inside the client
            // width; in the example 300 - 259 - 1 = 40.
            int rozciagnieta = Math.Max(20, szerokosc - suma - 1);
            if (Columns[rosnaca].Width != rozciagnieta) { Columns[rosnaca].Width = rozciagnieta; }
            ShowScrollBar(Handle, 0, false);
        }

        /// <summary>
        /// Both size events refit the columns to the new client width.
        /// </summary>
        protected override void OnResize(EventArgs e) { base.OnResize(e); FillLastColumn(); }
        protected override void OnClientSizeChanged(EventArgs e) { base.OnClientSizeChanged(e); FillLastColumn(); }
    }
}
