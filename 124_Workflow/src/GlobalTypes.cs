/*
 * Declares a combinable rights flag set and a one-argument timer callback.
 */
using System;

[Flags]
public enum ProcRights : int
{
	None = 0,
	Admin = 1,
	Start = 2,
	View = 4,
}

public delegate void SyncTimerFunc(object state);
