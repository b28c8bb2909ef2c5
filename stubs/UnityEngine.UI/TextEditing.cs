// Stand-in for Unity UI: shared typing logic of InputField and TMP_InputField (characters from Input.inputString).
using System;
using System.Text;

namespace UnityEngine.UI
{
    internal static class TextEditing
    {
        public enum Result
        {
            None,
            Submit,
            Cancel
        }

        // Applies typed characters ('\b' deletes, '\n' submits unless multiline-newline, ESC cancels).
        public static Result Apply(ref string text, ref int caret, string typed, int characterLimit, bool newlineInserts, Func<string, int, char, char> validate)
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
                    if (newlineInserts)
                    {
                        sb.Insert(caret++, '\n');
                        continue;
                    }
                    result = Result.Submit;
                    break;
                }
                if (ch == (char)27)
                {
                    result = Result.Cancel;
                    break;
                }
                if (characterLimit > 0 && sb.Length >= characterLimit) continue;
                char accepted = validate(sb.ToString(), caret, ch);
                if (accepted == 0) continue;
                sb.Insert(caret++, accepted);
            }
            text = sb.ToString();
            return result;
        }

        // Validation by Unity's content types (the numbering is shared by InputField and TMP_InputField).
        public static char Validate(int contentType, string current, int pos, char ch)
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
