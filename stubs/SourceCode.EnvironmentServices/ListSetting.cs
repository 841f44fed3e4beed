// Stand-in for SourceCode.EnvironmentServices' setting list: the settings of one category.
using System.Collections.Generic;

namespace SourceCode.EnvironmentServices
{
    public class ListSetting<T> : List<Setting<T>>
    {
    }
}
