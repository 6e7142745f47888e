/*
 * Groups nine public fields describing one row entry into a struct, with a constructor that copies
 * each argument into the field of the same name without checks.
 */
namespace AldaTec
{
    using BraviTo;

    /// <summary>
    /// Being a struct, it is copied on assignment, so changing a copy leaves the original as it
    /// was.
    /// </summary>
    public struct EkRowContent
    {
        public string stestf;
        public string Dalias;
        public string Field;
        public string sout;
        public int NField;
        public EkFieldFormat fmt;
        public EkRcTypes ftype;
        public EkRcTypes DefinedType;
        public bool Defined;

        public EkRowContent(string stestf, string Dalias, string Field, string sout, int NField, EkFieldFormat fmt, EkRcTypes ftype, EkRcTypes DefinedType, bool Defined)
        {
            this.stestf = stestf;
            this.Dalias = Dalias;
            this.Field = Field;
            this.sout = sout;
            this.NField = NField;
            this.fmt = fmt;
            this.ftype = ftype;
            this.DefinedType = DefinedType;
            this.Defined = Defined;
        }
    }

}
