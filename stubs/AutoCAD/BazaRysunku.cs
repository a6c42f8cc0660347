// Zastępuje AutoCAD-a (Autodesk.AutoCAD.DatabaseServices, .Geometry): rysunek w pamięci z transakcjami – napisane dla tego projektu, nie kod AutoCAD-a.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    /// <summary>Kolejność jak justyfikacja GML: 0 BaseLeft, potem wiersze dół/środek/góra po lewo/środek/prawo.</summary>
    public enum AttachmentPoint { BaseLeft, BottomLeft, BottomCenter, BottomRight, MiddleLeft, MiddleCenter, MiddleRight, TopLeft, TopCenter, TopRight }

    /// <summary>Identyfikator obiektu rysunku: wskazuje sam obiekt; pusty, gdy obiekt nie należy do rysunku.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject Obiekt;
        internal ObjectId(DBObject o) { Obiekt = o; }
        public bool IsNull => Obiekt == null;
        public bool Equals(ObjectId o) => Obiekt == o.Obiekt;
        public override bool Equals(object o) => o is ObjectId i && Equals(i);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(Obiekt);
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + (Obiekt?.Uchwyt ?? 0) + ")";
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer
    {
        private readonly List<TypedValue> wartosci;
        public ResultBuffer(params TypedValue[] values) { wartosci = new List<TypedValue>(values); }
        public void Add(TypedValue value) => wartosci.Add(value);
        public TypedValue[] AsArray() => wartosci.ToArray();
    }

    public class DBObject : IDisposable
    {
        internal long Uchwyt;
        internal Transaction Otwarta;
        private ObjectId rozszerzenia;
        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? default : new ObjectId(this);
        public bool IsErased { get; private set; }
        public bool IsWriteEnabled { get; internal set; }
        public ObjectId ExtensionDictionary => rozszerzenia;

        public void CreateExtensionDictionary()
        {
            if (!rozszerzenia.IsNull) return;
            Zmienia();
            var d = new DBDictionary();
            Database.Dodaj(d);
            rozszerzenia = d.ObjectId;
        }

        public void Erase() { Zmienia(); IsErased = true; }
        public void UpgradeOpen() { Zmienia(); IsWriteEnabled = true; }
        public void Dispose() { }

        /// <summary>Stan sprzed zmiany trafia do transakcji, która obiekt otwarła (albo bieżącej), żeby ją można było wycofać.</summary>
        internal void Zmienia() => (Otwarta ?? Database?.Biezaca)?.Zapamietaj(this);

        internal DBObject Kopia()
        {
            var k = (DBObject)MemberwiseClone();
            k.Pogleb();
            return k;
        }

        /// <summary>Kopia kolekcji obiektu, żeby kopia stanu nie zmieniała się razem z nim.</summary>
        internal virtual void Pogleb() { }

        internal void Przywroc(DBObject k)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(k));
        }
    }

    public class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }
    }

    public class DBPoint : Entity
    {
        public DBPoint(Point3d position) { Position = position; }
        public Point3d Position { get; set; }
    }

    public class Line : Entity
    {
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
    }

    public class Polyline : Entity
    {
        private List<(Point2d P, double Wyp)> w;
        public Polyline(int vertices) { w = new List<(Point2d, double)>(vertices); }
        public bool Closed { get; set; }
        public int NumberOfVertices => w.Count;
        /// <summary>
        /// The start and end widths are dropped and only point and bulge are kept per vertex,
        /// whereas AutoCAD stores both widths on the vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) => w.Insert(index, (pt, bulge));
        public Point2d GetPoint2dAt(int index) => w[index].P;
        public double GetBulgeAt(int index) => w[index].Wyp;
        internal override void Pogleb() => w = new List<(Point2d, double)>(w);
    }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public double Height { get; set; }
        public double Rotation { get; set; }
        public Point3d Position { get; set; }
        public AttachmentPoint Justify { get; set; }
        public Point3d AlignmentPoint { get; set; }

        /// <summary>Położenie (początek linii bazowej) z punktu wyrównania; szerokość szacowana na 0,8 wysokości na znak.</summary>
        public void AdjustAlignment(Database alternateDatabaseToUse)
        {
            if (Justify == AttachmentPoint.BaseLeft) return;
            int j = (int)Justify - 1;
            // Width comes from a fixed estimate and the database argument is ignored, whereas
            // AutoCAD measures the text with its style's font. For MiddleCenter (j = 4), text "AB"
            // of height 1 at rotation 0 gives dx = -0.8 and dy = -0.5, so Position lands 0.8 left
            // of and 0.5 below the alignment point.
            double dx = -(j % 3) / 2.0 * 0.8 * Height * TextString.Length, dy = -(j / 3) / 2.0 * Height;
            double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
            Position = new Point3d(AlignmentPoint.X + dx * c - dy * s, AlignmentPoint.Y + dx * s + dy * c, AlignmentPoint.Z);
        }
    }

    public class Xrecord : DBObject
    {
        private ResultBuffer data;
        // jak w AutoCAD-zie: odczyt daje kopię bufora, a zapis bierze kopię podanego
        public ResultBuffer Data { get => Kopia(data); set => data = Kopia(value); }
        private static ResultBuffer Kopia(ResultBuffer b) => b == null ? null : new ResultBuffer(b.AsArray());
        internal override void Pogleb() => data = Kopia(data);
    }

    public class DBDictionary : DBObject, IEnumerable
    {
        private SortedDictionary<string, ObjectId> wpisy = new SortedDictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string key) => wpisy.TryGetValue(key, out ObjectId id) && !id.Obiekt.IsErased;
        public ObjectId GetAt(string key) => Contains(key) ? wpisy[key] : throw new KeyNotFoundException(key);

        public ObjectId SetAt(string key, DBObject value)
        {
            Zmienia();
            Database.Dodaj(value);
            return wpisy[key] = value.ObjectId;
        }

        public IEnumerator GetEnumerator() => wpisy.Values.Where(i => !i.Obiekt.IsErased).Select(i => new DBDictionaryEntry(i)).GetEnumerator();
        internal override void Pogleb() => wpisy = new SortedDictionary<string, ObjectId>(wpisy, wpisy.Comparer);
    }

    public struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(ObjectId value) { Value = value; }
        public ObjectId Value { get; }
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        private List<ObjectId> lista = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            Zmienia();
            Database.Dodaj(entity);
            if (entity.LayerId.IsNull) entity.LayerId = Database.Warstwa0;
            lista.Add(entity.ObjectId);
            return entity.ObjectId;
        }

        public IEnumerator GetEnumerator() => lista.Where(i => !i.Obiekt.IsErased).GetEnumerator();
        internal override void Pogleb() => lista = new List<ObjectId>(lista);
    }

    public class LayerTable : DBObject, IEnumerable
    {
        private List<ObjectId> lista = new List<ObjectId>();

        public bool Has(string key) => !Znajdz(key).IsNull;
        public ObjectId this[string key] => Has(key) ? Znajdz(key) : throw new KeyNotFoundException(key);

        public ObjectId Add(LayerTableRecord value)
        {
            // A duplicate name throws ArgumentException here, whereas AutoCAD throws its own
            // runtime exception for a duplicate record name.
            if (Has(value.Name)) throw new ArgumentException("Warstwa " + value.Name + " już istnieje.");
            Zmienia();
            Database.Dodaj(value);
            lista.Add(value.ObjectId);
            return value.ObjectId;
        }

        private ObjectId Znajdz(string n) => lista.FirstOrDefault(i => !i.Obiekt.IsErased
            && string.Equals(((LayerTableRecord)i.Obiekt).Name, n, StringComparison.OrdinalIgnoreCase));

        public IEnumerator GetEnumerator() => lista.GetEnumerator();
        internal override void Pogleb() => lista = new List<ObjectId>(lista);
    }

    public class LayerTableRecord : DBObject
    {
        public string Name { get; set; }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public bool IsOff { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
    }

    /// <summary>Rysunek: przestrzeń modelu, tabela warstw z warstwą "0" i słownik obiektów nazwanych.</summary>
    public sealed class Database
    {
        private long licznik;
        internal readonly List<Transaction> Transakcje = new List<Transaction>();
        internal readonly BlockTableRecord ModelSpace = new BlockTableRecord();
        internal readonly ObjectId Warstwa0;

        internal Database()
        {
            TransactionManager = new TransactionManager(this);
            Dodaj(ModelSpace);
            var lt = new LayerTable();
            Dodaj(lt);
            LayerTableId = lt.ObjectId;
            Warstwa0 = lt.Add(new LayerTableRecord { Name = "0" });
            var nod = new DBDictionary();
            Dodaj(nod);
            NamedObjectsDictionaryId = nod.ObjectId;
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        internal Transaction Biezaca => Transakcje.LastOrDefault();

        /// <summary>Nowy obiekt w rysunku; w transakcji zostaje zapisany jako nowy, żeby wycofanie go usunęło.</summary>
        internal void Dodaj(DBObject o)
        {
            if (o.Database == this) return;
            if (o.Database != null) throw new InvalidOperationException("Obiekt należy do innego rysunku.");
            o.Database = this;
            o.Uchwyt = ++licznik;
            Biezaca?.Nowe.Add(o);
        }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.ModelSpace.ObjectId;
    }

    public class TransactionManager
    {
        private readonly Database db;
        internal TransactionManager(Database db) { this.db = db; }
        public Transaction StartTransaction() => new Transaction(db);
        public OpenCloseTransaction StartOpenCloseTransaction() => new OpenCloseTransaction(db);
    }

    /// <summary>Transakcja zamknięta bez Commit przywraca zapamiętane stany obiektów i usuwa nowe; zagnieżdżona po Commit oddaje je nadrzędnej.</summary>
    public class Transaction : IDisposable
    {
        private readonly Database db;
        internal readonly HashSet<DBObject> Nowe = new HashSet<DBObject>();
        private readonly Dictionary<DBObject, DBObject> kopie = new Dictionary<DBObject, DBObject>();
        private readonly List<DBObject> otwarte = new List<DBObject>();
        private bool zatwierdzona, zamknieta;

        internal Transaction(Database db)
        {
            this.db = db;
            db.Transakcje.Add(this);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            DBObject o = id.Obiekt;
            // Erased objects open without complaint here, whereas AutoCAD's GetObject throws for
            // an erased object unless asked to open erased ones.
            if (o == null || o.Database != db) throw new InvalidOperationException("Obiekt " + id + " nie należy do rysunku.");
            o.Otwarta = this;
            otwarte.Add(o);
            if (mode == OpenMode.ForWrite) o.UpgradeOpen();
            return o;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            // Dodaj already records objects added while a transaction is open, so leaving this
            // call out changes nothing here. In AutoCAD a new object must be registered this way
            // for the transaction to close it and undo it on abort.
            if (add) Nowe.Add(obj);
            else Nowe.Remove(obj);
        }

        internal void Zapamietaj(DBObject o)
        {
            if (!kopie.ContainsKey(o)) kopie[o] = o.Kopia();
        }

        public void Commit()
        {
            zatwierdzona = true;
            Dispose();
        }

        public void Dispose()
        {
            if (zamknieta) return;
            zamknieta = true;
            int i = db.Transakcje.IndexOf(this);
            db.Transakcje.Remove(this);
            Transaction nad = i > 0 ? db.Transakcje[i - 1] : null;
            if (!zatwierdzona)
            {
                foreach (var k in kopie) k.Key.Przywroc(k.Value);
                foreach (DBObject o in Nowe) o.Database = null;
            }
            else if (nad != null)
            {
                foreach (var k in kopie)
                    if (!nad.kopie.ContainsKey(k.Key)) nad.kopie[k.Key] = k.Value;
                nad.Nowe.UnionWith(Nowe);
            }
            foreach (DBObject o in otwarte.Concat(kopie.Keys))
                if (o.Otwarta == this || o.Otwarta == null) { o.Otwarta = null; o.IsWriteEnabled = false; }
        }
    }

    public class OpenCloseTransaction : Transaction
    {
        /// <summary>
        /// This behaves exactly as a Transaction and joins the same nesting list, so Commit hands
        /// its changes to the enclosing transaction. In AutoCAD an open-close transaction opens and
        /// closes objects directly and is not nested under the transaction manager's top
        /// transaction.
        /// </summary>
        internal OpenCloseTransaction(Database db) : base(db) { }
    }
}
