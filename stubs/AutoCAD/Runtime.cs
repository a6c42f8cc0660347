// Zastępuje AutoCAD-a (Autodesk.AutoCAD.Runtime): atrybuty NETLOAD-a i typy danych LISP-u – napisane dla tego projektu, nie kod AutoCAD-a.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Metoda statyczna <c>object f(ResultBuffer rb)</c> widoczna w LISP-ie pod podaną nazwą.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    /// <summary>Typ aplikacji wtyczki, której Initialize woła NETLOAD, a Terminate – zamknięcie programu.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Kody typów wartości LISP-u w ResultBuffer.</summary>
    public enum LispDataType : short
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014,
        ListBegin = 5016, ListEnd = 5017, DottedPair = 5018, Nil = 5019, T_atom = 5021,
    }
}
