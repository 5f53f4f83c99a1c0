/*
 * Adds an attached Html property to a WPF WebBrowser so HTML text can be bound, and each change to
 * the property pushes the new markup into the browser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.IO;

namespace Utilities.Behavior
{
    public static class BrowserBehavior
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
            "Html",
            typeof(string),
            typeof(BrowserBehavior),
            new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        /// <summary>
        /// Runs on every value change. Targets that are not a WebBrowser and values that are not
        /// strings, such as null, are ignored, so clearing the property leaves the last page shown.
        /// </summary>
        static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = d as WebBrowser;
            if (browser != null)
            {
                if (e.NewValue is string content)
                {
                    // The string is turned into Encoding.Default bytes in an in-memory stream,
                    // which NavigateToStream renders as the document.
                    Stream stream = new MemoryStream(Encoding.Default.GetBytes(content));
                    browser.NavigateToStream(stream);
                }
            }
        }
    }
}
