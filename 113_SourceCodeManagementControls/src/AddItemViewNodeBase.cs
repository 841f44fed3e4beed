/*
 * Serves as the base of the add-item tree nodes. It gives each node a checkbox and validates
 * deployable complex types through the model's Session service. The outcome is shown as a status
 * image and text. It also orders category nodes before all other nodes. A reference node validates
 * the type of its linked node, and a complex-type node validates its own type. Results are cached
 * in a field that Dispose clears and ValidationResults exposes.
 */
using System;
using System.Text;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;

namespace SourceCode.Management.Controls
{
    public class AddItemViewNodeBase : ViewModelNode
    {
        #region Constructors.
        public AddItemViewNodeBase(INamedItem item)
            : base(item)
        {
            HasCheckbox = true;
        }
        #endregion

        #region Public Properties.
        /// <summary>
        /// Holds the results of the first validation; it stays null until validation runs.
        /// </summary>
        private IValidationResults _results;
        public IValidationResults ValidationResults
        {
            get { return _results; }
        }
        #endregion

        #region Overridden Members.
        protected override void Dispose(bool disposing)
        {
            _results = null;

            base.Dispose(disposing);
        }
        protected override void OnValidate()
        {
            // Detached nodes, those with no model or no parent, skip validation and keep their
            // current status.
            if (Model == null || Parent == null)
                return;

            ComplexType complexType = null;
            if (this is AddItemViewComplexTypeNodeRef)
            {
                var linkedNode = ((AddItemViewComplexTypeNodeRef)this).LinkedNode;
                if (linkedNode != null)
                {
                    complexType = linkedNode.UnderlyingItem as ComplexType;
                }
            }
            else if (this is AddItemViewComplexTypeNode)
            {
                complexType = UnderlyingItem as ComplexType;
            }

            // Items that are not deployable complex types, including unlinked references, fall
            // through to the else branch and get a cleared status.
            if (complexType != null && complexType.Flags.Contains(ComplexTypeFlags.Deployable))
            {
                var session = Model.GetService<Session>();
                if (session == null)
                    return;

                StatusIsHyperlink = false;

                if (AddItemCommandHandler.DisableValidation == false)
                {
                    // Results are computed once and then reused. While DisableValidation is set,
                    // nothing new is computed, but results already cached still drive the status.
                    if (this._results == null)
                    {
                        this._results = ExecuteScope.Execute(complexType, x =>
                            session.Validate(x)
                        );
                    }
                }

                var ready = Resources.ValidationReady;

                if (this._results != null && this._results.Count > 0)
                {
                    var errors = this._results.ErrorCount;
                    var warnings = this._results.WarningCount;
                    // Errors take precedence over warnings, and warnings over ready. For example,
                    // 2 errors and 3 warnings give the error image and the error text.
                    if (this._results.HasErrors)
                    {
                        StatusImage = UIModelConstants.ConflictErrorImage;
                    }
                    else if (this._results.HasWarnings)
                    {
                        StatusImage = UIModelConstants.ConflictWarningImage;
                    }
                    else
                    {
                        StatusImage = UIModelConstants.ConflictReadyImage;
                    }

                    var statusBuilder = new StringBuilder();
                    if (errors > 0)
                    {
                        statusBuilder.Append(Resources.ErrorStatus);
                    }
                    else if (warnings > 0)
                    {
                        statusBuilder.Append(Resources.WarningStatus);
                    }

                    // The status becomes a hyperlink whenever there are results, even when they
                    // hold no errors or warnings and the text is empty.
                    Status = statusBuilder.ToString();
                    StatusIsHyperlink = true;
                    StatusDescription = "";
                    StatusDetails = "";
                }
                else
                {
                    // No results, or validation never run, leaves an empty status with no image.
                    Status = String.Empty;
                    StatusImage = null;
                    StatusDescription = "";
                    StatusDetails = "";
                }
            }
            else
            {
                ResetNodeStatus();
            }
        }
        #endregion

        public void ResetNodeStatus()
        {
            Status = "";
            StatusImage = null;
            StatusDescription = "";
            StatusDetails = "";
        }

        #region Sorting.
        public virtual int SortingPriority
        {
            get
            {
                return 100;
            }
        }
        /// <summary>
        /// A plain node is always a leaf; the category node types override this.
        /// </summary>
        internal virtual bool IsLeafNode()
        {
            return true;
        }
        /// <summary>
        /// Categories sort before everything else. Two categories, or two non-categories, fall back
        /// to the base comparison. For example, a category compared with a complex type returns -1,
        /// and the reverse returns 1.
        /// </summary>
        protected internal override int CompareTo(ViewModelNode node)
        {
            if (this is AddItemViewCategoryNode ||
                this is AddItemViewCategoryNodeRef)
            {
                if (node is AddItemViewCategoryNode ||
                node is AddItemViewCategoryNodeRef)
                {
                    return base.CompareTo(node);
                }
                return -1;
            }
            if (node is AddItemViewCategoryNode ||
                node is AddItemViewCategoryNodeRef)
                return 1;

            return base.CompareTo(node);
        }
        #endregion
    }
}
