/*
 * Tracks the nested scan (loop) blocks met while a report is processed. EkScans.EnterScan appends
 * one EkScanInfo per scan to a growing array and records, for each nesting level, the 1-based
 * number of the scan last entered there. ExitScan only lowers the level, so earlier scans stay
 * addressable by number. SetCurrentScan picks the scan that GoFirst, GoNext and NotEof act on. The
 * end-of-loop test combines the scan's data item with the owner report's ManageResult for
 * while-scans.
 */
using System;
using System.ComponentModel;

namespace LanteVel
{
//	-------------------------------------------------------------------------
//	EkScanInfo
//	-------------------------------------------------------------------------
	public class EkScanInfo : IDisposable
	{

		#region ==================== IMPLEMENTATION PRIVATE DATA FIELDS SECTION ======
		protected internal EkRtf
			FOwnerReport;
		protected internal int
			FScanPnt;
		protected internal int
			FCmPosition;
		protected internal int
			FNumber;
		protected internal int
			FLevel;
		protected internal int
			FEntryCmPosition;
		protected internal int
			FScanEntryPnt;

		protected internal bool
			FIsEntry;

		protected internal int
			FFooterCmPosition;
		protected internal int
			FScanFooterPnt;
		protected internal bool FIsFooter;

		protected internal AldaTec.EkReportDataItem
			FData;
		protected internal bool
			FNewPage;
		protected internal bool
			FNoEof;
		protected internal bool
			FIsCompleted;
		protected internal bool
			FFirstPass;
		protected internal bool FIsWhile;
		protected internal string FWhileString;
		protected internal bool FScanManageResult;
		protected internal bool FBalance;
		protected internal int FFullBalance;
		protected internal string FEmptyBalanceS;
		protected internal int FeklngId;

		protected internal bool
			Disposed_;

		#endregion ----- IMPLEMENTATION PRIVATE DATA FIELDS SECTION ------

		#region ==================== PROPERTIES SECTION ==============

		[Browsable(false)]
		public int CmPosition
		{
		
 			get 
			{
				return FCmPosition;
			}
         
            
		}
		
		[Browsable(false)]
		public int EntryCmPosition
		{
		
 			get 
			{
				return FEntryCmPosition;
			}
         
            
		}
		[Browsable(false)]
		public bool NewPage
		{
		
 			get 
			{
				return FNewPage;
			}
         
            
		}
		
		[Browsable(false)]
		public bool NoEof
		{
		
 			get 
			{
				return FNoEof;
			}

         
            
		}


		[Browsable(false)]
		public bool IsCompleted
		{
		
 			get 
			{
				return FIsCompleted;
			}
        
            
			set 
			{
				FIsCompleted = value;
			}
		}
        
		[Browsable(false)]
		public bool IsEntry
		{
		
 			get 
			{
				return FIsEntry;
			}
         
            
		}
        
		[Browsable(false)]
		public bool IsFooter
		{
		
 			get 
			{
				return FIsFooter;
			}
         
            
		}

        

        
		[Browsable(false)]
		public bool IsWhile
		{
		
 			get 
			{
				return FIsWhile;
			}
         
            
		}

		[Browsable(false)]
		public string WhileString
		{
		
 			get 
			{
				return FWhileString;
			}
         
            
		}

		[Browsable(false)]
		public bool ScanManageResult
		{
		
 			get 
			{
				return FScanManageResult;
			}
        
            
			set 
			{
				FScanManageResult = value;
			}
		}
        
		[Browsable(false)]
		public int EkLngId
		{
		
 			get 
			{
				return FeklngId;
			}
         
            
		}

        
		[Browsable(false)]
		public bool FirstPass
		{
		
 			get 
			{
				return FFirstPass;
			}
        
            
			set 
			{
				FFirstPass = value;
			}
		}
		
		[Browsable(false)]
		public bool Balance
		{
		
 			get 
			{
				return FBalance;
			}
        
            
			set 
			{
				FBalance = value;
			}
		}
		
		[Browsable(false)]
		public int FullBalance
		{
		
 			get 
			{
				return FFullBalance;
			}
        
            
			set 
			{
				FFullBalance = value;
			}
		}
		
		[Browsable(false)]
		public string EmptyBalance
		{
		
 			get 
			{
				return FEmptyBalanceS;
			}
        
            
			set 
			{
				FEmptyBalanceS = value;
			}
		}

		[Browsable(false)]
		public EkRtf OwnerReport
		{
		
 			get 
			{
				return FOwnerReport;
			}
         
            
		}
        
		[Browsable(false)]
		public int Number
		{
 			get 
			{
				return FNumber;
			}
		}

		[Browsable(false)]
		public int ScanLevel
		{
		
 			get 
			{
				return FLevel;
			}
         
            
		}
		
		[Browsable(false)]
		public AldaTec.EkReportDataItem Data
		{
		
 			get 
			{
				return FData;
			}
         
            
		}
		#endregion --------- PROPERTIES SECTION --------

		#region ==================== IMPLEMENTATION SECTION ==============

		/// <summary>
		/// Both entry fields start as copies of the scan pointer and position, so they hold the
		/// scan start until SetScanEntry overwrites them. The footer fields stay 0 with FIsFooter
		/// false until SetScanFooter is called. FirstPass starts true and is cleared only through
		/// its setter.
		/// </summary>
		protected internal EkScanInfo(
			EkRtf OwnerReport
			,int m_pnt
			,int m_cmpos
			,int n
			,int level
			,AldaTec.EkReportDataItem D
			,bool m_page
			,bool m_noeof
			,bool m_iswhile
			,string swh
			,int meklngId
			)
		{
			FOwnerReport=OwnerReport;
			FScanPnt=m_pnt;
			FScanEntryPnt=m_pnt;
			FCmPosition=m_cmpos;
			FIsEntry = false;
			FEntryCmPosition=m_cmpos;
			FNewPage=m_page;
			FNoEof=m_noeof;
			FIsCompleted=false;
			FFirstPass=true;
			FIsWhile=m_iswhile;
			FWhileString=swh;
			FScanManageResult=false;
			FeklngId=meklngId;
			FBalance=false;
			FFullBalance=0;
			FEmptyBalanceS="";
			FNumber=n;
			FData=D;
			FLevel=level;
			FFooterCmPosition=0;
			FScanFooterPnt=0;
			FIsFooter=false;
		}//EkScanInfo

		#endregion ----- IMPLEMENTATION SECTION -------

		#region --------------------------------------------------------------
		/// <summary>
		/// Only sets the flag. It releases nothing, and repeated calls return early.
		/// </summary>
		public virtual void Dispose()
		{
		if (Disposed_)
		{
			return;
		}	
		Disposed_=true;
		}

		public virtual void Destroy()
		{
			Dispose();
		}
		#endregion ---------------------------------------------
	}//EkScanInfo

//	-------------------------------------------------------------------------
//	EkScans
//	-------------------------------------------------------------------------
	public class EkScans : IDisposable
	{

		#region ==================== IMPLEMENTATION PRIVATE DATA FIELDS SECTION ======

		protected internal EkRtf
			FOwnerReport;

		/// <summary>
		/// FScCount is the total number of scans entered. It never falls on ExitScan, so scan
		/// numbers are unique for the life of this object.
		/// </summary>
		protected internal ushort FScCount;
		protected internal ushort FScLevel;
		/// <summary>
		/// FNum is the 1-based number of the scan chosen by SetCurrentScan, and 0 means none is
		/// chosen. GoFirst, GoNext, NotEof and NotDataSetEof index with FNum-1, so they need FNum
		/// of at least 1.
		/// </summary>
		protected internal ushort FNum;
		protected internal int FElsIfCount;

		/// <summary>
		/// Highest nesting level reached. It is reset to 0 only when ExitScan brings the level back
		/// to 0.
		/// </summary>
		protected internal ushort FScLevelMax;

		/// <summary>
		/// Entry i holds the scan number last entered at level i+1. It is grown but never shrunk
		/// while nested.
		/// </summary>
		protected internal ushort[] FScanNum;
		protected internal EkScanInfo[] FArrScanInfo;

		protected internal bool Disposed_;

		#endregion ----- IMPLEMENTATION PRIVATE DATA FIELDS SECTION ------

		#region ==================== PROPERTIES SECTION ==============

		[Browsable(false)]
		public int ScElsIfCount
		{
		
 			get 
			{
				return FElsIfCount;
			}
        
            
			set 
			{
				FElsIfCount = value;
			}
		}

		[Browsable(false)]
		public ushort ScLevel
		{
		
 			get 
			{
				return FScLevel;
			}
         
            
		}

		[Browsable(false)]
		public ushort ScCount
		{
		
 			get 
			{
				return FScCount;
			}
         
            
		}

		/// <summary>
		/// Reads the scan chosen by FNum, so it needs FNum of at least 1.
		/// </summary>
		[Browsable(false)]
		public int ScanPnt
		{
		
 			get 
			{
				return GetScanPnt();
			}
         
            
		}

		[Browsable(false)]
		public int ScanEntryPnt
		{
		
 			get 
			{
				return GetScanEntryPnt();
			}
         
            
		}

		[Browsable(false)]
		public int CurrentScanNum
		{
		
 			get 
			{
				return GetCurrentScanNum();
			}
         
            
		}

		[Browsable(false)]
		public EkScanInfo CurrentScanInfo
		{
		
 			get 
			{
				return GetCurrentScanInfo();
			}
         
            
		}

		[Browsable(false)]
		public EkScanInfo CurrentTopScanInfo
		{
		
 			get 
			{
				return GetTopScanInfo();
			}
         
            
		}

		[Browsable(false)]
		public EkRtf OwnerReport
		{
		
 			get 
			{
				return FOwnerReport;
			}
         
            
		}

		#endregion ------ PROPERTIES SECTION -------

		#region ==================== IMPLEMENTATION SECTION ==============

		/// <summary>
		/// Returns 0 at level 0. Otherwise it returns the number stored for the current level,
		/// which can differ from FNum after SetCurrentScan.
		/// </summary>
		protected internal int GetCurrentScanNum()
		{
			return FScLevel>0 ? FScanNum[FScLevel-1] : 0;
		}

		protected internal EkScanInfo GetCurrentScanInfo()
		{
			EkScanInfo Result = null;
			if (FNum>0)
			{
				Result=FArrScanInfo[FNum-1];
			}
			return Result;
		}//GetCurrentScanInfo

		protected internal EkScanInfo GetTopScanInfo()
		{
			// Needs FScLevel of at least 1. The stored number is 1-based, hence the extra -1 when
			// indexing the array.
			return FArrScanInfo[FScanNum[FScLevel-1]-1];
		}//GetTopScanInfo

        protected internal int GetScanPnt()
		{
			return FArrScanInfo[FNum-1].FScanPnt;
		}//GetScanPnt

		protected internal int GetScanEntryPnt()
		{
			return FArrScanInfo[FNum-1].FScanEntryPnt;
		}//GetScanEntryPnt


		public EkScans( EkRtf OwnerReport )
		{
			FOwnerReport=OwnerReport;

			FScCount=0;
			FScLevel=0;
			FScLevelMax=0;
			FNum=0;
			FElsIfCount=0;

		}

		#endregion ----- IMPLEMENTATION SECTION -------

		#region --------------------------------------------------------------
		/// <summary>
		/// Disposes every EkScanInfo and drops both arrays. A second call returns at once through
		/// Disposed_.
		/// </summary>
		public virtual void Dispose()
		{
			if (Disposed_)
			{
				return;
			}	

			FScanNum = null;
			if ((FArrScanInfo != null ? FArrScanInfo.Length : 0) > 0)
			{
				foreach (EkScanInfo Tmp in FArrScanInfo)
				{
					Tmp.Dispose();
				}
			}
			FArrScanInfo = null;
			Disposed_=true;
		}

		public virtual void Destroy()
		{
			Dispose();
		}
		#endregion ---------------------------------------------


		#region ==================== METHODS SECTION =========================

		/// <summary>
		/// Targets the scan at CurrentScanNum, the one last entered at the current level, not the
		/// scan chosen by FNum.
		/// </summary>
		public void SetScanEntry( int m_cmpos, int m_pnt)
		{
			EkScanInfo Tmp = FArrScanInfo[CurrentScanNum-1];
			Tmp.FScanEntryPnt=m_pnt;
			Tmp.FEntryCmPosition=m_cmpos;
			Tmp.FIsEntry = true;
		}

		public void SetScanFooter( int m_cmpos, int m_pnt)
		{
			EkScanInfo Tmp = FArrScanInfo[CurrentScanNum-1];
			Tmp.FScanFooterPnt=m_pnt;
			Tmp.FFooterCmPosition=m_cmpos;
			Tmp.FIsFooter = true;
		}

		/// <summary>
		/// Example: enter A, enter B, exit, enter C. A gets number 1 at level 1 and B number 2 at
		/// level 2, so FScanNum is [1,2]. After the exit, C gets number 3 at level 2. FScanNum
		/// already has length 2, so no resize happens and it becomes [1,3]. B stays at array slot
		/// 1.
		/// </summary>
		public void EnterScan( int m_cmpos
			,int m_pnt
			,AldaTec.EkReportDataItem Ds
			,bool m_page
			,bool m_noeof
			,bool m_iswhile
			,string swh
			,int meklngId)
		{
			
			FScLevel++;

			if (FScLevel > FScLevelMax)
			{
				FScLevelMax = FScLevel;
			}


			FScCount++;
			Array.Resize(ref FArrScanInfo, FScCount);
			
			FArrScanInfo[FScCount-1]=new EkScanInfo(FOwnerReport, m_pnt, m_cmpos, FScCount, FScLevel, Ds, m_page, m_noeof, m_iswhile, swh, meklngId);
			
			// Equivalent to FScLevel being greater than the array length. A null array counts as
			// length 0, so the first entry always allocates it.
			if (FScLevel - 1 > (FScanNum != null ? FScanNum.Length : 0) - 1)
			{
				Array.Resize(ref FScanNum, FScLevel);
			}
			FScanNum[FScLevel-1]=FScCount;

		}//EnterScan

		public void ExitScan()
		{
			if (FScLevel<=0)
			{
				return;
			}
			FScLevel--;

			// Back at the outermost level, the level map and the maximum are cleared. FArrScanInfo
			// and FScCount are kept.
			if (FScLevel==0)
			{
				FScLevelMax=0;
				FScanNum=null;
				return;
			}
		}//ExitScan

		/// <summary>
		/// n is a 1-based scan number, and 0 clears the selection. The level is copied from that
		/// scan so that CurrentScanNum and CurrentTopScanInfo read the map at the chosen scan's
		/// depth. FScanNum itself is left unchanged.
		/// </summary>
		public void SetCurrentScan(ushort n)
		{
			FNum=n;
			if (FNum>0)
			{
				FScLevel=(ushort)FArrScanInfo[FNum-1].ScanLevel;
			}
			else
			{
				FScLevel=0;
			}
		}//SetCurrentScan

		public void GoFirst()
		{
			EkScanInfo Tmp = FArrScanInfo[FNum-1];

			// No rewind for while-scans or for the DataReader source type. Those are only read
			// forward with Next.
			if (!Tmp.IsWhile && Tmp.Data.SourceType != AldaTec.EkSourceType.DataReader)
			{
				
				Tmp.Data.First();
			}
		}//GoFirst

		public void GoNext()
		{
			EkScanInfo Tmp = FArrScanInfo[FNum-1];
			// A while-scan may have no data item, and then advancing is skipped.
			if (Tmp.IsWhile && Tmp.Data == null)
			{
				return;
			}
			
			Tmp.Data.Next();
			return;
			
		}//GoNext

		public bool NotEof()
		{
			EkScanInfo Tmp = FArrScanInfo[FNum-1];
			bool Result = true;
			
            
			// Non-while scans keep Result true, so only the data end test decides for them.
			if (Tmp.IsWhile)
			{
				Result = LastManageResult();
			}

			bool NoDSE = NotDataSetEof();

			// The non-short-circuit & always evaluates NotDataSetEof. The loop continues only if
			// both tests are true.
			bool ResultFOR = Result & NoDSE;

			return ResultFOR;

		}//NotEof

		public bool LastManageResult()
		{
			return OwnerReport.ManageResult;
		}//LastManageResult

		public bool NotDataSetEof()
		{
			bool Result = true;

			EkScanInfo Tmp = FArrScanInfo[FNum-1];

			// A while-scan without data never reports an end here, so its loop is ended by
			// ManageResult alone.
			if (Tmp.IsWhile && Tmp.Data == null)
			{
				return Result;
			}
	
			Result = !Tmp.Data.Eof();

			return Result;
		}//NotDataSetEof
		#endregion --------- METHODS SECTION --------
	}//EkScans

	/// <summary>
	/// Pairs a format index with an image format value.
	/// </summary>
	public class EkImageFormatArgs
	{
		public int FormatIndex;

		public AldaTec.EkImageFormat ImageFormat;
	}

} //LanteVel namespace
