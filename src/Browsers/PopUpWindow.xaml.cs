/*
 * WPF window whose whole content is a WebView2 control created in the constructor, with itself as
 * DataContext.
 */
using System.Windows;

namespace Browsers;

/// <summary>
/// Interaction logic for PopUpWindow.xaml
/// </summary>
public partial class PopUpWindow : Window
{
    public Microsoft.Web.WebView2.Wpf.WebView2? edgeWebView { get; set; }
    public string WindowTitle { get=> Dazzle.ConfigUtils.GetBrandName(); }
    public PopUpWindow()
    {

        edgeWebView = new Microsoft.Web.WebView2.Wpf.WebView2();
        this.InitializeComponent();
        DataContext = this;
        // Content is set after InitializeComponent, so the WebView2 replaces any content the XAML
        // put in the window.
        this.Content = edgeWebView;
    }
}
