/*
 * Static Pascal-style helpers for the report code: 1-based substring and search, ASCII character
 * tests, integer powers, fixed-point formatting, stream copying and lookups between identifiers
 * and integers in a map array. Dates are written in invariant culture as {yyyy-MM-dd} or
 * {yyyy-MM-dd,HH:mm:ss}. VarStrToDateTime reads that form back by fixed 1-based positions through
 * Copy, so date writers and the reader must keep the same layout. The class holds no state, and
 * its private constructor keeps it from being created from outside.
 */
namespace AldaTec
{
    using BraviTo;
    using System;
    using System.Globalization;
    using System.IO;

    // Pascal-style helpers of the report engine, strings and positions are 1-based
    public sealed class AldaTec
    {
        private AldaTec()
        {
        }

        // substring from 1-based Index1, clipped to the string, "" when out of range
        public static string Copy(string s, int Index1, int Count)
        {
            // A null s counts as length 0, so it returns "" before Substring is reached. Example:
            // Copy("abcdef", 5, 10) keeps Index1 5, clips Count to 6 - 5 + 1 = 2 and returns "ef".
            // Index1 0 is raised to 1, and Index1 7 returns "".
            int l = (s != null) ? s.Length : 0;
            if (Index1 < 1)
                Index1 = 1;
            if (Index1 > l || Count <= 0)
                return "";
            if (Count > l - Index1 + 1)
                Count = l - Index1 + 1;
            return s.Substring(Index1 - 1, Count);
        }

        // 1-based position of SubStr in s, 0 when not found
        public static int Pos(string SubStr, string s)
        {
            if (string.IsNullOrEmpty(SubStr) || s == null)
                return 0;
            // IndexOf gives -1 when SubStr is absent, so adding 1 maps not-found to 0 and a match
            // at index 0 to 1. The comparison is ordinal, so it is case-sensitive.
            return s.IndexOf(SubStr, StringComparison.Ordinal) + 1;
        }

        public static bool Digit(char c)
        {
            return c >= '0' && c <= '9';
        }

        public static bool Letter(char c)
        {
            // Only ASCII letters count, and ParseControlWord relies on this to find where a
            // control word name ends.
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
        }

        public static string StringOfChar(char c, int n)
        {
            return (n > 0) ? new string(c, n) : "";
        }

        public static int rctypes2int(EkRcTypes t)
        {
            return (int)t;
        }

        public static EkRcTypes int2rctypes(int n)
        {
            return (EkRcTypes)n;
        }

        public static int DataType2Int(EkDataType t)
        {
            return (int)t;
        }

        // replaces the char at 0-based Index0
        public static void StrReplace(ref string s, int Index0, char c)
        {
            // The string is rebuilt through a char array and handed back by ref. An Index0 outside
            // the string throws IndexOutOfRangeException on the array store.
            char[] ca = s.ToCharArray();
            ca[Index0] = c;
            s = new string(ca);
        }

        // x raised to the integer power n, n may be negative
        public static double ipwr(double x, int n)
        {
            // The loop multiplies |n| times, so n = 0 gives 1 and ipwr(2, -3) = 1 / 8 = 0.125.
            // With x = 0 and n < 0 the division gives positive infinity.
            double Result = 1;
            for (int i = Math.Abs(n); i > 0; i--)
                Result = Result * x;
            if (n < 0)
                Result = 1 / Result;
            return Result;
        }

        // Pascal Str(Value:Width:Decimals), '.' as decimal separator
        public static void ProcStr(double Value, int Width, int Decimals, ref string s)
        {
            // Decimals below 0 count as 0, and the result is only padded to Width, never
            // shortened. ProcStr(3.14159, 8, 2) gives "3.14" with four leading spaces, while Width
            // 2 leaves "3.14".
            s = Value.ToString("F" + Math.Max(Decimals, 0).ToString(), CultureInfo.InvariantCulture);
            if (s.Length < Width)
                s = s.PadLeft(Width);
        }

        // true when the formatted number shows only zeros
        public static bool ZeroOut(string s)
        {
            // Only digit characters are looked at, so "-0.00" is true. A string with no digit at
            // all, such as "" or "-", is false.
            bool digits = false;
            foreach (char c in s)
            {
                if (Digit(c))
                {
                    if (c != '0')
                        return false;
                    digits = true;
                }
            }
            return digits;
        }

        // copies Count bytes from the position of Source, Count = 0 copies the whole Source from its start
        public static void CopyStream(Stream Source, Stream Dest, long Count)
        {
            // Count 0 rewinds Source and takes its whole Length, which needs a seekable stream.
            // Any other Count copies from the current position.
            if (Count == 0)
            {
                Source.Seek(0, SeekOrigin.Begin);
                Count = Source.Length;
            }
            byte[] buf = new byte[65536];
            while (Count > 0)
            {
                // Each read asks for at most 64 KiB or the remaining count. A read of 0 ends the
                // loop, so a Source shorter than Count copies only what it has.
                int n = Source.Read(buf, 0, (int)Math.Min(buf.Length, Count));
                if (n <= 0)
                    break;
                Dest.Write(buf, 0, n);
                Count -= n;
            }
        }

        // value of a field read at Eof
        public static object EmptyValue(Type t)
        {
            // Strings give "" instead of null, value types give their default (0, false,
            // DateTime.MinValue), and any other type or a null t gives null.
            if (t == typeof(string))
                return "";
            if (t != null && t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }

        public static bool EkIdentToInt(string Ident, ref int n, EkIdentMapEntry[] Map)
        {
            foreach (EkIdentMapEntry e in Map)
            {
                // string.Compare without options is culture-sensitive and case-sensitive. The
                // first matching entry wins, and n is left untouched when false is returned.
                if (string.Compare(e.Name, Ident) == 0)
                {
                    n = e.Value;
                    return true;
                }
            }
            return false;
        }

        public static bool EkIntToIdent(int n, ref string Ident, EkIdentMapEntry[] Map)
        {
            foreach (EkIdentMapEntry e in Map)
            {
                // When several entries share the value n, the first one's name is returned.
                if (e.Value == n)
                {
                    Ident = e.Name;
                    return true;
                }
            }
            return false;
        }

        // {yyyy-mm-dd}
        public static string DateToVarStr(DateTime d)
        {
            return d.ToString("{yyyy-MM-dd}", CultureInfo.InvariantCulture);
        }

        // {yyyy-mm-dd,hh:mm:ss}
        public static string DateTimeToVarStr(DateTime d)
        {
            return d.ToString("{yyyy-MM-dd,HH:mm:ss}", CultureInfo.InvariantCulture);
        }

        public static DateTime VarStrToDate(string s)
        {
            // Parses the full date-time form and then drops the time of day.
            return VarStrToDateTime(s).Date;
        }

        public static DateTime VarStrToDateTime(string s)
        {
            // In "{yyyy-mm-dd...}", 1-based positions 2..5 hold the year, 7..8 the month and
            // 10..11 the day. Convert.ToInt32 throws on text that is not a number.
            DateTime Result = new DateTime(Convert.ToInt32(Copy(s, 2, 4)), Convert.ToInt32(Copy(s, 7, 2)),
                Convert.ToInt32(Copy(s, 10, 2)));
            // A time is read only when s is longer than 19 chars and has ',' at 0-based 11.
            // Copy(s, 13, 8) then takes "hh:mm:ss" from 0-based 12, just after the comma.
            if (s.Length > 19 && s[11] == ',')
                Result = Result.Add(TimeSpan.Parse(Copy(s, 13, 8), CultureInfo.InvariantCulture));
            return Result;
        }
    }
}
