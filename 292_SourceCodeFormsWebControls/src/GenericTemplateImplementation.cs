/*
 * Acts as an ITemplate that fills a container with ready-made controls. InstantiateIn adds the
 * controls in InstantiateControls when that list has any; otherwise it moves this control's own
 * children into the container.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    public class GenericTemplateImplementation : WebControl, ITemplate
    {

        private List<Control> _instantiateControls;

        public List<Control> InstantiateControls
        {
            get
            {
                return this._instantiateControls;
            }
        }

        public GenericTemplateImplementation() : base()
        {
            this._instantiateControls = new List<Control>();
        }
        
        public void InstantiateIn(Control container)
        {
            int ccount = this._instantiateControls.Count;

            if (ccount > 0)
            {
                for (int i = 0; i < ccount; i++)
                {
                    container.Controls.Add(this._instantiateControls[i]);
                }
            }
            else
            {
                // The count is read before the loop because adding a child to the container takes
                // it out of this control's Controls. The collection shrinks on every pass, so
                // index 0 always points at the next child still to be moved.
                ccount = this.Controls.Count;
                for (int i = 0; i < ccount; i++)
                {
                    container.Controls.Add(this.Controls[0]);
                }
            }
        }
    }
}
