/*
 * Loads a GML file into the active drawing and returns a Polish summary of what was loaded.
 * GmlCzytnik parses the file, and then one transaction, under a document lock, draws each object
 * into model space on a layer named after its class. Each part becomes a point or polyline, and
 * each label becomes a text with an optional leader line. Every drawn element gets an Xrecord
 * under NORREMEX_GML in its extension dictionary, holding the header built by Naglowek. Objects
 * that draw nothing go to the Obiekty subdictionary instead, objects whose gml:id is already in
 * the drawing are skipped, and Dane reads the header back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace NORREMEX.UI.Gml
{
    /// <summary>
    /// Wczytanie zawartości pliku GML do rysunku. Części geometryczne i etykiety obiektów rysowane są
    /// w przestrzeni modelu, na warstwie klasy obiektu, a dane GML obiektu zapisywane są w Xrecordzie
    /// w słowniku rozszerzeń każdego elementu. Obiekty bez elementów graficznych oraz treść pliku trafiają
    /// do podsłownika NORREMEX_GML w słowniku nazwanych obiektów rysunku.
    /// </summary>
    internal static class GmlRysunek
    {
        /// <summary>Klucz podsłownika NORREMEX_GML w słowniku nazwanych obiektów rysunku.</summary>
        internal const string Klucz = "NORREMEX_GML";

        /// <summary>Wersja danych w Xrecordzie obiektu (pierwsza pozycja).</summary>
        private const short Format = 1;

        /// <summary>Długość porcji tekstu XML w Xrecordzie.</summary>
        private const int Kawalek = 250;

        /// <summary>Sufiks nazwy warstwy prezentacji graficznej obiektu.</summary>
        private const string SufiksOpisu = "_opis";

        /// <summary>
        /// Import settings passed to Wczytaj by the caller.
        /// </summary>
        internal sealed class Opcje
        {
            /// <summary>
            /// Passed to GmlCzytnik.Czytaj to choose whether the two coordinate axes are swapped
            /// while reading.
            /// </summary>
            public bool ZamienOsie = true;
            /// <summary>
            /// Base label height in drawing units, multiplied by each label's positive scale in
            /// Tekst.
            /// </summary>
            public double WysTekstu = 1.0;
            /// <summary>
            /// Any value other than "stopnie" or "auto" makes label angles count as radians.
            /// </summary>
            public string KatJednostka = "auto"; // auto | stopnie | radiany
        }

        /// <summary>
        /// Returns the summary text, or an error message when the file is not valid XML. Other
        /// exceptions propagate, and it throws when no drawing is open.
        /// </summary>
        internal static string Wczytaj(string sciezka, Opcje op)
        {
            Document doc = Core.DocumentManager.MdiActiveDocument ??
                           throw new InvalidOperationException("brak otwartego rysunku");
            GmlPlik plik;
            try { plik = GmlCzytnik.Czytaj(sciezka, op.ZamienOsie); }
            catch (System.Xml.XmlException e) { return "Plik nie jest poprawnym XML/GML:\n" + e.Message; }

            // Lookup from gml:id to object, used to find the object a presentation shows. When an
            // id repeats, the first object keeps the entry.
            var poId = new Dictionary<string, GmlObiekt>(StringComparer.Ordinal);
            foreach (GmlObiekt o in plik.Obiekty)
                if (o.GmlId != null && !poId.ContainsKey(o.GmlId)) poId[o.GmlId] = o;
            // In auto mode a single angle larger than 2π switches every label to degrees. For
            // example, one angle of 45 means degrees, while angles that all stay within 6.283 are
            // taken as radians.
            bool stopnie = op.KatJednostka == "stopnie" ||
                           (op.KatJednostka == "auto" && plik.Obiekty.SelectMany(o => o.Etykiety).Any(
                               e => e.Kat.HasValue && Math.Abs(e.Kat.Value) > 2 * Math.PI + 1e-9));

            // Counters for the summary. An object counts as drawn or as stored in the dictionary,
            // or it is skipped.
            int zNarysowanych = 0, zDanymi = 0, pominiete = 0, etykiet = 0, elementow = 0;
            // A sorted dictionary keeps the per-class counts in ordinal key order in the summary.
            var poKlasie = new SortedDictionary<string, int>(StringComparer.Ordinal);
            Database db = doc.Database;
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Collected before anything is added, so only objects from earlier loads are
                // skipped, not repeats within this file.
                HashSet<string> istniejace = IstniejaceId(tr, db);
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // Per-call layer cache, case-insensitive to match AutoCAD layer name comparison.
                var warstwy = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                var ngml = Slownik(tr, nod, Klucz);
                var obiekty = Slownik(tr, ngml, "Obiekty");
                // The file record under "Plik" is written even when every object turns out to be
                // skipped.
                ZapiszPlik(tr, ngml, plik, sciezka);

                foreach (GmlObiekt o in plik.Obiekty)
                {
                    if (o.GmlId != null && istniejace.Contains(o.GmlId)) { pominiete++; continue; }
                    poKlasie[o.Klasa] = poKlasie.TryGetValue(o.Klasa, out int n) ? n + 1 : 1;
                    // XML is serialized once per object and passed to every element, but
                    // RysujElement keeps it only on the role-0 element.
                    string xml = o.Xml.ToString(SaveOptions.DisableFormatting);

                    // warstwa obiektu: nazwa klasy, a dla prezentacji – klasa obiektu przedstawianego z sufiksem opisu
                    bool graficzny = true;
                    string klasa = o.Klasa;
                    // A presentation object goes on the layer of the class it presents plus
                    // "_opis", for example "X_opis". If the presented object is unknown, the layer
                    // is "PrezentacjaGraficzna_opis".
                    if (o.JestPrezentacja)
                        klasa = ((o.ObiektPrzedstawiany != null && poId.TryGetValue(o.ObiektPrzedstawiany, out GmlObiekt przed)
                                    ? przed.Klasa : "PrezentacjaGraficzna") + SufiksOpisu);
                    ObjectId warstwa = WarstwaObiektu(klasa, tr, lt, warstwy);

                    // geometria obiektu
                    for (int i = 0; i < o.Czesci.Count; i++)
                    {
                        GmlCzesc cz = o.Czesci[i];
                        Entity e = Element(cz);
                        if (e == null) continue;
                        // Role 0 marks the first element drawn for an object, the one that carries
                        // the XML and counts in IstniejaceId. Further geometry parts get role 1,
                        // and the part kind and index are stored with it.
                        RysujElement(e, (short)(graficzny ? 0 : 1),
                                     (short)cz.Rodzaj, i, ref elementow, warstwa, tr, ms, o, xml);
                        // Cleared after every drawn element, so only the very first one, part or
                        // label, gets role 0.
                        graficzny = false;
                    }
                    // etykiety, każda jako osobny element rysunku
                    for (int i = 0; i < o.Etykiety.Count; i++)
                    {
                        GmlEtykieta et = o.Etykiety[i];
                        DBText txt = Tekst(et, TrescEtykiety(et, o, poId), op.WysTekstu, stopnie, db);
                        if (txt == null) continue;
                        // If no part was drawn, the first label becomes the role-0 element; later
                        // labels get role 2 and kind -1.
                        RysujElement(txt, (short)(graficzny ? 0 : 2),
                                     -1, i, ref elementow, warstwa, tr, ms, o, xml);
                        graficzny = false;
                        etykiet++;
                        // The leader line runs from the text point to the referenced vertex. It
                        // always gets role 3, shares the label's index, and never changes
                        // graficzny.
                        if (et.Odnosnik != null)
                        {
                            GmlWierzcholek wo = et.Odnosnik.Value;
                            var lin = new Line(new Point3d(et.Punkt.X, et.Punkt.Y, 0), new Point3d(wo.X, wo.Y, 0));
                            RysujElement(lin, 3, -1, i, ref elementow,
                                         warstwa, tr, ms, o, xml);
                        }
                    }
                    // Still true only when no part or label produced an element, for example a
                    // label whose text resolved to null.
                    if (graficzny)
                    {
                        // nic graficznego: obiekt (lub etykieta bez tekstu) zostaje w słowniku
                        string klucz = KluczSlownika(o.GmlId ?? o.Klasa + "_" + Guid.NewGuid().ToString("N"));
                        // Stored with role 0, kind -1, number 0 and an empty signature, so the
                        // record has the same layout that Dane and IstniejaceId expect.
                        var xr = new Xrecord { Data = Naglowek(o, Stan.ZBazy, 0, -1, 0, "", xml) };
                        obiekty.SetAt(klucz, xr); tr.AddNewlyCreatedDBObject(xr, true);
                        zDanymi++;
                    }
                    else zNarysowanych++;
                }
                // Nothing is written to the drawing unless the whole loop completes. An exception
                // disposes the transaction uncommitted.
                tr.Commit();
            }

            var sb = new StringBuilder();
            sb.AppendLine("Wczytano plik GML: " + Path.GetFileName(sciezka));
            if (!string.IsNullOrEmpty(plik.UkladSrs)) sb.AppendLine("Układ: " + plik.UkladSrs);
            sb.AppendLine();
            sb.AppendLine("Obiekty narysowane: " + zNarysowanych + " (elementów rysunku: " + elementow + ", w tym etykiet: " + etykiet + ")");
            sb.AppendLine("Obiekty bez geometrii (zapisane w rysunku): " + zDanymi);
            if (pominiete > 0) sb.AppendLine("Pominięte – już są w rysunku (ten sam gml:id): " + pominiete);
            if (poKlasie.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Klasy obiektów:");
                foreach (KeyValuePair<string, int> kv in poKlasie)
                    sb.AppendLine("  " + kv.Key + ": " + kv.Value);
            }
            if (plik.Ostrzezenia.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Ostrzeżenia:");
                foreach (string w in plik.Ostrzezenia) sb.AppendLine("  " + w);
            }
            // TrimEnd removes the final line break left by AppendLine.
            return sb.ToString().TrimEnd();
        }

        /// <summary>Treść etykiety: wprost z atrybutu value, a dla obiektów referowanych – wartość atrybutu obiektu referowanego.</summary>
        private static string TrescEtykiety(GmlEtykieta et, GmlObiekt prez, Dictionary<string, GmlObiekt> poId)
        {
            // A direct text value wins. Otherwise the text comes from the first leaf element,
            // matched by local name, in the presented object's XML.
            if (!string.IsNullOrEmpty(et.Tekst)) return et.Tekst;
            if (string.IsNullOrEmpty(et.NazwaAtrybutu) || prez.ObiektPrzedstawiany == null ||
                !poId.TryGetValue(prez.ObiektPrzedstawiany, out GmlObiekt przedstawiany)) return null;
            var el = przedstawiany.Xml.Descendants().FirstOrDefault(e => e.Name.LocalName == et.NazwaAtrybutu && !e.HasElements);
            if (el == null) return null;
            string w = el.Value.Trim();
            // identyfikator: tylko część po ostatniej kropce
            if (et.NazwaAtrybutu.StartsWith("id", StringComparison.Ordinal) && w.Contains('.'))
                w = w.Substring(w.LastIndexOf('.') + 1);
            return w;
        }

        /// <summary>Element geometryczny rysunku: punkt albo polilinia; null, gdy linia ma mniej niż dwa wierzchołki.</summary>
        private static Entity Element(GmlCzesc cz)
        {
            // A point part uses only its first vertex and is the only kind that keeps Z. Polylines
            // are flat at elevation 0.
            if (cz.Rodzaj == GmlRodzajCzesci.Punkt)
            {
                GmlWierzcholek w = cz.Wierzcholki[0];
                return new DBPoint(new Point3d(w.X, w.Y, w.Z));
            }
            if (cz.Wierzcholki.Count < 2) return null;
            var pl = new Polyline(cz.Wierzcholki.Count);
            for (int i = 0; i < cz.Wierzcholki.Count; i++)
            {
                GmlWierzcholek w = cz.Wierzcholki[i];
                // An open polyline's last vertex has no following segment, so its bulge is forced
                // to 0. A closed one keeps it for the closing segment.
                double wypuklosc = (cz.Zamknieta || i < cz.Wierzcholki.Count - 1) ? w.Wypuklosc : 0;
                pl.AddVertexAt(i, new Point2d(w.X, w.Y), wypuklosc, 0, 0);
            }
            pl.Closed = cz.Zamknieta;
            return pl;
        }

        /// <summary>Tekst etykiety z orientacją i justyfikacją jak w zapisie GML.</summary>
        private static DBText Tekst(GmlEtykieta et, string tresc, double wys, bool stopnie, Database db)
        {
            // Empty or null text produces no element, and the caller then skips the label
            // entirely, leader included.
            if (string.IsNullOrEmpty(tresc)) return null;
            double kat = et.Kat ?? 0;
            if (stopnie) kat = kat * Math.PI / 180.0;
            var pkt = new Point3d(et.Punkt.X, et.Punkt.Y, 0);
            var t = new DBText
            {
                TextString = tresc,
                Height = wys * ((et.Skala != null && et.Skala.Value > 0) ? et.Skala.Value : 1.0),
                Rotation = kat,
                Position = pkt,
            };
            // GML codes 1–9 index the array from position 1, skipping BaseLeft at index 0. Any
            // other code, including 0, leaves the default BaseLeft.
            AttachmentPoint p = (et.Justyfikacja >= 1 && et.Justyfikacja <= 9) ? Justyfikacje[et.Justyfikacja] : AttachmentPoint.BaseLeft;
            if (p != AttachmentPoint.BaseLeft)
            {
                // For non-default justification the label point becomes the alignment point.
                // AdjustAlignment then recomputes Position from it using the database.
                t.Justify = p;
                t.AlignmentPoint = pkt;
                t.AdjustAlignment(db);
            }
            return t;
        }

        /// <summary>Nagłówek danych obiektu: format, schemat, identyfikatory, stan, rola+rodzaj+nr, sygnatura, xml.</summary>
        private static ResultBuffer Naglowek(GmlObiekt o, Stan stan, short rola, short rodzaj, int nr, string sygnatura, string xml)
        {
            // Layout read by Dane: 0 format, 1 class, 2 space, 3 gml:id, 4 local id, 5 namespace,
            // 6 version id, 7 state, 8 role, 9 kind, 10 number, 11 signature. XML chunks start at
            // index 12. Null strings become "" so indices never shift.
            var rb = new ResultBuffer(
                new TypedValue(70, Format),
                new TypedValue(1, o.Klasa ?? ""),
                new TypedValue(1, o.Przestrzen ?? ""),
                new TypedValue(1, o.GmlId ?? ""),
                new TypedValue(1, o.LokalnyId ?? ""),
                new TypedValue(1, o.PrzestrzenNazw ?? ""),
                new TypedValue(1, o.WersjaId ?? ""),
                new TypedValue(71, (short)stan),
                new TypedValue(72, rola),
                new TypedValue(73, rodzaj),
                new TypedValue(90, nr),
                new TypedValue(1, sygnatura ?? ""));
            // The XML is split into 250-character strings, so 600 characters become chunks of 250,
            // 250 and 100. Null XML, as on non-role-0 elements, adds no chunks.
            if (xml != null)
                for (int p = 0; p < xml.Length; p += Kawalek)
                    rb.Add(new TypedValue(1, xml.Substring(p, Math.Min(Kawalek, xml.Length - p))));
            return rb;
        }

        /// <summary>Zapis danych obiektu do słownika rozszerzeń elementu rysunku.</summary>
        private static void ZapiszDane(Transaction tr, Entity e, GmlObiekt o,
                                       Stan stan, short rola, short rodzaj, int nr, string sygnatura, string xml)
        {
            // Reuses an existing extension dictionary. SetAt under the same key replaces any
            // earlier NORREMEX_GML entry.
            if (e.ExtensionDictionary.IsNull) e.CreateExtensionDictionary();
            var slownik = (DBDictionary)tr.GetObject(e.ExtensionDictionary, OpenMode.ForWrite);
            var xr = new Xrecord { Data = Naglowek(o, stan, rola, rodzaj, nr, sygnatura, xml) };
            slownik.SetAt(Klucz, xr);
            tr.AddNewlyCreatedDBObject(xr, true);
        }

        /// <summary>
        /// Writes one file record: format, path, local time in sortable "s" form, SRS, then the
        /// whole root XML in 250-character chunks.
        /// </summary>
        private static void ZapiszPlik(Transaction tr, DBDictionary slownik, GmlPlik plik, string sciezka)
        {
            var dane = new ResultBuffer(
                new TypedValue(70, Format), new TypedValue(1, sciezka),
                new TypedValue(1, DateTime.Now.ToString("s", CultureInfo.InvariantCulture)),
                new TypedValue(1, plik.UkladSrs ?? ""));
            string xml = plik.Korzen.ToString(SaveOptions.DisableFormatting);
            for (int p = 0; p < xml.Length; p += Kawalek)
                dane.Add(new TypedValue(1, xml.Substring(p, Math.Min(Kawalek, xml.Length - p))));
            // Xrecord.Data returns a copy, so the buffer is filled before it is assigned.
            var xr = new Xrecord { Data = dane };
            // Only one file record is kept: the previous one is erased before the new one takes
            // the "Plik" key.
            if (slownik.Contains("Plik")) tr.GetObject(slownik.GetAt("Plik"), OpenMode.ForWrite).Erase();
            slownik.SetAt("Plik", xr);
            tr.AddNewlyCreatedDBObject(xr, true);
        }

        /// <summary>Podsłownik o podanej nazwie; tworzony, gdy go brak.</summary>
        private static DBDictionary Slownik(Transaction tr, DBDictionary rodzic, string nazwa)
        {
            // The existing subdictionary is opened for write, so the caller can add entries to it
            // in the same transaction.
            if (rodzic.Contains(nazwa)) return (DBDictionary)tr.GetObject(rodzic.GetAt(nazwa), OpenMode.ForWrite);
            var nd = new DBDictionary();
            rodzic.SetAt(nazwa, nd);
            tr.AddNewlyCreatedDBObject(nd, true);
            return nd;
        }

        /// <summary>
        /// Replaces every character listed in zakazane with an underscore and keeps all others, so
        /// "a:b" becomes "a_b".
        /// </summary>
        private static string KluczSlownika(string s)
        {
            var sb = new StringBuilder(s.Length);
            const string zakazane = "<>/\\\":;?*|,=`";
            foreach (char c in s) sb.Append(zakazane.IndexOf(c) >= 0 || c == '\\' ? '_' : c);
            return sb.ToString();
        }

        /// <summary>Identyfikatory gml:id obiektów już zapisanych w rysunku.</summary>
        private static HashSet<string> IstniejaceId(Transaction tr, Database db)
        {
            var istniejace = new HashSet<string>(StringComparer.Ordinal);
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId oid in ms)
            {
                // Non-entity objects are skipped. Only role-0 elements with a non-empty gml:id
                // count, so each drawn object is found once.
                if (!(tr.GetObject(oid, OpenMode.ForRead) is Entity e)) continue;
                DaneObiektu d = Dane(tr, e);
                if (d != null && d.Rola == 0 && d.GmlId.Length > 0) istniejace.Add(d.GmlId);
            }
            // obiekty tylko-z-bazy stoją w słowniku, nie w przestrzeni modelu
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            if (nod.Contains(Klucz))
            {
                var ngml = (DBDictionary)tr.GetObject(nod.GetAt(Klucz), OpenMode.ForRead);
                if (ngml.Contains("Obiekty"))
                    foreach (DBDictionaryEntry de in (DBDictionary)tr.GetObject(ngml.GetAt("Obiekty"), OpenMode.ForRead))
                        if (tr.GetObject(de.Value, OpenMode.ForRead) is Xrecord xr && xr.Data != null)
                        {
                            TypedValue[] t = xr.Data.AsArray();
                            // Index 3 of the shared header layout holds the gml:id.
                            if (t.Length > 3) istniejace.Add((string)t[3].Value);
                        }
            }
            return istniejace;
        }

        /// <summary>Dane GML elementu z jego słownika rozszerzeń; null, gdy element nie pochodzi z GML.</summary>
        internal static DaneObiektu Dane(Transaction tr, Entity e)
        {
            // Returns null for any entity without a NORREMEX_GML Xrecord or with fewer than 12
            // header values.
            if (e.ExtensionDictionary.IsNull) return null;
            if (!(tr.GetObject(e.ExtensionDictionary, OpenMode.ForRead) is DBDictionary slownik) || !slownik.Contains(Klucz)) return null;
            if (!(tr.GetObject(slownik.GetAt(Klucz), OpenMode.ForRead) is Xrecord xr) || xr.Data == null) return null;
            TypedValue[] t = xr.Data.AsArray();
            if (t.Length < 12) return null;
            var d = new DaneObiektu
            {
                Klasa = (string)t[1].Value, Przestrzen = (string)t[2].Value, GmlId = (string)t[3].Value,
                LokalnyId = (string)t[4].Value, PrzestrzenNazw = (string)t[5].Value, WersjaId = (string)t[6].Value,
                Stan = (Stan)(short)t[7].Value, Rola = (short)t[8].Value, Rodzaj = (short)t[9].Value,
                Nr = Convert.ToInt32(t[10].Value), Sygnatura = (string)t[11].Value,
            };
            // Any values from index 12 on are XML chunks and are joined back in order. Without
            // them Xml stays null.
            if (t.Length > 12)
            {
                var xml = new StringBuilder();
                for (int i = 12; i < t.Length; i++) xml.Append((string)t[i].Value);
                d.Xml = xml.ToString();
            }
            return d;
        }

        /// <summary>Stan obiektu: 0 – wczytany z bazy, 1 – nowy, 2 – zmieniony, 3 – usunięty.</summary>
        internal enum Stan : short { ZBazy, Nowy, Zmieniony, Usuniety }

        /// <summary>
        /// In-memory form of one header, filled by Dane.
        /// </summary>
        internal sealed class DaneObiektu
        {
            public string Klasa, Przestrzen, GmlId, LokalnyId, PrzestrzenNazw, WersjaId, Sygnatura, Xml;
            public Stan Stan;
            /// <summary>
            /// 0 first element with XML, 1 further geometry part, 2 further label, 3 leader line.
            /// </summary>
            public short Rola;
            /// <summary>
            /// Part kind as a number, or -1 for labels and leaders.
            /// </summary>
            public short Rodzaj;
            public int Nr;
        }

        /// <summary>Znormalizowana sygnatura geometrii elementu: wierzchołki, punkt, tekst z pozycją albo odcinek.</summary>
        internal static string Sygnatura(Entity e)
        {
            var sb = new StringBuilder();
            // Closed polylines start with "Z", open ones with "O", then each vertex follows as
            // x,y,bulge. A closed polyline with one vertex (1,2) and bulge 0 gives
            // "Z;1.000,2.000,0.0000".
            if (e is Polyline pl)
            {
                sb.Append(pl.Closed ? "Z" : "O");
                for (int i = 0; i < pl.NumberOfVertices; i++)
                {
                    Point2d w = pl.GetPoint2dAt(i);
                    sb.Append(';').Append(F(w.X, "0.000")).Append(',').Append(F(w.Y, "0.000")).Append(',').Append(F(pl.GetBulgeAt(i), "0.0000"));
                }
            }
            else if (e is DBPoint dp)
                sb.Append("P;").Append(F(dp.Position.X, "0.000")).Append(',').Append(F(dp.Position.Y, "0.000")).Append(',').Append(F(dp.Position.Z, "0.000"));
            else if (e is DBText dt)
                sb.Append("T;").Append(F(dt.Position.X, "0.000")).Append(',').Append(F(dt.Position.Y, "0.000"))
                  .Append(',').Append(F(dt.Rotation, "0.0000")).Append(';').Append(dt.TextString);
            else if (e is Line l)
                sb.Append("L;").Append(F(l.StartPoint.X, "0.000")).Append(',').Append(F(l.StartPoint.Y, "0.000"))
                  .Append(';').Append(F(l.EndPoint.X, "0.000")).Append(',').Append(F(l.EndPoint.Y, "0.000"));
            return sb.ToString();

            // Invariant culture keeps a dot as the decimal separator whatever the system locale.
            string F(double v, string k) => v.ToString(k, CultureInfo.InvariantCulture);
        }

        /// <summary>Dodanie elementu do przestrzeni modelu na warstwie obiektu i zapis jego danych GML; zwiększa licznik elementów.</summary>
        private static void RysujElement(Entity e, short rola, short rodzaj, int nr,
                                         ref int elementy, ObjectId warstwa, Transaction tr,
                                         BlockTableRecord ms, GmlObiekt o, string xml)
        {
            // The entity must be in the database before its extension dictionary can be created,
            // so it is appended and registered before ZapiszDane.
            e.LayerId = warstwa;
            ms.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
            // The signature is taken from the entity as drawn, and only role-0 elements get the
            // XML.
            ZapiszDane(tr, e, o, Stan.ZBazy, rola, rodzaj, nr, Sygnatura(e), rola == 0 ? xml : null);
            elementy++;
        }
        /// <summary>
        /// Indexed directly by the GML justification code 1–9. Index 0 holds the default BaseLeft.
        /// </summary>
        private static readonly AttachmentPoint[] Justyfikacje =
        {
            AttachmentPoint.BaseLeft, AttachmentPoint.BottomLeft, AttachmentPoint.BottomCenter, AttachmentPoint.BottomRight,
            AttachmentPoint.MiddleLeft, AttachmentPoint.MiddleCenter, AttachmentPoint.MiddleRight,
            AttachmentPoint.TopLeft, AttachmentPoint.TopCenter, AttachmentPoint.TopRight,
        };

        /// <summary>Warstwa o podanej nazwie; tworzona, gdy jej brak.</summary>
        private static ObjectId WarstwaObiektu(string n, Transaction tr, LayerTable lt, Dictionary<string, ObjectId> warstwy)
        {
            // Cache hit first, then the layer table, and only then a new layer.
            if (warstwy.TryGetValue(n, out ObjectId id)) return id;
            if (lt.Has(n)) id = lt[n];
            else
            {
                // The table was opened for read, so it is upgraded the first time a layer must be
                // created.
                if (!lt.IsWriteEnabled) lt.UpgradeOpen();
                var rek = new LayerTableRecord { Name = n };
                id = lt.Add(rek);
                tr.AddNewlyCreatedDBObject(rek, true);
            }
            warstwy[n] = id;
            return id;
        }
    }
}
