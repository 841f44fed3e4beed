/*
 * Event data for view commands, in two families. ViewQueryCommandEventArgs carries a CommandID
 * plus a settable result and a cancel flag; ViewCommandEventArgs carries a CommandID plus a
 * Handled flag. Each family has Sizing, Arrange and Align subclasses. Their constructors match the
 * CommandID against StandardCommands entries with CommandID.Equals, which compares both GUID and
 * number, and store the matching enum value. A command outside a subclass's list makes its
 * constructor throw ArgumentException. The query and command subclasses repeat the same mappings.
 */
using System;
using System.ComponentModel.Design;

namespace SourceCode.Framework
{
	public class ViewQueryCommandEventArgs : EventArgs
	{
		private CommandID _commandID;
		private bool _cancelCommand;

		/// <summary>
		/// Not set by the constructor, so it holds its type's default until the setter assigns it.
		/// </summary>
		private QueryCommandResult _commandResult;

		public ViewQueryCommandEventArgs(CommandID commandID)
		{
			_commandID = commandID;
			// Starts false; only the setter changes it.
			_cancelCommand = false;
		}

		public CommandID CommandID
		{
			get{return _commandID;}
		}

		public QueryCommandResult CommandResult
		{
			get{return _commandResult;}
			set{_commandResult = value;}
		}

		public bool CancelCommand
		{
			get{return _cancelCommand;}
			set{_cancelCommand = value;}
		}
	}

	public class ViewCommandEventArgs : EventArgs
	{
		private bool _handled;
		private CommandID _commandID;

		public ViewCommandEventArgs(CommandID commandID)
		{
			_commandID = commandID;
			_handled = false;
		}

		public CommandID CommandID
		{
			get{return _commandID;}
		}

		public bool Handled
		{
			get{return _handled;}
			set{_handled = value;}
		}
	}

	public class SizingViewCommandEventArgs : ViewCommandEventArgs
	{
		private Sizing _sizing;

		public SizingViewCommandEventArgs(CommandID commandID)
			: base( commandID )
		{
			// The base constructor has already stored the CommandID. A null commandID passes the
			// base constructor but fails here with NullReferenceException. Example:
			// StandardCommands.SizeToGrid fails the first three tests and matches the fourth,
			// giving Sizing.Grid.
			if (commandID.Equals(StandardCommands.SizeToControl))
			{
				_sizing = Sizing.Both;
			}
			else if (commandID.Equals(StandardCommands.SizeToControlHeight))
			{
				_sizing = Sizing.Height;
			}
			else if (commandID.Equals(StandardCommands.SizeToControlWidth))
			{
				_sizing = Sizing.Width;
			}
			else if (commandID.Equals(StandardCommands.SizeToGrid))
			{
				_sizing = Sizing.Grid;
			}
			else if(commandID.Equals(StandardCommands.SizeToFit))
			{
				_sizing = Sizing.Fit;
			}
			else
			{
				// Any other command, for example StandardCommands.AlignLeft, ends here; the
				// exception carries no message or parameter name.
				throw new ArgumentException();
			}
		}

		public Sizing Sizing
		{
			get{return _sizing;}
		}
	}

	public class ArrangeViewCommandEventArgs : ViewCommandEventArgs
	{
		private Arrange _arrange;

		public ArrangeViewCommandEventArgs(CommandID commandID)
			: base( commandID )
		{
			// Only ArrangeBottom, ArrangeIcons and ArrangeRight map to Arrange values; any other
			// CommandID reaches the throw below.
			if (commandID.Equals(StandardCommands.ArrangeBottom))
			{
				_arrange = Arrange.Bottom;
			}
			else if (commandID.Equals(StandardCommands.ArrangeIcons))
			{
				_arrange = Arrange.Icons;
			}
			else if(commandID.Equals(StandardCommands.ArrangeRight))
			{
				_arrange = Arrange.Right;
			}
			else
			{
				throw new ArgumentException();
			}
		}

		public Arrange Arrange
		{
			get{return _arrange;}
		}
	}

	public class AlignViewCommandEventArgs : ViewCommandEventArgs
	{
		private Alignment _alignment;

		public AlignViewCommandEventArgs(CommandID commandID)
			: base( commandID )
		{
			// Example: StandardCommands.AlignTop fails the first three tests and sets
			// Alignment.Top at the fourth.
			if (commandID.Equals(StandardCommands.AlignHorizontalCenters))
			{
				_alignment = Alignment.HorizontalCenters;
			}
			else if (commandID.Equals(StandardCommands.AlignLeft))
			{
				_alignment = Alignment.Left;
			}
			else if (commandID.Equals(StandardCommands.AlignBottom))
			{
				_alignment = Alignment.Bottom;
			}
			else if (commandID.Equals(StandardCommands.AlignTop))
			{
				_alignment = Alignment.Top;
			}
			else if (commandID.Equals(StandardCommands.AlignRight))
			{
				_alignment = Alignment.Right;
			}
			else if (commandID.Equals(StandardCommands.AlignToGrid))
			{
				_alignment = Alignment.ToGrid;
			}
			else if (commandID.Equals(StandardCommands.AlignVerticalCenters))
			{
				_alignment = Alignment.VerticalCenters;
			}
			else
			{
				throw new ArgumentException();
			}
		}

		public Alignment Alignment
		{
			get{return _alignment;}
		}
	}

	/// <summary>
	/// Same mapping as SizingViewCommandEventArgs. A change to either list needs the same change in
	/// the other, or one constructor will throw for a command the other accepts.
	/// </summary>
	public class SizingViewQueryCommandEventArgs : ViewQueryCommandEventArgs
	{
		private Sizing _sizing;

		public SizingViewQueryCommandEventArgs(CommandID commandID) : base(commandID)
		{
			if (commandID.Equals(StandardCommands.SizeToControl))
			{
				_sizing = Sizing.Both;
			}
			else if (commandID.Equals(StandardCommands.SizeToControlHeight))
			{
				_sizing = Sizing.Height;
			}
			else if (commandID.Equals(StandardCommands.SizeToControlWidth))
			{
				_sizing = Sizing.Width;
			}
			else if (commandID.Equals(StandardCommands.SizeToGrid))
			{
				_sizing = Sizing.Grid;
			}
			else if(commandID.Equals(StandardCommands.SizeToFit))
			{
				_sizing = Sizing.Fit;
			}
			else
			{
				throw new ArgumentException();
			}
		}

		public Sizing Sizing
		{
			get{return _sizing;}
		}
	}

	/// <summary>
	/// Mirrors ArrangeViewCommandEventArgs, with the same three commands and the same
	/// ArgumentException for any other.
	/// </summary>
	public class ArrangeViewQueryCommandEventArgs : ViewQueryCommandEventArgs
	{
		private Arrange _arrange;

		public ArrangeViewQueryCommandEventArgs(CommandID commandID) : base(commandID)
		{
			if (commandID.Equals(StandardCommands.ArrangeBottom))
			{
				_arrange = Arrange.Bottom;
			}
			else if (commandID.Equals(StandardCommands.ArrangeIcons))
			{
				_arrange = Arrange.Icons;
			}
			else if(commandID.Equals(StandardCommands.ArrangeRight))
			{
				_arrange = Arrange.Right;
			}
			else
			{
				throw new ArgumentException();
			}
		}

		public Arrange Arrange
		{
			get{return _arrange;}
		}
	}

	/// <summary>
	/// Mirrors AlignViewCommandEventArgs, so these seven tests must be kept in step with it.
	/// </summary>
	public class AlignViewQueryCommandEventArgs : ViewQueryCommandEventArgs
	{
		private Alignment _alignment;

		public AlignViewQueryCommandEventArgs(CommandID commandID) : base(commandID)
		{
			if (commandID.Equals(StandardCommands.AlignHorizontalCenters))
			{
				_alignment = Alignment.HorizontalCenters;
			}
			else if (commandID.Equals(StandardCommands.AlignLeft))
			{
				_alignment = Alignment.Left;
			}
			else if (commandID.Equals(StandardCommands.AlignBottom))
			{
				_alignment = Alignment.Bottom;
			}
			else if (commandID.Equals(StandardCommands.AlignTop))
			{
				_alignment = Alignment.Top;
			}
			else if (commandID.Equals(StandardCommands.AlignRight))
			{
				_alignment = Alignment.Right;
			}
			else if (commandID.Equals(StandardCommands.AlignToGrid))
			{
				_alignment = Alignment.ToGrid;
			}
			else if (commandID.Equals(StandardCommands.AlignVerticalCenters))
			{
				_alignment = Alignment.VerticalCenters;
			}
			else
			{
				// Thrown after the base constructor has stored the CommandID, but the partly built
				// object never reaches the caller.
				throw new ArgumentException();
			}
		}

		public Alignment Alignment
		{
			get{return _alignment;}
		}
	}
}
