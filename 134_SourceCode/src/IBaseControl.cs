/*
 * Control contract: one method accepts an XML string, another returns a string.
 */
#pragma warning disable 1591

public interface IBaseControl
{
    void SetXML(string XMLData);

    string GetAdditionalScript();

}
#pragma warning restore 1591
