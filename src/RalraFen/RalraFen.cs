/*
 * Inserts an RTF text held in a report field into an output stream. InsertRtf seeds an EkStream
 * with the report's current font, colour and style tables and lets it process the text into the
 * output. It then appends the table entries the stream added beyond the seeded counts to the
 * report's RTFFont, RTFColor and RTFStyle. InsertRtfMemo writes the result straight through, while
 * InsertRtfMemoPar buffers it and removes the \par found at the position InsertRtf reports.
 * kwtable is sorted by name once, when the class is initialized, and maps each accepted control
 * word to an action and a code.
 */
using System;
using System.IO;
using AldaTec;

namespace RalraFen
{
	#region class RalraFen
	// insertion of an RTF text (the FRTF format) into the report
	public static class RalraFen
	{
		/// <summary>
		/// Aliases of EKkwActionMethod values used in the rows of kwtable.
		/// </summary>
		const EKkwActionMethod Skip = EKkwActionMethod.amSkip;
		const EKkwActionMethod Save = EKkwActionMethod.amSave;
		const EKkwActionMethod Change = EKkwActionMethod.amSaveChange;
		const EKkwActionMethod SkipBlock = EKkwActionMethod.amSkipBlock;
		const EKkwActionMethod SaveBlock = EKkwActionMethod.amSaveBlock;
		const EKkwActionMethod ReadBlock = EKkwActionMethod.amReadBlockRun;
		const EKkwActionMethod SkipInTable = EKkwActionMethod.amSkipInTable;

		// control words (as EkStream reads them, with their backslash) an inserted RTF text may hold,
		// sorted by name for EkStream.FindKeyWord;
		// a word that is not here is dropped
		public static readonly TEKkwAction[] kwtable = Sorted(new TEKkwAction[] {
			// header words
			new TEKkwAction("\\rtf", Skip, 0), new TEKkwAction("\\ansi", Skip, 0), new TEKkwAction("\\ansicpg", Skip, 0),
			new TEKkwAction("\\mac", Skip, 0), new TEKkwAction("\\pc", Skip, 0), new TEKkwAction("\\pca", Skip, 0),
			new TEKkwAction("\\deflang", Skip, 0), new TEKkwAction("\\deflangfe", Skip, 0), new TEKkwAction("\\viewkind", Skip, 0),
			new TEKkwAction("\\deff", EKkwActionMethod.amSkipRun, 1),
			// tables of the text, merged into the report's tables
			new TEKkwAction("\\fonttbl", ReadBlock, 2), new TEKkwAction("\\colortbl", ReadBlock, 4),
			new TEKkwAction("\\stylesheet", ReadBlock, 5),
			// document-level destinations
			new TEKkwAction("\\info", SkipBlock, 0), new TEKkwAction("\\generator", SkipBlock, 0),
			new TEKkwAction("\\xmlnstbl", SkipBlock, 0), new TEKkwAction("\\rsidtbl", SkipBlock, 0),
			new TEKkwAction("\\latentstyles", SkipBlock, 0), new TEKkwAction("\\themedata", SkipBlock, 0),
			new TEKkwAction("\\colorschememapping", SkipBlock, 0), new TEKkwAction("\\datastore", SkipBlock, 0),
			new TEKkwAction("\\defchp", SkipBlock, 0), new TEKkwAction("\\defpap", SkipBlock, 0),
			new TEKkwAction("\\listtable", SkipBlock, 0), new TEKkwAction("\\listoverridetable", SkipBlock, 0),
			new TEKkwAction("\\pgdsctbl", SkipBlock, 0), new TEKkwAction("\\mmathpr", SkipBlock, 0),
			new TEKkwAction("\\userprops", SkipBlock, 0), new TEKkwAction("\\bkmkstart", SkipBlock, 0),
			new TEKkwAction("\\bkmkend", SkipBlock, 0), new TEKkwAction("\\nonshppict", SkipBlock, 0),
			new TEKkwAction("\\pict", SaveBlock, 0),
			// section and page words
			new TEKkwAction("\\sectd", SkipInTable, 0), new TEKkwAction("\\sect", SkipInTable, 0),
			new TEKkwAction("\\page", SkipInTable, 0), new TEKkwAction("\\paperw", SkipInTable, 0),
			new TEKkwAction("\\paperh", SkipInTable, 0), new TEKkwAction("\\margl", SkipInTable, 0),
			new TEKkwAction("\\margr", SkipInTable, 0), new TEKkwAction("\\margt", SkipInTable, 0),
			new TEKkwAction("\\margb", SkipInTable, 0), new TEKkwAction("\\pgwsxn", SkipInTable, 0),
			new TEKkwAction("\\pghsxn", SkipInTable, 0), new TEKkwAction("\\cols", SkipInTable, 0),
			new TEKkwAction("\\sbknone", SkipInTable, 0), new TEKkwAction("\\linex", SkipInTable, 0),
			// numbers of fonts, colours and styles, renumbered
			new TEKkwAction("\\f", Change, 6), new TEKkwAction("\\cb", Change, 7),
			new TEKkwAction("\\cf", Change, 8), new TEKkwAction("\\chcbpat", Change, 8), new TEKkwAction("\\chcfpat", Change, 8),
			new TEKkwAction("\\cbpat", Change, 8), new TEKkwAction("\\cfpat", Change, 8), new TEKkwAction("\\brdrcf", Change, 8),
			new TEKkwAction("\\clcbpat", Change, 8), new TEKkwAction("\\clcfpat", Change, 8), new TEKkwAction("\\ulc", Change, 8),
			new TEKkwAction("\\s", Change, 9), new TEKkwAction("\\cs", Change, 10), new TEKkwAction("\\ds", Change, 11),
			new TEKkwAction("\\plain", Change, 12), new TEKkwAction("\\highlight", Change, 13),
			new TEKkwAction("\\row", Change, 14), new TEKkwAction("\\pnf", Change, 15), new TEKkwAction("\\pard", Change, 16),
			new TEKkwAction("\\tx", Change, 17), new TEKkwAction("\\ts", Change, 19),
			new TEKkwAction("\\par", EKkwActionMethod.amSaveRun, 18),
			// character and paragraph formatting, kept as they are
			new TEKkwAction("\\b", Save, 0), new TEKkwAction("\\i", Save, 0), new TEKkwAction("\\ul", Save, 0),
			new TEKkwAction("\\uld", Save, 0), new TEKkwAction("\\uldb", Save, 0), new TEKkwAction("\\ulw", Save, 0),
			new TEKkwAction("\\ulnone", Save, 0), new TEKkwAction("\\strike", Save, 0), new TEKkwAction("\\striked", Save, 0),
			new TEKkwAction("\\caps", Save, 0), new TEKkwAction("\\scaps", Save, 0), new TEKkwAction("\\v", Save, 0),
			new TEKkwAction("\\outl", Save, 0), new TEKkwAction("\\shad", Save, 0), new TEKkwAction("\\super", Save, 0),
			new TEKkwAction("\\sub", Save, 0), new TEKkwAction("\\nosupersub", Save, 0), new TEKkwAction("\\up", Save, 0),
			new TEKkwAction("\\dn", Save, 0), new TEKkwAction("\\fs", Save, 0), new TEKkwAction("\\expnd", Save, 0),
			new TEKkwAction("\\expndtw", Save, 0), new TEKkwAction("\\kerning", Save, 0), new TEKkwAction("\\charscalex", Save, 0),
			new TEKkwAction("\\lang", Save, 0), new TEKkwAction("\\langfe", Save, 0), new TEKkwAction("\\langnp", Save, 0),
			new TEKkwAction("\\noproof", Save, 0), new TEKkwAction("\\ltrch", Save, 0), new TEKkwAction("\\rtlch", Save, 0),
			new TEKkwAction("\\ltrpar", Save, 0), new TEKkwAction("\\rtlpar", Save, 0), new TEKkwAction("\\loch", Save, 0),
			new TEKkwAction("\\hich", Save, 0), new TEKkwAction("\\dbch", Save, 0), new TEKkwAction("\\uc", Save, 0),
			new TEKkwAction("\\u", Save, 0), new TEKkwAction("\\ql", Save, 0), new TEKkwAction("\\qc", Save, 0),
			new TEKkwAction("\\qr", Save, 0), new TEKkwAction("\\qj", Save, 0), new TEKkwAction("\\li", Save, 0),
			new TEKkwAction("\\ri", Save, 0), new TEKkwAction("\\fi", Save, 0), new TEKkwAction("\\lin", Save, 0),
			new TEKkwAction("\\rin", Save, 0), new TEKkwAction("\\sb", Save, 0), new TEKkwAction("\\sa", Save, 0),
			new TEKkwAction("\\sl", Save, 0), new TEKkwAction("\\slmult", Save, 0), new TEKkwAction("\\keep", Save, 0),
			new TEKkwAction("\\keepn", Save, 0), new TEKkwAction("\\widctlpar", Save, 0), new TEKkwAction("\\nowidctlpar", Save, 0),
			new TEKkwAction("\\pagebb", Save, 0), new TEKkwAction("\\tqr", Save, 0), new TEKkwAction("\\tqc", Save, 0),
			new TEKkwAction("\\tqdec", Save, 0), new TEKkwAction("\\tb", Save, 0), new TEKkwAction("\\tab", Save, 0),
			new TEKkwAction("\\line", Save, 0), new TEKkwAction("\\brdrt", Save, 0), new TEKkwAction("\\brdrb", Save, 0),
			new TEKkwAction("\\brdrl", Save, 0), new TEKkwAction("\\brdrr", Save, 0), new TEKkwAction("\\brdrs", Save, 0),
			new TEKkwAction("\\brdrw", Save, 0), new TEKkwAction("\\brsp", Save, 0), new TEKkwAction("\\shading", Save, 0),
			new TEKkwAction("\\trowd", Save, 0), new TEKkwAction("\\trgaph", Save, 0), new TEKkwAction("\\trleft", Save, 0),
			new TEKkwAction("\\trrh", Save, 0), new TEKkwAction("\\trqc", Save, 0), new TEKkwAction("\\cellx", Save, 0),
			new TEKkwAction("\\clbrdrt", Save, 0), new TEKkwAction("\\clbrdrb", Save, 0), new TEKkwAction("\\clbrdrl", Save, 0),
			new TEKkwAction("\\clbrdrr", Save, 0), new TEKkwAction("\\clvertalc", Save, 0), new TEKkwAction("\\intbl", Save, 0),
			new TEKkwAction("\\cell", Save, 0), new TEKkwAction("\\lquote", Save, 0), new TEKkwAction("\\rquote", Save, 0),
			new TEKkwAction("\\ldblquote", Save, 0), new TEKkwAction("\\rdblquote", Save, 0), new TEKkwAction("\\bullet", Save, 0),
			new TEKkwAction("\\endash", Save, 0), new TEKkwAction("\\emdash", Save, 0), new TEKkwAction("\\enspace", Save, 0),
			new TEKkwAction("\\emspace", Save, 0), new TEKkwAction("\\field", Save, 0), new TEKkwAction("\\fldinst", Save, 0),
			new TEKkwAction("\\fldrslt", Save, 0), new TEKkwAction("\\shppict", Save, 0)
		});

		static TEKkwAction[] Sorted(TEKkwAction[] table)
		{
			// Sorts the array in place by name, each name including its leading backslash, using
			// culture-sensitive String.Compare, and returns the same array.
			Array.Sort(table, delegate (TEKkwAction a, TEKkwAction b) { return String.Compare(a.n, b.n); });
			return table;
		}

		// runs an EkStream over the RTF text s into OutStream, the text's tables merged into the report's tables;
		// returns the end position in OutStream of the text's last \par, -1 when it has none
		internal static long InsertRtf(EkBaseRTFReport Owner, Stream OutStream, string s)
		{
			// The text is encoded with the report's write encoding, and EkStream reads it from a
			// MemoryStream.
			EkStream eks = new EkStream(Owner, new MemoryStream(Owner.FWriteEncoding.GetBytes(s)));
			try
			{
				// The report's entries are copied first and their counts recorded, so any entry at
				// or past those counts after Process came from the inserted text.
				foreach (object o in Owner.RTFFont)
					eks.FontTable.Add(o.ToString());
				foreach (object o in Owner.RTFColor)
					eks.ColorTable.Add(o.ToString());
				foreach (object o in Owner.RTFStyle)
					eks.StyleTable.Add(o.ToString());
				int fonts = eks.FontTable.Count;
				int colors = eks.ColorTable.Count;
				int styles = eks.StyleTable.Count;
				// OutStream is set before Process so the output goes to the caller's stream.
				eks.OutStream = OutStream;
				eks.Process();
				// Only entries added during Process are copied back. With 3 fonts seeded and 5
				// after, indexes 3 and 4 are appended to RTFFont.
				for (int i = fonts; i < eks.FontTable.Count; i++)
					Owner.RTFFont.Add(eks.FontTable.get_strings(i));
				for (int i = colors; i < eks.ColorTable.Count; i++)
					Owner.RTFColor.Add(eks.ColorTable.get_strings(i));
				for (int i = styles; i < eks.StyleTable.Count; i++)
					Owner.RTFStyle.Add(eks.StyleTable.get_strings(i));
				// FLastParPosition is read here, before the finally block destroys the stream.
				return eks.FLastParPosition;
			}
			finally
			{
				// Destroy runs even when Process throws.
				eks.Destroy();
			}
		}

		// FRTF: the text with its last \par
		public static void InsertRtfMemo(EkBaseRTFReport Owner, Stream OutStream, ref string s)
		{
			// The \par position is not needed here, so the output, last \par included, goes
			// straight to OutStream.
			InsertRtf(Owner, OutStream, s);
		}

		// FRTF: the text without its last \par
		public static void InsertRtfMemoPar(EkBaseRTFReport Owner, Stream OutStream, ref string s)
		{
			// The output is buffered because the \par position is only known after processing.
			MemoryStream ms = new MemoryStream();
			long p = InsertRtf(Owner, ms, s);
			byte[] b = ms.ToArray();
			int n = b.Length;
			int cut = 0;
			// p of -1 means the text had no \par. n then stays the full length and cut stays 0, so
			// the second Write writes 0 bytes.
			if (p > -1)
			{
				// The tail from p is decoded and searched for the first \par. n becomes its start
				// and cut its length, or 5 when a delimiting space follows.
				string tail = Owner.FWriteEncoding.GetString(b, (int)p, n - (int)p);
				int i = tail.IndexOf("\\par", StringComparison.Ordinal);
				if (i > -1)
				{
					cut = 4;
					if (i + 4 < tail.Length && tail[i + 4] == ' ')
						cut = 5;
					n = (int)p + i;
				}
			}
			// With p = 100 and a tail of "\par }", bytes 0..99 are written and then everything
			// from 105 on, which leaves "}".
			OutStream.Write(b, 0, n);
			OutStream.Write(b, n + cut, b.Length - n - cut);
		}
	}
	#endregion class RalraFen
}
