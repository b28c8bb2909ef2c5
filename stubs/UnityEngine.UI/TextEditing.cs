// Stand-in for Unity UI: shared typing logic of InputField and TMP_InputField (characters from Input.inputString).
using System.Text;

namespace UnityEngine.UI
{
    internal static class TextEditing
    {
        // Takes the keyboard from the field that has it.
        internal static System.Action unfocusFocused;

        public enum Result
        {
            None,
            Submit,
            Cancel
        }

        // Applies typed characters ('\b' deletes, '\n' submits, ESC cancels), validated by the content type.
        public static Result Apply(ref string text, ref int caret, string typed, int contentType)
        {
            StringBuilder sb = new StringBuilder(text);
            caret = Mathf.Clamp(caret, 0, sb.Length);
            Result result = Result.None;
            foreach (char ch in typed)
            {
                if (ch == '\b')
                {
                    if (caret > 0)
                    {
                        sb.Remove(caret - 1, 1);
                        caret--;
                    }
                    continue;
                }
                if (ch == '\n' || ch == '\r')
                {
                    result = Result.Submit;
                    break;
                }
                if (ch == (char)27)
                {
                    result = Result.Cancel;
                    break;
                }
                char accepted = Validate(contentType, sb.ToString(), caret, ch);
                if (accepted == 0) continue;
                sb.Insert(caret++, accepted);
            }
            text = sb.ToString();
            return result;
        }

        // Validation by Unity's content types (the numbering is shared by InputField and TMP_InputField).
        private static char Validate(int contentType, string current, int pos, char ch)
        {
            switch (contentType)
            {
                case 2: // IntegerNumber
                    if (ch >= '0' && ch <= '9') return ch;
                    return ch == '-' && pos == 0 && !current.Contains("-") ? ch : (char)0;
                case 8: // Pin
                    return ch >= '0' && ch <= '9' ? ch : (char)0;
                case 3: // DecimalNumber
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !current.Contains("-")) return ch;
                    return (ch == '.' || ch == ',') && !current.Contains(".") && !current.Contains(",") ? ch : (char)0;
                case 4: // Alphanumeric
                    return char.IsLetterOrDigit(ch) ? ch : (char)0;
                case 5: // Name
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : (char)0;
                case 6: // EmailAddress
                    return char.IsLetterOrDigit(ch) || "@.-_+!#$%&'*/=?^`{|}~".IndexOf(ch) >= 0 ? ch : (char)0;
                default:
                    return ch < ' ' ? (char)0 : ch;
            }
        }
    }
}
