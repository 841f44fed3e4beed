namespace SourceCode.WebDesigner.Deployment.K2Process.Rules
{
  using SourceCode.WebDesigner.Deployment;
  using SourceCode.WebDesigner.Framework.ObjectModel.Core;
  using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
  using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Design;

  /// <summary>
  /// Deployment/Loading of Single Return Statement
  /// </summary>
  public class ReturnStatementHandler
    : HandlerBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ReturnStatementHandler"/> class.
    /// </summary>
    public ReturnStatementHandler()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReturnStatementHandler"/> class.
    /// </summary>
    /// <param name="controller">The controller supplied by the deployment engine.</param>
    public ReturnStatementHandler(ComponentController controller)
      : base(controller)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReturnStatementHandler"/> class.
    /// </summary>
    /// <param name="controller">The controller.</param>
    /// <param name="view">The view.</param>
    /// <param name="processView">The process view.</param>
    public ReturnStatementHandler(ComponentController controller, ShapesView view, ProcessView processView)
      : base(controller, view, processView)
    {
    }

    /// <summary>
    /// <para>Deploys the architecture for the deserialized object <paramref name="modelObject"/>.</para>
    /// </summary>
    /// <typeparam name="T">The type of the deployed model object. This type tells the hander whether or
    /// not the handler supports deployment of the model object type, and whether or not to invoke the
    /// handler.</typeparam>
    /// <param name="modelObject">The deserialized object to deploy.</param>
    /// <returns> Returns an object of type <typeparamref name="T"/> to return who handled the deployment of <paramref name="modelObject"/>.</returns>
    public override T Deploy<T>(object modelObject)
    {
      if (modelObject == null)
      {
        throw new System.ArgumentNullException("modelObject");
      }

      // A null modelObject is rejected above, but one that is not a ConfiguredReturnStatement
      // becomes null here and is rejected by the overload below.
      return (T)this.Deploy(this.Controller, modelObject as ConfiguredReturnStatement);
    }

    /// <summary>
    /// Deploys the specified controller.
    /// </summary>
    /// <param name="controller">The controller.</param>
    /// <param name="modelReturnStatement">The model return statement.</param>
    public object Deploy(ComponentController controller, ConfiguredReturnStatement modelReturnStatement)
    {
      if (controller == null)
      {
        throw new System.ArgumentNullException("controller");
      }

      if (modelReturnStatement == null)
      {
        // The reported parameter name is "modelItem", not "modelReturnStatement".
        throw new System.ArgumentNullException("modelItem");
      }

      // The returned field is built only from the statement's value; the internal id is attached
      // afterwards through the view item, not the field itself.
      var retK2Field = this.CreateAuthoringModel<K2Field>(modelReturnStatement.value);

      // Without a shapes view the field is still returned, but the designer's internal id is not
      // recorded, so a later load cannot recover it.
      if (this.ShapesView != null)
      {
        ShapeViewItem viewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(retK2Field);
        if (viewItem != null)
        {
          // Storing the designer's id on the view item lets Load hand the same id back to the
          // designer.
          viewItem.InternalId = modelReturnStatement.internalId;
        }
      }

      return retK2Field;
    }

    /// <summary>
    /// Loads the specified persistable object.
    /// </summary>
    /// <param name="persistableObject">The persistable object.</param>
    protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
    {
      if (persistableObject == null)
      {
        throw new System.ArgumentNullException("persistableObject");
      }

      var retVal = new ConfiguredReturnStatement();
      // The created expression gates reading the view item and is stored as the returned
      // statement's value.
      var modelObj = this.CreateModelObject<Expression>(persistableObject as K2Field, this.ShapesView, this.ProcessView);
      retVal.value = modelObj;

      if (modelObj != null)
      {
        // This assumes ShapesView is set whenever an expression was created, since unlike Deploy
        // there is no null check here.
        ShapeViewItem viewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(persistableObject);
        if (viewItem != null)
        {
          retVal.internalId = viewItem.InternalId;
        }
      }

      // When no expression is created or no view item exists, the statement is still returned with
      // its internal id unset.
      return retVal;
    }
  }
}
