using System.Collections.Generic;
using System.Windows.Input;

namespace IECTerminal18.Input
{
    /// <summary>
    /// A gesture of one or more key sequences, e.g. "Ctrl+K, Ctrl+C" has two. Made by
    /// MultiKeyGestureConverter; MefBootstrapper binds the first key of the first sequence.
    /// </summary>
    public class MultiKeyGesture
    {
        public MultiKeyGesture(IList<KeySequence> keySequences)
        {
            KeySequences = keySequences;
        }

        public IList<KeySequence> KeySequences { get; private set; }
    }

    /// <summary>
    /// The modifiers held and the keys pressed in one step of a gesture, e.g. "Ctrl+Shift+F5".
    /// </summary>
    public class KeySequence
    {
        public KeySequence(ModifierKeys modifiers, IList<Key> keys)
        {
            Modifiers = modifiers;
            Keys = keys;
        }

        public ModifierKeys Modifiers { get; private set; }

        public IList<Key> Keys { get; private set; }
    }
}
