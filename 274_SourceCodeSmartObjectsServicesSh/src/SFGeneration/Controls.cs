/*
 * Holds control names gathered while building forms, in three string sets by control kind, plus
 * three Guids that callers fill in.
 */
using System;
using System.Collections.Generic; 

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration
{ 
    public class Controls
    {  
        // No need to serialize these controls in the sourcecode.forms.controls table as they are not customizable
        public ISet<string> HyperlinkControls { get; private set; }
        public ISet<string> PickerControls { get; private set; }
        public ISet<string> LookupControls { get; private set; }

        public Guid ListViewSaveButtonOnClickDefinitionGuid { get; set; }
        public Guid ListViewItemIdGridColDataLabelGuid { get; set; }
        public Guid ListViewItemIdAddEditDataLabelGuid { get; set; }

        /// <summary>
        /// The setters are private and the sets are created here, so they start empty but never
        /// null; the Guids stay Guid.Empty until assigned.
        /// </summary>
        public Controls()
        {
            HyperlinkControls = new HashSet<string>();
            PickerControls = new HashSet<string>();
            LookupControls = new HashSet<string>();
        }
         
    }
}
