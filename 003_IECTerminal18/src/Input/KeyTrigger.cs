using System.Windows;
using System.Windows.Input;

namespace IECTerminal18.Input
{
    /// <summary>
    /// Caliburn trigger for "[Key X]" and "[Gesture Ctrl+X]" in cal:Message.Attach (see
    /// MefBootstrapper.KeyBindingSetup). It invokes its actions when Key is pressed on the element
    /// it is attached to, or on any element inside it, while exactly the Modifiers are held.
    /// </summary>
    public class KeyTrigger : System.Windows.Interactivity.TriggerBase<UIElement>
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(Key), typeof(KeyTrigger), new PropertyMetadata(Key.None));

        public static readonly DependencyProperty ModifiersProperty =
            DependencyProperty.Register("Modifiers", typeof(ModifierKeys), typeof(KeyTrigger), new PropertyMetadata(ModifierKeys.None));

        public Key Key
        {
            get { return (Key)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public ModifierKeys Modifiers
        {
            get { return (ModifierKeys)GetValue(ModifiersProperty); }
            set { SetValue(ModifiersProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += AssociatedObjectKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= AssociatedObjectKeyDown;
            base.OnDetaching();
        }

        private void AssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and the real key in SystemKey.
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            if (key == Key && Keyboard.Modifiers == Modifiers)
            {
                InvokeActions(e);
            }
        }
    }
}
