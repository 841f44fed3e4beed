using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.Win32;

namespace SourceCode.Framework.Design
{
	/// <summary>Manages all undo units.</summary>
	public class UndoManager : IOleUndoManager, IDisposable
	{
		private const int E_POINTER    = unchecked((int)0x80004003);
		private const int S_FALSE      = unchecked((int)0x00000001);
		private const int E_INVALIDARG = unchecked((int)0x80070057);
		private const int S_OK         = unchecked((int)0x00000000);
		private const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
		private const int E_FAIL       = unchecked((int)0x80004005);
		private const int E_ABORT      = unchecked((int)0x80004004);

		private List<IOleUndoUnit> _redoUnits;
		private List<IOleUndoUnit> _undoUnits;

		private IOleParentUndoUnit _openParentUndoUnit;
		private bool _enabled;
		private OleUndoManagerState _currentState;


		/// <summary>Initializes a new instance of the <see cref="SourceCode.Framework.Design.UndoManager "/> class.</summary>
		public UndoManager()
		{
			_enabled = true;
			_currentState = OleUndoManagerState.BaseState;
			_redoUnits = new List<IOleUndoUnit>();
			_undoUnits = new List<IOleUndoUnit>();
		}

		/// <summary>Specifies whatever or not is undo enabled in this UndoManager.</summary>
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// <summary>Specifies whatever or not undo could perfomed.</summary>
		protected bool CanUndo
		{
			get { return (_undoUnits.Count > 0); }
		}

		/// <summary>Specifies whatever or not redo could perfomed.</summary>
		protected bool CanRedo
		{
			get { return (_redoUnits.Count > 0); }
		}

		/// <summary>Performs the Undo operation.</summary>
		public void Undo()
		{
			if (CanUndo)
				((IOleUndoManager)this).UndoTo(null);
		}

		/// <summary>Performs the Redo operation.</summary>
		public virtual void Redo()
		{
			if (CanRedo)
				((IOleUndoManager)this).RedoTo(null);
		}

		#region IOleUndoManager Members

		int IOleUndoManager.Open(IOleParentUndoUnit parentUndo)
		{
			if (!_enabled)
				return 0;

			if (parentUndo == null)
				return 0;

			// Only the outermost parent is held here. Nested Open calls are passed to it, so it
			// has to keep its own stack of inner groups.
			if (_openParentUndoUnit == null)
			{
				// Save the undo unit and return S_OK;
				_openParentUndoUnit = parentUndo;
				return 0;
			}

			// Forward this call to the child on the stack.
			return _openParentUndoUnit.Open(parentUndo);
		}

		int IOleUndoManager.Close(IOleParentUndoUnit parentUndo, int fCommit)
		{
			if (!_enabled)
				return 0;

			if (_openParentUndoUnit == null) // The stack if empty;
				return S_FALSE;

			// Forward this call to the child or to this object depending
			// on the number of open parents.
			int hr = _openParentUndoUnit.Close(parentUndo, fCommit);
			// An S_OK from the open parent means an inner group was closed. S_FALSE means the
			// outermost parent itself is being closed.
			if (hr == 0)
				return 0;
			else if (hr == 1) // Close this parent and add it in the IOleUndoManager.
			{
				// The outermost unit may only be closed with the same instance that was opened,
				// compared by reference.
				if (_openParentUndoUnit != parentUndo)
					return E_INVALIDARG;

				// Only fCommit equal to 1 commits; any other nonzero value still throws away the
				// group.
				if (fCommit == 1) // Add it in the list of undo units.
					AddToList((IOleUndoUnit)parentUndo);

				// We have removed all atoms from the list of open
				// parent units. So reset this unit.
				_openParentUndoUnit = null;

				// Now we are ready to receive top-level undo units.
				return 0;
			}
			return hr;
		}

		/// <summary>Specifies the current state of undo manager.</summary>
		protected OleUndoManagerState CurrentState { get { return _currentState; } }

		private void AddToList(IOleUndoUnit undoUnit)
		{
			switch (_currentState)
			{
				// A new user change made outside undo or redo clears the redo history. The redo
				// units are disposed before they are dropped.
				case OleUndoManagerState.BaseState:
					foreach (var item in _redoUnits)
					{
						if (item is IDisposable)
							((IDisposable)item).Dispose();
					}
					_redoUnits.Clear();
					_undoUnits.Add(undoUnit);
					break;
				case OleUndoManagerState.UndoState:
					_redoUnits.Add(undoUnit);
					OnUnitAdded(undoUnit);
					break;
				case OleUndoManagerState.RedoState:
					_undoUnits.Add(undoUnit);
					OnUnitAdded(undoUnit);
					break;
				default:
					break;
			}
		}

		/// <summary>Specifies the handler when the new undo unit added.</summary>
		protected virtual void OnUnitAdded(IOleUndoUnit undoUnit) { }

		int IOleUndoManager.Add(IOleUndoUnit undoUnit)
		{
			if (!_enabled)
				return 0;

			if (_openParentUndoUnit == null)
			{
				// OnNextAdd is called on the unit that was on top before the new one arrives: the
				// newest redo unit during an undo, otherwise the newest undo unit. This happens
				// even during a redo.
				if (_currentState == OleUndoManagerState.UndoState) 
				{
					if (_redoUnits.Count > 0)
						_redoUnits[_redoUnits.Count - 1].OnNextAdd();
				}
				else
				{
					if (_undoUnits.Count > 0)
						_undoUnits[_undoUnits.Count - 1].OnNextAdd();
				}
				AddToList(undoUnit);
				return 0;
			}

			// While a group is open, new units go into that parent instead of onto the undo or
			// redo list.
			return _openParentUndoUnit.Add(undoUnit);
		}

		int IOleUndoManager.GetOpenParentState(out uint pdwState)
		{
			pdwState = 0;
			if (!_enabled)
			{
				// A disabled manager reports itself as blocked instead of as having no open
				// parent.
				pdwState = (uint) tagUASFLAGS.UAS_BLOCKED;
				return 0;
			}

			if (_openParentUndoUnit == null)
				return S_FALSE;

			// Forward this call to the child on the stack.
			_openParentUndoUnit.GetParentState(out pdwState);

			return 0;
		}

		int IOleUndoManager.DiscardFrom(IOleUndoUnit undoUnit)
		{
			if (!_enabled)
				return 0;

			// Passing null drops any open parent group without closing or committing it, then
			// targets the oldest unit in the undo list.
			if (undoUnit == null && _openParentUndoUnit != null)
				_openParentUndoUnit = null;

			// Search through the undo stack,
			IOleUndoUnit findedUndoUnit = null;
			if (undoUnit != null)
				findedUndoUnit = _undoUnits.Find(new FindUnitStruct(undoUnit).FindOLEUnit);
			else
			if (_undoUnits.Count>0)
				findedUndoUnit = _undoUnits[0];

			if (findedUndoUnit != null)
			{
				int start = _undoUnits.IndexOf(findedUndoUnit);
				// Deletes from index start down to 0, so the found unit and all older units are
				// disposed and removed.
				for (int y = start; y >= 0; y--)
				{
					if (_undoUnits[y] is IDisposable)
						((IDisposable)_undoUnits[y]).Dispose();
					_undoUnits.RemoveAt(y);
				}
				return 0;
			}

			// Search through the redo stack,
			if (undoUnit != null)
				findedUndoUnit = _redoUnits.Find(new FindUnitStruct(undoUnit).FindOLEUnit);
			else
			if (_redoUnits.Count > 0)
				findedUndoUnit = _redoUnits[0];
			
			if (findedUndoUnit != null)
			{
				int start = _redoUnits.IndexOf(findedUndoUnit);
				// Uses the same bounds as the undo list: indexes from start down to 0 are
				// disposed and removed.
				for (int y = start; y >= 0; y--)
				{
					if (_redoUnits[y] is IDisposable)
                        ((IDisposable)_redoUnits[y]).Dispose();
					_redoUnits.RemoveAt(y);
				}
				return 0;
			}

			// The unit was not found.
			return S_FALSE;
		}

		int IOleUndoManager.UndoTo(IOleUndoUnit undoUnit)
		{
			if (!_enabled)
				return 0;

			// use a temporary list so that we can remove items from _undoUnits
			List<IOleUndoUnit> tempList = new List<IOleUndoUnit>();
			try
			{
				// While a unit's Do runs, the units it adds through Add go to the redo list,
				// because AddToList checks this state. The finally block always puts the state
				// back to BaseState.
				_currentState = OleUndoManagerState.UndoState;
				if (undoUnit == null)
				{
					if (_undoUnits.Count > 0)
					{
						_undoUnits[_undoUnits.Count - 1].Do(this);
						tempList.Add(_undoUnits[_undoUnits.Count - 1]);
						_undoUnits.RemoveAt(_undoUnits.Count - 1);
					}
				}
				else
				{
					// Now that we have the top place, remove all units from this to end.
					IOleUndoUnit findedUndoUnit = _undoUnits.Find(new FindUnitStruct(undoUnit).FindOLEUnit);
					if (findedUndoUnit != null)
					{
						int start = _undoUnits.IndexOf(findedUndoUnit);
						// Units are undone from the newest down to the found one, so changes are
						// reversed in the opposite order to how they were recorded. tempList is
						// filled at the front so it keeps the original order for the restore in
						// the catch block.
						for (int y = _undoUnits.Count - 1; y >= start; y--) 
						{
							// Undo the change for this undo unit.
							_undoUnits[y].Do(this);
							tempList.Insert(0, _undoUnits[y]);
							_undoUnits.RemoveAt(y);
						}
					}
				}
				return 0;
			}
			catch
			{
				// Somthing get wrong so add the units back to the undoUnits
				_undoUnits.AddRange(tempList);

				return E_FAIL;
			}
			finally
			{
				// Remove the elements from the local stack.
				tempList.Clear();
				_currentState = OleUndoManagerState.BaseState;
			}
		}

		int IOleUndoManager.RedoTo(IOleUndoUnit undoUnit)
		{
			if (!_enabled)
				return 0;

			// use a temporary list so that we can remove items from _redoUnits
			List<IOleUndoUnit> tempList = new List<IOleUndoUnit>();
			try
			{
				// In RedoState, the units added by Do go back onto the undo list, and the redo
				// list is not cleared.
				_currentState = OleUndoManagerState.RedoState;
				if (undoUnit == null)
				{
					if (_redoUnits.Count > 0)
					{
						_redoUnits[_redoUnits.Count - 1].Do(this);
						tempList.Add(_redoUnits[_redoUnits.Count - 1]);
						_redoUnits.RemoveAt(_redoUnits.Count-1);
					}
				}
				else
				{
					// Now that we have the top place, remove all units from this to end.
					IOleUndoUnit findedUndoUnit = _redoUnits.Find(new FindUnitStruct(undoUnit).FindOLEUnit);
					if (findedUndoUnit != null)
					{
						int start = _redoUnits.IndexOf(findedUndoUnit);
						for (int y = _redoUnits.Count - 1; y >= start; y--)
						{
							// Redo the change for this undo unit.
							_redoUnits[y].Do(this);
							tempList.Insert(0, _redoUnits[y]);
							_redoUnits.RemoveAt(y);
						}
					}
				}
				return 0;
			}
			catch
			{
				// Somthing get wrong so add the units back to the redoUnits
				_redoUnits.AddRange(tempList);
				
				return E_FAIL;
			}
			finally
			{
				// Remove the elements from the local stack.
				tempList.Clear();
				_currentState = OleUndoManagerState.BaseState;
			}
		}

		int IOleUndoManager.EnumUndoable(out IEnumOleUndoUnits ppEnum)
		{
			// The enumerator reads the live list, so a change to the undo list while it is being
			// enumerated makes MoveNext throw.
			ppEnum = new EnumOleUndoUnits(_undoUnits);
			return 0;
		}

		int IOleUndoManager.EnumRedoable(out IEnumOleUndoUnits ppEnum)
		{
			ppEnum = null;
			try
			{
				ppEnum = new EnumOleUndoUnits(_redoUnits);
			}
			catch 
			{
				return E_FAIL;
			}
			return 0;
		}

		int IOleUndoManager.GetLastUndoDescription(out string pBstr)
		{
			pBstr = null;
			if (!_enabled)
				return 0;

			// Get the last undo.
			if (_undoUnits.Count > 0)
				_undoUnits[_undoUnits.Count - 1].GetDescription(out pBstr);
			return 0;
		}

		int IOleUndoManager.GetLastRedoDescription(out string pBstr)
		{
			pBstr = null;
			if (!_enabled)
				return 0;

			// Get the last redo.
			if (_redoUnits.Count > 0)
				_redoUnits[_redoUnits.Count - 1].GetDescription(out pBstr);
			return 0;
		}

		int IOleUndoManager.Enable(int fEnable)
		{
			// Only the value 1 turns undo on; any other nonzero value turns it off.
			_enabled = fEnable == 1 ? true : false;
			return 0;
		}

		#endregion

		#region IDisposable Members

		/// <summary>Releases all resources used by this <see cref="SourceCode.Framework.Design.UndoManager" />.</summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;

			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>Releases all resources used by this <see cref="SourceCode.Framework.Design.UndoManager" />.</summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_redoUnits != null)
				{
					foreach (var item in _redoUnits)
					{
						if (item is IDisposable)
							((IDisposable)item).Dispose();
					}
					_redoUnits.Clear();
				}
				
				// This checks _redoUnits, but the loop below walks _undoUnits.
				if (_redoUnits != null)
				{
					foreach (var item in _undoUnits)
					{
						if (item is IDisposable)
							((IDisposable)item).Dispose();
					}
					_undoUnits.Clear();
				}
			}
			// Runs even when disposing is false, so both lists become null and any later member
			// that touches them will throw.
			_openParentUndoUnit = null;
			_undoUnits = null;
			_redoUnits = null;
		}

		private bool _isDisposed;

		/// <summary>Gets a value indicating whether this instance is disposed.</summary>
		/// <value>
		/// 	<see langword="true" /> if this instance is disposed; otherwise, <see langword="false" />.
		/// </value>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion IDisposable Members

		#region Embed classes

		class EnumOleUndoUnits : IEnumOleUndoUnits, IDisposable
		{
			#region Fieds

			private IEnumerable<IOleUndoUnit> _enumerable;
			private IEnumerator<IOleUndoUnit> _enumerator;

			#endregion Fields

			#region Constructors

			/// <summary>Initializes a new instance of the <see cref="EnumOleUndoUnits"/> class.</summary>
			/// <param name="enumerable">The enumerable.</param>
			public EnumOleUndoUnits(IEnumerable<IOleUndoUnit> enumerable)
			{
				_enumerator = enumerable.GetEnumerator();
				_enumerable = enumerable;
			}
			
			#endregion Constructors

			#region IEnumOleUndoUnits Members

			/// <summary>Fetches the next element in the enumeration.</summary>
			/// <param name="numDesired">Specifies the number of elements desired. It must be nonzero if <paramref name="unit"/> is non null.</param>
			/// <param name="unit">An array of <see cref="IOleUndoUnit"/> instances. Can be null.</param>
			/// <param name="numReceived">Specifies the number of atoms returned in the <paramref name="unit"/>.</param>
			/// <returns>Returns S_OK if the enumeration is successful.Otherwise E_FAIL.</returns>
			public int Next(uint numDesired, IOleUndoUnit[] unit, out uint numReceived)
			{
				int j = 0;
				for (int i = 0; i < numDesired; i++)
				{
					// unit has to hold at least numDesired slots. An exhausted enumeration returns
					// E_FAIL rather than S_FALSE, with numReceived set to 0.
					if (!_enumerator.MoveNext())
						break;

					j++;
					unit[i] = (IOleUndoUnit)_enumerator.Current;
				}

				numReceived = (uint)j;
				if (numReceived > 0)
					return S_OK;

				return E_FAIL;
			}

			/// <summary>Skips a specified number of elements in the enumeration.</summary>
			/// <param name="numToSkip">Specifies the number of array elements to skip.</param>
			/// <returns>Returns S_OK if the enumeration is successful.Otherwise E_FAIL.</returns>
			public int Skip(uint numToSkip)
			{
				for (int i = 0; i < numToSkip; i++)
				{
					if (!_enumerator.MoveNext())
						return E_FAIL;
				}
				return S_OK;
			}

			/// <summary>Resets the enumeration sequence to the beginning.</summary>
			/// <returns>Returns S_OK.</returns>
			public int Reset()
			{
				_enumerator.Reset();
				return S_OK;
			}

			/// <summary>Creates a new enumerator that contains the same enumeration state as the current one.</summary>
			/// <param name="enumerator">The newly created enumerator.</param>
			/// <returns>Returns S_OK.</returns>
			public int Clone(out IEnumOleUndoUnits enumerator)
			{
				// The clone is a snapshot of the source list and starts at the beginning, not at
				// the current position of this enumerator.
				List<IOleUndoUnit> list = new List<IOleUndoUnit>(_enumerable);
				enumerator = new EnumOleUndoUnits(list);
				return S_OK;
			}

			#endregion IEnumOleUndoUnits Members

			#region IDisposable Members

			/// <summary>Releases all resources used by this <see cref="EnumOleUndoUnits" />.</summary>
			public void Dispose()
			{
				if (_isDisposed)
					return;

				Dispose(true);
				GC.SuppressFinalize(this);
				_isDisposed = true;
			}

			/// <summary>Releases all resources used by this <see cref="EnumOleUndoUnits" />. and optionally
			/// releases the managed resources.</summary>
			/// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources;
			/// <see langword="false" /> to release only unmanaged resources.</param>
			protected virtual void Dispose(bool disposing)
			{
				if (disposing && _enumerator != null)
				{
					_enumerator.Dispose();
				}
				_enumerable = null;
				_enumerator = null;
			}

			private bool _isDisposed;

			/// <summary>Gets a value indicating whether this instance is disposed.</summary>
			/// <value>
			/// 	<see langword="true" /> if this instance is disposed; otherwise, <see langword="false" />.
			/// </value>
			public bool IsDisposed
			{
				get { return _isDisposed; }
			}

			#endregion IDisposable Members
		}

		#endregion Embed classes

		#region Help structs
		
		private struct FindUnitStruct
		{
			private IOleUndoUnit _unit;

			public FindUnitStruct(IOleUndoUnit unit)
			{
				_unit = unit;
			}
			
			public bool FindOLEUnit(IOleUndoUnit unit)
			{
				// Compares by reference, so only the exact instance is found.
				if (unit == this._unit)
					return true;
				return false;
			}
		}

		#endregion Help structs

		#region Help enums

		/// <summary>Uses to specify one state of OleUndoManager like Undo/Redo and so on.</summary>
		protected enum OleUndoManagerState
		{
			/// <summary>Undefined state.</summary>
			BaseState,
			/// <summary>Undo pending.</summary>
			UndoState,
			/// <summary>Redo pending.</summary>
			RedoState
		}
		
		internal enum tagUASFLAGS
		{
			UAS_NORMAL = 0,
			UAS_BLOCKED = 1,
			UAS_NOPARENTENABLE = 2,
			UAS_MASK = 3,
		}

		#endregion Help enums
	}
}
