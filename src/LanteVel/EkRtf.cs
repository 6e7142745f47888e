/*
 * Builds an RTF report from an RTF template in two passes over shared state. PutField first
 * compiles each template field into items in CmStream, then replays those items, copying template
 * text by way of Pnt, repeating scan blocks against the scan stack Scs and choosing IF branches.
 * SkipScanBlock and InitSkipUDF walk past a block's items without producing its body. Font, color,
 * style and document-info tables met during replay are logged with SaveToOutTable and written into
 * the final output when the temporary stream is copied. The Execute methods reset the success flag
 * and error message, run the report, then raise OnFinished. Adding a handler to any of the events
 * here replaces the one stored before.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;
using BraviTo;
using AldaTec;
using BeldeDex;


namespace LanteVel
{
    public partial class EkRtf: EkBaseRTFReport
    {

        /// <summary>
        /// Reads one compiled expression, from its begin item up to the expression end item (-14),
        /// and mirrors its evaluation on a local stack. Field items push null, variable items push
        /// their field, constants push a new local EkReportVariable, and each function item (-15)
        /// replaces its arguments with a single null entry. InitFunctions runs only for function
        /// items whose mode is negative; it gets the gathered parameters and, by reference, the
        /// field of the begin item.
        /// </summary>
        protected internal void InitSkipUDF()
        {
            bool CmUDFExprFlag = false;
            bool CmUDFExprFlagBlock = false;
            EkRowContent CmRowContent = new EkRowContent();
            EkRowContent tmprc = new EkRowContent();
            // Holds every local variable made for a constant, so the finally block can drop all of
            // those references together.
            object[] CmReportVariables =  {}; // Array of ReportVariable
            var numVars = 0;
            ushort CmUDFBlockLevel = 0;
            object[] CmExprStack = {};
            object[] UDFParams =  {}; // Array of ReportVariable
            var CmExprStackSize = 0;
            // A top index of -1 means the stack is empty; CmExprStackSize is the allocated length,
            // which only grows.
            var CmExprStacklTop = -1;
            var pnt1 = 0;
            var pnt2 = 0;
            var pnt3 = 0;
            var cnt = 0;
            var numargs = 0;
            var mode = 0;


            CmExprStacklTop = -1;
            CmExprStackSize = 0;
            Array.Resize(ref CmExprStack, 0);
            Array.Resize(ref UDFParams, 0);
            numVars = 0;
            Array.Resize(ref CmReportVariables, 0);
            CmUDFExprFlag = false;
            CmUDFBlockLevel = 0;
            // The begin item fills CmRowContent and the block level; that level is made the
            // current scan before any operand is read.
            CmReadExprBeginItem(ref CmRowContent, ref CmUDFExprFlag, ref CmUDFExprFlagBlock, ref CmUDFBlockLevel);
            Scs.SetCurrentScan(CmUDFBlockLevel);
            try
            {
                // At least one item is read; the loop ends right after the expression end item
                // (-14) has been consumed.
                do
                {
                    // Sets CmLastId to the next item's id and CmSkip to the byte count the default
                    // branch adds to step over an item it does not handle.
                    CmReadItemInfo();
                    switch (CmLastId)
                    {
                        case -2:
                        case -1:
                            CmReadField(ref tmprc);
                            CmExprStacklTop++;
                            // A push grows the array by one slot only when the new top would pass
                            // its length: with top -1 and size 0, the push makes top 0 and size 1.
                            if(CmExprStackSize < CmExprStacklTop + 1)
                            {
                                CmExprStackSize++;
                                Array.Resize(ref CmExprStack, CmExprStackSize);
                            }
                            // Field operands are only consumed; a null entry keeps the argument
                            // position for a later function item.
                            CmExprStack[CmExprStacklTop] = null;
                            break;
                        case 0:
                            CmReadField(ref tmprc);
                            CmExprStacklTop++;
                            if(CmExprStackSize < CmExprStacklTop + 1)
                            {
                                CmExprStackSize++;
                                Array.Resize(ref CmExprStack, CmExprStackSize);
                            }
                            CmExprStack[CmExprStacklTop] = tmprc.Field;
                            break;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            CmReadField(ref tmprc);
                            CmExprStacklTop++;
                            if(CmExprStackSize < CmExprStacklTop + 1)
                            {
                                CmExprStackSize++;
                                Array.Resize(ref CmExprStack, CmExprStackSize);
                            }
                            // Constants become fresh local report variables, which are also
                            // appended to CmReportVariables.
                            CmExprStack[CmExprStacklTop] = new EkReportVariable(this);
                            ((EkReportVariable)(CmExprStack[CmExprStacklTop])).Local = true;
                            numVars++;
                            Array.Resize(ref CmReportVariables, numVars);
                            CmReportVariables[numVars-1] = CmExprStack[CmExprStacklTop];
                            break;
                        case -14:
                            CmReadExprEndItem();
                            break;
                        case -15:
                            CmReadExecuteUDFItem(out mode, out numargs, out pnt1, out pnt2, out pnt3);
                            Array.Resize(ref UDFParams, numargs);

                            // Arguments are the top numargs entries in push order: with top 4 and
                            // numargs 2, UDFParams[1] is stack[4] and UDFParams[0] is stack[3].
                            for(cnt = numargs - 1; cnt >= 0; cnt--)
                            {
                                UDFParams[cnt] = CmExprStack[CmExprStacklTop - numargs + cnt + 1];
                            }

                            if(mode < 0)
                                InitFunctions(mode, UDFParams, numargs, ref CmRowContent.Field);
                            UDFParams =  null;
                            // Popping the arguments and then pushing one null leaves a single
                            // entry for the call's result: in the example the top goes from 4 to 2
                            // and then to 3. With numargs 0 nothing is popped and one null is
                            // pushed.
                            CmExprStacklTop -= numargs;

                            CmExprStacklTop++;
                            if(CmExprStackSize < CmExprStacklTop + 1)
                            {
                                CmExprStackSize++;
                                Array.Resize(ref CmExprStack, CmExprStackSize);
                            }
                            CmExprStack[CmExprStacklTop] = null;
                            break;
                        default:
                            // Item kinds an expression does not need are stepped over by their
                            // CmSkip length.
                            CmStream.Position += CmSkip;
                            break;
                    }
                }
                while (CmLastId != -14);
            }
            finally
            {
                // Runs even when a read throws, so the locally created variables are always
                // dropped.
                for(cnt = 0; cnt <= CmReportVariables.Length - 1; cnt++)
                {
                    CmReportVariables[cnt] = null;
                }
                CmExprStack = null;
                UDFParams = null;
                CmReportVariables = null;
            }
        }

        /// <summary>
        /// Moves through the compiled items of a scan block whose body is not produced. It starts
        /// at depth 1, just after the scan header, and returns once the matching end scan item (-4)
        /// is read. Nested SCAN and SCANWHILE headers add a level and each end scan removes one: a
        /// block with one nested scan goes 1, 2, 1, 0. The items read keep updating fldoutstr, MPar
        /// and Mn, so the strings written at the end come from the last end scan item.
        /// </summary>
        protected internal void SkipScanBlock(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            var CmScanNestLevel = 1;

            while (CmScanNestLevel > 0) 
            {
                CmReadItemInfo();
                var fRun = true;
                switch (CmLastId)
                {
                    case -3:
                        CmScanNestLevel++;
                        CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -21:
                        CmScanNestLevel++;
                        CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -11:
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -12:
                        CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    // Expressions are walked by InitSkipUDF, and the current scan stays as that
                    // method set it.
                    case -13: 
                        InitSkipUDF();
                        fRun = false;
                        break;
                    case -4:
                        CmScanNestLevel--;
                        CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    // IF and ENDIF items are read so their strings and scan number are picked up,
                    // but they leave the depth unchanged.
                    case -24:
                        CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -23:
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        break;
                    default:
                        CmStream.Position += CmSkip;
                        fRun = false;
                        break;
                }

                // For each structural item read, the scan current at this point is marked
                // FirstPass, then the item's scan number Mn becomes current.
                if (fRun)
                {
                    Scs.CurrentScanInfo.FirstPass = true;
                    Scs.SetCurrentScan(Mn);
                }
            }
            // After the block, the current scan's EmptyBalance is written, followed by the closing
            // item's two strings.
            wr(Scs.CurrentScanInfo.EmptyBalance);
            wr(fldoutstr);
            wr(MPar);
        }

        /// <summary>
        /// Runs the whole report. A compile pass turns template fields into CmStream items, a run
        /// pass replays them into a temporary stream, and a final pass copies that stream to the
        /// output with the logged RTF tables inserted. The finally block releases the streams, scan
        /// stack and lists whether or not a pass throws, and clears IsExecute.
        /// </summary>
        protected internal virtual void PutField()
        {
            ushort nScans = 0;
            string ds_str = "";
            int FieldTag = 0;
            var SkipFlag = false;
            string fldstr, fmtstr;
            string BackSlash = "";
            EkFieldFormat FldFormat;
            int fld_n = 0;

            // Every list and table is set to null before the try, so the null checks in finally
            // hold even if building one of them fails.
            DocColorTable = null;
            DocColorCount = 0;
            SetOutfToNil();
            RTFFont = null;
            IsFontTable = false;
            RTFColor = null;
            IsColorTable = false;
            RTFStyle = null;
            IsStyle = false;
            RTFDocInfo = null;
            IsDocInfo = false;
            LastBoundaryPnt = -1;
            KwdPnt = -1;
            OutTab = null;
            try
            {
                RTFFont = new EkFontStringList();
                RTFColor = new EkColorStringList();
                RTFStyle = new ArrayList();
                RTFDocInfo = new ArrayList();
                fldstr = "";
                fmtstr = "";
                PrintRTI("--------- Read template ---------\r\n");
                ReadFileBody();
                // The template must begin with the five characters {\rtf; a plain text template
                // fails here, before the output file is touched.
                if (!(chr(PFile[0]) == '{' && chr(PFile[1]) == '\\' && chr(PFile[2]) == 'r' && chr(PFile[3]) == 't' && chr(PFile[4]) == 'f'))
                {
                    if(!TmLoaded)
                        FreePFile();
                    throw (new System.Exception("Template is not RTF file."));
                }
                if (System.IO.File.Exists(OutFile))
                {
                    System.IO.File.Delete(OutFile);
                }
                PrintRTI("--------- Compile template ---------\r\n");
                CreateCmStream();
                CmSaveBegin();
                UnicodeSkipCount = 1;
                UcStack.Clear();
                while (! FileEof())
                {
                    // Each field string is split into field text and format text, and fldnum
                    // classifies it. For tags -2, -1, 0 and 2 to 5, the value the Process call
                    // returns is saved through CmSaveField; the other tags get no save call here.
                    ds_str = GetNextReportField();
                    PrintRTI("testf=" + ds_str);
                    CutRtString(ds_str, ref fldstr, ref fmtstr);
                    // A fresh format for each field, so settings from one field do not carry into
                    // the next.
                    FldFormat = new EkFieldFormat(0, 0, 0, 0, 0);
                    FldFormat.FmtNumber = 0;
                    FieldTag = fldnum(ref fldstr, ref FldFormat);
                    PrintRTI("Type = " + FieldTag + " Field = " + fldstr + " Scan level = " + Scs.ScLevel + "\r\n");

            
                    // Tags without a case add nothing to CmStream.
                    switch (FieldTag)
                    {

                        case -27	: // ELSIF
                            ProcessElsIfDefinition(ref fldstr, ref fmtstr, ref BackSlash, ref fld_n);
                            break;

                        case -25	: // ELSE
                            ProcessElseDefinition(ref fldstr, ref fmtstr, ref BackSlash, ref fld_n);
                            break;

                        case -24	: // ENDIF
                            ProcessEndIfDefinition(ref fldstr, ref fmtstr, ref BackSlash, ref fld_n);
                            break;

                        case -23	: // IF
                            ProcessIfDefinition(ref fldstr, ref fmtstr, ref BackSlash, ref fld_n);
                            break;

                        case -13	: // UDF
                            ProcessExpression(ref fldstr, ref fmtstr, ref FldFormat);
                            break;

                        case -12	:
                        case -11 :
                        case -4	:
                        case -3	: // SCAN
                            ProcessScanDefinition(FieldTag, ref fldstr, ref fmtstr, ref BackSlash, ref fld_n);
                            break;

                        case -5	: // {...}
                            CmSaveBlocItem();
                            break;

                        case -2	:
                        case -1 :
                            CmSaveField(FieldTag, ProcessField(FieldTag, ref fldstr, ref fmtstr, ref ds_str, ref FldFormat));
                            break;

                        case 0		: // VAR
                            CmSaveField(0, ProcessVar(ref fldstr, ref fmtstr, ref ds_str, ref FldFormat));
                            break;

                        case 1		: // UDF
                            ProcessUDF(ref fldstr, ref fldstr, ref fmtstr, ref FldFormat);
                            break;

                        case 2		: // STRING CONSTANT
                        case 3		: // DOUBLE CONSTANT
                        case 4		: // INTEGER CONSTANT
                        case 5		: // DATETIME CONSTANT
                            CmSaveField(FieldTag, ProcessConst(FieldTag, ref fldstr, ref fmtstr, ref ds_str, ref FldFormat));
                            break;
                    }

                }
                CmSaveEnd();
                // If any scan level is still open, the innermost open block decides the message: a
                // scan kind expects endscan and an IF kind expects endif.
                if(Scs.ScLevel > 0)
                {
                    if(Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngScan || Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngScanEntry ||
                            (Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngScanFooter))
                        throw (new System.Exception("Nesting error - endscan expected, but end of document found"));
                    if(Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngIf || Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngElse ||
                            (Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngElsIf))
                        throw (new System.Exception("Endif expected, but end of document found"));
                }
                
                // Really report creation BEGIN
                PrintRTI("--------- Run Report ---------\r\n");
                // Output now goes to the temporary stream. Pnt is the read position in the
                // template text PFile and restarts at 0, as does CmStream.
                InTable = false;
                CreateTmpStream();
                SetOutfToTmp();
                fldstr = "";
                fmtstr = "";
                Pnt = 0;
                SeekToBeginCmStream();

                PrintRTI("Before While Position = " + CmStream.Position + " CmSkip = " + CmSkip + " CmLastID = " + CmLastId
                    + "\r\n");

                // Replays items until id -10000 is read; that item falls to the default branch and
                // is skipped.
                while(CmLastId != -10000)
                {
                    CmReadItemInfo();
                    PrintRTI("Inside while Position = " + CmStream.Position + " CmSkip = " + CmSkip + " CmLastID = " + CmLastId + "\r\n");
                    switch (CmLastId)
                    {
                        // Header tables are parsed rather than copied, and SaveToOutTable adds an
                        // OutTab entry with this id so the final pass can write the table there.
                        case -20	: // DocInfo
                            PrintRTI("-20 DocInfo\r\n");
                            CmReadDocInfo();
                            SaveToOutTable(-20);
                            break;

                        case -19	: // StyleSheet
                            PrintRTI("-19 StyleSheet\r\n");
                            CmReadStyleSheet();
                            SaveToOutTable(-19);
                            break;

                        case -18	: // ColorTable
                            PrintRTI("-18 ColorTable\r\n");
                            CmReadColorTable();
                            SaveToOutTable(-18);
                            break;

                        case -17	: // FontTable
                            PrintRTI("-17 FontTable\r\n");
                            CmReadFontTable();
                            SaveToOutTable(-17);
                            break;

                        case -16	: // RAW
                            PrintRTI("[-16]");
                            OutRaw();
                            break;

                        case -13	: // UDF
                            PrintRTI("[-13 UDF]");
                            OutUDF();
                            break;

                        // Copies raw template text: with CmLastPnt at 100 and Pnt at 120, as left
                        // by the read call, wrBlock gets start 99 and length 20.
                        case -10	: // '{'
                            PrintRTI("[-10]");
                            CmReadBalancedBlocItem();
                            wrBlock(PFile, CmLastPnt-1, Pnt-CmLastPnt);
                            break;

                        case -7	: // EndofTableRow
                            PrintRTI("[-7 EndTableRow]");
                            CmReadTableEnd();
                            InTable = false;
                            break;

                        case  -6 : // BeginofTableRow
                            PrintRTI("[-7 BeginTableRow]");
                            CmReadTableBegin();
                            InTable = true;
                            break;

                        case -5		: // {...}
                            PrintRTI("[-5]");
                            CmReadBlocItem();
                            wrBlock(PFile, CmLastPnt-1, Pnt-CmLastPnt);
                            break;

                        case -11 :// ScanEntry
                            PrintRTI("-11 ScanEntry\r\n");
                            CmReadScanEntryItem(ref fldstr, ref fmtstr, ref nScans);
                            wr(fldstr);
                            wr(fmtstr);
                            Scs.SetCurrentScan(nScans);
                            break;

                        // Moves the scan's dataset to the next record unless it is already at its
                        // end; for a scan-while block ManageResult is also cleared.
                        case -22 :// SCAN SKIP
                            PrintRTI("-22 Skip scan dataset\r\n");
                            CmReadScanSkipItem(ref nScans);
                            Scs.SetCurrentScan(nScans);
                            if(Scs.NotDataSetEof())
                            {
                                Scs.GoNext();
                            }
                            if(Scs.CurrentScanInfo.IsWhile)
                                ManageResult = false;
                            break;

                        // Closes an IF: the block is marked completed, and ManageResult returns to
                        // the value the IF case saved in ScanManageResult.
                        case -24 :// ENDIF
                            PrintRTI("-24 ENDIF\r\n");
                            nScans = 0;
                            CmReadEndIfItem(ref fldstr, ref fmtstr, ref nScans);
                            Scs.SetCurrentScan(nScans);
                            Scs.CurrentScanInfo.FirstPass = false;
                            wr(fldstr);
                            wr(fmtstr);
                            Scs.CurrentScanInfo.IsCompleted = true;
                            ManageResult  = Scs.CurrentScanInfo.ScanManageResult;
                            break;

                        // Decides whether the scan repeats. While the dataset is not at its end
                        // and the scan is not completed, OnScanRecord runs, braces are balanced,
                        // and both the item stream and the template position jump back to the
                        // scan's entry. Otherwise the closing format text is written and OnScanEof
                        // runs once.
                        case -12 :// ScanFooter
                        case -4 : // EndScan
                            PrintRTI("-12 -4 ScanFooter or EndScan\r\n");
                            int CMLastID1 = CmLastId;
                            nScans = 0;
                            if(CMLastID1 == -4)
                            {
                                CmReadEndScanItem(ref fldstr, ref fmtstr, ref nScans);
                            }
                            else
                            {
                                CmReadScanFooterItem(ref fldstr, ref fmtstr, ref nScans);
                            }

                            Scs.SetCurrentScan(nScans);
                            Scs.CurrentScanInfo.FirstPass = false;
                            wr(fldstr);
                            if(Scs.NotEof() == true && Scs.CurrentScanInfo.IsCompleted == false && get_OnScanRecord() != null)
                            {
                                PrintRTI("Call OnScanRecord\r\n");
                                get_OnScanRecord().Invoke(Scs.CurrentScanInfo);
                            }
                            // This condition is evaluated again after OnScanRecord, so changes the
                            // handler makes to the scan info or its dataset count for this
                            // decision.
                            if(Scs.NotEof() == true && Scs.CurrentScanInfo.IsCompleted == false)
                            {
                                PrintRTI("Scs.NotEof\r\n");
                                // A negative FullBalance writes that many '{' and a positive one
                                // that many '}': -2 writes two '{', 3 writes three '}', and 0
                                // writes nothing.
                                for(int i = Scs.CurrentScanInfo.FullBalance; i <= -1; i++)
                                {
                                    wr("{");
                                }

                                for(int i = 1; i <= Scs.CurrentScanInfo.FullBalance; i++)
                                {
                                    wr("}");
                                }

                                // Re-reads the header item the scan started with, which refreshes
                                // fldstr, fmtstr and nScans; an item with any other id is not read
                                // here.
                                CmStream.Position = Scs.CurrentScanInfo.EntryCmPosition;
                                CmReadItemInfo();
                                switch(CmLastId)
                                {
                                    case -21	: // SCANWHILE
                                        CmReadScanWhileItem(ref fldstr, ref fmtstr, ref nScans);
                                        break;
                                    case -11 :// SCANENTRY
                                        CmReadScanEntryItem(ref fldstr, ref fmtstr, ref nScans);
                                        break;
                                    case -3	: // SCAN
                                        CmReadScanItem(ref fldstr, ref fmtstr, ref nScans);
                                        break;
                                }
                        
                                // Template reading restarts at the scan's entry point, and the
                                // header's format text is written again for the new pass; NewPage
                                // adds an RTF page break before it.
                                Pnt = Scs.ScanEntryPnt;
                                wr(fmtstr);
                                if(Scs.CurrentScanInfo.NewPage == true)
                                    wr("\\page ");
                            }
                            else
                            {
                                PrintRTI("Eof in ScanFooter or EndScan\r\n");
                                wr(fmtstr);
                                Scs.CurrentScanInfo.FirstPass = true;
                                // IsCompleted guards OnScanEof, so the event fires only once until
                                // the scan is started again.
                                if(Scs.CurrentScanInfo.IsCompleted == false)
                                {
                                    if(get_OnScanEof() != null)
                                    {
                                        get_OnScanEof().Invoke(Scs.CurrentScanInfo);
                                    }
                                    Scs.CurrentScanInfo.IsCompleted = true;
                                }
                            }
                            break;

                        case -23 :// IF ELSE ENDIF
                            PrintRTI("[-23 IF]");
                            nScans = 0;
                            CmReadIfItem(ref fldstr, ref fmtstr, ref nScans, ref SkipFlag);
                            wr(fldstr);
                            // save_fp carries the enclosing scan's FirstPass into the IF's scan
                            // entry; at top level it is true.
                            var save_fp = true;
                            if (Scs.ScLevel > 0)
                            {
                                save_fp = Scs.CurrentScanInfo.FirstPass;
                            }
                            Scs.SetCurrentScan(nScans);
                            Scs.CurrentScanInfo.FirstPass = save_fp;
                            // CountIfBalance runs only while the entry's Balance is still false.
                            if(Scs.CurrentScanInfo.Balance == false)
                            {
                                CountIfBalance(ref fldstr, ref fmtstr, ref nScans, ref SkipFlag);
                            }
                            // The branch result is saved before the choice is made, so the ENDIF
                            // case can restore ManageResult from it.
                            Scs.CurrentScanInfo.ScanManageResult = Scs.LastManageResult();
                            // The body is skipped when SkipFlag equals the last manage result, for
                            // example when both are false; otherwise its format text is written
                            // and the block is left open.
                            if(SkipFlag == Scs.LastManageResult())
                            {
                                SkipIfBlock(ref fldstr, ref fmtstr, ref nScans, ref  SkipFlag);
                                Scs.CurrentScanInfo.IsCompleted = true;
                            }
                            else
                            {
                                wr(fmtstr);
                                Scs.CurrentScanInfo.IsCompleted = false;
                            }
                            break;

                        // OnScanBefore fires before the dataset is checked. When NoEof is set and
                        // the dataset is already at its end, SkipScanBlock passes over the whole
                        // block and OnScanEof fires. In every other case the body starts at the
                        // first record and OnScanRecord fires.
                        case -21 :// ScanWhile
                        case -3	: // SCAN
                            PrintRTI("-3 -21 Scan or ScanWhile\r\n");
                            int cmlltemp = CmLastId;
                            nScans = 0;
                            if(cmlltemp == -3)
                            {
                                CmReadScanItem(ref fldstr, ref fmtstr, ref nScans);
                            }
                            else
                            {
                                CmReadScanWhileItem(ref fldstr, ref fmtstr, ref nScans);
                            }
                            wr(fldstr);
                            Scs.SetCurrentScan(nScans);
                            Scs.CurrentScanInfo.FirstPass = true;
                            if(Scs.CurrentScanInfo.Balance == false)
                                CountScanBalance(ref fldstr, ref fmtstr, ref nScans, ref SkipFlag);
                            if(get_OnScanBefore() != null)
                            {
                                get_OnScanBefore().Invoke(Scs.CurrentScanInfo);
                            }
                            if(Scs.CurrentScanInfo.NoEof == true && Scs.NotEof() == false)
                            {
                                SkipScanBlock(ref fldstr, ref fmtstr, ref nScans, ref SkipFlag);
                                if(get_OnScanEof() != null)
                                {
                                    get_OnScanEof().Invoke(Scs.CurrentScanInfo);
                                }
                                Scs.CurrentScanInfo.IsCompleted = true;
                            }
                            else
                            {
                                wr(fmtstr);
                                Scs.GoFirst();
                                Scs.CurrentScanInfo.IsCompleted = false;
                                if(get_OnScanRecord() != null)
                                {
                                    get_OnScanRecord().Invoke(Scs.CurrentScanInfo);
                                }
                            }
                            break;

                        case -2 :
                        case -1 :
                            PrintRTI("[-2 -1 Field]\r\n");
                            OutAnyField();
                            PrintRTI("After OutAnyField Position = " + CmStream.Position + " CmSkip = " + CmSkip + "\r\n");
                            break;

                        case 0		: // VAR
                            PrintRTI("[0 Var]");
                            OutVar();
                            break;

                        // Tag 1 items are only traced; they produce no output.
                        case 1		: // UDF
                            PrintRTI("\r\n[1 This is an error]\r\n");
                            break;

                        case 2		: // STRING CONSTANT
                        case 3		: // DOUBLE CONSTANT
                        case 4		: // INTEGER CONSTANT
                        case 5		: // DATETIME CONSTANT
                            PrintRTI("[Const]");
                            OutConst(CmLastId);
                            break;

                        // Unknown items and the -10000 end item are stepped over by their CmSkip
                        // length.
                        default:
                            CmStream.Position += CmSkip;
                            break;
                    }
                }
                PrintRTI("[End Template]\r\n");
                // Adds a final OutTab entry with id 0, then output switches from the temporary
                // stream to the real one, and both streams are rewound.
                SaveToOutTable(0);
                SetOutf();
                Outf.Seek(0, System.IO.SeekOrigin.Begin);
                TmpStream.Seek(0, System.IO.SeekOrigin.Begin);
                if(OutTab.Length > 0)
                {
                    // For each record, the next n2 - n1 bytes of the temporary stream are copied,
                    // then the table named by its id is written, with DocInfo (-20) writing
                    // nothing. For example, n1 0 and n2 500 copies 500 bytes, then id -17 writes
                    // the font table.
                    foreach(EkOutTabRec tbl in OutTab)
                    {
                        if(tbl.n2 - tbl.n1 > 0)
                        {
                            AldaTec.AldaTec.CopyStream(TmpStream, Outf, tbl.n2 - tbl.n1);
                        }

                        switch(tbl.id)
                        {
                            case -20 :// DOCINFO
                                break;

                            case -19 :// STYLE
                                OutStyle();
                                break;

                            case  -18: // COLOR
                                OutColorTable();
                                break;

                            case -17 :// FONT
                                OutFontTable();
                                break;
                        }
                    }
                }
                else
                {
                    AldaTec.AldaTec.CopyStream(TmpStream, Outf, 0);
                }
                PrintRTI("[End write to stream]\r\n");
            }
            finally
            {
                for(int i = 0; i <= DocColorCount - 1; i++)
                {
                    DocColorTable[i] = null;
                }
                DocColorTable =  null;
                DocColorCount = 0;
                if(Scs != null)
                    Scs.Dispose();
                // A failure while freeing the temporary stream is swallowed, so the output, item
                // stream and template are still released.
                try
                {
                    FreeTmpStream();
                }
                catch  
                {

                }
                FreeOutf();
                FreeCmStream();
                if(!TmLoaded)
                    FreePFile();
                if(RTFFont != null)
                {
                    RTFFont =  null;
                    IsFontTable = false;
                }
                if(RTFColor != null)
                {
                    RTFColor =  null;
                    IsColorTable = false;
                }
                if(RTFStyle != null)
                {
                    RTFStyle =  null;
                    IsStyle = false;
                }
                if(RTFDocInfo != null)
                {
                    RTFDocInfo =  null;
                    IsDocInfo = false;
                }
                if(OutTab != null)
                {
                    OutTab =  null;
                }
                InTable = false;
                IsExecute = false;
                PrintRTI("[Stop RTI]\r\n");
                StopRTInfo();
            }
        }

        /// <summary>
        /// Bit flags that combine with OR; the names and values match the GDI+ options for
        /// converting EMF data to WMF.
        /// </summary>
        internal enum EmfToWmfBitsFlags : byte
        {
            EmfToWmfBitsFlagsDefault = 0x00,
            EmfToWmfBitsFlagsEmbedEmf = 0x01,
            EmfToWmfBitsFlagsIncludePlaceable = 0x02,
            EmfToWmfBitsFlagsNoXORClip = 0x04
        }

        /// <summary>
        /// Set true at the start of each Execute call and false when that call throws; hidden from
        /// the designer's property grid.
        /// </summary>
        [Browsable(false)]
        public bool ExecuteSuccessful
            {get {return FExecuteSuccessful;}
        }


        /// <summary>
        /// Holds "No errors." after a reset, or the message of the exception that ended the last
        /// Execute call.
        /// </summary>
        [Browsable(false)]
        public string LastErrMsg
            {get {return FLastErrMsg;}
        }

        /// <summary>
        /// Holds one handler. Adding one replaces whatever was stored, and removing clears it only
        /// when the given delegate equals the stored one: adding A then B and then removing A
        /// leaves B. The lock taken again inside set_OnImageFormat is re-entered by the same
        /// thread, so it does not block.
        /// </summary>
        public event EkOnImageFormat OnImageFormat
        {
            add 
            {
                lock(this)
                {
                    set_OnImageFormat(value);
                }
            }

            remove 
            {
                lock(this)
                {
                    if (get_OnImageFormat() != value)
                        return;
                    else
                        set_OnImageFormat(null);
                }
            }
        }

        public EkOnImageFormat get_OnImageFormat()
        {
            lock(this)
            {
                return FOnImageFormat;
            }
        }

        public void set_OnImageFormat(EkOnImageFormat Value)
        {
            lock(this)
            {
                FOnImageFormat = Value;
            }
        }

        /// <summary>
        /// Same single-handler rule as OnImageFormat; PutField calls the stored handler when a scan
        /// starts, before the dataset is checked.
        /// </summary>
        public event EkOnScanBefore OnScanBefore
        {
            add 
            {
                lock(this)
                {
                    set_OnScanBefore(value);
                }
            }

            remove 
            {
                lock(this)
                {
                    if (get_OnScanBefore() != value)
                        return;
                    else
                        set_OnScanBefore(null);
                }
            }
        }

        public EkOnScanBefore get_OnScanBefore()
        {
            lock(this)
            {
                return FOnScanBefore;
            }
        }

        public void set_OnScanBefore(EkOnScanBefore Value)
        {
            lock(this)
            {
                FOnScanBefore = Value;
            }
        }

        /// <summary>
        /// Same single-handler rule; PutField calls it when a scan enters its first record and
        /// before each jump back to the scan's entry.
        /// </summary>
        public event EkOnScanRecord OnScanRecord
        {
            add 
            {
                lock(this)
                {
                    set_OnScanRecord(value);
                }
            }

            remove 
            {
                lock(this)
                {
                    if (get_OnScanRecord() != value)
                        return;
                    else
                        set_OnScanRecord(null);
                }
            }
        }

        public EkOnScanRecord get_OnScanRecord()
        {
            lock(this)
            {
                return FOnScanRecord;
            }
        }

        public void set_OnScanRecord(EkOnScanRecord Value)
        {
            lock(this)
            {
                FOnScanRecord = Value;
            }
        }

        /// <summary>
        /// Same single-handler rule; PutField calls it when a scan ends, or when an empty scan with
        /// NoEof set is skipped.
        /// </summary>
        public event EkOnScanEof OnScanEof
        {
            add 
            {
                lock(this)
                {
                    set_OnScanEof(value);
                }
            }

            remove 
            {
                lock(this)
                {
                    if (get_OnScanEof() != value)
                        return;
                    else
                        set_OnScanEof(null);
                }
            }
        }

        public EkOnScanEof get_OnScanEof()
        {
            lock(this)
            {
                return FOnScanEof;
            }
        }

        public void set_OnScanEof(EkOnScanEof Value)
        {
            lock(this)
            {
                FOnScanEof = Value;
            }
        }

        /// <summary>
        /// Passes Container to the base constructor, then runs CommonCreate.
        /// </summary>
        public EkRtf(System.ComponentModel.IContainer Container) : base(Container)
        {
            CommonCreate();
        }
        /// <summary>
        /// Runs base.Destroy only on the first call; after that, Disposed_ makes each call return
        /// at once.
        /// </summary>
        public override void Destroy()
        {
            if (Disposed_)
                return;
            else
            {
                base.Destroy();
                Disposed_ = true;
            }
        }

        /// <summary>
        /// Clears UseStream, unlike ExecuteStream, and resets the status. OnFinished is raised only
        /// after ExecReport completes. An exception from ExecReport or from the OnFinished handler
        /// marks the run as failed, stores its message and is thrown again.
        /// </summary>
        public virtual void Execute()
        {
            {
                UseStream = false;
                FExecuteSuccessful = true;
                FLastErrMsg = "No errors.";
                try
                {
                    ExecReport();
                    if (get_OnFinished() == null)
                    {
                        return;
                    }
                    get_OnFinished()(this, new EventArgs());
                }
                catch (Exception ex)
                {
                    FExecuteSuccessful = false;
                    FLastErrMsg = ex.Message;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// After the report is built, OutFile is opened through the shell's open verb in the
        /// requested window style. A Win32Exception from starting it becomes a general exception
        /// carrying its message, which the outer catch records like any other failure; the Process
        /// object is disposed either way.
        /// </summary>
        public virtual void ExecuteOpen(System.Diagnostics.ProcessWindowStyle ShowCmd)
        {
            {
                UseStream = false;
                FExecuteSuccessful = true;
                FLastErrMsg = "No errors.";
                try
                {
                    ExecReport();
                    Process process = new Process();
                    ProcessStartInfo processStartInfo = process.StartInfo;
                    processStartInfo.FileName = OutFile;
                    processStartInfo.UseShellExecute = true;
                    processStartInfo.WindowStyle = ShowCmd;
                    processStartInfo.Verb = "open";
                    try
                    {
                        process.Start();
                    }
                    catch (Win32Exception ex)
                    {
                        throw (new System.Exception("Failed to open report results. Error message: " + ex.Message));
                    }
                    finally
                    {
                        process.Dispose();
                    }

                    if (get_OnFinished() == null)
                    {
                        return;
                    }

                    get_OnFinished()(this, new EventArgs());
                    
                }
                catch (Exception ex)
                {
                    FExecuteSuccessful = false;
                    FLastErrMsg = ex.Message;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Opens the result in a normal window.
        /// </summary>
        public virtual void ExecuteOpen()
        {
            ExecuteOpen(ProcessWindowStyle.Normal);
        }

        /// <summary>
        /// Stores OutStream as OutputUserStream and sets UseStream for the run. UseStream goes back
        /// to false on both success and failure, before OnFinished runs; as in Execute, an
        /// exception from the handler is recorded as a failure.
        /// </summary>
        public virtual void ExecuteStream(System.IO.Stream OutStream)
        {
            OutputUserStream = OutStream;
            UseStream = true;
            FExecuteSuccessful = true;
            FLastErrMsg = "No errors.";
            try
            {
                ExecReport();
                UseStream = false;
                if (get_OnFinished() == null)
                {
                    return;
                }
                get_OnFinished()(this, new EventArgs());
            }
            catch (Exception ex)
            {
                UseStream = false;
                FExecuteSuccessful = false;
                FLastErrMsg = ex.Message;
                throw ex;
            }
        }
    }

}
