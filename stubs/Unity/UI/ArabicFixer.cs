// Stand-in for the ArabicSupport package's ArabicFixer: Persian/Arabic shaping for display (package not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        const int L = 0, R = 1, Neutral = 2, Attached = 3;

        // letter -> (its isolated presentation form, then final, initial, medial; how many of those
        // it has: 1 joins nothing, 2 joins only the letter before, 4 joins both sides).
        // First 0: joins both sides but keeps its own code (tatweel).
        static readonly Dictionary<char, (int First, int Count)> Forms = BuildForms();

        static readonly Dictionary<char, int> LamAlef = new Dictionary<char, int>
        {
            ['\u0622'] = 0xFEF5, ['\u0623'] = 0xFEF7, ['\u0625'] = 0xFEF9, ['\u0627'] = 0xFEFB,
        };

        const string Mirrored = "()[]{}<>«»";

        static Dictionary<char, (int, int)> BuildForms()
        {
            var forms = new Dictionary<char, (int, int)>();
            // Presentation Forms-B hold hamza..ghain (U+0621..063A), then feh..yeh (U+0641..064A),
            // in letter order from U+FE80.
            const string counts = "12222424244444222244444444" + "4444444224";
            int form = 0xFE80;
            for (int i = 0; i < counts.Length; i++)
            {
                int n = counts[i] - '0';
                forms[(char)(i < 26 ? 0x0621 + i : 0x0641 + i - 26)] = (form, n);
                form += n;
            }
            forms['\u067E'] = (0xFB56, 4); // peh
            forms['\u0686'] = (0xFB7A, 4); // tcheh
            forms['\u0698'] = (0xFB8A, 2); // jeh
            forms['\u06A9'] = (0xFB8E, 4); // keheh
            forms['\u06AF'] = (0xFB92, 4); // gaf
            forms['\u06CC'] = (0xFBFC, 4); // farsi yeh
            forms['\u0640'] = (0, 4);      // tatweel
            return forms;
        }

        public static string Fix(string text) => Fix(text, false, false);

        public static string Fix(string text, bool showTashkeel, bool useHinduNumbers)
        {
            if (string.IsNullOrEmpty(text)) return text ?? "";
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i], end = line.EndsWith('\r') ? "\r" : "";
                lines[i] = Reorder(Shape(line.Substring(0, line.Length - end.Length), showTashkeel, useHinduNumbers)) + end;
            }
            return string.Join("\n", lines);
        }

        static bool IsTashkeel(char c) => (c >= '\u064B' && c <= '\u0652') || c == '\u0670';

        static bool IsMark(char c) => CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;

        // Marks and zero-width joiners/non-joiners stay with the character before them.
        static bool IsAttached(char c) => IsMark(c) || c == '\u200C' || c == '\u200D';

        static bool IsRtl(char c) =>
            (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFC');

        // The nearest character that is not a mark, stepping from i; -1 when there is none.
        static int Neighbour(List<char> s, int i, int step)
        {
            for (i += step; i >= 0 && i < s.Count; i += step)
                if (!IsMark(s[i])) return i;
            return -1;
        }

        static bool JoinsBoth(List<char> s, int i) => i >= 0 && Forms.TryGetValue(s[i], out var f) && f.Count == 4;

        static bool Joins(List<char> s, int i) => i >= 0 && Forms.TryGetValue(s[i], out var f) && f.Count > 1;

        // Logical order in, each letter replaced by its contextual form.
        static List<char> Shape(string line, bool showTashkeel, bool useHinduNumbers)
        {
            var s = new List<char>(line.Length);
            foreach (char c in line)
                if (showTashkeel || !IsTashkeel(c))
                    s.Add(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u06F0' + c - '0') : c);

            var shaped = new List<char>(s.Count);
            for (int i = 0; i < s.Count; i++)
            {
                char c = s[i];
                if (!Forms.TryGetValue(c, out var f))
                {
                    shaped.Add(c);
                    continue;
                }
                int next = Neighbour(s, i, 1);
                bool joinsPrev = f.Count > 1 && JoinsBoth(s, Neighbour(s, i, -1));
                if (c == '\u0644' && next >= 0 && LamAlef.TryGetValue(s[next], out int ligature))
                {
                    shaped.Add((char)(ligature + (joinsPrev ? 1 : 0)));
                    for (int j = i + 1; j < next; j++) shaped.Add(s[j]);
                    i = next;
                    continue;
                }
                bool joinsNext = f.Count == 4 && Joins(s, next);
                int form = joinsPrev ? (joinsNext ? 3 : 1) : (joinsNext ? 2 : 0);
                shaped.Add(f.First == 0 ? c : (char)(f.First + form));
            }
            return shaped;
        }

        // Display order (left to right) of a right-to-left line: runs are laid out from the right,
        // right-to-left runs reversed (marks kept after their letter, brackets mirrored), Latin
        // words and numbers kept readable. Neutrals between two left-to-right runs join them.
        // A line without right-to-left letters is left as it is.
        static string Reorder(List<char> s)
        {
            int n = s.Count;
            var dir = new int[n];
            for (int i = 0; i < n; i++)
            {
                char c = s[i];
                dir[i] = IsAttached(c) ? (i > 0 ? dir[i - 1] : Neutral)
                    : char.IsDigit(c) ? L : IsRtl(c) ? R : char.IsLetter(c) ? L : Neutral;
            }
            if (Array.IndexOf(dir, R) < 0) return new string(s.ToArray());

            for (int i = 0; i < n; i++)
            {
                if (dir[i] != Neutral) continue;
                int j = i;
                while (j < n && dir[j] == Neutral) j++;
                int d = i > 0 && dir[i - 1] == L && j < n && dir[j] == L ? L : R;
                for (int k = i; k < j; k++) dir[k] = d;
                i = j - 1;
            }

            var sb = new StringBuilder(n);
            for (int end = n; end > 0;)
            {
                int start = end - 1;
                while (start > 0 && dir[start - 1] == dir[end - 1]) start--;
                if (dir[start] == L)
                    for (int k = start; k < end; k++) sb.Append(s[k]);
                else
                    for (int k = end; k > start;)
                    {
                        int b = k - 1;
                        while (b > start && IsAttached(s[b])) b--;
                        int m = Mirrored.IndexOf(s[b]);
                        sb.Append(m >= 0 ? Mirrored[m ^ 1] : s[b]);
                        for (int a = b + 1; a < k; a++) sb.Append(s[a]);
                        k = b;
                    }
                end = start;
            }
            return sb.ToString();
        }
    }
}
