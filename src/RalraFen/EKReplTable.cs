/*
 * Maps integers from old values to new values and provides a small byte buffer. EKReplTable
 * collects pairs through AddRepl, sorts them by old value the first time a lookup follows a
 * change, and Old2New binary-searches that order, returning the input unchanged when it finds no
 * pair. EkGetMem wraps a byte array read and written as one-byte chars. TEKkwAction groups a
 * string, an EKkwActionMethod value and a number.
 */
using System;

namespace RalraFen
{
	#region struct TEKkwAction
	public struct TEKkwAction
	{
		public string n;
		public EKkwActionMethod a;
		public ushort /*System.UInt16*/ proc;

		#region public TEKkwAction(string n, EKkwActionMethod a, System.UInt16 proc)
		public TEKkwAction(string n, EKkwActionMethod a, ushort /*System.UInt16*/ proc)
		{
			this.n = n;
			this.a = a;
			this.proc = proc;
		}
		#endregion public TEKkwAction(string n, EKkwActionMethod a, UInt16 proc)
	}
	#endregion struct TEKkwAction

	#region class EkGetMem
	// class EkGetMem
	public class EkGetMem : System.IDisposable
	{
		// memory
		internal byte[] FMem;
		// destructor called
		protected internal bool Disposed_;

		#region public byte[] Mem { get; }
		public byte[] Mem
		{
			get
			{
				return this.FMem;
			}
		}
		#endregion public byte[] Mem { get; }

		#region public char this[int index] { get; set; }
		public char this[int index]
		{
			get
			{
				return this.GetItem(index);
			}
			set
			{
				this.SetItem(index, value);
			}
		}
		#endregion public char this[int index] { get; set; }

		#region public EkGetMem(int Size)
		public EkGetMem(int Size)
		{
			// Resizing the null field creates a zero-filled array of Size bytes.
			System.Array.Resize(ref FMem, Size);
		}
		#endregion public EkGetMem(int Size)

		#region protected internal char GetItem(int index)
		protected internal char GetItem(int index)
		{
			// Convert.ToChar on a byte gives the character with the same code, 0 to 255.
			return Convert.ToChar(FMem[index]);
		}
		#endregion protected internal char GetItem(int index)

		#region protected internal void SetItem(int index, char Value)
		protected internal void SetItem(int index, char Value)
		{
			FMem[index] = (byte)Value;
		}
		#endregion protected internal void SetItem(int index, char Value)

		#region public void Dispose()
		public void Dispose()
		{
			if (Disposed_)
				return;
			// Leaves an empty array rather than null, so the indexer throws after disposal.
			System.Array.Resize(ref FMem, 0);
			Disposed_ = true;
		}
		#endregion public void Dispose()

		#region public virtual void Destroy()
		public virtual void Destroy()
		{
			this.Dispose();
		}
		#endregion public virtual void Destroy()
	}
	#endregion class EkGetMem

	#region class EKReplTable
	// class EKReplTable
	public class EKReplTable : System.IDisposable
	{
		// dynamic array
		internal EKReplCell[] FRepl;
		// FRepl array item count
		internal int FReplCount;
		// FRepl is sorted?
		internal bool FReplSorted;
		// destructor called
		protected internal bool Disposed_;

		#region public EKReplTable()
		public EKReplTable()
		{
			FRepl = null;
			FReplCount = 0;
			FReplSorted = false;
		}
		#endregion public EKReplTable()

		#region private static void SortReplTable_Sort(EKReplTable Self, int l, int r)
		#region procedure Sort(l, r: Integer);
		/// <summary>
		/// Quicksort on the old field with the middle element as pivot. Both scans stop on keys
		/// equal to the pivot, so runs of equal keys still split. Example: olds [9, 2, 5] take
		/// pivot 2 and become [2, 9, 5]; the right part [9, 5] then sorts to [5, 9].
		/// </summary>
		private static void SortReplTable_Sort(EKReplTable Self, int l, int r)
		{
			int i, j;
			int x;
			i = l; j = r; x = Self.FRepl[(l + r) / 2].old;
			do
			{
				while (Self.FRepl[i].old < x) i++;
				while (x < Self.FRepl[j].old) j--;

				if (i <= j)
				{
					EKReplCell tmp = Self.FRepl[i];
					Self.FRepl[i] = Self.FRepl[j];
					Self.FRepl[j] = tmp;
					i++; j--;
				}
			}
			while (i <= j);
			if (l < j)
				SortReplTable_Sort(Self, l, j);
			if (i < r)
				SortReplTable_Sort(Self, i, r);
		}
		#endregion procedure Sort(l, r: Integer);
		#endregion private static void SortReplTable_Sort(EKReplTable Self, int l, int r)

		#region protected internal void SortReplTable()
		protected internal void SortReplTable()
		{
			// Old2New calls this only when the count is non-zero, so r is at least 0 there.
			SortReplTable_Sort(this, 0, FReplCount - 1);
			FReplSorted = true;
		}
		#endregion protected internal void SortReplTable()

		#region protected internal void AddRepl(int vrepl, int vnew)
		/// <summary>
		/// The array grows by one on each call and the sorted flag is reset. Duplicate old values
		/// are kept, and a lookup returns whichever of them the search lands on.
		/// </summary>
		protected internal void AddRepl(int vrepl, int vnew)
		{
			FReplCount++;
			System.Array.Resize(ref FRepl, FReplCount);
			FRepl[FReplCount - 1].old = vrepl;
			FRepl[FReplCount - 1].new_ = vnew;
			FReplSorted = false;
		}
		#endregion protected internal void AddRepl(int vrepl, int vnew)

		#region protected internal int Old2New(int n)
		/// <summary>
		/// The search narrows l and r, which stay candidates, until they are adjacent or equal,
		/// then tests both. Example with olds [2, 5, 9]: for n = 9, m = 1 and 5 &lt; 9 gives l = 1,
		/// the loop stops, and r matches 9. For n = 4, r becomes 1, neither 2 nor 5 matches, and 4
		/// is returned.
		/// </summary>
		protected internal int Old2New(int n)
		{
			int Result = n;
			if (FReplCount != 0)
			{
				if (!FReplSorted)
					SortReplTable();
				int l = 0;
				// FRepl.Length equals FReplCount here, since AddRepl resizes the array to the
				// count on each call.
				int r = FRepl.Length - 1;
				int m;
				do
				{
					// Math.Round rounds halves to even: a gap of 1 gives m = l, and a gap of 3
					// gives m = l + 2.
					m = l + (int)Math.Round((r - l) / 2.0);
					if (n == FRepl[m].old)
					{
						l = m;
						break;
					}
					if (n < FRepl[m].old)
					{
						r = m;
						continue;
					}
					l = m;
				}
				while (r - l >= 2);
				if (n == FRepl[l].old)
					Result = FRepl[l].new_;
				else
				if (n == FRepl[r].old)
					Result = FRepl[r].new_;
			}
			return Result;
		}
		#endregion protected internal int Old2New(int n)

		#region public virtual void Dispose()
		public virtual void Dispose()
		{
			if (Disposed_)
				return;
			// Only the first call has an effect; later calls return at once.
			FRepl = null;
			Disposed_ = true;
		}
		#endregion public virtual void Dispose()

		#region public virtual void Destroy()
		public virtual void Destroy()
		{
			this.Dispose();
		}
		#endregion public virtual void Destroy()
	}
	#endregion class EKReplTable
}
