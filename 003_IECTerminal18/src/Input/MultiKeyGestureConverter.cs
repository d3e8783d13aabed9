/*
 * Parses gesture text for XAML into a MultiKeyGesture by splitting it twice: on ',' into
 * sequences, then on '+' into parts. Modifier parts are OR-ed into one ModifierKeys value, and
 * every other part goes through a shared KeyConverter. For example, "Ctrl+K, Ctrl+C" yields two
 * sequences, each Control with keys [K] and [C] respectively. A sequence or a whole text without a
 * key throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace IECTerminal18.Input
{
    /// <summary>
    /// Turns a text such as "Ctrl+S", "Alt+Shift+F5" or "Ctrl+K, Ctrl+C" into a MultiKeyGesture.
    /// Sequences are separated by ',' and the parts of a sequence by '+'; Ctrl (Control), Shift,
    /// Alt and Win (Windows) are modifiers, every other part is a key name as KeyConverter reads
    /// it. An unknown key name throws.
    /// </summary>
    public class MultiKeyGestureConverter : TypeConverter
    {
        /// <summary>
        /// A single static converter serves every conversion.
        /// </summary>
        private static readonly KeyConverter _KeyConverter = new KeyConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are parsed here; other source types are left to the base converter.
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            List<KeySequence> sequences = new List<KeySequence>();
            // Empty entries are dropped, so a trailing comma as in "Ctrl+S," still gives one
            // sequence.
            foreach (string sequenceText in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ModifierKeys modifiers = ModifierKeys.None;
                List<Key> keys = new List<Key>();
                // Parts are trimmed, so "Ctrl + S" works; because '+' separates parts, the plus
                // key cannot be written as "+".
                foreach (string part in sequenceText.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = part.Trim();
                    // Upper-casing makes modifier names case-insensitive, so "ctrl" and "Control"
                    // both match.
                    switch (name.ToUpperInvariant())
                    {
                        case "CTRL":
                        case "CONTROL":
                            // OR-ing means a repeated modifier counts once: "Ctrl+Ctrl+S" is
                            // Control with S.
                            modifiers |= ModifierKeys.Control;
                            break;
                        case "SHIFT":
                            modifiers |= ModifierKeys.Shift;
                            break;
                        case "ALT":
                            modifiers |= ModifierKeys.Alt;
                            break;
                        case "WIN":
                        case "WINDOWS":
                            modifiers |= ModifierKeys.Windows;
                            break;
                        default:
                            // An unknown key name makes KeyConverter throw, which aborts the whole
                            // conversion.
                            keys.Add((Key)_KeyConverter.ConvertFrom(context, CultureInfo.InvariantCulture, name));
                            break;
                    }
                }
                // A sequence of modifiers only, such as "Ctrl+Shift", is rejected.
                if (keys.Count == 0)
                {
                    throw new NotSupportedException(string.Format("The key gesture \"{0}\" names no key.", text));
                }
                sequences.Add(new KeySequence(modifiers, keys));
            }
            // Reached for text that is empty or consists only of commas.
            if (sequences.Count == 0)
            {
                throw new NotSupportedException(string.Format("The key gesture \"{0}\" names no key.", text));
            }
            return new MultiKeyGesture(sequences);
        }
    }
}
