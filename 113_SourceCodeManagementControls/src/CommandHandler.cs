namespace SourceCode.Management.Controls
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Design;
  using System.Windows.Forms;
  using SourceCode.Management.Controls.Framework;

  /// <summary>
  /// Provides data for command events.
  /// </summary>
  public class CommandEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the command to be queried.
    /// </summary>
    public MenuCommand MenuCommand { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the current command is handled.
    /// </summary>
    public bool Handled { get; set; }

    /// <summary>
    /// Initializes a new instance of the CommandEventArgs class.
    /// </summary>
    public CommandEventArgs(MenuCommand menuCommand)
    {
      // Handled starts false, so a command counts as unhandled until a handler sets it.
      this.MenuCommand = menuCommand;
      this.Handled = false;
    }
  }

  /// <summary>
  /// Defines an abstract handler with standard features for commands.
  /// </summary>
  public abstract class CommandHandlerBase : ICommandHandler
  {

    /// <summary>
    /// Built on first use of DefinedCommands and then cached for the life of the handler.
    /// </summary>
    IEnumerable<DefineCommand> _definedCommands;

    private ITreeViewEventsProvider _eventsProvider;

    /// <summary>
    /// Gets the collection of defined commands for this handler.
    /// </summary>        
    public IEnumerable<DefineCommand> DefinedCommands
    {
      get
      {
        if (_definedCommands == null)
        {
          _definedCommands = CreateDefinedCommands();
        }

        return _definedCommands;
      }
    }

    /// <summary>
    /// Provides a service for the handler to implement.
    /// </summary>
    public IServiceProvider ServiceProvider { get; private set; }

    #region abstract members

    /// <summary>
    /// Creates the collection of defined commands for this handler.
    /// </summary>
    /// <returns>A collection of defined commands for this handler.</returns>
    protected abstract IEnumerable<DefineCommand> CreateDefinedCommands();

    /// <summary>
    /// Query the required command.
    /// </summary>
    protected abstract void OnQueryCommand(object sender, CommandEventArgs e);

    /// <summary>
    /// Execute the required command.
    /// </summary>
    protected abstract void OnExecuteCommand(object sender, CommandEventArgs e);

    #endregion

    #region Public methods

    /// <summary>
    /// Raised in response to a menu's QueryStatus event;
    /// that is, just before a menu item is displayed-to perform any maintenance duties
    /// such as checking and unchecking menu items and updating the status of menu options.
    /// </summary>
    public void QueryCommand(object sender, CommandEventArgs e)
    {
      this.OnQueryCommand(sender, e);
    }

    /// <summary>
    /// Raised in response to a menu's Click event, which takes place just before a menu command executes.
    /// </summary>
    public void ExecuteCommand(object sender, CommandEventArgs e)
    {
      this.OnExecuteCommand(sender, e);
    }

    /// <summary>
    /// Initializes the service provider of a handler.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    public void Initialize(IServiceProvider serviceProvider)
    {
      // Re-initializing first detaches from the previous provider, so events are never handled
      // twice.
      if (this._eventsProvider != null)
      {
        this.UnbindEvents();
        this._eventsProvider = null;
      }

      this.ServiceProvider = serviceProvider;

      // A null provider leaves the handler with no events bound, but OnInitialize still runs.
      if (serviceProvider != null)
      {
        this._eventsProvider = serviceProvider.GetService<ITreeViewEventsProvider>();

        if (this._eventsProvider != null)
        {
          this.BindEvents();
        }
      }

      // Runs after the events are bound, so overrides can rely on ServiceProvider being set.
      this.OnInitialize();
    }

    /// <summary>
    /// Called when command handler is added and has been initialized.
    /// Overide this method to add custom initialization code.
    /// </summary>
    protected virtual void OnInitialize()
    {
    }
    #endregion
    // The binding rules consist of a set of predicates that are a composite key of:
    // event matching, extra predicates based upon provided event args, 
    // and if there are defined commands that are available to queue a matched event to.
    private Dictionary<CommandEventBinding, List<Func<CommandID, EventArgs, bool>>> _bindings = new Dictionary<CommandEventBinding, List<Func<CommandID, EventArgs, bool>>>();

    /// <summary>
    /// Binds a UI event to a command handler.
    /// </summary>
    /// <typeparam name="TEventArgs">The type of EventArgs this binding binds to.</typeparam>
    /// <param name="binding">The resulting result of the binding when the event is invoked.</param>
    /// <param name="predicate">The predicate used to determine if the event should check to process.</param>
    /// <returns>Itself to allow for Fluent style interface.</returns>
    /// <remarks>The idea being that the predicate is to 
    /// determine if the resulting logic should respond to the method being invoked.</remarks>
    public ICommandHandler BindToEvent<TEventArgs>(CommandEventBinding binding, Func<CommandID, TEventArgs, bool> predicate) where TEventArgs : EventArgs
    {
      List<Func<CommandID, EventArgs, bool>> predicates;
      // Several predicates can pile up under one binding. A command matches when any one of them
      // accepts it.
      if (!_bindings.TryGetValue(binding, out predicates))
      {
        _bindings.Add(binding, predicates = new List<Func<CommandID, EventArgs, bool>>());
      }

      if (predicate == null)
      {
        // A null entry stands for "match every defined command".
        predicates.Add(null);
      }
      else
      {
        // Event args of another type reach the predicate as null because of the "as" cast.
        predicates.Add((c, e) => predicate(c, e as TEventArgs));
      }
      return this;
    }

    private void BindEvents()
    {
      this._eventsProvider.KeyDown += this._eventsProvider_KeyDown;
      this._eventsProvider.KeyPress += this._eventsProvider_KeyPress;
      this._eventsProvider.KeyUp += this._eventsProvider_KeyUp;
      this._eventsProvider.MouseClick += this._eventsProvider_MouseClick;
      this._eventsProvider.MouseDoubleClick += this._eventsProvider_MouseDoubleClick;
      this._eventsProvider.NodeMouseClick += this._eventsProvider_NodeMouseClick;
      this._eventsProvider.NodeMouseDoubleClick += this._eventsProvider_NodeMouseDoubleClick;     
      
    }

    private void UnbindEvents()
    {
      this._eventsProvider.KeyDown -= this._eventsProvider_KeyDown;
      this._eventsProvider.KeyPress -= this._eventsProvider_KeyPress;
      this._eventsProvider.KeyUp -= this._eventsProvider_KeyUp;
      this._eventsProvider.MouseClick -= this._eventsProvider_MouseClick;
      this._eventsProvider.MouseDoubleClick -= this._eventsProvider_MouseDoubleClick;
      this._eventsProvider.NodeMouseClick -= this._eventsProvider_NodeMouseClick;
      this._eventsProvider.NodeMouseDoubleClick -= this._eventsProvider_NodeMouseDoubleClick;
    }

    private void RaiseEvent(CommandEventBinding binding, object sender, EventArgs e)
    {
      // Events are bound only when a provider was given, so ServiceProvider is set whenever this
      // runs.
      IMenuCommandService menuService = this.ServiceProvider.GetRequiredService<IMenuCommandService>();

      List<Func<CommandID, EventArgs, bool>> predicates;
      if (this._bindings.TryGetValue(binding, out predicates))
      {
        // Commands are tried in DefinedCommands order, and each of them may fire on the same
        // event.
        foreach (var cmd in this.DefinedCommands)
        {
          foreach (var p in predicates)
          {
            if (p == null || p(cmd.CommandId, e))
            {
              var mc = menuService.FindCommand(cmd.CommandId);
              if (mc != null && mc.Enabled)
              {
                mc.Invoke();
              }
              // After the first predicate that matches, the remaining predicates are skipped, so a
              // command runs at most once per event. This break also applies when the command is
              // missing or disabled.
              break;
            }
          }
        }
      }
    }
        
    private void _eventsProvider_NodeMouseDoubleClick(object sender, Tree.TreeNodeAdvMouseEventArgs e)
    {
      this.RaiseEvent(CommandEventBinding.NodeMouseDoubleClick, sender, e);
    }

    private void _eventsProvider_NodeMouseClick(object sender, Tree.TreeNodeAdvMouseEventArgs e)
    {
      this.RaiseEvent(CommandEventBinding.NodeMouseClick, sender, e);
    }

    private void _eventsProvider_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      this.RaiseEvent(CommandEventBinding.MouseDoubleClick, sender, e);
    }

    private void _eventsProvider_MouseClick(object sender, MouseEventArgs e)
    {
      this.RaiseEvent(CommandEventBinding.MouseClick, sender, e);
    }

    private void _eventsProvider_KeyUp(object sender, KeyEventArgs e)
    {
      this.RaiseEvent(CommandEventBinding.KeyUp, sender, e);
    }

    private void _eventsProvider_KeyPress(object sender, KeyPressEventArgs e)
    {
      this.RaiseEvent(CommandEventBinding.KeyPress, sender, e);
    }

    void _eventsProvider_KeyDown(object sender, KeyEventArgs e)
    {
      this.RaiseEvent(CommandEventBinding.KeyDown, sender, e);
    }
  }
}
