/*
 * Routes calls that arrive from LISP by name to handlers that work on WinForms forms and controls
 * found through Nui. Call looks the name up case-insensitively in the Funkcje table and checks the
 * argument count against the stored minimum. It then runs the handler while LispDepth is raised,
 * and the finally block always lowers it again. Handlers convert LISP typed values with Str, Int
 * and Bool, and find controls and forms with C and F, which report a message and return null for
 * unknown names. No failure reaches LISP: an unknown function, too few arguments or a thrown
 * exception becomes a message and a nil result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace NORREMEX.UI
{
    /// <summary>
    /// Dispatcher funkcji nui-... wywoływanych z LISP-u: nazwa funkcji wskazuje minimalną liczbę argumentów
    /// i obsługę, która dostaje argumenty jako tablicę wartości.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Returns whatever the handler returns. Every failure path returns null, which LISP
        /// receives as nil.
        /// </summary>
        public static object Call(string name, ResultBuffer rb)
        {
            // Rozgrzej runs before the lookup, so it also runs for names that have no handler.
            Nui.Rozgrzej();
            ValueTuple<int, Func<TypedValue[], object>> f;
            if (!Funkcje.TryGetValue(name, out f))
            {
                Nui.Msg("nui-" + name + " nie jest jeszcze obsługiwana.");
                return null;
            }
            // A null buffer means no arguments were passed. The empty array lets zero-minimum
            // handlers such as WyborPliku run, and any handler with a minimum of 1 or more fails
            // the count check. For example, Form-Show with a null buffer gives 0 < 1 and shows the
            // "za mało argumentów" message.
            TypedValue[] a = rb == null ? new TypedValue[0] : rb.AsArray();
            // The count is only a minimum. Extra values are passed through, and handlers read them
            // as optional arguments, as MessageBox does with a[1] and a[2].
            if (a.Length < f.Item1)
            {
                Nui.Msg("nui-" + name + ": za mało argumentów.");
                return null;
            }
            // LispDepth stays raised only while the handler runs. The finally block restores it
            // even when the handler throws.
            Nui.LispDepth++;
            try
            {
                return f.Item2(a);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The caller in LISP gets nil.
                Nui.Msg("nui-" + name + ": " + ex.Message);
                return null;
            }
            finally
            {
                Nui.LispDepth--;
            }
        }

        public static void Shutdown()
        {
            Nui.Shutdown();
        }

        /// <summary>
        /// The key is the function name without the "nui-" prefix, matched ignoring case, so
        /// "form-show" finds the Form-Show entry. The value holds the minimum argument count and
        /// the handler. In most handlers a[0] is a control or form name, which goes to C or F.
        /// </summary>
        private static readonly Dictionary<string, ValueTuple<int, Func<TypedValue[], object>>> Funkcje =
            new Dictionary<string, ValueTuple<int, Func<TypedValue[], object>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "Form-Show",   Fun(1, a => { var f = F(a[0]); if (f != null) f.Show(); return T(true); }) },
                { "Form-Close",  Fun(1, a => { var f = F(a[0]); if (f != null) f.Close(); return null; }) },
                { "Form-IsActive", Fun(1, a => { var f = F(a[0]); return T(f != null ? f.IsActive : false); }) },
                { "Form-StartTimer", Fun(2, a => { var f = F(a[0]); if (f != null) f.StartTimer(Int(a[1])); return null; }) },
                { "Form-StopTimer",  Fun(1, a => { var f = F(a[0]); if (f != null) f.StopTimer(); return null; }) },

                { "Control-GetText",    Fun(1, a => { var c = C(a[0]); return c == null ? null : c.Text; }) },
                { "Control-SetText",    Fun(2, a => {
                    var c = C(a[0]); if (c == null) return null;
                    // Str turns nil into "", so setting a control's text to nil clears it.
                    string s = Str(a[1]);
                    // ta sama wartość w kontrolce z OnUpdate: zdarzenie wywoływane wprost zamiast przypisania
                    if (c.Text == s && c.Tag as string == "OnUpdate")
                        Nui.Fire(FormOf(a[0]), c.Name, "OnUpdate", false, s);
                    else
                        c.Text = s;
                    return null; }) },
                { "Control-GetCaption",  Fun(1, a => { var c = C(a[0]); return c == null ? null : c.Text; }) },
                { "Control-SetCaption", Fun(2, a => { var c = C(a[0]); if (c != null) c.Text = Str(a[1]); return null; }) },
                { "Control-GetValue",   Fun(1, a => {
                    var c = C(a[0]);
                    // Check boxes and radio buttons return the integers 1 and 0, not the T/nil
                    // that Form-IsActive returns.
                    if (c is CheckBox chk) return chk.Checked ? 1 : 0;
                    if (c is RadioButton rbt) return rbt.Checked ? 1 : 0;
                    if (c is DSpin sp) return sp.Value;
                    if (c is DTabStrip ts) return ts.Wybrana;
                    // Any other control gives its Text, and an unknown control gives nil.
                    return c == null ? null : c.Text; }) },
                { "Control-SetValue",   Fun(2, a => {
                    var c = C(a[0]);
                    // Bool treats only numeric zero and nil as false. A text value counts as true,
                    // so passing the string "0" checks the box.
                    if (c is CheckBox chk) chk.Checked = Bool(a[1]);
                    else if (c is RadioButton rbt) rbt.Checked = Bool(a[1]);
                    else if (c is DSpin sp) sp.Value = Int(a[1]);
                    else if (c != null) c.Text = Str(a[1]); return null; }) },
                { "Control-SetEnabled", Fun(2, a => { var c = C(a[0]); if (c != null) c.Enabled = Bool(a[1]); return null; }) },
                { "Control-SetVisible", Fun(2, a => {
                    var c = C(a[0]);
                    if (c == null) return null;
                    // FormOf takes the part of the name before '/', so "Form1/Edit1" looks up form
                    // "Form1". If no NuiForm is found, visibility is set directly on the control.
                    NuiForm nf = Nui.Form(FormOf(a[0]));
                    if (nf != null)
                        nf.Widocznosc(c, Bool(a[1]));
                    else
                        c.Visible = Bool(a[1]);
                    // A control is brought to the front only when it is shown, which puts it above
                    // overlapping siblings.
                    if (Bool(a[1]))
                        c.BringToFront();
                    return null; }) },

                { "ComboBox-GetCurSel", Fun(1, a => { var c = C(a[0]) as ComboBox; return c == null ? (object)null : c.SelectedIndex; }) },
                { "ComboBox-SetCurSel", Fun(2, a => SetSel(C(a[0]) as ComboBox, Int(a[1]))) },
                { "ComboBox-Clear", Fun(1, a => {
                    var c = C(a[0]);
                    // A DComboWarstw is refilled through Odswiez, not emptied. Other combo boxes
                    // lose all their items.
                    var wa = c as DComboWarstw;
                    if (wa != null) wa.Odswiez();
                    else { var cb = c as ComboBox; if (cb != null) cb.Items.Clear(); }
                    return null; }) },
                { "ComboBox-FindStringExact", Fun(2, a => {
                    var cb = C(a[0]) as ComboBox;
                    // -1 is returned for a missing combo and for no match, matching the -1 that
                    // means no selection.
                    if (cb == null) return -1;
                    string s = Str(a[1]);
                    if (s == null) return -1;
                    // The comparison ignores case, and the first match wins, so duplicate entries
                    // report the lowest index. Null items are compared as null.
                    for (int n = 0; n < cb.Items.Count; n++)
                        if (string.Equals(cb.Items[n] == null ? null : cb.Items[n].ToString(), s, StringComparison.OrdinalIgnoreCase))
                            return n;
                    return -1; }) },
                { "ComboBox-GetLBText", Fun(2, a => {
                    var cb = C(a[0]) as ComboBox;
                    if (cb == null) return null;
                    int i = Int(a[1]);
                    // An index out of range returns nil instead of throwing.
                    if (i < 0 || i >= cb.Items.Count) return null;
                    return cb.Items[i] == null ? null : cb.Items[i].ToString(); }) },
                { "ComboBox-GetEBText", Fun(1, a => { var cb = C(a[0]) as ComboBox; return cb == null ? "" : (cb.Text ?? ""); }) },
                { "Control-SetList",        Fun(2, a => {
                    var cb = C(a[0]) as ComboBox;
                    if (cb == null) return null;
                    DCombo dc = cb as DCombo;
                    // The text to reselect is captured before Items.Clear. A DCombo supplies
                    // OstatniWybor; other combos supply their current Text.
                    string ost = dc != null ? dc.OstatniWybor : cb.Text;
                    cb.BeginUpdate();
                    cb.Items.Clear();
                    // Arguments from index 1 onward are items, and only Text values are added. For
                    // example, ("Form1/c1" "A" 5 "B") adds A and B and skips the 5.
                    for (int n = 1; n < a.Length; n++)
                        if (a[n].TypeCode == (short)LispDataType.Text)
                            cb.Items.Add(Str(a[n]));
                    cb.EndUpdate();
                    // After refilling, the first item equal to the earlier choice, ignoring case,
                    // is selected again. If none matches, no item is selected here.
                    for (int n = 0; n < cb.Items.Count; n++)
                        if (string.Equals(cb.Items[n].ToString(), ost, StringComparison.OrdinalIgnoreCase))
                        {
                            cb.SelectedIndex = n;
                            break;
                        }
                    return null; }) },

                { "ImageComboBox-GetCurSel", Fun(1, a => { var ci = C(a[0]) as ColorCombo; if (ci != null) return ci.Aci - 1;
                                                           var c = C(a[0]) as ComboBox; return c == null ? (object)null : c.SelectedIndex; }) },
                { "ImageComboBox-SetCurSel", Fun(2, a => { var ci = C(a[0]) as ColorCombo;
                                                           // ColorCombo keeps a 1-based Aci. GetCurSel reports
                                                           // Aci - 1, so SetCurSel adds 1: index 0 becomes Aci
                                                           // 1, and Aci 7 reads back as index 6.
                                                           if (ci != null) { ci.Aci = Int(a[1]) + 1; return null; }
                                                           // Other combo boxes use SetSel, which ignores
                                                           // indexes outside -1..Count-1.
                                                           return SetSel(C(a[0]) as ComboBox, Int(a[1])); }) },

                { "ListView-Clear",    Fun(1, a => {
                    var lv = C(a[0]) as ListView;
                    var dl = lv as DListView;
                    // For a DListView the change is wrapped in Paczka before and ZglosZmiane
                    // after. The same pairing surrounds every clear, delete and fill of items in
                    // this table.
                    if (dl != null) dl.Paczka();
                    if (lv != null) lv.Items.Clear();
                    if (dl != null) dl.ZglosZmiane();
                    return null; }) },
                { "ListView-GetCount", Fun(1, a => { var lv = C(a[0]) as ListView; return lv == null ? 0 : lv.Items.Count; }) },
                { "ListView-GetSelCount", Fun(1, a => { var lv = C(a[0]) as ListView; return lv == null ? 0 : lv.SelectedIndices.Count; }) },
                { "ListView-GetSelectedNths", Fun(1, a => {
                    var lv = C(a[0]) as ListView;
                    if (lv == null || lv.SelectedIndices.Count == 0) return null;
                    // Builds a LISP list of Int32 indices in the order SelectedIndices enumerates
                    // them. An empty selection or a missing list gives nil.
                    var rb = new ResultBuffer(new TypedValue((short)LispDataType.ListBegin));
                    foreach (int i in lv.SelectedIndices)
                        rb.Add(new TypedValue((short)LispDataType.Int32, i));
                    rb.Add(new TypedValue((short)LispDataType.ListEnd));
                    return rb; }) },
                { "ListView-GetSelectedItems", Fun(1, a => {
                    var lv = C(a[0]) as ListView;
                    if (lv == null || lv.SelectedItems.Count == 0) return null;
                    var l = new List<string>();
                    foreach (ListViewItem lvi in lv.SelectedItems) l.Add(lvi.Text);
                    return List(l); }) },
                { "ListView-SetCurSel", Fun(2, a => {
                    var lv = C(a[0]) as ListView; if (lv == null) return null;
                    // The selection is cleared before the range check, so an index of -1 deselects
                    // everything.
                    int i = Int(a[1]); lv.SelectedIndices.Clear();
                    // The chosen row is also focused and scrolled into view.
                    if (i >= 0 && i < lv.Items.Count) { lv.Items[i].Selected = true; lv.Items[i].Focused = true; lv.Items[i].EnsureVisible(); }
                    return null; }) },
                { "ListView-DeleteItem", Fun(2, a => {
                    var lv = C(a[0]) as ListView; int i = Int(a[1]);
                    if (lv != null && i >= 0 && i < lv.Items.Count) { var dl = lv as DListView; if (dl != null) dl.Paczka(); lv.Items.RemoveAt(i); if (dl != null) dl.ZglosZmiane(); }
                    return null; }) },
                { "ListView-GetItemImage", Fun(2, a => {
                    var lv = C(a[0]) as ListView; if (lv == null) return null;
                    int i = Int(a[1]);
                    // A valid index returns DListView.Obraz of the item, an index out of range
                    // returns 0, and a missing list returns nil.
                    return i >= 0 && i < lv.Items.Count ? DListView.Obraz(lv.Items[i]) : 0; }) },
                { "ListView-SetItemImage", Fun(4, a => { var lv = C(a[0]) as ListView;
                    // Needs four arguments, but a[2] is never read. A DListView updates through
                    // UstawObraz. A plain ListView stores the number in the item's Tag, where
                    // FillList and AddItem also put it.
                    if (lv != null) { var dl = lv as DListView; if (dl != null) dl.UstawObraz(Int(a[1]), Int(a[3]));
                                      else if (Int(a[1]) >= 0 && Int(a[1]) < lv.Items.Count) lv.Items[Int(a[1])].Tag = Int(a[3]); }
                    return null; }) },
                { "ListView-FillList", Fun(2, a => {
                    var lv = C(a[0]) as ListView; if (lv == null) return null;
                    // wiersze to listy drugiego poziomu: tekst, numer obrazka, dalsze kolumny
                    var dl = lv as DListView; if (dl != null) dl.Paczka();
                    lv.Items.Clear();
                    var buf = new List<TypedValue>();
                    // gl tracks nesting depth: 1 is the outer list and 2 is one row. For example,
                    // (("A" 3 "x") ("B")) produces item A with Tag 3 and subitem x, and item B
                    // with Tag 0.
                    int gl = 0;
                    for (int n = 1; n < a.Length; n++)
                    {
                        var t = (LispDataType)a[n].TypeCode;
                        // buf is reset each time a row starts.
                        if (t == LispDataType.ListBegin) { gl++; if (gl == 2) buf.Clear(); }
                        else if (t == LispDataType.ListEnd)
                        {
                            // Empty rows are skipped. Atoms at depth 1 or depth 3 and deeper are
                            // never collected.
                            if (gl == 2 && buf.Count > 0)
                            {
                                // The second value of a row becomes the image number in Tag, and 0
                                // is used when the row has only text.
                                var li = new ListViewItem(Str(buf[0])) { Tag = buf.Count > 1 ? Int(buf[1]) : 0 };
                                for (int m = 2; m < buf.Count; m++) li.SubItems.Add(Str(buf[m]));
                                lv.Items.Add(li);
                            }
                            gl--;
                        }
                        else if (gl == 2)
                            buf.Add(a[n]);
                    }
                    if (dl != null) dl.ZglosZmiane();
                    return null; }) },

                { "MessageBox", Fun(1, a => Komunikat.Pokaz(Str(a[0]), a.Length > 1 ? Str(a[1]) : null, a.Length > 2 ? Int(a[2]) : 0)) },
                { "Gml", Fun(1, a => { if (Str(a[0]).ToLowerInvariant() != "wczytaj") throw new ArgumentException("nieznana podkomenda: " + Str(a[0]));
                                       if (a.Length < 2) throw new ArgumentException("brak ścieżki pliku");
                                       NORREMEX.UI.Gml.GmlRysunek.Opcje op = new NORREMEX.UI.Gml.GmlRysunek.Opcje();
                                       if (a.Length > 2) op.ZamienOsie = Bool(a[2]);
                                       // The text height is applied only if it parses with the
                                       // invariant culture and is positive. "2,5" fails and keeps
                                       // the default, while a LISP real works because Str formats
                                       // doubles with a dot.
                                       double wp; if (a.Length > 3 && double.TryParse(Str(a[3]), NumberStyles.Float, CultureInfo.InvariantCulture, out wp) && wp > 0) op.WysTekstu = wp;
                                       // The angle unit is lowercased, and an empty string keeps
                                       // the default.
                                       if (a.Length > 4 && Str(a[4]).Length > 0) op.KatJednostka = Str(a[4]).ToLowerInvariant();
                                       return NORREMEX.UI.Gml.GmlRysunek.Wczytaj(Str(a[1]), op); }) },
                { "WyborPliku", Fun(0, a => WyborPliku.Pokaz(a.Length > 0 ? Str(a[0]) : null, a.Length > 1 ? Str(a[1]) : null, a.Length > 2 ? Str(a[2]) : null, a.Length > 3 ? Int(a[3]) : 0)) },
                { "Aktualizacja", Fun(1, a => { switch (Str(a[0]).ToLowerInvariant())
                    { case "okno": { if (a.Length < 4) return null; var f = Nui.Form("Form24") as AktualizacjaForm; if (f == null) return null; f.Ustaw(Str(a[1]), Str(a[2]), Str(a[3])); f.Show(); return T(true); }
                      // "okno" needs three more texts and returns nil if "Form24" is not an
                      // AktualizacjaForm. "przejscie" and "czeka" turn their boolean results into
                      // T or nil. An unknown subcommand returns nil.
                      case "przejscie": return a.Length < 2 ? null : T(Aktualizacja.Przejscie(Str(a[1])));
                      case "czeka": return T(Aktualizacja.InstalatorCzeka); } return null; }) },

                { "Tree-Clear", Fun(1, a => { var t = C(a[0]) as ListView; if (t != null) { var dl = t as DListView; if (dl != null) dl.Paczka(); t.Items.Clear(); if (dl != null) dl.ZglosZmiane(); } return null; }) },
                { "Tree-AddParent", Fun(2, a => { var t = C(a[0]) as ListView; if (t == null) return null; var dl = t as DListView; if (dl != null) dl.Paczka();
                    // The ListView serves as the tree here, and every added item gets Tag 0.
                    int gl = 0; bool pierwszyAtom = false;
                    // A single text argument adds one item directly. The loop below then finds no
                    // list markers and adds nothing more.
                    if (a.Length == 2 && a[1].TypeCode == (short)LispDataType.Text) t.Items.Add(new ListViewItem(Str(a[1])) { Tag = 0 });
                    for (int n = 1; n < a.Length; n++)
                    {
                        var c = (LispDataType)a[n].TypeCode;
                        // From lists, only the first atom of each depth-2 list becomes an item;
                        // pierwszyAtom is cleared after that atom.
                        if (c == LispDataType.ListBegin) { gl++; pierwszyAtom = gl == 2; }
                        else if (c == LispDataType.ListEnd) gl--;
                        else if (pierwszyAtom) { t.Items.Add(new ListViewItem(Str(a[n])) { Tag = 0 }); pierwszyAtom = false; }
                    }
                    // ZglosZmiane pairs with the Paczka call at the start of this handler.
                    if (dl != null) dl.ZglosZmiane();
                    return null; }) },
                { "Tree-GetSelectedItem", Fun(1, a => { var t = C(a[0]) as ListView; return t == null || t.SelectedItems.Count <= 0 ? null : t.SelectedItems[0].Text; }) },
                { "Tree-GetItemLabel", Fun(2, a => a[1].TypeCode != (short)LispDataType.Text ? null : Str(a[1])) },

                { "ListView-SortTextItems", Fun(3, a => { var dl = C(a[0]) as DListView; if (dl != null) dl.Sortuj(Int(a[1]), Bool(a[2]), false); return null; }) },
                { "ListView-SortNumericItems", Fun(3, a => { var dl = C(a[0]) as DListView; if (dl != null) dl.Sortuj(Int(a[1]), Bool(a[2]), true); return null; }) },

                { "Control-SetPicture", Fun(2, a => { var c = C(a[0]); if (c == null) return null;
                    // The image is looked up by number through Obrazy.ZNumeru. A DButton receives
                    // it through Obraz and a PictureBox through Image. Other controls only trigger
                    // the form notification below.
                    System.Drawing.Image im = Obrazy.ZNumeru(Int(a[1]));
                    var db = c as DButton;
                    if (db != null) db.Obraz = im;
                    else { var pb = c as PictureBox; if (pb != null) pb.Image = im; }
                    NuiForm nf = Nui.Form(FormOf(a[0]));
                    // The form is told the image number, not the image, after the control has been
                    // updated.
                    if (nf != null) nf.PoZmianieObrazka(c, Int(a[1]));
                    return null; }) },

                { "ListView-AddItem", Fun(3, a => {
                    var lv = C(a[0]) as ListView; if (lv == null) return null;
                    // Argument order is control, image number, text, then column texts. The image
                    // comes before the text here, while FillList rows put the text first.
                    var li = new ListViewItem(Str(a[2])) { Tag = Int(a[1]) };
                    for (int i = 3; i < a.Length; i++) li.SubItems.Add(Str(a[i]));
                    var dl = lv as DListView;
                    if (dl != null) dl.Dodaj(li); else { lv.Items.Add(li); li.EnsureVisible(); }
                    // Returns the index of the last item, which is the new item's index when it
                    // was appended at the end.
                    return lv.Items.Count - 1; }) },
                { "ListView-GetCurSel", Fun(1, a => { var lv = C(a[0]) as ListView; return lv != null && lv.SelectedIndices.Count > 0 ? lv.SelectedIndices[0] : -1; }) },
                { "ListView-GetRowItems", Fun(2, a => {
                    // teksty kolumn wiersza; numer spoza zakresu daje puste teksty, po jednym na kolumnę
                    var lv = C(a[0]) as ListView; if (lv == null) return null;
                    // SubItems includes the item's own text as its first entry, so a row with two
                    // extra columns gives three strings.
                    int i = Int(a[1]);
                    var l = new List<string>();
                    if (i >= 0 && i < lv.Items.Count)
                    {
                        foreach (ListViewItem.ListViewSubItem si in lv.Items[i].SubItems)
                            l.Add(si.Text);
                    }
                    else
                        for (int n = 0; n < lv.Columns.Count; n++)
                            l.Add("");
                    return List(l); }) },
                { "ListView-GetColumnCount", Fun(1, a => { var lv = C(a[0]) as ListView; return lv == null ? 0 : lv.Columns.Count; }) },
                { "ListView-AddColumns", Fun(1, a => {
                    var lv = C(a[0]) as ListView; if (lv == null) return null;
                    // szerokości podane dla 96 dpi przeliczane na DPI kontrolki
                    float wsp;
                    // Example: at 144 DPI the factor is 1.5, so a width of 100 becomes 150 pixels.
                    using (var gr = lv.CreateGraphics()) wsp = gr.DpiX / 96f;
                    var buf = new List<TypedValue>();
                    for (int n = 1; n < a.Length; n++)
                    {
                        var t = (LispDataType)a[n].TypeCode;
                        // Each column spec is a list (title alignment width). ListBegin only
                        // resets the buffer and depth is not tracked, so the outer list's
                        // ListBegin just clears an empty buffer.
                        if (t == LispDataType.ListBegin) buf.Clear();
                        else if (t == LispDataType.ListEnd)
                        {
                            if (buf.Count > 0)
                            {
                                var ch = lv.Columns.Add(Str(buf[0]));
                                // Alignment 1 is right, 2 is center, and any other value is left.
                                if (buf.Count > 1)
                                    ch.TextAlign = Int(buf[1]) == 1 ? HorizontalAlignment.Right : Int(buf[1]) == 2 ? HorizontalAlignment.Center
                                                 : HorizontalAlignment.Left;
                                if (buf.Count > 2)
                                    ch.Width = (int)Math.Round(Int(buf[2]) * wsp);
                            }
                            // Clearing at ListEnd also drops atoms that follow a closed spec, so
                            // stray values cannot leak into the next column.
                            buf.Clear();
                        }
                        else
                            buf.Add(a[n]);
                    }
                    var dl = lv as DListView;
                    // A DListView is notified of the new columns and then stretches its last
                    // column.
                    if (dl != null) { dl.NoweKolumny(); dl.FillLastColumn(); }
                    return null; }) }
            };

        /// <summary>
        /// Wraps the strings as Text values between ListBegin and ListEnd, giving LISP a flat list
        /// of strings.
        /// </summary>
        private static ResultBuffer List(IEnumerable<string> items)
        {
            var rb = new ResultBuffer(new TypedValue((short)LispDataType.ListBegin));
            foreach (string s in items)
                rb.Add(new TypedValue((short)LispDataType.Text, s));
            rb.Add(new TypedValue((short)LispDataType.ListEnd));
            return rb;
        }

        /// <summary>
        /// Packs the minimum argument count with the handler, so table entries stay short.
        /// </summary>
        private static ValueTuple<int, Func<TypedValue[], object>> Fun(int wym, Func<TypedValue[], object> f)
        {
            return new ValueTuple<int, Func<TypedValue[], object>>(wym, f);
        }

        private static object SetSel(ComboBox cb, int i)
        {
            // -1 is allowed and clears the selection. Any other index out of range is ignored
            // without a message.
            if (cb != null && i >= -1 && i < cb.Items.Count)
                cb.SelectedIndex = i;
            return null;
        }

        /// <summary>
        /// Resolves the name through Nui.Ctrl. When nothing is found it shows a message and returns
        /// null, so each handler must check for null.
        /// </summary>
        private static Control C(TypedValue v)
        {
            string nazwa = Str(v);
            Control c = Nui.Ctrl(nazwa);
            if (c == null)
                Nui.Msg("brak kontrolki " + nazwa);
            return c;
        }

        private static NuiForm F(TypedValue v)
        {
            // Same pattern as C, for forms.
            NuiForm f = Nui.Form(Str(v));
            if (f == null)
                Nui.Msg("brak okna " + Str(v));
            return f;
        }

        private static string FormOf(TypedValue v)
        {
            string s = Str(v);
            // Example: "Form1/Lista" gives "Form1", and a name without '/' is returned whole.
            int i = s.IndexOf('/');
            return i < 0 ? s : s.Substring(0, i);
        }

        /// <summary>
        /// Doubles use the invariant culture, so 2.5 becomes "2.5" and not "2,5". Integers and text
        /// go through Convert.ToString, so Int32 5 becomes "5".
        /// </summary>
        private static string Str(TypedValue v)
        {
            switch ((LispDataType)v.TypeCode)
            {
                case LispDataType.Nil: return "";
                case LispDataType.T_atom: return "T";
                case LispDataType.Double: return ((double)v.Value).ToString(CultureInfo.InvariantCulture);
                default: return Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Doubles are truncated toward zero, so 2.9 gives 2 and -2.9 gives -2. T gives 1 and nil
        /// gives 0. Other values are parsed as text, and a failed parse leaves 0.
        /// </summary>
        private static int Int(TypedValue v)
        {
            switch ((LispDataType)v.TypeCode)
            {
                case LispDataType.Int16: return (short)v.Value;
                case LispDataType.Int32: return (int)v.Value;
                case LispDataType.Double: return (int)(double)v.Value;
                case LispDataType.T_atom: return 1;
                case LispDataType.Nil: return 0;
                default: { int r; int.TryParse(Convert.ToString(v.Value), out r); return r; }
            }
        }

        /// <summary>
        /// Only numeric zero and nil are false. Text, T and any other type are true, including an
        /// empty string.
        /// </summary>
        private static bool Bool(TypedValue v)
        {
            switch ((LispDataType)v.TypeCode)
            {
                case LispDataType.Int16:
                case LispDataType.Int32:
                    return Int(v) != 0;
                case LispDataType.Double:
                    return (double)v.Value != 0;
                case LispDataType.Nil:
                    return false;
                default: return true;
            }
        }

        /// <summary>
        /// Builds a buffer holding the T atom for true. For false it returns null, which LISP sees
        /// as nil.
        /// </summary>
        private static object T(bool b)
        {
            return b ? (object)new ResultBuffer(new TypedValue((short)LispDataType.T_atom)) : null;
        }
    }
}
