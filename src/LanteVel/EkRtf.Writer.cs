using System;
using System.Data;
using System.Data.OleDb;
using AldaTec;
using BraviTo;
using RalraFen;
namespace LanteVel
{
	public partial class EkRtf:EkBaseRTFReport
	{

        /// <summary>
        /// Handles the scan keywords by ItemId: -3 SCAN, -11 SCANENTRY, -12 SCANFOOTER, -4 ENDSCAN.
        /// The middle loop runs for every ItemId and emits one expression per extra argument after
        /// index 0.
        /// </summary>
        protected internal void ProcessScanDefinition(int ItemId, ref string fldname, ref string fldoutstr,
		  ref string MPar, ref int MCMpos)
        {
			bool found;

			bool TabResetDefault = false;
			bool MakeMasterpass = true;
			string sScanWhile = "";
			int MScanWhile = 0;
			BraviTo.EkFieldFormat MFmt = new BraviTo.EkFieldFormat(0, 0, 0, 0, 0);
			BraviTo.EkFieldFormat MUdfFmt = new BraviTo.EkFieldFormat(0, 0, 0, 0, 0);
			System.Collections.ArrayList MScanArgs = new System.Collections.ArrayList();
			System.Collections.ArrayList MWhileArgs = new System.Collections.ArrayList();

			string s = fldname;
			SplitArgs(s, ref MScanArgs);

			switch (ItemId)
			{
				case -3:
					{
						// SCAN keyword

						found = false;
						bool PageTestMode = false;
						bool NoEofTestMode = false;
						bool ValidAlias = false;

						string aliasstr;
						int Slen;

						// last parameter must exist and be correctly formatted
						aliasstr = (string)MScanArgs[0];
						Slen = aliasstr.Length;
						if (aliasstr[Slen - 1] != ')')
						{
							throw new Exception("Illegal using of \"scan\" keyword: " + aliasstr);
						}

						// copy the alias name
						string curalias = AldaTec.AldaTec.Copy(aliasstr, AldaTec.AldaTec.Pos("(", aliasstr) + 1, Slen - AldaTec.AldaTec.Pos("(", aliasstr) - 1);
						// The alias is trimmed and upper-cased. CtoN must map it to an index from
						// 0 to ReportData.Count - 1.
						string safealias = curalias.ToUpper().Trim();

						// alias string exisis
						if (safealias.Length > 0)
						{
							// alias found
							if ((CtoN(safealias) < 0) || (CtoN(safealias) > ReportData.Count - 1))
							{
								throw new Exception("Scan Alias not found: " + curalias);
							}

							// record is valid
							ValidAlias = true;
						}

						// alias is expected to stand first, other compartible arguments can be passed within
						// the parentheses but in any order. 
						int i = 1;
						// repeat_i marks the argument just read as consumed. The next pass removes
						// it without advancing i, so the following argument moves into slot i and
						// is checked. When the loop ends, only arguments that are not "page",
						// "noeof" or "while(...)" remain after index 0.
						bool repeat_i = false;
						while (i <= MScanArgs.Count - 1)
						{
							if (repeat_i)
							{
								MScanArgs.RemoveAt(i);
								repeat_i = false;
								continue;
							}
							repeat_i = false;
							string safearg = (MScanArgs[i] as string).Trim().ToLower();
							if ("page" == safearg)
							{
								PageTestMode = true;
								repeat_i = true;
							}
							else if ("noeof" == safearg)
							{
								NoEofTestMode = true;
								repeat_i = true;
							}
							else if ((safearg.Length > 7) &&
							  "while(" == (AldaTec.AldaTec.Copy(safearg, 1, 6)) &&
							  ')' == safearg[safearg.Length - 1])
							{
								// while( exist
								if (found)
								{

									throw new Exception("More than one \"while\" function is not allowed in command " + s);
								}
								found = true;
								repeat_i = true;

								// found while function
								sScanWhile = (MScanArgs[i] as string).Trim();
								MWhileArgs.Clear();
								ProcessUDFName(sScanWhile, MWhileArgs, out MScanWhile);

							}
							else
							{
								i++;
							}
						}

						// while function exist
						if (found)
						{
							// generate expression
							string Udef_dummy = "";
							// Scs.CurrentScanNum is read before EnterScan runs, so it is the scan
							// number current before this scan is entered. The expression items are
							// written ahead of the scan item.
							CmSaveExprBeginItem(ProcessUDFExprBegin(MScanWhile, ref sScanWhile, ref Udef_dummy, ref MFmt),
							  TabResetDefault, MakeMasterpass, Scs.CurrentScanNum);

							// generate while arguments
							ProcessUDFArgs(MScanWhile, MWhileArgs, 0, 0, 0);

							// generate fixed saveexprend item
							CmSaveExprEndItem();
						}

						// Taken after the while expression items, so the position handed to
						// EnterScan follows them.
						MCMpos = CmPos;
						MPar = KillPar();

						AldaTec.EkReportDataItem scandata = null;
						if (ValidAlias) scandata = ReportData[CtoN(safealias)];

						// check if any scan instructions exists at all
						if (!(ValidAlias || found))
						{
							// This check runs after any while expression has already been emitted.
							// The alias may be empty only when a while function is given.
							throw new Exception("Either \"scan\" with DataSet or \"while\" function must be present in command " + s);
						}

						if (found)
						{
							// The new scan item is numbered one past Scs.ScCount, and EnterScan
							// runs after the item is saved.
							CmSaveScanWhileItem(ref fldoutstr, ref MPar, Scs.ScCount + 1);
							Scs.EnterScan(MCMpos, Pnt, scandata, PageTestMode, NoEofTestMode,
							  true, sScanWhile, EkRules.eklngScan);
						}
						else
						{
							CmSaveScanItem(ref fldoutstr, ref MPar, Scs.ScCount + 1);
							Scs.EnterScan(MCMpos, Pnt, scandata, PageTestMode, NoEofTestMode,
							  false, "", EkRules.eklngScan);
						}

						// if there was no BEGIN SCANDOCUMENT or BEGINSCAN before
						if (LastBoundaryPnt == -1)
						{
							// save the possible boundary
							LastBoundaryPnt = KwdPnt;
						}

					}
					break;
				case -11:
					{
						// SCANENTRY keyword
						if (Scs.ScLevel > 0)
						{
							// Rules for an entry: at most one per scan block, never after the
							// footer, and only where EkBaseLangControl allows it for the scan's
							// language id.
							if (Scs.CurrentTopScanInfo.IsEntry)
							{
								throw new Exception("Error: Scanentry already exists for scan block: " + fldname);
							}
							if (Scs.CurrentTopScanInfo.IsFooter)
							{
								throw new Exception("Error: Scanentry not allowed after scanfooter: " + fldname);
							}
							if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, EkRules.eklngScanEntry])
							{
								throw new Exception("Error: Scanentry is not expected: " + fldname);
							}
							MPar = KillPar();
							MCMpos = CmPos;
							CmSaveScanEntryItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
							Scs.SetScanEntry(MCMpos, Pnt);
						}
						else
						{
							throw new Exception("Error: Scanentry must be after scan: " + fldname);
						}
					}
					break;
			}

			// scan variables processing
			//
			// SCAN (ds)
			// SCANENTRY
			// SCAN (ds) PAGE countonly(total)
			// SCANEND

			int i2 = 1;
			// Each remaining argument must be exactly one expression (fldnum returns 1) with no
			// format function. Otherwise the command is rejected before anything is emitted for
			// it.
			while (i2 <= MScanArgs.Count - 1)
			{
				MWhileArgs.Clear();

				s = (string)MScanArgs[i2];

				// process expressions only
				if (fldnum(ref s, ref MFmt) != 1)
				{
					throw new Exception("Cannot process expression " + (string)MScanArgs[i2] + " in scan command " + fldname);
				}

				// no format functions allowed - this confuse master and slve passes
				if (MFmt.FmtNumber != 0)
				{
					throw new Exception("Format function " + (string)MScanArgs[i2] + " not allowed in scan command " + fldname);
				}

				// function name found name is in MUdfId,
				// args in s only passed list MWhileArgs
				if (!ProcessUDFName(s, MWhileArgs, out MScanWhile))
				{
					throw new Exception("Function not found: " + (string)MScanArgs[i2]);
				}

				switch (MScanWhile)
				{
					case (int)EkUdfFtinfo.UDFSCANDISP:
						// For UDFSCANDISP every argument must be a report variable, which is
						// fldnum result 0.
						for (int j = 0; j <= MWhileArgs.Count - 1; j++)
						{
							sScanWhile = (string)MWhileArgs[j];
							int i3 = fldnum(ref sScanWhile, ref MUdfFmt);
							if (MUdfFmt.FmtNumber != 0)
							{
								throw new Exception("Illegal function use: " + sScanWhile + " - format function not allowed in scan command in expression " + s);
							}
							if (i3 != 0 /*EK_FLD_VAR*/)
							{
								throw new Exception("Illegal function use: " + sScanWhile + " - report variable expected as argument in expression " + s);
							}
						}
						break;
					case (int)EkUdfFtinfo.UDFISEQUAL:
					case (int)EkUdfFtinfo.UDFISLIKE:
					case (int)EkUdfFtinfo.UDFLOOKUP:
						// check first function
						sScanWhile = (string)MWhileArgs[0];
						// For these three functions, indexes 0 and 1 are read without a count
						// check. With fewer than two arguments, the indexing throws.
						int j1 = fldnum(ref sScanWhile, ref MUdfFmt);
						if (MUdfFmt.FmtNumber != 0)
						{
							throw new Exception("Illegal function use: " + sScanWhile + " - format function not allowed in scan command in expression " + s);
						}
						if ((j1 > (int)EkFieldType.EK_FLD_UDF) || (j1 < (int)EkFieldType.EK_FLD_FIELD))
						{
							throw new Exception("Illegal function use: " + sScanWhile + " - datafield, variable or UDF expected as first argument in expression " + s);
						}

						// check second function
						sScanWhile = (string)MWhileArgs[1];
						int j2 = fldnum(ref sScanWhile, ref MUdfFmt);
						if (MUdfFmt.FmtNumber != 0)
						{
							throw new Exception("Illegal function use: " + sScanWhile + " - format function not allowed in scan command in expression " + s);
						}
						if (j2 != 0) // EK_FLD_CONST
						{
							throw new Exception("Illegal function use: " + sScanWhile + " - report variable expected as second argument in expression " + s);
						}

						// check third function - symbol ")" or keyword "NORESET
						if (MWhileArgs.Count > 2)
						{
							// An optional third argument is accepted only as NORESET, in any case.
							sScanWhile = (MWhileArgs[2] as string).Trim().ToUpper();
							if (sScanWhile != "NORESET")
							{
								throw new Exception("Illegal function use: "
								  + sScanWhile + " - symbol \")\" or keyword \"NORESET\" expected as third argument in expression " + s);
							}
						}
						break;
				}

				// generate commands
				// generate expression
				string lcUdef = "";
				// Unlike the while expression, these are emitted with the master-pass flag false.
				CmSaveExprBeginItem(ProcessUDFExprBegin(MScanWhile, ref s, ref lcUdef, ref MFmt),
				  TabResetDefault, false, Scs.CurrentScanNum);

				// generate while arguments
				ProcessUDFArgs(MScanWhile, MWhileArgs, 0, 0, 0);

				// generate fixed saveexprend item
				CmSaveExprEndItem();

				i2++;
			}

			switch (ItemId)
			{
				case -12:
					{
						// SCANFOOTER keyword
						if (Scs.ScLevel > 0)
						{
							if (Scs.CurrentTopScanInfo.IsFooter)
							{
								throw new Exception("Error: Scanfooter already exists for scan block: " + fldname);
							}
							if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, EkRules.eklngScanFooter])
							{
								throw new Exception("Error: Scanfooter is not expected: " + fldname);
							}

							// Order matters here: the skip item comes first, then the re-generated
							// while expression, then the footer item.
							CmSaveScanSkipItem(Scs.CurrentScanNum);

							// if there is any "while"
							if (Scs.CurrentTopScanInfo.IsWhile)
							{
								// re-generate while expression again
								// because we are no longer in the scan block
								// but the footer is - so the scan() can not be
								// called from anywhere anymore

								s = Scs.CurrentTopScanInfo.WhileString;
								MWhileArgs.Clear();
								if (!ProcessUDFName(s, MWhileArgs, out MScanWhile))
								{
									throw new Exception("Function not found: " + s);
								}

								// generate expression
								string lcUdef = "";
								CmSaveExprBeginItem(ProcessUDFExprBegin(MScanWhile, ref s, ref lcUdef, ref MFmt),
								  TabResetDefault, MakeMasterpass, Scs.CurrentScanNum);

								// generate while arguments
								ProcessUDFArgs(MScanWhile, MWhileArgs, 0, 0, 0);

								// generate fixed saveexprend item
								CmSaveExprEndItem();

							}


							MPar = KillPar();
							MCMpos = CmPos;

							CmSaveScanFooterItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);

							Scs.SetScanFooter(MCMpos, Pnt);
						}
						else
						{
							throw new Exception("Error: Scanfooter must be after Scan: " + fldname);
						}
					}
					break;
				case -4:
					{
						// ENDSCAN keyword
						if (Scs.ScLevel > 0)
						{
							if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, EkRules.eklngEndScan])
							{
								throw new Exception("Error: Endscan is not expected: " + fldname);
							}
							// When a footer exists, the skip and the while expression were already
							// emitted at SCANFOOTER, so they are emitted only once per scan.
							if (!Scs.CurrentTopScanInfo.IsFooter)
							{
								CmSaveScanSkipItem(Scs.CurrentScanNum);
							}

							// if there is any "while"
							// and this in not a scanfooter
							// because if this is a scanfooter, the last formula
							// has been calculated previous step
							if ((Scs.CurrentTopScanInfo.IsWhile) && (!Scs.CurrentTopScanInfo.IsFooter))
							{
								// re-generate while expression again
								// because we are no longer in the scan block
								// but the footer is - so the scan() can not be
								// called from anywhere anymore

								s = Scs.CurrentTopScanInfo.WhileString;
								MWhileArgs.Clear();
								if (!ProcessUDFName(s, MWhileArgs, out MScanWhile))
								{
									throw new Exception("Function not found: " + s);
								}

								// generate expression
								string lcUdef = "";
								CmSaveExprBeginItem(ProcessUDFExprBegin(MScanWhile, ref s, ref lcUdef, ref MFmt),
								  TabResetDefault, MakeMasterpass, Scs.CurrentScanNum);

								// generate while arguments
								ProcessUDFArgs(MScanWhile, MWhileArgs, 0, 0, 0);

								// generate fixed saveexprend item
								CmSaveExprEndItem();

							}

							MPar = KillPar();
							CmSaveEndScanItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
							// The scan is left only after its end item has been saved.
							Scs.ExitScan();
						}
						else
						{
							throw new Exception("Error: Endscan must be after scan: " + fldname);
						}

					}
					break;
			}

		}

		/// <summary>
		/// s has the form "address|text", and the text defaults to the address. A bar in first
		/// position (p == 1) matches neither branch, which leaves both address and text empty.
		/// </summary>
		protected internal void WriteLink(string s, ref string soutrtf)
		{
			string sLang = Convert.ToString(Lang);
			string Addr = "";
			string Comment = "";
			int p = AldaTec.AldaTec.Pos("|", s);

			// possible copy commands
			if (p == 0)
			{
				Addr = s;
			}
			if (p > 1)
			{
				Addr = AldaTec.AldaTec.Copy(s, 1, p - 1);
				Comment = AldaTec.AldaTec.Copy(s, p + 1, s.Length - p);

			}

			if (Comment.Length == 0) Comment = Addr;

			wr(
			  @"{\field{\*\fldinst {\lang" + sLang +
			  @" HYPERLINK """ + txt2rtf(Addr) + @""" }}" +
			  @"{\fldrslt \lang" + sLang + @" " + txt2rtf(Comment) + "}}" + soutrtf);
		}

		protected internal string GetImagePrefix(System.Drawing.Image _image, byte ImgType, ref BraviTo.EkFieldFormat fmt)
		{

			string a = "";

			// default value of the dpi is 96, more reliable to make
			// calculation based on the real PageSize

			System.Drawing.Graphics graph;
			System.Drawing.Bitmap bitmap = null;

			// need to be calculated according active device
			// check the G.FromImage could be better processed
			try
			{
				// Graphics.FromImage throws for indexed pixel formats. The blank 32 bpp bitmap is
				// used only to read the DPI, and _image itself is never altered.
				graph = System.Drawing.Graphics.FromImage(_image);
			}
			catch
			{
				// strange error - Format16bppIndexed can't be written into meta file
				// let it be 32 bit per pixel
				bitmap = new System.Drawing.Bitmap(_image.Width, _image.Height
				  , System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				bitmap.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
				graph = System.Drawing.Graphics.FromImage(bitmap);
			}
			// get dpi from the source
			double dpiX = graph.DpiX;
			double dpiY = graph.DpiY;
			graph.Dispose();
			if (bitmap != null)
				bitmap.Dispose();
			// These values are hundredths of a millimetre. For example, 96 px at 96 dpi gives
			// 2540, which is one inch. The twip values use 1440 per inch, so the same image gives
			// 1440.
			double PicWidthMm = (_image.Width * 2540) / dpiX;
			double PicHeightMm = (_image.Height * 2540) / dpiY;

			// size in twips
			double PicWidthTw = (_image.Width * (double)1440) / dpiX;
			double PicHeightTw = (_image.Height * (double)1440) / dpiY;


			// propose new size
			EkImageFormat forimg = new EkImageFormat((UInt16)_image.Width
			  , (UInt16)_image.Height, PicWidthMm, PicHeightMm);

			// if there are some handlers connected
			if (FOnImageFormat != null)
			{
				EkImageFormatArgs EITF_args = new EkImageFormatArgs();

				EITF_args.FormatIndex = fmt.ImgFmt;
				EITF_args.ImageFormat = forimg;
				FOnImageFormat(EITF_args);
				forimg = EITF_args.ImageFormat;
			}

			// validate colors
			if (forimg.Border.ColorIndex >= ColorCount)
			{
				// An out-of-range border colour falls back to index 0, so the ColorTable lookup
				// below stays within ColorCount.
				forimg.SetBorderType(forimg.Border.BrType, forimg.Border.Width, 0);
			}

			// get new metric sizes
			if ((forimg.SizeXmm != PicWidthMm) && (forimg.SizeXmm > 0))
			{
				// The width is rescaled only when the handler changed it to a positive value. For
				// example, 1440 twips with SizeXmm changed from 2540 to 1270 gives 720.
				PicWidthTw = (PicWidthTw * forimg.SizeXmm) / PicWidthMm;
			}
			if ((forimg.SizeYmm != PicHeightMm) && (forimg.SizeYmm > 0))
			{
				PicHeightTw = (PicHeightTw * forimg.SizeYmm) / PicHeightMm;
			}

			if (ImgType == 0)
			{
				a = "{\\pict\\wmetafile8";
			}
			else
			{
				a = "{\\pict\\emfblip";
			}
			a = a + "\\picw" + Math.Round(PicWidthMm) + "\\pich" + Math.Round(PicHeightMm) +
			  "\\picwgoal" + Math.Round(PicWidthTw) + "\\pichgoal" + Math.Round(PicHeightTw);

			switch (forimg.Border.BrType)
			{
				case EkImageBorderType.brSingle:
					a = a + "\\brdrs";
					break;
				case EkImageBorderType.brDouble:
					a = a + "\\brdrdb";
					break;
				case EkImageBorderType.brThick:
					a = a + "\\brdrth";
					break;
				case EkImageBorderType.brShadow:
					a = a + "\\brdrsh";
					break;
				case EkImageBorderType.brDot:
					a = a + "\\brdrdot";
					break;
				case EkImageBorderType.brHair:
					a = a + "\\brdrhair";
					break;
			}

			// add custom color definition
			string addcol = "\\red" + ColorTable[forimg.Border.ColorIndex].r +
			  "\\green" + ColorTable[forimg.Border.ColorIndex].g +
			  "\\blue" + ColorTable[forimg.Border.ColorIndex].b + ";";

			// The border colour is registered even when there is no border. n is its index for
			// \brdrcf.
			int n = RTFColor.UseColor(addcol);

			if (forimg.Border.BrType != EkImageBorderType.brNone)
			{
				a = a + "\\brdrw" + forimg.BorderTwips.ToString().Trim();

				// line color index
				a = a + "\\brdrcf" + n.ToString().Trim();
			}

			// Hex stream in picture data

			a = a + " ";

			return a;

		}

		/// <summary>
		/// Convert block of binary data to hexadecimal ASCII.
		/// </summary>
		/// <param name="Source">The buffer of binary data</param>
		/// <returns>Buffer of hexadecimal ASCII representation</returns>
		/// <remarks>
		/// This routine is simlar to the system library
		/// function BinToHex.
		/// For each byte the most significant half is written first
		/// </remarks>
		protected internal byte[] ByteArr2HexArr(byte[] Source)
		{

			byte[] HexCode = new byte[]{ 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 65, 66, 67, 68, 69,
     70 };
			int SourceCount = (Source != null) ? Source.Length : 0;
			// The output is twice the input length, high nibble first: byte 0x3C writes the table
			// entries for 3 and then C. A null Source yields an empty array.
			byte[] StrBuf = new byte[SourceCount + SourceCount];
			UInt32 i = 0;

			for (; i <= SourceCount - 1; i++)
			{
				byte b = Source[i];
				byte High1 = HexCode[(uint)(0xF0 & b) >> 4];
				byte Low = HexCode[0xF & b];
				StrBuf[(i * 2)] = High1;
				StrBuf[(i * 2 + 1)] = Low;
			}

			return StrBuf;
		}

		protected internal unsafe byte[] CreateRtfImageWMF(System.Drawing.Image _image)
		{

			System.Drawing.Graphics grTrg;
			System.Drawing.Graphics grSrc;
			System.Drawing.Bitmap bi;

			grSrc = null;
			bi = null;

			try
			{
				// need to be calculated according active device
				// check the G.FromImage could be better processed
				try
				{
					// The fallback bitmap only supplies a DC for the reference device. The picture
					// drawn is still _image.
					grTrg = System.Drawing.Graphics.FromImage(_image);
				}
				catch
				{
					// strange error - Format16bppIndexed can't be written into meta file
					// let it be 32 bit per pixel
					bi = new System.Drawing.Bitmap(_image.Width, _image.Height
					  , System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					bi.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
					grTrg = System.Drawing.Graphics.FromImage(bi);
				}

				// try to obtain Windows Metafile data

				IntPtr hWinDc = grTrg.GetHdc();
				// The metafile takes the target graphics' DC as its reference. That DC is released
				// before anything is drawn into the metafile.
				IntPtr hEmfDc = CreateEnhMetaFile(hWinDc, null, null, null);
				grTrg.ReleaseHdc(hWinDc);
				grTrg.Dispose();

				// draw on emf dc
				grSrc = System.Drawing.Graphics.FromHdc(hEmfDc);
				grSrc.DrawImageUnscaled(_image, 0, 0);

				// close emf dc and emf handle is as return value
				IntPtr hEmf = CloseEnhMetaFile(hEmfDc);

				// Convert EMF to WMF
				byte[] Buffer = null;
				// The first call, with a null buffer, returns the required size, and the second
				// fills the buffer. Both calls must pass the same mapping argument and flags.
				UInt32 Size = GdipEmfToWmfBits(hEmf, 0, Buffer, 8
				  , EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
				Array.Resize(ref Buffer, (int)Size);
				GdipEmfToWmfBits(hEmf, Size, Buffer, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
				// The bits are copied out before the handle is deleted.
				DeleteEnhMetaFile(hEmf);

				// convert binary data to string
				return ByteArr2HexArr(Buffer);
			}
			finally
			{
				// destroy references if any
				if (grSrc != null)
				{
					grSrc.Dispose();
				}
				if (bi != null)
				{
					bi.Dispose();
				}
			}
		}


		protected internal unsafe byte[] CreateRtfImageEMF(System.Drawing.Image _image)
		{

			System.Drawing.Graphics grTrg;
			System.Drawing.Graphics grSrc;
			System.Drawing.Bitmap bi;

			grSrc = null;
			bi = null;

			try
			{
				// need to be calculated according active device
				// check the G.FromImage could be better processed
				try
				{
					grTrg = System.Drawing.Graphics.FromImage(_image);
				}
				catch
				{
					// strange error - Format16bppIndexed can't be written into meta file
					// let it be 32 bit per pixel
					bi = new System.Drawing.Bitmap(_image.Width, _image.Height
					  , System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					bi.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
					grTrg = System.Drawing.Graphics.FromImage(bi);
				}

				// try to obtain Windows Metafile data

				IntPtr hWinDc = grTrg.GetHdc();
				IntPtr hEmfDc = CreateEnhMetaFile(hWinDc, null, null, null);
				grTrg.ReleaseHdc(hWinDc);
				grTrg.Dispose();

				// draw on emf dc
				grSrc = System.Drawing.Graphics.FromHdc(hEmfDc);
				grSrc.DrawImageUnscaled(_image, 0, 0);

				// close emf dc and emf handle is as return value
				IntPtr hEmf = CloseEnhMetaFile(hEmfDc);

				// GetEmfBytes
				byte[] Buffer = null;
				// This uses the same two-call pattern: first the size query, then the copy into a
				// buffer of that size.
				UInt32 Size = GetEnhMetaFileBits(hEmf, 0, null);
				Array.Resize(ref Buffer, (int)Size);
				GetEnhMetaFileBits(hEmf, Size, Buffer);
				DeleteEnhMetaFile(hEmf);

				// convert binary data to string
				return ByteArr2HexArr(Buffer);
			}
			finally
			{

				// destroy references if any
				if (grSrc != null)
				{
					grSrc.Dispose();
				}
				if (bi != null)
				{
					bi.Dispose();
				}
			}
		}

		protected internal void WritePictureWMF(System.Drawing.Image b1, ref BraviTo.EkFieldFormat fmt)
		{
			// An empty image writes no \pict group at all. The caller still writes its trailing
			// text.
			if (b1.Width == 0 || b1.Height == 0)
			{
				return;
			}

			// get image header here
			string sHdr = GetImagePrefix(b1, 0, ref fmt);

			// send it to stream immediate
			wr(sHdr);
			// now image data

			byte[] aRes = CreateRtfImageWMF(b1);
			wrBlock(aRes, 0, (aRes != null) ? aRes.Length : 0);

			// close pict
			wr("}");
		}

		protected internal void WritePictureEMF(System.Drawing.Image b1, ref BraviTo.EkFieldFormat fmt)
		{
			if (b1.Width == 0 || b1.Height == 0)
			{
				return;
			}

			// get image header here
			string sHdr = GetImagePrefix(b1, 1, ref fmt);

			// send it to stream immediate
			wr(sHdr);
			// now image data

			byte[] aRes = CreateRtfImageEMF(b1);
			wrBlock(aRes, 0, (aRes != null) ? aRes.Length : 0);

			// close pict
			wr("}");
		}

		protected internal void WriteGraphicRTF(int DataIndex, int FieldIndex, ref BraviTo.EkFieldFormat fmt, ref string soutrtf)
		{
			System.Drawing.Image b1 = null;
			System.IO.MemoryStream b2 = null;
			byte[] BinArr = null;

			try
			{
				BinArr = ReportData[DataIndex].GetItemByIndex(FieldIndex) as byte[];

				if (((BinArr != null) ? BinArr.Length : 0) > 0)
				{
					b2 = new System.IO.MemoryStream(BinArr);
					// Image.FromStream needs the stream to stay open while the image is in use, so
					// b2 is kept until after b1 is disposed.
					b1 = System.Drawing.Image.FromStream(b2);

					// works functional now
					if (eoGraphicsWmfCompatible)
					{
						WritePictureWMF(b1, ref fmt);
					}
					else
					{
						WritePictureEMF(b1, ref fmt);
					}
				}

			}
			finally
			{
				if (b1 != null)
				{
					b1.Dispose();
				}
			}
			// This is written even when the field is empty or null, so the text that follows the
			// field is never lost.
			wr(soutrtf);
		}

		protected internal void WriteFieldRTF(int DataIndex, int FieldIndex, ref BraviTo.EkFieldFormat fmt, ref string soutrtf)
		{
			string sLang = Convert.ToString(Lang);

			// Graphics are handled before the switch because WriteGraphicRTF writes its own
			// trailing text.
			if (fmt.FmtNumber == (int)BraviTo.EkFormatType.fnGraphic)
			{
				WriteGraphicRTF(DataIndex, FieldIndex, ref fmt, ref soutrtf);
				return;
			}

			switch (fmt.FmtNumber)
			{
				case (int)BraviTo.EkFormatType.fnNone:
				case (int)BraviTo.EkFormatType.fnFormattedFloat:
				case (int)BraviTo.EkFormatType.fnFormattedDate:
				case (int)BraviTo.EkFormatType.fnBoolean:
				case (int)BraviTo.EkFormatType.fnFormattedCurrency:
				case (int)BraviTo.EkFormatType.fnFormattedExponent:
				case (int)BraviTo.EkFormatType.fnFormattedFixed:
				case (int)BraviTo.EkFormatType.fnFormattedNumber:
				case (int)BraviTo.EkFormatType.fnFormattedInteger:
					wr(@"\lang" + sLang + " " + txt2rtf(GetFieldString(DataIndex, FieldIndex, fmt)) + soutrtf);
					break;
				case (int)BraviTo.EkFormatType.fnLink:
					// A null value still produces a link group, with an empty address and text.
					if (ReportData[DataIndex].GetItemByIndex(FieldIndex) != null)
					{
						WriteLink(ReportData[DataIndex].GetItemByIndex(FieldIndex).ToString(), ref soutrtf);
					}
					else
					{
						WriteLink("", ref soutrtf);
					}
					break;
				case (int)BraviTo.EkFormatType.fnRtfMemo:
					string s = Convert.ToString(ReportData[DataIndex].GetItemByIndex(FieldIndex));

					try
					{
						// in some cases no need to keep the par from source
						if (eoKeepFrtfPar)
						{
							RalraFen.RalraFen.InsertRtfMemo(this, Outf, ref s);
						}
						else
						{
							RalraFen.RalraFen.InsertRtfMemoPar(this, Outf, ref s);
						}
						wr(soutrtf);
					}
					finally
					{
					}
					break;
				default:
					throw new Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
			}
		}

		protected internal void WriteGraphicVarRTF(ref string s, ref BraviTo.EkFieldFormat fmt, ref string soutrtf)
		{

			System.Drawing.Image bitmap = null;

			// load the file
			try
			{
				bitmap = System.Drawing.Image.FromFile(s);
			}
			catch
			{
				// s is passed by ref, so the caller's path is replaced by this message text.
				s = txt2rtf(string.Format("#Can''t load file {0}" , s)) + soutrtf;
				wr(s);
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
				return;
			}

			if (eoGraphicsWmfCompatible)
			{
				WritePictureWMF(bitmap, ref fmt);
			}
			else
			{
				WritePictureEMF(bitmap, ref fmt);
			}

			bitmap.Dispose();
			wr(soutrtf);
		}

		protected internal void WriteVarRTF(ref string s, ref BraviTo.EkFieldFormat fmt, ref string soutrtf)
		{
			string sFmt = null;
			string sLang = Convert.ToString(Lang);

			// cover the exeptions first
			if (FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].IsFloat)
			{ // float or double
				// Float formats are caught before the switch, so they never reach its cases.
				MakeFloatString(ref s, fmt);
				wr(@"\lang" + sLang + " " + txt2rtf(s) + soutrtf);
				return;
			}

			switch (fmt.FmtNumber)
			{
				// non-specific format
				case (int)BraviTo.EkFormatType.fnNone:
					wr(@"\lang" + sLang + " " + txt2rtf(s) + soutrtf);
					break;
				case (int)BraviTo.EkFormatType.fnGraphic:
					WriteGraphicVarRTF(ref s, ref fmt, ref soutrtf);
					return;
				case (int)BraviTo.EkFormatType.fnLink:
					WriteLink(s, ref soutrtf);
					break;
				case (int)BraviTo.EkFormatType.fnFormattedDate:
					// A quoted format is used literally with the quotes stripped. Otherwise it
					// names a variable whose value is the format. An empty format gives DateTime's
					// default string.
					sFmt = CmGetString(fmt.NDtStr).Trim();
					if (sFmt.Length > 0)
					{
						if (IsQuoted(sFmt))
						{
							sFmt = AldaTec.AldaTec.Copy(sFmt, 2, sFmt.Length - 2);
						}
						else
						{
							sFmt = VarByName(sFmt).AsString;
						}
					}
					else
					{
						// insert as is
						sFmt = "";
					}

					// Convert.ToDateTime parses with the current culture and throws on text it
					// cannot read.
					s = Convert.ToDateTime(s).ToString(sFmt);
					wr(@"\lang" + sLang + " " + txt2rtf(s) + soutrtf);
					break;
				case (int)BraviTo.EkFormatType.fnBoolean:
					// True means an exact match with TrueValue or "TRUE" in any case. Any other
					// value prints FalseValue.
					if ((s == TrueValue) || (s.ToUpper() == "TRUE"))
					{
						wr(@"\lang" + sLang + " " + txt2rtf(TrueValue) + soutrtf);
					}
					else
					{
						wr(@"\lang" + sLang + " " + txt2rtf(FalseValue) + soutrtf);
					}
					break;

				case (int)BraviTo.EkFormatType.fnRtfMemo:
					// in some cases no need to keep the par from source
					if (eoKeepFrtfPar)
					{
						RalraFen.RalraFen.InsertRtfMemo(this, Outf, ref s);
					}
					else
					{
						RalraFen.RalraFen.InsertRtfMemoPar(this, Outf, ref s);
					}
					wr(soutrtf);
					break;
				default:
					throw new Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
			}
		}

		protected internal void OutConst(int i)
		{
			AldaTec.EkRowContent R = new AldaTec.EkRowContent();
			// The field is always read from the command stream, even for an unmatched i, which
			// writes nothing.
			CmReadField(ref R);
			string s = R.Field;

			switch (i)
			{
				case (int)BraviTo.EkControlChars.sekStringConstantChar:
					EkReportVariable LVar = new EkReportVariable(this);
					LVar.Local = true;
					LVar.AsString = s;
					// The text is passed through a local variable typed as a number, and its
					// AsString after that change is what gets written.
					LVar.DataType = BraviTo.EkDataType.ekdtNumber;
					s = LVar.AsString;
					WriteVarRTF(ref s, ref R.fmt, ref R.sout);

					break;
				case (int)BraviTo.EkControlChars.sekStringChar:
					// ok process here
					WriteVarRTF(ref s, ref R.fmt, ref R.sout);

					break;
				case (int)BraviTo.EkControlChars.sekStringTrueChar:
					// ok process here
					if (R.fmt.FmtNumber == (int)BraviTo.EkFormatType.fnNone)
					{
						// A true constant with no format defaults to boolean output.
						R.fmt.FmtNumber = (int)BraviTo.EkFormatType.fnBoolean;
					}
					WriteVarRTF(ref s, ref R.fmt, ref R.sout);

					break;
				case (int)BraviTo.EkControlChars.sekDateConstantChar:
					// ok process here
					string s4 = DateConstToStr(s);
					WriteVarRTF(ref s4, ref R.fmt, ref R.sout);

					break;
			}
		}

		protected internal void OutField(ref AldaTec.EkRowContent R)
		{

			// Simple rows write only a filler. eoClearMissedFields chooses sout over stestf.
			if (R.DefinedType == AldaTec.EkRcTypes.rcsimple)
			{
				// write out the filler string

				if (!eoClearMissedFields)
				{
					wr(R.stestf);
				}
				else
				{
					wr(R.sout);
				}
				return;
			}

			int io = CtoN(R.Dalias);
			if (ReportData[io].Eof())
			{
				// At end of data only a space and the trailing text are written.
				wr(" " + R.sout);
				return;
			}

			// ok here - process usual items
			WriteFieldRTF(io, R.NField, ref R.fmt, ref R.sout);


		}

		protected internal void OutAnyField()
		{
			AldaTec.EkRowContent R = new AldaTec.EkRowContent();

			CmReadField(ref R);
			if (!R.Defined)
			{
				// The field number is resolved only once. The record is then updated with Defined
				// set, so later reads skip DefineFieldNumber.
				DefineFieldNumber(ref R);
				R.Defined = true;
				// The stream is set to CmPos before CmUpdateField so the update lands at that
				// position.
				CmStream.Position = CmPos;
				CmUpdateField(R.NField, R.DefinedType, R.Defined);
			}
			OutField(ref R);

		}

		/// <summary>
		/// Format float number input format 123456789.123456
		/// All dots or commas are replaced by the appropriate
		/// number separators
		/// Overflowed output generates scientific notation 1.0e+7
		/// </summary>
		/// <param name="s">Input value: "123456789.123456"</param>
		protected internal void MakeFloatString(ref string s, BraviTo.EkFieldFormat fmt)
		{
			int sdot;

			double g;
			bool result;
			if (s.Trim().Length > 0)
			{
				/* locale section */
				if (DecimalSeparator != ".")
				{
					// The input always uses '.'. Only its first occurrence is replaced, and only
					// the first character of DecimalSeparator is used. For example, "12.50" with
					// "," becomes "12,50": Pos returns 3, and StrReplace takes the zero-based
					// index 2.
					sdot = AldaTec.AldaTec.Pos(".", s);
					if (sdot > 0)
					{
						AldaTec.AldaTec.StrReplace(ref s, sdot - 1, DecimalSeparator[0]);
					}
				}
				try
				{
					// If parsing fails, s is left as it was, after the separator swap.
					g = Convert.ToDouble(s, NumberFormat());
					result = true;
				}
				catch
				{
					result = false;
					g = 0;
				}
				if (result)
				{
					s = FloatToStrF(g
					  , FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].FloatFormat
					  , fmt.Precision, fmt.Decimals).Trim();

					// clear zero
					if (AldaTec.AldaTec.ZeroOut(s) && (eoNumericFormatClearZero))
					{
						s = "";
					}
					else if ((fmt.FmtNumber == (int)BraviTo.EkFormatType.fnFormattedFloat) ||
					  (fmt.FmtNumber == (int)BraviTo.EkFormatType.fnFormattedInteger))
					{
						// get separator position
						sdot = AldaTec.AldaTec.Pos(DecimalSeparator, s);
						if (sdot == 0)
						{
							// A value with no separator gets the terminator appended.
							s = s + DecimalRTerminator;
						}
						else
						{
							AldaTec.AldaTec.StrReplace(ref s, sdot - 1, DecimalRSeparator);
							// An all-zero fraction is cut off and its separator turned into the
							// terminator. For example, "12,00" becomes "12," and the last
							// character is then replaced by DecimalRTerminator.
							if ((sdot < s.Length) && (Convert.ToInt32(AldaTec.AldaTec.Copy(s, sdot + 1, s.Length - sdot)) == 0))
							{
								s = AldaTec.AldaTec.Copy(s, 1, sdot);
								AldaTec.AldaTec.StrReplace(ref s, sdot - 1, DecimalRTerminator);
							}
						}
					}
				}
			}
		}
	}
}
