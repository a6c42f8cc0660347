/*
 * Reads a GML file into a GmlPlik, streaming the root element and then one top-level subtree at a
 * time instead of loading the whole document. Member containers are unwrapped so that each feature
 * goes through Dodaj. Dodaj records the feature's identifiers, takes the file's SRS from the first
 * srsName it meets, and turns geometry properties into GmlCzesc parts. Geometria dispatches on the
 * GML element name to Wielokat, Krzywa and Wspolrzedne. Arcs and circles become plain vertices
 * whose Wypuklosc holds the tangent of a quarter of the arc's central angle. A geometry error in
 * one feature becomes a warning, and the feature is still kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NORREMEX.UI.Gml
{
    internal static partial class GmlCzytnik
    {
        internal const string NsGml = "http://www.opengis.net/gml/3.2";
        internal const string NsGml31 = "http://www.opengis.net/gml";
        internal const string NsXlink = "http://www.w3.org/1999/xlink";
        /// <summary>
        /// Feature ids are looked up in this order, so a GML 3.2 id wins over a GML 3.1 id when an
        /// element has both.
        /// </summary>
        private static readonly XName[] IdAtr = {
            XName.Get("id", NsGml), XName.Get("id", NsGml31)};
        /// <summary>
        /// Ostrzez stops adding warnings at this count and appends one marker line, so the list
        /// never holds more than this plus one entry.
        /// </summary>
        private const int MaxOstrzezen = 50;

        /// <summary>
        /// Matches both GML namespaces, so GML 3.1 and 3.2 geometry are accepted alike.
        /// </summary>
        private static bool JestGml(XElement e)
        {
            string ns = e.Name.NamespaceName;
            return ns == NsGml || ns == NsGml31;
        }

        /// <summary>
        /// The root gets only its name and attributes, and each top-level child is then read as its
        /// own subtree. Setting zamienOsie swaps the first two values of every coordinate read.
        /// </summary>
        internal static GmlPlik Czytaj(string sciezka, bool zamienOsie)
        {
            var plik = new GmlPlik();
            // Prohibiting DTDs makes any DOCTYPE throw XmlException, and the null resolver means
            // no external resources are fetched.
            var ustawienia = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                IgnoreComments = true,
                IgnoreWhitespace = true
            };
            using (var r = XmlReader.Create(sciezka, ustawienia))
            {
                r.MoveToContent();
                var korz = new XElement(XName.Get(r.LocalName, r.NamespaceURI));
                if (r.MoveToFirstAttribute())
                {
                    do
                    {
                        // Namespace declarations come back from the reader in the xmlns namespace.
                        // A prefixed one is stored as xmlns:prefix and the default one as a plain
                        // xmlns attribute, so korz keeps the same declarations as the file.
                        XName atrName = r.NamespaceURI == "http://www.w3.org/2000/xmlns/"
                            ? (r.Prefix == "xmlns" ? (XNamespace.Xmlns + r.LocalName) : XName.Get("xmlns"))
                            : XName.Get(r.LocalName, r.NamespaceURI);
                        korz.SetAttributeValue(atrName, r.Value);
                    } while (r.MoveToNextAttribute());
                    r.MoveToElement();
                }
                plik.Korzen = korz;
                // An empty root has no children, and Read would move past the end of the document.
                if (r.IsEmptyElement) return plik;
                r.Read();
                while (!r.EOF)
                {
                    if (r.NodeType != XmlNodeType.Element) { r.Read(); continue; }
                    // ReadFrom consumes the whole element and leaves the reader on the next node,
                    // so this branch needs no Read of its own.
                    var el = (XElement)XNode.ReadFrom(r);
                    var lok = el.Name.LocalName;
                    // For wrapper elements, each direct child counts as a feature. For a
                    // featureMembers element, this means all the features it holds.
                    if (lok == "featureMember" || lok == "member" || lok == "featureMembers")
                    {
                        foreach (var f in el.Elements()) Dodaj(plik, f, zamienOsie);
                    }
                    else if (lok == "boundedBy" && JestGml(el))
                        korz.Add(el);
                    else
                        Dodaj(plik, el, zamienOsie);
                }
            }
            return plik;
        }

        private static void Ostrzez(GmlPlik p, string s)
        {
            if (p.Ostrzezenia.Count < MaxOstrzezen) p.Ostrzezenia.Add(s);
            else if (p.Ostrzezenia.Count == MaxOstrzezen) p.Ostrzezenia.Add("… (kolejne ostrzeżenia pominięte)");
        }

        /// <summary>
        /// Every feature element becomes exactly one GmlObiekt, even when its geometry fails to
        /// parse.
        /// </summary>
        private static void Dodaj(GmlPlik plik, XElement f, bool zamienOsie)
        {
            var o = new GmlObiekt { Klasa = f.Name.LocalName, Przestrzen = f.Name.NamespaceName, Xml = f };
            o.GmlId = IdAtr.Select(a => (string)f.Attribute(a)).FirstOrDefault(v => v != null);
            // The first descendant named lokalnyId anywhere in the feature is used. Its namespace
            // and version are then read only from that element's siblings under the same parent.
            var id = f.Descendants().FirstOrDefault(e => e.Name.LocalName == "lokalnyId");
            if (id != null)
            {
                var dane = id.Parent;
                o.LokalnyId = id.Value.Trim();
                o.PrzestrzenNazw = dane.Elements().FirstOrDefault(e => e.Name.LocalName == "przestrzenNazw")?.Value.Trim();
                o.WersjaId = dane.Elements().FirstOrDefault(e => e.Name.LocalName == "wersjaId")?.Value.Trim();
            }
            // Only the first feature that carries an srsName on any descendant sets the file's
            // reference system, and later features cannot change it.
            if (plik.UkladSrs == null)
                plik.UkladSrs = (string)f.Descendants().Attributes("srsName").FirstOrDefault();
            try
            {
                // When the object reports JestPrezentacja, Prezentacja handles the whole element.
                // Otherwise each direct child is tried as a geometry property.
                if (o.JestPrezentacja) Prezentacja(o, f, zamienOsie);
                else
                    foreach (var atr in f.Elements()) Wlasciwosc(o, atr, zamienOsie);
            }
            catch (Exception ex) { Ostrzez(plik, (o.GmlId ?? o.Klasa) + ": błąd geometrii – " + ex.Message); }
            plik.Obiekty.Add(o);
        }

        /// <summary>Geometria GML we właściwości obiektu dopisywana do jego części.</summary>
        private static void Wlasciwosc(GmlObiekt o, XElement atr, bool zamienOsie)
        {
            // Only the first GML child of the property is used. A property with no GML child is a
            // plain attribute and adds no parts.
            var geo = atr.Elements().FirstOrDefault(JestGml);
            if (geo == null) return;
            var lok = geo.Name.LocalName;
            // GML time primitives share the namespace but are not geometry, and Geometria would
            // throw on them.
            if (lok == "TimeInstant" || lok == "TimePeriod") return;
            // The count taken before parsing lets only the newly added parts be tagged with this
            // property's name.
            int przed = o.Czesci.Count;
            Geometria(geo, o.Czesci, zamienOsie);
            for (int i = przed; i < o.Czesci.Count; i++)
                o.Czesci[i].Wlasciwosc = atr.Name.LocalName;
        }

        /// <summary>
        /// Child elements with other names are ignored. A missing point in geometria or odnosnik
        /// throws from PunktZ, which ends the whole object's parsing in Dodaj.
        /// </summary>
        private static GmlEtykieta Etykieta(XElement et, bool zamienOsie)
        {
            var poz = new GmlEtykieta();
            foreach (var e in et.Elements())
            {
                var tekst = e.Value.Trim();
                switch (e.Name.LocalName)
                {
                    case "geometria": poz.Punkt = PunktZ(e, zamienOsie); break;
                    case "odnosnik": poz.Odnosnik = PunktZ(e, zamienOsie); break;
                    case "tekst": poz.Tekst = tekst; break;
                    case "nazwaAtrybutu": poz.NazwaAtrybutu = tekst; break;
                    // TryParse sets Justyfikacja to 0 when the text is not an integer.
                    case "justyfikacja": int.TryParse(tekst, NumberStyles.Integer, CultureInfo.InvariantCulture, out poz.Justyfikacja); break;
                    case "katObrotu":
                        // Kat and Skala are changed only when the text parses, so an invalid value
                        // keeps whatever the new GmlEtykieta held.
                        if (Liczba(tekst, out double kat)) poz.Kat = kat;
                        break;
                    case "parametrPrzeskalowania":
                        if (Liczba(tekst, out double sk)) poz.Skala = sk;
                        break;
                }
            }
            return poz;
        }

        /// <summary>
        /// Returns the first vertex of the first part, so any geometry type is accepted and a line
        /// yields its start point.
        /// </summary>
        private static GmlWierzcholek PunktZ(XElement wlasciwosc, bool zamienOsie)
        {
            var l = new List<GmlCzesc>();
            var geo = wlasciwosc.Elements().FirstOrDefault(JestGml);
            if (geo != null) Geometria(geo, l, zamienOsie);
            if (l.Count == 0 || l[0].Wierzcholki.Count == 0) throw new FormatException("etykieta bez punktu");
            return l[0].Wierzcholki[0];
        }

        /// <summary>
        /// Invariant culture means the decimal separator is always a dot, whatever the machine's
        /// locale.
        /// </summary>
        internal static bool Liczba(string s, out double v)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

        /// <summary>
        /// Parts are appended to wynik, so one call can add zero, one or many parts. Names not
        /// listed here throw NotSupportedException.
        /// </summary>
        private static void Geometria(XElement g, List<GmlCzesc> wynik, bool zamienOsie)
        {
            switch (g.Name.LocalName)
            {
                case "Point":
                    var pt = Wspolrzedne(g, zamienOsie);
                    // Only the first position is kept, and a Point without coordinates adds
                    // nothing.
                    if (pt.Count > 0) wynik.Add(new GmlCzesc { Rodzaj = GmlRodzajCzesci.Punkt, Wierzcholki = { pt[0] } });
                    break;
                case "MultiPoint":
                case "MultiCurve":
                case "MultiSurface":
                case "MultiGeometry":
                case "CompositeSurface":
                    // Each child is a member wrapper, and the GML geometries inside it are parsed
                    // recursively. Nested multi-geometries are therefore flattened into one part
                    // list.
                    foreach (var el in g.Elements())
                        foreach (var m in el.Elements().Where(JestGml)) Geometria(m, wynik, zamienOsie);
                    break;
                case "Curve":
                case "LineString":
                case "CompositeCurve":
                case "OrientableCurve":
                    var cz = new GmlCzesc { Rodzaj = GmlRodzajCzesci.Linia };
                    Krzywa(g, cz.Wierzcholki, zamienOsie);
                    // Curves with fewer than two vertices after merging are dropped without a
                    // warning.
                    if (cz.Wierzcholki.Count >= 2) wynik.Add(cz);
                    break;
                case "PolygonPatch":
                case "Polygon":
                    Wielokat(g, wynik, zamienOsie);
                    break;
                case "Surface":
                case "PolyhedralSurface":
                    // Each patch is handled like a Polygon, so its rings are added as separate
                    // parts.
                    foreach (var p in g.Elements().Where(e =>
                        e.Name.LocalName == "patches" || e.Name.LocalName == "polygonPatches"))
                        foreach (var poly in p.Elements()) Wielokat(poly, wynik, zamienOsie);
                    break;
                case "LinearRing":
                case "Ring":
                    // A bare ring is treated as an outer ring. It must keep at least three
                    // vertices after the closing duplicate is removed.
                    var pr = new GmlCzesc { Rodzaj = GmlRodzajCzesci.PierscienZewnetrzny };
                    Krzywa(g, pr.Wierzcholki, zamienOsie);
                    Zamknij(pr);
                    if (pr.Wierzcholki.Count >= 3) wynik.Add(pr);
                    break;
                default:
                    throw new NotSupportedException("nieobsługiwana geometria gml:" + g.Name.LocalName);
            }
        }

        /// <summary>
        /// The GML 3 names exterior and interior and the GML 2 names outerBoundaryIs and
        /// innerBoundaryIs are both recognised. Other children, and rings without a GML child, are
        /// skipped.
        /// </summary>
        private static void Wielokat(XElement p, List<GmlCzesc> wynik, bool zamienOsie)
        {
            foreach (var pierscien in p.Elements())
            {
                bool zewn = pierscien.Name.LocalName == "exterior" || pierscien.Name.LocalName == "outerBoundaryIs";
                bool wewn = pierscien.Name.LocalName == "interior" || pierscien.Name.LocalName == "innerBoundaryIs";
                if (!zewn && !wewn) continue;
                var ob = pierscien.Elements().FirstOrDefault(JestGml);
                if (ob == null) continue;
                var cz = new GmlCzesc { Rodzaj = zewn ? GmlRodzajCzesci.PierscienZewnetrzny : GmlRodzajCzesci.PierscienWewnetrzny };
                Krzywa(ob, cz.Wierzcholki, zamienOsie);
                Zamknij(cz);
                if (cz.Wierzcholki.Count >= 2) wynik.Add(cz);
            }
        }

        /// <summary>
        /// Rings are stored open. A last vertex equal to the first within 1e-9 in X and Y is
        /// removed, and Z is not compared.
        /// </summary>
        private static void Zamknij(GmlCzesc cz)
        {
            var w = cz.Wierzcholki;
            if (w.Count >= 2 &&
                Math.Abs(w[0].X - w[w.Count - 1].X) < 1e-9 && Math.Abs(w[0].Y - w[w.Count - 1].Y) < 1e-9)
                w.RemoveAt(w.Count - 1);
        }

        /// <summary>
        /// Appends the vertices of one curve or segment to w. Recursion through Curve,
        /// CompositeCurve, Ring and OrientableCurve reaches the coordinate-bearing segments.
        /// </summary>
        private static void Krzywa(XElement g, List<GmlWierzcholek> w, bool zamienOsie)
        {
            switch (g.Name.LocalName)
            {
                case "LineString":
                case "LinearRing":
                case "LineStringSegment":
                case "GeodesicString":
                    Dolacz(w, Wspolrzedne(g, zamienOsie));
                    break;
                case "Curve":
                    foreach (var s in g.Elements().Where(e => e.Name.LocalName == "segments"))
                        foreach (var seg in s.Elements()) Krzywa(seg, w, zamienOsie);
                    break;
                case "CompositeCurve":
                case "Ring":
                    foreach (var m in g.Elements().Where(e => e.Name.LocalName == "curveMember" || e.Name.LocalName == "curveMembers"))
                        foreach (var k in m.Elements().Where(JestGml)) Krzywa(k, w, zamienOsie);
                    break;
                case "OrientableCurve":
                    var baza = g.Elements().FirstOrDefault(e => e.Name.LocalName == "baseCurve")
                        ?.Elements().FirstOrDefault(JestGml);
                    if (baza != null)
                    {
                        var bazowe = new List<GmlWierzcholek>();
                        Krzywa(baza, bazowe, zamienOsie);
                        // Reversing uses Odwroc so the arc bulges stay correct in the new
                        // direction of travel.
                        if ((string)g.Attribute("orientation") == "-") bazowe = Odwroc(bazowe);
                        Dolacz(w, bazowe);
                    }
                    break;
                case "Arc":
                case "ArcString":
                    var pkt = Wspolrzedne(g, zamienOsie);
                    // Each arc needs start, middle and end points, with consecutive arcs sharing
                    // an end. This makes the count 3, 5, 7 and so on.
                    if (pkt.Count < 3 || pkt.Count % 2 == 0)
                        throw new FormatException("łuk musi mieć nieparzystą liczbę punktów (min. 3)");
                    var luki = new List<GmlWierzcholek>();
                    // Only the start of each arc is kept, carrying the bulge, and the middle
                    // points are dropped. With 5 points, arcs (0,1,2) and (2,3,4) give vertices p0
                    // and p2 with bulges, then p4 with the bulge it was read with.
                    for (int i = 0; i + 2 < pkt.Count; i += 2)
                    {
                        var b = pkt[i];
                        b.Wypuklosc = Wypuklosc(pkt[i], pkt[i + 1], pkt[i + 2]);
                        luki.Add(b);
                    }
                    luki.Add(pkt[pkt.Count - 1]);
                    Dolacz(w, luki);
                    break;
                case "Circle":
                    var trz = Wspolrzedne(g, zamienOsie);
                    if (trz.Count < 3) throw new FormatException("okrąg wymaga 3 punktów");
                    if (!Srodek(trz[0], trz[1], trz[2], out double cx, out double cy))
                        throw new FormatException("okrąg z punktów współliniowych");
                    // Iloczyn greater than 0 means the three points turn counterclockwise. The
                    // circle is then split into two semicircles, each with bulge +1 or -1.
                    double znak = Iloczyn(trz[0], trz[1], trz[2]) > 0 ? 1 : -1;
                    var p1 = trz[0]; p1.Wypuklosc = znak;
                    // p2 is the point opposite the start through the centre. For example, (1,0),
                    // (0,1), (-1,0) give centre (0,0), sign +1 and p2 = (-1,0).
                    var p2 = new GmlWierzcholek(2 * cx - trz[0].X, 2 * cy - trz[0].Y, trz[0].Z, znak);
                    // domknięcie pełnym półłukiem z powrotem do punktu startu
                    Dolacz(w, new List<GmlWierzcholek> { p1, p2, new GmlWierzcholek(trz[0].X, trz[0].Y, trz[0].Z, 0) });
                    break;
                default:
                    throw new NotSupportedException("nieobsługiwany segment gml:" + g.Name.LocalName);
            }
        }

        private static List<GmlWierzcholek> Odwroc(List<GmlWierzcholek> l)
        {
            // po odwróceniu łuki muszą zachować wypukłość względem nowego kierunku
            var wynik = new List<GmlWierzcholek>();
            for (int i = l.Count - 1; i >= 0; i--)
            {
                var w = l[i];
                // The segment from l[i] back to l[i-1] is the arc that l[i-1] started, run
                // backwards, so it takes that bulge negated. For example, [A(0.5), B(0)] becomes
                // [B(-0.5), A(0)].
                w.Wypuklosc = i > 0 ? -l[i - 1].Wypuklosc : 0;
                wynik.Add(w);
            }
            return wynik;
        }

        private static void Dolacz(List<GmlWierzcholek> w, List<GmlWierzcholek> nowe)
        {
            int start = 0;
            // When the new list starts where w ends (within 1e-9 in X and Y), the duplicate is
            // skipped. The old end vertex takes the new first vertex's bulge, because that bulge
            // describes the segment that follows.
            if (w.Count > 0 && nowe.Count > 0 &&
                Math.Abs(w[w.Count - 1].X - nowe[0].X) < 1e-9 && Math.Abs(w[w.Count - 1].Y - nowe[0].Y) < 1e-9)
            {
                var p = w[w.Count - 1]; p.Wypuklosc = nowe[0].Wypuklosc; w[w.Count - 1] = p;
                start = 1;
            }
            for (int i = start; i < nowe.Count; i++) w.Add(nowe[i]);
        }

        /// <summary>
        /// This is the cross product of (b - a) and (c - b). It is positive for a left,
        /// counterclockwise turn when Y points up, and 0 for collinear points.
        /// </summary>
        private static double Iloczyn(GmlWierzcholek a, GmlWierzcholek b, GmlWierzcholek c)
        {
            return (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
        }

        /// <summary>
        /// kat is the angle at p2. An inscribed angle kat sees the arc p1–p3 under the central
        /// angle 2(π − kat), and tan((π − kat)/2) is a quarter of that angle. For example, (0,0),
        /// (1,1), (2,0) gives kat = π/2 and a clockwise semicircle, so the result is -1.
        /// </summary>
        internal static double Wypuklosc(GmlWierzcholek p1, GmlWierzcholek p2, GmlWierzcholek p3)
        {
            double skret = Iloczyn(p1, p2, p3);
            double ax = p1.X - p2.X, ay = p1.Y - p2.Y, bx = p3.X - p2.X, by = p3.Y - p2.Y;
            double da = Math.Sqrt(ax * ax + ay * ay), db = Math.Sqrt(bx * bx + by * by);
            // Returns 0 when p1 or p3 coincides with p2, where no angle is defined.
            if (da < 1e-12 || db < 1e-12) return 0;
            double kat = Math.Acos(Math.Max(-1, Math.Min(1, (ax * bx + ay * by) / (da * db))));
            if (Math.Abs(Math.PI - kat) < 1e-12) return 0; // punkt na prostej
            double wysokosc = Math.Tan((Math.PI - kat) / 2);
            return skret > 0 ? wysokosc : -wysokosc;
        }

        /// <summary>
        /// This is the circumcentre formula. d is 0 for collinear points, and then the method
        /// reports failure with x = y = 0. For example, (0,0), (2,0), (0,2) give d = 8 and a centre
        /// of (1,1).
        /// </summary>
        private static bool Srodek(GmlWierzcholek a, GmlWierzcholek b, GmlWierzcholek c, out double x, out double y)
        {
            double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            x = y = 0;
            if (Math.Abs(d) < 1e-12) return false;
            double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
            x = (a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d;
            y = (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d;
            return true;
        }

        /// <summary>
        /// Uses the first source found, in this order: posList, then pos and pointProperty
        /// elements, then the GML 2 coordinates element. Other sources are not read once one is
        /// found.
        /// </summary>
        private static List<GmlWierzcholek> Wspolrzedne(XElement g, bool zamienOsie)
        {
            var wynik = new List<GmlWierzcholek>();
            int wym = Wymiar(g);
            var posList = g.Elements().FirstOrDefault(e => e.Name.LocalName == "posList");
            if (posList != null)
            {
                wym = Wymiar(posList);
                Liczby(posList.Value, wym, zamienOsie, wynik);
                return wynik;
            }
            var poz = g.Elements().Where(e => e.Name.LocalName == "pos" || e.Name.LocalName == "pointProperty").ToList();
            if (poz.Count > 0)
            {
                foreach (var el in poz)
                {
                    if (el.Name.LocalName == "pos") Liczby(el.Value, Wymiar(el), zamienOsie, wynik);
                    else
                    {
                        var inny = el.Elements().FirstOrDefault(JestGml);
                        // A pointProperty contributes every vertex of the geometry it wraps, read
                        // recursively.
                        if (inny != null) wynik.AddRange(Wspolrzedne(inny, zamienOsie));
                    }
                }
                return wynik;
            }
            var coords = g.Elements().FirstOrDefault(e => e.Name.LocalName == "coordinates");
            if (coords != null)
            {
                // A coordinates element holds tuples separated by whitespace, with the values in
                // each tuple separated by commas. A missing or non-numeric third value gives Z =
                // 0.
                foreach (var para in coords.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var sk = para.Split(',');
                    if (sk.Length < 2 || !Liczba(sk[0], out double a) || !Liczba(sk[1], out double b))
                        throw new FormatException("błędne współrzędne: " + para);
                    double c = sk.Length > 2 && Liczba(sk[2], out double cc) ? cc : 0;
                    wynik.Add(zamienOsie ? new GmlWierzcholek(b, a, c, 0) : new GmlWierzcholek(a, b, c, 0));
                }
            }
            return wynik;
        }

        /// <summary>
        /// Walks from the element up through its ancestors to the nearest srsDimension. Values
        /// other than 2 or 3 are ignored, and the result is 2 when none is found.
        /// </summary>
        private static int Wymiar(XElement e)
        {
            for (XElement el = e; el != null; el = el.Parent)
            {
                var w = (string)el.Attribute("srsDimension");
                if (w != null && int.TryParse(w, out int d) && d >= 2 && d <= 3) return d;
            }
            return 2;
        }

        private static void Liczby(string tekst, int wym, bool zamienOsie, List<GmlWierzcholek> wynik)
        {
            var cz = tekst.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // For example, "1 2 3 4 5 6" gives two vertices, (1,2,3) and (4,5,6), with wym 3. With
            // wym 2 it gives three vertices, each with Z = 0. Five values would throw.
            if (cz.Length % wym != 0)
                throw new FormatException("liczba współrzędnych (" + cz.Length + ") nie pasuje do wymiaru " + wym);
            for (int i = 0; i < cz.Length; i += wym)
            {
                if (!Liczba(cz[i], out double a) || !Liczba(cz[i + 1], out double b))
                    throw new FormatException("błędna liczba: " + cz[i] + " " + cz[i + 1]);
                double z = wym == 3 && Liczba(cz[i + 2], out double zz) ? zz : 0;
                wynik.Add(zamienOsie ? new GmlWierzcholek(b, a, z, 0) : new GmlWierzcholek(a, b, z, 0));
            }
        }
    }
}
