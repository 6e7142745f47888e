/*
 * Declares plain record types that describe value formats, image borders, base functions and
 * name-to-number pairs. EkFormats holds the byte border codes and a table of twelve base format
 * descriptors. Each descriptor pairs a format name with its argument count bounds, the argument
 * types it lists and, for numeric formats, an EkFloatFormat style. Everything here is data; apart
 * from constructors that copy their arguments, no code reads or checks the table.
 */
using AldaTec;

namespace BraviTo
{
    /// <summary>
    /// Five integer settings carried together; the constructor only copies its arguments.
    /// </summary>
    public struct EkFieldFormat
    {
        public int FmtNumber;
        public int Precision;
        public int Decimals;
        public int ImgFmt;
        public int NDtStr;

        public EkFieldFormat(int FmtNumber, int Precision, int Decimals, int ImgFmt, int NDtStr)
        {
            this.FmtNumber = FmtNumber;
            this.Precision = Precision;
            this.Decimals = Decimals;
            this.ImgFmt = ImgFmt;
            this.NDtStr = NDtStr;
        }
    }

    /// <summary>
    /// Descriptor of one base format. In EkBaseFormatsArr, ArgMin never exceeds ArgMax, and IsFloat
    /// is true exactly where FloatFormat is not ffGeneral.
    /// </summary>
    public struct EkBaseFormatIDs
    {
        public int Id; /*сквозной идентификатор для всех типов форматов*/
        public string Name;
        public int ArgMin;
        public int ArgMax;
        public EkUDFResultType[] ArgType;
        public bool IsFloat;
        public EkFloatFormat FloatFormat;

        public EkBaseFormatIDs(int Id, string Name, int ArgMin, int ArgMax, EkUDFResultType[] ArgType, bool IsFloat, EkFloatFormat FloatFormat)
        {
            this.Id = Id;
            this.Name = Name;
            this.ArgMin = ArgMin;
            this.ArgMax = ArgMax;
            this.ArgType = ArgType;
            this.IsFloat = IsFloat;
            this.FloatFormat = FloatFormat;
        }
    }

    internal class EkFormats
    {
        /// <summary>
        /// Byte enum with only its two bounds named, both taken from the br constants below; codes
        /// 1 to 5 exist only as casts from those constants.
        /// </summary>
        public enum EkImageBorderType : byte
        {
           MinValue = EkFormats.brNone,
           MaxValue = EkFormats.brHair
        }

        public struct EkImageBorder
        {
           public EkImageBorderType BrType;
           public float Width;
           public ushort ColorIndex;

            public EkImageBorder(EkImageBorderType BrType, float Width, ushort ColorIndex)
            {
               this.BrType = BrType;
               this.Width = Width;
               this.ColorIndex = ColorIndex;
            }
        }

        /// <summary>
        /// Consecutive border codes 0 to 6. EkImageBorderType's bounds refer to the first and last,
        /// so a code added after brHair must also move MaxValue.
        /// </summary>
        public const byte brNone = 0;
        public const byte brSingle = 1;
        public const byte brDouble = 2;
        public const byte brThick = 3;
        public const byte brShadow = 4;
        public const byte brDot = 5;
        public const byte brHair = 6;

        /// <summary>
        /// Twelve descriptors whose Id equals their array position (0 NOFORMAT through 11 FRTF), so
        /// indexing with an Id finds its format. FFIX/FFIXR and FNUM/FNUMR share a float style.
        /// ArgType is empty for NOFORMAT, has two entries for FIMG and one elsewhere. FDTM alone
        /// has ArgMin 2. The field is per instance and readonly only as a reference, so its struct
        /// elements can still be overwritten.
        /// </summary>
        public readonly EkBaseFormatIDs[] EkBaseFormatsArr = { new EkBaseFormatIDs(0,
                          "NOFORMAT",
                          1,
                          1,
                          new EkUDFResultType[] { },
                          false,
                          EkFloatFormat.ffGeneral), /* EkFloatFormat */
                      new EkBaseFormatIDs(1,
                          "FEXP",
                          1,
                          2,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          true,
                          EkFloatFormat.ffExponent), /* EkFloatFormat */
                      new EkBaseFormatIDs( 2,
                          "FFIX",
                          1,
                          2, new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          true,
                          EkFloatFormat.ffFixed), /* EkFloatFormat */
                      new EkBaseFormatIDs(3,
                          "FNUM",
                          1,
                          2,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          true,
                          EkFloatFormat.ffNumber), /* EkFloatFormat */
                      new EkBaseFormatIDs(4,
                          "FCUR",
                          1,
                          2,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          true,
                          EkFloatFormat.ffCurrency), /* EkFloatFormat */
                      new EkBaseFormatIDs(5,
                          "FIMG",
                          1,
                          2,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable,
                          EkUDFResultType.udfrImage },
                          false,
                          EkFloatFormat.ffGeneral), /* EkFloatFormat */
                      new EkBaseFormatIDs(6,
                          "FLNK",
                          1,
                          1,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          false,
                          EkFloatFormat.ffGeneral), /* EkFloatFormat */
                      new EkBaseFormatIDs(7,
                          "FFIXR",
                          1,
                          2,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          true,
                          EkFloatFormat.ffFixed), /* EkFloatFormat */
                      new EkBaseFormatIDs(8,
                          "FNUMR",
                          1,
                          2, new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          true,
                          EkFloatFormat.ffNumber), /* EkFloatFormat */
                      new EkBaseFormatIDs(9,
                          "FDTM",
                          2,
                          2,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          false,
                          EkFloatFormat.ffGeneral), /* EkFloatFormat */
                      new EkBaseFormatIDs(10,
                          "FBOOL",
                          1,
                          1,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          false,
                          EkFloatFormat.ffGeneral), /* EkFloatFormat */
                      new EkBaseFormatIDs(11,
                          "FRTF",
                          1,
                          1,
                          new EkUDFResultType[] { EkUDFResultType.udfrEkReportVariable },
                          false,
                          EkFloatFormat.ffGeneral)}; /* EkFloatFormat */
    }

    /// <summary>
    /// Function descriptor shaped like EkBaseFormatIDs, but with a single ResultType in place of
    /// argument types and float settings.
    /// </summary>
    public struct EKBaseFunctionIDs
    {
        public int Id;
        public string Name;
        public int ArgMin;
        public int ArgMax;
        public EkUDFResultType ResultType;

        public EKBaseFunctionIDs(int Id, string Name, int ArgMin, int ArgMax, EkUDFResultType ResultType)
        {
            this.Id = Id;
            this.Name = Name;
            this.ArgMin = ArgMin;
            this.ArgMax = ArgMax;
            this.ResultType = ResultType;
        }
    }

    /// <summary>
    /// Pairs an integer value with a name, one entry of a name-to-value mapping.
    /// </summary>
    public struct EkIdentMapEntry
    {
        public int Value;
        public string Name;

        public EkIdentMapEntry(int Value, string Name)
        {
            this.Value = Value;
            this.Name = Name;
        }
    };

}
