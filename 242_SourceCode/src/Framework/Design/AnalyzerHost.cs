/*
 * Gives save scope flags, where SaveAll is Save | SaveChildren (1 | 2 = 3), and managed views of
 * the OLE undo interfaces: a manager, an enumerator, parent units and plain units. The manager
 * opens parent units, adds units into whatever is open and walks its undo and redo stacks through
 * enumerators. A parent unit is itself a unit that gathers children between Open and Close. Every
 * method keeps its raw HRESULT as the int result.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SourceCode.Framework.Design
{
    /// <summary>
    /// Options to save an item
    /// </summary>
    [Flags]
    public enum SaveOptions
    {
        /// <summary>
        /// Save the item
        /// </summary>
        Save = 0x0001,
        /// <summary>
        /// Save any children of the item.
        /// </summary>
        SaveChildren = 0x0002,
        /// <summary>
        /// Save the item and any children
        /// </summary>
        SaveAll = 0x0003
    }

    /// <summary>
    /// The Guid must equal the native interface's ID, because casting a COM object to this type
    /// queries for it; with IUnknown layout each method maps to a vtable slot in declaration order,
    /// so members here must not be reordered.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.GuidAttribute("D001F200-EF97-11CE-9BC9-00AA00608E01")]
    public interface IOleUndoManager
    {
        /// <summary>
        /// Opens pPUU as the current parent; units given to Add afterwards go into it until the
        /// matching Close.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Open([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleParentUndoUnit pPUU);
        /// <summary>
        /// Pass the same parent that Open received; fCommit is a COM BOOL, so any nonzero value
        /// commits and zero aborts.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Close([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleParentUndoUnit pPUU, [In] int fCommit);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Add([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoUnit pUU);
        /// <summary>
        /// pdwState comes back as a 4-byte unsigned state of the open parent unit.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetOpenParentState([MarshalAs(UnmanagedType.U4)] out uint pdwState);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int DiscardFrom([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoUnit pUU);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int UndoTo([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoUnit pUU);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int RedoTo([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoUnit pUU);
        /// <summary>
        /// The out enumerator walks the undo stack; see IEnumOleUndoUnits for reading it in
        /// batches.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int EnumUndoable([MarshalAs(UnmanagedType.Interface)] out IEnumOleUndoUnits ppEnum);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int EnumRedoable([MarshalAs(UnmanagedType.Interface)] out IEnumOleUndoUnits ppEnum);
        /// <summary>
        /// The BSTR is marshalled into a managed string in pBstr; read it only when the returned
        /// HRESULT is a success.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetLastUndoDescription([MarshalAs(UnmanagedType.BStr)] out string pBstr);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetLastRedoDescription([MarshalAs(UnmanagedType.BStr)] out string pBstr);
        /// <summary>
        /// fEnable is an int used as a COM BOOL: nonzero enables, zero disables.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Enable([In] int fEnable);
    }
    /// <summary>
    /// A COM enumerator over undo units; Clone gives a separate enumerator at the same position.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("B3E7C340-EF97-11CE-9BC9-00AA00608E01")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumOleUndoUnits
    {
        /// <summary>
        /// SizeParamIndex = 0 ties the marshalled length of rgelt to celt, so allocate at least
        /// celt slots; pceltFetched tells how many were filled, e.g. asking for 5 near the end may
        /// fetch 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Next([InAttribute(), MarshalAs(UnmanagedType.U4)] UInt32 celt, [OutAttribute(), MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0, ArraySubType = UnmanagedType.Interface)] IOleUndoUnit[] rgelt, [MarshalAs(UnmanagedType.U4)] out UInt32 pceltFetched);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Skip([InAttribute(), MarshalAs(UnmanagedType.U4)] UInt32 celt);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Reset();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Clone([MarshalAs(UnmanagedType.Interface)] out IEnumOleUndoUnits ppEnum);
    }
    /// <summary>
    /// The first four methods repeat IOleUndoUnit's in the same order, since the parent unit
    /// extends that interface and its slots come first; the rest let it nest parents and children.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("A1FAF330-EF97-11CE-9BC9-00AA00608E01")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleParentUndoUnit
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Do([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoManager pUndoManager);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetDescription([MarshalAs(UnmanagedType.BStr)] out string pBstr);
        /// <summary>
        /// pClsid and plID together identify the kind of unit.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetUnitType(out Guid pClsid, out int plID);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int OnNextAdd();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Open([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleParentUndoUnit pPUU);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Close([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleParentUndoUnit pPUU, [In] int fCommit);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Add([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoUnit pUU);
        /// <summary>
        /// Whether pUU is held within this parent is told only by the returned HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int FindUnit([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoUnit pUU);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetParentState([MarshalAs(UnmanagedType.U4)] out uint pdwState);
    }
    /// <summary>
    /// Like the interfaces above, these methods use PreserveSig, so each returns the raw HRESULT
    /// and callers must check the returned int themselves.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.GuidAttribute("894AD3B0-EF97-11CE-9BC9-00AA00608E01")]
    public interface IOleUndoUnit
    {
        /// <summary>
        /// Do carries out the unit's undo or redo action under the given manager.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Do([InAttribute(), MarshalAs(UnmanagedType.Interface)] IOleUndoManager pUndoManager);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetDescription([MarshalAs(UnmanagedType.BStr)] out string pBstr);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetUnitType(out Guid pClsid, out int plID);
        /// <summary>
        /// Notifies this unit that another unit was added after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int OnNextAdd();
    }
}
