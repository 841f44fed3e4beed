using System;

/// <summary>
/// Serializable, so instances can be copied by value across remoting or serialization. Internal:
/// the authoring Extender that the design shapes name must not be hidden by this global one.
/// </summary>
[global::System.Serializable]
internal class Extender
{
    public Extender()
    {
    }

    public string m_Name;

    public string m_Assembly;

    public string m_Type;

    public string m_Data;
}
