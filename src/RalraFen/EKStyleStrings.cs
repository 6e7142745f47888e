/*
 * Keeps stylesheet entries split into a kind, a style number and the remaining text, and merges
 * styles from another document. Add loads entries as they stand and tracks the highest number.
 * AddNew reuses a matching entry or appends one numbered HighNumber + 1 and flagged isnew,
 * recording the incoming-to-assigned pair through AddRepl. CorrectNewStyles later rewrites the
 * numbers inside the flagged entries, so it follows the AddNew calls and needs the owner's font
 * and colour tables already filled.
 */
using System;
using AldaTec;
using RalraFen;

namespace RalraFen
{
  public class EKStyleStrings: EKReplTable{

    public  int HighNumber{
      get{
        return FHighNumber;
      }
    }


    internal EKStyleStr []FStrings;
    internal int FCount;
    internal int FHighNumber;
    internal EkStream FOwnerEKS;

    public  int Count{
      get{
        return FCount;
      }
    }

    public  EKStyleStrings(EkStream Owner){
      FStrings=null;
      FCount = 0;
      FHighNumber = 0;
      FOwnerEKS = Owner;
    }


    /// <summary>
    /// Strips the brace and style keyword from s, returns the number as text and sets tp to 1 for
    /// \s, 2 for \cs, 3 for \ds, 4 for \ts, with or without \*. Without such a keyword the style
    /// counts as kind 1 number "0", so "{\ql Normal;}" is kept as "\ql Normal;}" and GetString
    /// writes it back as "{\s0\ql Normal;}". Input under six characters returns "0" with tp 0 and s
    /// unchanged.
    /// </summary>
    protected internal string CutNumber(ref string s, ref byte tp){

      string CutNumber_result = "0";

      int len = s != null ?s.Length:0;

      if(len < 6){
	CutNumber_result = "0";
	tp = 0;
      }
      else
	{
	int jj = 0;

	if(s[1]=='\\' && s[2]=='s'){
	  jj = 4;
	  tp = 1;
	}
	else
	  if(AldaTec.AldaTec.Copy(s,2, 5) == "\\*\\cs" 
	     || AldaTec.AldaTec.Copy(s,2, 5) == "\\*\\ds" 
	     || AldaTec.AldaTec.Copy(s,2, 5) == "\\*\\ts")
	    {
	      jj = 7;
	      if(s[4]=='c') tp = 2;
	      if(s[4]=='d') tp = 3;
	      if(s[4]=='t') tp = 4;
	    }
	  else
	    if(AldaTec.AldaTec.Copy(s,2, 3) == "\\cs" 
	       || AldaTec.AldaTec.Copy(s,2, 3) == "\\ds"
	       || AldaTec.AldaTec.Copy(s,2, 3) == "\\ts")
	      {
		jj = 5;
		if(s[2]=='c') tp = 2;
		if(s[2]=='d') tp = 3;
		if(s[2]=='t') tp = 4;
	      }
	    else
	      {
		jj = 0;
		CutNumber_result = "0";
		tp = 1;
	      }
	if(jj > 0)
	  {
	    // For "{\s2\ql Heading;}" the digits start at position 4 and j stops at 5, so the number
	    // is "2" and s keeps "\ql Heading;}".
	    int j= jj;
	    while((j <= len) && AldaTec.AldaTec.Digit(s[j-1])) j++;
	    CutNumber_result = AldaTec.AldaTec.Copy(s,jj,j - jj);
	    s = AldaTec.AldaTec.Copy(s,j,len);
	  }
	else
	  s = AldaTec.AldaTec.Copy(s,2,len);
      }
      return CutNumber_result;
    
    }

    /// <summary>
    /// An entry matches when its text equals s once any \snextN is cut from both, so entries
    /// differing only in the next-style number match.
    /// </summary>
    protected internal int FindNumber(string s)
    {
      int FindNumberResult = -1;
      string s1 = s;
      int kk = AldaTec.AldaTec.Pos("\\snext", s1);
      if(kk > 0)
	{
	  int jj = kk + 6;
	  int len = s.Length;
	  while((jj <= len) && AldaTec.AldaTec.Digit(s[jj - 1])) jj++;
	  s1 = AldaTec.AldaTec.Copy(s,1,kk - 1) 
	    + AldaTec.AldaTec.Copy(s,jj,len);
	}
      for(int ii = 0; ii <= FCount-1; ++ii)
	{
	  string s2 = FStrings[ii].text;
	  int ll = AldaTec.AldaTec.Pos("\\snext", s2);
	  // This holds when both strings contain \snext or neither does, so an entry with \snext never
	  // matches one without it.
	  if (!( ((ll <= 0) || (kk <= 0)) &&  !((ll == 0) && (kk == 0)) ))
	    {
	      if(ll > 0)
		{
		  int jj = ll + 6;
		  int len = s2.Length;
		  while((jj <= len) && AldaTec.AldaTec.Digit(s2[jj - 1])) jj++;
		  s2 = AldaTec.AldaTec.Copy(s2,1,ll - 1) 
		    + AldaTec.AldaTec.Copy(s2,jj,len);
		}
	      if(s2 == s1)
		{
		  FindNumberResult = ii;
		  break;
		}
	    }
	}
      return FindNumberResult;
    }




    protected internal string GetString(int index)
    {
      string GetStringResult = "";

      if(!((index < 0) || !(index < FCount)))
	{
	  string tmps = "";

	  switch(FStrings[index].t)
	    {
	    case 0: tmps = "{"; break;
	    case 1: tmps = "{" + "\\s" + Convert.ToString(FStrings[index].n); break;
	    case 2: tmps = "{" + "\\*\\cs" + Convert.ToString(FStrings[index].n); break;
	    case 3: tmps = "{" + "\\ds" + Convert.ToString(FStrings[index].n); break;
	    case 4: tmps = "{" + "\\*\\ts" + Convert.ToString(FStrings[index].n); break;
	    }

	  GetStringResult = tmps + FStrings[index].text;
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

      string ostr = "";
      int ii = 1;

      // Characters below 32, such as line breaks, are dropped first, so an entry split over lines
      // is checked and stored as one string.
      while(ii <= len)
	{
	  if(s[ii - 1] > 31) 	    ostr += s[ii - 1];
	  ii ++;
	}

      s = ostr;
      ostr = "";
      len = s != null ? s.Length : 0;

      if(len < 6)
	AddResult = false;
      else
	if (!(s[0] == '{' && s[len - 2] == ';' && s[len - 1] == '}'))
	  AddResult = false;
	else
	  {
	    FCount ++;

	    Array.Resize(ref FStrings,FCount);

	    byte tmpt=0;

	    string tmpn = CutNumber(ref s, ref tmpt);
	    FStrings[FCount - 1].n = Convert.ToUInt32(tmpn);
	    FStrings[FCount - 1].t = tmpt;
	    FStrings[FCount - 1].text = s;
	    FStrings[FCount - 1].isnew = false;

	    if(FStrings[FCount - 1].n > FHighNumber)
	      FHighNumber = (int)FStrings[FCount - 1].n;
	  }

      return AddResult;
    }

    public bool AddNew(string s)
    {
      bool AddNewResult = true;

      int len = s != null ? s.Length : 0;

      string ostr = "";
      int ii = 1;

      while(ii <= len)
	{
	  if(s[ii - 1] > 31) 	    ostr += s[ii - 1];
	  ii ++;
	}
      s = ostr;
      ostr = "";
      len = s.Length;

      if(len < 6)
	AddNewResult = false;
      else
	if (!(s[0] == '{' && s[len - 2] == ';' && s[len - 1] == '}'))
	  AddNewResult = false;
	else
	  {

	    byte tmpt=0;
	    string tmpn = CutNumber(ref s, ref tmpt);
	    len = s.Length;
	    EKStyleStr emp = new EKStyleStr();
	    emp.n = Convert.ToUInt32(tmpn);
	    emp.t = tmpt;
	    emp.text = s;
	    emp.isnew = true;

	    // Only styles with no \sbasedon or \slink, whose \snext is absent or names the style
	    // itself, may reuse an entry; after cutting "{\s3\snext3 Foo;}" tmpn is "3" and the \snext
	    // digits are "3", so a match is sought, while \snext0 would force a new entry.
	    bool NewNeeded = false;
	    int k = -1;

	    int dd = AldaTec.AldaTec.Pos("\\snext", s);
	    if(!((AldaTec.AldaTec.Pos("\\sbasedon", s) != 0) || (AldaTec.AldaTec.Pos("\\slink", s) != 0)))
	      if((dd == 0))
		NewNeeded = true;
	      else
		{
		  int jj = dd + 6;
		  int j2 = jj;
		  while((jj <= len) && AldaTec.AldaTec.Digit(s[jj - 1])) jj++;
		  if(tmpn == AldaTec.AldaTec.Copy(s,j2,jj - j2))
		    NewNeeded = true;
		}

	    int ks = (int)emp.n;
	    // Incoming font and colour numbers are translated first, so the comparison uses the
	    // report's own numbering.
	    if(NewNeeded)
	      k = FindNumber(CorrectFontsAndColors(emp.text));

	    if(k == -1)
	      {
		FCount ++;
		Array.Resize(ref FStrings,FCount);

		// With HighNumber 15, an unmatched incoming \s2 becomes 16 and the table maps 2 to 16.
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


    // the style text s with its font and colour numbers in the report's numbering
    protected internal string CorrectFontsAndColors(string s)
    {
	      // Each \f followed by a digit is renumbered through the owner's font table; \fs24 is
	      // skipped because a letter follows \f, and \cf2 because the backslash precedes c. The
	      // bound is re-read each pass since a replacement can change the length.
	      for(int jj = 1; jj <= s.Length-2; ++jj)
		{
		  if(s[jj - 1]=='\\' && s[jj]=='f' && AldaTec.AldaTec.Digit(s[jj+1]))
		    {
		      int k1 = jj + 2;
		      int j=k1;
		      int len = s.Length;
		      while((k1 <= len) && AldaTec.AldaTec.Digit(s[k1 - 1])) k1++;
		      int k = Convert.ToInt32(AldaTec.AldaTec.Copy(s,j,k1 - j));
		      int w = FOwnerEKS.FontTable.Old2New(k);
		      s = AldaTec.AldaTec.Copy(s,1,jj - 1) 
			+ "\\f" + Convert.ToString(w).Trim() + AldaTec.AldaTec.Copy(s,k1,len);
		    }
		}

	      for(int jj = 1; jj <= s.Length - 3; ++jj)
		{
		  // If the owner's colour table maps 3 to 7, \cf3 becomes \cf7.
		  if(s[jj - 1]=='\\' && s[jj]=='c' && s[jj+1]=='f' && AldaTec.AldaTec.Digit(s[jj+2]))
		    {
		      int k1 = jj + 3;
		      int j=k1;
		      int len = s.Length;
		      while((k1 <= len) && AldaTec.AldaTec.Digit(s[k1 - 1])) k1++;
		      int k = Convert.ToInt32(AldaTec.AldaTec.Copy(s,j,k1 - j));
		      int w = FOwnerEKS.ColorTable.Old2New(k);
		      s = AldaTec.AldaTec.Copy(s,1,jj - 1) 
			+ "\\cf" + Convert.ToString(w).Trim() + AldaTec.AldaTec.Copy(s,k1,len);
		    }
		}
      return s;
    }

    /// <summary>
    /// Style references map through this table's own Old2New, so every incoming style must already
    /// be added; clearing isnew keeps a second call from mapping them again.
    /// </summary>
    public void CorrectNewStyles()
    {
      int FStyleHighNumber = FStrings.Length;

      for(int ii = 0; ii < FStyleHighNumber; ++ii)
	{

	  if(FStrings[ii].isnew)
	    {
	      string s = CorrectFontsAndColors(FStrings[ii].text);
	      int kk = AldaTec.AldaTec.Pos("\\snext", s);
	      if(kk > 0)
		{
		  int jj = kk + 6;
		  int len = s.Length;
		  while((jj <= len) && AldaTec.AldaTec.Digit(s[jj - 1])) jj++;
		  // Only the first occurrence of each keyword is rewritten, using the digits right after
		  // it.
		  int icur = Convert.ToInt32(AldaTec.AldaTec.Copy(s,kk + 6,jj - (kk + 6)));
		  int inew = Old2New(icur);

		  s = AldaTec.AldaTec.Copy(s,1,kk - 1) 
		    + "\\snext" + Convert.ToString(inew).Trim() + AldaTec.AldaTec.Copy(s,jj,len);
		}

	      kk = AldaTec.AldaTec.Pos("\\sbasedon", s);
	      if(kk > 0)
		{
		  int jj = kk + 9;
		  int len = s.Length;
		  while((jj <= len) && AldaTec.AldaTec.Digit(s[jj - 1])) jj++;
		  int icur = Convert.ToInt32(AldaTec.AldaTec.Copy(s,kk + 9,jj - (kk + 9)));
		  int inew = Old2New(icur);

		  s = AldaTec.AldaTec.Copy(s,1,kk - 1) 
		    + "\\sbasedon" + Convert.ToString(inew).Trim() + AldaTec.AldaTec.Copy(s,jj,len);

		}

	      kk = AldaTec.AldaTec.Pos("\\slink", s);
	      if(kk > 0)
		{
		  int jj = kk + 6;
		  int len = s.Length;
		  while((jj <= len) && AldaTec.AldaTec.Digit(s[jj - 1])) jj++;
		  int icur = Convert.ToInt32(AldaTec.AldaTec.Copy(s,kk + 6,jj - (kk + 6)));
		  int inew = Old2New(icur);

		  s = AldaTec.AldaTec.Copy(s,1,kk - 1) 
		    + "\\slink" + Convert.ToString(inew).Trim() + AldaTec.AldaTec.Copy(s,jj,len);

		}

	      FStrings[ii].text = s;
	      FStrings[ii].isnew = false;
	    }


	}
    }

    public override void Dispose()
    {
	// Repeated calls return at once, and Destroy routes here, so the array is released once.
	if(this.Disposed_)
	  return;
      
	base.Dispose();
	FStrings = null;
	Disposed_ = true;
        return;
    }


    public override void Destroy()
    {
	Dispose();
    }

  }

}
