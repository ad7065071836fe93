/*
 * Shows the diagnostics report view with a privacy notice. The notice is loaded once, from an
 * embedded RTF resource chosen by culture, when the control is built. The view model comes in
 * through DataContext, and Run forwards the navigation context to it. Hyperlinks in the view open
 * their address with the system shell.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class ReportDiagnosticsView : UserControl, IReportDiagnosticsView
{
    private IReportDiagnosticsViewModel? viewModel;

    public ReportDiagnosticsView()
    {
      this.InitializeComponent();
      // Runs once, with the culture current at construction; a later culture change does not
      // reload the notice.
      LoadGdprResource();
    }

    public IReportDiagnosticsViewModel? ViewModel
    {
        get => this.viewModel;
        set => this.SetViewModel(value);
    }

    /// <summary>
    /// Exposes the typed view model through the non-generic dialog interface; a null view model
    /// stays null.
    /// </summary>
    IDialogViewModel IDialogView.ViewModel => ViewModel;

    public void Run(NavigationContext context)
    {
        ViewModel?.Run(context);
    }

    private void SetViewModel(IReportDiagnosticsViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }

    /// <summary>
    /// Picks the embedded RTF by culture name. For example, en-US gives
    /// "Welmeno.CardManager.Resources.GDPR_CardManagerPlus_en-US.rtf". The culture name must match
    /// an embedded resource exactly.
    /// </summary>
    private void LoadGdprResource()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var culture = CultureInfo.CurrentCulture;
        // Fixed to CardManagerPlus; its enum name becomes part of the resource name.
        var apptype = AppType.CardManagerPlus;
        var resourceName = $"Welmeno.CardManager.Resources.GDPR_{apptype}_{culture.Name}.rtf";
        using var stream = assembly.GetManifestResourceStream(resourceName);
        // No resource exists for this culture, so the rich text box keeps whatever content it
        // already had.
        if (stream == null)
        {
            return;
        }
        // The range spans the whole document, so loading the RTF into it replaces all existing
        // content.
        var range = new TextRange(this.eulaRichTextBox.Document.ContentStart, this.eulaRichTextBox.Document.ContentEnd);
        range.Load(stream, System.Windows.DataFormats.Rtf);                
    }

    private void Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Links without a NavigateUri are ignored.
        if (sender is Hyperlink hyperlink && hyperlink.NavigateUri != null)
        {
            // On .NET Core and later, UseShellExecute defaults to false, and Process.Start cannot
            // open a URI without it; with it, the URI opens in its default handler.
            Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.ToString())
            {
                UseShellExecute = true
            });
        }
    }

}
