/*
 * Prints a file after the user accepts a print dialog, with each page drawn by
 * RichTextBoxPrintCtrl from a saved character offset. Print keeps the path and offset in static
 * fields that the page handler reads, so a second call replaces them.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using SourceCode.Install.Logging;
using SourceCode.SetupManager.UI.Panels;

namespace SourceCode.SetupManager.Files
{
  public static class PrintHelper
  {
    private static int _checkPrint;
    private static string _printFile;

    public static void Print(string file)
    {
      try
      {
        _printFile = file;
        _checkPrint = 0;

        var dlg = new PrintDialog();
        var pd = new PrintDocument();
        pd.BeginPrint += PrintDocumentBeginPrint;
        pd.PrintPage += PrintDocumentPrintPage;
        dlg.Document = pd;
        dlg.UseEXDialog = true;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          pd.Print();
        }
      }
      catch (Exception ex)
      {
        // Failures are only logged and the user is not told.
        Log.Write(ex.ToString());
      }
    }

    private static void PrintDocumentPrintPage(object sender, PrintPageEventArgs e)
    {
      var richTextBox = new RichTextBoxPrintCtrl();
      // The file is loaded again for every page.
      richTextBox.LoadFile(_printFile);
      _checkPrint = richTextBox.Print(_checkPrint, richTextBox.TextLength, e);
      // With 5000 characters and a first page ending at 2100, 2100 < 5000 asks for another page.
      e.HasMorePages = _checkPrint < richTextBox.TextLength;
    }

    private static void PrintDocumentBeginPrint(object sender, PrintEventArgs e)
    {
      // The offset goes back to zero so each new print run starts at the first character.
      _checkPrint = 0;
    }
  }
}
