/*
 * Builds the fixed lookup tables of the expression language: operator symbols, the system function
 * name for each symbol, the built-in functions and a matrix of true/false flags per language
 * context. Everything is filled once in the constructor and held in readonly fields, so each
 * EkRules instance carries its own copy of every table. The tables line up so that a symbol can be
 * carried through to a function entry. For example, "+" sits at index 13 of EkMathIDs, index 13 of
 * EkSysIDs holds "SYS_ADD", and SYS_ADD is the entry with ID -16 in EkBaseFunctionsArr. The eklng
 * constants take the values 0 to 7, which are exactly the valid column indexes of
 * EkBaseLangControl.
 */
using System;

namespace BraviTo
{
  internal class EkRules
  {
    /// <summary>
    /// Eight consecutive values from 0 to 7, one for each column of EkBaseLangControl. eklngElsIf
    /// comes after eklngEndIf, so the numeric order does not follow the order in which these
    /// keywords appear in source.
    /// </summary>
    public const int eklngScan = 0;
    public const int eklngScanEntry = 1;
    public const int eklngScanFooter = 2;
    public const int eklngEndScan = 3;
    public const int eklngIf = 4;
    public const int eklngElse = 5;
    public const int eklngEndIf = 6;
    public const int eklngElsIf = 7;

    /// <summary>
    /// Operator symbols. Each entry's ID equals its array index (0 to 18), so index and ID can be
    /// used interchangeably.
    /// </summary>
    public readonly EkIdentMapEntry[] EkMathIDs;
    /// <summary>
    /// Parallel to EkMathIDs: same length and same IDs, giving the system function name for the
    /// symbol at the same index. Reordering one table without the other would attach symbols to the
    /// wrong functions.
    /// </summary>
    public readonly EkIdentMapEntry[] EkSysIDs;
    /// <summary>
    /// Built-in function descriptors whose IDs run from -1 down to -68 without gaps, so the entry
    /// at index i has ID -(i+1). For example, ID -16 (SYS_ADD) is at index 15.
    /// </summary>
    public readonly EKBaseFunctionIDs[] EkBaseFunctionsArr;
    /// <summary>
    /// An 8 by 8 flag matrix, one row per language context named in the comments inside the
    /// initializer, with eight columns.
    /// </summary>
    public readonly bool[,] EkBaseLangControl;

    /// <summary>
    /// Fills the four tables in sequence. No table reads another while being built, so the order of
    /// the blocks does not matter at construction time.
    /// </summary>
    public EkRules()
    {
      //
      // EkMathIDs initialization
      //
      EkMathIDs = new EkIdentMapEntry[19];
      // Writing through a ref local stores the new entry straight into the array slot. Each pair
      // of lines is therefore the same as assigning EkMathIDs[n] directly.
      ref EkIdentMapEntry ekMathInit0 = ref EkMathIDs[0];
      ekMathInit0 = new EkIdentMapEntry(0, "&&");
      ref EkIdentMapEntry ekMathInit1 = ref EkMathIDs[1];
      ekMathInit1 = new EkIdentMapEntry(1, "||");
      ref EkIdentMapEntry ekMathInit2 = ref EkMathIDs[2];
      ekMathInit2 = new EkIdentMapEntry(2, "<=");
      ref EkIdentMapEntry ekMathInit3 = ref EkMathIDs[3];
      // "=>" (index 3) and ">=" (index 4) are separate symbols that pair with the same name,
      // SYS_GTEQ. Both spellings therefore reach one function.
      ekMathInit3 = new EkIdentMapEntry(3, "=>");
      ref EkIdentMapEntry ekMathInit4 = ref EkMathIDs[4];
      ekMathInit4 = new EkIdentMapEntry(4, ">=");
      ref EkIdentMapEntry ekMathInit5 = ref EkMathIDs[5];
      // "<>" (index 5) and "!=" (index 6) likewise both pair with SYS_NOTEQ.
      ekMathInit5 = new EkIdentMapEntry(5, "<>");
      ref EkIdentMapEntry ekMathInit6 = ref EkMathIDs[6];
      ekMathInit6 = new EkIdentMapEntry(6, "!=");
      ref EkIdentMapEntry ekMathInit7 = ref EkMathIDs[7];
      // "u-" and "u+" are entries separate from "-" (14) and "+" (13). They pair with SYS_UMINUS
      // and SYS_UPLUS, whose function entries take exactly one argument, while SYS_SUB and SYS_ADD
      // take two.
      ekMathInit7 = new EkIdentMapEntry(7, "u-");
      ref EkIdentMapEntry ekMathInit8 = ref EkMathIDs[8];
      ekMathInit8 = new EkIdentMapEntry(8, "u+");
      ref EkIdentMapEntry ekMathInit9 = ref EkMathIDs[9];
      ekMathInit9 = new EkIdentMapEntry(9, "!");
      ref EkIdentMapEntry ekMathInit10 = ref EkMathIDs[10];
      ekMathInit10 = new EkIdentMapEntry(10, "*");
      ref EkIdentMapEntry ekMathInit11 = ref EkMathIDs[11];
      ekMathInit11 = new EkIdentMapEntry(11, "/");
      ref EkIdentMapEntry ekMathInit12 = ref EkMathIDs[12];
      ekMathInit12 = new EkIdentMapEntry(12, "%");
      ref EkIdentMapEntry ekMathInit13 = ref EkMathIDs[13];
      ekMathInit13 = new EkIdentMapEntry(13, "+");
      ref EkIdentMapEntry ekMathInit14 = ref EkMathIDs[14];
      ekMathInit14 = new EkIdentMapEntry(14, "-");
      ref EkIdentMapEntry ekMathInit15 = ref EkMathIDs[15];
      ekMathInit15 = new EkIdentMapEntry(15, ">");
      ref EkIdentMapEntry ekMathInit16 = ref EkMathIDs[16];
      ekMathInit16 = new EkIdentMapEntry(16, "<");
      ref EkIdentMapEntry ekMathInit17 = ref EkMathIDs[17];
      ekMathInit17 = new EkIdentMapEntry(17, "=");
      ref EkIdentMapEntry ekMathInit18 = ref EkMathIDs[18];
      // ":=" pairs with SYS_LET, whose function entry has result type udfrNil. "=" at index 17
      // pairs with SYS_EQ, which yields udfrEkReportVariable, so assignment and comparison end up
      // as different functions.
      ekMathInit18 = new EkIdentMapEntry(18, ":=");
      //
      // EkSysIDs initialization
      //
      EkSysIDs = new EkIdentMapEntry[19];
      ref EkIdentMapEntry ekSysInit0 = ref EkSysIDs[0];
      ekSysInit0 = new EkIdentMapEntry(0, "SYS_AND");
      ref EkIdentMapEntry ekSysInit1 = ref EkSysIDs[1];
      ekSysInit1 = new EkIdentMapEntry(1, "SYS_OR");
      ref EkIdentMapEntry ekSysInit2 = ref EkSysIDs[2];
      ekSysInit2 = new EkIdentMapEntry(2, "SYS_LTEQ");
      ref EkIdentMapEntry ekSysInit3 = ref EkSysIDs[3];
      ekSysInit3 = new EkIdentMapEntry(3, "SYS_GTEQ");
      ref EkIdentMapEntry ekSysInit4 = ref EkSysIDs[4];
      // Repeats the name at index 3 on purpose of the pairing: every one of the 17 distinct names
      // in this table appears exactly once in EkBaseFunctionsArr.
      ekSysInit4 = new EkIdentMapEntry(4, "SYS_GTEQ");
      ref EkIdentMapEntry ekSysInit5 = ref EkSysIDs[5];
      ekSysInit5 = new EkIdentMapEntry(5, "SYS_NOTEQ");
      ref EkIdentMapEntry ekSysInit6 = ref EkSysIDs[6];
      ekSysInit6 = new EkIdentMapEntry(6, "SYS_NOTEQ");
      ref EkIdentMapEntry ekSysInit7 = ref EkSysIDs[7];
      ekSysInit7 = new EkIdentMapEntry(7, "SYS_UMINUS");
      ref EkIdentMapEntry ekSysInit8 = ref EkSysIDs[8];
      ekSysInit8 = new EkIdentMapEntry(8, "SYS_UPLUS");
      ref EkIdentMapEntry ekSysInit9 = ref EkSysIDs[9];
      ekSysInit9 = new EkIdentMapEntry(9, "SYS_NOT");
      ref EkIdentMapEntry ekSysInit10 = ref EkSysIDs[10];
      ekSysInit10 = new EkIdentMapEntry(10, "SYS_MULT");
      ref EkIdentMapEntry ekSysInit11 = ref EkSysIDs[11];
      ekSysInit11 = new EkIdentMapEntry(11, "SYS_DIV");
      ref EkIdentMapEntry ekSysInit12 = ref EkSysIDs[12];
      ekSysInit12 = new EkIdentMapEntry(12, "SYS_PERCENT");
      ref EkIdentMapEntry ekSysInit13 = ref EkSysIDs[13];
      ekSysInit13 = new EkIdentMapEntry(13, "SYS_ADD");
      ref EkIdentMapEntry ekSysInit14 = ref EkSysIDs[14];
      ekSysInit14 = new EkIdentMapEntry(14, "SYS_SUB");
      ref EkIdentMapEntry ekSysInit15 = ref EkSysIDs[15];
      ekSysInit15 = new EkIdentMapEntry(15, "SYS_GT");
      ref EkIdentMapEntry ekSysInit16 = ref EkSysIDs[16];
      ekSysInit16 = new EkIdentMapEntry(16, "SYS_LT");
      ref EkIdentMapEntry ekSysInit17 = ref EkSysIDs[17];
      ekSysInit17 = new EkIdentMapEntry(17, "SYS_EQ");
      ref EkIdentMapEntry ekSysInit18 = ref EkSysIDs[18];
      ekSysInit18 = new EkIdentMapEntry(18, "SYS_LET");
      //
      // EkBaseFunctions initialization
      //
      EKBaseFunctionIDs[] aryEkBaseFunctionsTEMP = {
        //Special functions (of EkSum type)
        new EKBaseFunctionIDs(-1, "SUM", 2, 3, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-2, "CTN", 2, 3, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-3, "CTS", 2, 3, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-4, "VAR", 1, 10000, EkUDFResultType.udfrNil),
        //Major block with internal functions
        //System functions
        new EKBaseFunctionIDs(-5, "SYS_AND", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-6, "SYS_OR", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-7, "SYS_LTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-8, "SYS_GTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-9, "SYS_NOTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-10, "SYS_UMINUS", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-11, "SYS_UPLUS", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-12, "SYS_NOT", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-13, "SYS_MULT", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-14, "SYS_DIV", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-15, "SYS_PERCENT", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-16, "SYS_ADD", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-17, "SYS_SUB", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-18, "SYS_GT", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-19, "SYS_LT", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-20, "IF", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-21, "WHILE", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-22, "", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-23, "SYS_EQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-24, "SET", 2, 2, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-25, "TRIM", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-26, "MID", 2, 3, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-27, "SUBSTR", 2, 3, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-28, "COPY", 2, 3, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-29, "UPPER", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-30, "LOWER", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-31, "STR", 1, 3, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-32, "VAL", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-33, "EOF", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-34, "BOF", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-35, "NEXT", 1, 1, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-36, "PRIOR", 1, 1, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-37, "FIRST", 1, 1, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-38, "LAST", 1, 1, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-39, "INT", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-40, "FRAC", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-41, "ROUND", 1, 2, EkUDFResultType.udfrEkReportVariable),
        //Date functions
        new EKBaseFunctionIDs(-42, "NOW", 0, 0, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-43, "DATE", 0, 0, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-44, "TIME", 0, 0, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-45, "DATETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-46, "DATETIMETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-47, "TIMETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-48, "STRTODATE", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-49, "STRTODATETIME", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-50, "STRTOTIME", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-51, "YEAR", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-52, "MONTH", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-53, "DAY", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-54, "SYEAR", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-55, "SMONTH", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-56, "SDAY", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-57, "DTOS", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-58, "STOD", 1, 1, EkUDFResultType.udfrEkReportVariable),
        //Math functions
        new EKBaseFunctionIDs(-59, "FORMATFLOAT", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-60, "POWER", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-61, "INTPOWER", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-62, "IIF", 3, 3, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-63, "ELSIF", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-64, "POS", 2, 2, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-65, "SYS_LET", 2, 2, EkUDFResultType.udfrNil),
        new EKBaseFunctionIDs(-66, "SYS_IIF_TEST", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-67, "SYS_IIF_TRUE", 1, 1, EkUDFResultType.udfrEkReportVariable),
        new EKBaseFunctionIDs(-68, "SYS_IIF_FALSE", 1, 1, EkUDFResultType.udfrEkReportVariable)
      };

      // The readonly field can only be assigned here in the constructor. Across the list, each
      // pair of numbers after the name never has the first above the second. Binary SYS_ operators
      // carry 2,2, unary ones carry 1,1, IIF carries 3,3 and the date entries NOW, DATE and TIME
      // carry 0,0. Entries with result type udfrNil are SUM, CTN, CTS, VAR, SET, NEXT, PRIOR,
      // FIRST, LAST and SYS_LET; every other entry is udfrEkReportVariable.
      EkBaseFunctionsArr = aryEkBaseFunctionsTEMP;

      // Read as EkBaseLangControl[row, column]. Columns 0 and 4 are true in every row, while the
      // other columns vary by context. For example, [5, 6] is true but [5, 5] is false. The rows
      // for suLangOneRecord and suLangVBA/suLangVBAEvents hold identical flags.
      EkBaseLangControl = new[,] {
        //suLangExpre/vbaExpr2
        { true, true, true, true, true, false, false, false },
        //suLangDualExpr
        { true, false, true, true, true, false, false, false },
        //suLangDBBase
        { true, false, false, true, true, false, false, false },
        //suLangDetail
        { true, false, false, true, true, true, true, true },
        //suLangOneRecord
        { true, false, false, false, true, true, true, true },
        //suLangDetailHI
        { true, false, false, false, true, false, true, false },
        //suLangSelect
        { true, true, true, true, true, true, true, false },
        //suLangVBA/suLangVBAEvents
        { true, false, false, false, true, true, true, true }
      };
    }
  }
}
