/*
 * A designer verb for object browser menus whose command ID depends on how it was built. A verb
 * made with an explicit CommandID keeps that ID. A verb made with a handler joins a group, by
 * default SelectedItemVerbsGroup1. Its CommandID then combines the object browser command GUID
 * with an Id that ObjectBrowserVerbCollection assigns during validation.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    public class ObjectBrowserVerb : DesignerVerb 
    {
        private int _id;
        private ObjectBrowserVerbGroups _groupId;
        private bool _ignoreGroup;
      
        public ObjectBrowserVerb(string text, CommandID commandId) : base(text, null, commandId)
        {
            _ignoreGroup = true;
        }

        public ObjectBrowserVerb(string text, EventHandler handler) : base(text, handler)
        {
            _groupId = ObjectBrowserVerbGroups.SelectedItemVerbsGroup1;
        }

        public ObjectBrowserVerb(string text, EventHandler handler, ObjectBrowserVerbGroups groupId) : base(text, handler)
        {
            _groupId = groupId;
        }

        public override CommandID CommandID
        {
            get
            {
                if (_ignoreGroup)
                {
                    return base.CommandID;
                }
                else
                {
                    // A new CommandID is built on every read; until the collection sets Id, the Id
                    // part is 0.
                    return new CommandID(StandardCommandIdentifiers.guidStandardCommandsObjectBrowser, _id);
                }
            }
        }

        internal int Id
        {
            set { _id = value; }
        }

        internal bool IgnoreGroup
        {
            get{ return _ignoreGroup;}
        }

        public ObjectBrowserVerbGroups GroupId
        {
            internal get { return _groupId; }
            set { _groupId = value; }
        }
    }
}
