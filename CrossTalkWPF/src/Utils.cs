/*
 * Static wrappers that build WPF content: they set button and window content, nest buttons,
 * readers and panels in StackPanels, parse XAML into a FlowDocument, and size a
 * FlowDocumentReader.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace CrossTalkWPF
{
    public class Utils
    {
        public static void SetButtonStringContent(Button b, string content)
        {
            b.Content = content;
        }

        public static void SetWindowButtonContent(Window w, Button b)
        {
            // Window.Content holds one object, so this replaces whatever the window showed before.
            w.Content = b;
        }

        public static void SetWindowStackPanelContent(Window w, StackPanel p)
        {
            w.Content = p;
        }

        public static void AddButtonToStackPanel(StackPanel p, Button b)
        {
            p.Children.Add(b);
        }

        public static void AddFlowDocumentReaderToStackPanel(StackPanel p, FlowDocumentReader d)
        {
            p.Children.Add(d);
        }

        public static void AddStackPanelToStackPanel(StackPanel parent, StackPanel child)
        {
            parent.Children.Add(child);
        }

        public static FlowDocument ParseFlowDocument(string xaml)
        {
            // XamlReader.Parse returns an object, so this cast throws InvalidCastException when
            // the XAML's root element is not a FlowDocument.
            return (FlowDocument)XamlReader.Parse(xaml);
        }

        public static void SetFlowDocumentReaderHeight(FlowDocumentReader r, int height)
        {
            // The int converts implicitly to the double that Height takes.
            r.Height = height;
        }

        public static void SetFlowDocumentReaderWidth(FlowDocumentReader r, int width)
        {
            r.Width = width;
        }
    }
}
