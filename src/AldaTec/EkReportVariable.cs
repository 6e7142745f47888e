namespace AldaTec
{
    using BraviTo;
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class EkReportVariable
    {
        internal EkBaseReport FOwnerBaseReport;
        internal string FVarName;
        internal bool FLocal;
        internal string FValue;
        internal EkDataType FDataType;

        protected internal EkBaseReport OwnerBaseReport
        {
            get
            {
                EkBaseReport FOwnerBaseReport = this.FOwnerBaseReport;
                return FOwnerBaseReport;
            }
        }
        [Browsable(false)]
        public bool Local
        {
            get
            {
                bool FLocal = this.FLocal;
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
                string AsString = GetAsString();
                return AsString;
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
                double AsFloat = GetAsFloat();
                return AsFloat;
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
                long AsInteger = GetAsInteger();
                return AsInteger;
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
                int AsInt32 = GetAsInt32();
                return AsInt32;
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
                DateTime AsDate = GetAsDate();
                return AsDate;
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
                DateTime AsDateTime = GetAsDateTime();
                return AsDateTime;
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
                bool AsBoolean = GetAsBoolean();
                return AsBoolean;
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
                string FVarName = this.FVarName;
                return FVarName;
            }
        }
        [Browsable(false)]
        public string Value
        {
            get
            {
                string FValue = this.FValue;
                return FValue;
            }
        }
        [Browsable(false)]
        public EkDataType DataType
        {
            get
            {
                EkDataType DataType = GetDataType();
                return DataType;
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
                string DataTypeText = GetDataTypeText();
                return DataTypeText;
            }
        }
        [Browsable(false)]
        public int DataTypeNumber
        {
            get
            {
                int DataTypeNumber = GetDataTypeNumber();
                return DataTypeNumber;
            }
        }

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
        public EkReportVariable()
        {
        }

        internal EkDataType GetDataType()
        {
            EkDataType FDataType = this.FDataType;
            return FDataType;
        }
        internal string GetDataTypeText()
        {
            switch (DataType)
            {
                case EkDataType.ekdtUnknown:
                    string Result1 = "Unknown";
                    return Result1;
                case  EkDataType.ekdtString:
                    string Result2 = "String";
                    return Result2;
                case EkDataType.ekdtNumber:
                    string Result4 = "Number";
                    return Result4;
                case EkDataType.ekdtBoolean:
                    string Result5 = "Boolean";
                    return Result5;
                case EkDataType.ekdtDateTime:
                    string Result8 = "DateTime";
                    return Result8;
             }
                string Result = "Unknown";
                return Result;
        }

        internal int GetDataTypeNumber()
        {
           int Result = AldaTec.DataType2Int(DataType);
           return Result;
        }
        internal void SetDataType(EkDataType Value)
        {
           this.FDataType = Value;
        }
        protected internal string GetAsString()
        {
                string Result = this.FValue;
                string MDecimalEr = OwnerBaseReport != null ? OwnerBaseReport.DecimalSeparator : ".";

                switch (DataType)
                {
                    case EkDataType.ekdtNumber:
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
                        if (Result == null || Result.Length < 12)
                        {
                            break;
                        }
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
            this.FValue = Value;
            this.FDataType = EkDataType.ekdtString;
        }
        protected internal double GetAsFloat()
        {
                string sa = this.FValue;
                string MDecimalEr = OwnerBaseReport != null ? OwnerBaseReport.DecimalSeparator : "."; 

                string trm = sa.Trim();

                if (trm.Length == 0)
                {
                    sa = "0";
                }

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

                double Result = Convert.ToDouble(sa, OwnerBaseReport != null ? OwnerBaseReport.NumberFormat() : CultureInfo.InvariantCulture.NumberFormat);
                return Result;
        }

        protected internal void SetAsFloat(double Value)
        {
                string sa = Convert.ToString(new decimal(Value), OwnerBaseReport != null ? OwnerBaseReport.NumberFormat() : CultureInfo.InvariantCulture.NumberFormat);
                string MDecimalEr = OwnerBaseReport != null ? OwnerBaseReport.DecimalSeparator : "."; 
            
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
                if (trm.Length == 0)
                {
                    sa = "0";
                }
                long Result = Convert.ToInt64(sa);
                return Result;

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
                if (trm.Length == 0)
                {
                    sa = "0";
                }
                int Result = Convert.ToInt32(sa);
                return Result;

        }
        protected internal void SetAsInt32(int Value)
        {
                this.FValue = Convert.ToString(Value);
                this.FDataType = EkDataType.ekdtNumber;
        }
        protected internal DateTime GetAsDate()
        {
                DateTime Result = AldaTec.VarStrToDate(this.FValue);
                return Result;
        }
        protected internal void SetAsDate(DateTime Value)
        {
                this.FValue = AldaTec.DateToVarStr(Value);
                this.FDataType = EkDataType.ekdtDateTime;
        }
        protected internal DateTime GetAsDateTime()
        {
                DateTime Result = AldaTec.VarStrToDateTime(this.FValue);
                return Result;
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

                if (baO == null || string.Compare(baO.FTrueValue, baO.FFalseValue) == 0)
                {
                    sa = (Value == true ? "True" : "False");
                }

               this.FValue = sa;
               this.FDataType = EkDataType.ekdtBoolean;
        }
 
        protected internal void SetLocal(bool Value)
        {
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
            this.FVarName = NewVarName;
        }
    }
}
