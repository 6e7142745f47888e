/*
 * Small value types shared by the RTF code: resource kinds, image border settings, a tab record
 * and date orders.
 */
using System;

namespace AldaTec
{
	public enum EkRcTypes:byte
	{
	  rcdata, rcsimple,rcnottext
	}


	public struct EkImageBorder
	{
		public EkImageBorderType BrType;
		public float Width;
		public ushort ColorIndex;
	}
	
	public enum EkImageBorderType:byte
	{
		  brNone = 0,
		  brSingle = 1,
		  brDouble = 2,
		  brThick = 3,
		  brShadow = 4,
		  brDot = 5,
		  brHair = 6,
      /// <summary>
      /// MinValue and MaxValue alias brNone and brHair, so a range check covers all seven border
      /// kinds.
      /// </summary>
      MinValue = brNone,
      MaxValue = brHair, 
	}


  public struct EkOutTabRec
  {
    public Int64 n1;
    public Int64 n2;
    public int id;
  };

  public enum EkDateOrder : byte
  {
    doMDY, doDMY, doYMD
  };

}
