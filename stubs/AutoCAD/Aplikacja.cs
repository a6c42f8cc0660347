// Zastępuje AutoCAD-a (Autodesk.AutoCAD.ApplicationServices, .Core, .EditorInput): jeden otwarty rysunek, zmienne systemowe, okna dialogowe – napisane dla tego projektu, nie kod AutoCAD-a.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using AutoCADStandIn;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> zmienne = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "COLORTHEME", (short)1 },
            { "LOCALE", "PLK" },
            { "DWGTITLED", (short)0 },
            { "DWGPREFIX", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar },
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Window MainWindow { get; } = new Window();
        public static event EventHandler<SystemVariableChangedEventArgs> SystemVariableChanged;

        /// <summary>
        /// Only the four names seeded above exist, and any other name gives null here, whereas
        /// AutoCAD throws for a system variable it does not know.
        /// </summary>
        public static object GetSystemVariable(string name) => zmienne.TryGetValue(name, out object v) ? v : null;

        /// <summary>Wartość dostaje typ dotychczasowej; zdarzenie tylko, gdy się zmieniła.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            if (!zmienne.TryGetValue(name, out object stara)) throw new ArgumentException("Nieznana zmienna systemowa " + name);
            object nowa = Convert.ChangeType(value, stara.GetType(), CultureInfo.InvariantCulture);
            if (Equals(nowa, stara)) return;
            zmienne[name] = nowa;
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name.ToUpperInvariant()));
        }

        /// <summary>
        /// The persist flag is ignored by both dialog methods, so the form's size and position are
        /// never stored or restored, as AutoCAD does when it is true.
        /// </summary>
        public static DialogResult ShowModalDialog(IWin32Window owner, Form form, bool persist) => form.ShowDialog(Wlasciciel(owner));
        public static void ShowModelessDialog(IWin32Window owner, Form form, bool persist) => form.Show(Wlasciciel(owner));

        // Mono przyjmuje za właściciela tylko własne okno: uchwyt zerowy albo obcy to okno bez właściciela, jak w Windows.
        private static IWin32Window Wlasciciel(IWin32Window w) => w == null ? null : Control.FromHandle(w.Handle);
        public static void Quit() => Lisp.Zakoncz();

        /// <summary>Wywołuje funkcję LISP-u: pierwsza wartość to jej nazwa (Text), reszta to argumenty.</summary>
        public static ResultBuffer Invoke(ResultBuffer args) => Lisp.Wywolaj(args);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static Window MainWindow => Core.Application.MainWindow;

        public static event EventHandler<SystemVariableChangedEventArgs> SystemVariableChanged
        {
            add => Core.Application.SystemVariableChanged += value;
            remove => Core.Application.SystemVariableChanged -= value;
        }

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static DialogResult ShowModalDialog(IWin32Window owner, Form form, bool persist) => Core.Application.ShowModalDialog(owner, form, persist);
        public static void ShowModelessDialog(IWin32Window owner, Form form, bool persist) => Core.Application.ShowModelessDialog(owner, form, persist);
        public static void Quit() => Core.Application.Quit();
    }

    public class SystemVariableChangedEventArgs : EventArgs
    {
        internal SystemVariableChangedEventArgs(string name) { Name = name; }
        public string Name { get; }
    }

    public class Document
    {
        internal Document() { }
        public Database Database { get; } = new Database();
        public Editor Editor { get; } = new Editor();
        /// <summary>
        /// Always empty, as if no command were running, whereas AutoCAD gives the names of the
        /// commands in progress.
        /// </summary>
        public string CommandInProgress => "";
        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Tekst trafia do kolejki linii poleceń, wykonywanej przez Lisp.RunPending, gdy program jest bezczynny.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => Lisp.Kolejkuj(command, echoCommand);

        public event LispWillStartEventHandler LispWillStart;
        internal void StartLisp(string linia) => LispWillStart?.Invoke(this, new LispWillStartEventArgs(linia));
    }

    public delegate void LispWillStartEventHandler(object sender, LispWillStartEventArgs e);

    public class LispWillStartEventArgs : EventArgs
    {
        internal LispWillStartEventArgs(string firstLine) { FirstLine = firstLine; }
        public string FirstLine { get; }
    }

    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock() { }
        /// <summary>
        /// The lock guards nothing, and creating or disposing it has no effect, unlike AutoCAD,
        /// where the document stays locked against other callers until the lock is disposed.
        /// </summary>
        public void Dispose() { }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    /// <summary>Zawsze jeden otwarty rysunek, także bez programu Host.</summary>
    public class DocumentCollection : IEnumerable
    {
        internal DocumentCollection() { }
        public Document MdiActiveDocument { get; } = new Document();
        public event DocumentCollectionEventHandler DocumentActivated;
#pragma warning disable CS0067 // drugi rysunek nigdy nie powstaje
        public event DocumentCollectionEventHandler DocumentCreated;
#pragma warning restore CS0067
        public IEnumerator GetEnumerator() { yield return MdiActiveDocument; }
        internal void Aktywowany() => DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(MdiActiveDocument));
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        internal Editor() { }
        public bool IsQuiescent => Lisp.Bezczynny;
        public void WriteMessage(string message) => Lisp.Pisz(message);
    }
}
