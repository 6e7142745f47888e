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
				int Result;
				Result = FCmPosition;
				return Result;
			}
         
            
		}
		
		[Browsable(false)]
		public int EntryCmPosition
		{
		
 			get 
			{
				int Result;
				Result = FEntryCmPosition;
				return Result;
			}
         
            
		}
		[Browsable(false)]
		public bool NewPage
		{
		
 			get 
			{
				bool Result;
				Result = FNewPage;
				return Result;
			}
         
            
		}
		
		[Browsable(false)]
		public bool NoEof
		{
		
 			get 
			{
				bool Result;
				Result = FNoEof;
				return Result;
			}

         
            
		}


		[Browsable(false)]
		public bool IsCompleted
		{
		
 			get 
			{
				bool Result;
				Result = FIsCompleted;
				return Result;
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
				bool Result;
				Result = FIsEntry;
				return Result;
			}
         
            
		}
        
		[Browsable(false)]
		public bool IsFooter
		{
		
 			get 
			{
				bool Result;
				Result = FIsFooter;
				return Result;
			}
         
            
		}

        

        
		[Browsable(false)]
		public bool IsWhile
		{
		
 			get 
			{
				bool Result;
				Result = FIsWhile;
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public string WhileString
		{
		
 			get 
			{
				string Result;
				Result = FWhileString;
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public bool ScanManageResult
		{
		
 			get 
			{
				bool Result;
				Result = FScanManageResult;
				return Result;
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
				int Result;
				Result = FeklngId;
				return Result;
			}
         
            
		}

        
		[Browsable(false)]
		public bool FirstPass
		{
		
 			get 
			{
				bool Result;
				Result = FFirstPass;
				return Result;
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
				bool Result;
				Result = FBalance;
				return Result;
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
				int Result;
				Result = FFullBalance;
				return Result;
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
				string Result;
				Result = FEmptyBalanceS;
				return Result;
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
				EkRtf Result;
				Result = FOwnerReport;
				return Result;
			}
         
            
		}
        
		[Browsable(false)]
		public int Number
		{
 			get 
			{
				int Result;
				Result = FNumber;
				return Result;
			}
		}

		[Browsable(false)]
		public int ScanLevel
		{
		
 			get 
			{
				int Result;
				Result = FLevel;
				return Result;
			}
         
            
		}
		
		[Browsable(false)]
		public AldaTec.EkReportDataItem Data
		{
		
 			get 
			{
				AldaTec.EkReportDataItem Result;
				Result = FData;
				return Result;
			}
         
            
		}
		#endregion --------- PROPERTIES SECTION --------

		#region ==================== IMPLEMENTATION SECTION ==============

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

		protected internal ushort FScCount;
		protected internal ushort FScLevel;
		protected internal ushort FNum;
		protected internal int FElsIfCount;

		protected internal ushort FScLevelMax;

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
				int Result;
				Result = FElsIfCount;
				return Result;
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
				ushort Result;
				Result = FScLevel;
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public ushort ScCount
		{
		
 			get 
			{
				ushort Result;
				Result = FScCount;
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public int ScanPnt
		{
		
 			get 
			{
				int Result;
				Result = GetScanPnt();
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public int ScanEntryPnt
		{
		
 			get 
			{
				int Result;
				Result = GetScanEntryPnt();
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public int CurrentScanNum
		{
		
 			get 
			{
				int Result;
				Result = GetCurrentScanNum();
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public EkScanInfo CurrentScanInfo
		{
		
 			get 
			{
				EkScanInfo Result;
				Result = GetCurrentScanInfo();
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public EkScanInfo CurrentTopScanInfo
		{
		
 			get 
			{
				EkScanInfo Result;
				Result = GetTopScanInfo();
				return Result;
			}
         
            
		}

		[Browsable(false)]
		public EkRtf OwnerReport
		{
		
 			get 
			{
				EkRtf Result;
				Result = FOwnerReport;
				return Result;
			}
         
            
		}

		#endregion ------ PROPERTIES SECTION -------

		#region ==================== IMPLEMENTATION SECTION ==============

		protected internal int GetCurrentScanNum()
		{
			int Result;
			Result = FScLevel>0 ? FScanNum[FScLevel-1] : 0;
			return Result;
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
			EkScanInfo Result;
			Result=FArrScanInfo[FScanNum[FScLevel-1]-1];
			return Result;
		}//GetTopScanInfo

        protected internal int GetScanPnt()
		{
			int Result;
			Result=FArrScanInfo[FNum-1].FScanPnt;
			return Result;
		}//GetScanPnt

		protected internal int GetScanEntryPnt()
		{
			int Result;
			Result=FArrScanInfo[FNum-1].FScanEntryPnt;
			return Result;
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

			if (FScLevel==0)
			{
				FScLevelMax=0;
				FScanNum=null;
				return;
			}
		}//ExitScan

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

			if (!Tmp.IsWhile && Tmp.Data.SourceType != AldaTec.EkSourceType.DataReader)
			{
				
				Tmp.Data.First();
			}
		}//GoFirst

		public void GoNext()
		{
			EkScanInfo Tmp = FArrScanInfo[FNum-1];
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
			
            
			if (Tmp.IsWhile)
			{
				Result = LastManageResult();
			}

			bool NoDSE = NotDataSetEof();

			bool ResultFOR = Result & NoDSE;

			return ResultFOR;

		}//NotEof

		public bool LastManageResult()
		{
			bool Result;
			Result = OwnerReport.ManageResult;
			return Result;
		}//LastManageResult

		public bool NotDataSetEof()
		{
			bool Result = true;

			EkScanInfo Tmp = FArrScanInfo[FNum-1];

			if (Tmp.IsWhile && Tmp.Data == null)
			{
				return Result;
			}
	
			Result = !Tmp.Data.Eof();

			return Result;
		}//NotDataSetEof
		#endregion --------- METHODS SECTION --------
	}//EkScans

	public class EkImageFormatArgs
	{
		public int FormatIndex;

		public AldaTec.EkImageFormat ImageFormat;
	}

} //LanteVel namespace
