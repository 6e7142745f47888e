/*
 * Keeps font table entries parsed from strings of the form {\fN...}, storing N and the remaining
 * text apart, and tracks the highest N seen. Add takes entries as they stand. AddNew reuses an
 * entry with the same text or appends the font under HighNumber + 1, and either way maps its
 * incoming number to the chosen one through AddRepl.
 */
using System;
using AldaTec;
using RalraFen;
using System.Collections;

namespace RalraFen
{
  public class EKFontStrings : EKReplTable{

    internal EKFontStr []FStrings;
    internal int FCount;
    internal int FHighNumber;
    internal EkStream FOwnerEKS;

    public  int Count{
      get{
	return FCount;
      }
    }


    public int HighNumber{
      get{
	return FHighNumber;
      }
    }

    public EKFontStrings(EkStream Owner){
      FStrings=null;
      FCount = 0;
      FHighNumber = 0;
      FOwnerEKS = Owner;
    }

    protected internal int FindNumber(string s){
      int FindNumberResult = -1;

      for(int ii = 0; ii <= FCount - 1; ++ii)
	{
	  if(FStrings[ii].text == s)
	    {
	      FindNumberResult = ii;
	      break;
	    }
	}
      return FindNumberResult;
    }


    protected internal string GetString(int index)
    {
      string GetStringResult = "";

      if(!((index < 0) || !(index < FCount)))
	{
	  GetStringResult = 
	    "{" + "\\f" 
	    + Convert.ToString(FStrings[index].n)
	    + FStrings[index].text;
	}
      return GetStringResult;
    }

    public string get_strings(int index)
    {
      return GetString(index);
    }

    public bool Add(string s)
    {
      bool AddResult = true;

      int len = s != null ? s.Length : 0;

      // Input of at least six characters is required, starting with {\f and a digit and ending
      // with }; anything else, null included, is rejected with no change.
      if(len < 6)
	AddResult = false;
      else
	if(!(s[0] == '{' && s[1]=='\\' && s[2]=='f' && AldaTec.AldaTec.Digit(s[3]) && s[len - 1] == '}'))
	  AddResult = false;
	else
	  {
	    FCount ++;

	    Array.Resize(ref FStrings,FCount);

	    // Positions are 1-based, as s[ii - 1] shows; for "{\f12Arial;}" ii stops at 6 on 'A', so
	    // the number is "12" from position 4 and the text from position 6 is "Arial;}".
	    int ii = 4;
	    while((ii <= len) && AldaTec.AldaTec.Digit(s[ii - 1])) ii++;

	    string tmpn = AldaTec.AldaTec.Copy(s,4,ii - 4);

	    FStrings[FCount - 1].n = Convert.ToUInt32(tmpn);
	    FStrings[FCount - 1].text = AldaTec.AldaTec.Copy(s,ii,len);

	    if(FStrings[FCount - 1].n > FHighNumber)
	      FHighNumber = (int)FStrings[FCount - 1].n;
	  }

      return AddResult;
    }


    public bool AddNew(string s)
    {
      bool AddNewResult = true;

      int len = s != null ? s.Length : 0;


      if(len < 6)
	AddNewResult = false;
      else
	if (!(s[0] == '{' && s[1]=='\\' && s[2]=='f' && AldaTec.AldaTec.Digit(s[3]) && s[len - 1] == '}'))
	  AddNewResult = false;
	else
	  {
	    int ii = 4;
	    while((ii <= len) && AldaTec.AldaTec.Digit(s[ii - 1])) ii++;

	    string tmpn = AldaTec.AldaTec.Copy(s,4,ii - 4);
	    EKFontStr emp = new EKFontStr();
	    emp.n = Convert.ToUInt32(tmpn);
	    emp.text = AldaTec.AldaTec.Copy(s,ii,len);

	    // ks keeps the incoming number, since emp.n is overwritten below.
	    int ks = (int)emp.n;
	    int k = FindNumber(emp.text); // Значение совпадает -- совпадают семейство и альтернативное имя

	    if(k == -1)
	      {
		FCount ++;

		Array.Resize(ref FStrings,FCount);

		// Because Add raises FHighNumber for every existing font, a new font is numbered above all
		// of them; with existing 0, 1 and 5, an unmatched incoming \f2 becomes 6 and 2 maps to 6.
		FHighNumber ++;
		emp.n = (uint)FHighNumber;

		FStrings[FCount - 1] = emp;

	      }
	    else
	      {
		emp.n = FStrings[k].n;
	      }
	    AddRepl(ks,(int)emp.n);
	  }

      return AddNewResult;
    }

    public void AddFromList(ArrayList LS)
    {
      // Items that are not strings become null through as and are rejected by Add.
      for(int ii = 0; ii <= LS.Count - 1; ++ii)
	{
	  Add(LS[ii] as string);
	}
    }

    public override void Destroy()
    {
      if(this.Disposed_)
	return;
      base.Destroy();
      FStrings = null;
      Disposed_ = true;
    }

  }
}
