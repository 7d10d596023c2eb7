// Stand-in for the ArabicSupport asset's ArabicFixerTool (the asset is not available): shapes a line of
// Arabic into contextual presentation forms (with the lam-alef ligatures) and orders it right to left,
// keeping runs of Latin letters and digits left to right.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public class ArabicFixerTool
    {
        public static bool showTashkeel = true;
        public static bool useHinduNumbers = false;

        // Letter -> first presentation form (isolated); the forms follow as final, initial, medial.
        // Letters marked right-joining have only isolated and final forms.
        static readonly Dictionary<char, int> forms = new Dictionary<char, int>();
        static readonly HashSet<char> rightJoining = new HashSet<char>();

        static ArabicFixerTool()
        {
            string letters = "\u0621\u0622\u0623\u0624\u0625\u0626\u0627\u0628\u0629\u062A\u062B\u062C\u062D\u062E\u062F\u0630\u0631\u0632\u0633\u0634\u0635\u0636\u0637\u0638\u0639\u063A";
            string right = "\u0621\u0622\u0623\u0624\u0625\u0627\u0629\u062F\u0630\u0631\u0632\u0648\u0649\u0698";
            int form = 0xFE80;
            foreach (char c in letters)
            {
                forms[c] = form;
                form += c == '\u0621' ? 1 : right.IndexOf(c) >= 0 ? 2 : 4;
            }
            form = 0xFED1;
            foreach (char c in "\u0641\u0642\u0643\u0644\u0645\u0646\u0647\u0648\u0649\u064A")
            {
                forms[c] = form;
                form += right.IndexOf(c) >= 0 ? 2 : 4;
            }
            forms['\u067E'] = 0xFB56; forms['\u0686'] = 0xFB7A; forms['\u0698'] = 0xFB8A;
            forms['\u06A9'] = 0xFB8E; forms['\u06AF'] = 0xFB92; forms['\u06CC'] = 0xFBFC;
            foreach (char c in right) rightJoining.Add(c);
        }

        static bool joinsForward(char c)
        {
            return forms.ContainsKey(c) && c != '\u0621' && !rightJoining.Contains(c);
        }

        static int lamAlef(char c)
        {
            switch (c)
            {
                case '\u0622': return 0xFEF5;
                case '\u0623': return 0xFEF7;
                case '\u0625': return 0xFEF9;
                case '\u0627': return 0xFEFB;
            }
            return 0;
        }

        public static string FixLine(string str)
        {
            var letters = new List<char>();
            foreach (char c in str)
            {
                if (!showTashkeel && c >= '\u064B' && c <= '\u0652') continue;
                letters.Add(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
            }

            var shaped = new List<char>();
            for (int i = 0; i < letters.Count; i++)
            {
                char c = letters[i];
                if (!forms.ContainsKey(c))
                {
                    shaped.Add(c);
                    continue;
                }
                bool joinPrev = i > 0 && joinsForward(letters[i - 1]);
                int ligature = c == '\u0644' && i + 1 < letters.Count ? lamAlef(letters[i + 1]) : 0;
                if (ligature != 0)
                {
                    shaped.Add((char)(ligature + (joinPrev ? 1 : 0)));
                    i++;
                    continue;
                }
                bool joinNext = joinsForward(c) && i + 1 < letters.Count && forms.ContainsKey(letters[i + 1]);
                int offset = c == '\u0621' ? 0 : joinPrev ? (joinNext ? 3 : 1) : (joinNext ? 2 : 0);
                shaped.Add((char)(forms[c] + offset));
            }

            // Right to left, with runs of Latin letters and digits turned back to read left to right.
            shaped.Reverse();
            var sb = new StringBuilder();
            for (int i = 0; i < shaped.Count; )
            {
                int j = i;
                while (j < shaped.Count && isLeftToRight(shaped[j])) j++;
                if (j == i)
                {
                    sb.Append(shaped[i++]);
                    continue;
                }
                for (int k = j - 1; k >= i; k--) sb.Append(shaped[k]);
                i = j;
            }
            return sb.ToString();
        }

        static bool isLeftToRight(char c)
        {
            return c < 0x0590 && char.IsLetterOrDigit(c) || c >= '\u0660' && c <= '\u0669' || c == '.' || c == ',';
        }
    }
}
