using BraviTo;  //constants, classes
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;  //for design time editors
using System.Text;

namespace AldaTec
{
  // colour as 0x00BBGGRR
  public enum EkColorType
  {
  }

  public static class EkSourceType
  {
    public const int DataReader = 6;  // IDataReader, forward only: a scan reads on
  }

  // codes of fldnum
  public enum EkFieldType
  {
    EK_FLD_FIELD = -2,
    EK_FLD_UDF = 1
  }

  // scan functions that EkRules does not define: no function id takes these values
  public enum EkUdfFtinfo
  {
    UDFSCANDISP = -101,
    UDFISEQUAL = -102,
    UDFISLIKE = -103,
    UDFLOOKUP = -104
  }

  // rows of EkRules.EkBaseLangControl for the if-blocks
  public static class EkRtfScanTypes
  {
    public const int ScIf = EkRules.eklngIf;
    public const int ScElse = EkRules.eklngElse;
    public const int ScElsIf = EkRules.eklngElsIf;
  }

  //############################# EKBASERTFREPORT BEGIN ##############################################
  /// <summary>
  /// RTF side of the report: template scanner, RTF tables and RTF output
  /// </summary>
  [ToolboxItem(false)]
  public abstract class EkBaseRTFReport : EkBaseReport
  {
    protected internal const int usUDFIIF = -62;  //IIF
    protected internal const int usUDFIIFTest = -66;
    protected internal const int usUDFIIFTrue = -67;
    protected internal const int usUDFIIFFalse = -68;

    /// <summary>
    /// GetNextReportField sets this at the first \trowd or \intbl and clears it at \row. Each row
    /// is therefore wrapped in one CmSaveTableBegin and CmSaveTableEnd pair.
    /// </summary>
    internal bool FInTable;  //inside a table row (while compiling and while printing)
    internal ushort FLang;

    internal bool FeoDotAsColon, FeoClearMissedFields, FeoGraphicsWmfCompatible, FeoKeepFrtfPar,
      FeoNumericFormatClearZero;

    //RTF tables of the template
    internal EkFontStringList FRTFFont;
    /// <summary>
    /// CmReadColorTable fills this in the same loop as FDocColorTable: each entry text, ';'
    /// included, sits at the same index as its parsed RGB value.
    /// </summary>
    internal EkColorStringList FRTFColor;
    internal ArrayList FRTFStyle;
    internal ArrayList FRTFDocInfo;
    internal bool FIsFontTable, FIsColorTable, FIsStyle, FIsDocInfo;
    /// <summary>
    /// Each CmReadColorTable replaces this array instead of appending to it. ColorTable and
    /// ColorCount read the same array and count.
    /// </summary>
    internal EkColor[] FDocColorTable;
    internal int FDocColorCount;
    /// <summary>
    /// Stays null until the first SaveToOutTable, which grows it by one record per call.
    /// </summary>
    internal EkOutTabRec[] FOutTab;

    //\ucN of the current group and of the enclosing ones
    internal int FUnicodeSkipCount;
    internal EkIntStack FUcStack;

    public EkBaseRTFReport(IContainer Container)
      : base(Container)
    {
      FLang = EkLangID.wdEnglishUS;
      FUnicodeSkipCount = 1;
      FUcStack = new EkIntStack();
    }

    public virtual void Destroy()
    {
      Dispose();
    }

    #region Properties

    public bool eoDotAsColon { get { return FeoDotAsColon; } set { FeoDotAsColon = value; } }

    public bool eoClearMissedFields { get { return FeoClearMissedFields; } set { FeoClearMissedFields = value; } }

    public bool eoGraphicsWmfCompatible { get { return FeoGraphicsWmfCompatible; } set { FeoGraphicsWmfCompatible = value; } }

    public bool eoKeepFrtfPar { get { return FeoKeepFrtfPar; } set { FeoKeepFrtfPar = value; } }

    public bool eoNumericFormatClearZero { get { return FeoNumericFormatClearZero; } set { FeoNumericFormatClearZero = value; } }

    [Editor(typeof(LangEditor), typeof(UITypeEditor))]
    public ushort Lang { get { return FLang; } set { FLang = value; } }

    protected internal bool InTable { get { return FInTable; } set { FInTable = value; } }

    protected internal EkFontStringList RTFFont { get { return FRTFFont; } set { FRTFFont = value; } }

    protected internal EkColorStringList RTFColor { get { return FRTFColor; } set { FRTFColor = value; } }

    protected internal ArrayList RTFStyle { get { return FRTFStyle; } set { FRTFStyle = value; } }

    protected internal ArrayList RTFDocInfo { get { return FRTFDocInfo; } set { FRTFDocInfo = value; } }

    protected internal bool IsFontTable { get { return FIsFontTable; } set { FIsFontTable = value; } }

    protected internal bool IsColorTable { get { return FIsColorTable; } set { FIsColorTable = value; } }

    protected internal bool IsStyle { get { return FIsStyle; } set { FIsStyle = value; } }

    protected internal bool IsDocInfo { get { return FIsDocInfo; } set { FIsDocInfo = value; } }

    protected internal EkColor[] DocColorTable { get { return FDocColorTable; } set { FDocColorTable = value; } }

    protected internal int DocColorCount { get { return FDocColorCount; } set { FDocColorCount = value; } }

    /// <summary>
    /// Read-only aliases of DocColorTable and DocColorCount.
    /// </summary>
    protected internal EkColor[] ColorTable { get { return FDocColorTable; } }

    protected internal int ColorCount { get { return FDocColorCount; } }

    protected internal EkOutTabRec[] OutTab { get { return FOutTab; } set { FOutTab = value; } }

    protected internal int UnicodeSkipCount { get { return FUnicodeSkipCount; } set { FUnicodeSkipCount = value; } }

    protected internal EkIntStack UcStack { get { return FUcStack; } }

    #endregion

    #region Quotes
    protected internal override bool LeftQuote(char c)
    {
      return c == '"' || c == '\'';
    }

    protected internal override bool RightQuote(char lc, char rc)
    {
      return lc == rc;
    }

    protected internal override bool IsQuoted(string s)
    {
      int l = (s != null) ? s.Length : 0;
      // The string must be at least 2 chars long with the same quote at both ends. 'a' and "" are
      // quoted; 'a" and a lone ' are not.
      return l > 1 && LeftQuote(s[0]) && RightQuote(s[0], s[l - 1]);
    }
    #endregion

    #region Template scanner

    protected internal char TemplateChar(int p)
    {
      // p is 1-based into the Lent bytes of PFile, and each byte becomes the char with the same
      // code. Positions outside 1..Lent give '\0', so look-ahead such as TemplateChar(i + 1) at
      // the end needs no bounds check.
      return (p >= 1 && p <= Lent) ? (char)PFile[p - 1] : '\0';
    }

    protected internal string TemplateText(int p, int Count)
    {
      StringBuilder sb = new StringBuilder();
      // The result is clipped at Lent, so TemplateText(i, 13) near the end returns fewer than 13
      // chars.
      for (int i = p; i < p + Count && i <= Lent; i++)
        sb.Append((char)PFile[i - 1]);
      return sb.ToString();
    }

    /// <summary>
    /// Reads the control word at the backslash s[i]: its name, its parameter,
    /// returns the index after it and after its delimiting space
    /// </summary>
    protected internal int ParseControlWord(string s, int i, out string Word, out string Param)
    {
      // Example: s = "\fs24 x", i = 0. Word is "fs", Param is "24", the space is skipped and 6 is
      // returned. The result is an index into s, so callers that pass a TemplateText slice add its
      // start to it.
      int j = i + 1;
      while (j < s.Length && AldaTec.Letter(s[j]))
        j++;
      Word = s.Substring(i + 1, j - i - 1);
      int k = j;
      // A '-' is part of the parameter only when a digit follows it, so "\li-720" gives Param
      // "-720". A backslash followed by a non-letter gives an empty Word.
      if (k + 1 < s.Length && s[k] == '-' && AldaTec.Digit(s[k + 1]))
        k++;
      while (k < s.Length && AldaTec.Digit(s[k]))
        k++;
      Param = s.Substring(j, k - j);
      if (k < s.Length && s[k] == ' ')
        k++;
      return k;
    }

    /// <summary>
    /// Keeps \ucN per group: "{" saves the current count, "}" takes back the enclosing group's
    /// </summary>
    protected internal void TrackGroup(char c)
    {
      // A '}' with an empty stack leaves the count unchanged instead of popping.
      if (c == '{')
        UcStack.Push(UnicodeSkipCount);
      else if (c == '}' && UcStack.Count > 0)
        UnicodeSkipCount = UcStack.Pop();
    }

    /// <summary>
    /// Position after the group that starts with "{" at p
    /// </summary>
    protected internal int GroupEnd(int p)
    {
      // A backslash skips the next char, so \{ and \} do not change the level. For "{a{b}c}" the
      // level runs 1, 2, 1, 0 and the position after the last '}' is returned. A group that never
      // closes gives Lent + 1.
      int level = 0;
      int i = p;
      while (i <= Lent)
      {
        char c = TemplateChar(i);
        if (c == '\\')
          i++;
        else if (c == '{')
          level++;
        else if (c == '}')
        {
          level--;
          if (level == 0)
            return i + 1;
        }
        i++;
      }
      return Lent + 1;
    }

    protected internal void CmSaveTableItem(int id, ref string s)
    {
      // Called with Pnt already moved past the group, so CmSaveItemInfo receives the group's end
      // position.
      CmSaveItemInfo(id, 1, Pnt);
      CmStream.Write(CmStoreString(ref s));
      CmSaveItemPos();
    }

    /// <summary>
    /// Scans the template from Pnt to the next field \\...\\, saves the text before it as a block item,
    /// the font, colour, style and info tables and the table rows as their items, returns the field's raw RTF
    /// </summary>
    protected internal string GetNextReportField()
    {
      int i = Pnt;
      string w, p;
      while (i <= Lent)
      {
        char c = TemplateChar(i);
        if (c == '{')
        {
          // 13 chars cover "{\" plus "stylesheet", the longest of the four names, plus one
          // delimiter. A "{\*" head parses to an empty Word and gets id 0.
          string head = TemplateText(i, 13);
          int id = 0;
          if (head.StartsWith("{\\"))
          {
            ParseControlWord(head, 1, out w, out p);
            id = (w == "fonttbl") ? -17 : (w == "colortbl") ? -18 : (w == "stylesheet") ? -19 : (w == "info") ? -20 : 0;
          }
          if (id != 0)
          {
            int e = GroupEnd(i);
            Pnt = i;
            CmSaveBlocItem();
            string s = TemplateText(i, e - i);
            Pnt = e;
            CmSaveTableItem(id, ref s);
            i = e;
            continue;
          }
          TrackGroup(c);
          i++;
        }
        else if (c == '}')
        {
          TrackGroup(c);
          i++;
        }
        else if (c == '\\' && TemplateChar(i + 1) == '\\')
        {
          // Inside the field a backslash and the char after it are stepped over together. A
          // control word such as "\b " inside the field therefore does not end the field; the
          // first two adjacent backslashes do.
          int j = i + 2;
          while (j < Lent && !(TemplateChar(j) == '\\' && TemplateChar(j + 1) == '\\'))
            j += (TemplateChar(j) == '\\') ? 2 : 1;
          // With no closing pair before Lent, the opening pair is treated as plain text and the
          // scan goes on two chars later.
          if (j >= Lent)
          {
            i += 2;
            continue;
          }
          // Example: in "ab\\x\\cd", i = 3 and j = 6, so the block ends before position 3, KwdPnt
          // is 3, the returned field is "x" and Pnt becomes 8, on 'c'.
          Pnt = i;
          CmSaveBlocItem();
          KwdPnt = i;
          Pnt = j + 2;
          return TemplateText(i + 2, j - i - 2);
        }
        else if (c == '\\' && AldaTec.Letter(TemplateChar(i + 1)))
        {
          // At most 40 chars are parsed, and k is the template position after the word and its
          // delimiting space.
          int k = i + ParseControlWord(TemplateText(i, 40), 0, out w, out p);
          if (w == "uc" && p.Length > 0)
            UnicodeSkipCount = Convert.ToInt32(p);
          // The first \trowd or \intbl outside a table ends the current block just before the word
          // and saves a table-begin item. Repeats inside the table change nothing.
          if ((w == "trowd" || w == "intbl") && !InTable)
          {
            Pnt = i;
            CmSaveBlocItem();
            CmSaveTableBegin();
            InTable = true;
          }
          else if (w == "row" && InTable)
          {
            // The block is cut after \row and its space, so the row mark belongs to the table's
            // last block.
            Pnt = k;
            CmSaveBlocItem();
            CmSaveTableEnd();
            InTable = false;
          }
          i = k;
        }
        else if (c == '\\')
          i += 2;
        else
          i++;
      }
      // Past the last field, the rest of the template is saved as the final block and "" is
      // returned.
      Pnt = Lent + 1;
      CmSaveBlocItem();
      return "";
    }

    /// <summary>
    /// Splits the raw RTF of a field into its plain text and its control words and braces
    /// </summary>
    protected internal void CutRtString(string s, ref string field, ref string fmt)
    {
      StringBuilder f = new StringBuilder();
      StringBuilder m = new StringBuilder();
      int skip = 0;
      int i = 0;
      string w, p;
      while (i < s.Length)
      {
        char c = s[i];
        char n = (i + 1 < s.Length) ? s[i + 1] : '\0';
        if (c == '\\' && AldaTec.Letter(n))
        {
          int k = ParseControlWord(s, i, out w, out p);
          if (w == "u" && p.Length > 0)
          {
            f.Append((char)(ushort)Convert.ToInt16(p));
            // Control words and braces are handled before the skip check, so they neither use up
            // nor reset this count.
            skip = UnicodeSkipCount;
          }
          else if (w == "lquote" || w == "rquote")
            f.Append('\'');
          else if (w == "ldblquote" || w == "rdblquote")
            f.Append('"');
          else
          {
            if (w == "uc" && p.Length > 0)
              UnicodeSkipCount = Convert.ToInt32(p);
            m.Append('\\').Append(w).Append(p).Append(' ');
          }
          i = k;
          continue;
        }
        // The group is copied whole to fmt, so none of its text reaches field and none of its
        // braces touch UcStack.
        if (c == '{' && n == '\\' && i + 2 < s.Length && s[i + 2] == '*')
        {
          //ignorable destination such as a bookmark: kept whole
          int level = 0;
          int j = i;
          for (; j < s.Length; j++)
          {
            if (s[j] == '\\')
              j++;
            else if (s[j] == '{')
              level++;
            else if (s[j] == '}' && --level == 0)
              break;
          }
          // An unclosed group runs to the end of s; Math.Min keeps j inside the string.
          j = Math.Min(j + 1, s.Length);
          m.Append(s, i, j - i);
          i = j;
          continue;
        }
        if (c == '{' || c == '}')
        {
          m.Append(c);
          TrackGroup(c);
          i++;
          continue;
        }
        // Raw CR and LF are not content in RTF and are dropped.
        if (c == '\r' || c == '\n')
        {
          i++;
          continue;
        }
        if (skip > 0)
        {
          skip--;
          i += (c == '\\' && n == '\'') ? 4 : (c == '\\') ? 2 : 1;
          continue;
        }
        if (c == '\\' && n == '\'')
        {
          // The two hex digits sit at 1-based i + 3 and i + 4, just after the backslash and the
          // quote.
          byte b = Convert.ToByte(AldaTec.Copy(s, i + 3, 2), 16);
          // With a single-byte write encoding the byte goes through chr; otherwise it is used
          // directly as the char with that code.
          f.Append(FWriteEncoding.IsSingleByte ? chr(b) : (char)b);
          i += 4;
        }
        else if (c == '\\' && (n == '\\' || n == '{' || n == '}'))
        {
          // \\, \{ and \} become the literal char.
          f.Append(n);
          i += 2;
        }
        else if (c == '\\' && n == '~')
        {
          // \~, the RTF non-breaking space, becomes an ordinary space.
          f.Append(' ');
          i += 2;
        }
        else if (c == '\\')
        {
          // Other symbol escapes, such as \- or \_, stay in fmt.
          m.Append(c).Append(n);
          i += 2;
        }
        else
        {
          f.Append(c);
          i++;
        }
      }
      field = f.ToString();
      fmt = m.ToString();
    }

    /// <summary>
    /// After a command: when only control words, braces and white space stand before the next \par,
    /// moves Pnt past that \par and returns what was passed over, else returns ""
    /// </summary>
    protected internal string KillPar()
    {
      int i = Pnt;
      string w, p;
      while (i <= Lent)
      {
        char c = TemplateChar(i);
        // White space and braces may stand between the command and its \par, and a {\* group is
        // jumped over whole with GroupEnd.
        if (c == ' ' || c == '\r' || c == '\n' || c == '\t' || c == '{' || c == '}')
        {
          if (c == '{' && TemplateChar(i + 1) == '\\' && TemplateChar(i + 2) == '*')
            i = GroupEnd(i);
          else
            i++;
          continue;
        }
        if (c == '\\' && TemplateChar(i + 1) == '*')
        {
          i += 2;
          continue;
        }
        // A text char, or an escape that is not a control word, means more than the command stands
        // on the line, so nothing is removed.
        if (!(c == '\\' && AldaTec.Letter(TemplateChar(i + 1))))
          break;
        int k = i + ParseControlWord(TemplateText(i, 40), 0, out w, out p);
        // Cell and row words stop the search, so Pnt stays where it was and "" is returned.
        if (w == "cell" || w == "nestcell" || w == "row" || w == "trowd")
          break;
        if (w == "par")
        {
          // The passed-over span is replayed through TrackGroup, because the scan itself did not
          // track braces and Pnt now jumps past them. Example: "}\par x" returns "}" and leaves
          // Pnt on 'x'.
          string s = TemplateText(Pnt, i - Pnt);
          foreach (char b in s)
            TrackGroup(b);
          Pnt = k;
          return s;
        }
        i = k;
      }
      return "";
    }
    #endregion

    #region RTF tables

    // groups that stand directly inside the group s
    protected internal ArrayList InnerGroups(string s)
    {
      // Every group at nesting level 2 of s is collected as text, with deeper groups kept inside
      // it. Escapes are copied together with their next char, so escaped braces do not change the
      // level, and CR and LF are dropped. "{\fonttbl{\f0 A;}{\f1 B;}}" gives "{\f0 A;}" and "{\f1
      // B;}".
      ArrayList Result = new ArrayList();
      StringBuilder g = new StringBuilder();
      int level = 0;
      for (int i = 0; i < s.Length; i++)
      {
        char c = s[i];
        if (c == '\r' || c == '\n')
          continue;
        if (level >= 2)
          g.Append(c);
        if (c == '\\' && i + 1 < s.Length)
        {
          if (level >= 2)
            g.Append(s[i + 1]);
          i++;
        }
        else if (c == '{')
        {
          level++;
          if (level == 2)
            g.Append(c);
        }
        else if (c == '}')
        {
          level--;
          if (level == 1)
          {
            Result.Add(g.ToString());
            g.Length = 0;
          }
        }
      }
      return Result;
    }

    protected internal void CmReadFontTable()
    {
      string s = "";
      CmReadRawItem(ref s);
      // The groups are appended, so a second font table adds to the entries already read.
      RTFFont.AddRange(InnerGroups(s));
      IsFontTable = true;
    }

    protected internal void CmReadColorTable()
    {
      string s = "";
      CmReadRawItem(ref s);
      s = s.Replace("\r", "").Replace("\n", "");
      // Copy from 1-based 11 skips the 10 chars of "{\colortbl", and a count of LastIndexOf('}') -
      // 10 stops just before the last '}'. "{\colortbl;\red255\green0\blue0;}" leaves
      // ";\red255\green0\blue0;".
      s = AldaTec.Copy(s, 11, s.LastIndexOf('}') - 10);  //after "{\colortbl", before the last "}"
      ArrayList Colors = new ArrayList();
      int p;
      // Each ';' ends one entry and stays in it. The leading lone ';' gives an entry whose
      // components are all 0, which keeps index N equal to colour number N. Text after the last
      // ';' is dropped.
      while ((p = AldaTec.Pos(";", s)) > 0)
      {
        string entry = AldaTec.Copy(s, 1, p).Trim();
        s = AldaTec.Copy(s, p + 1, s.Length);
        RTFColor.Add(entry);
        EkColor col = new EkColor();
        col.r = ColorComponent(entry, "\\red");
        col.g = ColorComponent(entry, "\\green");
        col.b = ColorComponent(entry, "\\blue");
        Colors.Add(col);
      }
      DocColorTable = (EkColor[])Colors.ToArray(typeof(EkColor));
      DocColorCount = DocColorTable.Length;
      IsColorTable = true;
    }

    protected internal byte ColorComponent(string entry, string Word)
    {
      // Pos finds the first occurrence of Word, and a missing word gives 0. In
      // "\red255\green0\blue0;", Word "\green" is found at 8, its digits start at 14 and the
      // result is 0.
      int p = AldaTec.Pos(Word, entry);
      if (p == 0)
        return 0;
      int i = p + Word.Length;
      int j = i;
      while (j <= entry.Length && AldaTec.Digit(entry[j - 1]))
        j++;
      // Convert.ToByte throws on a value above 255.
      return (j > i) ? Convert.ToByte(AldaTec.Copy(entry, i, j - i)) : (byte)0;
    }

    protected internal void CmReadStyleSheet()
    {
      string s = "";
      CmReadRawItem(ref s);
      RTFStyle.AddRange(InnerGroups(s));
      IsStyle = true;
    }

    protected internal void CmReadDocInfo()
    {
      string s = "";
      CmReadRawItem(ref s);
      // The info group is kept whole as a single string, not split into its inner groups.
      RTFDocInfo.Add(s);
      IsDocInfo = true;
    }

    /// <summary>
    /// Records the part of TmpStream written since the last record, and the table that follows it
    /// </summary>
    protected internal void SaveToOutTable(int id)
    {
      int n = (OutTab != null) ? OutTab.Length : 0;
      EkOutTabRec r = new EkOutTabRec();
      // n1 takes the previous record's n2, or 0 for the first record, and n2 takes the current
      // TmpStream position. Calls at positions 100 and then 250 give records 0..100 and 100..250.
      r.n1 = (n > 0) ? OutTab[n - 1].n2 : 0;
      r.n2 = TmpStream.Position;
      r.id = id;
      Array.Resize(ref FOutTab, n + 1);
      FOutTab[n] = r;
    }

    protected internal void OutList(string Head, IList List)
    {
      // Head, each entry's ToString and the closing '}' are joined and passed to wr as one string.
      // The entries from InnerGroups and CmReadColorTable already carry their own braces or ';'.
      // An empty list gives only Head and '}'.
      StringBuilder sb = new StringBuilder(Head);
      foreach (object o in List)
        sb.Append(o);
      sb.Append('}');
      wr(sb.ToString());
    }

    protected internal void OutFontTable()
    {
      OutList("{\\fonttbl", RTFFont);
    }

    protected internal void OutColorTable()
    {
      OutList("{\\colortbl", RTFColor);
    }

    protected internal void OutStyle()
    {
      OutList("{\\stylesheet", RTFStyle);
    }

    protected internal void OutRaw()
    {
      string s = "";
      CmReadRawItem(ref s);
      wr(s);
    }
    #endregion

    /// <summary>
    /// Plain text to RTF
    /// </summary>
    protected internal string txt2rtf(string s)
    {
      // Example: "a{b}\r\nc" becomes "a\{b\}\par c". A CRLF pair gives one \par, while a lone CR
      // or LF gives one each, so "\n\n" gives two.
      StringBuilder sb = new StringBuilder();
      int l = (s != null) ? s.Length : 0;
      for (int i = 0; i < l; i++)
      {
        char c = s[i];
        if (c == '\\' || c == '{' || c == '}')
          sb.Append('\\').Append(c);
        else if (c == '\r' || c == '\n')
        {
          sb.Append("\\par ");
          if (c == '\r' && i + 1 < l && s[i + 1] == '\n')
            i++;
        }
        else if (c < 128)
          sb.Append(c);
        else if (UnicodeByDefault || !FWriteEncoding.IsSingleByte)
          sb.Append("\\u").Append((short)c).Append('?');
        else
        {
          // Otherwise each byte of the char in the single-byte write encoding is written as \'hh
          // in lowercase hex.
          foreach (byte b in FWriteEncoding.GetBytes(c.ToString()))
            sb.Append("\\'").Append(b.ToString("x2"));
        }
      }
      return sb.ToString();
    }
  }
}
