// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public enum CategoryColor
    {
        None = -1,
        Preset0,
        Preset1,
        Preset2,
        Preset3,
        Preset4,
        Preset5,
        Preset6,
        Preset7,
        Preset8,
        Preset9,
        Preset10,
        Preset11,
        Preset12,
        Preset13,
        Preset14,
        Preset15,
        Preset16,
        Preset17,
        Preset18,
        Preset19,
        Preset20,
        Preset21,
        Preset22,
        Preset23,
        Preset24,
    }
}
