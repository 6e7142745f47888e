/*
 * Helpers for the EkRtf report: they start a report run, resolve row field references to data
 * columns, copy function arguments into report variables, and prepare the variables that function
 * arguments name before evaluation. ExecReport installs a new EkScans in Scs. InitFunctions then
 * reads that object's scan level and first-pass flag to decide when SUM, CTN and CTS totals go
 * back to zero. UDFArg2Var and FieldType2VarType turn raw column CLR types into report data types.
 * InitFunctions and GetCheckDataNameFromArg check argument names and get or create the matching
 * entries in VarList. The class also declares GDI and GDI+ imports for enhanced metafile handling.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using EkRtfLanguage;


namespace LanteVel
{
    [ToolboxItem(true)]
    public partial class EkRtf : AldaTec.EkBaseRTFReport
    {
        

        internal EkOnScanBefore FOnScanBefore;
        internal EkOnScanRecord FOnScanRecord;
        internal EkOnScanEof FOnScanEof;
        internal EkOnImageFormat FOnImageFormat;

        /// <summary>
        /// Backing store for Scs. ExecReport replaces it on each run, so scan levels and first-pass
        /// state start fresh for every execution.
        /// </summary>
        internal EkScans FScs;
        internal bool FManageResult;
        internal bool FExecuteSuccessful;
        internal string FLastErrMsg;

        /// <summary>
        /// Two overloads of the same GDI entry point. The byte[] form receives the metafile bytes.
        /// The IntPtr form allows a null buffer, in which case the call returns the required size
        /// in bytes.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern uint GetEnhMetaFileBits(IntPtr Handle, uint Size, [Out] byte[] p3);

        [DllImport("gdi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern uint GetEnhMetaFileBits(IntPtr Handle, uint Size, IntPtr p3);

        [DllImport("gdi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr CloseEnhMetaFile(IntPtr hdc);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteEnhMetaFile(IntPtr hemf);

        [DllImport("gdi32.dll")]
        internal unsafe static extern IntPtr CreateEnhMetaFile(IntPtr hdcRef, string lpFileName, void* p, string lpDescription);

        // Converts EMF element into WMF elements.
        [DllImport("gdiplus.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern uint GdipEmfToWmfBits(
            IntPtr _hEmf,
            uint _bufferSize,
            byte[] _buffer,
            uint _mappingMode,
            EmfToWmfBitsFlags _flags
        );


        /// <summary>
        /// Resets the per-run result state: no success yet, an empty error message, and result
        /// management off.
        /// </summary>
        internal void CommonCreate()
        {
            FExecuteSuccessful = false;
            FLastErrMsg = "";
            FManageResult = false;
        }


        protected internal EkScans Scs
        {
            get
            {
                EkScans Result = FScs;

                return Result;
            }
            set
            {
                FScs = value;
            }
        }

        protected internal bool ManageResult
        {
            get
            {
                bool Result = FManageResult;

                return Result;
            }
            set
            {
                FManageResult = value;
            }
        }

        /// <summary>
        /// Writes Arg into v as type dt. It reads a report variable's typed accessor, or a data
        /// field's raw column object, directly, so a date or number is not passed through text and
        /// parsed back. An Arg of any other type, or a dt other than the four handled here (for
        /// example ekdtUnknown), leaves v unchanged.
        /// </summary>
        protected internal void UDFArg2Var(Object Arg, AldaTec.EkReportVariable v, BraviTo.EkDataType dt)
        {
            object o;
            Type Ty;

            // If the user want was calculating a function like Len(var) then Len knows
            // if the var is a EkReportVariable or a string value of name of var
            if (Arg is AldaTec.EkReportVariable) // Evaluate a variable avoiding lost of detail (date->string->date)
            {
                if (
                    dt == BraviTo.EkDataType.ekdtString ||
                    dt == BraviTo.EkDataType.ekdtNumber ||
                    dt == BraviTo.EkDataType.ekdtBoolean ||
                    dt == BraviTo.EkDataType.ekdtDateTime
                )
                {
                    switch (dt)
                    {
                        case BraviTo.EkDataType.ekdtString:
                            v.AsString = (Arg as AldaTec.EkReportVariable).AsString;
                            break;
                        case BraviTo.EkDataType.ekdtNumber:
                            v.AsFloat = (Arg as AldaTec.EkReportVariable).AsFloat;
                            break;
                        case BraviTo.EkDataType.ekdtBoolean:
                            v.AsBoolean = (Arg as AldaTec.EkReportVariable).AsBoolean;
                            break;
                        case BraviTo.EkDataType.ekdtDateTime:
                            v.AsDateTime = (Arg as AldaTec.EkReportVariable).AsDateTime;
                            break;
                    }
                }
            }
            else if (Arg is AldaTec.EkDataField) // Evaluate a data field avoiding lost of detail (date->string->date)
            {
                // Raw object for this column from the field's source, taken before any conversion.
                o = (Arg as AldaTec.EkDataField).Source.GetItemByIndex((Arg as AldaTec.EkDataField).ColumnIndex); // This is the object value

                if (
                    dt == BraviTo.EkDataType.ekdtString ||
                    dt == BraviTo.EkDataType.ekdtNumber ||
                    dt == BraviTo.EkDataType.ekdtBoolean ||
                    dt == BraviTo.EkDataType.ekdtDateTime
                )
                {
                    switch (dt)
                    {
                        case BraviTo.EkDataType.ekdtString:
                            v.AsString = Convert.ToString(o);
                            break;
                        case BraviTo.EkDataType.ekdtNumber:
                            // Integer column types go through AsInteger with Convert.ToInt64, so a
                            // long such as 9007199254740993 keeps every digit instead of being
                            // rounded by a double. A ulong above long.MaxValue makes
                            // Convert.ToInt64 throw OverflowException. Decimal, double, float and
                            // any other type go to AsFloat.
                            Ty = (Arg as AldaTec.EkDataField).Source.GetColumnType((Arg as AldaTec.EkDataField).ColumnIndex); // Raw value type
                            if (object.Equals(Ty, typeof(byte))    ||
                                object.Equals(Ty, typeof(sbyte))   ||
                                object.Equals(Ty, typeof(short))   ||
                                object.Equals(Ty, typeof(int))     ||
                                object.Equals(Ty, typeof(long))    ||
                                object.Equals(Ty, typeof(ushort))  ||
                                object.Equals(Ty, typeof(uint))    ||
                                object.Equals(Ty, typeof(ulong))
                            )
                            {
                                v.AsInteger = Convert.ToInt64(o);
                            }
                            else
                            {
                                v.AsFloat = Convert.ToDouble(o);
                            }
                            break;
                        case BraviTo.EkDataType.ekdtBoolean:
                            // Convert.ToBoolean and Convert.ToDateTime throw when the raw object
                            // cannot be converted. A null object gives false and DateTime.MinValue
                            // respectively.
                            v.AsBoolean = Convert.ToBoolean(o);
                            break;
                        case BraviTo.EkDataType.ekdtDateTime:
                            v.AsDateTime = Convert.ToDateTime(o);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a column's CLR type to a report data type. char counts as string. All integer and
        /// floating types, decimal included, count as number. Any other type, such as byte[] or
        /// Guid, stays ekdtUnknown. object.Equals also copes with a null type without throwing.
        /// </summary>
        protected internal BraviTo.EkDataType FieldType2VarType(AldaTec.EkDataField DataField)
        {
            BraviTo.EkDataType Result = BraviTo.EkDataType.ekdtUnknown;
            Type Ty;

            Ty = DataField.Source.GetColumnType(DataField.ColumnIndex); // Raw value type

            if (object.Equals(Ty, typeof(string)) || object.Equals(Ty, typeof(char)))
                Result = BraviTo.EkDataType.ekdtString;
            else if (
                    object.Equals(Ty, typeof(byte)) ||
                    object.Equals(Ty, typeof(sbyte)) ||
                    object.Equals(Ty, typeof(decimal)) ||
                    object.Equals(Ty, typeof(double)) ||
                    object.Equals(Ty, typeof(short)) ||
                    object.Equals(Ty, typeof(int)) ||
                    object.Equals(Ty, typeof(long)) ||
                    object.Equals(Ty, typeof(ushort)) ||
                    object.Equals(Ty, typeof(uint)) ||
                    object.Equals(Ty, typeof(ulong)) ||
                    object.Equals(Ty, typeof(float))
                )
                Result = BraviTo.EkDataType.ekdtNumber;
            else if (object.Equals(Ty, typeof(bool)))
                Result = BraviTo.EkDataType.ekdtBoolean;
            else if (object.Equals(Ty, typeof(DateTime)))
                Result = BraviTo.EkDataType.ekdtDateTime;

            return Result;
        }

        /// <summary>
        /// Marks the report as executing and installs a new scan set. It resets the iif numbering
        /// before PutField runs, so that numbering starts from its initial value for this
        /// execution.
        /// </summary>
        protected internal void ExecReport()
        {
            IsExecute = true;

            Scs = new EkScans(this);

            ResetIifNumber();
            PutField();
        }

        /// <summary>
        /// Sets R to a simple row with NField -1 before any check, so every early return leaves the
        /// row treated as plain content and not as a data reference.
        /// </summary>
        protected internal void DefineFieldNumber(ref AldaTec.EkRowContent R)
        {
            int NC, NF;

            R.NField = -1;
            R.DefinedType = AldaTec.EkRcTypes.rcsimple;

            NC = ReportData.Count - 1; // Es el número máximo de argumentos admisibles
            // The alias selects a data source. An index below zero or above the last one, for
            // example 3 when only two sources exist, leaves R simple.
            NF = CtoN(R.Dalias); // Es el número de dato al que se hace referencia con el alias

            if ((NF <= -1) || (NF > NC))
                return;

            int ValTot;
            string NN;

            ValTot = ReportData[NF].ColumnsCount() - 1; // Nmero máximo de data fields en el caso actual

            int FLn = R.Field != null ? R.Field.Length : 0; // today arrives here, the field to be resolved

            // A field written in parentheses holds a column number and not a name. The inner text
            // must be all digits and no larger than ValTot. With four columns, "(3)" is accepted
            // and "(4)" is rejected. The digit check also rejects signs, so negative numbers fail.
            // A digit string too long for an int makes Convert.ToInt32 throw.
            if ((FLn > 2) && (R.Field[0] == '(') && (R.Field[FLn - 1] == ')')) // The field is the number of the field without name
            {
                NN = AldaTec.AldaTec.Copy(R.Field, 2, FLn - 2);

                bool IsNonNegInteger = true;

                foreach (var ch in NN)
                {
                    if (!AldaTec.AldaTec.Digit(ch))
                        IsNonNegInteger = false;
                }

                if (!IsNonNegInteger || (Convert.ToInt32(NN) > ValTot))
                    return;

                R.NField = Convert.ToInt32(NN);
                R.DefinedType = AldaTec.EkRcTypes.rcdata;
            }
            else
            // Is the field in the field definition of the scanning procedure
            {
                // Looks up the field by name in the selected source. A name that is not found
                // returns -1 and leaves R simple.
                int FNI = ReportData[NF].IndexOf(R.Field);

                if (FNI <= -1)
                    return;

                R.NField = FNI;
                R.DefinedType = AldaTec.EkRcTypes.rcdata;
            }
        }

        /// <summary>
        /// Validates arguments and replaces variable names in Args with the variable objects held
        /// in VarList, so the function body works on shared report variables. The data navigation
        /// functions need no preparation and fall through unchanged.
        /// </summary>
        protected internal void InitFunctions(int udfnumber, object[] Args, int ArgCount, ref string ishexpr)
        {
            int i;
            string varName;

            switch (udfnumber)
            {
                case (int)ER.UFUNCT.udfLASTDTA:
                case (int)ER.UFUNCT.udfFIRSTDTA:
                case (int)ER.UFUNCT.udfPRIORDTA:
                case (int)ER.UFUNCT.udfNEXTDTA:
                case (int)ER.UFUNCT.udfBOFDTA:
                case (int)ER.UFUNCT.udfEOFDTA:
                    break;

                case (int)ER.UFUNCT.udfVAR: // VAR()
                    // Every argument is checked before any variable is created, so one bad
                    // argument later in the list leaves VarList untouched.
                    for (i = 0; i <= ArgCount - 1; i++)
                    {
                        if (
                            (!(Args[i] is string) && !(Args[i] is AldaTec.EkReportVariable)) ||
                            ((Args[i] is string) && ((Args[i] as string).Trim().Length == 0))
                        )
                            throw new Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");

                        // Local variables and variables with blank names are rejected like empty
                        // strings. Only named report-level variables are allowed here.
                        if ((Args[i] is AldaTec.EkReportVariable) && (((Args[i] as AldaTec.EkReportVariable).Local) || ((Args[i] as AldaTec.EkReportVariable).Name.Trim().Length == 0)))
                            throw new Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");
                    }

                    // Missing variables are created with an empty string value. Existing ones are
                    // reused with their current values.
                    for (i = 0; i <= ArgCount - 1; i++) // Inicialization of variables indicated by var() function
                    {
                        varName = Args[i] is AldaTec.EkReportVariable ? (Args[i] as AldaTec.EkReportVariable).Name : Args[i] as string;
                        if (!VarList.ContainsKey(varName))
                            CreateVar(varName, "");
                        Args[i] = VarList[varName];
                    }
                    break; // VAR()


                case (int)ER.UFUNCT.udfNOTEMPTY: // CTS()
                case (int)ER.UFUNCT.udfCOUNT: // CTN()
                case (int)ER.UFUNCT.udfSUM: // SUM()
                    // Args must hold at least two entries here, because the accumulator is always
                    // the second argument. It must be a non-blank name or a non-local variable.
                    if (((Args[1] is string) && ((Args[1] as string).Trim().Length == 0)) ||
                        ((Args[1] is AldaTec.EkReportVariable) && (Args[1] as AldaTec.EkReportVariable).Local))
                        throw new Exception("Illegal function use: " + ishexpr + " - SUM CTN CTS functions may be used only with second argument as a variable");

                    // Inicialization of variables indicated by xxx() functions
                    varName = Args[1] is AldaTec.EkReportVariable ? (Args[1] as AldaTec.EkReportVariable).Name : Args[1] as string;
                    // A new accumulator starts as the number 0, not as a string as VAR creates it.
                    if (!(VarList.ContainsKey(varName)))
                        CreateVar(varName, 0d);
                    Args[1] = VarList[varName];

                    bool DoTheLoad = true;

                    // A third argument equal to NORESET after trimming and upper-casing (for
                    // example " NoReset ") keeps the accumulator's running value.
                    if ((ArgCount == 3) && (Args[2] is string) && String.Compare((Args[2] as string).Trim().ToUpper(), "NORESET") == 0) // Third argument may be NoReset
                        DoTheLoad = false;

                    if (DoTheLoad)
                    {
                        // Zeroes the accumulator at the outermost level or on the first pass of
                        // the current scan. Each scan therefore starts its total from 0, and later
                        // passes keep adding.
                        if ((Scs.ScLevel == 0) || (Scs.CurrentScanInfo.FirstPass))
                            (Args[1] as AldaTec.EkReportVariable).AsInteger = 0;
                    }
                    break; // CTN() & CTS()
            }
        }

        /// <summary>
        /// Returns the trimmed data name given as the first argument, either a variable's name or a
        /// plain string. For example, "  Orders " gives "Orders". Args must not be empty. Any other
        /// argument type, a local variable or a blank name raises an Exception carrying ErrMsg.
        /// </summary>
        protected internal string GetCheckDataNameFromArg(string ErrMsg, Object[] Args)
        {
            string Result = "";

            if (!((Args[0] is AldaTec.EkReportVariable) || (Args[0] is string))) // Check argument correctness
                throw new Exception(ErrMsg);

            if (Args[0] is AldaTec.EkReportVariable)
            {
                string S;

                S = (Args[0] as AldaTec.EkReportVariable).Name.Trim();
                if (((Args[0] as AldaTec.EkReportVariable).Local) || (S.Length == 0))
                    throw new Exception(ErrMsg);

                Result = S;
            }
            else
            {
                string S;

                S = (Args[0] as string).Trim();
                if (S.Length == 0)
                    throw new Exception(ErrMsg);

                Result = S;
            }

            return Result;
        }
    }
}
