/*
 * Checks that a TextBox holds a number within an inclusive range. Empty or unparsable text fails,
 * and parsing uses the current culture.
 */
using System;

namespace HeightMapTweak
{
    using System.Windows.Forms;

    static class FormAssist
    {
        static public bool ValidateTextAsInt(TextBox textBox, int min, int max)
        {
            string s = textBox.Text;

            if (String.IsNullOrEmpty(s))
            {
                return false;
            }

            int o;
            if (!Int32.TryParse(s, out o))
            {
                return false;
            }

            // Both bounds are inclusive. With min 1 and max 10, the text "10" passes and "11"
            // fails.
            return !(o < min || o > max);
        }

        static public bool ValidateTextAsFloat(TextBox textBox, float min, float max)
        {
            string s = textBox.Text;

            if (String.IsNullOrEmpty(s))
            {
                return false;
            }

            float o;
            if (!Single.TryParse(s, out o))
            {
                return false;
            }

            return !(o < min || o > max);
        }
    }
}
