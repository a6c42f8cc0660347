/*
 * Plain data model for geometry read from GML: a GmlPlik holds the root element, the SRS name,
 * warnings and its GmlObiekt list, and each object holds its parts, labels and source XElement.
 * Parts are vertex lists tagged with a GmlRodzajCzesci, and each vertex carries the bulge of the
 * segment leaving it. The only logic is the two computed properties Zamknieta and JestPrezentacja.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace NORREMEX.UI.Gml
{
    /// <summary>Wierzchołek geometrii GML.</summary>
    internal struct GmlWierzcholek
    {
        public double X, Y, Z;
        /// <summary>
        /// bulge segmentu WYCHODZĄCEGO z tego wierzchołka (konwencja AutoCAD-a: tg(θ/4),
        /// dodatni = w lewo).
        /// </summary>
        public double Wypuklosc;

        public GmlWierzcholek(double x, double y, double z, double b)
        { X = x; Y = y; Z = z; Wypuklosc = b; }
    }

    /// <summary>Rodzaj części geometrii; wartości zapisywane są w danych elementów rysunku.</summary>
    internal enum GmlRodzajCzesci
    {
        /// <summary>
        /// The numbers are kept in drawing data, so renumbering a member would make saved drawings
        /// read back as the wrong kind.
        /// </summary>
        Punkt = 0,
        Linia = 1,
        PierscienZewnetrzny = 2,
        PierscienWewnetrzny = 3,
    }

    internal sealed class GmlCzesc
    {
        public GmlRodzajCzesci Rodzaj;
        public string Wlasciwosc;
        /// <summary>
        /// Only the two ring kinds count as closed; points and lines stay open, so a line's last
        /// vertex is not joined back to its first.
        /// </summary>
        public bool Zamknieta => Rodzaj == GmlRodzajCzesci.PierscienZewnetrzny
                              || Rodzaj == GmlRodzajCzesci.PierscienWewnetrzny;
        public List<GmlWierzcholek> Wierzcholki = new List<GmlWierzcholek>();
    }

    internal sealed class GmlEtykieta
    {
        public GmlWierzcholek Punkt;
        /// <summary>
        /// Nullable, so a label may have no reference point at all.
        /// </summary>
        public GmlWierzcholek? Odnosnik;
        public string Tekst;
        public string NazwaAtrybutu;
        public int Justyfikacja;
        public double? Kat, Skala;
    }

    internal sealed class GmlObiekt
    {
        public string Klasa, Przestrzen, GmlId, LokalnyId, PrzestrzenNazw, WersjaId;
        public List<GmlCzesc> Czesci = new List<GmlCzesc>();
        public List<GmlEtykieta> Etykiety = new List<GmlEtykieta>();
        public XElement Xml;
        public string ObiektPrzedstawiany;
        /// <summary>
        /// Exact, case-sensitive match against the class name.
        /// </summary>
        public bool JestPrezentacja => Klasa == "PrezentacjaGraficzna";
    }

    internal sealed class GmlPlik
    {
        public XElement Korzen;
        public List<GmlObiekt> Obiekty = new List<GmlObiekt>();
        public string UkladSrs;
        public List<string> Ostrzezenia = new List<string>();
    }
}
