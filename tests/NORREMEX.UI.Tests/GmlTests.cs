/*
 * These tests check that GmlCzytnik parses GML into objects, parts, vertices and warnings, and
 * that GmlRysunek.Wczytaj draws them into the active AutoCAD drawing and returns a text report.
 * Each test writes a temporary GML document built with the Plik, Gml, Obiekt and Geom string
 * helpers. Drawing tests take a snapshot of model-space ids first and then use Elementy to inspect
 * only the entities added since. The active drawing keeps entities from earlier loads, so the
 * snapshot is what keeps those out of the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using NORREMEX.UI.Gml;
using Xunit;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// Okna WinForms i rysunek zastępnika AutoCAD-a są wspólne dla wszystkich testów.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORREMEX.UI.Tests
{
    public class GmlTests
    {
        /// <summary>
        /// Each call writes to a new GUID-named file in the temp folder, so tests never share a
        /// file.
        /// </summary>
        private static string Plik(string tresc)
        {
            string p = Path.Combine(Path.GetTempPath(), "nui_" + Guid.NewGuid().ToString("N") + ".gml");
            File.WriteAllText(p, tresc);
            return p;
        }

        /// <summary>
        /// Each feature string goes inside its own gml:featureMember, under a root that declares
        /// the ot, GML 3.2 and xlink namespaces.
        /// </summary>
        private static string Gml(params string[] obiekty) =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<ot:FeatureCollection xmlns:ot=\"urn:test:ot\" xmlns:gml=\"http://www.opengis.net/gml/3.2\" xmlns:xlink=\"http://www.w3.org/1999/xlink\">" +
            string.Concat(obiekty.Select(o => "<gml:featureMember>" + o + "</gml:featureMember>")) + "</ot:FeatureCollection>";

        /// <summary>
        /// The content is concatenated without escaping, so callers can pass nested elements.
        /// </summary>
        private static string Obiekt(string klasa, string id, string tresc) =>
            "<ot:" + klasa + " gml:id=\"" + id + "\">" + tresc + "</ot:" + klasa + ">";

        private static string Geom(string g) => "<ot:geometria>" + g + "</ot:geometria>";

        /// <summary>Elementy przestrzeni modelu dodane po podanym stanie: warstwa → typy elementów.</summary>
        private static List<(string Warstwa, Entity E, GmlRysunek.DaneObiektu Dane)> Elementy(HashSet<ObjectId> przed)
        {
            // With przed null, every model-space entity is returned; otherwise ids from the
            // snapshot are skipped. Results come in model-space iteration order, paired with the
            // layer name and the record from GmlRysunek.Dane.
            var wynik = new List<(string, Entity, GmlRysunek.DaneObiektu)>();
            Database db = Core.DocumentManager.MdiActiveDocument.Database;
            // The transaction only reads objects, so it is disposed without Commit.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                foreach (ObjectId id in ms)
                {
                    if (przed != null && przed.Contains(id)) continue;
                    var e = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    var w = (LayerTableRecord)tr.GetObject(e.LayerId, OpenMode.ForRead);
                    wynik.Add((w.Name, e, GmlRysunek.Dane(tr, e)));
                }
            }
            return wynik;
        }

        [Fact]
        public void WczytanieRysujeObiektyNaWarstwachKlas()
        {
            // A random eight-character prefix makes the gml:ids new on each run, because loading
            // ids that the drawing already holds is skipped.
            string p = Guid.NewGuid().ToString("N").Substring(0, 8);
            // There are six features: a point, a three-point line, a polygon with one hole, an
            // arc, Osoba with no geometry, and a label that points at the point through
            // xlink:href. Five are drawn, making seven elements: 1 + 1 + 2 rings + 1 arc, plus the
            // label's text and line.
            string plik = Plik(Gml(
                Obiekt("Slup", p + "S", "<ot:numer>12</ot:numer>" + Geom("<gml:Point gml:id=\"g1\" srsName=\"EPSG:2177\"><gml:pos>5000 6000</gml:pos></gml:Point>")),
                Obiekt("Przewod", p + "L", Geom("<gml:LineString gml:id=\"g2\"><gml:posList>0 0 0 10 10 10</gml:posList></gml:LineString>")),
                Obiekt("Budynek", p + "B", Geom("<gml:Polygon gml:id=\"g3\"><gml:exterior><gml:LinearRing><gml:posList>0 0 0 10 10 10 10 0 0 0</gml:posList></gml:LinearRing></gml:exterior>" +
                    "<gml:interior><gml:LinearRing><gml:posList>2 2 2 4 4 4 2 2</gml:posList></gml:LinearRing></gml:interior></gml:Polygon>")),
                Obiekt("Krawedz", p + "A", Geom("<gml:Curve gml:id=\"g4\"><gml:segments><gml:Arc><gml:posList>0 0 1 1 0 2</gml:posList></gml:Arc></gml:segments></gml:Curve>")),
                Obiekt("Osoba", p + "O", "<ot:nazwa>Kowalski</ot:nazwa>"),
                Obiekt("PrezentacjaGraficzna", p + "PG", "<ot:obiektPrzedstawiany xlink:href=\"#" + p + "S\"/>" +
                    "<ot:etykieta><ot:Etykieta>" + Geom("<gml:Point gml:id=\"g5\"><gml:pos>5002 6003</gml:pos></gml:Point>") +
                    "<ot:odnosnik><gml:Point gml:id=\"g6\"><gml:pos>5000 6000</gml:pos></gml:Point></ot:odnosnik>" +
                    "<ot:nazwaAtrybutu>numer</ot:nazwaAtrybutu><ot:justyfikacja>5</ot:justyfikacja></ot:Etykieta></ot:etykieta>")));
            // The snapshot is taken before loading, so Elementy(przed) returns only what this load
            // adds.
            var przed = new HashSet<ObjectId>(Elementy(null).Select(x => x.E.ObjectId));

            string wynik = GmlRysunek.Wczytaj(plik, new GmlRysunek.Opcje());

            // The report includes the srsName taken from the point geometry.
            Assert.Contains("Układ: EPSG:2177", wynik);
            Assert.Contains("Obiekty narysowane: 5 (elementów rysunku: 7, w tym etykiet: 1)", wynik);
            Assert.Contains("Obiekty bez geometrii (zapisane w rysunku): 1", wynik);
            Assert.Contains("  PrezentacjaGraficzna: 1", wynik);
            var el = Elementy(przed);
            var punkt = Assert.IsType<DBPoint>(Assert.Single(el, x => x.Warstwa == "Slup").E);
            // The pos "5000 6000" lands as X=6000 and Y=5000, so with default Opcje the first
            // coordinate becomes Y.
            Assert.Equal(6000, punkt.Position.X);
            Assert.Equal(5000, punkt.Position.Y);
            // The posList "0 0 0 10 10 10" gives three x,y pairs, so the polyline has three
            // vertices.
            Assert.Equal(3, ((Polyline)Assert.Single(el, x => x.Warstwa == "Przewod").E).NumberOfVertices);
            var budynek = el.Where(x => x.Warstwa == "Budynek").ToList();
            // The outer ring comes first, then the hole, and their Rola and Rodzaj values tell
            // them apart.
            Assert.Equal(new short[] { 0, 1 }, budynek.Select(x => x.Dane.Rola).ToArray());
            Assert.Equal(new short[] { 2, 3 }, budynek.Select(x => x.Dane.Rodzaj).ToArray());
            Assert.All(budynek, x => Assert.True(((Polyline)x.E).Closed));
            // Only the first element of a feature carries the gml:id and the feature XML; the
            // hole's Xml is null.
            Assert.Equal(p + "B", budynek[0].Dane.GmlId);
            Assert.Contains("Budynek", budynek[0].Dane.Xml);
            Assert.Null(budynek[1].Dane.Xml);
            // The label goes on the referenced class layer with "_opis" appended. Its text is the
            // value of the attribute named in nazwaAtrybutu, so numer gives "12", and a Line with
            // Rola 3 follows it.
            var opis = el.Where(x => x.Warstwa == "Slup_opis").ToList();
            var tekst = Assert.IsType<DBText>(opis[0].E);
            Assert.Equal("12", tekst.TextString);
            Assert.IsType<Line>(opis[1].E);
            Assert.Equal(3, opis[1].Dane.Rola);
            // Rekord pliku w słowniku rysunku: po czterech polach nagłówka XML korzenia pliku w porcjach.
            Database db = Core.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                var ngml = (DBDictionary)tr.GetObject(nod.GetAt(GmlRysunek.Klucz), OpenMode.ForRead);
                TypedValue[] rekord = ((Xrecord)tr.GetObject(ngml.GetAt("Plik"), OpenMode.ForRead)).Data.AsArray();
                // The cast assumes that every value after the four header fields is a string
                // chunk.
                string xml = string.Concat(rekord.Skip(4).Select(t => (string)t.Value));
                Assert.StartsWith("<ot:FeatureCollection xmlns:ot=\"urn:test:ot\"", xml);
            }

            // Loading again skips all six features by gml:id, including the one with no geometry,
            // so nothing new is added.
            string drugi = GmlRysunek.Wczytaj(plik, new GmlRysunek.Opcje());
            Assert.Contains("Pominięte – już są w rysunku (ten sam gml:id): 6", drugi);
            Assert.Contains("Obiekty narysowane: 0", drugi);
            Assert.Equal(el.Count, Elementy(przed).Count);
        }

        [Fact]
        public void PlikNieXmlDajeTekstBledu()
        {
            // Content that is not XML produces a report that starts with this message, and the
            // test expects no exception.
            Assert.StartsWith("Plik nie jest poprawnym XML/GML:\n", GmlRysunek.Wczytaj(Plik("to nie jest XML"), new GmlRysunek.Opcje()));
        }

        [Fact]
        public void ZamianaOsiIZamykaniePierscieni()
        {
            // With srsDimension 3, the four x y z points close the ring because the last point
            // repeats the first.
            string plik = Plik(Gml(Obiekt("Dzialka", "D", Geom("<gml:Polygon><gml:exterior><gml:LinearRing><gml:posList srsDimension=\"3\">1 2 9 1 5 9 4 5 9 1 2 9</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon>"))));
            GmlCzesc zamienione = GmlCzytnik.Czytaj(plik, true).Obiekty[0].Czesci[0];
            GmlCzesc wprost = GmlCzytnik.Czytaj(plik, false).Obiekty[0].Czesci[0];
            // The repeated closing point is dropped and the ring is marked closed instead, which
            // leaves three vertices.
            Assert.Equal(3, zamienione.Wierzcholki.Count);
            Assert.True(zamienione.Zamknieta);
            // Swapping turns (1, 2, 9) into (2, 1, 9); Z is kept.
            Assert.Equal((2.0, 1.0, 9.0), (zamienione.Wierzcholki[0].X, zamienione.Wierzcholki[0].Y, zamienione.Wierzcholki[0].Z));
            Assert.Equal((1.0, 2.0), (wprost.Wierzcholki[0].X, wprost.Wierzcholki[0].Y));
        }

        /// <summary>
        /// The bulge follows the AutoCAD convention, tan of a quarter of the swept angle, and is
        /// positive for counterclockwise. Through (0,0), (1,1) and (0,2) the centre is (0,1) and
        /// the arc sweeps 180° counterclockwise, so tan 45° = 1. Through (1,1) to (2,0) the arc is
        /// clockwise, giving -1. Collinear points give 0, a straight segment.
        /// </summary>
        [Theory]
        [InlineData("0 0 1 1 0 2", 1.0)]     // półokrąg przeciwnie do ruchu wskazówek zegara
        [InlineData("0 0 1 1 2 0", -1.0)]
        [InlineData("0 0 1 1 2 2", 0.0)]     // punkt środkowy na prostej
        public void WypukloscLuku(string posList, double oczekiwana)
        {
            string plik = Plik(Gml(Obiekt("Luk", "L", Geom("<gml:Curve><gml:segments><gml:Arc><gml:posList>" + posList + "</gml:posList></gml:Arc></gml:segments></gml:Curve>"))));
            var w = GmlCzytnik.Czytaj(plik, false).Obiekty[0].Czesci[0].Wierzcholki;
            // The three arc points collapse to a start vertex, which carries the bulge, and an end
            // vertex.
            Assert.Equal(2, w.Count);
            Assert.Equal(oczekiwana, w[0].Wypuklosc, 6);
        }

        [Fact]
        public void OstrzezeniaOBledachGeometriiSaOgraniczone()
        {
            var obiekty = Enumerable.Range(0, 52).Select(i => Obiekt("Zly", "Z" + i, Geom("<gml:Tin/>"))).ToArray();
            var odczyt = GmlCzytnik.Czytaj(Plik(Gml(obiekty)), true);
            // An unsupported geometry still leaves the object in the result and only adds a
            // warning.
            Assert.Equal(52, odczyt.Obiekty.Count);
            // Warnings are capped: 50 name individual objects and one final line starting with "…"
            // stands for the rest.
            Assert.Equal(51, odczyt.Ostrzezenia.Count);
            Assert.Equal("Z0: błąd geometrii – nieobsługiwana geometria gml:Tin", odczyt.Ostrzezenia[0]);
            Assert.StartsWith("…", odczyt.Ostrzezenia[50]);
            // Four numbers give two points, an even count that the arc rejects with exactly one
            // warning.
            var luk = GmlCzytnik.Czytaj(Plik(Gml(Obiekt("Luk", "L", Geom("<gml:Curve><gml:segments><gml:Arc><gml:posList>0 0 1 1</gml:posList></gml:Arc></gml:segments></gml:Curve>")))), true);
            Assert.Contains("nieparzystą", Assert.Single(luk.Ostrzezenia));
        }
    }
}
