/*
 * Abstract component base for a template-driven text report engine. A template is held as raw
 * bytes, loaded from InFile by ReadFileBody or taken from a caller buffer by SetTemplateBuffer,
 * and is walked through the Pnt pointer. The scan records a flat command stream (CmStream plus the
 * FCmStrings pool) through the CmSave* methods, and the matching CmRead* methods read it back in
 * the same order. Expressions are tokenised by GetNextExprField and GetNextExprOperation and
 * rewritten by ConvertExpression into nested function-call text. Output is encoded with
 * FWriteEncoding and written by wr to FOutf, while the format helpers shape numbers and currency
 * with culture settings captured at construction.
 */
using BeldeDex;  //for UDF
using BraviTo;  //constants, classes
using System;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Diagnostics;  //for Process
using System.Text;  //for StringBuilder
using System.Windows;
using System.IO;
using System.Drawing;
using System.Drawing.Design;  //for design time editors
using System.Runtime.CompilerServices;  //for MethodImpl for events
using System.Windows.Forms;

namespace AldaTec
{

  //############################# EKBASERPORT BEGIN ##############################################
  /// <summary>
  /// Base for TEkReport component
  /// </summary>
  [ToolboxItem(false)]
  public abstract class EkBaseReport : System.ComponentModel.Component
  {
    /// <summary>
    /// Holds child components; created by InitializeComponent and disposed by Dispose only when
    /// Disposing is true.
    /// </summary>
    private System.ComponentModel.Container Components;

    /// <summary>
    /// Table of named format functions. CheckFormat finds an entry by Name and then it and
    /// CheckUdfFormat index EkBaseFormatsArr by that entry's Id, so each Id must equal its array
    /// position.
    /// </summary>
    internal EkFormats FEkFormats;

    //keep internal write encoding to calculate length of messages - but 8bit one byte char sets only
    internal int FWriteCodePage;
    /// <summary>
    /// Encodes every string wr writes and decodes chr's byte. CommonCreate sets it to
    /// Encoding.Default, so Letter192_255 also tests bytes produced by that encoding.
    /// </summary>
    internal System.Text.Encoding FWriteEncoding;

    /// <summary>
    /// Parser tables: EkMathIDs and EkSysIDs turn operator text into function names in
    /// ConvertExpression. EkBaseFunctionsArr lists built-in functions with negative ids, and
    /// GetArgMinCount and GetArgMaxCount read entry -1 - id directly, so ids -1, -2 and so on must
    /// follow array order.
    /// </summary>
    internal EkRules FEkRules;   //Rules of evaluations, identifiers, operations

    /// <summary>
    /// Created in CommonCreate with OwnerBaseReport pointing back at this report; a list assigned
    /// through VarList does not get that link set here.
    /// </summary>
    internal EkVarList FVarList;  //user defined variables

    /// <summary>
    /// CreateVar(string, bool) copies whichever text is current, so changing these later does not
    /// alter variables already created.
    /// </summary>
    internal string FTrueValue, FFalseValue;  //displayed TRUE and FALSE variable values

    internal char FDecimalRTerminator;     //display if F field position negative
    internal char FDecimalRSeparator;      //= for decimal .=== d==== before . and - after

    internal EkUDFList FUDFList;  //user defined functions

    /// <summary>
    /// Changing FInFile through SetInFile clears FTmLoaded so the next ReadFileBody reads the new
    /// file; SetTemplateBuffer empties FInFile.
    /// </summary>
    internal string FInFile, FOutFile;  //Input (report template) and output (report) file name

    /// <summary>
    /// Set to true only by SetTemplateBuffer. While it is true ReadFileBody keeps the buffer and
    /// only resets the pointer; while it is false FreeTemplate does nothing.
    /// </summary>
    internal bool FTmLoaded;   //if template loaded from file
    internal EkReportDataCollection FReportData;
    /// <summary>
    /// SetUDFList and SetTemplateBuffer throw while this is true; it is changed through IsExecute.
    /// </summary>
    internal bool FExecute;
    /// <summary>
    /// Holds at most one delegate, because the event's add accessor replaces it instead of
    /// combining handlers.
    /// </summary>
    internal EventHandler FOnFinished;  //event handler

    //Template
    internal byte[] FPFile;  //pointer to buffer for file content
    /// <summary>
    /// ReadFileBody and FreeTemplate reset it to 1 and FileEof turns true once it exceeds Flent, so
    /// it counts from 1. CmReadItemInfo moves it back to positions saved in the command stream.
    /// </summary>
    internal int FPnt;  //current position in file printing pointer
    /// <summary>
    /// -1 when no template is held; otherwise the byte count read from InFile or the Size handed to
    /// SetTemplateBuffer.
    /// </summary>
    internal int Flent;  //total length of file
    internal int FLastBoundaryPnt; //start position of field or table or table row if [?INCLUDE] was encountered while scanning
    internal int FKwdPnt;  //position of keyword in file while scanning/printing

    internal int FSzi;  //system word length

    /// <summary>
    /// A MemoryStream or a FileStream on FTmpFileName, chosen by CreateTmpStream; SetOutfToTmp
    /// sends output here.
    /// </summary>
    internal Stream FTmpStream;    //for files
    /// <summary>
    /// Empty when the temporary stream is in memory; FreeTmpStream deletes the file only when this
    /// is non-empty.
    /// </summary>
    internal string FTmpFileName;  //for streams

    //Result of execution
    internal Stream FOutStream;  //Output user string - used instead of file and FUseStream = TRUE
    internal bool FUseStream;    //use FOutStream or file
    /// <summary>
    /// Target of wr and wrBlock: the user stream or a new FileStream on OutFile (SetOutf),
    /// FTmpStream (SetOutfToTmp) or null (SetOutfToNil).
    /// </summary>
    internal Stream FOutf;  //Output stream file handle
    /// <summary>
    /// In file mode FreeOutf disposes FOutf only while this is true, and clears it afterwards.
    /// </summary>
    internal bool FOutfCreated;  //if file created


    //Interpreter
    internal int FiifNumber;  //counter of [?IF] constru

    /// <summary>
    /// FCmPos is the stream position just after the last record and is stored as each record's
    /// back-link; FCmLastId is the id of the last header saved or read, -9999 being the begin
    /// marker; FCmLastFpnt is Pnt as it was before the last CmReadItemInfo; FCmSkip is the slot
    /// count from the last header read.
    /// </summary>
    internal int FCmPos, FCmLastId, FCmLastFpnt, FCmSkip;  //temporary during priniting from command stream
    /// <summary>
    /// Flat list of values. Each record is a header of id, template position and slot count, then
    /// its payload, then the back-link CmSaveItemPos writes. A record must be read back with the
    /// reader that matches its writer, in the same order.
    /// </summary>
    internal EkCmArrayList FCmStream;  //command stream for executing and priting
    /// <summary>
    /// Records store an index into this pool instead of the text itself; CmStoreString appends
    /// without reusing equal strings.
    /// </summary>
    internal string[] FCmStrings;  //arrays for storing string constants in stream


    /// <summary>
    /// FCurrencyString through FCurrencyDecimals are copied from the thread culture by
    /// GetFormatSettings and pushed into NumberFormatInfo copies by AdjustFormatProvider.
    /// </summary>
    internal string FCurrencyString;  //String for currency marker
    /// <summary>
    /// Same numbering as NumberFormatInfo.CurrencyPositivePattern; AddCurrencySymbol knows values 0
    /// to 3.
    /// </summary>
    internal byte FCurrencyFormat;  //Format of positive currency
    /// <summary>
    /// Same numbering as NumberFormatInfo.CurrencyNegativePattern; AddNegCurrencySymbol knows
    /// values 0 to 15.
    /// </summary>
    internal byte FNegCurrFormat;  //Format of negative currency
    internal string FThousandSeparator;  //Char to separate thousands
    internal string FDecimalSeparator;  //Char to separate decimals
    internal byte FCurrencyDecimals;    //number of currency decimals

    //Runtime calculation information
    internal bool FRTInfo;
    /// <summary>
    /// Opened by StartRTInfo; PrintRTI writes to it only while FRTInfo is true, and StopRTInfo
    /// closes it.
    /// </summary>
    internal StreamWriter FRTIFile;

    internal bool FUnicodeByDefault;

    protected internal bool Disposed_;

    /// <summary>
    /// Quote rules supplied by the derived class. LeftQuote decides whether a character opens a
    /// quoted run and RightQuote, given the opening character, whether a character closes it;
    /// SplitArgs and GetNextExprField ignore brackets, commas and operators inside such runs.
    /// </summary>
    protected internal abstract bool LeftQuote(char c);
    protected internal abstract bool RightQuote(char lc, char rc);
    protected internal abstract bool IsQuoted(string s);

    /// <summary>
    /// Encodes the character with FWriteEncoding and tests whether its first byte is 192 or more,
    /// so the answer depends on the write encoding. GetNextExprField uses it to let such characters
    /// start and continue names.
    /// </summary>
    protected internal bool Letter192_255(char ch)
    {
      string ss = new string(ch, 1);
      byte[] ssb = FWriteEncoding.GetBytes(ss);
      if (ssb[0] > 191 && ssb[0] <= 255)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Decodes the single byte n with FWriteEncoding and returns the first resulting character;
    /// Array.Resize on the null array allocates the one-byte buffer.
    /// </summary>
    protected internal char chr(byte n)  //converts a byte to the appropriate character
    {
      byte[] bs = null;
      Array.Resize<byte>(ref bs, 1);
      bs[0] = n;
      return FWriteEncoding.GetString(bs)[0];
    }

    /// <summary>
    /// Child components are disposed only when Disposing is true; the template buffer, string pool,
    /// variable list and report data are dropped in both cases before the base class runs.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
      if (Disposing)
      {
        if (Components != null)
          Components.Dispose();
      }
      FreePFile();
      FCmStrings = null;
      FreeTemplate();
      VarList.Clear();
      FVarList = null;
      FReportData = null;
      base.Dispose(Disposing);
    }

    /// <summary>
    /// Returns the buffer itself, so callers share the live template bytes.
    /// </summary>
    protected internal byte[] PFile
    {
      get { return FPFile; }
    }

    protected internal int Pnt
    {
      get { return FPnt; }
      set { FPnt = value; }
    }

    protected internal int Lent
    {
      get { return Flent; }
      set { Flent = value; }
    }

    protected internal int LastBoundaryPnt
    {
      get { return FLastBoundaryPnt; }
      set { FLastBoundaryPnt = value; }
    }

    protected internal int KwdPnt
    {
      get { return FKwdPnt; }
      set { FKwdPnt = value; }
    }

    protected internal int Szi
    {
      get { return FSzi; }
    }

    protected internal bool UseStream
    {
      get { return FUseStream; }
      set { FUseStream = value; }
    }

    protected internal bool TmLoaded
    {
      get { return FTmLoaded; }
    }

    protected internal bool IsExecute
    {
      get { return FExecute; }
      set { FExecute = value; }
    }

    protected internal Stream OutputUserStream
    {
      get { return FOutStream; }
      set { FOutStream = value; }
    }

    protected internal Stream TmpStream
    {
      get { return FTmpStream; }
    }

    protected internal Stream Outf
    {
      get { return FOutf; }
    }

    protected internal bool OutfCreated
    {
      get { return FOutfCreated; }
    }

    /// <summary>
    /// CmLastId, CmLastPnt, CmSkip and CmPos expose the state CmSaveItemInfo, CmReadItemInfo and
    /// CmSaveItemPos leave behind; CmLastPnt returns FCmLastFpnt.
    /// </summary>
    protected internal int CmLastId
    {
      get { return FCmLastId; }
    }

    protected internal int CmLastPnt
    {
      get { return FCmLastFpnt; }
    }

    protected internal int CmSkip
    {
      get { return FCmSkip; }
    }

    protected internal int CmPos
    {
      get { return FCmPos; }
    }

    protected internal EkCmArrayList CmStream
    {
      get { return FCmStream; }
    }

    [Browsable(false)]
    public EkReportDataCollection ReportData
    {
      get { return FReportData; }
    }

    /// <summary>
    /// Setting goes through SetVarList, which swaps the reference without setting OwnerBaseReport
    /// as CommonCreate does.
    /// </summary>
    [Browsable(false)]
    public EkVarList VarList
    {
      get { return FVarList; }
      set { SetVarList(value); }
    }

    /// <summary>
    /// Hidden from the designer and not serialised, so the value comes from CommonCreate and can be
    /// changed only in code; the currency and separator properties below behave the same way.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public char DecimalRTerminator
    {
      get { return FDecimalRTerminator; }
      set { FDecimalRTerminator = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public char DecimalRSeparator
    {
      get { return FDecimalRSeparator; }
      set { FDecimalRSeparator = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string CurrencyString
    {
      get { return FCurrencyString; }
      set { FCurrencyString = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public byte CurrencyFormat
    {
      get { return FCurrencyFormat; }
      set { FCurrencyFormat = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public byte NegCurrFormat
    {
      get { return FNegCurrFormat; }
      set { FNegCurrFormat = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string ThousandSeparator
    {
      get { return FThousandSeparator; }
      set { FThousandSeparator = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string DecimalSeparator
    {
      get { return FDecimalSeparator; }
      set { FDecimalSeparator = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public byte CurrencyDecimals
    {
      get { return FCurrencyDecimals; }
      set { FCurrencyDecimals = value; }
    }

    /// <summary>
    /// FileNameEditor gives a file dialog in the designer; setting a different name marks the
    /// template as not loaded.
    /// </summary>
    [Browsable(true)]
    [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string InFile
    {
      get { return FInFile; }
      set { SetInFile(value); }
    }

    [Browsable(true)]
    [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string OutFile
    {
      get { return FOutFile; }
      set { SetOutFile(value); }
    }

    /// <summary>
    /// Text used for true values; CreateVar(string, bool) copies it into the variable when the
    /// variable is made.
    /// </summary>
    [Browsable(true)]
    public string TrueValue
    {
      get { return FTrueValue; }
      set { SetTrueValue(value); }
    }

    [Browsable(true)]
    public string FalseValue
    {
      get { return FFalseValue; }
      set { SetFalseValue(value); }
    }

    [Browsable(true)]
    public EkUDFList UDFList
    {
      get { return FUDFList; }
      set { SetUDFList(value); }
    }

    public bool UnicodeByDefault
    {
      get { return FUnicodeByDefault; }
      set { FUnicodeByDefault = value; }
    }

    /// <summary>
    /// Single-handler event: adding replaces any previous handler, and removing clears it only when
    /// the same delegate instance is given. Both accessors lock on the instance through
    /// MethodImplOptions.Synchronized.
    /// </summary>
    public event EventHandler OnFinished
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { SetOnFinished(value); }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        if (object.ReferenceEquals(FOnFinished, value))
          SetOnFinished(null);
      }
    }

    /// <summary>
    /// Method-style access to the same single handler, also synchronised on the instance.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public EventHandler get_OnFinished()
    {
      return FOnFinished;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void set_OnFinished(EventHandler Value)
    {
      SetOnFinished(Value);
    }

    #region Saving properties to delphi dfm

    /// <summary>
    /// Giving the same list again does nothing; while the report executes this throws, so the
    /// function table cannot change under a running interpreter.
    /// </summary>
    protected internal void SetUDFList(EkUDFList Value)
    {
      if (object.Equals(Value, FUDFList))
        return;
      if (FExecute)
        throw new Exception("Can't set UDFList while executing report");
      FUDFList = Value;
    }

    #endregion

    /// <summary>
    /// Creates the container that Dispose releases; both constructors call it before CommonCreate.
    /// </summary>
    private void InitializeComponent()
    {
      Components = new System.ComponentModel.Container();
    }

    #region Implementingables of component

    /// <summary>
    /// Takes a snapshot of the current thread culture's currency symbol, patterns, separators and
    /// currency digits; later culture changes reach the report only if this runs again.
    /// </summary>
    internal void GetFormatSettings()
    {
      System.Globalization.NumberFormatInfo fmt = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone() as System.Globalization.NumberFormatInfo;
      FCurrencyString = fmt.CurrencySymbol;
      FCurrencyFormat = (byte)fmt.CurrencyPositivePattern;
      FNegCurrFormat = (byte)fmt.CurrencyNegativePattern;
      FThousandSeparator = fmt.NumberGroupSeparator;
      FDecimalSeparator = fmt.NumberDecimalSeparator;
      FCurrencyDecimals = (byte)fmt.CurrencyDecimalDigits;
    }

    /// <summary>
    /// Puts every field into its starting state: no template, no output, no command stream, new
    /// data, format and rule tables, a new variable list, culture-based number settings and
    /// Encoding.Default for output.
    /// </summary>
    internal void CommonCreate()
    {
      FPFile = null;
      FExecute = false;

      FTmLoaded = false;
      FPnt = 0;
      Flent = -1;
      FLastBoundaryPnt = -1;
      FKwdPnt = -1;

      FSzi = 4;

      FInFile = "";
      FOutFile = "";
      FTmpStream = null;
      FTmpFileName = "";
      FOutStream = null;
      FUseStream = false;
      FOutf = null;
      FOutfCreated = false;

      FiifNumber = 0;
      FCmPos = 0;
      // Same value CreateCmStream, FreeCmStream and SeekToBeginCmStream use, and the id
      // CmSaveBegin writes.
      FCmLastId = -9999;
      FCmLastFpnt = 0;
      FCmSkip = 0;
      FCmStream = null;
      FCmStrings = null;


      //report data
      FReportData = new EkReportDataCollection();
      FEkFormats = new EkFormats();
      FEkRules = new EkRules();
      //------new variables--------
      //- in vcl declared in designer, here do it by hand ----
      FVarList = new EkVarList();
      FVarList.OwnerBaseReport = this;
      FTrueValue = "True";
      FFalseValue = "False";
      FDecimalRTerminator = '=';
      FDecimalRSeparator = '-';
      FUDFList = null;

      GetFormatSettings();

      //keep internal write codepage
      FWriteCodePage = 0;
      // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET Core and
      // later, so wr's bytes and Letter192_255 differ between those runtimes.
      FWriteEncoding = System.Text.Encoding.Default;

      FRTIFile = null;
      FRTInfo = false;

      FUnicodeByDefault = false;

    }

    public EkBaseReport()
    {
      InitializeComponent();
      CommonCreate();
    }

    /// <summary>
    /// Registers with the container first so it is disposed along with it, then initialises as the
    /// parameterless constructor does.
    /// </summary>
    public EkBaseReport(IContainer Container)
    {
      Container.Add(this);
      InitializeComponent();
      CommonCreate();
    }

    #endregion

    //#############################   User varibales funcitons  #########################

    #region User variables control


    #endregion

    //#############################   Formats functions  #########################

    #region Formats
    internal void AdjustFormatProvider(System.Globalization.NumberFormatInfo AFormat, bool AdjustCurrencyFormat)
    {
      // Overwrites AFormat's decimal and group separators with the report's DecimalSeparator and
      // ThousandSeparator and, when AdjustCurrencyFormat is true, its currency symbol and patterns
      // too. AFormat must be writable; every caller here passes a Clone of the culture's
      // NumberFormatInfo, which is. NumberFormatInfo throws on pattern values outside its accepted
      // range, so a bad CurrencyFormat or NegCurrFormat surfaces here.
      if (string.Compare(AFormat.CurrencyDecimalSeparator, DecimalSeparator) != 0)
        AFormat.CurrencyDecimalSeparator = DecimalSeparator;
      if (string.Compare(AFormat.CurrencyGroupSeparator, ThousandSeparator) != 0)
        AFormat.CurrencyGroupSeparator = ThousandSeparator;
      if (string.Compare(AFormat.NumberDecimalSeparator, DecimalSeparator) != 0)
        AFormat.NumberDecimalSeparator = DecimalSeparator;
      if (string.Compare(AFormat.NumberGroupSeparator, ThousandSeparator) != 0)
        AFormat.NumberGroupSeparator = ThousandSeparator;
      // NumberFormat and FormatFloat stop here and keep the culture's own currency settings.
      if (!AdjustCurrencyFormat)
        return;
      if (string.Compare(AFormat.CurrencySymbol, CurrencyString) != 0)
        AFormat.CurrencySymbol = CurrencyString;
      if (AFormat.CurrencyPositivePattern != CurrencyFormat)
        AFormat.CurrencyPositivePattern = CurrencyFormat;
      if (AFormat.CurrencyNegativePattern != NegCurrFormat)
        AFormat.CurrencyNegativePattern = NegCurrFormat;
    }

    /// <summary>
    /// Number format of the report: the culture's, with DecimalSeparator and ThousandSeparator
    /// </summary>
    internal System.Globalization.NumberFormatInfo NumberFormat()
    {
      // Applies separators only; the currency settings stay the culture's, unlike FormatBuf and
      // FloatToStrF, which also apply the report's currency values.
      System.Globalization.NumberFormatInfo fmt =
        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone() as
          System.Globalization.NumberFormatInfo;
      AdjustFormatProvider(fmt, false);
      return fmt;
    }

    /// <summary>
    /// Formats string
    /// </summary>
    internal uint FormatBuf(ref StringBuilder Buffer, string Format, uint FmtLen, params string[] Args)
    {
      // Builds a writable culture copy with all report separators and currency settings applied,
      // then delegates to the overload that takes a provider.
      System.Globalization.NumberFormatInfo fmt =
        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone() as
          System.Globalization.NumberFormatInfo;
      AdjustFormatProvider(fmt, true);
      return FormatBuf(ref Buffer, Format, FmtLen, Args, fmt);
    }

    /// <summary>
    /// Translates a Delphi-style format into .NET composite format items, one per %-spec, and
    /// appends the result to Buffer. A spec is %[index:][-][width or *][.precision or .*]type,
    /// where * takes the number from the next Args entry. Each item becomes {0,width:typeprecision}
    /// filled with a single Args[k]; for example %-10.2n becomes {0,-10:n2}. Returns Buffer's total
    /// length, including any text it held before the call.
    /// </summary>
    internal uint FormatBuf(ref StringBuilder Buffer, string Format, uint FmtLen, string[] Args,
      System.IFormatProvider Provider)
    {
      uint i = 1, k = 0;
      uint fs = (Format == null) ? 0 : ((uint)Format.Length);
      StringBuilder fmt = new StringBuilder();

      // i counts from 1, so Format[i - 1] is the current character.
      while (i <= fs)
      {
        if (Format[(int)(i - 1)] == '%')
        {
          i++;
          // A lone % at the very end is dropped.
          if (i > fs)
            break; //while
          // %% yields one literal percent sign.
          if (Format[(int)(i - 1)] == '%')
          {
            Buffer.Append(Format[(int)(i - 1)]);
            i++;
            continue; //while
          }
          // fmt is rebuilt for each spec; it starts as {0, so that a width can be appended after
          // the comma.
          fmt.Length = 0;
          fmt.Append("{0,");
          if (Format[(int)(i - 1)] == '-')
          {
            fmt.Append('-');
            i++;
          }
          // * reads the width from Args[k] and advances k, so that argument is consumed before the
          // value itself.
          if (Format[(int)(i - 1)] == '*')
          {
            fmt.Append(Args[k]);
            k++;
            i++;
          }
          else {
            // These digits are taken as a width, but a following colon turns them into an argument
            // index.
            while ((i < fs) && char.IsDigit(Format[(int)(i - 1)]))
            {
              fmt.Append(Format[(int)(i - 1)]);
              i++;
            }
          }
          if (i > fs) throw new FormatException("Invalid format string: " + Format);
          // index:spec form: the digits just collected become k, the Args position of the value,
          // and fmt is cut back to {0, so a real width can follow; with no digits k is 0. E.g.
          // %1:-8s formats Args[1] as {0,-8:}.
          if (Format[(int)(i - 1)] == ':')
          {
            i++;
            if (fmt.Length > 3)
            {
              k = (uint)int.Parse(fmt.ToString(3, fmt.Length - 3));
              fmt.Length = 3;
            }
            else
              k = 0;
            if (Format[(int)(i - 1)] == '-')
            {
              fmt.Append('-');
              i++;
            }
            if (Format[(int)(i - 1)] == '*')
            {
              fmt.Append(Args[k]);
              k++;
              i++;
            }
            else {
              while ((i < fs) && char.IsDigit(Format[(int)(i - 1)]))
              {
                fmt.Append(Format[(int)(i - 1)]);
                i++;
              }
            }
          }
          // No width was given, so the dangling comma goes: {0, becomes {0.
          if (fmt.Length == 3)
            fmt.Length = 2;
          if (i > fs) throw new FormatException("Invalid format string: " + Format);
          uint tmpi;
          int tmpa;
          // With .digits, tmpi and tmpa record where the precision digits start in Format and how
          // many there are, so they can be copied after the type letter. With .* the precision
          // comes from Args[k], and tmpa = -1 marks that tmpi holds the number itself.
          if (Format[(int)(i - 1)] == '.')
          {
            i++;
            if (Format[(int)(i - 1)] == '*')
            {
              tmpi = Convert.ToUInt32(Args[k]);
              tmpa = -1;
              k++;
              i++;
            }
            else {
              tmpi = i - 1;
              while ((i < fs) && char.IsDigit(Format[(int)(i - 1)]))
              {
                i++;
              }
              tmpa = (int)(i - tmpi) - 1;
            }
          }
          else {
            tmpi = 0;
            tmpa = 0;
          }
          fmt.Append(':');
          // Type letters map to .NET specifiers: d and u to d; e, f, g and n unchanged; m to c; p
          // and x to X; s to none. Any other letter throws FormatException.
          switch (Format[(int)(i - 1)])
          {
            case 'd': case 'u': case 'D': case 'U': fmt.Append('d'); break;
            case 'e': case 'f': case 'g': case 'n':
            case 'E': case 'F': case 'G': case 'N': fmt.Append(Format[(int)(i - 1)]); break;
            case 'm': case 'M': fmt.Append('c'); break;
            case 'p': case 'P': fmt.Append('X'); break;
            case 's': case 'S': break;
            case 'x': case 'X': fmt.Append('X'); break;
            default: throw new FormatException("Invalid format string: " + Format);
          }
          // The precision follows the specifier letter, so f with .2 gives f2.
          if (tmpa > 0)
            fmt.Append(Format, (int)tmpi, tmpa);
          else if (tmpa < 0)
            fmt.Append(tmpi);

          fmt.Append('}');
          // Only Args[k] is passed, which is why every item uses placeholder 0; k then moves to
          // the next argument.
          Buffer.AppendFormat(Provider, fmt.ToString(), Args[k]);
          k++;
        }
        else
          Buffer.Append(Format[(int)(i - 1)]);
        i++;
      }
      return (uint)Buffer.Length;
    }

    /// <summary>
    /// Formats the string
    /// </summary>
    internal void FmtStr(ref string Result, string Format, params string[] Args)
    {
      // Starts a builder at twice the format length and returns the formatted text through Result.
      StringBuilder sb = new StringBuilder((Format != null) ? Format.Length << 1 : 0);
      FormatBuf(ref sb, Format, (uint)((Format != null) ? Format.Length : 0), Args);
      Result = sb.ToString();
    }

    /// <summary>
    /// Formats the string
    /// </summary>
    internal string Format(string Format, params string[] Args)
    {
      // Shorthand used by the currency helpers: Format("%s %s", a, b) yields a, a space, then b.
      string Result = "";
      FmtStr(ref Result, Format, Args);
      return Result;
    }

    /// <summary>
    /// Places the symbol by the CurrencyPositivePattern numbering: 0 symbol first, 1 symbol last, 2
    /// and 3 the same with a space between. Any other CurrFormat yields an empty string. E.g. "$",
    /// "12.50" and format 2 give "$ 12.50".
    /// </summary>
    internal string AddCurrencySymbol(string Value, string CurrSymbol, byte CurrFormat)
    {
      string Result = "";
      switch (CurrFormat)
      {
        case 0:
          Result = Format("%s%s", CurrSymbol, Value);
          break;
        case 1:
          Result = Format("%s%s", Value, CurrSymbol);
          break;
        case 2:
          Result = Format("%s %s", CurrSymbol, Value);
          break;
        case 3:
          Result = Format("%s %s", Value, CurrSymbol);
          break;
      }
      return Result;
    }

    /// <summary>
    /// Uses the provider's NumberFormatInfo symbol and positive pattern; with no provider, or one
    /// that returns no NumberFormatInfo, falls back to CurrencyString and CurrencyFormat.
    /// </summary>
    internal string AddCurrencySymbol(string Value, System.IFormatProvider Provider)
    {
      System.Globalization.NumberFormatInfo fmt = ((Provider == null) ? null : Provider.GetFormat(typeof(System.Globalization.NumberFormatInfo))) as
        System.Globalization.NumberFormatInfo;
      return (fmt == null)
               ? AddCurrencySymbol(Value, CurrencyString, CurrencyFormat)
               : AddCurrencySymbol(Value, fmt.CurrencySymbol, (byte)fmt.CurrencyPositivePattern);
    }

    /// <summary>
    /// Wraps an unsigned Value with symbol, minus sign or parentheses by the
    /// CurrencyNegativePattern numbering 0 to 15; other values yield an empty string. E.g. format 8
    /// turns "5.00" with "$" into "-5.00 $". FloatToStrF passes the absolute value, so the sign
    /// comes only from here.
    /// </summary>
    internal string AddNegCurrencySymbol(string Value, string CurrSymbol, byte CurrFormat)
    {
      string Result = "";
      switch (CurrFormat)
      {
        case 0:
          Result = Format("(%s%s)", CurrSymbol, Value);
          break;
        case 1:
          Result = Format("-%s%s", CurrSymbol, Value);
          break;
        case 2:
          Result = Format("%s-%s", CurrSymbol, Value);
          break;
        case 3:
          Result = Format("%s%s-", CurrSymbol, Value);
          break;

        case 4:
          Result = Format("(%s%s)", Value, CurrSymbol);
          break;
        case 5:
          Result = Format("-%s%s", Value, CurrSymbol);
          break;
        case 6:
          Result = Format("%s-%s", Value, CurrSymbol);
          break;
        case 7:
          Result = Format("%s%s-", Value, CurrSymbol);
          break;
        case 8:
          Result = Format("-%s %s", Value, CurrSymbol);
          break;
        case 9:
          Result = Format("-%s %s", CurrSymbol, Value);
          break;
        case 10:
          Result = Format("%s %s-", Value, CurrSymbol);
          break;
        case 11:
          Result = Format("%s %s-", CurrSymbol, Value);
          break;
        case 12:
          Result = Format("%s -%s", CurrSymbol, Value);
          break;
        case 13:
          Result = Format("%s- %s", Value, CurrSymbol);
          break;
        case 14:
          Result = Format("(%s %s)", CurrSymbol, Value);
          break;
        case 15:
          Result = Format("(%s %s)", Value, CurrSymbol);
          break;
      }
      return Result;
    }

    /// <summary>
    /// Uses the provider's symbol and negative pattern when it supplies a NumberFormatInfo,
    /// otherwise CurrencyString and NegCurrFormat.
    /// </summary>
    internal string AddNegCurrencySymbol(string Value, System.IFormatProvider Provider)
    {
      System.Globalization.NumberFormatInfo fmt = ((Provider == null) ? null : Provider.GetFormat(typeof(System.Globalization.NumberFormatInfo))) as
        System.Globalization.NumberFormatInfo;
      return (fmt == null)
               ? AddNegCurrencySymbol(Value, CurrencyString, NegCurrFormat)
               : AddNegCurrencySymbol(Value, fmt.CurrencySymbol, (byte)fmt.CurrencyNegativePattern);
    }
    /// <summary>
    /// Handles the Delphi like "," kept in format string, adds the "#"
    /// </summary>
    internal string AdjustCommaInFormat(string Format)
    {
      // Rewrites a Delphi-style number format for .NET, where a comma asks for thousand separators
      // only between digit placeholders and a comma just before the decimal point or the end
      // scales the value. A comma before the decimal point with 0 or # on both sides is kept;
      // others are removed, and if none was kept a #, or #,# is inserted. % is escaped so .NET
      // does not multiply by 100. E.g. "0.00," becomes "#,0.00" and "#,##0.00" is unchanged.
      string Result = Format;

      bool FSciFmt = false;
      bool FComma = false;
      bool FDecimalsPassed = false;
      bool FPrecision = true;
      int FRemoved = 0; // characters removed from Result, less those inserted
      int FCommaPos = 0;
      int i = 1;
      while (i <= ((Format != null) ? Format.Length : 0))
      {

        char c = Format[i - 1];
        switch (c)
        {
          // On a quote character the index moves past the run of that same character.
          case '\'':
          case '"':
            {
              do
              {
                i++;
              } while (i <= ((Format != null) ? Format.Length : 0) && Format[i - 1] == c);
              break;
            }
          // The inserted backslash shifts later characters right, so FRemoved is decremented to
          // keep Result indexes in step with Format.
          case '%':
            {
              Result = Result.Insert(i - FRemoved - 1, "\\");
              FRemoved--;
              break;
            }
          case ',':
            {
              FCommaPos = i;
              FComma = true;
              // Kept only for the first qualifying comma: before any '.', not at either end, with
              // 0 or # on both sides. FDecimalsPassed then records that a separator comma
              // survived, so later commas are removed.
              if (FPrecision && !FDecimalsPassed && i != 1 &&
                  (Format[i - 1 - 1] == '0' || Format[i - 1 - 1] == '#') &&
                  (i != ((Format != null) ? Format.Length : 0) &&
                   (Format[i + 1 - 1] == '0' || Format[i + 1 - 1] == '#')))
              {
                //display thousands for nummbers from 1000
                FDecimalsPassed = true;
              }
              else {
                // i - FRemoved - 1 maps Format position i to its index in Result after earlier
                // removals and insertions.
                Result = Result.Remove(i - FRemoved - 1, 1);
                FRemoved++;
              }
              break;
            }
          case '.':
            {
              FPrecision = false;
              break;
            }
          default:
            {
              if (c == 'E' || c == 'e')
                FSciFmt = true;
              break;
            }
        } //switch
        i++;
      } //while
      // Scientific formats get no separator. FCommaPos is the 1-based position of the last comma
      // in Format, so the #,# insertion uses Format coordinates.
      if (FComma && !FDecimalsPassed && !FSciFmt)
      {
        // A format starting with a placeholder gets #, in front, e.g. "0.00" becomes "#,0.00".
        if (Result[0] == '0' || Result[0] == '#')
          Result = "#," + Result;
        else
          Result = Result.Insert(FCommaPos - 1, "#,#");
      }
      return Result;
    }

    #endregion

    //#############################   Files functions  #########################

    #region Files


    #endregion

    //#############################   Properties control functions  #########################

    #region Properties settings

    protected internal void SetVarList(EkVarList Value) { FVarList = Value; }

    protected internal void SetTrueValue(string Value)
    {
      if (string.Compare(Value, FTrueValue) == 0)
        return;
      FTrueValue = Value;
    }

    protected internal void SetFalseValue(string Value)
    {
      if (string.Compare(Value, FFalseValue) == 0)
        return;
      FFalseValue = Value;
    }

    /// <summary>
    /// A different name marks the template as not loaded, so the next ReadFileBody reads the new
    /// file; the same name changes nothing.
    /// </summary>
    protected internal void SetInFile(string Value)
    {
      if (string.Compare(Value, FInFile) == 0)
        return;

      FTmLoaded = false;
      FInFile = Value;
    }

    protected internal void SetOutFile(string Value)
    {
      if (string.Compare(Value, FOutFile) == 0)
        return;

      FOutFile = Value;
    }

    /// <summary>
    /// Stores the single handler OnFinished uses, replacing any earlier one; null clears it.
    /// </summary>
    protected internal void SetOnFinished(EventHandler Value) { FOnFinished = Value; }

    #endregion

    //#############################   Command list functions  #########################

    #region Command List

    protected internal int CmStoreString(ref string s)
    {
      // Appends s to the pool and returns its index, which is the old length, so the first string
      // gets 0. Equal strings are stored again under new indexes.
      int res = ((FCmStrings == null) ? 0 : FCmStrings.Length) - 1 + 1;
      Array.Resize(ref FCmStrings, res + 1);
      FCmStrings[res] = s;
      return res;
    }

    protected internal string CmGetString(int n)
    {
      // Any index below 0 or past the last entry, and any index while the pool is null, gives an
      // empty string.
      int l = ((FCmStrings == null) ? 0 : FCmStrings.Length) - 1;
      return ((n <= -1) || (n > l)) ? "" : FCmStrings[n];
    }

    /// <summary>
    /// Writes a record header: id, the template position cmfpnt and a slot count. SkipPositions
    /// names the payload slots and one is added for the back-link CmSaveItemPos writes, so the
    /// count spans everything up to the next record; e.g. CmSaveField passes 11 and stores 12.
    /// </summary>
    protected internal void CmSaveItemInfo(int id, int SkipPositions, int cmfpnt)
    {
      FCmStream.Write(id);
      FCmLastId = id;
      SkipPositions++;
      FCmStream.Write(cmfpnt);
      FCmStream.Write(SkipPositions);
    }

    /// <summary>
    /// Reads a header in write order. FCmLastFpnt keeps the pointer as it was, then Pnt jumps to
    /// the template position stored with the record. The payload must next be read by the CmRead*
    /// method matching FCmLastId, since those readers assume the header is already consumed.
    /// </summary>
    protected internal void CmReadItemInfo()
    {
      FCmLastId = (int)FCmStream.Read();
      FCmLastFpnt = Pnt;
      int n = (int)FCmStream.Read();
      FCmSkip = (int)FCmStream.Read();
      Pnt = n;
    }

    /// <summary>
    /// Ends a record with a back-link to where it began (the end of the previous record, 0 for the
    /// first), then moves FCmPos to the new end.
    /// </summary>
    protected internal void CmSaveItemPos()
    {
      FCmStream.Write(FCmPos);
      FCmPos = FCmStream.Position;
    }

    protected internal void CmReadItemPos()
    {
      // Restores FCmPos from the back-link, finishing the read of a record.
      FCmPos = (int)FCmStream.Read();
    }

    /// <summary>
    /// Begin and end markers carry no payload; -9999 and -10000 are their ids.
    /// </summary>
    protected internal void CmSaveBegin()
    {
      CmSaveItemInfo(-9999, 0, Pnt);
      CmSaveItemPos();
    }

    protected internal void CmSaveEnd()
    {
      CmSaveItemInfo(-10000, 0, Pnt);
      CmSaveItemPos();
    }

    /// <summary>
    /// Consecutive -5 block items share one record. A -5 record is four slots (id, template
    /// position, count, back-link), so stepping back three lands on its template position; the
    /// write replaces it with the current Pnt and stepping forward two returns to the end, leaving
    /// FCmPos untouched. Otherwise a new -5 record is started.
    /// </summary>
    protected internal virtual void CmSaveBlocItem()
    {
      if (CmLastId == -5)
      {
        CmStream.Position = CmStream.Position - 3;
        CmStream.Write(Pnt);
        CmStream.Position = CmStream.Position + 2;
      }
      else {
        CmSaveItemInfo(-5, 0, Pnt);
        CmSaveItemPos();
      }
    }

    /// <summary>
    /// Block, balanced block, table and expression-end records have no payload, so reading them
    /// only restores the back-link.
    /// </summary>
    protected internal virtual void CmReadBlocItem()
    {
      CmReadItemPos();
    }

    protected internal virtual void CmSaveBalancedBlocItem()
    {
      CmSaveItemInfo(-10, 0, Pnt);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadBalancedBlocItem()
    {
      CmReadItemPos();
    }

    protected internal virtual void CmSaveTableBegin()
    {
      CmSaveItemInfo(-6, 0, Pnt);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadTableBegin()
    {
      CmReadItemPos();
    }

    protected internal virtual void CmSaveTableEnd()
    {
      CmSaveItemInfo(-7, 0, Pnt);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadTableEnd()
    {
      CmReadItemPos();
    }

    /// <summary>
    /// Payload: one pool index holding the raw text.
    /// </summary>
    protected internal virtual void CmSaveRawItem(ref string s)
    {
      CmSaveItemInfo(-16, 1, Pnt);
      CmStream.Write(CmStoreString(ref s));
      CmSaveItemPos();
    }

    protected internal virtual void CmReadRawItem(ref string s)
    {
      int n = (int)CmStream.Read();
      s = CmGetString(n);
      CmReadItemPos();
    }

    /// <summary>
    /// Scan-type records (-3, -21, -11, -12, -4 and -24) share one payload: pool index of OutStr,
    /// pool index of SPar, then n.
    /// </summary>
    protected internal virtual void CmSaveScanItem(ref string OutStr, ref string SPar, int n)
    {
      CmSaveItemInfo(-3, 3, Pnt);
      int id = CmStoreString(ref OutStr);
      CmStream.Write(id);
      id = CmStoreString(ref SPar);
      CmStream.Write(id);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadScanItem(ref string OutStr, ref string SPar, ref ushort n)
    {
      int id = (int)CmStream.Read();
      OutStr = CmGetString(id);
      id = (int)CmStream.Read();
      SPar = CmGetString(id);
      // The (ushort) cast keeps only the low 16 bits in C#'s default unchecked context, so n
      // round-trips only for values 0 to 65535; the same holds for every ushort read below.
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    protected internal virtual void CmSaveScanWhileItem(ref string OutStr, ref string SPar, int n)
    {
      CmSaveItemInfo(-21, 3, Pnt);
      int id = CmStoreString(ref OutStr);
      CmStream.Write(id);
      id = CmStoreString(ref SPar);
      CmStream.Write(id);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadScanWhileItem(ref string OutStr, ref string SPar, ref ushort n)
    {
      int id = (int)CmStream.Read();
      OutStr = CmGetString(id);
      id = (int)CmStream.Read();
      SPar = CmGetString(id);
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    /// <summary>
    /// Same as the scan records plus a fourth slot holding the else flag as 1 or 0.
    /// </summary>
    protected internal virtual void CmSaveIfItem(ref string OutStr, ref string SPar, int n, bool elseflag)
    {
      CmSaveItemInfo(-23, 4, Pnt);
      int id = CmStoreString(ref OutStr);
      CmStream.Write(id);
      id = CmStoreString(ref SPar);
      CmStream.Write(id);
      CmStream.Write(n);
      id = 0;
      if (elseflag)
        id = 1;
      CmStream.Write(id);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadIfItem(ref string OutStr, ref string SPar, ref ushort n, ref bool elseflag)
    {
      int id = (int)CmStream.Read();
      OutStr = CmGetString(id);
      id = (int)CmStream.Read();
      SPar = CmGetString(id);
      n = (ushort)CmStream.Read();
      int elseint = (int)CmStream.Read();
      // Any stored value other than 1 reads back as false.
      elseflag = (elseint == 1);
      CmReadItemPos();
    }

    protected internal virtual void CmSaveScanEntryItem(ref string OutStr, ref string SPar, int n)
    {
      CmSaveItemInfo(-11, 3, Pnt);
      int id = CmStoreString(ref OutStr);
      CmStream.Write(id);
      id = CmStoreString(ref SPar);
      CmStream.Write(id);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadScanEntryItem(ref string OutStr, ref string SPar, ref ushort n)
    {
      int id = (int)CmStream.Read();
      OutStr = CmGetString(id);
      id = (int)CmStream.Read();
      SPar = CmGetString(id);
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    protected internal virtual void CmSaveScanFooterItem(ref string OutStr, ref string SPar, int n)
    {
      CmSaveItemInfo(-12, 3, Pnt);
      int id = CmStoreString(ref OutStr);
      CmStream.Write(id);
      id = CmStoreString(ref SPar);
      CmStream.Write(id);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadScanFooterItem(ref string OutStr, ref string SPar, ref ushort n)
    {
      int id = (int)CmStream.Read();
      OutStr = CmGetString(id);
      id = (int)CmStream.Read();
      SPar = CmGetString(id);
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    protected internal virtual void CmSaveEndScanItem(ref string OutStr, ref string SPar, int n)
    {
      CmSaveItemInfo(-4, 3, Pnt);
      int id = CmStoreString(ref OutStr);
      CmStream.Write(id);
      id = CmStoreString(ref SPar);
      CmStream.Write(id);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadEndScanItem(ref string OutStr, ref string SPar, ref ushort n)
    {
      int id = (int)CmStream.Read();
      OutStr = CmGetString(id);
      id = (int)CmStream.Read();
      SPar = CmGetString(id);
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    protected internal virtual void CmSaveEndIfItem(ref string OutStr, ref string SPar, int n)
    {
      CmSaveItemInfo(-24, 3, Pnt);
      int id = CmStoreString(ref OutStr);
      CmStream.Write(id);
      id = CmStoreString(ref SPar);
      CmStream.Write(id);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadEndIfItem(ref string OutStr, ref string SPar, ref ushort n)
    {
      int id = (int)CmStream.Read();
      OutStr = CmGetString(id);
      id = (int)CmStream.Read();
      SPar = CmGetString(id);
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    /// <summary>
    /// -22 carries one number; -26 below has the same layout with a ushort argument.
    /// </summary>
    protected internal virtual void CmSaveScanSkipItem(int n)
    {
      CmSaveItemInfo(-22, 1, Pnt);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadScanSkipItem(ref ushort n)
    {
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    protected internal virtual void CmSaveScanFirstItem(ushort n)
    {
      CmSaveItemInfo(-26, 1, Pnt);
      CmStream.Write(n);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadScanFirstItem(ref ushort n)
    {
      n = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    /// <summary>
    /// Field record under a caller-chosen id with 11 payload slots: pool indexes of stestf, Dalias,
    /// Field and sout, the format number, two format-dependent slots, then ftype, NField,
    /// DefinedType and Defined as 1 or 0. Positions are logged through PrintRTI when runtime info
    /// is on.
    /// </summary>
    protected internal virtual void CmSaveField(int id, EkRowContent FieldContent)
    {
      PrintRTI("CmSaveField id = " + id.ToString() + " Pnt = " + Pnt.ToString() + " FieldContent.fmt.FmtNumber = " + FieldContent.fmt.FmtNumber.ToString());

      CmSaveItemInfo(id, 11, Pnt);
      id = CmStoreString(ref FieldContent.stestf);
      CmStream.Write(id);
      id = CmStoreString(ref FieldContent.Dalias);
      CmStream.Write(id);
      id = CmStoreString(ref FieldContent.Field);
      CmStream.Write(id);
      id = CmStoreString(ref FieldContent.sout);
      CmStream.Write(id);
      int l = 0;
      CmStream.Write(FieldContent.fmt.FmtNumber);
      // Each listed format number writes exactly two slots, padded with 0 where only one value
      // exists; CmReadField and CmUpdateField depend on that fixed width. For format 9, NDtStr is
      // already a pool index set by CheckFormat.
      switch (FieldContent.fmt.FmtNumber)
      {
        case 0: case 1: case 2: case 3: case 4: case 7: case 8:
          CmStream.Write(FieldContent.fmt.Precision);
          CmStream.Write(FieldContent.fmt.Decimals);
          break;
        case 5:
          CmStream.Write(FieldContent.fmt.ImgFmt);
          CmStream.Write(l);
          break;
        case 9:
          CmStream.Write(FieldContent.fmt.NDtStr);
          CmStream.Write(l);
          break;
        case 6:
        case 10: //BOOLEAN TEXTTRUE format
        case 11: //BOOLEAN TEXTFALSE format
          CmStream.Write(l);
          CmStream.Write(l);
          break;
      }
      CmStream.Write(AldaTec.rctypes2int(FieldContent.ftype));
      CmStream.Write(FieldContent.NField);
      CmStream.Write(AldaTec.rctypes2int(FieldContent.DefinedType));
      l = 0;
      if (FieldContent.Defined)
        l = 1;
      CmStream.Write(l);

      PrintRTI("CmSaveField Position = " + CmStream.Position.ToString());
      CmSaveItemPos();
    }

    /// <summary>
    /// Rewrites NField, DefinedType and Defined of the field record at the current stream position.
    /// CmReadItemInfo consumes the header and, as a side effect, moves Pnt to the record's template
    /// position and updates the last-id state.
    /// </summary>
    protected internal virtual void CmUpdateField(int n, EkRcTypes tp, bool defined)
    {
      CmReadItemInfo();
      // Skipping 8 slots passes the four string indexes, the format number, the two format slots
      // and ftype, landing on NField.
      CmStream.Position = CmStream.Position + 8;
      CmStream.Write(n);
      CmStream.Write(AldaTec.rctypes2int(tp));
      int l = 0;
      if (defined)
        l = 1;
      CmStream.Write(l);
      CmReadItemPos();
    }

    /// <summary>
    /// Mirror of CmSaveField's payload; a new EkRowContent replaces whatever the caller passed.
    /// </summary>
    protected internal virtual void CmReadField(ref EkRowContent FieldContent)
    {
      FieldContent = new EkRowContent();
      int n = (int)CmStream.Read();
      FieldContent.stestf = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.Dalias = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.Field = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.sout = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.fmt.FmtNumber = n;
      switch (n)
      {
        case 0: case 1: case 2: case 3: case 4: case 7: case 8:
          FieldContent.fmt.Precision = (int)CmStream.Read();
          FieldContent.fmt.Decimals = (int)CmStream.Read();
          break;
        case 5:
          FieldContent.fmt.ImgFmt = (int)CmStream.Read();
          // The second slot of formats 5 and 9, and both slots of 6, 10 and 11, are zero padding
          // that is read and dropped.
          CmStream.Read();
          break;
        case 9:
          FieldContent.fmt.NDtStr = (int)CmStream.Read();
          CmStream.Read();
          break;
        case 6: case 10: case 11:
          CmStream.Read();
          CmStream.Read();
          break;
      }
      n = (int)CmStream.Read();
      FieldContent.ftype = AldaTec.int2rctypes(n);
      FieldContent.NField = (int)CmStream.Read();
      n = (int)CmStream.Read();
      FieldContent.DefinedType = AldaTec.int2rctypes(n);
      FieldContent.Defined = ((int)CmStream.Read() == 1);

      PrintRTI("CmReadField Position = " + CmStream.Position.ToString());

      CmReadItemPos();
    }

    /// <summary>
    /// The same 11 field slots as CmSaveField, then InDocument and IsManage as 1 or 0 and ScanNum:
    /// 14 payload slots under id -13.
    /// </summary>
    protected internal virtual void CmSaveExprBeginItem(EkRowContent FieldContent, bool InDocument, bool IsManage,
      int ScanNum)
    {
      CmSaveItemInfo(-13, 14, Pnt);
      int n = CmStoreString(ref FieldContent.stestf);
      CmStream.Write(n);
      n = CmStoreString(ref FieldContent.Dalias);
      CmStream.Write(n);
      n = CmStoreString(ref FieldContent.Field);
      CmStream.Write(n);
      n = CmStoreString(ref FieldContent.sout);
      CmStream.Write(n);
      int si = 0;
      CmStream.Write(FieldContent.fmt.FmtNumber);
      switch (FieldContent.fmt.FmtNumber)
      {
        case 0: case 1: case 2: case 3: case 4: case 7: case 8:
          CmStream.Write(FieldContent.fmt.Precision);
          CmStream.Write(FieldContent.fmt.Decimals);
          break;
        case 5:
          CmStream.Write(FieldContent.fmt.ImgFmt);
          CmStream.Write(si);
          break;
        case 9:
          CmStream.Write(FieldContent.fmt.NDtStr);
          CmStream.Write(si);
          break;
        case 6: case 10: case 11:
          CmStream.Write(si);
          CmStream.Write(si);
          break;
      }
      CmStream.Write(AldaTec.rctypes2int(FieldContent.ftype));
      CmStream.Write(FieldContent.NField);
      CmStream.Write(AldaTec.rctypes2int(FieldContent.DefinedType));
      si = 0;
      if (FieldContent.Defined)
        si = 1;
      CmStream.Write(si);
      si = 0;
      if (InDocument)
        si = 1;
      CmStream.Write(si);
      si = 0;
      if (IsManage)
        si = 1;
      CmStream.Write(si);
      CmStream.Write(ScanNum);
      CmSaveItemPos();
    }

    /// <summary>
    /// Mirror of CmSaveExprBeginItem; ScanNum is narrowed to ushort.
    /// </summary>
    protected internal virtual void CmReadExprBeginItem(ref EkRowContent FieldContent, ref bool InDocument,
      ref bool IsManage, ref ushort ScanNum)
    {
      FieldContent = new EkRowContent();
      int n = (int)CmStream.Read();
      FieldContent.stestf = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.Dalias = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.Field = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.sout = CmGetString(n);
      n = (int)CmStream.Read();
      FieldContent.fmt.FmtNumber = n;
      switch (n)
      {
        case 0: case 1: case 2: case 3: case 4: case 7: case 8:
          FieldContent.fmt.Precision = (int)CmStream.Read();
          FieldContent.fmt.Decimals = (int)CmStream.Read();
          break;
        case 5:
          FieldContent.fmt.ImgFmt = (int)CmStream.Read();
          CmStream.Read();
          break;
        case 9:
          FieldContent.fmt.NDtStr = (int)CmStream.Read();
          CmStream.Read();
          break;
        case 6: case 10: case 11:
          CmStream.Read();
          CmStream.Read();
          break;
      }
      n = (int)CmStream.Read();
      FieldContent.ftype = AldaTec.int2rctypes(n);
      FieldContent.NField = (int)CmStream.Read();
      n = (int)CmStream.Read();
      FieldContent.DefinedType = AldaTec.int2rctypes(n);
      FieldContent.Defined = ((int)CmStream.Read() == 1);
      InDocument = ((int)CmStream.Read() == 1);
      IsManage = ((int)CmStream.Read() == 1);
      ScanNum = (ushort)CmStream.Read();
      CmReadItemPos();
    }

    protected internal virtual void CmSaveExprEndItem()
    {
      CmSaveItemInfo(-14, 0, Pnt);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadExprEndItem()
    {
      CmReadItemPos();
    }

    // -15 commnad UDF run-time execution
    protected internal virtual void CmSaveExecuteUDFItem(int udfnumber, int parcount, int iifnumber, int argnumber,
      int mainudfnumber)
    {
      // Five plain integers follow the header; CmReadExecuteUDFItem returns them through out
      // parameters in the same order.
      CmSaveItemInfo(-15, 5, Pnt);
      CmStream.Write(udfnumber);
      CmStream.Write(parcount);
      CmStream.Write(iifnumber);
      CmStream.Write(argnumber);
      CmStream.Write(mainudfnumber);
      CmSaveItemPos();
    }

    protected internal virtual void CmReadExecuteUDFItem(out int udfnumber, out int parcount, out int iifnumber,
      out int argnumber, out int mainudfnumber)
    {
      udfnumber = (int)CmStream.Read();
      parcount = (int)CmStream.Read();
      iifnumber = (int)CmStream.Read();
      argnumber = (int)CmStream.Read();
      mainudfnumber = (int)CmStream.Read();
      CmReadItemPos();
    }
    #endregion

    //#############################   Internal environment functions  #########################

    #region Internal environment

    protected internal void SetOutfToNil()
    {
      // Drops the reference only; the stream it held is not closed here.
      FOutf = null;
    }

    protected internal void SetOutfToTmp()
    {
      // Output now goes to the temporary stream; in stream mode FreeOutf will not rewind it,
      // because it no longer refers to the user stream.
      FOutf = FTmpStream;
    }

    /// <summary>
    /// Stream mode rewinds the user stream and writes into it; file mode creates or truncates
    /// OutFile and marks the stream as owned by the report.
    /// </summary>
    protected internal void SetOutf()
    {
      if (UseStream)
      {
        FOutStream.Seek(0, SeekOrigin.Begin);
        FOutf = FOutStream;
      }
      else
      {
        FOutf = new FileStream(OutFile, FileMode.Create);
        FOutfCreated = true;
      }
    }

    /// <summary>
    /// File mode disposes the stream only if SetOutf created it and it is still set. Stream mode
    /// never disposes the user stream and rewinds it only while FOutf still refers to it, so the
    /// caller can read the report from its start.
    /// </summary>
    protected internal void FreeOutf()
    {
      if (!UseStream)
      {
        if (!FOutfCreated || FOutf == null)
          return;
        FOutf.Dispose();
        FOutf = null;
        FOutfCreated = false;
      }
      else
      {
        // object.Equals compares streams by reference, since Stream does not override Equals.
        if (!object.Equals(FOutf, OutputUserStream))
          return;
        FOutf.Seek(0, SeekOrigin.Begin);
      }
    }

    /// <summary>
    /// Starts an empty command stream and string pool; pool indexes handed out earlier, including
    /// NDtStr values set by CheckFormat, no longer resolve.
    /// </summary>
    protected internal void CreateCmStream()
    {
      FCmStream = new EkCmArrayList();
      FCmStrings = null;
      FCmPos = 0;
      FCmLastId = -9999;
    }

    /// <summary>
    /// Releases the stream through its Free method and resets the pool and positions as
    /// CreateCmStream does.
    /// </summary>
    protected internal void FreeCmStream()
    {
      if (FCmStream != null)
      {
        FCmStream.Free();
        FCmStream = null;
      }
      FCmStrings = null;
      FCmPos = 0;
      FCmLastId = -9999;
    }

    /// <summary>
    /// Rewinds for reading while keeping the recorded records and the string pool.
    /// </summary>
    protected internal void SeekToBeginCmStream()
    {
      FCmStream.Position = 0;
      FCmLastId = -9999;
      FCmLastFpnt = 0;
      FCmPos = 0;
    }

    /// <summary>
    /// A MemoryStream is used only when output goes to a user MemoryStream; otherwise
    /// CreateTmpFileName supplies a path and FileMode.Create opens it, truncating the empty file
    /// Path.GetTempFileName made.
    /// </summary>
    protected internal void CreateTmpStream()
    {
      FTmpStream = null;
      FTmpFileName = "";
      if (FUseStream && FOutStream is MemoryStream)
      {
        FTmpStream = new MemoryStream();
      }
      else
      {
        FTmpFileName = CreateTmpFileName();
        FTmpStream = new FileStream(FTmpFileName, FileMode.Create);
      }
    }

    /// <summary>
    /// The stream is disposed before the file is deleted, so the file is closed when DeleteFile
    /// runs.
    /// </summary>
    protected internal void FreeTmpStream()
    {
      if (FTmpStream != null)
      {
        FTmpStream.Dispose();
        FTmpStream = null;
      }
      if (FTmpFileName.Length > 0)
        DeleteFile(FTmpFileName);
    }

    protected internal void ResetIifNumber()
    {
      FiifNumber = 0;
    }

    protected internal int GetNextIifNumber()
    {
      FiifNumber++;
      return FiifNumber;
    }

    #endregion

    //#############################   Parse and execute functions  #########################

    #region Parser and interpreter runtime routines
    protected internal virtual int CtoN(string c)
    {
      // Returns a data alias's index in ReportData. A name that is not an alias but is a single
      // character between "A" and "Z" by string comparison maps to its offset from 'A', e.g. "C"
      // gives 2; empty or unknown names give -1.
      int lc = (c != null) ? c.Length : 0;
      if (lc == 0)
        return -1;
      int n = ReportData.FindAlias(c);
      n = (n > -1) ? n : (lc != 1 || string.Compare(c, "A") < 0 || string.Compare(c, "Z") > 0) ? -1 : c[0] - 65;
      return n;
    }

    /// <summary>
    /// Splits string to strings, taking into account brackets and quotes
    /// </summary>
    protected internal bool SplitArgs(string s, ref ArrayList List)
    {
      // Splits s at top-level commas into List, keeping quoted runs and bracketed groups whole;
      // pieces are added untrimmed. E.g. "a, f(b,c), 'x,y'" gives "a", " f(b,c)" and " 'x,y'" when
      // LeftQuote accepts '. Returns false, after adding the pending piece, on a ')' with no '('
      // or an unclosed '('. A blank s adds nothing and returns true.
      bool Result = true;

      string ss = s;
      if (ss != null)
        ss = ss.Trim();
      int l = (ss != null) ? ss.Length : 0;
      if (l == 0)
        return Result;
      // The trailing comma makes the loop emit the last piece the same way as the others.
      s += ",";
      l = (s != null) ? s.Length : 0;
      string FString = "";
      int FBrackets = 0;
      //flag if quotse mode is ON
      bool FQuotes = false;
      //char with which quote started (" or ') so it could not be crossed
      char FLQChar = ' ';

      int i = 1;
      while (i <= l)
      {
        char ch = s[i - 1];
        if (!FQuotes && LeftQuote(ch))
        {
          FQuotes = true;
          FLQChar = ch;
          FString = FString + ch;
        }
        else if (FQuotes && !RightQuote(FLQChar, ch))
        {
          FString = FString + ch;
        }
        else if (FQuotes && RightQuote(FLQChar, ch))
        {
          FQuotes = false;
          FString = FString + ch;
        }
        else
        {
          if (ch == '(')
            FBrackets++;
          if (ch == ')')
            FBrackets--;
          // A closing bracket with none open stops the split at once.
          if (ch == ')' && FBrackets < 0)
          {
            Result = false;
            List.Add(FString);
            break; //for
          }
          if (ch == ',' && FBrackets == 0)
          {
            List.Add(FString);
            FString = "";
          }
          else
            FString = FString + ch;
        }
        i++;
      } //for


      if (FBrackets > 0)
      {
        Result = false;
        List.Add(FString);
      }
      return Result;
    }

    /// <summary>
    /// Splits the field name and field format
    /// </summary>
    /// <param name="s"> field name and format - "exampl.number(^m^-,,,^n^**,3)" </param>
    /// <returns>EkFieldFormat type which keeps the field type and preicions</returns>
    protected internal EkFieldFormat CheckFormat(ref string s)
    {
      // Parses NAME(field[, decimals]), where NAME is a format function in EkBaseFormatsArr. When
      // one is found, s is replaced by the first argument, the field part, and the returned format
      // carries the format number and any decimals or precision. Empty text, or text without a
      // known name, leaves s unchanged and returns the default format.
      EkFieldFormat fmt = new EkFieldFormat(0, 18, 2, 0, 0);
      int l = (s != null) ? s.Length : 0;
      if (l == 0)
        return fmt;
      int i = 1;
      // i stops on the first character AldaTec.Letter rejects, so a format name is letters only.
      while ((i < l) && AldaTec.Letter(s[i - 1]))
        i++;
      //format args
      if ((s[i - 1] == '(') && (i < l - 1) && (s[l - 1] == ')'))
      {
        int j = i;
        int il = l;
        string fname = s.Substring(0, j - 1).ToUpper();
        for (i = 0; i < FEkFormats.EkBaseFormatsArr.Length; i++)
          if (string.Compare(fname, FEkFormats.EkBaseFormatsArr[i].Name) == 0)
          {
            fmt.FmtNumber = FEkFormats.EkBaseFormatsArr[i].Id;
            break; //for
          }
        // A name that matches nothing leaves FmtNumber at 0, which is treated the same as no
        // format.
        if (fmt.FmtNumber != 0) //if format found
        {
          bool NeedDec = false;
          int Precision = 0;
          int Decimals = 0;
          int ca = 0;
          string DecArg = "";
          ArrayList cs0 = new ArrayList();
          try
          {
            // Copy takes the text between the opening bracket and the final one; its argument
            // count must lie within the entry's ArgMin and ArgMax.
            if (SplitArgs(AldaTec.Copy(s, j + 1, il - j - 1), ref cs0))
            {
              ca = cs0.Count;
              if (ca < FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].ArgMin)
                throw new Exception("Illegal format function use: " + s +
                                    " - number of arguments is less than minimum required");
              if (ca > FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].ArgMax)
                throw new Exception("Illegal format function use: " + s +
                                    " - number of arguments is more than maximum allowed");
            }
            else
              throw new Exception("Wrong number of brackets in format function " + s);
            s = cs0[0] as string;
            // Exactly two arguments means the second gives decimals, or precision and decimals as
            // n:m.
            if (ca == 2)
            {
              NeedDec = true;
              DecArg = (cs0[1] as string).Trim();
            }
            else
              DecArg = "";
          }
          finally
          {
            cs0 = null;
          }
          //process precisions, combined with image args (n:m)
          if ((FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].IsFloat || fmt.FmtNumber == 5) && NeedDec) //if float
          {
            // For float formats and format 5 the second argument may contain only digits, spaces
            // and colons that are neither first nor last. Text before the colon is Precision and
            // after it Decimals: "12:3" gives 12 and 3, while "3" sets Decimals only.
            for (i = 1; i <= DecArg.Length; i++)
              if (!(AldaTec.Digit(DecArg[i - 1]) || DecArg[i - 1] == ' ' ||
                    ((DecArg[i - 1] == ':') && (i > 1) && (i < DecArg.Length))))
                throw new Exception("Illegal use of format function " + s + " - cannot understand argument " +
                                    DecArg);
            if (AldaTec.Pos(":", DecArg) > 1)
            {
              string ppi = AldaTec.Copy(DecArg, 1, AldaTec.Pos(":", DecArg) - 1);
              Precision = Convert.ToInt32(ppi);
              ppi = AldaTec.Copy(DecArg, AldaTec.Pos(":", DecArg) + 1, DecArg.Length);
              Decimals = Convert.ToInt32(ppi);
            }
            else
              Decimals = Convert.ToInt32(DecArg);
          }
          switch (fmt.FmtNumber)
          {
            case 0: case 1: case 2: case 3: case 7: case 8:
              if (NeedDec)
                fmt.Decimals = Decimals;
              if (NeedDec && Precision > 0)
                fmt.Precision = Precision;
              break;
            case 4:
              // Format 4 defaults its decimals to the report's CurrencyDecimals.
              fmt.Decimals = (!NeedDec) ? CurrencyDecimals : Decimals;
              if (NeedDec && Precision > 0)
                fmt.Precision = Precision;
              break;
            case 5:
              // Format 5 keeps one number: the decimals value, replaced by the precision when n:m
              // is given.
              fmt.ImgFmt = 0;
              if (NeedDec)
                fmt.ImgFmt = Decimals;
              if (NeedDec && Precision > 0)
                fmt.ImgFmt = Precision; //image args (n:m)
              break;
            case 6:
              break;
            case 9:
              // Format 9 keeps its argument text in the command string pool and stores only the
              // index, so that pool must stay alive until the field is printed.
              fmt.NDtStr = CmStoreString(ref DecArg);
              break;
            case 10:
              break;
            case 11:
              break;
          } //switch
        } //if format found
      } //if format args
      return fmt;
    }

    /// <summary>
    /// Converts a {yyyy-mm-dd} date constant to a short date string
    /// </summary>
    protected internal string DateConstToStr(string s)
    {
      // Expects the {yyyy-mm-dd} shape GetNextExprField returns as code 5; the Copy calls take
      // 1-based positions 2 to 5, 7 to 8 and 10 to 11. An impossible date throws from the DateTime
      // constructor, and the text uses the current culture's short date pattern.
      DateTime rdt = new DateTime(Convert.ToInt32(AldaTec.Copy(s, 2, 4)), Convert.ToInt32(AldaTec.Copy(s, 7, 2)),
        Convert.ToInt32(AldaTec.Copy(s, 10, 2)));
      return rdt.ToShortDateString();
    }

    /// <summary>
    /// Extracts the operation from string starting from the beginning
    /// </summary>
    protected internal bool GetNextExprOperation(ref string ex, ref string nextop, ref string tail, bool Unary)
    {
      // Reads one operator from the front of ex after trimming it in place. Two-character
      // operators (:=, &&, ||, <=, >=, <>, !=) are tried first so that "<=" is not read as "<";
      // otherwise one of < = > ! % * / + - ( ) is taken. With Unary true, + and - come back as u+
      // and u-. On failure nextop is empty, tail is ex and the result is false.
      bool Result = false;
      ex = ex.Trim();
      int l = (ex != null) ? ex.Length : 0;
      nextop = "";
      tail = ex;
      if (l >= 1)
      {
        if (l > 1)
        {
          string s = AldaTec.Copy(ex, 1, 2);
          if (string.Compare(s, ":=") == 0 || string.Compare(s, "&&") == 0 || string.Compare(s, "||") == 0 ||
              string.Compare(s, "<=") == 0 || string.Compare(s, ">=") == 0 || string.Compare(s, "<>") == 0 ||
              string.Compare(s, "!=") == 0)
          {
            nextop = s;
            tail = "";
            if (l > 2)
              tail = AldaTec.Copy(ex, 3, l - 2);
            Result = true;
            return Result;
          }
        }
        char ch = ex[0];
        char C = ch;
        switch (C)
        {
          case '<':
          case '=':
          case '>':
          case '!':
          case '%':
          case '*':
          case '/':
          case '+':
          case '-':
          case '(':
          case ')':
            {
              nextop = ch.ToString();
              tail = "";
              if (l > 1)
                tail = AldaTec.Copy(ex, 2, l - 1);
              if (Unary && (ch == '+' || ch == '-'))
                nextop = "u" + nextop;
              Result = true;
              break;
            }
        }
      }
      return Result;
    }

    /// <summary>
    /// Extracts the field from string strating at the beginning
    /// </summary>
    protected internal int GetNextExprField(ref string ex, ref string nextfield, ref string tail, bool DotAsColon)
    {
      // Reads one operand from the front of ex, trimmed in place, and returns its kind: 5 date
      // constant, 4 TRUE or FALSE, 2 number, 3 quoted string, 0 name, 1 call name(...), -1
      // alias.field, -2 alias:field, -13 when ex starts with an operator that may open an operand,
      // and -5 when nothing fits. nextfield gets the operand text and tail the rest.
      int Result = -5;
      ex = ex.Trim();
      int l = (ex != null) ? ex.Length : 0;
      nextfield = "";
      tail = ex;
      // These characters can only continue an expression, never start an operand.
      if (l < 1 || ex[0] == ')' || ex[0] == ':' || ex[0] == '<' || ex[0] == '>' || ex[0] == '=' || ex[0] == '*' ||
          ex[0] == '/' || ex[0] == '%')
      {
        tail = ex;
      }
      else if (l >= 12 && ex[0] == '{' && ex[11] == '}' && AldaTec.Digit(ex[1]) && AldaTec.Digit(ex[2]) &&
               AldaTec.Digit(ex[3]) && AldaTec.Digit(ex[4]) && (ex[5] == '-') && AldaTec.Digit(ex[6]) &&
               AldaTec.Digit(ex[7]) && (ex[8] == '-') && AldaTec.Digit(ex[9]) && AldaTec.Digit(ex[10]))
      {
        // Exactly twelve characters of the form {dddd-dd-dd}, checked character by character.
        Result = 5;
        nextfield = AldaTec.Copy(ex, 1, 12);
        tail = "";
        if (l > 12)
          tail = AldaTec.Copy(ex, 13, l - 12);
      }
      else if (l >= 4 && (string.Compare(AldaTec.Copy(ex, 1, 4).ToUpper(), "TRUE") == 0))
      {
        // Matched as a case-insensitive prefix, so any letters after TRUE or FALSE become the
        // tail.
        Result = 4;
        nextfield = "TRUE";
        tail = "";
        if (l > 4)
          tail = AldaTec.Copy(ex, 5, l - 4);
      }
      else if (l >= 5 && (string.Compare(AldaTec.Copy(ex, 1, 5).ToUpper(), "FALSE") == 0))
      {
        Result = 4;
        nextfield = "FALSE";
        tail = "";
        if (l > 5)
          tail = AldaTec.Copy(ex, 6, l - 5);
      }
      else {
        int i = 1;
        bool FIsFloat = false;
        bool ExpSign = false;
        bool ExpDgt = false; //one or more exponent digits seen yet
        bool ExpSignSet = false; //sign of exponent seen
        bool IsConst = true;
        bool Increment = false;

        char name = ex[0];

        char ch;
        // Numeric scan over pairs of characters, ch the previous and name the current. E.g.
        // "12.5e-3+x": '.' before a digit sets FIsFloat, 'e' before '-' starts the exponent, the
        // sign before 3 is accepted once, and '+' after the digit 3 stops the scan, giving
        // "12.5e-3" with tail "+x". A sign or '.' is allowed at position 1.
        if (name == '.' || name == '+' || name == '-' || AldaTec.Digit(name))
        {
          for (int pos = 2; pos <= l; pos++)
          {
            ch = name;
            name = ex[pos - 1];
            i = pos;
            if (!ExpSign)
            {
              if ((AldaTec.Digit(ch) || pos == 2) && !FIsFloat &&
                  (AldaTec.Digit(name) || name == '.' || name == 'E' || name == 'e'))
                continue;
              if ((AldaTec.Digit(ch) || pos == 2) && FIsFloat &&
                  (AldaTec.Digit(name) || name == 'E' || name == 'e'))
                continue;
              if (ch == '.' && !FIsFloat && AldaTec.Digit(name))
              {
                FIsFloat = true;
                continue;
              }
              if ((ch == 'E' || ch == 'e') && (AldaTec.Digit(name) || name == '+' || name == '-'))
              {
                ExpSign = true; //exponent part started
                continue;
              }
            }
            else if (AldaTec.Digit(ch) && AldaTec.Digit(name))
            {
              ExpDgt = true;
              continue;
            }
            else if (!ExpDgt && !ExpSignSet && (ch == '+' || ch == '-') && AldaTec.Digit(name))
            {
              ExpSignSet = true;
              continue;
            }
            // Stopping right after a non-digit, as in "12." or "1e", means no number; the text
            // falls through to the later tests.
            if (!AldaTec.Digit(ch))
              IsConst = false;
            Increment = true;
            break;
          }
          // Running to the end counts as a number only if the last character is a digit.
          if (!Increment && !AldaTec.Digit(name))
            IsConst = false;
          if (IsConst)
          {
            if (Increment)
            {
              nextfield = AldaTec.Copy(ex, 1, i - 1);
              tail = AldaTec.Copy(ex, i, l - i + 1);
            }
            else {
              nextfield = ex;
              tail = "";
            }
            Result = 2;
            return Result;
          }
        }
        // Quoted string: the operand runs to the matching closing quote; an unclosed quote falls
        // through to the name tests.
        if (l > 1 && LeftQuote(ex[0]))
        {
          bool FString = false;
          char LQChar = ' ';
          for (int pos = 1; pos <= l; pos++)
          {
            name = ex[pos - 1];
            if (!FString && LeftQuote(name))
            {
              FString = true;
              LQChar = name;
            }
            else if (FString && RightQuote(LQChar, name))
            {
              FString = false;
              nextfield = AldaTec.Copy(ex, 1, pos);
              tail = "";
              if (pos < l)
                tail = AldaTec.Copy(ex, pos + 1, l - pos);
              break; //for
            }
          }
          if (!FString)
          {
            Result = 3;
            return Result;
          }
        }
        ch = ex[0];
        name = ch;
        int pcnt = 1;
        bool Letter = true;
        Increment = false;
        // Names start with a letter, '_' or a Letter192_255 character and may contain digits and
        // spaces. E.g. "total + 1" stops at '+' after a space and returns "total " with its space,
        // tail "+ 1", code 0.
        if (AldaTec.Letter(ch) || Letter192_255(ch) || ch == '_')
        {
          for (int pos = 2; pos <= l; pos++)
          {
            ch = name;
            pcnt = pos;
            name = ex[pos - 1];
            if (!(AldaTec.Letter(name) || Letter192_255(name) || name == '_' || name == ' ' || AldaTec.Digit(name)))
            {
              if (ch == ' ')
                Letter = false;
              Increment = true;
              break;
            }
          }
          if (!Increment && name == ' ')
            Letter = false;
          // A name ends cleanly unless the stopping character is '(', ':' or '.', which lead to
          // the call and alias forms below.
          if ((Letter && name != '(' && name != ':' && name != '.') || (Increment && ch == ' '))
          {
            if (Increment)
            {
              nextfield = AldaTec.Copy(ex, 1, pcnt - 1);
              tail = AldaTec.Copy(ex, pcnt, l - pcnt + 1);
            }
            else {
              nextfield = ex;
              tail = "";
            }
            Result = 0;
            return Result;
          }
          // Call form: the name through its matching ')' is one operand, with brackets inside
          // quotes ignored; "SUM(a,b)+1" gives "SUM(a,b)" and tail "+1". Unbalanced brackets fall
          // through.
          if (Increment && name == '(' && pcnt < l &&
              (AldaTec.Letter(ch) || Letter192_255(ch) || ch == '_' || AldaTec.Digit(ch)))
          {
            bool parentheses = true;
            int parcount = 1;
            bool FString = false;
            char LQChar = ' ';
            pcnt++;
            for (int pos = pcnt; pos <= l; pos++)
            {
              name = ex[pos - 1];
              pcnt = pos;
              if (!FString && LeftQuote(name))
              {
                FString = true;
                LQChar = name;
              }
              else if (FString && !RightQuote(LQChar, name))
                continue; //for
              else if (FString && RightQuote(LQChar, name))
                FString = false;
              else
              {
                if (name == '(')
                  parcount++;
                if (name == ')')
                  parcount--;
                if (parcount == 0)
                  break;
              }
            }
            if (parcount > 0)
              parentheses = false;
            if (parentheses)
            {
              nextfield = AldaTec.Copy(ex, 1, pcnt);
              tail = "";
              if (pcnt < l)
                tail = AldaTec.Copy(ex, pcnt + 1, l - pcnt);
              Result = 1;
              return Result;
            }
          }
          // Alias form: a name, then ':' or '.', then a field name. "A.Name+1" gives "A.Name" with
          // code -1, and ':' gives -2; with DotAsColon the first '.' becomes ':' and the code is
          // -2.
          if ((Increment && ((name == ':') || (name == '.')) &&
               (AldaTec.Letter(ch) || Letter192_255(ch) || ch == '_' || AldaTec.Digit(ch))))
          {
            char Alias = name;
            if (l > pcnt)
              name = ex[pcnt];
            if (l > pcnt && (AldaTec.Letter(name) || Letter192_255(name) || name == '_' || AldaTec.Digit(name)))
            {
              pcnt = pcnt + 1;
              Letter = false;
              Increment = false;
              for (int pos = pcnt; pos <= l; pos++)
              {
                name = ex[pos - 1];
                pcnt = pos;
                if (AldaTec.Letter(name) || Letter192_255(name) || name == '_' || AldaTec.Digit(name) || name == ' ')
                  Letter = true;
                else
                {
                  Increment = true;
                  break;
                }
              }
              if (Letter)
              {
                tail = "";
                if (Increment)
                {
                  nextfield = AldaTec.Copy(ex, 1, pcnt - 1);
                  tail = AldaTec.Copy(ex, pcnt, l - pcnt + 1);
                }
                else {
                  nextfield = AldaTec.Copy(ex, 1, pcnt);
                  if (pcnt < l)
                    tail = AldaTec.Copy(ex, pcnt + 1, l - pcnt);
                }
                if (Alias == ':')
                  Result = -2;
                else
                  Result = -1;
                if (DotAsColon && Alias == '.')
                {
                  Result = -2;
                  int pam = AldaTec.Pos(".", nextfield);
                  char[] pa = nextfield.ToCharArray();
                  pa[pam - 1] = ':';
                  nextfield = new string(pa);
                }
                return Result;
              }
            }
            else if (l > pcnt + 1 && name == '=')
            {
              // name:= form: the name alone is returned with code 0 and the tail starts at ':', so
              // the assignment operator is read next.
              nextfield = AldaTec.Copy(ex, 1, pcnt - 1);
              tail = AldaTec.Copy(ex, pcnt, l - pcnt + 1);
              Result = 0;
              return Result;
            }
            else if (l > pcnt + 1 && name == '(')
            {
              // Alias with a bracketed number, as in A:(12): at least one digit and then ')' are
              // required.
              bool FUDFParams = false;
              pcnt = pcnt + 2;
              for (int pos = pcnt; pos <= l; pos++)
              {
                name = ex[pos - 1];
                pcnt = pos;
                if (!AldaTec.Digit(name))
                  break;
                FUDFParams = true;
              }
              if (name != ')') FUDFParams = false;
              if (FUDFParams)
              {
                nextfield = AldaTec.Copy(ex, 1, pcnt);
                tail = "";
                if (pcnt < l)
                  tail = AldaTec.Copy(ex, pcnt + 1, l - pcnt);
                if (Alias == ':')
                  Result = -2;
                else
                  Result = -1;
                if (DotAsColon && Alias == '.')
                {
                  Result = -2;
                  int pam = AldaTec.Pos(".", nextfield);
                  char[] pa = nextfield.ToCharArray();
                  pa[pam - 1] = ':';
                  nextfield = new string(pa);
                }
                return Result;
              }
            }
          }
        } //if match letter
        else if (ex[0] == '(' || ex[0] == '-' || ex[0] == '+' || ex[0] == '!')
        {
          // Not an operand but a valid opener; ConvertExpression then reads it with
          // GetNextExprOperation.
          Result = -13;
        }
      }
      return Result;
    }

    /// <summary>
    /// Converts string from infix format "(a))" to postfix format among with functions "f(v,v)f(,)",
    /// </summary>
    protected internal string ConvertExpression(ref string ex, bool DotAsColon)
    {
      // Converts an infix expression into nested function-call text. Operands from
      // GetNextExprField and operators from GetNextExprOperation alternate, invalid neighbours are
      // rejected, priorities order the items into postfix, and the postfix is rebuilt into calls
      // named through the rule tables. For a+b*c the postfix is a b c * + and the result has the
      // shape plus(mul(c,b),a), using the names found for + and *; arguments are written in pop
      // order, so the right operand comes first.
      EkExpression sbc = new EkExpression();
      EkExpression spc = new EkExpression(); //stores output string
      EkOperationStack sos = new EkOperationStack();
      EkOperationStack fss = new EkOperationStack();  //function resolving stack
      string Result;
      try
      {
        Result = "";
        int BrackCount = 0;
        string nextfield = "";
        string nextop = " ";
        string prevop = " ";
        string cTmp = "";
        string rest = "";
        bool CurrUnary = false;
        bool Unary = true;
        bool CorrectAll = true;
        // The first token must be an operand or, with code -13, an opening operator; CorrectAll is
        // true here, so a leading + or - is read as a sign.
        int TerCode = GetNextExprField(ref ex, ref nextfield, ref cTmp, DotAsColon);
        if (TerCode == -5)
          throw new Exception("Cannot process an expression: " + ex);
        if (TerCode == -13)
        {
          Unary = false;
          if (!GetNextExprOperation(ref ex, ref nextop, ref cTmp, CorrectAll))
            throw new Exception("Cannot process an expression: " + ex);
        }
        if (!Unary)
        {
          // Only u+, u-, ! and ( may open an expression.
          if (!((string.Compare(nextop, "u+") == 0) || (string.Compare(nextop, "u-") == 0) ||
                (string.Compare(nextop, "!") == 0) || (string.Compare(nextop, "(") == 0)))
            throw new Exception("Cannot process an expression: " + ex);
        }
        string FPositionInfo = " error at the beginning ";
        bool FEndParsing = false;
        do
        {
          // Unary is true when the current token is an operand; CurrUnary holds the same flag for
          // the token before it.
          if (Unary)
          {
            // Two operands in a row, or an operand right after ')', are rejected.
            if (CurrUnary)
              throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " operation expected");
            if (string.Compare(nextop, ")") == 0)
              throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " operation expected");
            Result = Result + nextfield;
            sbc.Add(nextfield, true, 0, false, false, false, 0, TerCode);
            CorrectAll = false;
          }
          else
          {
            // After an operand, '!' and '(' may not follow.
            if (CurrUnary && ((string.Compare(nextop, "!") == 0) || (string.Compare(nextop, "(") == 0)))
              throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                  "\" not expected");
            // Operator-after-operator rules: after + - * / % only (, u+ or u-; after && and ||
            // only ! or (; after comparisons and := only (, u+ or u-; after u+ or u- only (; after
            // ! only ! or (; after ( only u+, u-, ! or (; after ) none of those four.
            if (!CurrUnary)
            {
              if (prevop[0] == '*' || prevop[0] == '/' || prevop[0] == '%' || prevop[0] == '+' || prevop[0] == '-')
              {
                if ((string.Compare(nextop, "&&") == 0) || (string.Compare(nextop, "||") == 0) ||
                    (string.Compare(nextop, "<=") == 0) || (string.Compare(nextop, "=>") == 0) ||
                    (string.Compare(nextop, ">=") == 0) || (string.Compare(nextop, "<>") == 0) ||
                    (string.Compare(nextop, "!=") == 0) || (string.Compare(nextop, ":=") == 0) ||
                    nextop[0] == '*' || nextop[0] == '/' || nextop[0] == '%' || nextop[0] == '=' ||
                    nextop[0] == '<' || nextop[0] == '>' || nextop[0] == '!' || nextop[0] == '+' ||
                    nextop[0] == '-' || (string.Compare(nextop, ")") == 0))
                  throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                      "\" not expected");
              }
              if ((string.Compare(prevop, "&&") == 0) || (string.Compare(prevop, "||") == 0))
              {
                if (!((string.Compare(nextop, "!") == 0) || (string.Compare(nextop, "(") == 0)))
                  throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                      "\" not expected");
              }
              if (((((((((string.Compare(prevop, "<") == 0) || (string.Compare(prevop, ">") == 0)) ||
                       (string.Compare(prevop, "=") == 0)) || (string.Compare(prevop, "<=") == 0)) ||
                     (string.Compare(prevop, ">=") == 0)) || (string.Compare(prevop, "=>") == 0)) ||
                   (string.Compare(prevop, "<>") == 0)) || (string.Compare(prevop, "!=") == 0)) ||
                  (string.Compare(prevop, ":=") == 0))
              {
                if (!(((string.Compare(nextop, "(") == 0) || (string.Compare(nextop, "u+") == 0)) ||
                      (string.Compare(nextop, "u-") == 0)))
                  throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                      "\" not expected");
              }
              if ((string.Compare(prevop, "u+") == 0) || (string.Compare(prevop, "u-") == 0))
              {
                if (string.Compare(nextop, "(") != 0)
                  throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                      "\" not expected");
              }
              if (string.Compare(prevop, "!") == 0)
              {
                if (!((string.Compare(nextop, "!") == 0) || (string.Compare(nextop, "(") == 0)))
                  throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                      "\" not expected");
              }
              if (string.Compare(prevop, "(") == 0)
              {
                if (!((((string.Compare(nextop, "u+") == 0) || (string.Compare(nextop, "u-") == 0)) ||
                       (string.Compare(nextop, "!") == 0)) || (string.Compare(nextop, "(") == 0)))
                  throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                      "\" not expected");
              }
              if (string.Compare(prevop, ")") == 0)
              {
                if (((((string.Compare(nextop, "u+") == 0) || (string.Compare(nextop, "u-") == 0)) ||
                      (string.Compare(nextop, "!") == 0)) || (string.Compare(nextop, "(") == 0)))
                  throw new Exception("Cannot process an expression: " + ex + FPositionInfo + Result + " \"" + nextop +
                                      "\" not expected");
              }
            }
            // CorrectAll is set back to true only by % * / + -, the one-character comparisons < >
            // = and '('; it becomes the Unary argument of the next GetNextExprOperation, so + or -
            // after them is read as a sign.
            CorrectAll = false;
            EkOperand Ftmpitem;
            Ftmpitem.Text = nextop;
            Ftmpitem.IsOperand = false;
            Ftmpitem.ArgsNeed = 0;
            Ftmpitem.ReqBoolArg = false;
            Ftmpitem.AllowBoolArg = false;
            Ftmpitem.RetBoolRes = false;
            Ftmpitem.Priority = 0;
            Ftmpitem.Fldnum = 0;
            // Priorities: ( 0, ) 1, := 2, && and || 3, = <> != 4, < > <= >= => 5, + - 6, * / % 7,
            // u+ u- and ! 8. ArgsNeed later says how many operands each operator's call takes.
            if (string.Compare(nextop, "&&") == 0)
            {
              Ftmpitem.ArgsNeed = 2;
              Ftmpitem.ReqBoolArg = true;
              Ftmpitem.AllowBoolArg = true;
              Ftmpitem.RetBoolRes = true;
              Ftmpitem.Priority = 3;
            }
            if (string.Compare(nextop, "||") == 0)
            {
              Ftmpitem.ArgsNeed = 2;
              Ftmpitem.ReqBoolArg = true;
              Ftmpitem.AllowBoolArg = true;
              Ftmpitem.RetBoolRes = true;
              Ftmpitem.Priority = 3;
            }
            if (string.Compare(nextop, "<=") == 0)
            {
              Ftmpitem.ArgsNeed = 2;
              Ftmpitem.ReqBoolArg = false;
              Ftmpitem.AllowBoolArg = false;
              Ftmpitem.RetBoolRes = true;
              Ftmpitem.Priority = 5;
            }
            if ((string.Compare(nextop, "=>") == 0) || (string.Compare(nextop, ">=") == 0))
            {
              Ftmpitem.ArgsNeed = 2;
              Ftmpitem.ReqBoolArg = false;
              Ftmpitem.AllowBoolArg = false;
              Ftmpitem.RetBoolRes = true;
              Ftmpitem.Priority = 5;
            }
            if ((string.Compare(nextop, "<>") == 0) || (string.Compare(nextop, "!=") == 0))
            {
              Ftmpitem.ArgsNeed = 2;
              Ftmpitem.ReqBoolArg = false;
              Ftmpitem.AllowBoolArg = true;
              Ftmpitem.RetBoolRes = true;
              Ftmpitem.Priority = 4;
            }
            if (string.Compare(nextop, ":=") == 0)
            {
              Ftmpitem.ArgsNeed = 2;
              Ftmpitem.ReqBoolArg = false;
              Ftmpitem.AllowBoolArg = true;
              Ftmpitem.RetBoolRes = false;
              Ftmpitem.Priority = 2;
            }
            if ((string.Compare(nextop, "u-") == 0) || (string.Compare(nextop, "u+") == 0))
            {
              Ftmpitem.ArgsNeed = 1;
              Ftmpitem.ReqBoolArg = false;
              Ftmpitem.AllowBoolArg = false;
              Ftmpitem.RetBoolRes = false;
              Ftmpitem.Priority = 8;
            }
            if ((nextop != null ? nextop.Length : 0) == 1)
            {
              switch (nextop[0])
              {
                case '!':
                  {
                    Ftmpitem.ArgsNeed = 1;
                    Ftmpitem.ReqBoolArg = true;
                    Ftmpitem.AllowBoolArg = true;
                    Ftmpitem.RetBoolRes = true;
                    Ftmpitem.Priority = 8;
                    break;
                  }
                case '%':
                case '*':
                case '/':
                  {
                    Ftmpitem.ArgsNeed = 2;
                    Ftmpitem.ReqBoolArg = false;
                    Ftmpitem.AllowBoolArg = false;
                    Ftmpitem.RetBoolRes = false;
                    Ftmpitem.Priority = 7;
                    CorrectAll = true;
                    break;
                  }
                case '+':
                case '-':
                  {
                    Ftmpitem.ArgsNeed = 2;
                    Ftmpitem.ReqBoolArg = false;
                    Ftmpitem.AllowBoolArg = false;
                    Ftmpitem.RetBoolRes = false;
                    Ftmpitem.Priority = 6;
                    CorrectAll = true;
                    break;
                  }
                case '(':
                  {
                    Ftmpitem.ReqBoolArg = false;
                    Ftmpitem.AllowBoolArg = false;
                    Ftmpitem.RetBoolRes = false;
                    Ftmpitem.Priority = 0;
                    BrackCount++;
                    CorrectAll = true;
                    break;
                  }
                case ')':
                  {
                    Ftmpitem.ReqBoolArg = false;
                    Ftmpitem.AllowBoolArg = false;
                    Ftmpitem.RetBoolRes = false;
                    Ftmpitem.Priority = 1;
                    BrackCount--;
                    // More closing than opening brackets at any point throws at once.
                    if (BrackCount < 0)
                      throw new Exception("Cannot process an expression: " + ex + " - number of \")\" is more than number of \"(\" brackets");
                    break;
                  }
                case '>':
                  {
                    Ftmpitem.ArgsNeed = 2;
                    Ftmpitem.ReqBoolArg = false;
                    Ftmpitem.AllowBoolArg = false;
                    Ftmpitem.RetBoolRes = true;
                    Ftmpitem.Priority = 5;
                    CorrectAll = true;
                    break;
                  }
                case '<':
                  {
                    Ftmpitem.ArgsNeed = 2;
                    Ftmpitem.ReqBoolArg = false;
                    Ftmpitem.AllowBoolArg = false;
                    Ftmpitem.RetBoolRes = true;
                    Ftmpitem.Priority = 5;
                    CorrectAll = true;
                    break;
                  }
                case '=':
                  {
                    Ftmpitem.ArgsNeed = 2;
                    Ftmpitem.ReqBoolArg = false;
                    Ftmpitem.AllowBoolArg = true;
                    Ftmpitem.RetBoolRes = true;
                    Ftmpitem.Priority = 4;
                    CorrectAll = true;
                    break;
                  }
              }
            }
            sbc.Add(Ftmpitem);
          } //Unary
          FPositionInfo = " error after ";
          // The next token's first character decides between operator and operand; & | and : start
          // &&, || and :=, and on their own they make GetNextExprOperation fail and throw.
          cTmp = cTmp.TrimStart();
          if (cTmp.Length > 0)
          {
            char ch = cTmp[0];
            rest = cTmp;
            // Records whether the token just handled was an operand, for the neighbour checks in
            // the next round.
            CurrUnary = Unary;
            switch (ch)
            {
              case '+':
              case '-':
              case '*':
              case '/':
              case '%':
              case '=':
              case '<':
              case '>':
              case '&':
              case '|':
              case '!':
              case ':':
              case '(':
              case ')':
                {
                  prevop = nextop;
                  if (!GetNextExprOperation(ref rest, ref nextop, ref cTmp, CorrectAll))
                    throw new Exception("Cannot process an expression: " + ex + " error after " + Result);
                  Unary = false;
                  break;
                }
              default:
                {
                  // Code -5 here means no operand could be read where one was expected.
                  TerCode = GetNextExprField(ref rest, ref nextfield, ref cTmp, DotAsColon);
                  if (TerCode == -5)
                    throw new Exception("Cannot process an expression: " + ex + " error after " + Result);
                  Unary = true;
                  break;
                }
            }
          }
          else
            FEndParsing = true;
        } while (!FEndParsing);
        // Unclosed brackets, or an expression ending in an operator other than ')', are rejected.
        if (BrackCount > 0)
          throw new Exception("Cannot process an expression: " + ex + " \")\" expected");
        if (!(Unary || (!Unary) && string.Compare(nextop, ")") == 0))
          throw new Exception("Unexpected end of expression: " + ex);
        // Priority-based conversion to postfix: operands go straight to spc; '(' is always pushed;
        // an operator of higher priority than the top is pushed; otherwise operators of equal or
        // higher priority move to spc first, so equal priorities group from the left. ')' removes
        // its '(' and is not kept.
        for (int pos = 0; pos <= sbc.Count - 1; pos++)
        {
          EkOperand Ftmpitem = sbc.get_Operand(pos);
          if (Ftmpitem.IsOperand)
            spc.Add(Ftmpitem);
          else if ((sos.Count > 0) && (string.Compare(Ftmpitem.Text, ")") == 0) &&
                   (string.Compare(sos.get_Operation(sos.Count - 1).Text, "(") == 0))
            sos.Pop();
          else if ((Ftmpitem.Priority == 0) || ((sos.Count > 0) && (Ftmpitem.Priority > sos.get_Operation(sos.Count - 1).Priority)) ||
                   (sos.Count == 0))
            sos.Push(Ftmpitem);
          else
          {
            while ((sos.Count > 0) && (sos.get_Operation(sos.Count - 1).Priority >= Ftmpitem.Priority))
              spc.Add(sos.Pop());

            if ((sos.Count > 0) && (string.Compare(sos.get_Operation(sos.Count - 1).Text, "(") == 0))
              sos.Pop();
            if (string.Compare(Ftmpitem.Text, ")") != 0)
              sos.Push(Ftmpitem);
          }
        } //for
        while (sos.Count > 0)
          spc.Add(sos.Pop());

        // An expression with no operator at all, such as a lone field or (a), ends in an operand
        // and is rejected.
        if (spc.get_Operand(spc.Count - 1).IsOperand)
          throw new Exception("Operation or function name missed in expression: " + ex + ", operand: " +
                              spc.get_Operand(spc.Count - 1).Text);
        string tmps = "";
        int n = 0;
        string fs = "";
        //optimize to postfix entry f(v,v)f(,) by resolving consequently all functions (all functions to fs1(v,v) fs2(v,v) )
        for (int pos = 0; pos <= spc.Count - 1; pos++)
        {
          // Each operator pops its ArgsNeed operands and pushes back one operand holding its call
          // text, so one operand, the whole call, remains at the end. The operator text is turned
          // into a number through EkMathIDs and that number into a name through EkSysIDs.
          EkOperand Ftmpitem = spc.get_Operand(pos);
          if (Ftmpitem.IsOperand)
          {
            fss.Push(spc.get_Operand(pos));
          }
          else
          {
            AldaTec.EkIdentToInt(spc.get_Operand(pos).Text, ref n, FEkRules.EkMathIDs);
            AldaTec.EkIntToIdent(n, ref fs, FEkRules.EkSysIDs);
            tmps = tmps + fs + '(';
            for (int i = 1; i <= spc.get_Operand(pos).ArgsNeed; i++)
            {
              tmps += fss.Pop().Text;
              if (i < spc.get_Operand(pos).ArgsNeed)
                tmps = tmps + ',';
            }
            tmps = tmps + ')';
            Ftmpitem.Text = tmps;
            Ftmpitem.IsOperand = true;
            Ftmpitem.ArgsNeed = 0;
            Ftmpitem.ReqBoolArg = false;
            Ftmpitem.AllowBoolArg = false;
            Ftmpitem.RetBoolRes = false;
            Ftmpitem.Priority = 0;
            Ftmpitem.Fldnum = 0;
            fss.Push(Ftmpitem);
            tmps = "";
          }
        } //for
        Result = fss.Pop().Text;
      }
      finally
      {
        // The four stacks are freed even when parsing throws.
        sos.Free();
        fss.Free();
        sbc.Free();
        spc.Free();
      }
      return Result;
    }
    #endregion

    //#############################   Load File/String functions  #########################

    #region Template file operation procedures
    protected internal void ReadFileBody()
    {
      // Loads the whole template from InFile into FPFile and sets Flent to the bytes read. The
      // pointer is set to 1 first, even when a template is already loaded, in which case the
      // buffer is kept. A missing file, an IOException or a short read throws.
      int rc = 0;
      FPnt = 1;
      if (FTmLoaded)
        return; //already read
      FileInfo FIF = new FileInfo(FInFile);
      if (!File.Exists(FInFile))
        throw new Exception("Can't read file " + FInFile);
      int ln = (int)FIF.Length;
      Array.Resize(ref FPFile, ln);
      try
      {
        // FileShare.ReadWrite allows reading while another process holds the template open for
        // writing.
        FileStream tRd = FIF.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        rc = tRd.Read(FPFile, 0, ln);
        tRd.Close();
        Flent = rc;
      }
      catch (IOException ex)
      {
        throw new Exception("Can't read report template from file: " + FInFile + " Error: " + ex.Message);
      }
      // A single Read call must return the whole file; fewer bytes throws.
      if (rc < ln)
        throw new Exception("Can't read report template from file: " + FInFile);
    }

    /// <summary>
    /// Releases the template bytes; Flent and the pointer are left for FreeTemplate to reset.
    /// </summary>
    protected internal void FreePFile()
    {
      Array.Resize(ref FPFile, 0);
      FPFile = null;
    }
    #endregion

    //#############################   Report interpreted output operation functions   #########################

    #region Format and write functions

    protected internal void wr(string s)
    {
      // Encodes s with FWriteEncoding and writes the bytes to FOutf, which SetOutf or SetOutfToTmp
      // must have set; null or empty text writes nothing.
      int i = (s != null) ? s.Length : 0;
      if (i == 0)
        return;
      byte[] bys = FWriteEncoding.GetBytes(s);
      FOutf.Write(bys, 0, bys.Length);
    }

    /// <summary>
    /// Copies ln raw bytes from Arb starting at index, without re-encoding.
    /// </summary>
    protected internal void wrBlock(byte[] Arb, int index, int ln)
    {
      FOutf.Write(Arb, index, ln);
    }
    #endregion

    //#############################   Reporting language functions   #########################

    #region Interpretator routines

    protected internal bool FileEof() { return FPnt > Flent; }

    /// <summary>
    /// Looks up a function by name: user functions first, returning their non-negative index, then
    /// built-ins by trimmed upper-case name, returning the entry's Id. A built-in match counts only
    /// when its Id is negative; otherwise udfnumber ends as 0 or the found Id and false is
    /// returned.
    /// </summary>
    protected internal bool GetUDFNumber(string s, out int udfnumber)
    {
      udfnumber = -1;
      bool Result = false;
      if ( (UDFList !=null)  && ( UDFList.Count > 0))
      {
        udfnumber = UDFList.FindFunction(s);
        if (udfnumber > -1)
        {
          Result = true;
          return Result;
        }
      }
      udfnumber = 0;
      s = s.ToUpper().Trim();
      EKBaseFunctionIDs[] arr = FEkRules.EkBaseFunctionsArr;

      for (int i = 0; i < arr.Length; i++)
      {
          EKBaseFunctionIDs tmp = arr[i];
          if (string.Compare(s, tmp.Name) == 0)
          {
              udfnumber = tmp.Id;
              break; //for
          }
      }

      if (udfnumber < 0)
        Result = true;
      return Result;
    }

    /// <summary>
    /// User functions (0 and above) read the UDF list; built-ins read EkBaseFunctionsArr[-1 -
    /// udfnumber], so id -3 reads entry 2. With no UDFList a non-negative number gives 0.
    /// </summary>
    protected internal int GetArgMinCount(int udfnumber)
    {
      int Result = 0;
      if ((UDFList!=null) && (udfnumber > -1))
        Result = UDFList.Functions[udfnumber].ArgMinCount;
      if (udfnumber < 0)
        Result = FEkRules.EkBaseFunctionsArr[-1 - udfnumber].ArgMin;
      return Result;
    }

    protected internal int GetArgMaxCount(int udfnumber)
    {
      int Result = 0;
      if ((UDFList!=null) && (udfnumber > -1))
        Result = UDFList.Functions[udfnumber].ArgMaxCount;
      if (udfnumber < 0)
        Result = FEkRules.EkBaseFunctionsArr[-1 - udfnumber].ArgMax;
      return Result;
    }

    /// <summary>
    /// Built-ins are found by searching for the Id, user functions by index; an unknown id gives
    /// udfrNil.
    /// </summary>
    protected internal EkUDFResultType GetUDFResultType(int udfnumber)
    {
      EkUDFResultType Result = EkUDFResultType.udfrNil;
      if (udfnumber < 0)
      {
        EKBaseFunctionIDs[] arr = FEkRules.EkBaseFunctionsArr;

        for (int i = 0; i < arr.Length; i++)
        {
            EKBaseFunctionIDs tmp = arr[i];
            if (tmp.Id == udfnumber)
            {
                Result = tmp.ResultType;
                break;
            }
        }
      }
      if ((UDFList!=null) && (udfnumber > -1))
        Result = UDFList.Functions[udfnumber].ResultType;
      return Result;
    }

    /// <summary>
    /// Linear membership test; ArrayToCheck is passed by reference but not changed.
    /// </summary>
    protected internal bool ResultTypeInFormatsArgType(ref EkUDFResultType[] ArrayToCheck, EkUDFResultType Element)
    {
      bool Result = false;
      EkUDFResultType[] arr = ArrayToCheck;
      for (int j = 0; j < arr.Length; j++)
      {
        EkUDFResultType tmp = arr[j];
        if (tmp == Element)
        {
          Result = true;
          break;
        }
      }
      return Result;
    }

    /// <summary>
    /// True when the field has no format (FmtNumber 0) or the function's result type appears in the
    /// format's ArgType list. A non-negative number with no UDFList gives false.
    /// </summary>
    protected internal bool CheckUdfFormat(ref int udfnumber, ref EkFieldFormat infmtvar)
    {
      bool Result = false;
      EkUDFResultType tpt = EkUDFResultType.udfrNil;
      if (udfnumber < 0)
      {
        EKBaseFunctionIDs[] arr = FEkRules.EkBaseFunctionsArr;
        for (int i = 0; i < arr.Length; i++)
        {
          EKBaseFunctionIDs tmp = arr[i];
          if (tmp.Id == udfnumber)
          {
            tpt = tmp.ResultType;
            break;
          }
        }
        if ((infmtvar.FmtNumber > 0) &&
            (!ResultTypeInFormatsArgType(ref FEkFormats.EkBaseFormatsArr[infmtvar.FmtNumber].ArgType, tpt)))
          Result = false;
        else
          Result = true;
      }
      if ((UDFList!=null) && (udfnumber > -1))
      {
        EkUDFResultType tpu = UDFList.Functions[udfnumber].ResultType;
        if ((infmtvar.FmtNumber > 0) &&
            (!ResultTypeInFormatsArgType(ref FEkFormats.EkBaseFormatsArr[infmtvar.FmtNumber].ArgType, tpu)))
          Result = false;
        else
          Result = true;
      }
      return Result;
    }

    /// <summary>
    /// Extracts function and ' or separated parameters, converts them to udfnumbers
    /// </summary>
    protected internal bool ProcessUDFName(string fname, ArrayList udfargs, out int udfnumber)
    {
      // Splits name(args) or a bare (args) into the function number and its arguments. The
      // arguments land in the caller's udfargs, because the same ArrayList object is handed to
      // SplitArgs. Returns false when the text is not a call or the name is unknown; throws on an
      // argument count outside the function's limits or unbalanced brackets.
      bool Result = false;
      string s0 = fname;
      int l = (s0 != null) ? s0.Length : 0;
      int i = 1;
      string s = "";
      int j = l;
      udfnumber = 0;
      int pos;
      // A bare bracketed list keeps the name empty, and the lookups then decide whether it is
      // accepted.
      if ((l > 2) && (s0[0] == '(') && (s0[l - 1] == ')'))
        pos = 1;
      else
      {
        while ((i < l) && (s0[i - 1] != '('))
          i++;
        if (!((s0[i - 1] == '(') && (i < l) && (s0[l - 1] == ')')))
          return Result;
        pos = i;
        // pos is the 1-based position of the first '('; the name before it is upper-cased and
        // trimmed.
        s = AldaTec.Copy(s0, 1, pos - 1).ToUpper().Trim();
      }
      if (GetUDFNumber(s, out udfnumber))
      {
        if (SplitArgs(AldaTec.Copy(s0, pos + 1, j - pos - 1), ref udfargs))
        {
          int c = udfargs.Count;
          if (c < GetArgMinCount(udfnumber))
            throw new Exception("Illegal function use: " + s0 +
                                " - number of arguments is less than minimum required");
          if (c > GetArgMaxCount(udfnumber))
            throw new Exception("Illegal function use: " + s0 +
                                " - number of arguments is more than maximum allowed");
        }
        else
          throw new Exception("Wrong number of brackets in function " + s0);
        Result = true;
      }
      return Result;
    }

    /// <summary>
    /// Converts floating point to string
    /// </summary>
    protected internal string FloatToStrF(double Value, EkFloatFormat Format, int Precision, int Digits)
    {
      // Applies the report's separators and currency settings to a culture copy before formatting.
      System.Globalization.NumberFormatInfo fmt =
        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone() as
          System.Globalization.NumberFormatInfo;
      AdjustFormatProvider(fmt, true);
      return FloatToStrF(Value, Format, Precision, Digits, fmt);
    }

    /// <summary>
    /// Builds a .NET custom format from Delphi-style parameters. ffExponent gives Precision
    /// significant digits and at least one exponent digit: Precision 4 and Digits 2 give
    /// "0.000E+00". Otherwise a value whose magnitude exponent reaches Precision goes to scientific
    /// form; else vi decimals are allowed, Precision minus integer digits minus one, capped by
    /// Digits except for ffGeneral, which uses optional # digits. ffNumber and ffCurrency add group
    /// separators.
    /// </summary>
    protected internal string FloatToStrF(double Value, EkFloatFormat Format, int Precision, int Digits,
      System.IFormatProvider Provider)
    {
      bool bDec = true;
      int vi = Digits;
      string FmtStr;
      if (Format == EkFloatFormat.ffExponent)
      {
        if (Digits <= 0)
          Digits = 1;
        FmtStr = "0." + AldaTec.StringOfChar('0', Precision - 1) + "E+" + AldaTec.StringOfChar('0', Digits);
      }
      else {
        double ApproxExp;
        // ApproxExp is the absolute base-10 exponent, so 0.001 and 1000 both give 3, and zero
        // gives 0.
        if (Value == 0)
          ApproxExp = 0;
        else
          ApproxExp = Math.Abs(Math.Log10(Math.Abs(Value)));
        if (ApproxExp >= Precision)
        {
          FmtStr = "0." + AldaTec.StringOfChar('#', Precision - 1) + "E-0";
        }
        else {
          bDec = false;
          // E.g. 1234.5 with Precision 15 and Digits 2: ApproxExp is about 3.09, vi = 15 - 3 - 1 =
          // 11, capped to 2, format "0.00", result "1234.50".
          vi = (int)(Precision - Math.Truncate(ApproxExp) - 1);
          if (Format == EkFloatFormat.ffGeneral)
          {
            FmtStr = AldaTec.StringOfChar('#', vi);
            Digits = vi;
          }
          else {
            if (Digits < vi)
              vi = Digits;
            FmtStr = AldaTec.StringOfChar('0', vi);
          }
          if ((Format == EkFloatFormat.ffNumber) || (Format == EkFloatFormat.ffCurrency))
            FmtStr = "#,0." + FmtStr;
          else
            FmtStr = "0." + FmtStr;
        }
      }
      string fs;
      // A negative currency value is formatted unsigned, because AddNegCurrencySymbol supplies the
      // sign pattern.
      if (!bDec && !(Value >= 0) && Format == EkFloatFormat.ffCurrency)
        fs = (-Value).ToString(FmtStr, Provider);
      else
        fs = Value.ToString(FmtStr, Provider);
      if (!bDec)
      {
        // When Precision leaves fewer decimals than Digits asks for, zeros are appended. E.g.
        // 1234.6 with Precision 4 and Digits 2: vi = 0, "0." prints "1235", then the decimal
        // separator and "00" give "1235.00".
        if (Digits > vi)
        {
          if (vi == 0)
            fs = fs + DecimalSeparator + AldaTec.StringOfChar('0', Digits - vi);
          else
            fs = fs + AldaTec.StringOfChar('0', Digits - vi);
        }
        // Currency wraps the number with the provider's symbol and pattern; the scientific branch
        // gets no symbol.
        if (Format == EkFloatFormat.ffCurrency)
        {
          if (Value >= 0)
            fs = AddCurrencySymbol(fs, Provider);
          else
            fs = AddNegCurrencySymbol(fs, Provider);
        }
      }
      return fs;
    }

    /// <summary>
    /// Applies separators only; the format goes through AdjustCommaInFormat before .NET formats the
    /// value.
    /// </summary>
    protected internal string FormatFloat(string Format, double Value)
    {
      System.Globalization.NumberFormatInfo fmt =
        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone() as
          System.Globalization.NumberFormatInfo;
      AdjustFormatProvider(fmt, false);
      return FormatFloat(Format, Value, fmt);
    }

    protected internal string FormatFloat(string Format, double Value, System.IFormatProvider Provider)
    {
      return Value.ToString(AdjustCommaInFormat(Format), Provider);
    }
    #endregion

    #region Report executeion routines
    /// <summary>
    /// Moves the template pointer by delta; a negative delta moves it back.
    /// </summary>
    protected internal void IncPnt(int delta)
    {
      FPnt = FPnt + delta;
    }
    #endregion

    #region Implementing abstract routines of base class

    /// <summary>
    /// Opens the file with the program registered for its filename extension
    /// </summary>
    /// <param name="FileName">name of file to open</param>
    /// <param name="ShowCmd">window style of the started program</param>
    /// <remarks>
    /// This virtual function is used internally and can be overwritten in the derived classes.
    /// </remarks>
    public virtual int ShellOpenFile(string FileName, ProcessWindowStyle ShowCmd)
    {
      // Starts FileName through the shell with the open verb. Returns the new process id, 0 when
      // Start reports that no new process was started, or the native error code when the shell
      // fails. Disposing the Process object does not stop the started program.
      Process Handle = new Process();
      Handle.StartInfo.FileName = FileName;
      ProcessStartInfo Info = Handle.StartInfo;
      Info.UseShellExecute = true;
      Info.WindowStyle = ShowCmd;
      Info.Verb = "open";
      int Result;
      try
      {
        Result = Handle.Start() ? Handle.Id : 0;
      }
      catch (Win32Exception E)
      {
        Result = E.NativeErrorCode;
      }
      Handle.Dispose(); //Free;
      return Result;
    }

    /// <summary>
    /// Path.GetTempFileName creates an empty, uniquely named file and returns its path; derived
    /// classes may supply another name.
    /// </summary>
    public virtual string CreateTmpFileName()
    {
      return System.IO.Path.GetTempFileName();
    }

    /// <summary>
    /// File.Delete does not throw when the file is already gone.
    /// </summary>
    public void DeleteFile(string FileName)
    {
      System.IO.File.Delete(FileName);
    }
    #endregion

    //#############################   Report visible procedures  #########################

    #region Reading/writing template data functions
    /// <summary>
    /// Clears template data buffer, pointers
    /// </summary>
    public void FreeTemplate()
    {
      // Acts only on a loaded template; errors from freeing the buffer are ignored, and the
      // pointer and length go back to 1 and -1.
      if (!FTmLoaded)
        return;
      try
      {
        FreePFile();
      }
      catch
      {
      }
      FTmLoaded = false;
      FPnt = 1;
      Flent = -1;
    }

    /// <summary>
    /// Sets template data buffer and clears file name property.
    /// </summary>
    /// <param name="Buffer">buffer to store template</param>
    /// <param name="Size">buffer length</param>
    public void SetTemplateBuffer(byte[] Buffer, int Size)
    {
      // Keeps a copy, so later changes to the caller's array do not reach the template, and Size
      // is taken as its length. FInFile is cleared directly rather than through SetInFile so
      // FTmLoaded stays true; setting InFile afterwards clears it.
      Buffer = (byte[])Buffer.Clone();
      if (FExecute)
        throw new Exception("Can't set template while executing the report");
      FPFile = Buffer;
      Flent = Size;
      FTmLoaded = true;
      FInFile = "";
    }
    #endregion
    #region Variables operation routines

    /// <summary>
    /// Returns reference to User Defined Variable
    /// </summary>
    /// <param name="VarName">variable name</param>
    public EkReportVariable VarByName(string VarName)
    {
      // The as cast gives null for an entry that is not an EkReportVariable.
      return FVarList[VarName] as EkReportVariable;
    }

    /// <summary>
    /// Clears the variable list
    /// </summary>
    public void ClearVars()
    {
      FVarList.Clear();
    }

    public void CreateVar(string Name, string Value)
    {
      // Names are trimmed before the duplicate check and storage, so " x" and "x" clash.
      string Name1 = Name.Trim();
      if (FVarList.ContainsKey(Name1))
        throw new Exception("Can't add report variable " + Name + " - variable already exists");
      FVarList.Add(Name1, new EkReportVariable(this, Name1, Value, EkDataType.ekdtString));
    }

    public void CreateVar(string Name, double Value)
    {
      string Name1 = Name.Trim();
      if (FVarList.ContainsKey(Name1))
        throw new Exception("Can't add report variable " + Name + " - variable already exists");
      // Numbers are stored as text with '.' as decimal separator whatever DecimalSeparator is:
      // with "," the text "1234,5" becomes "1234.5". Only the first occurrence is changed.
      string st = Convert.ToString(Value, NumberFormat());
      if (string.Compare(DecimalSeparator, ".") != 0)
      {
        int pos = AldaTec.Pos(DecimalSeparator, st);
        if (pos > 0)
        {
          char[] apst = st.ToCharArray();
          apst[pos - 1] = '.';
          st = new string(apst);
        }
      }
      FVarList.Add(Name1, new EkReportVariable(this, Name1, st, EkDataType.ekdtNumber));
    }

    public void CreateVar(string Name, DateTime Value, bool IgnoreTime)
    {
      string Name1 = Name.Trim();
      if (FVarList.ContainsKey(Name1))
        throw new Exception("Can't add report variable " + Name + " - variable already exists");
      // IgnoreTime chooses the date-only text form.
      if (IgnoreTime)
        FVarList.Add(Name1, new EkReportVariable(this, Name1, AldaTec.DateToVarStr(Value), EkDataType.ekdtDateTime));
      else
        FVarList.Add(Name1, new EkReportVariable(this, Name1, AldaTec.DateTimeToVarStr(Value), EkDataType.ekdtDateTime));
    }

    public void CreateVar(string Name, bool Value)
    {
      string Name1 = Name.Trim();
      if (FVarList.ContainsKey(Name1))
        throw new Exception("Can't add report variable " + Name + " - variable already exists");
      if (Value)
        FVarList.Add(Name1, new EkReportVariable(this, Name1, FTrueValue, EkDataType.ekdtBoolean));
      else
        FVarList.Add(Name1, new EkReportVariable(this, Name1, FFalseValue, EkDataType.ekdtBoolean));
    }

    public void FreeVar(string Name)
    {
      // Name is used untrimmed here, unlike in CreateVar, so the stored trimmed name must be
      // given.
      EkReportVariable v = FVarList[Name] as EkReportVariable;
      if (v == null)
        throw new Exception("Can't delete variable " + Name + " - variable doesn't exists");
      FVarList.Remove(Name);
    }
    #endregion

    //#############################   Runtime info utility  #########################
    /// <summary>
    /// Starts runtime info recording to file
    /// </summary>
    /// <param name="FileName">report information file name</param>
    public void StartRTInfo(string FileName)
    {
      // StreamWriter creates or overwrites FileName; PrintRTI lines go there until StopRTInfo.
      FRTIFile = new StreamWriter(FileName);
      FRTInfo = true;
    }

    /// <summary>
    /// Stops runtime info recording to file
    /// </summary>
    public void StopRTInfo()
    {
      FRTInfo = false;
      if (FRTIFile != null)
        FRTIFile.Close();
      FRTIFile = null;
    }

    public void PrintRTI(string s)
    {
      // Does nothing unless recording is on.
      if (!FRTInfo)
        return;
      FRTIFile.WriteLine(s);
    }
  }

 

}
