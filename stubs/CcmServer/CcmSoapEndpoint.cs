// Replaces the card management (CCM) web service's SOAP 1.1 endpoint (ccm.asmx): answers the
// CardSynchronized operation as SyncCCM's CCMSoapClient sends it over BasicHttpBinding.
using System.Xml;
using System.Xml.Linq;

namespace CcmServer;

/// <summary>
/// Reads the SOAP 1.1 request, stores the card it carries and answers <c>Error</c>/<c>Message</c>;
/// an unknown SOAPAction or a request that is no SOAP envelope gets a SOAP fault (HTTP 500).
/// </summary>
public static class CcmSoapEndpoint
{
    /// <summary>Namespace of the service contract, of its body elements and of the response fields.</summary>
    public const string ServiceNamespace = "http://syvavex.com/";

    public const string CardSynchronizedAction = ServiceNamespace + "CardSynchronized";

    /// <summary>Error code for a request without a card.</summary>
    public const int ErrorNoCard = 1;

    /// <summary>Error code for a card without a CLN, which has nothing to be recorded under.</summary>
    public const int ErrorNoCln = 2;

    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Service = ServiceNamespace;

    public static async Task HandleAsync(HttpContext context, CardStore cards)
    {
        var action = context.Request.Headers["SOAPAction"].ToString().Trim('"');
        XElement? operation;
        try
        {
            var request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
            operation = request.Root?.Element(Soap + "Body")?.Element(Service + "CardSynchronized");
        }
        catch (XmlException ex)
        {
            await WriteFaultAsync(context, "Client", $"The request is not XML: {ex.Message}");
            return;
        }

        if (action != CardSynchronizedAction)
        {
            await WriteFaultAsync(context, "Client", $"Server did not recognize the value of HTTP Header SOAPAction: {action}.");
            return;
        }
        if (operation == null)
        {
            await WriteFaultAsync(context, "Client", "The SOAP body holds no CardSynchronized element.");
            return;
        }

        int error;
        string message;
        try
        {
            (error, message) = CardSynchronized(operation.Element(Service + "Card"), cards);
        }
        catch (FormatException ex)
        {
            await WriteFaultAsync(context, "Client", $"The card can't be read: {ex.Message}");
            return;
        }

        var response = new XElement(Service + "CardSynchronizedResponse",
            new XElement(Service + "Error", error),
            new XElement(Service + "Message", message));
        await WriteEnvelopeAsync(context, StatusCodes.Status200OK, response);
    }

    /// <summary>
    /// Records the card under its CLN with its containers. The card's own fields are read by name
    /// in whatever namespace the client's card data contract puts them.
    /// </summary>
    private static (int Error, string Message) CardSynchronized(XElement? card, CardStore cards)
    {
        if (card == null)
        {
            return (ErrorNoCard, "The request holds no card.");
        }

        var cln = Child(card, "CLN")?.Value;
        if (string.IsNullOrWhiteSpace(cln))
        {
            return (ErrorNoCln, "The card has no CLN, so it can't be synchronized.");
        }

        var containers = (Child(card, "Containers")?.Elements() ?? [])
            .Where(e => e.Name.LocalName == "Container")
            .Select(c => new SyncedContainer(
                XmlConvert.ToInt16(Child(c, "ContainerNumber")?.Value ?? throw new FormatException("A container has no ContainerNumber.")),
                Child(c, "ContainerName")?.Value,
                Child(c, "CMSCertificate") is { } certificate ? Convert.FromBase64String(certificate.Value) : null))
            .ToList();

        cards.Put(new SyncedCard(cln, Child(card, "Label")?.Value, containers));
        return (0, $"Card {cln} synchronized with {containers.Count} container(s).");
    }

    private static XElement? Child(XElement parent, string localName) =>
        parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);

    private static Task WriteFaultAsync(HttpContext context, string faultCode, string faultString) =>
        WriteEnvelopeAsync(context, StatusCodes.Status500InternalServerError,
            new XElement(Soap + "Fault",
                new XElement("faultcode", $"soap:{faultCode}"),
                new XElement("faultstring", faultString)));

    private static async Task WriteEnvelopeAsync(HttpContext context, int statusCode, XElement content)
    {
        var envelope = new XElement(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
            new XElement(Soap + "Body", content));
        context.Response.StatusCode = statusCode;
        context.Response.ContentType = "text/xml; charset=utf-8";
        await context.Response.WriteAsync(envelope.ToString(SaveOptions.DisableFormatting), context.RequestAborted);
    }
}
