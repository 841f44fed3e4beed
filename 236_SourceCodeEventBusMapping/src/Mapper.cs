/*
 * Serializable holder for a mapping's input mappings and return definitions, both lists starting
 * empty.
 */
using SourceCode.Workflow.Management;
using SourceCode.EventBus.Authoring;
using System;
using System.Collections.Generic;
using SourceCode.EventBus.Mapping.Common;

namespace SourceCode.EventBus.Mapping
{
    [Serializable]
    public class Mapper
    {
        private List<InputMapping> _inputs;
        private List<Return> _returns;

        public Mapper()
        {
            _inputs = new List<InputMapping>();
            _returns = new List<Return>();
        }

        public List<InputMapping> Inputs
        {
            get { return _inputs; }
            // The setters accept any list, including null, replacing the lists built in the
            // constructor.
            set { _inputs = value; }
        }
        public List<Common.Return> Returns
        {
            get { return _returns; }
            set { _returns = value; }
        }
    }
}
