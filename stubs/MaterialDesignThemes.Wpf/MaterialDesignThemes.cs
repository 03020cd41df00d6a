// Stand-in for MaterialDesignThemes.Wpf (MaterialDesignInXaml), which no package registry here serves.
// Only the members the program's XAML and code use: HintAssist.Hint, PackIcon with the Kind values
// used, PopupBox and Card, built on plain WPF controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>The watermark text of an input; WPF shows it as the control's tooltip here.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, (d, e) =>
            {
                if (d is FrameworkElement fe) fe.ToolTip = e.NewValue;
            }));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }

    public enum PackIconKind
    {
        ArrowLeft, Cart, Cash, ContentCopy, Crown, Database, InboxArrowDown, Magnify, Menu, Plus, Recycle, Settings, Truck, Warehouse
    }

    /// <summary>An icon; shown as the name of its kind.</summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(PackIconKind.Menu));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public PackIcon()
        {
            var template = new ControlTemplate(typeof(PackIcon));
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Kind") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            template.VisualTree = text;
            Template = template;
        }
    }

    /// <summary>A button that opens its PopupContent in a popup.</summary>
    [ContentProperty("PopupContent")]
    public class PopupBox : ToggleButton
    {
        private readonly Popup _popup = new Popup { Placement = PlacementMode.Bottom };

        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register(
            "StaysOpen", typeof(bool), typeof(PopupBox), new PropertyMetadata(false));

        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            "PopupContent", typeof(object), typeof(PopupBox), new PropertyMetadata(null,
                (d, e) => ((PopupBox)d)._popup.Child = e.NewValue as UIElement));

        public bool StaysOpen { get => (bool)GetValue(StaysOpenProperty); set => SetValue(StaysOpenProperty, value); }
        public object PopupContent { get => GetValue(PopupContentProperty); set => SetValue(PopupContentProperty, value); }

        public bool IsPopupOpen
        {
            get => _popup.IsOpen;
            set { _popup.IsOpen = value; IsChecked = value; }
        }

        public PopupBox()
        {
            Content = "...";
            _popup.PlacementTarget = this;
            Checked += (s, e) => { _popup.StaysOpen = StaysOpen; _popup.IsOpen = true; };
            Unchecked += (s, e) => _popup.IsOpen = false;
            _popup.Closed += (s, e) => IsChecked = false;
        }
    }

    /// <summary>A framed panel.</summary>
    public class Card : ContentControl
    {
    }
}
