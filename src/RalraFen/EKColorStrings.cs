/*
 * Keeps colour table entries, each a string ending in ';', and maps colour numbers from merged
 * input to zero-based positions in this list. Add appends without checking for duplicates. AddNew
 * reuses an identical entry if there is one and appends otherwise, then records the old-to-new
 * pair through the inherited AddRepl. GetString returns an empty string for an index outside
 * 0..Count-1.
 */
using System;
using AldaTec;
using RalraFen;

namespace RalraFen
{
  public class EKColorStrings : EKReplTable{

    internal string[] FStrings;
    internal int FCount;
    internal EkStream FOwnerEKS;

    public  int Count{
      get{
	return FCount;
      }
    }

    public  EKColorStrings(EkStream Owner){
      FStrings=null;
      FCount = 0;
      FOwnerEKS = Owner;
    }


    protected internal int FindNumber(string s)
    {
      int FindNumberResult = -1;

      for(int ii = 0; ii <= FCount - 1; ++ii)
	{
	  if(FStrings[ii] == s)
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
	  GetStringResult = FStrings[index];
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

      // Null or empty input is rejected, and so is any entry that does not end with ';', the RTF
      // colour separator.
      if(len < 1)
	AddResult = false;
      else
	if (s[len - 1] != ';')
	  AddResult = false;
	else
	  {
	    FCount ++;

	    Array.Resize(ref FStrings,FCount);
	    FStrings[FCount - 1] = s;
	  }

      return AddResult;
    }

    public bool AddNew(int oldnumber, string s)
    {
      bool AddNewResult = true;

      int len = s != null ? s.Length : 0;

      if(len < 1)
	AddNewResult = false;
      else
	if (s[len - 1] != ';')
	  AddNewResult = false;
	else
	  {
	    // Matching is exact string comparison, so a colour already present keeps its position;
	    // with two entries stored, a new distinct colour lands at index 2 and oldnumber maps to 2.
	    int k = FindNumber(s);
	    int kk;
	    if(k == -1)
	      {
		FCount ++;

		Array.Resize(ref FStrings,FCount);
		FStrings[FCount - 1] = s;

		kk = FCount - 1;

	      }
	    else
	      {
		kk = k;
	      }
	    AddRepl(oldnumber,kk);
	  }

      return AddNewResult;
    }

    public override void Destroy()
    {
      // Repeated calls return at once, so the base teardown runs only once.
      if(this.Disposed_)
	return;
      base.Destroy();
      FStrings = null;
      Disposed_ = true;
    }

  }

}
