/*
 * Stores one report variable as a name, a type tag and a value kept as text, and converts that
 * text to and from strings, numbers, dates and booleans. Numbers are stored with '.' as the
 * decimal separator. The setters swap the owning report's separator for '.', and the string and
 * float getters swap it back, so the stored text does not depend on the report's settings. Boolean
 * texts come from the owner's FTrueValue and FFalseValue when these differ. Every typed setter
 * also sets the type tag, while the typed getters read FValue whatever the tag says.
 */
namespace AldaTec
{
    using BraviTo;
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class EkReportVariable
    {
        /// <summary>
        /// Null for a variable with no report; each owner-dependent step then falls back to '.',
        /// the invariant format, or "True"/"False".
        /// </summary>
        internal EkBaseReport FOwnerBaseReport;
        internal string FVarName;
        internal bool FLocal;
        internal string FValue;
        internal EkDataType FDataType;

        protected internal EkBaseReport OwnerBaseReport
        {
            get
            {
                return FOwnerBaseReport;
            }
        }
        // the owner's number settings; "." and the invariant format for a variable without a report
        internal NumberFormatInfo NumberFormat()
        {
            return OwnerBaseReport != null ? OwnerBaseReport.NumberFormat() : CultureInfo.InvariantCulture.NumberFormat;
        }
        /// <summary>
        /// The fallback "." turns every separator swap into a no-op for a variable without a
        /// report.
        /// </summary>
        internal string DecimalSeparator()
        {
            return OwnerBaseReport != null ? OwnerBaseReport.DecimalSeparator : ".";
        }
        [Browsable(false)]
        public bool Local
        {
            get
            {
                return FLocal;
            }
            set
            {
                this.SetLocal(value);
            }
        }
        [Browsable(false)]
        public string AsString
        {
            get
            {
                return GetAsString();
            }
            set
            {
                SetAsString(value);
            }
        }
        [Browsable(false)]
        public double AsFloat
        {
            get
            {
                return GetAsFloat();
            }
            set
            {
                SetAsFloat(value);
            }
        }
        [Browsable(false)]
        public long AsInteger
        {
            get
            {
                return GetAsInteger();
            }
            set
            {
                SetAsInteger(value);
            }
        }
        [Browsable(false)]
        public int AsInt32
        {
            get
            {
                return GetAsInt32();
            }
            set
            {
                SetAsInt32(value);
            }
        }
        [Browsable(false)]
        public DateTime AsDate
        {
            get
            {
                return GetAsDate();
            }
            set
            {
                SetAsDate(value);
            }
        }
        [Browsable(false)]
        public DateTime AsDateTime
        {
            get
            {
                return GetAsDateTime();
            }
            set
            {
                SetAsDateTime(value);
            }
        }
        [Browsable(false)]
        public bool AsBoolean
        {
            get
            {
                return GetAsBoolean();
            }
            set
            {
                SetAsBoolean(value);
            }
        }
        [Browsable(false)]
        public string Name
        {
            get
            {
                return FVarName;
            }
        }
        [Browsable(false)]
        public string Value
        {
            get
            {
                return FValue;
            }
        }
        [Browsable(false)]
        public EkDataType DataType
        {
            get
            {
                return GetDataType();
            }
            set
            {
                this.SetDataType(value);
            }
        }
        [Browsable(false)]
        public string DataTypeText
        {
            get
            {
                return GetDataTypeText();
            }
        }
        [Browsable(false)]
        public int DataTypeNumber
        {
            get
            {
                return GetDataTypeNumber();
            }
        }

        /// <summary>
        /// A variable without an owner report starts as local.
        /// </summary>
        public EkReportVariable(EkBaseReport VarOwner)
            : base()
        {
            this.FOwnerBaseReport = VarOwner;
            this.FVarName = "";
            this.FLocal = VarOwner == null;
            this.FValue = "";
            this.FDataType = EkDataType.ekdtUnknown;
        }

        public EkReportVariable(EkBaseReport VarOwner, string Name, string Value, EkDataType DataType)
            : base()
        {
            this.FOwnerBaseReport = VarOwner;
            this.FVarName = Name;
            this.FLocal = VarOwner == null;
            this.FValue = Value;
            this.FDataType = DataType;
        }
        /// <summary>
        /// Leaves every field at its default, so FVarName and FValue are null rather than the empty
        /// strings of the first constructor.
        /// </summary>
        public EkReportVariable()
        {
        }

        internal EkDataType GetDataType()
        {
            return FDataType;
        }
        internal string GetDataTypeText()
        {
            // Enum values outside the listed cases fall through to "Unknown".
            switch (DataType)
            {
                case EkDataType.ekdtUnknown:
                    return "Unknown";
                case  EkDataType.ekdtString:
                    return "String";
                case EkDataType.ekdtNumber:
                    return "Number";
                case EkDataType.ekdtBoolean:
                    return "Boolean";
                case EkDataType.ekdtDateTime:
                    return "DateTime";
             }
                return "Unknown";
        }

        internal int GetDataTypeNumber()
        {
           return AldaTec.DataType2Int(DataType);
        }
        internal void SetDataType(EkDataType Value)
        {
           this.FDataType = Value;
        }
        protected internal string GetAsString()
        {
                string Result = this.FValue;
                string MDecimalEr = DecimalSeparator();

                // Only numbers and date-times are reformatted; any other type returns the stored
                // text as is.
                switch (DataType)
                {
                    case EkDataType.ekdtNumber:
                        // Example with a "," separator: stored "1234.5" becomes "1234,5". Only the
                        // first '.' is replaced, and AldaTec.Pos is used as 1-based, with 0
                        // meaning not found.
                        if (string.Compare(MDecimalEr, ".") != 0)
                        {
                            int pos = AldaTec.Pos(".", Result);
                            if (pos > 0)
                            {
                                char[] ca = Result.ToCharArray();
                                ca[pos - 1] = MDecimalEr[0];
                                Result = new string(ca);
                            }
                        }
                        break;
                    case EkDataType.ekdtDateTime:
                        // Text shorter than 12 characters is returned raw, which also keeps the
                        // index 11 test in range.
                        if (Result == null || Result.Length < 12)
                        {
                            break;
                        }
                        // A ',' at index 11 selects the date-and-time reading; otherwise the text
                        // is read as a date and shown in the current culture's short date format.
                        if (Result[11] != ',')
                        {
                            Result = AldaTec.VarStrToDate(Result).ToShortDateString();
                        }
                        else
                        {
                            Result = AldaTec.VarStrToDateTime(Result).ToString();
                        }
                        break;
                }
            return Result;
        }
        protected internal void SetAsString(string Value)
        {
            // Text is stored as given and tagged as a string, so GetAsString later returns it
            // without any separator change.
            this.FValue = Value;
            this.FDataType = EkDataType.ekdtString;
        }
        protected internal double GetAsFloat()
        {
                string sa = this.FValue;
                string MDecimalEr = DecimalSeparator(); 

                string trm = sa.Trim();

                // Blank or whitespace-only text reads as 0.
                if (trm.Length == 0)
                {
                    sa = "0";
                }

                // The stored '.' becomes the owner's separator before parsing with the owner's
                // NumberFormat; with "," as separator, "2.5" is parsed as "2,5".
                if (string.Compare(MDecimalEr, ".") != 0)
                {
                    int pos = AldaTec.Pos(".", sa);
                    if (pos > 0)
                    {
                        char[] ca = sa.ToCharArray();
                        ca[pos - 1] = MDecimalEr[0];
                        sa = new string(ca);
                    }
                }

                return Convert.ToDouble(sa, NumberFormat());
        }

        protected internal void SetAsFloat(double Value)
        {
                // Going through decimal keeps exponent notation out of the text and rounds to at
                // most 15 significant digits; NaN, infinity and values beyond decimal's range make
                // the decimal constructor throw OverflowException.
                string sa = Convert.ToString(new decimal(Value), NumberFormat());
                string MDecimalEr = DecimalSeparator(); 
            
                // Turns the owner's separator back into '.', so with "," the text "2,5" is stored
                // as "2.5".
                if (string.Compare(MDecimalEr,".") != 0)
                {
                    int pos = AldaTec.Pos(MDecimalEr, sa);
                    if (pos > 0)
                    {
                        char[] ca = sa.ToCharArray();
                        ca[pos - 1] = '.';
                        sa = new string(ca);
                    }
                }
                this.FValue = sa;
                this.FDataType = EkDataType.ekdtNumber;
        }

        protected internal long GetAsInteger()
        {
                string sa = this.FValue;
                string trm = sa.Trim();
                // Blank text reads as 0. A stored fraction such as "3.5" makes Convert.ToInt64
                // throw FormatException, because no separator handling happens here.
                if (trm.Length == 0)
                {
                    sa = "0";
                }
                return Convert.ToInt64(sa);

        }

        protected internal void SetAsInteger(long Value)
        {
            this.FValue = Convert.ToString(Value);
            this.FDataType = EkDataType.ekdtNumber;
        }

        protected internal int GetAsInt32()
        {
                string sa = this.FValue;
                string trm = sa.Trim();
                // Same blank-as-0 rule as GetAsInteger; values beyond the int range throw
                // OverflowException.
                if (trm.Length == 0)
                {
                    sa = "0";
                }
                return Convert.ToInt32(sa);

        }
        protected internal void SetAsInt32(int Value)
        {
                this.FValue = Convert.ToString(Value);
                this.FDataType = EkDataType.ekdtNumber;
        }
        protected internal DateTime GetAsDate()
        {
                return AldaTec.VarStrToDate(this.FValue);
        }
        protected internal void SetAsDate(DateTime Value)
        {
                // Dates and date-times share the ekdtDateTime tag; GetAsString tells them apart by
                // the form of the stored text.
                this.FValue = AldaTec.DateToVarStr(Value);
                this.FDataType = EkDataType.ekdtDateTime;
        }
        protected internal DateTime GetAsDateTime()
        {
                return AldaTec.VarStrToDateTime(this.FValue);
        }
        protected internal void SetAsDateTime(DateTime Value)
        {
                this.FValue = AldaTec.DateTimeToVarStr(Value);
                this.FDataType = EkDataType.ekdtDateTime;
        }
        protected internal bool GetAsBoolean()
        {
                string sa = this.FValue;
                bool Result = false;
                // True when the text equals the owner's FTrueValue exactly or equals "true" in any
                // letter case; every other text, including the owner's FFalseValue, reads as
                // false.
                if ((OwnerBaseReport != null && string.Compare(sa, OwnerBaseReport.FTrueValue) == 0) || string.Compare(sa.ToUpper(), "TRUE") == 0)
                {
                    Result = true;
                }

                return Result;
        }
        protected internal void SetAsBoolean(bool Value)
        {
                EkBaseReport baO = OwnerBaseReport;
                string sa = baO == null ? "" : (Value == true ? baO.FTrueValue : baO.FFalseValue);

                // With no owner, or with equal true and false texts that could not be told apart
                // when read back, the fixed words "True" and "False" are stored. Example: owner
                // texts "Y" and "N" store "Y" for true.
                if (baO == null || string.Compare(baO.FTrueValue, baO.FFalseValue) == 0)
                {
                    sa = (Value == true ? "True" : "False");
                }

               this.FValue = sa;
               this.FDataType = EkDataType.ekdtBoolean;
        }
 
        protected internal void SetLocal(bool Value)
        {
            // Setting the same locality does nothing; an actual change discards the value and
            // resets the type to unknown.
            if (this.FLocal == Value)
            {
                return;
            }

            this.FLocal = Value;
            this.FValue = "";
            this.FDataType = EkDataType.ekdtUnknown;
        }

        public void ChangeVarName(string NewVarName)
        {
            // Renames only this object; the value and type are kept.
            this.FVarName = NewVarName;
        }
    }
}
