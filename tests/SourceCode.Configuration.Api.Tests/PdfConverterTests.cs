/*
 * Drives the PDF converter in process through PdfConverterApi, and checks PrintSettings directly.
 * The HTTP tests post JSON built by Request with an environment owner's certificate and read the
 * status, content type and body. One test also opens a local TCP listener to detect whether the
 * server fetched an address. The last test needs no host and traces the page-size and margin
 * arithmetic.
 */
using System.Text;
using SourceCode.PdfConverter.Api.Controllers.Models;
using SourceCode.PdfConverter.Api.Converter;
using Xunit;

namespace SourceCode.Configuration.Api.Tests;

public class PdfConverterTests
{
    private const string Convert = "/api/v1/convert";

    /// <summary>
    /// Builds the convert body. sideMargin sets both left and right, top and bottom stay at 36, and
    /// urlBase is sent only when given.
    /// </summary>
    private static string Request(string content, string requestType, int sideMargin = 36, string urlBase = null) =>
        System.Text.Json.JsonSerializer.Serialize(new { content, requestType, urlBase, pageSize = "A4", conversionDelay = 0, cleanIFrames = false, leftMargin = sideMargin, rightMargin = sideMargin, topMargin = 36, bottomMargin = 36, warmUp = false });

    [Fact]
    public async Task An_environment_owner_converts_HTML_to_a_PDF_through_the_browser()
    {
        await using var api = new PdfConverterApi();

        var pdf = await api.Server.SendAsync("POST", Convert, Request("<html><body><h1>Invoice 42</h1></body></html>", "HTML"), Requests.EnvironmentOwner);

        Assert.True(200 == pdf.Status, pdf.Text());
        Assert.Equal("application/pdf", pdf.ContentType);
        // A PDF file starts with the five ASCII bytes %PDF-, so only those bytes are decoded.
        Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(pdf.Body, 0, 5));
        // The same kind of request without a certificate is refused with 401.
        Assert.Equal(401, (await api.Server.SendAsync("POST", Convert, Request("<p/>", "HTML"))).Status);
    }

    [Fact]
    public async Task Requests_the_converter_refuses()
    {
        await using var api = new PdfConverterApi();
        var owner = Requests.EnvironmentOwner;

        // The network security filter keeps the browser off this machine's addresses.
        var blocked = await api.Server.SendAsync("POST", Convert, Request("http://127.0.0.1:9/report", "URL"), owner);
        Assert.Equal(400, blocked.Status);
        Assert.Contains("blocked by the network security rules", blocked.Text());

        // A base URL with an ftp scheme is refused with 400.
        Assert.Equal(400, (await api.Server.SendAsync("POST", Convert, Request("<p/>", "HTML", urlBase: "ftp://files/"), owner)).Status);

        // Side margins of 6 inches leave an A4 page no width: refused before any browser starts.
        var margins = await api.Server.SendAsync("POST", Convert, Request("<p/>", "HTML", sideMargin: 432), owner);
        // This refusal answers 500, unlike the 400 of the other refusals.
        Assert.Equal(500, margins.Status);
    }

    [Fact]
    public async Task Content_of_unknown_type_is_not_fetched_from_an_address_the_filter_blocks()
    {
        await using var api = new PdfConverterApi();
        // Port 0 lets the system choose a free loopback port; only one connection is ever
        // accepted.
        using var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var accept = listener.AcceptTcpClientAsync();
        // A fetch gets a plain 404, so a server that fetches carries on at once.
        _ = accept.ContinueWith(t => { using var client = t.Result; client.GetStream().Write("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8); }, TaskContinuationOptions.OnlyOnRanToCompletion);

        var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/report";
        // Request type Unknown with the listener's address as content; the test ignores the status
        // and only checks whether a connection arrived.
        await api.Server.SendAsync("POST", Convert, Request(url, "Unknown"), Requests.EnvironmentOwner);

        // The request has completed, so if the server had fetched the address, the accept task
        // would already be done.
        Assert.False(accept.IsCompleted);
    }

    [Fact]
    public void Print_settings_size_the_page_in_microns_and_floor_margins_to_whole_inches()
    {
        // Landscape A4 gives 297000 by 210000 microns, width and height swapped; the lowercase
        // size and orientation are still recognized.
        var landscape = new PrintSettings(new ConvertRequest { PageSize = "a4", PageOrientation = "landscape", LeftMargin = 100, RightMargin = 71 });
        Assert.Equal((297000, 210000), (landscape.PageWidth, landscape.PageHeight));
        // Margins floor to whole inches of 72 points: 100 points floor to 1 inch, or 25400
        // microns, and 71 points are less than an inch, so 0.
        Assert.Equal(25400, PrintSettings.GetMicronsFromPoints(100));
        Assert.Equal(0, PrintSettings.GetMicronsFromPoints(71));

        var pdf = landscape.ConvertToPdfPrintSettings();
        // For this landscape request the PDF settings are expected to carry Landscape false, with
        // margins of type Custom.
        Assert.False(pdf.Landscape);
        Assert.Equal(CefSharp.CefPdfPrintMarginType.Custom, pdf.MarginType);

        // An unknown size keeps letter.
        var unknown = new PrintSettings(new ConvertRequest { PageSize = "B9" });
        var letter = new PrintSettings(new ConvertRequest { PageSize = "LETTER" });
        Assert.Equal((letter.PageWidth, letter.PageHeight), (unknown.PageWidth, unknown.PageHeight));
    }
}
