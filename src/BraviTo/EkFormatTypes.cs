namespace BraviTo
{
    // ids of EkFormats.EkBaseFormatsArr
    public enum EkFormatType
    {
        /// <summary>
        /// Values index EkFormats.EkBaseFormatsArr; EkRtf tests FmtNumber 9 and 10 as literals, so
        /// keep these numbers.
        /// </summary>
        fnNone = 0,               // NOFORMAT
        fnFormattedExponent = 1,  // FEXP
        fnFormattedFixed = 2,     // FFIX
        fnFormattedNumber = 3,    // FNUM
        fnFormattedCurrency = 4,  // FCUR
        fnGraphic = 5,            // FIMG
        fnLink = 6,               // FLNK
        fnFormattedFloat = 7,     // FFIXR
        fnFormattedInteger = 8,   // FNUMR
        fnFormattedDate = 9,      // FDTM
        fnBoolean = 10,           // FBOOL
        fnRtfMemo = 11            // FRTF
    }

    // item ids of the constants, as GetNextExprField returns them
    public enum EkControlChars
    {
        /// <summary>
        /// EkRtf tests the same ids 2 to 5 on CmLastId as literals.
        /// </summary>
        sekStringConstantChar = 2,  // number
        sekStringChar = 3,          // quoted string
        sekStringTrueChar = 4,      // TRUE/FALSE
        sekDateConstantChar = 5     // {yyyy-mm-dd}
    }
}
