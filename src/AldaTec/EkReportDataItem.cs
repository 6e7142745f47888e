/*
 * Wraps one of seven ADO.NET data shapes behind a single row cursor, and keeps an alias-keyed list
 * of such cursors. SetSource stores a numeric code for the shape in FSourceType, and most readers
 * and navigation methods switch on that code. Position is the cursor. Table, view and array shapes
 * index rows by it, and single-row shapes count any position above zero as past the end. An
 * IDataReader moves only through Next, and FLastReadResult gives its end test. On insertion,
 * EkReportDataCollection rejects a second item whose non-empty alias matches one already held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using System.ComponentModel;

namespace AldaTec
{
    public class EkReportDataItem
    {
        /// <summary>
        /// The wrapped data object; after a successful SetSource its concrete type matches
        /// FSourceType.
        /// </summary>
        internal object FSource;
        /// <summary>
        /// Zero-based row cursor. It may equal the row count, which Eof treats as past the end, and
        /// it is not range-checked when set through Position.
        /// </summary>
        internal int FPosition;
        internal string FAlias;
        /// <summary>
        /// Shape code set by SetSource: 0 DataTable, 1 DataView, 2 DataRow[], 3 DataRowView[], 4
        /// DataRow, 5 DataRowView, 6 IDataReader, -1 none.
        /// </summary>
        internal int FSourceType;
        /// <summary>
        /// Result of the last IDataReader.Read made by Next; it starts true so that a fresh reader
        /// source does not test as ended.
        /// </summary>
        internal bool FLastReadResult;

        [Browsable(false)]
        public object Source { get { return FSource; } set { SetSource(value); } }

        [Browsable(false)]
        public int Position { get { return FPosition; } set { FPosition = value; } }

        [Browsable(false)]
        public string Alias { get { return FAlias; } set { SetAlias(value); } }

        [Browsable(false)]
        public int SourceType { get { return FSourceType; } }


        public EkReportDataItem()
            : base()
        {
            FSource = null;
            FPosition = 0;
            FAlias = "";
            FSourceType = -1;
            FLastReadResult = true;
        }

        protected internal void SetSource(object Value)
        {
            // The code and cursor are reset first, so a rejected value leaves FSourceType at -1
            // and every switch in the class falls through to its default result.
            FSourceType = -1;
            FPosition = 0;
            if (Value is DataTable)
            {
                FSource = Value;
                FSourceType = 0;
            }
            if (Value is DataView)
            {
                FSource = Value;
                FSourceType = 1;
            }
            if (Value is DataRow[])
            {
                FSource = Value;
                FSourceType = 2;
            }
            if (Value is DataRowView[])
            {
                FSource = Value;
                FSourceType = 3;
            }
            if (Value is DataRow)
            {
                FSource = Value;
                FSourceType = 4;
            }
            if (Value is DataRowView)
            {
                FSource = Value;
                FSourceType = 5;
            }
            if (Value is IDataReader)
            {
                FSource = Value;
                FSourceType = 6;
            }
            // Only unmatched values reach here, including null, because every is-test is false for
            // null; both branches throw.
            if (FSourceType == -1)
            {
                if (Value != null)
                {
                    throw new Exception(Value.GetType().ToString() + " is not a valid type for ReportData");
                }
                else
                {
                    throw new Exception("Null is not a valid type for ReportData");
                }
            }
        }

        protected internal void SetAlias(string Value)
        {
            // Compares the raw argument with the stored, already normalized alias; when they
            // differ the trimmed upper-case form is kept, e.g. " orders" becomes "ORDERS", the
            // form FindAlias matches against.
            if (String.Compare(FAlias, Value) != 0)
            {
                FAlias = Value.Trim().ToUpper();
            }
        }


        /// <summary>
        /// Returns the named column's value at the current row. Past the end it returns
        /// AldaTec.EmptyValue for the column's type instead of indexing out of range. Single-row
        /// and reader shapes ignore Position and read the row or record they hold.
        /// </summary>
        public object GetItemByName(string ColumnName)
        {
            object ret = null;
            if (Eof())
            {
                ret = AldaTec.EmptyValue(GetColumnType(ColumnName));
            }
            else
            {
                // An unset source (code -1) matches no case, so the result stays null.
                switch (SourceType)
                {
                    case 0:
                        ret = (Source as DataTable).Rows[Position][ColumnName];
                        break;
                    case 1:
                        ret = (Source as DataView)[Position][ColumnName];
                        break;
                    case 2:
                        ret = (Source as DataRow[])[Position][ColumnName];
                        break;
                    case 3:
                        ret = (Source as DataRowView[])[Position][ColumnName];
                        break;
                    case 4:
                        // Single-row sources are read without Position; Eof above has already
                        // diverted any read once Position exceeds 0.
                        ret = (Source as DataRow)[ColumnName];
                        break;
                    case 5:
                        ret = (Source as DataRowView)[ColumnName];
                        break;
                    case 6:
                        // The reader is read as an IDataRecord, so the result comes from whatever
                        // record its last Read made current.
                        ret = (Source as IDataRecord)[ColumnName];
                        break;
                }
            }
            return ret;
        }


        /// <summary>
        /// Ordinal twin of GetItemByName, used by EkDataField.GetValue, with the same end-of-data
        /// fallback and per-shape lookups.
        /// </summary>
        public object GetItemByIndex(int Index)
        {
            object ret = null;
            if (Eof())
            {
                ret = AldaTec.EmptyValue(GetColumnType(Index));
            }
            else
            {
                switch (SourceType)
                {
                    case 0:
                        ret = (Source as DataTable).Rows[Position][Index];
                        break;
                    case 1:
                        ret = (Source as DataView)[Position][Index];
                        break;
                    case 2:
                        ret = (Source as DataRow[])[Position][Index];
                        break;
                    case 3:
                        ret = (Source as DataRowView[])[Position][Index];
                        break;
                    case 4:
                        ret = (Source as DataRow)[Index];
                        break;
                    case 5:
                        ret = (Source as DataRowView)[Index];
                        break;
                    case 6:
                        ret = (Source as IDataRecord)[Index];
                        break;
                }
            }
            return ret;
        }


        /// <summary>
        /// Resolves the named column's type from the schema. Array shapes use the first element's
        /// table, so an empty array gives null. Reader sources match the name by a linear,
        /// case-insensitive scan and return null when no field matches.
        /// </summary>
        public Type GetColumnType(string ColumnName)
        {
            Type ret = null;
            switch (SourceType)
            {
                case 0:
                    ret = (Source as DataTable).Columns[ColumnName].DataType;
                    break;
                case 1:
                    ret = (Source as DataView).Table.Columns[ColumnName].DataType;
                    break;
                case 2:
                    ret = (Source as DataRow[]).Length == 0 ? null : (Source as DataRow[])[0].Table.Columns[ColumnName].DataType;
                    break;
                case 3:
                    ret = (Source as DataRowView[]).Length == 0 ? null : (Source as DataRowView[])[0].DataView.Table.Columns[ColumnName].DataType;
                    break;
                case 4:
                    ret = (Source as DataRow).Table.Columns[ColumnName].DataType;
                    break;
                case 5:
                    ret = (Source as DataRowView).DataView.Table.Columns[ColumnName].DataType;
                    break;
                case 6:
                    IDataReader dataReader = (IDataReader)Source;
                    int low = 0;
                    int high = dataReader.FieldCount - 1;
                    int i0 = low;
                    int i1 = (i0);
                    // The scan covers ordinals 0 to FieldCount - 1 and is skipped when the reader
                    // has no fields.
                    if (i1 <= high)
                    {
                        int toVal0_high = high + 1;
                        for (; i1 != toVal0_high; i1++)
                        {
                            // Both names are upper-cased before comparing, so "Total" matches a
                            // field named "TOTAL".
                            if (String.Compare(dataReader.GetName(i1).ToUpper(), ColumnName.ToUpper()) == 0)
                            {
                                ret = dataReader.GetFieldType(i1);
                                break;
                            }
                        }
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Ordinal variant: readers are asked for the field type directly, and empty arrays again
        /// give null.
        /// </summary>
        public Type GetColumnType(int Index)
        {
            Type ret = null;
            switch (SourceType)
            {
                case 0:
                    ret = (Source as DataTable).Columns[Index].DataType;
                    break;
                case 1:
                    ret = (Source as DataView).Table.Columns[Index].DataType;
                    break;
                case 2:
                    ret = (Source as DataRow[]).Length == 0 ? null : (Source as DataRow[])[0].Table.Columns[Index].DataType;
                    break;
                case 3:
                    ret = (Source as DataRowView[]).Length == 0 ? null : (Source as DataRowView[])[0].DataView.Table.Columns[Index].DataType;
                    break;
                case 4:
                    ret = (Source as DataRow).Table.Columns[Index].DataType;
                    break;
                case 5:
                    ret = (Source as DataRowView).DataView.Table.Columns[Index].DataType;
                    break;
                case 6:
                    ret = (Source as IDataReader).GetFieldType(Index);
                    break;
            }
            return ret;
        }


        /// <summary>
        /// True only at the first row, whatever the shape, so a reader stays at Bof until its first
        /// Next.
        /// </summary>
        public bool Bof()
        {
            return Position == 0;
        }

        /// <summary>
        /// End test used by the readers and Next. Row collections compare Position with the row
        /// count; e.g. a 3-row table ends once Position reaches 3. Single-row shapes end once
        /// Position exceeds 0, and readers rely on the last Read result. A code of -1 gives false.
        /// </summary>
        public bool Eof()
        {
            bool ret = false;
            switch (SourceType)
            {
                case 0:
                    ret = Position >= (Source as DataTable).Rows.Count;
                    break;
                case 1:
                    ret = Position >= (Source as DataView).Count;
                    break;
                case 2:
                    ret = Position >= ((Source as DataRow[])==null ? 0 : (Source as DataRow[]).Length);
                    break;
                case 3:
                    ret = Position >= ((Source as DataRowView[])==null ? 0 : (Source as DataRowView[]).Length);
                    break;
                case 4:
                    ret = Position > 0;
                    break;
                case 5:
                    ret = Position > 0;
                    break;
                case 6:
                    ret = !FLastReadResult;
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Returns the zero-based ordinal of a column, or -1 when it is absent, an array shape is
        /// empty or no source is set. Readers use the same case-insensitive scan as GetColumnType.
        /// </summary>
        public int IndexOf(string ColumnName)
        {
            int ret = -1;
            switch (SourceType)
            {
                case 0:
                    ret = (Source as DataTable).Columns.IndexOf(ColumnName);
                    break;
                case 1:
                    ret = (Source as DataView).Table.Columns.IndexOf(ColumnName);
                    break;
                case 2:
                    ret = (Source as DataRow[]).Length == 0 ? -1 : (Source as DataRow[])[0].Table.Columns.IndexOf(ColumnName);
                    break;
                case 3:
                    ret = (Source as DataRowView[]).Length == 0 ? -1 : (Source as DataRowView[])[0].DataView.Table.Columns.IndexOf(ColumnName);
                    break;
                case 4:
                    ret = (Source as DataRow).Table.Columns.IndexOf(ColumnName);
                    break;
                case 5:
                    ret = (Source as DataRowView).DataView.Table.Columns.IndexOf(ColumnName);
                    break;
                case 6:
                    IDataReader dataReader = (IDataReader)Source;
                    int low = 0;
                    int high = dataReader.FieldCount - 1;
                    int i0 = low;
                    int i1 = (i0);
                    if (i1 <= high)
                    {
                        int toVal0_high = high + 1;
                        for (; i1 != toVal0_high; i1++)
                        {
                            if (String.Compare(dataReader.GetName(i1).ToUpper(), ColumnName.ToUpper()) == 0)
                            {
                                // The first matching ordinal wins and the scan stops there.
                                ret = i1;
                                break;
                            }
                        }
                    }
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Column count taken from the schema; 0 for an empty array shape or an unset source.
        /// </summary>
        public int ColumnsCount()
        {
            int ret = 0;
            switch (SourceType)
            {
                case 0:
                    ret = (Source as DataTable).Columns.Count;
                    break;
                case 1:
                    ret = (Source as DataView).Table.Columns.Count;
                    break;
                case 2:
                    ret = (Source as DataRow[]).Length == 0 ? 0 : (Source as DataRow[])[0].Table.Columns.Count;
                    break;
                case 3:
                    ret = (Source as DataRowView[]).Length == 0 ? 0 : (Source as DataRowView[])[0].DataView.Table.Columns.Count;
                    break;
                case 4:
                    ret = (Source as DataRow).Table.Columns.Count;
                    break;
                case 5:
                    ret = (Source as DataRowView).DataView.Table.Columns.Count;
                    break;
                case 6:
                    ret = (Source as IDataRecord).FieldCount;
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Rewinds to the first row. Reader sources are forward-only here, so they throw an error
        /// naming the item's alias.
        /// </summary>
        public void First()
        {
            if (SourceType == 6)
            {
                throw new Exception("EkReportDataItem \"" + Alias.Trim() + "\" with IDataReader source type does not support First method.");
            }
            Position = 0;
        }

        /// <summary>
        /// Advances one row unless already at the end, so Next never moves Position past the row
        /// count; e.g. a 2-row view goes 0, 1, 2 and then stays at 2.
        /// </summary>
        public void Next()
        {
            if (!Eof())
            {
                Position = Position + 1;
                // For readers Position only counts advances; Read moves the record and its result
                // becomes the end flag that Eof reports.
                if (SourceType == 6)
                {
                    FLastReadResult = (Source as IDataReader).Read();
                }
            }
        }

        /// <summary>
        /// Steps back one row and stops at 0; readers cannot move backward, so they throw.
        /// </summary>
        public void Prior()
        {
            if (SourceType == 6)
            {
                throw new Exception("EkReportDataItem \"" + Alias.Trim() + "\" with IDataReader source type does not support Prior method.");
            }
            if (Position > 0)
            {
                Position = Position - 1;
            }
        }

        /// <summary>
        /// Moves to the final row: count - 1 for row collections and 0 for single rows; readers
        /// throw.
        /// </summary>
        public void Last()
        {
            switch (SourceType)
            {
                case 0:
                    Position = (Source as DataTable).Rows.Count - 1;
                    break;
                case 1:
                    Position = (Source as DataView).Count - 1;
                    break;
                case 2:
                    Position = ((Source as DataRow[]) == null ? 0 : (Source as DataRow[]).Length) - 1;
                    break;
                case 3:
                    Position = ((Source as DataRowView[]) == null ? 0 : (Source as DataRowView[]).Length) - 1;
                    break;
                case 4:
                    Position = 0;
                    break;
                case 5:
                    Position = 0;
                    break;
                case 6:
                    throw new Exception("EkReportDataItem \"" + Alias.Trim() + "\" with IDataReader source type does not support Last method.");
            }
            // An empty collection yields -1 above. Clamping to 0 keeps Position non-negative, and
            // Eof still reports true because 0 is not less than a count of 0.
            if (Position < 0)
            {
                Position = 0;
            }
        }

        public void Free()
        {
        }
    } 

    /// <summary>
    /// Typed list of report data items. CollectionBase sends inserts, replacements and validation
    /// made through List to the overrides below, so every item added through these members must be
    /// an EkReportDataItem.
    /// </summary>
    public class EkReportDataCollection : System.Collections.CollectionBase
    {
        [Browsable(false)]
        public EkReportDataItem this[int Index] { get { return GetItem(Index); } set { SetItem(Index, value); } }

        public EkReportDataCollection()
            : base()
        {
        }

        internal EkReportDataItem GetItem(int Index)
        {
            return (EkReportDataItem)List[Index];
        }

        internal void SetItem(int Index, EkReportDataItem Value)
        {
            List[Index] = Value;
        }

        internal void VerifyType(object Value)
        {
            if (!(Value is EkReportDataItem))
            {
                throw new ArgumentException("Invalid Report Data Type - EkReportDataItem item expected");
            }
        }

        /// <summary>
        /// Runs before the item is stored, so a duplicate non-empty alias throws here and leaves
        /// the list unchanged. The type check comes before the cast, so a wrong type raises the
        /// ArgumentException rather than a cast error.
        /// </summary>
        protected override void OnInsert(int Index, Object Value)
        {
            base.OnInsert(Index, Value);
            VerifyType(Value);
            CheckExceptionExistingName(((EkReportDataItem)(Value)).Alias);
        }

        protected override void OnRemove(int Index, Object Value)
        {
            base.OnRemove(Index, Value);
        }

        /// <summary>
        /// Replacement checks only the type, so assigning through the indexer does not test alias
        /// uniqueness.
        /// </summary>
        protected override void OnSet(int Index, Object OldValue, Object NewValue)
        {
            base.OnSet(Index, OldValue, NewValue);
            VerifyType(NewValue);
        }

        protected override void OnValidate(Object Value)
        {
            base.OnValidate(Value);
            VerifyType(Value);
        }

        public Int32 Add(EkReportDataItem Value)
        {
            return List.Add(Value);
        }

        /// <summary>
        /// Each typed Add sets Source before Alias, so an unsupported source throws in SetSource
        /// before anything is added; the normalized alias then passes through OnInsert's duplicate
        /// check.
        /// </summary>
        public int Add(DataTable Source, string Alias)
        {
            EkReportDataItem newItem = new EkReportDataItem();
            newItem.Source = Source;
            newItem.Alias = Alias;
            return List.Add(newItem);
        }

        public int Add(DataView Source, string Alias)
        {
            EkReportDataItem newItem = new EkReportDataItem();
            newItem.Source = Source;
            newItem.Alias = Alias;
            return List.Add(newItem);
        }

        public int Add(DataRow[] Source, string Alias)
        {
            EkReportDataItem newItem = new EkReportDataItem();
            newItem.Source = Source;
            newItem.Alias = Alias;
            return List.Add(newItem);
        }

        public int Add(DataRowView[] Source, string Alias)
        {
            EkReportDataItem newItem = new EkReportDataItem();
            newItem.Source = Source;
            newItem.Alias = Alias;
            return List.Add(newItem);
        }

        public int Add(DataRow Source, string Alias)
        {
            EkReportDataItem newItem = new EkReportDataItem();
            newItem.Source = Source;
            newItem.Alias = Alias;
            return List.Add(newItem);
        }

        public int Add(DataRowView Source, string Alias)
        {
            EkReportDataItem newItem = new EkReportDataItem();
            newItem.Source = Source;
            newItem.Alias = Alias;
            return List.Add(newItem);
        }

        public int Add(IDataReader Source, string Alias)
        {
            EkReportDataItem newItem = new EkReportDataItem();
            newItem.Source = Source;
            newItem.Alias = Alias;
            return List.Add(newItem);
        }

        public Int32 IndexOf(EkReportDataItem Value)
        {
            return List.IndexOf(Value);
        }

        /// <summary>
        /// Linear, first-match search by alias. The argument is upper-cased and trimmed into the
        /// form SetAlias stores, so "  sales" finds an item aliased "Sales". Returns -1 when
        /// nothing matches or the list is empty.
        /// </summary>
        public int FindAlias(string Value)
        {
            Value = Value.ToUpper().Trim();
            int ret = -1;
            object obj;
            int low = 0;
            int high = Count - 1;
            int i0 = low;
            int i1 = (i0);
            // The do-while needs this guard; without it an empty list would read this[0].
            if (i1 <= high)
            {
                int toVal0_high = high + 1;
                do
                {
                    obj = this[i1].Alias;
                    if ((obj != null) && (String.Compare(Value, (string)obj) == 0))
                    {
                        ret = i1;
                        break;
                    }
                    i1++;
                }
                while (i1 != toVal0_high);
            }
            return ret;
        }

        public void Insert(int Index, EkReportDataItem Value)
        {
            List.Insert(Index, Value);
        }

        public void Remove(EkReportDataItem Value)
        {
            List.Remove(Value);
        }

        /// <summary>
        /// Throws when a non-empty alias already exists. String.Compare(Value, "") &gt; 0 holds for
        /// any non-empty string and fails for "" and null, so items without an alias may repeat.
        /// </summary>
        public void CheckExceptionExistingName(string Value)
        {
            if (String.Compare(Value, "") > 0)
            {
                if (FindAlias(Value) > -1)
                {
                    throw new Exception("Data alias with name " + Value + " already exists");
                }
            }
        }

        public Boolean Contains(EkReportDataItem Value)
        {
            return List.Contains(Value);
        }
    
    }
    
    
}
