/*
 * Entry point that AutoCAD finds through the assembly-level ExtensionApplication attribute. Each
 * method marked with LispFunction registers one LISP function named "nui-…". The method hands its
 * ResultBuffer to Api.Call, together with that name minus the "nui-" prefix. Whatever Api.Call
 * returns goes back to the LISP caller. Initialize does no setup. Terminate, called when AutoCAD
 * ends, delegates cleanup to Api.Shutdown.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

[assembly: ExtensionApplication(typeof(NORREMEX.UI.Start))]

namespace NORREMEX.UI
{
    /// <summary>
    /// Start wtyczki ładowanej przez AutoCAD: funkcje LISP-u nui-… (każda przekazuje argumenty do
    /// Api.Call pod swoją nazwą) i zamknięcie okien przy końcu pracy AutoCAD-a.
    /// </summary>
    public sealed class Start : IExtensionApplication
    {
        /// <summary>
        /// No work is done at load; nothing here prepares windows before the first nui- call.
        /// </summary>
        public void Initialize() { }

        /// <summary>
        /// This is the only place in this class that triggers shutdown, so every cleanup step must
        /// go through Api.Shutdown.
        /// </summary>
        public void Terminate() => Api.Shutdown();

        /// <summary>
        /// The string passed to Api.Call is the only thing that selects the operation. It must
        /// equal the LISP name without "nui-", and a new LISP function needs both an attribute here
        /// and the same key handled by Api.Call.
        /// </summary>
        [LispFunction("nui-Form-Show")] public object FormShow(ResultBuffer rb) => Api.Call("Form-Show", rb);
        [LispFunction("nui-Form-Close")] public object FormClose(ResultBuffer rb) => Api.Call("Form-Close", rb);
        [LispFunction("nui-Form-IsActive")] public object FormIsActive(ResultBuffer rb) => Api.Call("Form-IsActive", rb);
        [LispFunction("nui-Form-StartTimer")] public object FormStartTimer(ResultBuffer rb) => Api.Call("Form-StartTimer", rb);
        [LispFunction("nui-Form-StopTimer")] public object FormStopTimer(ResultBuffer rb) => Api.Call("Form-StopTimer", rb);
        /// <summary>
        /// The Control- group takes a control addressed by window and control name; Nui.Ctrl
        /// resolves paths of the form "FormN/Name".
        /// </summary>
        [LispFunction("nui-Control-GetText")] public object ControlGetText(ResultBuffer rb) => Api.Call("Control-GetText", rb);
        [LispFunction("nui-Control-SetText")] public object ControlSetText(ResultBuffer rb) => Api.Call("Control-SetText", rb);
        [LispFunction("nui-Control-GetCaption")] public object ControlGetCaption(ResultBuffer rb) => Api.Call("Control-GetCaption", rb);
        [LispFunction("nui-Control-SetCaption")] public object ControlSetCaption(ResultBuffer rb) => Api.Call("Control-SetCaption", rb);
        [LispFunction("nui-Control-GetValue")] public object ControlGetValue(ResultBuffer rb) => Api.Call("Control-GetValue", rb);
        [LispFunction("nui-Control-SetValue")] public object ControlSetValue(ResultBuffer rb) => Api.Call("Control-SetValue", rb);
        [LispFunction("nui-Control-SetEnabled")] public object ControlSetEnabled(ResultBuffer rb) => Api.Call("Control-SetEnabled", rb);
        [LispFunction("nui-Control-SetVisible")] public object ControlSetVisible(ResultBuffer rb) => Api.Call("Control-SetVisible", rb);
        /// <summary>
        /// ComboBox operations forward the same way; the names follow the Win32 combo box message
        /// names (CurSel, FindStringExact, LBText).
        /// </summary>
        [LispFunction("nui-ComboBox-GetCurSel")] public object ComboBoxGetCurSel(ResultBuffer rb) => Api.Call("ComboBox-GetCurSel", rb);
        [LispFunction("nui-ComboBox-SetCurSel")] public object ComboBoxSetCurSel(ResultBuffer rb) => Api.Call("ComboBox-SetCurSel", rb);
        [LispFunction("nui-ComboBox-Clear")] public object ComboBoxClear(ResultBuffer rb) => Api.Call("ComboBox-Clear", rb);
        [LispFunction("nui-ComboBox-FindStringExact")] public object ComboBoxFindStringExact(ResultBuffer rb) => Api.Call("ComboBox-FindStringExact", rb);
        [LispFunction("nui-ComboBox-GetLBText")] public object ComboBoxGetLBText(ResultBuffer rb) => Api.Call("ComboBox-GetLBText", rb);
        [LispFunction("nui-ComboBox-GetEBText")] public object ComboBoxGetEBText(ResultBuffer rb) => Api.Call("ComboBox-GetEBText", rb);
        [LispFunction("nui-Control-SetList")] public object ControlSetList(ResultBuffer rb) => Api.Call("Control-SetList", rb);
        /// <summary>
        /// The image combo box has its own pair of selection calls, separate from the plain
        /// ComboBox ones.
        /// </summary>
        [LispFunction("nui-ImageComboBox-GetCurSel")] public object ImageComboBoxGetCurSel(ResultBuffer rb) => Api.Call("ImageComboBox-GetCurSel", rb);
        [LispFunction("nui-ImageComboBox-SetCurSel")] public object ImageComboBoxSetCurSel(ResultBuffer rb) => Api.Call("ImageComboBox-SetCurSel", rb);
        /// <summary>
        /// ListView functions appear in two groups in this class; their order has no effect on
        /// registration.
        /// </summary>
        [LispFunction("nui-ListView-Clear")] public object ListViewClear(ResultBuffer rb) => Api.Call("ListView-Clear", rb);
        [LispFunction("nui-ListView-GetCount")] public object ListViewGetCount(ResultBuffer rb) => Api.Call("ListView-GetCount", rb);
        [LispFunction("nui-ListView-GetSelCount")] public object ListViewGetSelCount(ResultBuffer rb) => Api.Call("ListView-GetSelCount", rb);
        [LispFunction("nui-ListView-GetSelectedNths")] public object ListViewGetSelectedNths(ResultBuffer rb) => Api.Call("ListView-GetSelectedNths", rb);
        [LispFunction("nui-ListView-GetSelectedItems")] public object ListViewGetSelectedItems(ResultBuffer rb) => Api.Call("ListView-GetSelectedItems", rb);
        [LispFunction("nui-ListView-SetCurSel")] public object ListViewSetCurSel(ResultBuffer rb) => Api.Call("ListView-SetCurSel", rb);
        [LispFunction("nui-ListView-DeleteItem")] public object ListViewDeleteItem(ResultBuffer rb) => Api.Call("ListView-DeleteItem", rb);
        [LispFunction("nui-ListView-GetItemImage")] public object ListViewGetItemImage(ResultBuffer rb) => Api.Call("ListView-GetItemImage", rb);
        [LispFunction("nui-ListView-SetItemImage")] public object ListViewSetItemImage(ResultBuffer rb) => Api.Call("ListView-SetItemImage", rb);
        [LispFunction("nui-ListView-FillList")] public object ListViewFillList(ResultBuffer rb) => Api.Call("ListView-FillList", rb);
        /// <summary>
        /// The C# method is named MessageBox, but it is an instance method of this class, so it
        /// does not clash with the Windows Forms MessageBox class.
        /// </summary>
        [LispFunction("nui-MessageBox")] public object MessageBox(ResultBuffer rb) => Api.Call("MessageBox", rb);
        /// <summary>
        /// Gml, WyborPliku and Aktualizacja are whole operations rather than calls on a single
        /// control, yet they are forwarded in the same way.
        /// </summary>
        [LispFunction("nui-Gml")] public object Gml(ResultBuffer rb) => Api.Call("Gml", rb);
        [LispFunction("nui-WyborPliku")] public object WyborPliku(ResultBuffer rb) => Api.Call("WyborPliku", rb);
        [LispFunction("nui-Aktualizacja")] public object Aktualizacja(ResultBuffer rb) => Api.Call("Aktualizacja", rb);
        /// <summary>
        /// Tree functions work on a tree control through the same ResultBuffer arguments.
        /// </summary>
        [LispFunction("nui-Tree-Clear")] public object TreeClear(ResultBuffer rb) => Api.Call("Tree-Clear", rb);
        [LispFunction("nui-Tree-AddParent")] public object TreeAddParent(ResultBuffer rb) => Api.Call("Tree-AddParent", rb);
        [LispFunction("nui-Tree-GetSelectedItem")] public object TreeGetSelectedItem(ResultBuffer rb) => Api.Call("Tree-GetSelectedItem", rb);
        [LispFunction("nui-Tree-GetItemLabel")] public object TreeGetItemLabel(ResultBuffer rb) => Api.Call("Tree-GetItemLabel", rb);
        /// <summary>
        /// Text and numeric sorting are separate entry points, so LISP chooses the comparison by
        /// which function it calls.
        /// </summary>
        [LispFunction("nui-ListView-SortTextItems")] public object ListViewSortTextItems(ResultBuffer rb) => Api.Call("ListView-SortTextItems", rb);
        [LispFunction("nui-ListView-SortNumericItems")] public object ListViewSortNumericItems(ResultBuffer rb) => Api.Call("ListView-SortNumericItems", rb);
        /// <summary>
        /// Per the Obrazy class, picture numbers used here are symbol codes that Obrazy.ZNumeru
        /// turns into images.
        /// </summary>
        [LispFunction("nui-Control-SetPicture")] public object ControlSetPicture(ResultBuffer rb) => Api.Call("Control-SetPicture", rb);
        [LispFunction("nui-ListView-AddItem")] public object ListViewAddItem(ResultBuffer rb) => Api.Call("ListView-AddItem", rb);
        [LispFunction("nui-ListView-GetCurSel")] public object ListViewGetCurSel(ResultBuffer rb) => Api.Call("ListView-GetCurSel", rb);
        [LispFunction("nui-ListView-GetRowItems")] public object ListViewGetRowItems(ResultBuffer rb) => Api.Call("ListView-GetRowItems", rb);
        [LispFunction("nui-ListView-GetColumnCount")] public object ListViewGetColumnCount(ResultBuffer rb) => Api.Call("ListView-GetColumnCount", rb);
        /// <summary>
        /// Each method is a single forwarding line, so argument checking and type conversion all
        /// happen inside Api.Call.
        /// </summary>
        [LispFunction("nui-ListView-AddColumns")] public object ListViewAddColumns(ResultBuffer rb) => Api.Call("ListView-AddColumns", rb);
    }
}
