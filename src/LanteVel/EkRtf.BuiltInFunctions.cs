/*
 * Evaluates one built-in function or operator of the report expression language, chosen by
 * udfnumber, on operands that are each a report variable or a data field. Most cases take the same
 * path: check each operand's kind, get its type (DataType for a variable, FieldType2VarType for a
 * field), and reject unknown or mismatched types with an exception that quotes the expression.
 * They then copy each operand into a temporary local variable through UDFArg2Var and write the
 * result into UDFResult through the As setter that fits the result type. The aggregate cases
 * update the running variable in Args[1] in place, SET and := write into a named variable, and the
 * dataset cases test or move a cursor in ReportData. For the binary operators the operands arrive
 * right side first: Args[1] is the left operand and Args[0] the right, as the L1-op-L0 results and
 * the ":=" messages show.
 */
using System;
using System.Windows.Forms;
using AldaTec;
using BraviTo;
using EkRtfLanguage;

namespace LanteVel
{
  public partial class EkRtf : AldaTec.EkBaseRTFReport
  {
    /// <summary>
    /// Runs the case for udfnumber against Args and leaves any value in UDFResult, which is typed
    /// object but is always cast to EkReportVariable when written. ishexpr is only read, for the
    /// trace and for exception text, even though it is passed by ref. A code that matches no case
    /// reaches the default branch and does nothing, so UDFResult keeps whatever it held before the
    /// call.
    /// </summary>
    protected internal  void DoFunctions(int udfnumber,object[] Args,
    object UDFResult, ref string ishexpr)
    {
      // The argument count is printed as "null" when Args is null, so the entry trace itself
      // cannot fail on a missing argument array.
      PrintRTI("In DoFinctions Expression=["+ ishexpr +"]  udfnumber="
      + udfnumber + " Args count=" + ((Args!=null) ? Args.Length.ToString()
      : "null"));
      // opdType holds the type of Args[0] and il the type of Args[1], or of the third or chosen
      // argument in the MID, STR, ROUND and IIF cases; comparing the two drives most of the type
      // errors below.
      BraviTo.EkDataType opdType, il;
      // L0 and L1 are fresh temporaries made inside each case; L0 generally receives Args[0] and
      // L1 receives Args[1]. Each is marked Local, and SET and := refuse Local variables as
      // targets, so a temporary can never be assigned to by an expression.
      AldaTec.EkReportVariable L0, L1;
      bool bl, oo;
      string st, MyString;
      // Scratch integers reused with different meanings per case: lengths, start positions, digit
      // counts, indexes into ReportData, the chosen IIF branch, and the sign used by ROUND.
      int MyLen, MyInt, IntLength, IntSign;
      // Each case label is an ER.UFUNCT member cast to int, so udfnumber must carry the numeric
      // value of one of those members for anything to happen.
      switch (udfnumber)
      {
        case (int)ER.UFUNCT.udfSUM:
          if (Args[0] is AldaTec.EkReportVariable)
          {
            (Args[1] as AldaTec.EkReportVariable).AsFloat
              += (Args[0] as AldaTec.EkReportVariable).AsFloat;
          }
          else
          {
            // A field whose source is at end of data is skipped, so evaluating past the last
            // record does not add a stale or missing value to the total.
            if (!(Args[0] as AldaTec.EkDataField).Source.Eof())
              (Args[1] as AldaTec.EkReportVariable).AsFloat
              += System.Convert.ToDouble((Args[0] as
              AldaTec.EkDataField).Value);
          }
          break;
        case (int)ER.UFUNCT.udfCOUNT:
          if (Args[0] is AldaTec.EkReportVariable)
          {
            // COUNT adds one to Args[1] only for a non-zero value; values 3, 0 and 5 give a count
            // of 2. A field at end of data is not counted.
            if ((Args[0] as AldaTec.EkReportVariable).AsFloat != 0)
              (Args[1] as AldaTec.EkReportVariable).AsFloat++;
          }
          else
          {
            // Both guards are needed: the Eof test stops the field from being read after the last
            // record, and the zero test leaves zero values out of the count.
            if (!(Args[0] as AldaTec.EkDataField).Source.Eof())
              if (System.Convert.ToDouble((Args[0] as
              AldaTec.EkDataField).Value) != 0)
                (Args[1] as AldaTec.EkReportVariable).AsFloat++;
          }
          break;
        case (int)ER.UFUNCT.udfNOTEMPTY:
          if (Args[0] is AldaTec.EkReportVariable)
          {
            // NOTEMPTY counts values that still have text after trimming; "  " adds nothing while
            // " a " adds one. A field is turned into text with Convert.ToString before the same
            // trim and compare.
            if (string.Compare((Args[0] as
            AldaTec.EkReportVariable).AsString.Trim(),"")> 0)
              (Args[1] as AldaTec.EkReportVariable).AsFloat++;
          }
          else
            if (!(Args[0] as AldaTec.EkDataField).Source.Eof())
            if (string.Compare(System.Convert.ToString((Args[0] as
            AldaTec.EkDataField).Value).Trim(),"")> 0)
              (Args[1] as AldaTec.EkReportVariable).AsFloat++;
          break;
        // VAR needs no work in this method, so UDFResult is left as it was.
        case (int)ER.UFUNCT.udfVAR:
          break;
        //Logical and
        case (int)ER.UFUNCT.udfLOGAND:
          // Every binary operator below checks in the same order: each operand must be a field or
          // a variable, then neither type may be unknown, then the types must fit the operator. An
          // unknown type is therefore reported as unknown rather than as a mismatch.
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"&&\", "+
            "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField
          || Args[1] is AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"&&\", "+
            "expression " + ishexpr);
          // A variable reports its own DataType; a field's type is derived from its column through
          // FieldType2VarType. The same two-way lookup recurs in every typed case.
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown|| il ==
          BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. "+
            "Operation \"&&\", expression " + ishexpr);
          // Logical AND accepts only two booleans; a boolean and a number, or two numbers, raise
          // the mismatch exception.
          if(!(il == opdType && opdType ==
          BraviTo.EkDataType.ekdtBoolean))
            throw new Exception(
            "Operator/operand type mismatch. "+
            "Operation \"&&\", expression " + ishexpr);
          // The temporaries take converted copies of the operands, so the operator works on plain
          // typed values whether each side came from a field or a variable.
          L0 =
            new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 =
            new AldaTec.EkReportVariable(this);
          L1.Local = true;
          bl = false;
          // Both operands are converted before they are combined, so there is no short-circuit: a
          // field operand is read even when the other side already decides the result.
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // L1 is the left operand (Args[1]) and L0 the right (Args[0]); for AND and OR the order
          // does not change the result.
          bl = L1.AsBoolean && L0.AsBoolean;
          (UDFResult as
          AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Logical or
        case (int)ER.UFUNCT.udfLOGOR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"||\", "+
            "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField
          || Args[1] is AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"||\", "+
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown ||il==
          BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. "+
            "Operation \"||\", expression " + ishexpr);
          // Logical OR keeps the same rule as AND: both sides must be boolean, and any other
          // pairing raises the mismatch exception.
          if(!(il == opdType && opdType ==
          BraviTo.EkDataType.ekdtBoolean))
            throw new Exception(
            "Operator/operand type mismatch. "+
            "Operation \"||\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          bl = false;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // Both sides have already been read into L0 and L1, so OR does not skip the right
          // operand when the left one is true.
          bl = L1.AsBoolean || L0.AsBoolean;
          (UDFResult as
          AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Is operand 'less or equal'?
        case (int)ER.UFUNCT.udfLESSEQUAL:
          // "<=" accepts any pair of equal types among boolean, string, number and date/time; the
          // comparison used is picked by that shared type.
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"<=\", " +
            "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"<=\", " +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown||il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. "+
            "Operation \"<=\", expression " + ishexpr);
          // The types must be identical: a number is never compared with a date or a string, even
          // where a conversion would exist.
          if(il != opdType)
            throw new Exception("Operator/operand type mismatch. "+
            "Operation \"<=\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // If the shared type is none of the four handled below, no branch assigns bl and the
          // result stays false.
          bl = false;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // Booleans are ordered with false below true. The test is true when the left is false
          // and the right is true, or when they are equal: false <= true gives true, true <= false
          // gives false.
          if(opdType == BraviTo.EkDataType.ekdtBoolean) bl = (!L1.AsBoolean &&
          L0.AsBoolean || L0.AsBoolean == L1.AsBoolean);
          // string.Compare without options uses the current culture and is case-sensitive, so text
          // order follows culture rules rather than character codes.
          if(opdType == BraviTo.EkDataType.ekdtString) bl = string.Compare(L1.AsString,
          L0.AsString)<= 0;
          // Numbers are compared as doubles, left L1 against right L0.
          if(opdType == BraviTo.EkDataType.ekdtNumber) bl = L1.AsFloat <= L0.AsFloat;
          // DateTime.Compare orders by ticks, so the time of day takes part in the comparison, not
          // only the date.
          if(opdType == BraviTo.EkDataType.ekdtDateTime) bl =
            System.DateTime.Compare(L1.AsDateTime,L0.AsDateTime)
            <= 0;
          (UDFResult as AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Is operand 'bigger or equal'?
        case (int)ER.UFUNCT.udfBIGEQUAL:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \">=\", "+
            "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \">=\", "+
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable) il =
            (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown || il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation \">=\", "+
            "expression " + ishexpr);
          // ">=" uses the same type rule as "<=": any of the four types, as long as both sides
          // share it.
          if(il != opdType)
            throw new Exception("Operator/operand type mismatch. " +
            "Operation \">=\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          bl = false;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // The mirror of the "<=" boolean test: true when the left is true and the right false,
          // or when they are equal, so true >= false gives true and false >= true gives false.
          if(opdType == BraviTo.EkDataType.ekdtBoolean) bl = (L1.AsBoolean &&
          !L0.AsBoolean || L0.AsBoolean == L1.AsBoolean);
          if(opdType == BraviTo.EkDataType.ekdtString) bl = string.Compare(L1.AsString,
          L0.AsString)>= 0;
          if(opdType == BraviTo.EkDataType.ekdtNumber) bl = L1.AsFloat >=
            L0.AsFloat;
          if(opdType == BraviTo.EkDataType.ekdtDateTime) bl =
            System.DateTime.Compare(L1.AsDateTime,L0.AsDateTime)
            >= 0;
          (UDFResult as AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Check operation 'not equal'?
        case (int)ER.UFUNCT.udfNOTEQUAL:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation "+
            "\"not equal\", " + "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation " +
            "\"not equal\", " +"expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown|| il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. "+
            "Operation \"not equal\", expression " + ishexpr);
          // "not equal" also requires identical types; comparing a string with a number raises the
          // mismatch exception rather than returning true.
          if(il != opdType)
            throw new Exception("Operator/operand type mismatch. " +
            "Operation \"not equal\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          bl = false;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          if(opdType == BraviTo.EkDataType.ekdtBoolean) bl = L1.AsBoolean
          != L0.AsBoolean;
          if(opdType == BraviTo.EkDataType.ekdtString) bl = string.Compare(L1.AsString,
          L0.AsString)!= 0;
          // Numbers are compared with exact double inequality, so 0.1+0.2 against 0.3 counts as
          // not equal because of binary rounding.
          if(opdType == BraviTo.EkDataType.ekdtNumber) bl = L1.AsFloat
          != L0.AsFloat;
          // Date values differ here if their ticks differ at all, including the time part.
          if(opdType == BraviTo.EkDataType.ekdtDateTime) bl
            = System.DateTime.Compare(L1.AsDateTime,L0.AsDateTime)
            != 0;
          (UDFResult as AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Change sign of the operand.
        case (int)ER.UFUNCT.udfUNARYMINUS:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation "+
            "unary \"-\", expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new Exception(
            "Operand type unknown. Operation unary \"-\", expression " +
            ishexpr);
          // Unary minus accepts numbers only; dates, strings and booleans raise the mismatch
          // exception even though the type is known.
          if(opdType != BraviTo.EkDataType.ekdtNumber) throw new Exception(
            "Operator/operand type mismatch. Operation unary \"-\", "
            + "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // The operand goes through a temporary so that a field and a variable are handled alike,
          // and the negated value is written as a float.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsFloat =
            -L0.AsFloat;
          break;
        //Do nothing
        case (int)ER.UFUNCT.udfUNARYPLUS:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation "+
            "unary \"+\", expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation unary"
            + " \"+\", expression " + ishexpr);
          // Unary plus has the same number-only rule as unary minus and writes back an unchanged
          // numeric copy, so a non-numeric operand is rejected rather than passed through.
          if(opdType != BraviTo.EkDataType.ekdtNumber)
            throw new Exception("Operator/operand type mismatch. "
            + "Operation unary \"+\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsFloat =
            L0.AsFloat;
          break;
        //Logical not
        case (int)ER.UFUNCT.udfLOGNOT:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation "
            + "not \"!\", expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Operation "+
            "not \"!\", expression " + ishexpr);
          // Logical NOT accepts only a boolean operand.
          if(opdType != BraviTo.EkDataType.ekdtBoolean) throw new
            Exception("Operator/operand type "+
            "mismatch. Operation not \"!\", "
            + "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // The result is the inverse of the converted operand and is written through AsBoolean.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsBoolean
            = !L0.AsBoolean;
          break;
        //Operation multiplication
        case (int)ER.UFUNCT.udfMULTIPLY:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation "+
            "\"*\", expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation "+
            "\"*\", expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown|| il ==
          BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. "+
            "Operation \"*\", expression " + ishexpr);
          // Multiplication needs two numbers; a date or string on either side raises the mismatch
          // exception.
          if(!(il == opdType && opdType ==
          BraviTo.EkDataType.ekdtNumber))
            throw new Exception(
            "Operator/operand type mismatch. Operation " +
            "\"*\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // Both operands are converted before the product L1 * L0 is formed; the order does not
          // matter for multiplication.
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          (UDFResult as
          AldaTec.EkReportVariable).AsFloat = L1.AsFloat
          * L0.AsFloat;
          break;
        //Operation division
        case (int)ER.UFUNCT.udfDIVIDE:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"/\", "
            + "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"/\", " +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable) opdType =
            (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable) il =
            (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown || il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation \"/\", "+
            "expression " + ishexpr);
          // Division needs two numbers; mixed or non-numeric operands are rejected before anything
          // is converted.
          if(!(il == opdType && opdType == BraviTo.EkDataType.ekdtNumber))
            throw new Exception("Operator/operand type mismatch. Operation "
            + "\"/\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // Args[0] is the right operand, the divisor, so it is converted first and tested for
          // zero before the dividend is read. For 7 / 2, Args[1] holds 7 and Args[0] holds 2,
          // giving 3.5.
          UDFArg2Var(Args[0],L0,opdType);
          // Only an exact zero divisor is refused; a tiny non-zero divisor goes through and may
          // yield a very large result.
          if(L0.AsFloat == 0)
            throw new Exception("Division by zero. Operation \"/\", "
            + "expression " + ishexpr);
          UDFArg2Var(Args[1],L1,il);
          (UDFResult as AldaTec.EkReportVariable).AsFloat = L1.AsFloat /
            L0.AsFloat;
          break;
        //Operation modulo
        case (int)ER.UFUNCT.udfMODULO:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"%\", "
            + "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"%\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable) opdType =
            (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable) il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown || il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation \"%\", "
            + "expression " + ishexpr);
          // Modulo accepts numbers only, with the same checks as division.
          if(!(il == opdType && opdType == BraviTo.EkDataType.ekdtNumber))
            throw new Exception("Operator/operand type"
            + " mismatch. Operation \"%\", " + "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          // A zero divisor is refused before the dividend is read, the same as for "/".
          if(L0.AsFloat == 0)
            throw new Exception("Division by zero. Operation \"%\", "
            + "expression " + ishexpr);
          UDFArg2Var(Args[1],L1,il);
          // X is the divisor (the right operand) and Y the dividend (the left operand).
          double X = L0.AsFloat;
          double Y = L1.AsFloat;
          //remainder=(Integer(argument/modulo_div)*modulus
          //div - integer division
          double Q = System.Math.Truncate(Y / X);
          double P = X * Q;
          //remainder = argument - modulo
          (UDFResult as AldaTec.EkReportVariable).AsFloat = Y - P;
          break;
        //Operation sum
        case (int)ER.UFUNCT.udfADD:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"+\", "
            + "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"+\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown|| il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation \"+\", "
            + "expression " + ishexpr);
          // "+" accepts two numbers, two strings, two dates, or a date with a number on either
          // side. Booleans never pass, nor does a string paired with any other type.
          if(!(il == opdType && (opdType == BraviTo.EkDataType.ekdtNumber || opdType
          == BraviTo.EkDataType.ekdtString || opdType == BraviTo.EkDataType.ekdtDateTime) ||
            (opdType == BraviTo.EkDataType.ekdtDateTime && il == BraviTo.EkDataType.ekdtNumber) ||
            (il == BraviTo.EkDataType.ekdtDateTime && opdType == BraviTo.EkDataType.ekdtNumber)))
            throw new Exception("Operator/operand type mismatch. Operation \"+\","
            + " expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // Both operands are converted before the pairing is tested, and exactly one of the
          // branches below matches any pair that passed the type check.
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // Strings join left then right: a left operand "ab" and a right operand "cd" give
          // "abcd".
          if(opdType == BraviTo.EkDataType.ekdtString && il == BraviTo.EkDataType.ekdtString) (UDFResult as
            AldaTec.EkReportVariable).AsString = L1.AsString
            + L0.AsString;
          // Two numbers are added as doubles.
          if(opdType == BraviTo.EkDataType.ekdtNumber && il == BraviTo.EkDataType.ekdtNumber) (UDFResult
            as AldaTec.EkReportVariable).AsFloat = L1.AsFloat +
            L0.AsFloat;
          // Two dates are added as OLE Automation serials (days counted from a fixed base date,
          // with the time as a fraction of a day), and the sum is turned back into a DateTime.
          if(opdType == BraviTo.EkDataType.ekdtDateTime && il == BraviTo.EkDataType.ekdtDateTime)
            (UDFResult as AldaTec.EkReportVariable).AsDateTime
              = System.DateTime.FromOADate(L1.AsDateTime.ToOADate()
              + L0.AsDateTime.ToOADate());
          // Here the right operand (Args[0]) is the date and the left one is the number. The
          // number counts days, so 1.5 moves the date forward by one day and twelve hours.
          if(opdType == BraviTo.EkDataType.ekdtDateTime && il == BraviTo.EkDataType.ekdtNumber)
            (UDFResult as AldaTec.EkReportVariable).AsDateTime =
              System.DateTime.FromOADate(L0.AsDateTime.ToOADate()
              + L1.AsFloat);
          // The same addition with the date on the left, so "date + number" and "number + date"
          // give the same result.
          if(il == BraviTo.EkDataType.ekdtDateTime && opdType
          == BraviTo.EkDataType.ekdtNumber)
            (UDFResult as AldaTec.EkReportVariable).AsDateTime =
              System.DateTime.FromOADate(L1.AsDateTime.ToOADate()
              + L0.AsFloat);
          break;
        //Operation subtraction
        case (int)ER.UFUNCT.udfSUBTRACT:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is AldaTec.EkReportVariable))
            throw new Exception("Operand type "
            +"unknown. Operation \"-\", " +"expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is AldaTec.EkReportVariable))
            throw new Exception("Operand type "
            +"unknown. Operation \"-\", " +"expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable) opdType =
            (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable) il =
            (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown || il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation \"-\", "
            + "expression " + ishexpr);
          // "-" accepts two numbers, two dates, or a date paired with a number on either side;
          // strings are excluded, unlike with "+".
          if(!(il == opdType && (opdType == BraviTo.EkDataType.ekdtNumber
          || opdType == BraviTo.EkDataType.ekdtDateTime) || (opdType == BraviTo.EkDataType.ekdtDateTime
          && il == BraviTo.EkDataType.ekdtNumber) || (il == BraviTo.EkDataType.ekdtDateTime &&
            opdType == BraviTo.EkDataType.ekdtNumber)))
            throw new Exception("Operator/operand type mismatch. "
            + "Operation \"-\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // Numbers subtract the right operand from the left one: L1 - L0.
          if(opdType == BraviTo.EkDataType.ekdtNumber && il == BraviTo.EkDataType.ekdtNumber)
            (UDFResult as AldaTec.EkReportVariable).AsFloat = L1.AsFloat - L0.AsFloat;
          // Two dates are subtracted as serials, and the difference in days is read back as a
          // DateTime. A three-day gap comes back as the DateTime whose OLE serial is 3.
          if(opdType == BraviTo.EkDataType.ekdtDateTime && il == BraviTo.EkDataType.ekdtDateTime)
            (UDFResult as AldaTec.EkReportVariable).AsDateTime = System.DateTime.FromOADate(L1.AsDateTime.ToOADate()
            - L0.AsDateTime.ToOADate());
          // A date on the left minus a number on the right moves the date back by that many days,
          // fractions included.
          if(il == BraviTo.EkDataType.ekdtDateTime && opdType == BraviTo.EkDataType.ekdtNumber)
            (UDFResult as AldaTec.EkReportVariable).AsDateTime = System.DateTime.FromOADate(L1.AsDateTime.ToOADate()
            - L0.AsFloat);
          // With the number on the left and the date on the right, the date's serial is subtracted
          // from the number, and the difference is read back as a DateTime.
          if(opdType == BraviTo.EkDataType.ekdtDateTime && il == BraviTo.EkDataType.ekdtNumber)
            (UDFResult as AldaTec.EkReportVariable).AsDateTime =
              System.DateTime.FromOADate(L1.AsFloat - L0.AsDateTime.ToOADate());
          break;
        //Is operand 'great'?
        case (int)ER.UFUNCT.udfGRT:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \">\", " +
            "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \">\", "+
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown|| il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation \">\", "
            + "expression " + ishexpr);
          // ">" requires identical operand types, like the other comparisons.
          if(il != opdType)
            throw new Exception("Operator/operand type mismatch. "
            + "Operation \">\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          bl = false;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // For booleans, ">" is true only when the left is true and the right is false.
          if(opdType == BraviTo.EkDataType.ekdtBoolean) bl = L1.AsBoolean && !L0.AsBoolean;
          // Strings compare in current-culture order; numbers and dates compare by value, with the
          // time part included for dates.
          if(opdType == BraviTo.EkDataType.ekdtString) bl = string.Compare(L1.AsString,
          L0.AsString)> 0;
          if(opdType == BraviTo.EkDataType.ekdtNumber) bl = L1.AsFloat > L0.AsFloat;
          if(opdType == BraviTo.EkDataType.ekdtDateTime) bl =
            System.DateTime.Compare(L1.AsDateTime,L0.AsDateTime)
            > 0;
          (UDFResult as AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Is operand 'less'?
        case (int)ER.UFUNCT.udfLESS:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"<\", " +
            "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"<\", "+
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as
            AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as
            AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown|| il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. Operation "
            +"\"<\", expression " + ishexpr);
          // "<" requires identical operand types.
          if(il != opdType)
            throw new Exception("Operator/operand type mismatch. "
            + "Operation \"<\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          bl = false;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          // For booleans, "<" is true only when the left is false and the right is true.
          if(opdType == BraviTo.EkDataType.ekdtBoolean) bl = !L1.AsBoolean
          && L0.AsBoolean;
          // Culture-sensitive string order, as in the other comparisons, so text operands compare
          // the same way as with "<=".
          if(opdType == BraviTo.EkDataType.ekdtString) bl = string.Compare(L1.AsString,
          L0.AsString)< 0;
          if(opdType == BraviTo.EkDataType.ekdtNumber) bl = L1.AsFloat < L0.AsFloat;
          if(opdType == BraviTo.EkDataType.ekdtDateTime) bl =
            System.DateTime.Compare(L1.AsDateTime,L0.AsDateTime)
            < 0;
          (UDFResult as AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Functions IF, WHILE, ELSIF
        case (int)ER.UFUNCT.udfIF:
        // IF, WHILE and ELSIF share one evaluation: the condition's truth value is placed in
        // UDFResult, and this case does no branching or looping itself.
        case (int)ER.UFUNCT.udfWHILE:
        case (int)ER.UFUNCT.udfELSIF:
          // The result defaults to false, and it stays false when the condition is a field whose
          // source is at end of data.
          bl = false;
          if(Args[0] is AldaTec.EkReportVariable)
            bl = (Args[0] as AldaTec.EkReportVariable).AsBoolean;
          else
            if(!((Args[0] as AldaTec.EkDataField).Source.Eof()))
            {
              try
              {
                // The raw column value is fetched from the source by ColumnIndex, not through the
                // field's Value. Convert.ToBoolean accepts booleans, the strings "True" and
                // "False", and numbers (non-zero is true); other text fails.
                bl = System.Convert.ToBoolean((Args[0] as
                AldaTec.EkDataField).Source.GetItemByIndex((Args[0] as
                AldaTec.EkDataField).ColumnIndex));
              }
              catch
              {
                // Any conversion failure is turned into a mismatch exception that quotes the
                // expression; the original exception is not carried along.
                throw new Exception("Operator/operand type mismatch. Expression "
                + ishexpr);
              }
            }
          (UDFResult as AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //String constant without parameters
        case (int)ER.UFUNCT.udfTXT:
          (UDFResult as AldaTec.EkReportVariable).AsString = (Args[0]
          as AldaTec.EkReportVariable).AsString;
          break;
        //Is operand 'equal'?
        case (int)ER.UFUNCT.udfEQUAL:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"=\", " +
            "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Operation \"=\", " +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          if(opdType== BraviTo.EkDataType.ekdtUnknown|| il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Operand type unknown. "+
            "Operation \"=\", expression " + ishexpr);
          // "=" requires identical types; string equality uses the current culture through
          // string.Compare, and dates must match to the tick.
          if(il != opdType)
            throw new Exception("Operator/operand type mismatch. " +
            "Operation \"=\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          bl = false;
          UDFArg2Var(Args[0],L0,opdType);
          UDFArg2Var(Args[1],L1,il);
          if(opdType == BraviTo.EkDataType.ekdtBoolean) bl = L1.AsBoolean
          == L0.AsBoolean;
          if(opdType == BraviTo.EkDataType.ekdtString) bl = string.Compare(L1.AsString,
          L0.AsString)== 0;
          // Numbers must be exactly equal as doubles, so values produced by different arithmetic
          // paths may compare unequal.
          if(opdType == BraviTo.EkDataType.ekdtNumber) bl = L1.AsFloat
          == L0.AsFloat;
          if(opdType == BraviTo.EkDataType.ekdtDateTime) bl
            = System.DateTime.Compare(L1.AsDateTime,L0.AsDateTime)
            == 0;
          (UDFResult as AldaTec.EkReportVariable).AsBoolean = bl;
          break;
        //Change value of variable
        case (int)ER.UFUNCT.udfSET:
          // In SET the target is the first argument and must already be a variable; a field or any
          // other object is rejected at once.
          if(!(Args[0] is AldaTec.EkReportVariable))
            throw new Exception("Illegal function use: " + ishexpr
            + " - variable expected as a first argument of function \"SET\"");
          // The name is trimmed before its length is checked, so a blank name counts as no
          // identifier.
          st = (Args[0] as AldaTec.EkReportVariable).Name.Trim();
          MyLen = (st != null ? st.Length : 0);
          // A Local variable (any temporary made by this method) or a nameless one cannot be a SET
          // target; only a named report variable can be assigned.
          if((Args[0] as AldaTec.EkReportVariable).Local || MyLen == 0)
            throw new Exception("Illegal function use: " + ishexpr
            + " - variable identifier expected as a first argument of function \"SET\"");
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Second operand type unknown. Function "
            +"\"SET\", " + "expression " + ishexpr);
          if(Args[1] is AldaTec.EkReportVariable) il =
            (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          // Only the value's type must be known; the target variable's current type is not
          // compared with it.
          if(il ==
            BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"SET\", "
            + "expression " + ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // The value is converted into a temporary first, so a field's column value is read only
          // once.
          UDFArg2Var(Args[1],L1,il);
          // Only the As setter that matches the source type is called, so the value's type, not
          // the target's, decides how the value is stored.
          if(il == BraviTo.EkDataType.ekdtBoolean)
            (Args[0] as AldaTec.EkReportVariable).AsBoolean
              = L1.AsBoolean;
          if(il == BraviTo.EkDataType.ekdtString)
            (Args[0] as AldaTec.EkReportVariable).AsString
              = L1.AsString;
          if(il == BraviTo.EkDataType.ekdtNumber)
            (Args[0] as AldaTec.EkReportVariable).AsFloat
              = L1.AsFloat;
          if(il == BraviTo.EkDataType.ekdtDateTime)
            (Args[0] as AldaTec.EkReportVariable).AsDateTime
              = L1.AsDateTime;
          break;
        //Assignment
        case (int)ER.UFUNCT.udfVARASSIGN:
          // ":=" has its operands the other way round from SET: the left-hand variable arrives in
          // Args[1] and the value in Args[0].
          if(!(Args[1] is AldaTec.EkReportVariable))
            throw new Exception("Illegal expression: " + ishexpr
            + " - variable expected as a left argument of operation \":=\"");
          st = (Args[1] as AldaTec.EkReportVariable).Name.Trim();
          MyLen = (st != null ? st.Length : 0);
          // As with SET, a temporary or a nameless variable cannot stand on the left side of ":=".
          if((Args[1] as AldaTec.EkReportVariable).Local || MyLen == 0)
            throw new Exception("Illegal expression: " + ishexpr
            + " - variable identifier expected as a left argument of operation \":=\"");
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Right argument type unknown. "
            +"Operation \":=\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            il = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // Only the right side's type must be known; the target takes the value through the
          // setter matching that type.
          if(il == BraviTo.EkDataType.ekdtUnknown)
            throw new Exception("Right argument type unknown. "+
              "Operation \":=\", expression " + ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // The right side is converted first, then written to the target through the setter
          // chosen by its type.
          UDFArg2Var(Args[0],L1,il);
          if(il == BraviTo.EkDataType.ekdtBoolean) (Args[1] as
            AldaTec.EkReportVariable).AsBoolean = L1.AsBoolean;
          if(il == BraviTo.EkDataType.ekdtString) (Args[1] as
            AldaTec.EkReportVariable).AsString = L1.AsString;
          if(il == BraviTo.EkDataType.ekdtNumber) (Args[1] as
            AldaTec.EkReportVariable).AsFloat = L1.AsFloat;
          if(il == BraviTo.EkDataType.ekdtDateTime)
            (Args[1] as
          AldaTec.EkReportVariable).AsDateTime = L1.AsDateTime;
          break;
        //Function TRIM - remove leading and trailing blanks
        case (int)ER.UFUNCT.udfTRIM:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Function \"TRIM\", "
            +"expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // TRIM accepts only a string operand, so a number must be converted first with STR.
          if(opdType != BraviTo.EkDataType.ekdtString) throw new
            Exception("Operand of string type expected. "
            + "Function \"TRIM\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            L0.AsString.Trim();
          break;
        //Functions MID,COPY,SUBSTR
        //First argument is
        //string, second argument is numeric,int.
        //3-rd argument is numeric,int (optional).
        case (int)ER.UFUNCT.udfMID:
        case (int)ER.UFUNCT.udfCOPY:
        case (int)ER.UFUNCT.udfSUBSTR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("First operand type unknown. Functions "
            +"\"MID\", \"COPY\", \"SUBSTR\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // The source text must be a string; the start position in the second argument must be a
          // number.
          if(opdType != BraviTo.EkDataType.ekdtString) throw new Exception(
            "First operand of string type expected in functions "
            +
            "\"MID\", \"COPY\", \"SUBSTR\", " + "expression " + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception("Second operand type unknown. Functions "
            +"\"MID\", \"COPY\", \"SUBSTR\", "
            + "expression " + ishexpr);
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as
          AldaTec.EkDataField));
          if(il != BraviTo.EkDataType.ekdtNumber) throw new Exception(
            "Second operand of numeric type expected in functions "+
            "\"MID\", \"COPY\", \"SUBSTR\", " + "expression " + ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // The start position is taken from L1 before L1 is reused for the optional length below,
          // so reusing the temporary loses nothing.
          UDFArg2Var(Args[1],L1,il);
          MyInt = (int) L1.AsInteger;
          IntLength = 0;
          bl = false;
          // bl records whether a length was given; without one the length is worked out from the
          // string further down.
          if(Args.Length > 2)
          {
            if(!(Args[2] is AldaTec.EkDataField || Args[2] is
            AldaTec.EkReportVariable))
              throw new
                Exception("Third operand type unknown. Functions "
                + "\"MID\", \"COPY\", \"SUBSTR\", " +
                "expression " + ishexpr);
            if(Args[2] is AldaTec.EkReportVariable)
              il = (Args[2] as AldaTec.EkReportVariable).DataType;
            else  il = FieldType2VarType((Args[2] as
            AldaTec.EkDataField));
            if(il != BraviTo.EkDataType.ekdtNumber) throw new
              Exception("Third operand of"
              +" numeric type expected in functions "
              + "\"MID\", \"COPY\", \"SUBSTR\", " +
              "expression " + ishexpr);
            // L1 is overwritten with the third argument here; MyInt already holds the start value.
            UDFArg2Var(Args[2],L1,il);
            IntLength = (int) L1.AsInteger;
            bl = true;
          }
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          st = L0.AsString;
          MyLen = (st != null ? st.Length : 0);
          // Without an explicit length, a start inside the string takes the rest of it: for a
          // 5-character string and start 2, the length is 5-2+1 = 4. A start of 0 or less, or one
          // beyond the end, leaves the length at 0.
          if(!bl && MyInt<= MyLen && MyInt > 0) IntLength = MyLen
            - MyInt + 1;
          (UDFResult as AldaTec.EkReportVariable).AsString =
            AldaTec.AldaTec.Copy(L0.AsString,MyInt,IntLength);
          break;
        //Function UPPER - case convertion to upper
        case (int)ER.UFUNCT.udfUPPER:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Function \"UPPER\", "+
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // UPPER accepts only a string operand.
          if(opdType != BraviTo.EkDataType.ekdtString) throw new
            Exception("Operand of string type expected. "
            + "Function \"UPPER\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // ToUpper() with no argument follows the current culture's casing rules.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            L0.AsString.ToUpper();
          break;
        //Function LOWER - case convertion to lower
        case (int)ER.UFUNCT.udfLOWER:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Function \"LOWER\", "+
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // LOWER accepts only a string operand.
          if(opdType != BraviTo.EkDataType.ekdtString) throw new Exception(
            "Operand of string type expected. "+
            "Function \"LOWER\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // ToLower() with no argument follows the current culture's casing rules.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            L0.AsString.ToLower();
          break;
        //Function STR - convert float(mandatory argument)
        //to string(optional arguments:3_{int},2_{int}).
        case (int)ER.UFUNCT.udfSTR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("First operand type unknown. Functions "
            + "\"STR\", expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // STR needs a numeric first argument; the optional second and third arguments must be
          // numbers too.
          if(opdType != BraviTo.EkDataType.ekdtNumber) throw new
            Exception("First operand of numeric type expected in "+
            "function \"STR\", expression " + ishexpr);
          // One temporary, L1, is reused for both optional arguments; each value is copied into
          // MyInt or IntLength before L1 is overwritten.
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          MyInt= 0;
          bl = false;
          // bl marks that a width (MyInt) was given and oo that a digit count (IntLength) was
          // given; the third argument can only be present together with the second.
          if(Args.Length > 1)
          {
            if(!(Args[1] is AldaTec.EkDataField || Args[1] is
            AldaTec.EkReportVariable))
              throw new
                Exception("Second operand type unknown. Function "+
                "\"STR\", expression " + ishexpr);
            if(Args[1] is AldaTec.EkReportVariable)
              il = (Args[1] as AldaTec.EkReportVariable).DataType;
            else  il = FieldType2VarType((Args[1] as
            AldaTec.EkDataField));
            if(il != BraviTo.EkDataType.ekdtNumber) throw new
              Exception("Second operand of numeric type "
              +"expected in function \"STR\", expression " + ishexpr);
            UDFArg2Var(Args[1],L1,il);
            MyInt = (int) L1.AsInteger;
            bl = true;
          }
          IntLength = 0;
          oo = false;
          if(Args.Length > 2)
          {
            if(!(Args[2] is AldaTec.EkDataField || Args[2] is
            AldaTec.EkReportVariable))
              throw new
                Exception("Third operand type unknown. Function "+ "\"STR\", expression " + ishexpr);
            if(Args[2] is AldaTec.EkReportVariable)
              il = (Args[2] as AldaTec.EkReportVariable).DataType;
            else  il = FieldType2VarType((Args[2] as
            AldaTec.EkDataField));
            if(il != BraviTo.EkDataType.ekdtNumber) throw new
              Exception("Third operand of numeric type "
              +"expected in function \"STR\", expression " + ishexpr);
            UDFArg2Var(Args[2],L1,il);
            IntLength = (int) L1.AsInteger;
            oo = true;
          }
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          MyString = "";
          UDFArg2Var(Args[0],L0,opdType);
          // With no extra arguments the number is written with NumberFormat() and trimmed. If the
          // decimal separator appears, its first occurrence is replaced by a period, so the text
          // uses "." whatever the separator is.
          if(!bl && !oo)
          {
            MyString = System.Convert.ToString(L0.AsFloat, NumberFormat()).Trim();
            // Pos returns a position counted from 1 and 0 when the text is absent; MyLen - 1 turns
            // it into the index that StrReplace takes.
            MyLen = AldaTec.AldaTec.Pos(DecimalSeparator,MyString);
            if(MyLen > 0)
              AldaTec.AldaTec.StrReplace(ref MyString, MyLen - 1,'.');
          }
          // With only a width, ProcStr formats the number with zero decimals.
          if(bl && !oo) AldaTec.AldaTec.ProcStr(L0.AsFloat,MyInt,0,ref
            MyString);
          if(bl && oo)
          {
            // A width below 1 is replaced by 18 and the padded result is trimmed, so STR(x, 0, 2)
            // yields just the digits with two decimals and no padding.
            if(MyInt< 1) {
              AldaTec.AldaTec.ProcStr(L0.AsFloat,18,IntLength,ref
              MyString);
              MyString = MyString.Trim();} else {
              AldaTec.AldaTec.ProcStr(L0.AsFloat,MyInt,IntLength,ref
                MyString);
            }
          }
          (UDFResult as AldaTec.EkReportVariable).AsString = MyString;
          break;
        //Function VAL - convert string to float
        case (int)ER.UFUNCT.udfVAL:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"VAL\", expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType != BraviTo.EkDataType.ekdtString) throw new
            Exception("Operand of string type expected. "+
            "Function \"VAL\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          MyString = L0.AsString;
          // X and Y were declared in the modulo case; C# switch sections share one declaration
          // space, so later cases reuse those variables.
          X = 0.0;
          // Periods are changed to the local decimal separator first, so "3.5" parses even where
          // the separator is a comma.
          if(DecimalSeparator != ".")
          {
            MyLen = AldaTec.AldaTec.Pos(".",MyString);
            if(MyLen > 0) MyString = MyString.Replace(".",DecimalSeparator);
          }
          try
          {
            // Parsing uses NumberFormat(), the same format that STR writes with.
            X = System.Convert.ToDouble(MyString, NumberFormat());
          }
          catch {
            // Empty or malformed text gives 0.0, which cannot be told apart from a real zero.
            X = 0.0;
          }
          (UDFResult as AldaTec.EkReportVariable).AsFloat = X;
          break;
        //Check the EOF of the dataset
        case (int)ER.UFUNCT.udfEOFDTA:
          // GetCheckDataNameFromArg reads the dataset name from the arguments and throws the given
          // message if none is found; CtoN then turns that name into an index into ReportData.
          st = GetCheckDataNameFromArg("Illegal function use: "
          +ishexpr+ " - dataset identifier expected as argument of function \"EOF\"",Args);
          MyInt= CtoN(st);
          // A negative index or one past the end of ReportData means the alias is unknown, and the
          // exception names it.
          if(MyInt< 0 || MyInt > ReportData.Count - 1) throw new
            Exception("Illegal function use: "+
            ishexpr+ " - dataset alias not found: "+st);
          (UDFResult as AldaTec.EkReportVariable).AsBoolean=ReportData[MyInt].Eof();
          break;
        //Check the BOF of the dataset
        case (int)ER.UFUNCT.udfBOFDTA:
          st = GetCheckDataNameFromArg("Illegal function use: "+
          ishexpr+ " - dataset identifier expected as argument of function \"BOF\"",Args);
          // BOF follows the same name-to-index lookup and range check as EOF.
          MyInt= CtoN(st);
          if(MyInt< 0 || MyInt > ReportData.Count - 1) throw new
            Exception("Illegal function use: "+
            ishexpr+ " - dataset alias not found: "+st);
          (UDFResult as AldaTec.EkReportVariable).AsBoolean=ReportData[MyInt].Bof();
          break;
        //Bring the record pointer to the next record (NEXT)
        case (int)ER.UFUNCT.udfNEXTDTA:
          // NEXT, PRIOR, FIRST and LAST only move the dataset's cursor; they write nothing into
          // UDFResult.
          st = GetCheckDataNameFromArg("Illegal function use: "+
          ishexpr+ " - dataset identifier expected as argument of function \"NEXT\"",Args);
          MyInt= CtoN(st);
          if(MyInt< 0 || MyInt > ReportData.Count - 1) throw new
            Exception("Illegal function use: "+
            ishexpr+ " - dataset alias not found: "+st);
          // Moving the cursor changes what every field bound to this dataset reads afterwards,
          // including the fields used by SUM, COUNT and IF.
          ReportData[MyInt].Next();
          break;
        //Bring the record pointer to the previous record (SKIP=-1)
        case (int)ER.UFUNCT.udfPRIORDTA:
          st = GetCheckDataNameFromArg("Illegal function use: "+
          ishexpr+ " - dataset identifier expected as argument of function \"PRIOR\"",Args);
          MyInt= CtoN(st);
          if(MyInt< 0 || MyInt > ReportData.Count - 1) throw new
            Exception("Illegal function use: "+
            ishexpr+ " - dataset alias not found: "+st);
          // Steps the cursor back one record; BOF can then be used to detect the start.
          ReportData[MyInt].Prior();
          break;
        //Bring the record pointer to the first record
        case (int)ER.UFUNCT.udfFIRSTDTA:
          st = GetCheckDataNameFromArg("Illegal function use: "+
          ishexpr+ " - dataset identifier expected as argument of function \"FIRST\"",Args);
          MyInt= CtoN(st);
          if(MyInt< 0 || MyInt > ReportData.Count - 1) throw new
            Exception("Illegal function use: "+
            ishexpr+ " - dataset alias not found: "+st);
          // Resets the cursor to the first record of the dataset found above.
          ReportData[MyInt].First();
          break;
        //Bring the record pointer to the last record
        case (int)ER.UFUNCT.udfLASTDTA:
          st = GetCheckDataNameFromArg("Illegal function use: "+
          ishexpr+ " - dataset identifier expected as argument of function \"LAST\"",Args);
          MyInt= CtoN(st);
          if(MyInt< 0 || MyInt > ReportData.Count - 1) throw new
            Exception("Illegal function use: "+
            ishexpr+ " - dataset alias not found: "+st);
          // Moves the cursor to the last record of the dataset found above.
          ReportData[MyInt].Last();
          break;
        //Function INT, integer part of number
        case (int)ER.UFUNCT.udfINT:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Function \"INT\", " +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"INT\", "
            + "expression " + ishexpr);
          // INT accepts numbers only, with a separate message for an unknown operand type.
          if(opdType != BraviTo.EkDataType.ekdtNumber) throw new
            Exception("Operand of numeric type expected. "
            + "Function \"INT\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          // Math.Truncate drops the fraction toward zero, so INT(-2.7) is -2, not -3.
          X = L0.AsFloat;
          (UDFResult as AldaTec.EkReportVariable).AsFloat =
            System.Math.Truncate(X);
          break;
        //Function FRAC, remainder of argument values
        case (int)ER.UFUNCT.udfFRAC:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception("Operand type unknown. Function \"FRAC\", " +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"FRAC\", "
            + "expression " + ishexpr);
          // FRAC accepts numbers only, with a separate message for an unknown operand type.
          if(opdType != BraviTo.EkDataType.ekdtNumber) throw new Exception(
            "Operand of numeric type expected. Function \"FRAC\", expression "
            + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          // The fraction keeps the sign of the argument: FRAC(2.75) is 0.75 and FRAC(-2.75) is
          // -0.75.
          X = L0.AsFloat;
          (UDFResult as AldaTec.EkReportVariable).AsFloat = X -
            System.Math.Truncate(X);
          break;
        //Function ROUND - round to the integer
        //or to MyInt digits after decimal point
        case (int)ER.UFUNCT.udfROUND:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new
              Exception("First operand type unknown. Functions \"ROUND\", expression "
              + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // ROUND needs a numeric value; the optional second argument gives the number of decimal
          // places and defaults to 0.
          if(opdType != BraviTo.EkDataType.ekdtNumber) throw new
            Exception("First operand of numeric type expected in function \"ROUND\", expression "
            + ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          MyInt= 0;
          if(Args.Length > 1)
          {
            if(!(Args[1] is AldaTec.EkDataField || Args[1] is AldaTec.EkReportVariable))
              throw
                new
                Exception(
                "Second operand type unknown. Function \"ROUND\", expression "
                + ishexpr);
            if(Args[1] is AldaTec.EkReportVariable)
              il = (Args[1] as AldaTec.EkReportVariable).DataType;
            else  il = FieldType2VarType((Args[1] as AldaTec.EkDataField));
            if(il != BraviTo.EkDataType.ekdtNumber) throw
              new Exception(
                "Second operand of numeric type expected in function \"ROUND\", expression "
                + ishexpr);
            UDFArg2Var(Args[1],L1,il);
            MyInt= (int) L1.AsInteger;
          }
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          X = L0.AsFloat;
          // Rounding is done on the absolute value and the sign is put back at the end, so halves
          // round away from zero for negative numbers as well.
          IntSign= 1;
          if(X < 0)
          {
            X = -X;
            IntSign= -1;
          }
          // With no decimal places: for -2.5 the code uses 2.5 with sign -1; ia = 2 and aa = 0.5,
          // which reaches 0.5, so the result is -(2+1) = -3. For 2.49 the fraction 0.49 gives 2.
          if(MyInt== 0)
          {
            double ia = System.Math.Truncate(X);
            double aa = X - ia;
            if(aa >= 0.5) (UDFResult as
              AldaTec.EkReportVariable).AsFloat = IntSign* (ia + 1);
            else (UDFResult as
            AldaTec.EkReportVariable).AsFloat = IntSign* ia;
            // This break leaves the switch early, so the scaled path below is skipped when
            // rounding to a whole number.
            break;
          }
          // For a non-zero digit count the value is scaled by ipwr(10, MyInt), the same half-up
          // test is applied to the scaled fraction, and the rounded integer is scaled back with
          // ipwr(10, -MyInt).
          Y = AldaTec.AldaTec.ipwr(10,MyInt);
          double ib = System.Math.Truncate(X * Y);
          double bb = X * Y - ib;
          // The scaled value is computed in binary floating point, so a decimal half such as x.xx5
          // may land slightly below .5 and round down.
          if(bb >= 0.5) (UDFResult as
            AldaTec.EkReportVariable).AsFloat = IntSign* AldaTec.AldaTec.ipwr(
            10,- MyInt) * (ib + 1); else
            (UDFResult as AldaTec.EkReportVariable).AsFloat
            = IntSign* AldaTec.AldaTec.ipwr(10,-
            MyInt) *ib;
          break;
        //Function NOW - current date and time
        case (int)ER.UFUNCT.udfNOW:
          (UDFResult as AldaTec.EkReportVariable).AsDateTime =
          System.DateTime.Now;
          // NOW stores the full local date and time, including the time of day.
          break;
        //Function TODAY - current date
        case (int)ER.UFUNCT.udfTODAY:
          (UDFResult as AldaTec.EkReportVariable).AsDate =
          System.DateTime.Now;
          // TODAY hands the current moment to AsDate, the date-only setter used elsewhere in this
          // method.
          break;
        //Function CURRENTTIME - current time
        case (int)ER.UFUNCT.udfCURRENTTIME:
          // CURRENTTIME keeps only the time of day on the OLE Automation base date, so the
          // result's OLE serial is just the fraction of a day.
          System.DateTime aaa = System.DateTime.Now;
          (UDFResult as AldaTec.EkReportVariable).AsDateTime =
            new System.DateTime(1899,12,30,aaa.Hour,aaa.Minute,
            aaa.Second,aaa.Millisecond);
          break;
        //DateToStr(Date): String;
        case (int)ER.UFUNCT.udfDATETOSTR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"DATETOSTR\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"DATETOSTR\", expression "
            + ishexpr);
          // DATETOSTR requires a date/time operand; strings and numbers are rejected.
          if(opdType!= BraviTo.EkDataType.ekdtDateTime) throw new Exception(
            "Operand of date/time type expected. "
            + "Function \"DATETOSTR\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // ToShortDateString formats with the current culture, so the text's order and separators
          // depend on the machine's settings.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            L0.AsDate.ToShortDateString();
          break;
        //DateTimeToStr(Date): String;
        case (int)ER.UFUNCT.udfDATETIMETOSTR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new
              Exception("Operand type unknown. Function \"DATETIMETOSTR\", "
              +
              "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"DATETIMETOSTR\", expression "
            + ishexpr);
          // DATETIMETOSTR requires a date/time operand.
          if(opdType!= BraviTo.EkDataType.ekdtDateTime)
            throw new Exception(
            "Operand of date/time type expected. Function \"DATETIMETOSTR\", expression "
            + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // DateTime.ToString() with no format uses the current culture's general date and time
          // pattern.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            L0.AsDateTime.ToString();
          break;
        //TimeToStr(Time): String;
        case (int)ER.UFUNCT.udfTIMETOSTR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"TIMETOSTR\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // There is no separate unknown-type test here; an unknown operand fails this date/time
          // test and gets the mismatch message.
          if(opdType!= BraviTo.EkDataType.ekdtDateTime) throw new Exception(
            "Operand of date/time type expected. Function \"TIMETOSTR\", expression "
            + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // ToLongTimeString uses the current culture's long time pattern.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            L0.AsDateTime.ToLongTimeString();
          break;
        // StrToDate(const Str: string): TDateTime; - string 2 date (string to date convert)
        case (int)ER.UFUNCT.udfSTRTODATE:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"STRTODATE\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // STRTODATE needs a string operand.
          if(opdType != BraviTo.EkDataType.ekdtString) throw new Exception(
            "Operand of string type expected. Function \"STRTODATE\", expression " +
            ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // Convert.ToDateTime parses with the current culture; text it cannot read throws a
          // FormatException that this case does not catch.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsDate =
            System.Convert.ToDateTime(L0.AsString);
          break;
        // StrToDateTime(const Str: string): TDateTime; - string 2 datetime
        // (string to datetimeconvert)
        case (int)ER.UFUNCT.udfSTRTODATETIME:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new
              Exception(
              "Operand type unknown. Function \"STRTODATETIME\", "
              + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // STRTODATETIME needs a string operand.
          if(opdType != BraviTo.EkDataType.ekdtString) throw new
            Exception("Operand of string type expected. Function \"STRTODATETIME\", expression " +
            ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // The parsed value keeps its time of day; parse failures propagate as in STRTODATE.
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsDateTime =
            System.Convert.ToDateTime(L0.AsString);
          break;
        // StrToTime(const Str: string): TDateTime; - string 2 datetime
        // (time part only)
        case (int)ER.UFUNCT.udfSTRTOTIME:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"STRTOTIME\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          // STRTOTIME needs a string operand.
          if(opdType != BraviTo.EkDataType.ekdtString) throw new Exception(
            "Operand of string type expected. Function \"STRTOTIME\", expression " +
            ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          // Only the hour, minute, second and millisecond of the parsed value are kept, placed on
          // the OLE base date as in CURRENTTIME, so any date part in the text is dropped.
          System.DateTime yy = System.Convert.ToDateTime(L0.AsString);
          (UDFResult as AldaTec.EkReportVariable).AsDateTime = new
            System.DateTime(1899,12,30,yy.Hour,yy.Minute,yy.Second,yy.Millisecond);
          break;
        // YearOf(const Date: TDateTime): word; - reture year of specified date
        case (int)ER.UFUNCT.udfYEAR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"YEAR\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new Exception(
            "Operand type unknown. Function \"YEAR\", expression " + ishexpr);
          // YEAR needs a date/time operand; its result is written as an integer.
          if(opdType!= BraviTo.EkDataType.ekdtDateTime) throw new
            Exception("Operand of date/time type expected. Function \"YEAR\", expression "
            + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsInteger =
            L0.AsDate.Year;
          // The year is taken through AsDate and stored with AsInteger.
          break;
        // MonthOf(const Date: TDateTime): word; - return month of specified date
        case (int)ER.UFUNCT.udfMONTH:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"MONTH\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as
            AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"MONTH\", "
            +"expression " + ishexpr);
          // MONTH needs a date/time operand and writes the month number as an integer.
          if(opdType!= BraviTo.EkDataType.ekdtDateTime) throw new
            Exception("Operand of date/time type expected. Function \"MONTH\", "
            +
            "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsInteger =
            L0.AsDate.Month;
          break;
        // DayOf(const Date: TDateTime): word; - return day of specified date
        case (int)ER.UFUNCT.udfDAY:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"DAY\", "
            +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"DAY\", "
            +
            "expression " + ishexpr);
          // DAY needs a date/time operand and writes the day of the month as an integer.
          if(opdType!= BraviTo.EkDataType.ekdtDateTime) throw new
            Exception("Operand of date/time type expected. Function \"DAY\", "
            +
            "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsInteger =
            L0.AsDate.Day;
          break;
        // syear(const Date: TDateTime): string; - return year of specified date
        // as year  digit string
        case (int)ER.UFUNCT.udfSYEAR:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"SYEAR\", "
            +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"SYEAR\", "
            +"expression " + ishexpr);
          // SYEAR needs a date/time operand and returns text rather than a number.
          if(opdType!= BraviTo.EkDataType.ekdtDateTime) throw new
            Exception("Operand of date/time type expected. Function \"SYEAR\", "
            +
            "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          // The year is passed to FormatFloat with the pattern "0000".
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            FormatFloat("0000",L0.AsDate.Year);
          break;
        // smonthof(const Date: TDateTime): string; - return month of specified date
        // as two-digit string
        case (int)ER.UFUNCT.udfSMONTH:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"SMONTH\", "
            +"expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"SMONTH\", "
            +
            "expression " + ishexpr);
          // SMONTH needs a date/time operand; the month is formatted with the pattern "00".
          if(opdType!= BraviTo.EkDataType.ekdtDateTime) throw new
            Exception("Operand of date/time type expected. Function \"SMONTH\", "
            +
            "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            FormatFloat("00",L0.AsDate.Month);
          break;
        // sdayof(const Date: TDateTime): string; - return day of specified date
        // as two-digit string
        case (int)ER.UFUNCT.udfSDAY:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"SDAY\", "
            +
            "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"SDAY\", "
            +
            "expression " + ishexpr);
          // SDAY needs a date/time operand; the day is formatted with the pattern "00".
          if(opdType!= BraviTo.EkDataType.ekdtDateTime)
            throw new
              Exception("Operand of date/time type expected. Function \"SDAY\", "
              +
              "expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            FormatFloat("00",L0.AsDate.Day);
          break;
        // dateTOSTR(const Date: TDateTime): String; - convert given
        // date to string in the format YEAR+MONTH+DAY w/o separators
        case (int)ER.UFUNCT.udfDATETOSTR2:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"DTOS\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as
          AldaTec.EkDataField));
          if(opdType == BraviTo.EkDataType.ekdtUnknown) throw new
            Exception("Operand type unknown. Function \"DTOS\", "
            +"expression " + ishexpr);
          // DTOS requires a date/time operand.
          if(opdType != BraviTo.EkDataType.ekdtDateTime) throw new Exception(
            "Operand of date/time type expected. "
            +"Function \"DTOS\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          // The year, month and day are formatted separately with "0000", "00" and "00" and joined
          // with no separators; STOD reads that layout back.
          System.DateTime aaaa = L0.AsDate;
          (UDFResult as AldaTec.EkReportVariable).AsString =
          FormatFloat("0000",aaaa.Year) + FormatFloat("00",aaaa.Month)
          +
          FormatFloat("00",aaaa.Day);
          break;
        //- convert string YYYYMMDD to TDate
        case (int)ER.UFUNCT.udfSTRTOD:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Operand type unknown. Function \"STOD\", "
            + "expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as AldaTec.EkDataField));
          // STOD needs a string operand.
          if(opdType != BraviTo.EkDataType.ekdtString)
            throw new Exception("Operand of string type expected. Function "
            +
            "\"STOD\", expression " + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          st = L0.AsString;
          // Exactly eight characters are required; a null string counts as length 0 and is
          // rejected.
          if((st != null ? st.Length : 0) != 8) throw new Exception(
            "Operand of string type YYYYMMDD expected. "
            + "Function \"STOD\", expression " + ishexpr);
          // The pieces are taken at positions 1, 5 and 7, counted from 1 as elsewhere in this
          // method. Non-digit text makes Convert.ToInt32 throw a FormatException.
          ushort y = (ushort)System.Convert.ToInt32(AldaTec.AldaTec.Copy(st,1,4));
          ushort m = (ushort)System.Convert.ToInt32(AldaTec.AldaTec.Copy(st,1+4,2));
          // A month or day out of range, such as "20231340", makes the DateTime constructor throw
          // ArgumentOutOfRangeException; neither error is caught here.
          ushort d = (ushort)System.Convert.ToInt32(AldaTec.AldaTec.Copy(st,1+4+2,2));
          (UDFResult as AldaTec.EkReportVariable).AsDate = new System.DateTime(y,m,d);
          break;
        //formatfloat(const Module : string; X : extended) : string;
        case (int)ER.UFUNCT.udfFLOATFORMAT:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new
              Exception("First operand type unknown. Function \"FLOATFORMAT\", expression "
              + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as AldaTec.EkDataField));
          // FLOATFORMAT takes the format pattern first, as a string, and the number second.
          if(opdType != BraviTo.EkDataType.ekdtString) throw
            new Exception("First operand of string type expected in function \"FLOATFORMAT\", expression "
            + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new
              Exception(
              "Second operand type unknown. Function \"FLOATFORMAT\", expression "
              + ishexpr);
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as AldaTec.EkDataField));
          if(il != BraviTo.EkDataType.ekdtNumber) throw new
            Exception("Second operand of numeric type expected in function \"FLOATFORMAT\", expression "
            +
            ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          UDFArg2Var(Args[1],L1,il);
          // The number is converted before the pattern; both are then passed to FormatFloat and
          // the text is trimmed.
          X = L1.AsFloat;
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsString =
            FormatFloat(L0.AsString,X).Trim();
          break;
        //Function POWER - base raised to a power
        //The 2-nd argument is floating point.
        case (int)ER.UFUNCT.udfPOWER:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new
              Exception("First operand type unknown. Function \"POWER\", expression "
              + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as AldaTec.EkDataField));
          // POWER needs a numeric base and a numeric exponent, which may have a fraction.
          if(opdType != BraviTo.EkDataType.ekdtNumber) throw
            new Exception("First operand of numeric type expected in function \"POWER\", expression "
            + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new
              Exception(
              "Second operand type unknown. Function \"POWER\", expression "
              + ishexpr);
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as AldaTec.EkDataField));
          if(il != BraviTo.EkDataType.ekdtNumber) throw new
            Exception("Second operand of numeric type expected in function \"POWER\", expression "
            +
            ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          UDFArg2Var(Args[1],L1,il);
          // The exponent is read from Args[1] before the base, then Math.Pow is applied. Pow(2,
          // 0.5) gives about 1.414, and a negative base with a fractional exponent gives NaN
          // rather than an error.
          Y = L1.AsFloat;
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          X = L0.AsFloat;
          (UDFResult as AldaTec.EkReportVariable).AsFloat = System.Math.Pow(X,Y);
          break;
        //Function INTPOWER - base raised to an integer power
        case (int)ER.UFUNCT.udfINTPOWER:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new
              Exception("First operand type unknown. Function \"INTPOWER\", expression "
              + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as AldaTec.EkDataField));
          if(opdType != BraviTo.EkDataType.ekdtNumber) throw
            new Exception("First operand of numeric type expected in function \"INTPOWER\", expression "
            + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is
          AldaTec.EkReportVariable))
            throw new Exception(
            "Second operand type unknown. Function \"INTPOWER\", expression "
            + ishexpr);
          if(Args[1] is AldaTec.EkReportVariable)
            il = (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il =
            FieldType2VarType((Args[1] as AldaTec.EkDataField));
          // INTPOWER needs a numeric base and a numeric exponent; the exponent is reduced to an
          // int before use.
          if(il != BraviTo.EkDataType.ekdtNumber) throw new
            Exception("Second operand of integer numeric type expected in functions \"INTPOWER\", expression "
            +
            ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          UDFArg2Var(Args[1],L1,il);
          // Only the int value from AsInteger reaches ipwr, so any fraction in the exponent plays
          // no part.
          MyInt= (int) L1.AsInteger;
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          X = L0.AsFloat;
          (UDFResult as AldaTec.EkReportVariable).AsFloat =
            AldaTec.AldaTec.ipwr(X,MyInt);
          break;
        //Function IIF - conditional function
        //iif({boolean expression},{value if TRUE},
        //{value if FALSE}.
        case (int)ER.UFUNCT.udfIIF:
          // The condition in Args[0] is cast to a variable without a kind check; the IIFTEST case,
          // whose messages also name IIF, is where its boolean type is checked. A true condition
          // picks index 1 and false picks index 2.
          if ((Args[0] as AldaTec.EkReportVariable).AsBoolean)
          {
            MyInt= 1;
            // A null branch is allowed; only the branch chosen by the condition is checked and
            // read, so the other branch is never converted.
            if(!(Args[MyInt] == null || Args[MyInt] is
            AldaTec.EkDataField || Args[MyInt] is AldaTec.EkReportVariable))
              throw new Exception(
              "Second operand type unknown. Function \"IIF\", expression " +
              ishexpr);
          }
          else
          {
            MyInt= 2;
            if(!(Args[MyInt] == null || Args[MyInt] is
            AldaTec.EkDataField || Args[MyInt] is AldaTec.EkReportVariable))
              throw new Exception(
              "Third operand type unknown. Function \"IIF\", expression " +
              ishexpr);
          }
          // The chosen value is copied through a temporary and written with the setter matching
          // its own type, so IIF's result type follows the chosen branch.
          if(Args[MyInt] != null)
          {
            L1 = new AldaTec.EkReportVariable(this);
            L1.Local = true;
            if(Args[MyInt] is AldaTec.EkReportVariable)
              il = (Args[MyInt] as AldaTec.EkReportVariable).DataType;
            else  il =
              FieldType2VarType((Args[MyInt] as AldaTec.EkDataField));
            UDFArg2Var(Args[MyInt],L1,il);
            // A branch whose type is none of the four handled writes nothing, and UDFResult keeps
            // its earlier value.
            if(il == BraviTo.EkDataType.ekdtString)
              (UDFResult as AldaTec.EkReportVariable).AsString =
                L1.AsString;
            if(il == BraviTo.EkDataType.ekdtNumber)
              (UDFResult as AldaTec.EkReportVariable).AsFloat =
                L1.AsFloat;
            if(il == BraviTo.EkDataType.ekdtBoolean)
              (UDFResult as AldaTec.EkReportVariable).AsBoolean =
                L1.AsBoolean;
            if(il == BraviTo.EkDataType.ekdtDateTime)
              (UDFResult as AldaTec.EkReportVariable).AsDateTime =
                L1.AsDateTime;
          }
          else
          {
            (UDFResult as AldaTec.EkReportVariable).AsString = "";
            (UDFResult as AldaTec.EkReportVariable).DataType =
              BraviTo.EkDataType.ekdtUnknown;
          }
          break;
        //Function POS returns the position of the specified substring within a string.
        //POS(<argument 1>,<argument 2>)
        //If the substring is not found, POS returns 0.
        case (int)ER.UFUNCT.udfPOS:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is AldaTec.EkReportVariable))
            throw new
              Exception("First operand type unknown. Function \"POS\", expression " + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType = FieldType2VarType((Args[0] as AldaTec.EkDataField));
          // POS needs two strings; each argument is checked in turn.
          if(opdType != BraviTo.EkDataType.ekdtString) throw
            new Exception("First operand of string type expected in function \"POS\", expression "
            + ishexpr);
          if(!(Args[1] is AldaTec.EkDataField || Args[1] is AldaTec.EkReportVariable))
            throw new Exception(
            "Second operand type unknown. Function \"POS\", expression " + ishexpr);
          if(Args[1] is AldaTec.EkReportVariable) il =
            (Args[1] as AldaTec.EkReportVariable).DataType;
          else  il = FieldType2VarType((Args[1] as AldaTec.EkDataField));
          if(il != BraviTo.EkDataType.ekdtString) throw new
            Exception("Second operand of string type expected in function \"POS\", expression " + ishexpr);
          L1 = new AldaTec.EkReportVariable(this);
          L1.Local = true;
          // The second argument is read first and held in st.
          UDFArg2Var(Args[1],L1,il);
          st = L1.AsString;
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsInteger =
            AldaTec.AldaTec.Pos(L0.AsString,st);
          break;
        //IIF test: the boolean first argument
        case (int)ER.UFUNCT.udfIIFTEST:
          if(!(Args[0] is AldaTec.EkDataField || Args[0] is
          AldaTec.EkReportVariable))
            throw new
              Exception("First operand type unknown. Function \"IIF\", expression "
              + ishexpr);
          if(Args[0] is AldaTec.EkReportVariable)
            opdType = (Args[0] as AldaTec.EkReportVariable).DataType;
          else  opdType =
            FieldType2VarType((Args[0] as AldaTec.EkDataField));
          // IIFTEST requires a boolean first argument and copies its value into UDFResult for the
          // IIF case to read.
          if(opdType != BraviTo.EkDataType.ekdtBoolean) throw
            new Exception("First operand of boolean type expected in function \"IIF\", expression "
            + ishexpr);
          L0 = new AldaTec.EkReportVariable(this);
          L0.Local = true;
          UDFArg2Var(Args[0],L0,opdType);
          (UDFResult as AldaTec.EkReportVariable).AsBoolean =
            L0.AsBoolean;
          break;
        //IIF value if TRUE
        case (int)ER.UFUNCT.udfIIFTRUE:
          // Nothing is computed for the TRUE branch marker in this method.
          break;
        //IIF value if FALSE
        case (int)ER.UFUNCT.udfIIFFALSE:
          // Nothing is computed for the FALSE branch marker either.
          break;

        //Else unknown UDF function code
        default:
          // An unrecognised code is ignored, not reported, and UDFResult is left untouched.
          break;
      }
      // This exit trace is reached only when the case finished without throwing; the exceptions
      // above leave the method before it runs.
      PrintRTI("EXIT DoFunctions");
    }
  }
}
