/*
 * Static table of vector symbols keyed by block number. Each symbol is an array of primitive
 * shapes in local coordinates around the origin: circles, line segments, arcs, text labels and
 * polygons. Short factory helpers turn double literals into float fields so each entry fits on one
 * line. The class only holds data and draws nothing itself.
 */
using System.Collections.Generic;

namespace NORREMEX.UI
{
    // Symbole urzadzen jako elementy wektorowe (okregi, linie, luki, teksty,
    // wielokaty), wedlug numeru bloku.
    internal static class SymboleWektorowe
    {
        /// <summary>
        /// Empty base type so that mixed shapes can share one array; the concrete type tells which
        /// fields apply.
        /// </summary>
        internal abstract class Element { }
        internal sealed class Okrag : Element { public float X, Y, R; public bool Wypelniony; }
        internal sealed class Linia : Element { public float X1, Y1, X2, Y2; }
        /// <summary>
        /// Od and Do are stored as given and need not increase: block 2000 has arcs from 318 to 78
        /// and from 246 to 6.
        /// </summary>
        internal sealed class Luk : Element { public float X, Y, R, Od, Do; }
        /// <summary>
        /// Labels sit at X, Y offsets from the symbol origin, and every label uses H 0.87. Blocks
        /// 2002, 2003 and 3005 to 3011 place theirs at (0.313, 0.056) beside a filled circle of
        /// radius 0.1875, and 3015 does the same beside radius 0.25. Blocks 3012 to 3014 place
        /// theirs at (0.5, -0.25), the (+x, -y) corner of their 1 by 0.5 rectangle.
        /// </summary>
        internal sealed class Tekst : Element { public float X, Y, H; public string T; }
        /// <summary>
        /// Xy is a flat list of alternating x and y values. Each polygon in block 9000 passes 10
        /// values, which is 5 points, and repeats earlier points at the end; the first one ends on
        /// its starting point.
        /// </summary>
        internal sealed class Wielokat : Element { public float[] Xy; public bool Wypelniony; }

        /// <summary>
        /// Each helper narrows doubles to float, which keeps about seven significant digits, more
        /// than the four decimals used below.
        /// </summary>
        static Element O(double x, double y, double r, bool w) { return new Okrag { X = (float)x, Y = (float)y, R = (float)r, Wypelniony = w }; }
        static Element L(double x1, double y1, double x2, double y2) { return new Linia { X1 = (float)x1, Y1 = (float)y1, X2 = (float)x2, Y2 = (float)y2 }; }
        static Element A(double x, double y, double r, double od, double do_) { return new Luk { X = (float)x, Y = (float)y, R = (float)r, Od = (float)od, Do = (float)do_ }; }
        static Element T(double x, double y, double h, string t) { return new Tekst { X = (float)x, Y = (float)y, H = (float)h, T = t }; }
        /// <summary>
        /// params lets the coordinates be listed inline, and ConvertAll builds a new float array of
        /// the same length.
        /// </summary>
        static Element P(bool w, params double[] xy) { return new Wielokat { Xy = System.Array.ConvertAll(xy, v => (float)v), Wypelniony = w }; }

        /// <summary>
        /// Index initializers call the indexer setter, so a repeated key would silently replace the
        /// earlier entry instead of throwing. Several entries are identical copies: 1002, 2004,
        /// 2005 and 9004 are the same filled circle of radius 0.05, and 9005 to 9009 repeat 2000,
        /// 2001, 3000, 3001 and 3002. Most symbols fit within about one unit of the origin, but
        /// 9000 reaches from about -4.65 to 4.63 in x and from -17.36 to 10.90 in y.
        /// </summary>
        internal static readonly Dictionary<int, Element[]> Bloki = new Dictionary<int, Element[]>
        {
            [1001] = new Element[] { O(0.0000, 0.0000, 0.0500, false) },
            [1002] = new Element[] { O(0.0000, 0.0000, 0.0500, true) },
            [2000] = new Element[] { O(0.0000, 0.0000, 0.0500, false), A(0.0000, 0.3750, 0.3750, 30.00, 150.00), A(0.3570, 0.1160, 0.3750, 318.00, 78.00), A(0.2200, -0.3030, 0.3750, 246.00, 6.00), A(-0.2200, -0.3030, 0.3750, 174.00, 294.00), A(-0.3570, 0.1160, 0.3750, 102.00, 222.00) },
            [2001] = new Element[] { O(0.0000, 0.0000, 0.0500, false), L(-0.5500, 0.7000, 0.0000, 0.3000), L(0.0000, 0.3000, 0.5500, 0.7000), L(0.5500, 0.7000, 0.3000, 0.0500), L(0.3000, 0.0500, 0.7500, -0.3000), L(0.7500, -0.3000, 0.2000, -0.3000), L(0.2000, -0.3000, 0.0000, -0.9000), L(0.0000, -0.9000, -0.2000, -0.3000), L(-0.2000, -0.3000, -0.8000, -0.3000), L(-0.8000, -0.3000, -0.3000, 0.0500), L(-0.3000, 0.0500, -0.5500, 0.7000) },
            [2002] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "ib") },
            [2003] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "it") },
            [2004] = new Element[] { O(0.0000, 0.0000, 0.0500, true) },
            [2005] = new Element[] { O(0.0000, 0.0000, 0.0500, true) },
            [3000] = new Element[] { L(-0.5250, 0.2500, 0.5250, 0.2500), L(0.5250, 0.2500, 0.5250, -0.2500), L(0.5250, -0.2500, -0.5250, -0.2500), L(-0.5250, -0.2500, -0.5250, 0.2500), L(-0.1750, 0.2500, -0.1750, -0.2500), L(0.1750, -0.2500, 0.1750, 0.2500) },
            [3001] = new Element[] { O(0.0000, 0.0000, 0.3000, false) },
            [3002] = new Element[] { O(0.0000, 0.0000, 0.3000, false), L(-0.5303, 0.5303, -0.8839, 0.8839), L(0.8839, 0.8839, 0.5303, 0.5303), L(0.8839, -0.8839, 0.5303, -0.5303), L(-0.8839, -0.8839, -0.5303, -0.5303) },
            [3003] = new Element[] { O(0.0000, 0.0000, 0.6000, false), T(-0.2660, 0.4150, 0.8700, "E") },
            [3004] = new Element[] { O(0.0000, 0.0000, 0.5000, false), L(0.0000, 0.5000, 0.0000, 1.0000), L(0.0000, 1.0000, -0.3540, 0.6460), L(0.0000, 1.0000, 0.3540, 0.6460) },
            [3005] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "w") },
            [3006] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "e") },
            [3007] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "g") },
            [3008] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "t") },
            [3009] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "c") },
            [3010] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "s") },
            [3011] = new Element[] { O(0.0000, 0.0000, 0.1875, true), T(0.3130, 0.0560, 0.8700, "x") },
            [3012] = new Element[] { L(-0.5000, 0.2500, 0.5000, 0.2500), L(0.5000, 0.2500, 0.5000, -0.2500), L(0.5000, -0.2500, -0.5000, -0.2500), L(-0.5000, -0.2500, -0.5000, 0.2500), T(0.5000, -0.2500, 0.8700, "e") },
            [3013] = new Element[] { L(-0.5000, 0.2500, 0.5000, 0.2500), L(0.5000, 0.2500, 0.5000, -0.2500), L(0.5000, -0.2500, -0.5000, -0.2500), L(-0.5000, -0.2500, -0.5000, 0.2500), T(0.5000, -0.2500, 0.8700, "g") },
            [3014] = new Element[] { L(-0.5000, 0.2500, 0.5000, 0.2500), L(0.5000, 0.2500, 0.5000, -0.2500), L(0.5000, -0.2500, -0.5000, -0.2500), L(-0.5000, -0.2500, -0.5000, 0.2500), T(0.5000, -0.2500, 0.8700, "t") },
            [3015] = new Element[] { O(0.0000, 0.0000, 0.2500, true), T(0.3130, 0.0560, 0.8700, "ts") },
            [9000] = new Element[] { O(0.0000, 0.0000, 1.8134, false), O(0.0000, 0.0000, 2.1637, false), A(0.0000, 0.0000, 2.8336, 192.00, 348.00), A(0.0000, 0.0000, 2.8336, 12.00, 168.00), L(-2.7680, 0.6063, -3.8433, 0.6057), L(-2.3333, -0.0003, -4.6507, 0.0009), L(-2.7683, -0.6049, -3.8428, -0.6050), L(-2.1637, -0.0003, -1.8134, -0.0002), L(1.8134, 0.0002, 2.1637, 0.0003), L(2.7682, 0.6057, 3.8259, 0.6061), L(2.3333, 0.0003, 4.6325, 0.0005), L(2.7683, -0.6051, 3.8251, -0.6055), L(-0.6138, 0.2190, -0.6139, 0.7839), L(0.6456, -0.1519, 0.6456, 0.7839), L(0.6456, 0.7839, 0.7928, 0.7839), L(-0.6139, -0.7167, -0.6138, 0.2190), L(-0.7611, -0.7167, -0.6139, -0.7167), L(-0.0072, 4.0359, -0.0076, 2.8255), L(0.5982, 4.4404, -0.0072, 4.0359), L(-0.0064, 10.8977, 0.5982, 4.4404), L(-0.0090, -2.8252, -0.8158, -13.3189), L(-0.8158, -13.3189, -0.0088, -17.3552), P(true, -0.6139, 0.7839, 0.6456, -0.1519, 0.6456, -0.7168, -0.6138, 0.2190, -0.6139, 0.7839), P(true, -0.0072, 4.0359, -0.6128, 4.4404, -0.0064, 10.8977, -0.0072, 4.0359, -0.6128, 4.4404), P(true, -0.0090, -2.8252, 0.7981, -13.3189, -0.0088, -17.3552, -0.0090, -2.8252, 0.7981, -13.3189) },
            [9004] = new Element[] { O(0.0000, 0.0000, 0.0500, true) },
            [9005] = new Element[] { O(0.0000, 0.0000, 0.0500, false), A(0.0000, 0.3750, 0.3750, 30.00, 150.00), A(0.3570, 0.1160, 0.3750, 318.00, 78.00), A(0.2200, -0.3030, 0.3750, 246.00, 6.00), A(-0.2200, -0.3030, 0.3750, 174.00, 294.00), A(-0.3570, 0.1160, 0.3750, 102.00, 222.00) },
            [9006] = new Element[] { O(0.0000, 0.0000, 0.0500, false), L(-0.5500, 0.7000, 0.0000, 0.3000), L(0.0000, 0.3000, 0.5500, 0.7000), L(0.5500, 0.7000, 0.3000, 0.0500), L(0.3000, 0.0500, 0.7500, -0.3000), L(0.7500, -0.3000, 0.2000, -0.3000), L(0.2000, -0.3000, 0.0000, -0.9000), L(0.0000, -0.9000, -0.2000, -0.3000), L(-0.2000, -0.3000, -0.8000, -0.3000), L(-0.8000, -0.3000, -0.3000, 0.0500), L(-0.3000, 0.0500, -0.5500, 0.7000) },
            [9007] = new Element[] { L(-0.5250, 0.2500, 0.5250, 0.2500), L(0.5250, 0.2500, 0.5250, -0.2500), L(0.5250, -0.2500, -0.5250, -0.2500), L(-0.5250, -0.2500, -0.5250, 0.2500), L(-0.1750, 0.2500, -0.1750, -0.2500), L(0.1750, -0.2500, 0.1750, 0.2500) },
            [9008] = new Element[] { O(0.0000, 0.0000, 0.3000, false) },
            [9009] = new Element[] { O(0.0000, 0.0000, 0.3000, false), L(-0.5303, 0.5303, -0.8839, 0.8839), L(0.8839, 0.8839, 0.5303, 0.5303), L(0.8839, -0.8839, 0.5303, -0.5303), L(-0.8839, -0.8839, -0.5303, -0.5303) },
        };
    }
}
