/*
 * Reads one presentation feature by walking its child elements. An xlink reference to the
 * presented object is stored without its leading '#'. Each child of a label element becomes a
 * label. Every other child goes to the general property reader, and the axis-swap flag is passed
 * on to each of these readers.
 */
using System.Xml.Linq;

namespace NORREMEX.UI.Gml
{
    internal static partial class GmlCzytnik
    {
        /// <summary>
        /// Prezentacja graficzna: odnośnik do obiektu przedstawianego, etykiety z właściwości
        /// etykieta oraz geometria pozostałych właściwości.
        /// </summary>
        private static void Prezentacja(GmlObiekt o, XElement f, bool zamienOsie)
        {
            foreach (var atr in f.Elements())
            {
                switch (atr.Name.LocalName)
                {
                    case "obiektPrzedstawiany":
                        var href = (string)atr.Attribute(XName.Get("href", NsXlink));
                        // A missing href leaves ObiektPrzedstawiany unchanged.
                        if (href != null) o.ObiektPrzedstawiany = href.TrimStart('#');
                        break;
                    case "etykieta":
                        foreach (var et in atr.Elements()) o.Etykiety.Add(Etykieta(et, zamienOsie));
                        break;
                    default:
                        Wlasciwosc(o, atr, zamienOsie);
                        break;
                }
            }
        }
    }
}
