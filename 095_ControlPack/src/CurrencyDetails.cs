/*
 * Holds one currency code as a data contract for JSON serialization.
 */
using System.Runtime.Serialization;

[DataContract]
public class CurrencyDetails
{
    [DataMember]
    internal string currencyCode;

    public CurrencyDetails(string code)
    { 
        currencyCode = code;
    }
}
