/*
 * Interprets a compiled control stream for an RTF report. Each step calls CmReadItemInfo, branches
 * on the item id in CmLastId, and then either reads the item with a CmRead* method or moves ahead
 * by CmSkip bytes. GetFieldString and OutVar turn dataset fields and report variables into text.
 * OutUDF evaluates a postfix expression on an operand stack, runs user functions, and
 * short-circuits Iif branches through SkipIifPart. The Count* methods walk a Scan or If block
 * once, store its RTF brace balance in Scs.CurrentScanInfo, and then rewind CmStream so output
 * resumes at the block start; SkipIfBlock consumes a false If block and writes only that stored
 * balance plus the EndIf strings.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;

using AldaTec;
using BraviTo;


using EkGeneric = System.Object;
using EkBool = System.Boolean;
using EkLongInt = System.Int32;
using EkByte = System.Byte;
using EkWord = System.UInt16;
using EkString = System.String;
using EkFile = System.IO.FileStream;
using EkData = AldaTec.EkBaseReport;
using EkDbf = AldaTec.EkBaseReport;
using EkDbfStruct = AldaTec.EkBaseReport;
using EkTable = System.Data.DataTable;
using EkRecord = System.Data.DataRow;

using EkFunctions = System.Delegate;
using EkFunctionLibrary = System.Delegate;


using EkUDF = System.Object;

using EkMemo = System.Text.StringBuilder;


using EkByteArray = System.Object;

using EkXBaseIndexHandle = System.Object;
using EkDBFStructHandle = System.Object;

namespace LanteVel
{
    /// <summary>
    /// RTF transformation and control class
    /// </summary>
    public partial class EkRtf: EkBaseRTFReport
    {
        // Field state formatting
        protected internal  string GetFieldString(int DataIndex, int FieldIndex, EkFieldFormat fmt)
        {
            string R;
            object vrSource;
            string cmd;
            string DTF;

            // The value is formatted by its runtime type. Null gives an empty string, booleans map
            // to TrueValue or FalseValue, and DateTime values honour only format 9. Any other
            // value is turned into text first and then passed through the float formatting or one
            // of the numbered formats, which index FEkFormats.EkBaseFormatsArr, so fmt.FmtNumber
            // must be a valid index there.
            vrSource = ReportData[DataIndex].GetItemByIndex(FieldIndex);

            if (vrSource == null)
            {
                R = "";
                return R;
            }
            else if (vrSource is EkBool)
            {               
                // Booleans ignore fmt entirely.
                R = ((EkBool)vrSource) ? TrueValue : FalseValue;
                return R;
            }
            else if (vrSource is System.DateTime)
            {

                
                // Format 9 takes its pattern from the control stream; every other format number on
                // a DateTime falls back to the default string conversion below.
                switch (fmt.FmtNumber) // Resulting string is built according to format function number
                {
                    case 9:
                        // The pattern text is either a quoted literal or the name of a report
                        // variable whose string value is used as the pattern.
                        DTF = CmGetString(fmt.NDtStr);
                        
                        if (DTF.Trim().Length > 0)
                        {
                            if (IsQuoted(DTF))
                            {
                                // Copy counts from 1 here: starting at character 2 and taking
                                // Length-2 characters drops the first and last character, so a
                                // 12-character quoted text yields the 10 characters inside.
                                cmd = AldaTec.AldaTec.Copy(DTF, 2, DTF.Length - 2);
                            }
                            else
                            {
                                cmd = VarByName(DTF).AsString;
                            }
                        }
                        else
                        {
                            // With an empty pattern, DateTime.ToString("") uses the general
                            // format, the same as ToString().
                            cmd = "";
                        }
                        R = ((System.DateTime)vrSource).ToString(cmd);
                        break;
                    default:
                        // The default text is cut at its first space when that space lies past
                        // position 8. A text whose first space is at position 11 keeps its first
                        // 10 characters, while one whose first space is at position 6 stays whole.
                        R = (vrSource).ToString();
                        var p1 = AldaTec.AldaTec.Pos(" ", R);
                        if (p1 > 8)
                        {
                            R = AldaTec.AldaTec.Copy(R, 1, p1 - 1);
                        }
                        break;
                }
                return R;
            }
            else //Other types
            {
                // Trailing spaces are trimmed before any format is applied, so padded values lose
                // their padding.
                R = vrSource.ToString().TrimEnd(' ');
                // Float formats go to MakeFloatString, which rewrites R through the ref parameter;
                // only non-float formats reach the switch below.
                if (FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].IsFloat) // Am with floating point?
                {
                    MakeFloatString(ref R, fmt);
                }
                else
                {
                    switch (fmt.FmtNumber)
                    {
                        case 0: // No Format
                            break;
                        // Format 9 on a non-date value parses the trimmed text with
                        // Convert.ToDateTime. That call uses the current culture and throws when
                        // the text is not a date. The parsed value is then formatted with the same
                        // quoted-literal or variable-name pattern rules as the DateTime branch.
                        case 9: // String to date
                            DTF = CmGetString(fmt.NDtStr);
                            if (DTF.Trim().Length > 0)
                            {
                                if (IsQuoted(DTF))
                                {
                                    cmd = AldaTec.AldaTec.Copy(DTF, 2, DTF.Length - 2);
                                }
                                else
                                {
                                    cmd = VarByName(DTF).AsString;
                                }
                            }
                            else
                            {
                                cmd = "";
                            }
                            R = (Convert.ToDateTime(R)).ToString(cmd);
                            break;
                        case 10: // Convert to boolean var
                            // The comparison with TrueValue is exact, while "true" is accepted in
                            // any letter case; every other text, including an empty one, becomes
                            // FalseValue.
                            if ((R == TrueValue) || (R.ToUpper() == "TRUE"))
                            {
                                R = TrueValue;
                            }
                            else
                            {
                                R = FalseValue;
                            }
                            break;
                        default:
                            // Any other non-float format number is rejected, and the format's name
                            // is put in the message.
                            throw new System.Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
                    }
                }
                return R;
            }
        }


        /// <summary>
        /// Reads one variable item at the current control position and writes it. A variable absent
        /// from VarList is written either as stestf or as sout, depending on eoClearMissedFields. A
        /// known variable is converted through WriteVarRTF with the item's own format.
        /// </summary>
        protected internal  void OutVar()
        {
            EkRowContent RCont = new EkRowContent();
            CmReadField(ref RCont); // Read var name from control peace
           
            // Presence is tested through VarList; the value is fetched through VarByName only
            // after that test passes.
            if (VarList[RCont.Field] == null)
            {
                if (!eoClearMissedFields) //Write down unchanged variable-style ID
                {
                    wr(RCont.stestf);
                } else {
                    wr(RCont.sout);
                }
            } else {
                string src = VarByName(RCont.Field).AsString; //takes field value
                // WriteVarRTF takes src, fmt and sout by reference, so it can change them on
                // RCont.
                WriteVarRTF(ref src, ref RCont.fmt, ref RCont.sout); // Converts using format attribued via RCont.Format and writes out via RCont.sout
            }
        }
        /// <summary>
        /// Consumes the expression items of the Iif branch that is not taken, without executing
        /// user functions. It stops at the execute item whose function number equals endnumber and
        /// whose counter equals iifcommandnumber. The operand stack still gets the same pushes and
        /// pops OutUDF would make, so ArgStackPos ends at the same slot as after a real evaluation;
        /// the pushed values are placeholders.
        /// </summary>
        protected internal void SkipIifPart(int endnumber, int iifcommandnumber, 
                                  ref object[] ArgStack, ref int ArgStackPos, ref int ArgStackCount,
                                  ref object[] ArgStackNested,
                                  ref ushort MyCount,
                                  ref object[] MyCreated,
                                  ref EkRowContent RCont, ref EkRowContent RContExpr)
        {
            // udfn and iifc change only on execute items, so the stop test can only become true
            // right after one of them has been processed.
            int udfn = 0;
            int iifc = 0;
            do
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case -15: // Execute UDF
                        int ArgCnt, CRCBefore, CRCAfter;
                        CmReadExecuteUDFItem(out udfn, out ArgCnt, out iifc, out CRCBefore, out CRCAfter);
                        // Array.Resize on a null array creates a new one, so the array nulled
                        // after each execute item is recreated here at ArgCnt length.
                        Array.Resize<object>(ref ArgStackNested, ArgCnt);
                        // Copy arguments of function to var stack
                        for (int i = ArgCnt - 1; i >= 0; i--)
                        {
                            // The top ArgCnt slots are copied in pushed order: with ArgStackPos 4
                            // and ArgCnt 2, slots 3 and 4 go to ArgStackNested[0] and [1].
                            ArgStackNested[i] = ArgStack[ArgStackPos - ArgCnt + i + 1];
                        }
                        // On the skipped path, only functions with a negative number get
                        // InitFunctions; no other function is touched.
                        if (udfn < 0)
                        {
                            InitFunctions(udfn, ArgStackNested, ArgCnt, ref RContExpr.Field); // prepare direct-invocation functions (min, max, etc. with arbitrary parameter count)
                        }
                        ArgStackNested = null; // clear temp operand stack

                        // Popping ArgCnt entries and pushing one matches the depth change of a
                        // real call; the pushed slot holds null because nothing was evaluated.
                        ArgStackPos -= ArgCnt; // Fetch arguments
                        // Push result of calculation to operand stack
                        ArgStackPos++;            
                        // The position rises by at most one per item, so growing the array by a
                        // single slot always keeps ArgStackPos in range.
                        if (ArgStackCount < ArgStackPos + 1)
                        {
                            ArgStackCount++;
                            Array.Resize<object>(ref ArgStack, ArgStackCount);                            
                        }
                        ArgStack[ArgStackPos] = null;
                        break;
                    case -2:
                    case -1: // Push a dataset field to operand stack
                        CmReadField(ref RCont);
                        ArgStackPos++;
                        if (ArgStackCount < ArgStackPos + 1)
                        {
                            ArgStackCount++;
                            Array.Resize<object>(ref ArgStack, ArgStackCount);
                        }
                        // Dataset fields are only read past, and their slot stays null.
                        ArgStack[ArgStackPos] = null;
                        break;
                    case 0: // Push a report variable to operand stack
                        CmReadField(ref RCont);
                        ArgStackPos++;
                        if (ArgStackCount < ArgStackPos + 1)
                        {
                            ArgStackCount++;
                            Array.Resize<object>(ref ArgStack, ArgStackCount);
                        }
                        // Report variables are pushed by name, as in OutUDF.
                        ArgStack[ArgStackPos] = RCont.Field;
                        break;
                    case 2: // Push a LongInt  to operand stack
                    case 3: // Push a _String  to operand stack
                    case 4: // Push a _Bool  to operand stack
                    case 5: // Push a _TDate  to operand stack
                        CmReadField(ref RCont);
                        ArgStackPos++;
                        if (ArgStackCount < ArgStackPos + 1)
                        {
                            ArgStackCount++;
                            Array.Resize<object>(ref ArgStack, ArgStackCount);
                        }
                        // Literals get a fresh local variable with no value or type assigned. It
                        // is also listed in MyCreated, so OutUDF's cleanup covers it.
                        ArgStack[ArgStackPos] = new EkReportVariable(this); // Push a special variable which holds value defined in control tag
                        ((EkReportVariable)ArgStack[ArgStackPos]).Local = true;
                        MyCount += 1;
                        Array.Resize<object>(ref MyCreated, MyCount);                        
                        MyCreated[MyCount - 1] = ArgStack[ArgStackPos];
                        break;
                    default:
                        // Items of any other kind are stepped over by their CmSkip length.
                        CmStream.Position += CmSkip; // Skip unnecessary data
                        break;
                }
            } while ((udfn != endnumber) || (iifc != iifcommandnumber)); // Execute UDF only if it is end of expression
          }
        /// <summary>
        /// Evaluates one expression item from the control stream. Operands are pushed onto ArgStack
        /// in postfix order, and each execute item pops its arguments, runs the function through
        /// ExecUDF and pushes the result; the loop ends at the expression end item. When the begin
        /// item marks the result as a field, the last function's result is written according to its
        /// result type, and when it sets SkipArg the result's boolean goes to ManageResult.
        /// </summary>
        protected internal  void OutUDF()
        {
            // execute UDF call within specified report (pushes result on dataset or on stack)
            bool SkipArg = false;
            EkRowContent RCont = new EkRowContent(); // Temp row cont (Each row content may also describe report variable)
            EkRowContent RContExpr = new EkRowContent();    // Main row content to hold expression
            object[] ArgStack = new object[0], 
                     ArgStackNested = new object[0], 
                     MyCreated = new object[0];
            int udfn = 0;
            int[] SkipIfs = new int[0];
            bool ResultIsField;
            // ArgStackPos is the index of the top entry, with -1 meaning an empty stack.
            // ArgStackCount is the allocated length, which only ever grows.
            int ArgStackPos = -1;    // Operand stack
            int ArgStackCount = 0;
            Array.Resize<object>(ref ArgStack, 0);
            Array.Resize<object>(ref ArgStackNested, 0);
            ushort MyCount = 0;
            Array.Resize<object>(ref MyCreated, 0);
            int SkipIfsCount = 0;
            Array.Resize<int>(ref SkipIfs, 0);

            object Res = null;


            ResultIsField = false;
            ushort CurrentScan = 0;
            // The begin item fills the expression's row content, its flags, and the scan number
            // that SetCurrentScan makes current for the whole evaluation.
            CmReadExprBeginItem(ref RContExpr, ref ResultIsField, ref SkipArg, ref CurrentScan);
            Scs.SetCurrentScan(CurrentScan);
            try
            {
                do
                {
                    CmReadItemInfo(); // Prefetch next info structure
                    switch (CmLastId)
                    {
                        case -2:
                        case -1: // Push a dataset field to operand stack
                            CmReadField(ref RCont);
                            // A field is resolved to its column the first time it is met. The
                            // result is written back into the control stream, so later passes over
                            // the same item find it already defined and skip the lookup.
                            if (!RCont.Defined)
                            {
                                DefineFieldNumber(ref RCont);
                                RCont.Defined = true;
                                // CmUpdateField writes at the stream position, so the position is
                                // first moved back to the item's start at CmPos.
                                CmStream.Position = CmPos;
                                CmUpdateField(RCont.NField, RCont.DefinedType, RCont.Defined);
                            }
                            // Only fields that resolve to dataset data are accepted as arguments;
                            // anything else aborts with both the function name and the field name
                            // in the message.
                            if (RCont.DefinedType == EkRcTypes.rcdata)
                            {
                                ArgStackPos++;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount++;
                                    Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                // The pushed EkDataField holds the dataset found through CtoN of
                                // the alias and the resolved column index, not a field value.
                                ArgStack[ArgStackPos] = new EkDataField();
                                ((EkDataField)ArgStack[ArgStackPos]).Source = ReportData[CtoN(RCont.Dalias)];
                                ((EkDataField)ArgStack[ArgStackPos]).ColumnIndex = RCont.NField;

                                MyCount += 1;
                                Array.Resize<object>(ref MyCreated, MyCount);
                                MyCreated[MyCount - 1] = ArgStack[ArgStackPos];
                            }
                            else
                            {
                                throw new System.Exception("Illegal function use: " + RContExpr.Field + " - dataset field " + RCont.Field + " not found");
                            }
                            break;
                        case 0: // Push a report variable to operand stack
                            CmReadField(ref RCont);
                            ArgStackPos++;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount++;
                                Array.Resize<object>(ref ArgStack, ArgStackCount);
                            }
                            // Report variables are pushed as their name string, not as a variable
                            // object.
                            ArgStack[ArgStackPos] = RCont.Field;
                            break;
                        case 2: // Push a LongInt  to operand stack
                        case 3: // Push a _String  to operand stack
                        case 4: // Push a _Bool  to operand stack
                        case 5: // Push a _TDate  to operand stack
                            CmReadField(ref RCont);
                            ArgStackPos++;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount++;
                                Array.Resize<object>(ref ArgStack, ArgStackCount);
                            }
                            // A literal from the control item becomes a local variable. Date
                            // literals are parsed with VarStrToDate and all others are stored as
                            // text; DataType is then set from the item id (2 number, 3 string, 4
                            // boolean, 5 date).
                            ArgStack[ArgStackPos] = new EkReportVariable(this); // Push a special variable which holds value defined in control tag
                            ((EkReportVariable)ArgStack[ArgStackPos]).Local = true;
                            if (CmLastId == 5)
                            {
                                ((EkReportVariable)ArgStack[ArgStackPos]).AsDate = AldaTec.AldaTec.VarStrToDate(RCont.Field);
                            }
                            else
                            {
                                ((EkReportVariable)ArgStack[ArgStackPos]).AsString = RCont.Field;
                            }
                            switch (CmLastId)
                            {
                                case 2:
                                    ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtNumber;
                                    break;
                                case 3:
                                    ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtString;
                                    break;
                                case 4:
                                    ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtBoolean;
                                    break;
                                case 5:
                                    ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtDateTime;
                                    break;
                            }
                            // Listing the object in MyCreated lets the finally block drop it
                            // whichever path the evaluation takes.
                            MyCount += 1;
                            Array.Resize<object>(ref MyCreated, MyCount);
                            MyCreated[MyCount - 1] = ArgStack[ArgStackPos];

                            break;
                        case -14: //  Expr End marker
                            // The loop test below stops on this id, so nothing after the end item
                            // is read by this method.
                            CmReadExprEndItem();
                            break;
                        case -15:
                            {
                                // Execute UDF(User Defined Function of specified library)
                                int ArgCnt, saveCounter, CRCBefore, CRCAfter;
                                // The Iif test is paired with its true and false markers through
                                // equal saveCounter values, both in SkipIfs and in the SkipIifPart
                                // calls below.
                                CmReadExecuteUDFItem(out udfn, out ArgCnt, out saveCounter, out CRCBefore, out CRCAfter);
                                Array.Resize<object>(ref ArgStackNested, ArgCnt);
                                // Copy arguments of function to var stack
                                for (int i = ArgCnt - 1; i >= 0; i--)
                                {
                                    ArgStackNested[i] = ArgStack[ArgStackPos - ArgCnt + i + 1];
                                }
                                Res = null;

                                // The result object is created before the call according to the
                                // declared result type and passed to ExecUDF by reference. Image
                                // results start as null and are filled inside the function, and an
                                // unsupported type aborts.
                                EkUDFResultType rt = GetUDFResultType(udfn);
                                switch (rt)
                                {
                                    case EkUDFResultType.udfrNil: break;
                                    case EkUDFResultType.udfrEkReportVariable:
                                        {
                                            Res = new EkReportVariable(this);
                                            ((EkReportVariable)Res).Local = true;
                                            MyCount += 1;
                                            Array.Resize<object>(ref MyCreated, MyCount);
                                            MyCreated[MyCount - 1] = Res;
                                            break;
                                        }
                                    case EkUDFResultType.udfrImage:
                                        { // Image objects are created inside functions
                                            Res = null;
                                            break;
                                        }
                                    case EkUDFResultType.udfrMemoryStream:
                                        {
                                            Res = new MemoryStream();
                                            MyCount += 1;
                                            Array.Resize<object>(ref MyCreated, MyCount);
                                            MyCreated[MyCount - 1] = Res;
                                            break;
                                        }
                                    default:
                                        {
                                            throw new System.Exception("Result type defined in function" + UDFList.Functions[udfn].FunctionName + " is not supported");
                                        }
                                }
  
                                ExecUDF(udfn, ArgStackNested, ArgCnt, ref Res, ref RContExpr.Field); // call UDF using arguments in ArgStack and get result
                                ArgStackNested = null; // clear temp operand stack
                                // Popping ArgCnt entries and pushing one puts the result in the
                                // first argument's slot: with ArgStackPos 5 and ArgCnt 3, the
                                // position becomes 2 and then 3, where the first argument was.
                                ArgStackPos -= ArgCnt; // Fetch arguments
                                // Push result of calculation to operand stack
                                ArgStackPos++;            
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount++;
                                    Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                // For the Iif true and false markers the result is not stored, so
                                // that slot keeps the marker's first argument.
                                if ((udfn != usUDFIIFTrue && udfn != usUDFIIFFalse))
                                    ArgStack[ArgStackPos] = Res;

                                // A true test records its counter, so the false branch is skipped
                                // once the true marker has run. A false test skips the true branch
                                // immediately, up to the true marker with the same counter. The
                                // cast requires the test function to return a report variable.
                                if (udfn == usUDFIIFTest) // Iif(...) function
                                {
                                    if (((EkReportVariable)Res).AsBoolean)
                                    {
                                        SkipIfsCount += 1;
                                        Array.Resize<int>(ref SkipIfs, SkipIfsCount);
                                        SkipIfs[SkipIfsCount - 1] = saveCounter;
                                    }
                                    else
                                    {
                                        SkipIifPart(usUDFIIFTrue, saveCounter, ref ArgStack, ref ArgStackPos, ref ArgStackCount,
                                                     ref ArgStackNested, ref MyCount, ref MyCreated, ref RCont, ref RContExpr);
                                    }
                                }
                                // Entries in SkipIfs are never removed; the lookup only needs the
                                // counter to be present.
                                bool SkipPart = false;
                                if (SkipIfsCount > 0)
                                {
                                    if (Array.IndexOf<int>(SkipIfs,saveCounter) > -1)
                                        SkipPart = true;
                                }
                                // After the true branch of a passed test has run, its false branch
                                // is skipped up to the false marker with the same counter.
                                if (udfn == usUDFIIFTrue && SkipPart)
                                {
                                    SkipIifPart(usUDFIIFFalse, saveCounter, ref ArgStack, ref ArgStackPos, ref ArgStackCount,
                                                 ref ArgStackNested, ref MyCount, ref MyCreated, ref RCont, ref RContExpr);
                                }
                                break;
                            }
                        default: // Proceed to next command parameter (skip unexecutiable command data)
                            // Since -14 has its own case, reaching this branch means an unknown
                            // item id, and evaluation aborts.
                            if (CmLastId != -14)
                            {
                                throw new System.Exception("Undefined argument in UDF");
                            }
                            break;
                    } // switch (CmLastId)
                } while (CmLastId != -14);
                // The output form is chosen from the function number of the last execute item read
                // in this method, not from any item consumed inside SkipIifPart.
                if (ResultIsField)
                {

                    EkUDFResultType rt = GetUDFResultType(udfn);
                    switch (rt)
                    {
                        case EkUDFResultType.udfrNil:
                            // A function without a result writes only the item's trailing sout
                            // text.
                            wr(RContExpr.sout);
                            break;
                        case EkUDFResultType.udfrEkReportVariable:
                            {
                                // A variable result is written through WriteVarRTF using the
                                // expression item's format, as OutVar does for plain variables.
                                string src = ((EkReportVariable)Res).AsString; //takes field value
                                WriteVarRTF(ref src, ref RContExpr.fmt, ref RContExpr.sout); // Converts using format attribued via RCont.Format and writes out via RCont.sout
                                break;
                            }
                        case EkUDFResultType.udfrImage:
                            { // Image objects in UDF functions
                                // An image is written as WMF or EMF depending on
                                // eoGraphicsWmfCompatible, followed by sout. When the function
                                // left no image, nothing is written, not even sout.
                                if (Res!=null && Res is Image)
                                {
                                if (eoGraphicsWmfCompatible)
                                    WritePictureWMF((Image)Res, ref RContExpr.fmt); // Converts using format attribued via RCont.Format and writes out via RCont.sout
                                else
                                    WritePictureEMF((Image)Res, ref RContExpr.fmt); // Converts using format attribued via RCont.Format and writes out via RCont.sout
                                wr(RContExpr.sout);
                                }
                                break;
                            }
                        case EkUDFResultType.udfrMemoryStream:
                            {
                                ((MemoryStream)Res).Seek(0, System.IO.SeekOrigin.Begin);
                                if (((MemoryStream)Res).Length>0)
                                { 
                                    AldaTec.AldaTec.CopyStream((MemoryStream)Res, Outf, 0);
                                }
                                wr(RContExpr.sout);
                                break;
                            }
                    }
                    
                  }


                //-->> Put any functional modifiers here
                if (SkipArg)
                {
                    // For SkipArg expressions, ManageResult takes the result's boolean, which
                    // requires a report-variable result.
                    ManageResult = ((EkReportVariable)Res).AsBoolean;
                }
                //-<<

            }
            finally
            {
                // This block runs even when a function or a field lookup throws, dropping the
                // references to everything listed in MyCreated and to the stacks.
                for (int i = 0; i <= MyCount - 1; i++)
                {
                    MyCreated[i] = null;
                }
                ArgStack = null;
                ArgStackNested = null;
                MyCreated = null;
                SkipIfs = null;
            }
        }

        /// <summary>
        /// Returns only the unescaped braces of st, in order. For example, "{\b x\}}" gives "{}",
        /// because the brace that follows a backslash is dropped.
        /// </summary>
        protected internal  string CountStringBalanceEmp(string st)
        {
            string R = "";
            char prev = ' ';
            int l = st.Length;
            for (int i = 1; i <= l; i++)
            {
                char c = st[i - 1];
                if ((c == '{') && (prev != '\\'))
                    R += '{';
                if ((c == '}') && (prev != '\\'))
                    R += '}';
                prev = c;
            }
            return R;
        }
        /// <summary>
        /// Performs the same extraction over ln bytes of pnt starting at index, turning each byte
        /// into a character with chr.
        /// </summary>
        protected internal  string CountBlockBalanceEmp(byte[] pnt, int index, int ln)
        {
            string R = "";
            char prev = ' ';
            for (int i = 1; i <= ln; i++)
            {
                char c = chr(pnt[index + i - 1]);
                if ((c == '{') && (prev != '\\'))
                    R += '{';
                if ((c == '}') && (prev != '\\'))
                    R += '}';
                prev = c;
            }
            return R;
        }

        /// <summary>
        /// Scans and delete empty groups, such as {}, {{}},
        /// which can be left after removing of all elements of original control block
        /// </summary>
        /// <param name="s">original control string</param>
        /// <returns>Control string devoid of empty bracket groups</returns>
        protected internal  string RemoveEmptyBrackets(string s)
        {
            int sLen;
            int i;
            string R="";
            char prev, c;
          
            sLen=s.Length;
            prev = ' ';
            // The appended space lets s[i] look one character ahead at the last position without
            // leaving the string; the loop still runs only over the original length.
            s += " ";
            // Each pass keeps brace characters only and drops every adjacent "{}" pair. Other
            // characters never reach R, so the inputs here are the brace strings built by the
            // Count*Emp methods.
            for (i = 1; i <= sLen; i++)
            {
              c = s[i - 1];
              if ((c == '{') && (s[i] != '}'))
                R += '{';
              if ((c == '}') && (prev != '{'))
                R += '}';
              prev = c;   
            };
            // Passes repeat while they shorten the text: "{{}}{" becomes "{}{" and then "{", which
            // no longer shrinks and is returned. What remains is always unmatched closing braces
            // followed by unmatched opening ones, as in "}{".
            return (R.Length < sLen) ? RemoveEmptyBrackets(R) : R;
        }
        /// <summary>
        /// If condition
        /// </summary>
        /// <param name="fldoutstr"></param>
        /// <param name="MPar"></param>
        /// <param name="Mn"></param>
        /// <param name="MElseFlag"></param>
        protected internal  void CountIfBalanceEmp(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            // Walks from an If item to its matching EndIf and gathers every unescaped brace the
            // block can emit, starting with the If's own MPar. Sources are text blocks, control
            // strings of nested items, field and expression output strings, and raw strings.
            // Nested If items raise fBalance and EndIf items lower it, but the closing EndIf's
            // strings are not added; the gathered braces, with empty pairs removed, become the
            // current scan's EmptyBalance.
            bool isF = false;          //Boolean of first call since scan positioning 
            bool EOFlag = false;
            EkRowContent RCont = new EkRowContent();    // Temp row cont (Each row content may also describe report variable)
            string fTempPar = CountStringBalanceEmp(MPar);                 // This is to check Control string balance of Scan loop
                                                                           // to prevent increment of parse pointer which may lead to
                                                                           // wrong results. If nested command structure is unbalanced
                                                                           // skip it first.
            int fBalance = 1;
            while ((CmLastId != -24) && (fBalance > 0))
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case -5:
                        CmReadBlocItem(); // Read text
                        // The text block is the bytes of PFile from zero-based offset CmLastPnt -
                        // 1, Pnt - CmLastPnt bytes long. This is why it is measured after
                        // CmReadBlocItem has moved Pnt past the block.
                        fTempPar += CountBlockBalanceEmp(PFile, CmLastPnt - 1, Pnt - CmLastPnt); // fill out out cointrol string with text data between cmd position and field command
                        break;
                    case -12: // ScanFooter
                        CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        // Scan control items inside the block add the braces of both fldoutstr and
                        // MPar as read from that item, without changing fBalance.
                        fTempPar += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -11: // ScanEntry
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        fTempPar += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -24: // EndIf
                        // Only a nested EndIf contributes its strings; the EndIf that closes this
                        // block is read and counted down, but its text is left out.
                        if (fBalance > 1)
                        {
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            fTempPar += CountStringBalanceEmp(fldoutstr + MPar);
                            fBalance--;
                        }
                        else
                        {
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            fBalance--;
                        }
                        break;
                    case -4: // EndScan
                        CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                        fTempPar += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -23: // If
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        fTempPar += CountStringBalanceEmp(fldoutstr + MPar);
                        // A nested If adds its own strings and opens one more level, which its
                        // EndIf closes.
                        fBalance++;
                        break;
                    case -21: // DoWhile
                    case -3:  // Scan
                        if (CmLastId == -3)
                        {
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        }
                        else
                        {
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        }
                        fTempPar += CountStringBalanceEmp(fldoutstr + MPar);
                        break;

                    case -2: // DataBaseField
                    case -1: // DBF
                    case 0: // Field
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        CmReadField(ref RCont); // Read var name from control peace
                        fTempPar += CountStringBalanceEmp(RCont.sout); // Get value of field converted to the string format described in Format tag
                        break;
                    case -13: // UDF - go throug expressions, count only fields
                        // An expression adds only its output text; all its inner items, the end
                        // marker included, are stepped over by CmSkip.
                        CmReadExprBeginItem(ref RCont, ref isF, ref EOFlag, ref Mn);
                        fTempPar += CountStringBalanceEmp(RCont.sout);  // Get value of field converted to the string format described in Format tag
                        while (CmLastId != -14)
                        {
                            CmReadItemInfo();
                            CmStream.Position += CmSkip;
                        };
                        break;
                    case -16: // Raw Control string
                        string SRC = "";
                        CmReadRawItem(ref SRC);
                        // Raw control strings count by their literal text.
                        fTempPar += CountStringBalanceEmp(SRC);
                        break;
                    default:
                        CmStream.Position += CmSkip;
                        break;
                }
            }
            //We've got balanceline now
            
            Scs.CurrentScanInfo.EmptyBalance = RemoveEmptyBrackets(fTempPar);
        }

        /// <summary>
        /// Collect information about scan line balance and, set it to the scaninfo attribute
        /// Call it once to collect info
        /// </summary>
        /// <param name="fldoutstr"></param>
        /// <param name="MPar"></param>
        /// <param name="Mn"></param>
        /// <param name="MElseFlag"></param>
        protected internal  void CountIfBalance(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            // ScanInfo should contain only current scan index
            CountIfBalanceEmp(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            // set it for still unprocessed scan line
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            // The walk left CmStream past the block, so after the position is set back to
            // CmPosition, the If item is read again. This restores fldoutstr, MPar, Mn and
            // MElseFlag for the caller, and Pnt returns to ScanPnt for the same reason.
            CmReadItemInfo();    
            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            Pnt = Scs.ScanPnt;

            // Only the empty balance is gathered for an If block. FullBalance is zeroed, and
            // Balance marks the collection as done.
            Scs.CurrentScanInfo.FullBalance = 0;
            Scs.CurrentScanInfo.Balance = true;
        }
        /// <summary>
        /// Net brace depth of ln bytes starting at index: +1 for each unescaped '{' and -1 for each
        /// unescaped '}', so "{\b{x}" gives 1 and "}" gives -1.
        /// </summary>
        protected internal  int CountBlockBalance(byte[] pnt, int index, int ln)
        {
            int R = 0;
            char prev = ' ';
            for (int i = 1; i <= ln; i++)
            {
                char c = (char)pnt[index + i - 1];
                if ((c == '{') && (prev != '\\'))
                    R += 1;
                if ((c == '}') && (prev != '\\'))
                    R -= 1;
                prev = c;
            }
            return R;
        }
        /// <summary>
        /// Same net count over a string; an escaped brace such as "\{" counts zero.
        /// </summary>
        protected internal  int CountStringBalance(string s)
        {
            int R= 0;
            char prev=' ';
            int l = s.Length;
            for (int i = 1; i <= l; i++)
            {
                char c = s[i - 1];
                if ((c == '{') && (prev != '\\'))
                    R += 1;
                if ((c == '}') && (prev != '\\'))
                    R -= 1;
                prev = c;
            }
            return R;
        }
        ///<summary>
        ///    For Scan or ScanFooter only
        ///</summary>
        protected internal  void CountScanBalanceFull(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            // Computes the net brace depth of the current scan's body, starting from the net count
            // of MPar, and stores it in FullBalance. An entry scan first moves forward to its
            // ScanEntry item. The walk stops at EndScan for an ordinary scan and at the next
            // ScanFooter for a footer; nested Scan and DoWhile blocks are passed over whole and
            // add only their opening string and the MPar of their closing EndScan.
            bool isF = false;
            bool EOFlag = false;
            EkRowContent RCont = new EkRowContent();    // Temp row cont (Each row content may also describe report variable)
            Int32 fBalance;
            string s;
            string tst;
            tst = "";

            // Nested scans met on the way are skipped whole by counting Scan and DoWhile items up
            // and EndScan items down, so their inner ScanEntry items cannot stop this loop.
            if (Scs.CurrentScanInfo.IsEntry) // Skip tail of footer statements
            {
                while (CmLastId != -11)
                {
                    CmReadItemInfo();
                        switch(CmLastId)
                        {
                            case -21:  // do while
                            case -3:  // Scan
                                if (CmLastId == -3)
                                {
                                    CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                                }
                                else
                                {
                                    CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                                }
                                for (fBalance = 1; fBalance > 0; )
                                {
                                    CmReadItemInfo();
                                    if ((CmLastId == -3)||(CmLastId == -21)) fBalance++;
                                    if ((CmLastId == -4)) fBalance--;
                                    CmStream.Position += CmSkip;
                                }
                                break;
                            case -11: // ScanEntry
                                CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                                break;
                            default:
                                  CmStream.Position += CmSkip;
                                  break;
                        }
                }
            }
           // MPar here is the one left by the rereading of the Scan item or by the ScanEntry item
           // read above.
           fBalance = CountStringBalance(MPar);
            
           if (!Scs.CurrentScanInfo.IsFooter)
            {
                // s holds one of two marker strings and is only compared below: "{pntg11}" lets
                // EndScan end the walk, and "{pntg12}" lets ScanFooter end it.
                s = "{pntg11}";
            } else
            {
                s = "{pntg12}";
            }
            bool SkipRest=false;
            {
                do
                {
                 CmReadItemInfo();
                 switch (CmLastId)
                 {
                     case -5: // UserText
                         CmReadBlocItem();
                         // Counts the same PFile byte range as in CountIfBalanceEmp, but as net
                         // depth.
                         fBalance += CountBlockBalance(PFile, CmLastPnt - 1, Pnt - CmLastPnt); // see note in CountBlockBalance above
                         break;
                     case -12: // ScanFooter
                         CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                         fBalance += CountStringBalance(fldoutstr);
                         // The closing item's string is counted before the walk stops.
                         if (s == "{pntg12}")  SkipRest=true;
                         break;
                     case -4:  // EndScan
                         CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                         fBalance += CountStringBalance(fldoutstr);
                         if (s == "{pntg11}") SkipRest=true;
                         break;
                     case -24: // EndIf
                         CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                         // If and EndIf items affect fBalance only through the braces in their
                         // strings.
                         fBalance += CountStringBalance(fldoutstr + MPar);
                         break;
                     case -23: // If
                         CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                         fBalance += CountStringBalance(fldoutstr + MPar);
                         break;
                     case -21: // DoWhile
                     case -3:  // Scan
                         if (CmLastId == -3)
                         {
                             CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                         }
                         else
                         {
                             CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                         }
                         fBalance += CountStringBalance(fldoutstr);

                         int i;
                         // i counts open nested scans. With one further level inside, the inner
                         // EndScan takes i to 1 and the outer to 0, ending the skip. Each EndScan
                         // is read in full, so MPar afterwards holds the strings of the closing
                         // one.
                         for (i = 1; i>0;)
                         {
                             CmReadItemInfo();
                             if ((CmLastId == -3)||(CmLastId == -21)) i++;
                             if ((CmLastId == -4)) i--;
                             if (CmLastId == -4)
                             {
                                 CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                             } else
                             {
                                 CmStream.Position += CmSkip;
                             }
                         };
                         // From the nested block's closing EndScan, only MPar is counted, not its
                         // fldoutstr.
                         fBalance += CountStringBalance(MPar);
                         break;
                     case -2: // DataBaseField
                     case -1: // DBF
                     case 0: // Field
                     case 2:
                     case 3:
                     case 4:
                     case 5:
                         CmReadField(ref RCont); // Read var name from control peace
                         fBalance += CountStringBalance(RCont.sout); // Get value of field converted to the string format described in Format tag
                         break;
                     case -13: // UDF - go throug expressions, count only fields
                         CmReadExprBeginItem(ref RCont, ref isF, ref EOFlag, ref Mn);
                         fBalance += CountStringBalance(RCont.sout); // Get value of field converted to the string format described in Format tag
                         while (CmLastId != -14)
                         {
                             CmReadItemInfo();
                             CmStream.Position += CmSkip;
                         };
                         break;
                     case -16: // Raw Control string
                         tst = "";
                         CmReadRawItem(ref tst);
                         fBalance += CountStringBalance(tst);
                         break;
                     default:
                         CmStream.Position += CmSkip;
                         break;
                 }
              } while (!SkipRest);
             // A positive value means the body opens more groups than it closes, for example 2
             // when it emits "{{" with no closers.
             Scs.CurrentScanInfo.FullBalance = fBalance;
            }
        }

        /// <summary>
        /// Collect information about scan line balance and, set it to the scaninfo attribute
        /// Call it once to collect info
        /// </summary>
        /// <param name="fldoutstr"></param>
        /// <param name="MPar"></param>
        /// <param name="Mn"></param>
        /// <param name="MElseFlag"></param>
        protected internal  void CountScanBalance(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            // ScanInfo should contain only current scan index
            CountScanBalanceEmp(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            // The empty-balance walk moved CmStream forward, so the Scan item is read again from
            // CmPosition. This restores MPar, which CountScanBalanceFull uses as its starting
            // count, and Pnt, which its text blocks are measured from; the empty walk must run
            // before the full one.
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            CmReadItemInfo();
            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
            Pnt = Scs.ScanPnt;
            CountScanBalanceFull(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);

            // Balance marks that both balances are now stored for this scan.
            Scs.CurrentScanInfo.Balance = true;
            // set it for still unprocessed scan line
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            // Rewinding a second time and rereading the Scan item leaves the stream just past it
            // and the ref parameters as they were, so the caller continues with the scan's first
            // item.
            CmReadItemInfo();
            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
            Pnt = Scs.ScanPnt;

        }
        /// <summary>
        /// For Scan or ScanFooter only
        /// </summary>
        /// <param name="fldoutstr"></param>
        /// <param name="MPar"></param>
        /// <param name="Mn"></param>
        /// <param name="MElseFlag"></param>
        protected internal  void CountScanBalanceEmp(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            // Performs the same walk as CountIfBalanceEmp, but for a Scan block. It begins with
            // the braces of the scan's MPar; nested Scan and DoWhile items raise fBalance, EndScan
            // lowers it, and the EndScan that closes the block adds nothing. If and EndIf items
            // add their strings without changing the depth.
            bool isF=false;
            bool EOFlag = false;
            EkRowContent RCont = new EkRowContent();    // Temp row cont (Each row content may also describe report variable)
            int fBalance = 0;

            string s="";
            string tst="";
            tst = CountStringBalanceEmp(MPar);
            fBalance = 1;
            while ((CmLastId != -4) && (fBalance > 0))
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case -5:
                        CmReadBlocItem();
                        tst += CountBlockBalanceEmp(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                        break;
                    case -12: // ScanFooter
                        CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        tst += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -11: // ScanEntry
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        tst += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -24: // EndIf
                        CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                        tst += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -4: // EndScan
                        // Only a nested EndScan contributes its strings; the one closing this
                        // block is read and counted down but left out.
                        if (fBalance > 1)
                        {
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            tst += CountStringBalanceEmp(fldoutstr + MPar);
                            fBalance--;
                        } else
                        {
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            fBalance--;
                        }
                        break;
                    case -23: // If
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        tst += CountStringBalanceEmp(fldoutstr + MPar);

                        break;
                    case -21: // DoWhile
                    case -3:  // Scan
                        if (CmLastId == -3)
                        {
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        }
                        else
                        {
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        }
                        tst += CountStringBalanceEmp(fldoutstr + MPar);
                        fBalance++;
                        break;
                    case -2: // DataBaseField
                    case -1: // DBF
                    case 0: // Field
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        CmReadField(ref RCont); // Read var name from control peace
                        tst += CountStringBalanceEmp(RCont.sout); // Get value of field converted to the string format described in Format tag
                        break;
                    case -13: // UDF - go through expressions, count only fields
                        CmReadExprBeginItem(ref RCont, ref isF, ref EOFlag, ref Mn);
                        tst += CountStringBalanceEmp(RCont.sout);  // Get value of field converted to the string format described in Format tag
                        // An expression's inner items, the end marker included, are stepped over
                        // without being read.
                        while ( CmLastId != -14)
                        {
                            CmReadItemInfo();
                            CmStream.Position += CmSkip;
                        };
                        break;
                    case -16: // Raw Control string
                        s = "";
                        CmReadRawItem(ref s);
                        tst += CountStringBalanceEmp(s);
                        break;
                    default:
                        CmStream.Position += CmSkip;
                        break;
                }
            }
            
            // The braces the scan body leaves unmatched, with empty pairs removed, become the
            // current scan's EmptyBalance.
            Scs.CurrentScanInfo.EmptyBalance = RemoveEmptyBrackets(tst);
        }

        // Skip block of control data inside the if block
        // Used after false result of IF condition checking
        // Call after CmReadIfItem
        protected internal void SkipIfBlock(ref string fldoutstr, ref string MPar,
                  ref ushort Mn, ref bool MElseFlag)
        {
            // b counts open If blocks, starting at 1 for the If just read; the loop ends after the
            // EndIf that brings it to 0.
            int b = 1;
            do
            {
                CmReadItemInfo();
                // test marks items read in full, which carry a scan number in Mn. Only after these
                // is the current scan switched.
                bool test = true;
                switch (CmLastId)
                {
                    case -3:
                       CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                       break;
                    case -21:
                       CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                       break;
                    case -11:
                       CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                       break;
                    case -12:
                       CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                       break;
                    case -13:
                       // For an expression, the begin item's data is skipped first, and then every
                       // item through the end marker.
                       CmStream.Position += CmSkip;
                       while (CmLastId != -14)
                       {
                           CmReadItemInfo();
                           CmStream.Position += CmSkip;
                       }
                       test = false;
                       break;
                    case -4:
                        CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                       break;
                    case -24:
                        b--;
                        CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -23:
                        b++;
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        break;
                    default:
                        CmStream.Position += CmSkip;
                        test = false;
                        break;
                            
                }
                if (test)
                {
                    // FirstPass is set on the scan that is current before the switch to the scan
                    // named by Mn.
                    Scs.CurrentScanInfo.FirstPass = true;
                    Scs.SetCurrentScan(Mn);
                }

            } while (b>0); // cycling through identical nested structures
            // The skipped block is replaced by the current scan's EmptyBalance, followed by the
            // fldoutstr and MPar of the closing EndIf. Only the block's unmatched braces and the
            // EndIf's own strings reach the output.
            wr(Scs.CurrentScanInfo.EmptyBalance);
            wr(fldoutstr);
            wr(MPar); // Finish properly and clean footer stuff
        }
    }
}
