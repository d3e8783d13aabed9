using System.Windows;

namespace IECTerminal18.Helpers
{
    /// <summary>
    /// Attached property that moves keyboard focus to an element when its bound value becomes
    /// true; used for ScriptInputViewModel.InputBoxIsFocused. XAML usage (ScriptInputView.xaml):
    /// <code>
    /// xmlns:h="clr-namespace:IECTerminal18.Helpers"
    /// &lt;TextBox x:Name="InputMessage" h:FocusExtension.IsFocused="{Binding InputBoxIsFocused}" /&gt;
    /// </code>
    /// The view model sets the value before the dialog is shown, so an element that is not loaded
    /// yet takes the focus when it is loaded.
    /// </summary>
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension), new PropertyMetadata(false, OnIsFocusedChanged));

        public static bool GetIsFocused(DependencyObject element)
        {
            return (bool)element.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject element, bool value)
        {
            element.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null || !(bool)e.NewValue)
            {
                return;
            }
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement != null && !frameworkElement.IsLoaded)
            {
                frameworkElement.Loaded += FocusWhenLoaded;
            }
            else
            {
                element.Focus();
            }
        }

        private static void FocusWhenLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = (FrameworkElement)sender;
            frameworkElement.Loaded -= FocusWhenLoaded;
            frameworkElement.Focus();
        }
    }
}
