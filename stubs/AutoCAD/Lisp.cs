// Zastępuje linię poleceń AutoCAD-a z LISP-em (NETLOAD, wywołania funkcji, setvar/getvar, kolejka SendStringToExecute) – napisane dla tego projektu, nie kod AutoCAD-a.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AutoCADStandIn
{
    /// <summary>
    /// Linia poleceń: wyrażenia LISP-u <c>(nazwa arg …)</c> z tekstami, liczbami, nil, T i listami cytowanymi,
    /// wołające funkcje [LispFunction] wtyczki; wynik drukowany jak w AutoCAD-zie.
    /// </summary>
    public static class Lisp
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Symbol T = new Symbol("T");
        private static readonly Dictionary<string, Func<ResultBuffer, object>> funkcje = new Dictionary<string, Func<ResultBuffer, object>>(StringComparer.OrdinalIgnoreCase)
        {
            { "getvar", rb => Core.GetSystemVariable((string)rb.AsArray()[0].Value) },
            { "setvar", rb => { TypedValue[] a = rb.AsArray(); Core.SetSystemVariable((string)a[0].Value, a[1].Value); return Core.GetSystemVariable((string)a[0].Value); } },
        };
        private static readonly List<IExtensionApplication> aplikacje = new List<IExtensionApplication>();
        private static readonly Queue<(string Tekst, bool Echo)> kolejka = new Queue<(string, bool)>();
        private static int trwa;

        /// <summary>Wyjście linii poleceń; wszystko, co tam trafia, dopisuje się też do Log.</summary>
        public static TextWriter Output { get; set; } = Console.Out;
        public static StringBuilder Log { get; } = new StringBuilder();
        /// <summary>Okno główne programu (ustawia je Host); Application.MainWindow je obejmuje.</summary>
        public static Form MainForm { get; set; }
        /// <summary>QUIT z linii poleceń albo Application.Quit.</summary>
        public static event EventHandler QuitRequested;

        internal static bool Bezczynny => kolejka.Count == 0 && trwa == 0;

        /// <summary>
        /// NETLOAD: rejestruje funkcje [LispFunction] (<c>object f(ResultBuffer)</c>; metody instancji na jednym obiekcie klasy,
        /// dla klasy [ExtensionApplication] – na tym samym) i woła Initialize aplikacji.
        /// </summary>
        public static void Load(Assembly a)
        {
            var obiekty = new Dictionary<Type, object>();
            var nowe = new List<IExtensionApplication>();
            foreach (ExtensionApplicationAttribute e in a.GetCustomAttributes(typeof(ExtensionApplicationAttribute), false))
                nowe.Add((IExtensionApplication)(obiekty[e.Type] = Activator.CreateInstance(e.Type)));
            foreach (Type t in a.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (LispFunctionAttribute f in m.GetCustomAttributes(typeof(LispFunctionAttribute), false))
                    {
                        // A single object serves every instance function of a class, whereas
                        // AutoCAD creates a separate instance for each document in which such a
                        // function runs.
                        if (!m.IsStatic && !obiekty.ContainsKey(t)) obiekty[t] = Activator.CreateInstance(t);
                        var typ = typeof(Func<ResultBuffer, object>);
                        Register(f.GlobalName, (Func<ResultBuffer, object>)(m.IsStatic ? m.CreateDelegate(typ) : m.CreateDelegate(typ, obiekty[t])));
                    }
            aplikacje.AddRange(nowe);
            foreach (IExtensionApplication app in nowe) app.Initialize();
        }

        public static void Terminate()
        {
            foreach (IExtensionApplication app in aplikacje) app.Terminate();
            aplikacje.Clear();
        }

        public static void Register(string name, Func<ResultBuffer, object> f) => funkcje[name] = f;

        /// <summary>Wykonuje linię poleceń (LISP albo polecenie, np. QUIT), pisze wynik na linię poleceń i go zwraca.</summary>
        public static string Evaluate(string line)
        {
            string t = line.Trim().TrimStart('\x3');
            if (!t.StartsWith("(")) return Polecenie(t);
            Core.DocumentManager.MdiActiveDocument.StartLisp(t);
            string wynik;
            trwa++;
            try
            {
                var c = new Czytnik(t);
                object v = null;
                while (c.Jest()) v = Oblicz(c.Czytaj());
                wynik = Drukuj(v);
            }
            catch (Exception e) { wynik = "; error: " + e.Message; }
            finally { trwa--; }
            Pisz(wynik + "\n");
            return wynik;
        }

        /// <summary>Wykonuje tekst z kolejki SendStringToExecute; w trakcie innego wyrażenia (np. okna modalnego) czeka. Zwraca liczbę wykonanych.</summary>
        public static int RunPending()
        {
            int n = 0;
            while (trwa == 0 && kolejka.Count > 0)
            {
                var (tekst, echo) = kolejka.Dequeue();
                if (echo) Pisz(tekst.Trim() + "\n");
                Evaluate(tekst);
                n++;
            }
            return n;
        }

        /// <summary>Zgłasza DocumentActivated jedynego rysunku (Host: okno główne aktywowane).</summary>
        public static void ActivateDocument() => Core.DocumentManager.Aktywowany();

        internal static void Kolejkuj(string tekst, bool echo) => kolejka.Enqueue((tekst, echo));
        internal static void Zakoncz() => QuitRequested?.Invoke(null, EventArgs.Empty);

        internal static void Pisz(string s)
        {
            Output?.Write(s);
            Log.Append(s);
        }

        internal static ResultBuffer Wywolaj(ResultBuffer args)
        {
            TypedValue[] a = args.AsArray();
            string nazwa = (string)a[0].Value;
            if (!funkcje.TryGetValue(nazwa, out var f))
            {
                // wywołanie i tak trafia na linię poleceń, jak w Oblicz
                Nieznana(nazwa, Wartosci(a.Skip(1)));
                throw new InvalidOperationException("Brak funkcji LISP-u " + nazwa);
            }
            object v = Wynik(f(a.Length > 1 ? new ResultBuffer(a.Skip(1).ToArray()) : null));
            return v == null ? null : new ResultBuffer(Bufor(v).ToArray());
        }

        private static string Polecenie(string t)
        {
            if (t.Length == 0) return "";
            // Only QUIT, with optional leading _ or . characters, is known as a command. Any other
            // word only prints a message, while AutoCAD would run its own command of that name.
            if (t.TrimStart('_', '.').Equals("QUIT", StringComparison.OrdinalIgnoreCase)) { Zakoncz(); return ""; }
            string w = "Nieznane polecenie \"" + t.ToUpperInvariant() + "\".";
            Pisz(w + "\n");
            return w;
        }

        private static object Oblicz(object x)
        {
            if (x is Cytat q) return Dane(q.X);
            // No symbol can be bound, since there is no setq, so every symbol but T evaluates to
            // nil, whereas AutoLISP gives a bound symbol its value.
            if (x is Symbol s) return s == T ? T : null;
            if (!(x is List<object> l)) return x;
            if (l.Count == 0) return null;
            if (!(l[0] is Symbol f) || f == T) throw new InvalidOperationException("bad function: " + Drukuj(Dane(l[0])));
            if (f.Nazwa.Equals("quote", StringComparison.OrdinalIgnoreCase)) return Dane(l[1]);
            List<object> arg = l.Skip(1).Select(Oblicz).ToList();
            if (!funkcje.TryGetValue(f.Nazwa, out var fn))
            {
                Nieznana(f.Nazwa, arg);
                return null;
            }
            return Wynik(fn(arg.Count == 0 ? null : new ResultBuffer(arg.SelectMany(Bufor).ToArray())));
        }

        /// <summary>Funkcji brak (np. obsługa zdarzenia w LISP-ie aplikacji): wywołanie trafia na linię poleceń.</summary>
        private static void Nieznana(string nazwa, IEnumerable<object> arg) => Pisz("(" + string.Join(" ", new[] { nazwa }.Concat(arg.Select(Drukuj))) + ")\n");

        private static object Dane(object x) => x is List<object> l ? (l.Count == 0 ? null : l.Select(Dane).ToList()) : x is Cytat q ? Dane(q.X) : x;

        private static IEnumerable<TypedValue> Bufor(object v)
        {
            if (!(v is List<object> l)) return new[] { Atom(v) };
            return new[] { new TypedValue((short)LispDataType.ListBegin) }.Concat(l.SelectMany(Bufor)).Concat(new[] { new TypedValue((short)LispDataType.ListEnd) });
        }

        private static TypedValue Atom(object v)
        {
            switch (v)
            {
                case null: return new TypedValue((short)LispDataType.Nil);
                case Symbol s: return s == T ? new TypedValue((short)LispDataType.T_atom) : new TypedValue((short)LispDataType.Text, s.Nazwa.ToUpperInvariant());
                case int n: return n >= short.MinValue && n <= short.MaxValue ? new TypedValue((short)LispDataType.Int16, (short)n) : new TypedValue((short)LispDataType.Int32, n);
                case double d: return new TypedValue((short)LispDataType.Double, d);
                default: return new TypedValue((short)LispDataType.Text, v);
            }
        }

        /// <summary>Wartość zwrócona przez funkcję .NET jako wartość LISP-u.</summary>
        private static object Wynik(object v)
        {
            switch (v)
            {
                case null: return null;
                case bool b: return b ? T : null;
                case ResultBuffer rb: return ZBufora(rb.AsArray());
                case TypedValue tv: return ZBufora(new[] { tv });
                case short s: return (int)s;
                case float f: return (double)f;
                case int _: case double _: case string _: return v;
                default: return Convert.ToString(v, Inv);
            }
        }

        /// <summary>Bufor z jedną wartością daje ją samą, z kilkoma – listę.</summary>
        private static object ZBufora(TypedValue[] a)
        {
            List<object> l = Wartosci(a);
            return l.Count == 0 ? null : l.Count == 1 ? l[0] : l;
        }

        /// <summary>Wartości LISP-u z bufora; ListBegin/ListEnd zagnieżdżają listy.</summary>
        private static List<object> Wartosci(IEnumerable<TypedValue> a)
        {
            var stos = new Stack<List<object>>();
            var l = new List<object>();
            foreach (TypedValue tv in a)
                switch ((LispDataType)tv.TypeCode)
                {
                    case LispDataType.ListBegin: stos.Push(l); l = new List<object>(); break;
                    case LispDataType.ListEnd: List<object> w = l; l = stos.Pop(); l.Add(w.Count == 0 ? null : w); break;
                    case LispDataType.Nil: l.Add(null); break;
                    case LispDataType.T_atom: l.Add(T); break;
                    // Other codes, such as a point, go through Wynik and become text, whereas
                    // AutoCAD hands a point to LISP as a list of reals.
                    default: l.Add(Wynik(tv.Value)); break;
                }
            return l;
        }

        private static string Drukuj(object v)
        {
            switch (v)
            {
                case null: return "nil";
                case Symbol s: return s.Nazwa.ToUpperInvariant();
                case string t: return "\"" + t.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
                case double d:
                    // 6 cyfr znaczących, zawsze z kropką; wykładnik jak 1.0e+020
                    string r = d.ToString("G6", Inv);
                    int e = r.IndexOf('E');
                    string m = e < 0 ? r : r.Substring(0, e);
                    if (m.IndexOf('.') < 0) m += ".0";
                    return e < 0 ? m : m + "e" + r[e + 1] + r.Substring(e + 2).PadLeft(3, '0');
                case List<object> l: return "(" + string.Join(" ", l.Select(Drukuj)) + ")";
                default: return Convert.ToString(v, Inv);
            }
        }

        private sealed class Symbol
        {
            public readonly string Nazwa;
            public Symbol(string nazwa) { Nazwa = nazwa; }
        }

        private sealed class Cytat
        {
            public readonly object X;
            public Cytat(object x) { X = x; }
        }

        /// <summary>Czytnik wyrażeń: listy, 'cytaty, teksty z \" \\ \n \t \r, liczby całkowite i rzeczywiste, symbole, komentarze ';'.</summary>
        private sealed class Czytnik
        {
            private readonly string s;
            private int i;
            public Czytnik(string s) { this.s = s; }

            public bool Jest()
            {
                // Everything from ';' to the end of the line is dropped, so AutoLISP's ;| … |;
                // inline comments are not recognized and anything after |; on that line is lost.
                while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ';'))
                    if (s[i++] == ';') while (i < s.Length && s[i] != '\n') i++;
                return i < s.Length;
            }

            public object Czytaj()
            {
                if (!Jest()) throw new FormatException("malformed list on input");
                char c = s[i++];
                if (c == ')') throw new FormatException("extra right paren on input");
                if (c == '\'') return new Cytat(Czytaj());
                if (c == '(')
                {
                    var l = new List<object>();
                    while (Jest() && s[i] != ')') l.Add(Czytaj());
                    if (!Jest()) throw new FormatException("malformed list on input");
                    i++;
                    return l;
                }
                if (c == '"')
                {
                    var b = new StringBuilder();
                    while (i < s.Length && s[i] != '"')
                    {
                        char z = s[i++];
                        if (z == '\\' && i < s.Length)
                        {
                            z = s[i++];
                            z = z == 'n' ? '\n' : z == 't' ? '\t' : z == 'r' ? '\r' : z;
                        }
                        b.Append(z);
                    }
                    if (i++ >= s.Length) throw new FormatException("malformed string on input");
                    return b.ToString();
                }
                int p = i - 1;
                while (i < s.Length && !char.IsWhiteSpace(s[i]) && "()'\";".IndexOf(s[i]) < 0) i++;
                // A lone period becomes an ordinary symbol, so '(1 . 2) reads as a three-element
                // list rather than the dotted pair AutoLISP makes of it.
                string tok = s.Substring(p, i - p);
                if (int.TryParse(tok, NumberStyles.AllowLeadingSign, Inv, out int n)) return n;
                if (double.TryParse(tok, NumberStyles.Float, Inv, out double d)) return d;
                if (tok.Equals("nil", StringComparison.OrdinalIgnoreCase)) return null;
                return tok.Equals("T", StringComparison.OrdinalIgnoreCase) ? T : new Symbol(tok);
            }
        }
    }
}
