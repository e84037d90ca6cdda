// Stand-in for the FirstFloor.ModernUI WPF library, which no package registry serves: only the controls and members
// that JalraLio uses, doing their work with plain WPF.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]

namespace FirstFloor.ModernUI.Presentation
{
    /// <summary>
    /// Namespace kept for the callers' usings.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A window whose template shows the page at ContentSource in a ModernFrame.
    /// </summary>
    public class ModernWindow : Window
    {
        /// <summary>
        /// ContentSource here has no change callback and the class has no template of its own,
        /// unlike the library's ModernWindow, which shows menus, title links and the page by
        /// itself.
        /// </summary>
        public static readonly DependencyProperty ContentSourceProperty =
            DependencyProperty.Register("ContentSource", typeof(Uri), typeof(ModernWindow));

        public Uri ContentSource
        {
            get { return (Uri)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }
    }

    /// <summary>
    /// Shows the page at Source, and goes to the page that NavigationCommands.GoToPage names.
    /// </summary>
    public class ModernFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(ModernFrame), new PropertyMetadata(OnSourceChanged));

        /// <summary>
        /// No back stack is kept and only GoToPage is bound, whereas the library's ModernFrame
        /// keeps history and handles going back.
        /// </summary>
        public ModernFrame()
        {
            CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage, OnGoToPage, OnCanGoToPage));
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Uri source = (Uri)e.NewValue;
            ((ModernFrame)o).Content = source == null ? null : Application.LoadComponent(new Uri(source.OriginalString, UriKind.Relative));
        }

        private static Uri ToUri(object parameter)
        {
            return parameter as Uri ?? (parameter is string ? new Uri((string)parameter, UriKind.Relative) : null);
        }

        private void OnCanGoToPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToUri(e.Parameter) != null;
            e.Handled = true;
        }

        private void OnGoToPage(object sender, ExecutedRoutedEventArgs e)
        {
            Source = ToUri(e.Parameter);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Shows the page at SelectedSource.
    /// </summary>
    public class ModernTab : ModernFrame
    {
        public Uri SelectedSource
        {
            get { return Source; }
            set { Source = value; }
        }
    }

    /// <summary>
    /// A dialog window with its Content above its Buttons.
    /// </summary>
    public class ModernDialog : Window
    {
        private readonly StackPanel mButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        private readonly ContentPresenter mContent = new ContentPresenter { Margin = new Thickness(0, 0, 0, 16) };

        public ModernDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            OkButton = NewButton("OK", true);
            CancelButton = NewButton("Cancel", false);
            DockPanel panel = new DockPanel { Margin = new Thickness(24) };
            DockPanel.SetDock(mButtons, Dock.Bottom);
            panel.Children.Add(mButtons);
            panel.Children.Add(mContent);
            base.Content = panel;
        }

        public Button OkButton { get; private set; }

        public Button CancelButton { get; private set; }

        public new object Content
        {
            get { return mContent.Content; }
            set { mContent.Content = value; }
        }

        public Button[] Buttons
        {
            set
            {
                mButtons.Children.Clear();
                foreach (Button button in value)
                {
                    mButtons.Children.Add(button);
                }
            }
        }

        private Button NewButton(string text, bool result)
        {
            Button button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
            button.Click += (sender, e) => DialogResult = result;
            return button;
        }
    }

    /// <summary>
    /// Shows the text of its BBCode.
    /// </summary>
    public class BBCodeBlock : TextBlock
    {
        public static readonly DependencyProperty BBCodeProperty =
            DependencyProperty.Register("BBCode", typeof(string), typeof(BBCodeBlock), new PropertyMetadata(OnBBCodeChanged));

        public BBCodeBlock()
        {
            TextWrapping = TextWrapping.Wrap;
        }

        public string BBCode
        {
            get { return (string)GetValue(BBCodeProperty); }
            set { SetValue(BBCodeProperty, value); }
        }

        /// <summary>
        /// The library renders tags such as [b] and [url] as formatting and links; this stub strips
        /// them and shows plain text.
        /// </summary>
        private static void OnBBCodeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((BBCodeBlock)o).Text = System.Text.RegularExpressions.Regex.Replace((string)e.NewValue ?? string.Empty, @"\[/?[a-z]+(=[^\]]*)?\]", string.Empty);
        }
    }

    /// <summary>
    /// A button that shows the path of its IconData before its content.
    /// </summary>
    public class ModernButton : Button
    {
        public static readonly DependencyProperty IconDataProperty =
            DependencyProperty.Register("IconData", typeof(Geometry), typeof(ModernButton), new PropertyMetadata(OnIconDataChanged));

        public Geometry IconData
        {
            get { return (Geometry)GetValue(IconDataProperty); }
            set { SetValue(IconDataProperty, value); }
        }

        private static void OnIconDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ModernButton button = (ModernButton)o;
            if (button.Content == null)
            {
                button.Content = new System.Windows.Shapes.Path { Data = (Geometry)e.NewValue, Fill = Brushes.Black, Width = 16, Height = 16, Stretch = Stretch.Uniform };
            }
        }
    }
}

namespace FirstFloor.ModernUI.Windows.Navigation
{
    using FirstFloor.ModernUI.Windows.Controls;

    public static class NavigationHelper
    {
        /// <summary>
        /// "_top" gives the outermost ModernFrame above the element; any other name the nearest one.
        /// </summary>
        public static ModernFrame FindFrame(string name, FrameworkElement context)
        {
            ModernFrame found = null;
            for (DependencyObject o = context; o != null; o = VisualTreeHelper.GetParent(o) ?? LogicalTreeHelper.GetParent(o))
            {
                ModernFrame frame = o as ModernFrame;
                if (frame != null)
                {
                    found = frame;
                    if (name != "_top")
                    {
                        break;
                    }
                }
            }
            return found;
        }
    }
}
