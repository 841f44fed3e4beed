/*
 * Starts an in-process SOAP 1.1 calculator for other tests to call. A GET returns a WSDL that
 * describes one document/literal Add operation, with the service's own URL plus "calc" as its
 * address. Any other method is treated as an Add call: a and b are read from the Add element, and
 * the reply is AddResponse with their sum, or a SOAP fault with status 500 when b is negative.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// A SOAP 1.1 calculator service on 127.0.0.1: its WSDL on GET, the sum of the request's a and
    /// b on POST, and a fault when b is negative.
    /// </summary>
    static class SoapCalculator
    {
        /// <summary>
        /// Target namespace shared by the schema, the request and response elements and the
        /// soapAction.
        /// </summary>
        const string Ns = "http://tempuri.org/calc";

        public static LocalService Start()
        {
            // Declared before the lambda so the GET branch can read service.Url; the lambda only
            // runs once a request arrives, after the assignment.
            LocalService service = null;
            service = new LocalService((request, body) =>
            {
                if (request.HttpMethod == "GET")
                    return Tuple.Create(200, "text/xml; charset=utf-8", Wsdl(service.Url + "calc"));
                // Descendants finds Add inside Envelope and Body. Single throws if there is not
                // exactly one Add element.
                var add = XElement.Parse(body).Descendants(XName.Get("Add", Ns)).Single();
                // The explicit int casts throw if a or b is missing or is not an integer.
                int a = (int)add.Element(XName.Get("a", Ns)), b = (int)add.Element(XName.Get("b", Ns));
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
                // For example, a=2 and b=3 give AddResult 5 with status 200, while b=-1 gives a
                // Fault with faultcode soap:Client and status 500.
                var content = b < 0
                    ? new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "b must not be negative"))
                    : new XElement(XName.Get("AddResponse", Ns), new XElement(XName.Get("AddResult", Ns), a + b));
                // The soap prefix is declared explicitly, so the faultcode text soap:Client refers
                // to the envelope namespace.
                var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", content));
                return Tuple.Create(b < 0 ? 500 : 200, "text/xml; charset=utf-8", envelope.ToString());
            });
            return service;
        }

        /// <summary>
        /// elementFormDefault qualified puts a and b in the target namespace, which matches the
        /// XName lookups in Start.
        /// </summary>
        static string Wsdl(string address) => $@"<wsdl:definitions xmlns:wsdl='http://schemas.xmlsoap.org/wsdl/' xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/' xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:tns='{Ns}' targetNamespace='{Ns}'>
  <wsdl:types>
    <xs:schema elementFormDefault='qualified' targetNamespace='{Ns}'>
      <xs:element name='Add'><xs:complexType><xs:sequence><xs:element name='a' type='xs:int'/><xs:element name='b' type='xs:int'/></xs:sequence></xs:complexType></xs:element>
      <xs:element name='AddResponse'><xs:complexType><xs:sequence><xs:element name='AddResult' type='xs:int'/></xs:sequence></xs:complexType></xs:element>
    </xs:schema>
  </wsdl:types>
  <wsdl:message name='AddIn'><wsdl:part name='parameters' element='tns:Add'/></wsdl:message>
  <wsdl:message name='AddOut'><wsdl:part name='parameters' element='tns:AddResponse'/></wsdl:message>
  <wsdl:portType name='Calculator'><wsdl:operation name='Add'><wsdl:input message='tns:AddIn'/><wsdl:output message='tns:AddOut'/></wsdl:operation></wsdl:portType>
  <wsdl:binding name='CalculatorSoap' type='tns:Calculator'>
    <soap:binding transport='http://schemas.xmlsoap.org/soap/http'/>
    <wsdl:operation name='Add'><soap:operation soapAction='{Ns}/Add' style='document'/><wsdl:input><soap:body use='literal'/></wsdl:input><wsdl:output><soap:body use='literal'/></wsdl:output></wsdl:operation>
  </wsdl:binding>
  <wsdl:service name='Calculator'><wsdl:port name='CalculatorSoap' binding='tns:CalculatorSoap'><soap:address location='{address}'/></wsdl:port></wsdl:service>
</wsdl:definitions>";
    }
}
