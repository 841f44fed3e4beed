/*
 * A BrokerProperty used as a parameter; each constructor passes straight to the matching
 * BrokerProperty constructor and adds nothing.
 */
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerParameter : BrokerProperty
  {
    internal BrokerParameter()
    {
    }

    internal BrokerParameter(string name, string value, bool cleared)
      : base(name, value, cleared)
    {
    }

    internal BrokerParameter(JsonReader reader)
      : base(reader)
    {
    }
  }
}
