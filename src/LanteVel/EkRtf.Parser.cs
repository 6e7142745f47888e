/*
 * Compiles field tags from an RTF report template into a stream of saved items, and runs the
 * functions those items refer to. fldnum turns a tag into a numeric code: fixed negative codes for
 * scan and if keywords, and otherwise the code from GetNextExprField, forced to -13 when a
 * function name was found. The Process* builders wrap names, variables and constants in
 * EkRowContent records. ProcessUDFArgs walks function arguments recursively and saves each
 * argument before the call that uses it. The If/ElsIf/Else/EndIf handlers open and close nested
 * scopes on Scs. ExecUDF later resolves string arguments to report variables and dispatches the
 * call.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using AldaTec;
using BraviTo;
using BeldeDex;

namespace LanteVel
{
	public partial class EkRtf : EkBaseRTFReport
	{
		/// <summary>
		/// A udfnumber of zero or more indexes UDFList.Functions, and negative numbers select
		/// built-in functions. String arguments are replaced in place with the matching VarList
		/// entry, so the caller's Args array holds the resolved values. A name missing from VarList
		/// throws with ishexpr in the message.
		/// </summary>
		protected internal void ExecUDF(int udfnumber, Object[] Args, int ArgCount, ref Object UDFResult, ref string ishexpr)
		{
			// A null Args gives -1 here, so the resolving loops below do not run.
			int lastarg = (Args != null ? Args.Length : 0) - 1;

			if (udfnumber > -1)
			{
				for (int i = 0; i <= lastarg; i++)
				{
					if ((Args[i] as string) != null)
					{
						string stmp = Args[i] as string;
						if (VarList.ContainsKey(stmp))
						{
							Args[i] = VarList[stmp];
						}
						else
						{
							throw new Exception("Illegal function use: " + ishexpr + " - report variable " + stmp + " not found");
						}
					}
				}

				// With no OnCalculate handler the call does nothing and UDFResult keeps the value
				// passed in.
				if (UDFList.Functions[udfnumber].get_OnCalculate() != null)
				{
					EkUDFEventArgs e = new EkUDFEventArgs();

					e.Args = Args;
					e.ArgCount = ArgCount;
					// The handler receives the current result and may replace it; the value is
					// copied back into UDFResult after the call.
					e.UDFResult = UDFResult;

					UDFList.Functions[udfnumber].get_OnCalculate()(this, e);
					UDFResult = e.UDFResult;
				}
			}
			else
			{
				switch (udfnumber)
				{
					// For -22, the bracketed argument must already be a report variable or the
					// name of one. A name is then looked up in VarList, and any other type throws.
					case -22:
						if (Args[0] is EkReportVariable || Args[0] is string)
						{

						}
						else
						{
							throw new Exception("Illegal brackets use in expression: " + ishexpr + " - result type udfrTEkReportVariable expected inside the brackets");
						}

						if (Args[0] is string)
						{
							string stmp = Args[0] as string;
							if (VarList.ContainsKey(stmp))
							{
								Args[0] = VarList[stmp];
							}
							else
							{
								throw new Exception("Illegal expression: " + ishexpr + " - report variable " + stmp + " not found");
							}
						}

						break;
					// These codes take their arguments exactly as given, with no variable lookup.
					case -38:
					case -37:
					case -36:
					case -35:
					case -34:
					case -33:
					case -4:
						break;
					// For these codes only the first argument is resolved; any later string
					// arguments are passed on unchanged.
					case -3:
					case -2:
					case -1:
						if ((Args[0] as string) != null)
						{
							string stmp = Args[0] as string;
							if (VarList.ContainsKey(stmp))
							{
								Args[0] = VarList[stmp];
							}
							else
							{
								throw new Exception("Illegal function use: " + ishexpr + " - report variable " + stmp + " not found");
							}
						}
						break;
					// Any other built-in code resolves every string argument, just as user
					// functions do.
					default:
						for (int i = 0; i <= lastarg; i++)
						{
							if ((Args[i] as string) != null)
							{
								string stmp = Args[i] as string;
								if (VarList.ContainsKey(stmp))
								{
									Args[i] = VarList[stmp];
								}
								else
								{
									throw new Exception("Illegal function use: " + ishexpr + " - report variable " + stmp + " not found");
								}
							}
						}
						break;
				}
				// InitFunctions runs before DoFunctions and receives the already-resolved
				// arguments.
				InitFunctions(udfnumber, Args, ArgCount, ref ishexpr);
				DoFunctions(udfnumber, Args, UDFResult, ref ishexpr);
			}
		}

		/// <summary>
		/// Keyword checks compare prefixes of the upper-cased tag, so case is ignored and any tag
		/// that begins with, say, ENDIF counts as endif. For example, "scan(x)" becomes "SCAN(X)",
		/// which has a closing parenthesis after the prefix, so the result is -3. fformat and tst
		/// change only when no keyword matches.
		/// </summary>
		protected internal int fldnum(ref string tst, ref EkFieldFormat fformat)
		{
			string fn = tst.ToUpper();

			// SCAN( needs a closing parenthesis somewhere after the prefix. Otherwise the tag
			// falls through to the checks below and to expression parsing.
			if (AldaTec.AldaTec.Copy(fn, 1, 5) == "SCAN(" & AldaTec.AldaTec.Pos(")", fn) > 5)
			{
				return -3;
			}
			if (AldaTec.AldaTec.Copy(fn, 1, 9) == "SCANENTRY")
			{
				return -11;
			}
			if (AldaTec.AldaTec.Copy(fn, 1, 10) == "SCANFOOTER")
			{
				return -12;
			}
			if (AldaTec.AldaTec.Copy(fn, 1, 7) == "ENDSCAN")
			{
				return -4;
			}
			if (AldaTec.AldaTec.Copy(fn, 1, 3) == "IF(" & AldaTec.AldaTec.Pos(")", fn) > 4)
			{
				return -23;
			}
			if (AldaTec.AldaTec.Copy(fn, 1, 5) == "ENDIF")
			{
				return -24;
			}
			if (AldaTec.AldaTec.Copy(fn, 1, 4) == "ELSE")
			{
				return -25;
			}
			if (AldaTec.AldaTec.Copy(fn, 1, 6) == "ELSIF(" & AldaTec.AldaTec.Pos(")", fn) > 7)
			{
				return -27;
			}
			// The format part is read from tst before trimming and expression parsing, so the
			// parser sees only the remaining text.
			fformat = CheckFormat(ref tst);
			tst = tst.Trim();
			string expr = "";
			string udfname = "";
			int fnum = GetNextExprField(ref tst, ref expr, ref udfname, eoDotAsColon);
			// A non-empty function name marks the tag as a nested expression (-13), except when
			// the parser returned -5.
			if ((udfname != null ? udfname.Length : 0) > 0 && fnum != -5)
			{
				fnum = -13;
			}
			// For every other code, tst is replaced by the parsed expression text, and callers
			// read it back through the ref parameter.
			if (fnum != -5 && fnum != -13)
			{
				tst = expr;
			}

			return fnum;
		}

		/// <summary>
		/// Codes -9 and -2 split alias from field at ':', and other codes split at '.'. The alias
		/// is upper-cased, but when the delimiter is the second character the single-letter alias
		/// keeps its case. For example, "ORD:Total" with id -2 gives alias "ORD" and field "Total",
		/// while "a.Name" gives alias "a" and field "Name".
		/// </summary>
		protected internal EkRowContent ProcessField(int id, ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
		{

			EkRowContent result;
			result.fmt = infmtvar;
			string sdelim = (id == -9 || id == -2) ? ":" : ".";
			int tint = AldaTec.AldaTec.Pos(sdelim, infldname);
			if (tint == 2)
			{
				result.Dalias = infldname[0].ToString();
			}
			else
			{
				result.Dalias = AldaTec.AldaTec.Copy(infldname, 1, tint - 1).ToUpper();
			}
			// The test string is stored with two backslashes on each side.
			result.stestf = "\\\\" + intestf + "\\\\";
			result.Field = AldaTec.AldaTec.Copy(infldname, tint + 1, infldname.Length - tint);
			// -1 means no function is attached; only ProcessUDFExprBegin stores a function number
			// here.
			result.NField = -1;
			result.sout = infldoutstr;
			result.ftype = EkRcTypes.rcsimple;
			result.DefinedType = EkRcTypes.rcsimple;
			result.Defined = false;

			return result;
		}
		/// <summary>
		/// The variable name is kept whole, with no alias split.
		/// </summary>
		protected internal EkRowContent ProcessVar(ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
		{

			EkRowContent result;
			result.fmt = infmtvar;
			result.Dalias = "";
			result.stestf = "\\\\" + intestf + "\\\\";
			result.Field = infldname;
			result.NField = -1;
			result.sout = infldoutstr;
			result.ftype = EkRcTypes.rcsimple;
			result.DefinedType = EkRcTypes.rcsimple;
			result.Defined = false;

			return result;
		}
		protected internal EkRowContent ProcessConst(int n, ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
		{

			EkRowContent result;
			result.fmt = infmtvar;
			result.Dalias = "";
			result.stestf = "\\\\" + intestf + "\\\\";
			// Code 3 drops the first and last characters, so a five-character text 'abc' is stored
			// as abc. Other constant codes keep the text as written.
			if (n == 3)
			{
				result.Field = AldaTec.AldaTec.Copy(infldname, 2, infldname.Length - 2);
			}
			else
			{
				result.Field = infldname;
			}
			result.NField = -1;

			result.sout = infldoutstr;
			result.ftype = EkRcTypes.rcsimple;
			result.DefinedType = EkRcTypes.rcsimple;
			result.Defined = false;
			return result;
		}

		/// <summary>
		/// Unlike the simple field records, this one is typed rcdata, is marked Defined, and
		/// carries the function number in NField, with no test string.
		/// </summary>
		protected internal EkRowContent ProcessUDFExprBegin(int udfnumber, ref string infldname, ref string infldoutstr, ref EkFieldFormat infmtvar)
		{

			EkRowContent result;

			result.fmt = infmtvar;
			result.Dalias = "";
			result.stestf = "";
			result.Field = infldname;
			result.NField = udfnumber;

			result.sout = infldoutstr;
			result.ftype = EkRcTypes.rcdata;
			result.DefinedType = EkRcTypes.rcdata;
			result.Defined = true;
			return result;
		}

		/// <summary>
		/// Each argument string is classified by fldnum and saved as a field, variable or constant
		/// item, or compiled recursively when it is itself a function. Once all arguments are
		/// saved, one execute item for this function is saved with its argument count and its
		/// parent's iif number, argument index and function number. Arguments therefore always come
		/// before the call that consumes them.
		/// </summary>
		protected internal void ProcessUDFArgs(int udfnumber, ArrayList udfargs, int iifnumber, int MainArgNumber, int MainUdfNumber)
		{
			PrintRTI("In ProcessUDFArgs udfnumber=" + udfnumber.ToString());
			string EmptyStr = "";
			int arg1;
			int arg2;
			arg1 = 0;
			arg2 = 0;
			// An IIF call draws a new number here and passes it to nested calls as their
			// iifnumber, so their items can be tied to this IIF.
			if (udfnumber == usUDFIIF)
			{
				arg1 = GetNextIifNumber();
			}
			// One format record is shared by all arguments. Any argument that carries a format
			// function throws, because formats are not allowed inside another expression.
			EkFieldFormat fformat = new EkFieldFormat(0, 0, 0, 0, 0);
			int iArg = 0;
			while (iArg <= udfargs.Count - 1)
			{
				string fldname = (string)udfargs[iArg];
				int st = fldnum(ref fldname, ref fformat);
				if (fformat.FmtNumber > 0)
				{
					throw new Exception("Illegal function use: expression " + fldname + " has format function " + FEkFormats.EkBaseFormatsArr[fformat.FmtNumber].Name + ", which is not allowed within another expression");
				}
				switch (st)
				{
					// A -13 nested expression is converted first and then compiled like a plain
					// function call (code 1).
					case -13:
						{
							ArrayList exprargs = new ArrayList();
							fldname = ConvertExpression(ref fldname, eoDotAsColon);
							if (!ProcessUDFName(fldname, exprargs, out arg2)) {
								throw new Exception("Function not found: " + fldname);
							}
							ProcessUDFArgs(arg2, exprargs, arg1, iArg, udfnumber);
						}
						break;
					case -2:
					case -1:
						EmptyStr = "";
						CmSaveField(st, ProcessField(st, ref fldname, ref EmptyStr, ref EmptyStr, ref fformat));
						break;
					case 0:
						EmptyStr = "";
						CmSaveField(0, ProcessVar(ref fldname, ref EmptyStr, ref EmptyStr, ref fformat));
						break;
					case 1:
						ArrayList args = new ArrayList();
						if (!ProcessUDFName(fldname, args, out arg2)) {
							throw new Exception("Function not found: " + fldname);
						}
						ProcessUDFArgs(arg2, args, arg1, iArg, udfnumber);
						break;
					case 2:
					case 3:
					case 4:
					case 5:
						EmptyStr = "";
						CmSaveField(st, ProcessConst(st, ref fldname, ref EmptyStr, ref EmptyStr, ref fformat));
						break;
					// Keyword codes, -5 and any other unlisted code cannot be arguments. An empty
					// name is reported as "empty string" so the message stays readable.
					default:
						if ((fldname != null ? fldname.Length : 0) == 0)
						{
							fldname = "empty string";
						}
						throw new Exception("Cannot use " + fldname + " as argument for another expression");
				}
				// After each of the first three IIF arguments a test, true or false marker is
				// saved; any further arguments get no marker.
				if (udfnumber == usUDFIIF)
				{
					switch (iArg)
					{
						case 0:
							CmSaveExecuteUDFItem(usUDFIIFTest, 1, arg1, iArg, usUDFIIF);
							break;
						case 1:
							CmSaveExecuteUDFItem(usUDFIIFTrue, 1, arg1, iArg, usUDFIIF);
							break;
						case 2:
							CmSaveExecuteUDFItem(usUDFIIFFalse, 1, arg1, iArg, usUDFIIF);
							break;
					}
				}
				iArg++;
			}
			CmSaveExecuteUDFItem(udfnumber, udfargs.Count, iifnumber, MainArgNumber, MainUdfNumber);
			PrintRTI("In ProcessUDFArgs");
		}

		/// <summary>
		/// Ends the current if or elsif branch, then opens an else scope and, inside it, an elsif
		/// scope compiled from the new condition. ScElsIfCount counts these extra else scopes so
		/// that endif can close them all.
		/// </summary>
		protected internal void ProcessElsIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
		{
			bool skip = false;
			bool requireinputvalue = true;
			bool isdata = false;
			bool atbegin = true;
			bool topexception = true;

			ArrayList args = new ArrayList();
			ArrayList udfargs = new ArrayList();
			string tst = fldname;
			SplitArgs(tst, ref args);
			if (args.Count > 1)
			{
				throw new Exception("Illegal using of \"elsif\" command: " + fldname);
			}

			string s = args[0] as string;
			int len = (s != null ? s.Length : 0);
			// The single argument must end with ')'; an empty argument would fail at this index.
			if (s[len - 1] != ')')
			{
				throw new Exception("Illegal using of \"elsif\" keyword: " + s);
			}
			if (Scs.ScLevel > 0)
			{
				if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, EkRules.eklngElsIf])
				{
					throw new Exception("Error: \"elseif\" is not expected: " + fldname);
				}
				MPar = "";
				string EmptyStr = "";
				// The closing item for the previous branch is saved with empty output text and an
				// empty MPar.
				CmSaveEndIfItem(ref EmptyStr, ref MPar, Scs.CurrentScanNum);
				Scs.ExitScan();
			}
			else
			{
				throw new Exception("Error: \"elseif\" must be after \"if\": " + fldname);
			}
			MCMpos = CmPos;
			EkReportDataItem di = null;
			string defname = "";
			bool firstdata = false;
			bool beforeendif = false;
			CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, atbegin);
			Scs.EnterScan(MCMpos, Pnt, di, firstdata, beforeendif, topexception, defname, EkRtfScanTypes.ScElse);
			string fld = (args[0] as string).Trim();
			udfargs.Clear();
			int udf;
			ProcessUDFName(fld, udfargs, out udf);
			string EmptyStr1 = "";
			EkFieldFormat fformat = new EkFieldFormat(0, 0, 0, 0, 0);
			// The condition is saved as expression-begin, argument items and expression-end, in
			// the same order ProcessIfDefinition uses.
			CmSaveExprBeginItem(ProcessUDFExprBegin(udf, ref fld, ref EmptyStr1, ref fformat), skip, requireinputvalue, Scs.CurrentScanNum);
			ProcessUDFArgs(udf, udfargs, 0, 0, 0);
			CmSaveExprEndItem();
			MCMpos = CmPos;
			MPar = KillPar();
			di = null;
			CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, isdata);
			Scs.EnterScan(MCMpos, Pnt, di, firstdata, beforeendif, topexception, fld, EkRtfScanTypes.ScElsIf);
			Scs.ScElsIfCount = Scs.ScElsIfCount + 1;
			// Only the first conditional keyword sets the boundary; later ones leave it unchanged.
			if (LastBoundaryPnt == -1)
			{
				LastBoundaryPnt = KwdPnt;
			}

		}

		/// <summary>
		/// Closes the preceding branch using the pending paragraph text from KillPar, then opens an
		/// else scope that has no condition and empty text.
		/// </summary>
		protected internal void ProcessElseDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
		{
			bool atbegin = true;
			bool topexception = true;
			ArrayList args = new ArrayList();
			ArrayList udfargs = new ArrayList();
			string defname = "";
			string tst = fldname;
			SplitArgs(tst, ref args);
			if (args.Count > 1)
			{
				throw new Exception("Illegal using of \"Else\" command: " + fldname);
			}
			if (Scs.ScLevel > 0)
			{
				if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, EkRules.eklngElse])
				{
					throw new Exception("Error: \"else\" is not expected: " + fldname);
				}
				MPar = KillPar();
				CmSaveEndIfItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
				Scs.ExitScan();
			}
			else
			{
				throw new Exception("Error: \"else\" must be after \"if\": " + fldname);
			}
			MCMpos = CmPos;
			EkReportDataItem di = null;
			string s1 = "";
			bool firstdata = false;
			bool beforeendif = false;
			MPar = "";
			CmSaveIfItem(ref s1, ref MPar, Scs.ScCount + 1, atbegin);
			Scs.EnterScan(MCMpos, Pnt, di, firstdata, beforeendif, topexception, defname, EkRtfScanTypes.ScElse);
		}

		/// <summary>
		/// Compiles the condition before saving the if item, so the expression items come first in
		/// the stream. The new scope number is one past the current scope count.
		/// </summary>
		protected internal void ProcessIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
		{
			bool skip = false;
			bool requireinputvalue = true;
			bool isdata = false;
			bool topexception = true;
			ArrayList args = new ArrayList();
			ArrayList udfargs = new ArrayList();
			string tst = fldname;
			SplitArgs(tst, ref args);
			if (args.Count > 1)
			{
				throw new Exception("Illegal using of \"if\" command: " + fldname);
			}
			bool requireinputvalue0 = false;
			bool watchout = false;

			string s = args[0] as string;
			int len = (s != null ? s.Length : 0);
			if (s[len - 1] != ')')
			{
				throw new Exception("Illegal using of \"if\" keyword: " + s);
			}
			string fld = (args[0] as string).Trim();
			udfargs.Clear();
			int udf;
			ProcessUDFName(fld, udfargs, out udf);
			string fldname2 = "";
			EkFieldFormat fformat = new EkFieldFormat(0, 0, 0, 0, 0);
			CmSaveExprBeginItem(ProcessUDFExprBegin(udf, ref fld, ref fldname2, ref fformat), skip, requireinputvalue, Scs.CurrentScanNum);
			ProcessUDFArgs(udf, udfargs, 0, 0, 0);
			CmSaveExprEndItem();
			MCMpos = CmPos;
			MPar = KillPar();
			EkReportDataItem di = null;
			CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, isdata);
			Scs.EnterScan(MCMpos, Pnt, di, requireinputvalue0, watchout, topexception, fld, EkRtfScanTypes.ScIf);
			if (LastBoundaryPnt == -1)
			{
				LastBoundaryPnt = KwdPnt;
			}

		}

		/// <summary>
		/// Each pending elsif closes one extra scope with empty text, and then the outermost branch
		/// is closed with fldoutstr and KillPar. For example, if/elsif/elsif/endif leaves three
		/// scopes open with ScElsIfCount at 2: the loop exits two scopes and the final exit closes
		/// the last.
		/// </summary>
		protected internal void ProcessEndIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
		{
			string EmptyStr = "";
			ArrayList args = new ArrayList();
			ArrayList udfargs = new ArrayList();

			string tst = fldname;
			SplitArgs(tst, ref args);
			if (args.Count > 1)
			{
				throw new Exception("Illegal using of \"endif\" command: " + fldname);
			}
			if (Scs.ScLevel > 0)
			{
				if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, EkRules.eklngEndIf])
				{
					throw new Exception("Error: \"endif\" is not expected: " + fldname);
				}
				while (Scs.ScElsIfCount > 0)
				{
					CmSaveEndIfItem(ref EmptyStr, ref EmptyStr, Scs.CurrentScanNum);
					Scs.ExitScan();
					Scs.ScElsIfCount = Scs.ScElsIfCount - 1;
				}
				MPar = KillPar();
				CmSaveEndIfItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
				Scs.ExitScan();
			}
			else
			{
				throw new Exception("Error: \"endif\" must be after \"if\": " + fldname);
			}
		}

		protected internal void ProcessUDF(ref string infldname, ref string inishexpr, ref string infldoutstr, ref EkFieldFormat infmtvar)
		{
			PrintRTI("In ProcessUDF infldname=[" + infldname + "] source expression=[" + inishexpr + "]");
			bool istest = true;
			bool inputdata = false;

			ArrayList udfargs = new ArrayList();
			int fn;
			// An unknown function does not throw. Depending on eoClearMissedFields, the tag is
			// saved either as raw text or as a bloc item.
			if (!ProcessUDFName(infldname, udfargs, out fn)) {
				if (eoClearMissedFields)
				{
					CmSaveRawItem(ref infldoutstr);
				}
				else
				{
					CmSaveBlocItem();
				}
				PrintRTI("EXIT return ProcessUDF");
				return;
			}
			// The format function must fit the function's result; on failure the message names the
			// format and the expression.
			if (!CheckUdfFormat(ref fn, ref infmtvar))
			{
				throw new Exception("Format function " + FEkFormats.EkBaseFormatsArr[infmtvar.FmtNumber].Name + " doesn't conform to it's expression: " + infldname);
			}
			CmSaveExprBeginItem(ProcessUDFExprBegin(fn, ref inishexpr, ref infldoutstr, ref infmtvar), istest, inputdata, Scs.CurrentScanNum);
			ProcessUDFArgs(fn, udfargs, 0, 0, 0);
			CmSaveExprEndItem();
			PrintRTI("EXIT ProcessUDF");
		}

		/// <summary>
		/// The converted text names the function, while the unconverted ex is stored as the source
		/// expression on the begin item.
		/// </summary>
		protected internal void ProcessExpression(ref string ex, ref string infldoutstr, ref EkFieldFormat infmtvar)
		{
			string tdatafldname = ConvertExpression(ref ex, eoDotAsColon);
			ProcessUDF(ref tdatafldname, ref ex, ref infldoutstr, ref infmtvar);
		}
	}
}
