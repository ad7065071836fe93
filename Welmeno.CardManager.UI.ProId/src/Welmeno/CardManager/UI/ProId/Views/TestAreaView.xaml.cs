/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Welmeno.CardManager.UI.ProId.Views;

public partial class TestAreaView : UserControl
{
    public TestAreaView()
    {
        InitializeComponent();
    }
}
