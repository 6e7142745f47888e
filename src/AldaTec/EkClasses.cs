/*
 * EkColor packs three byte components into one EkColorType value, with red in the low byte and
 * blue in the high byte. EkColorStringList hands out stable indexes for color strings and adds
 * each new one only once. EkImageFormat keeps pixel size, percentage scale and millimetre size for
 * each axis in step. Changing any one of them rescales the others on that axis, and when
 * Proportional is set, the other axis too. Border settings pass through SetBorder, which caps the
 * width and stores it multiplied by 20 in BorderTwips.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using BraviTo;

namespace AldaTec
{
	// EkColor class
	public class EkColor
	{
		// Protected varibles
		internal byte fr;   // red component
		internal byte fg;   // Green component
		internal byte fb;   // Blue component

		// Public properties
		[System.ComponentModel.Browsable(false)] public byte  r {
			get { return fr; }
			set { SetFr(value); }
		}
		[System.ComponentModel.Browsable(false)] public byte  g {
			get { return fg; }
			set { SetFg(value); }
		}
		[System.ComponentModel.Browsable(false)] public byte  b {
			get { return fb; }
			set { SetFb(value); }
		}
		[System.ComponentModel.Browsable(false)]
		public EkColorType  color
		{
			get { return GetColor(); }
			set { SetColor(value); }
		}

		// Constructors

		public EkColor()
		{
			fr = 0; fg = 0; fb = 0;
		}

		// Protected methods 

		protected internal EkColorType GetColor()
		{
			// Example: r=0x12, g=0x34, b=0x56 packs to 0x563412.
			return (EkColorType)(fb<<16 | fg<<8 | fr);
		}
		protected internal void SetColor(EkColorType Value)
		{
			// Reverses GetColor; bits above the low 24 of Value are masked away.
			fb = (byte)(((long)Value & 0xFF0000)>>16);
			fg = (byte)(((long)Value & 0xFF00)>>8);
			fr = (byte)((long)Value & 0xFF);
		}
		protected internal void SetFr(byte Value)
		{
			if (Value != fr)
				fr = Value;
		}
		protected internal void SetFg(byte Value)
		{
			if (Value != fg)
				fg = Value;
		}
		protected internal void SetFb(byte Value)
		{
			if (Value != fb)
				fb = Value;
		}
	}

	// EkFontStringList class
	public class EkFontStringList : System.Collections.ArrayList
	{
		public EkFontStringList() : base() { }
		public EkFontStringList(int capacity) : base(capacity) { }
		public EkFontStringList(System.Collections.ICollection c) : base(c) { }
	}

	// EkColorStringList class
	public class EkColorStringList : System.Collections.ArrayList
	{
		public EkColorStringList() : base() { }
		public EkColorStringList(int capacity) : base(capacity) { }
		public EkColorStringList(System.Collections.ICollection c) : base(c) { }

		//Public methods

		public int UseColor(String s)
		{
			int return_value;
			// IndexOf compares with Equals, so a string equal to one already stored returns the
			// existing index.
			return_value = IndexOf(s);
			if (return_value == -1)	// not found
			{
				// The first Add puts a ';' entry at index 0. For example, on an empty list
				// UseColor("red") stores ';' at 0 and "red" at 1 and returns 1, and a later
				// UseColor("red") returns 1 again.
				if (Count == 0)
					Add(';');
				return_value = Add(s);
			}
			return return_value;
		}
	}

	public class EkImageFormat
	{
		// Protected variables

		internal double FSizeXmm;
		internal double FSizeYmm;
		internal ushort FSizeX;
		internal ushort FSizeY;
		internal ushort FScaleX;
		internal ushort FScaleY;
		/// <summary>
		/// SetBorder copies fields into this one instance rather than replacing it, so the object
		/// returned by Border stays the same.
		/// </summary>
		internal EkImageBorder FBorder = new EkImageBorder();
		internal byte FBorderTwips;
		internal bool FProportional;

		// Public properties

		[System.ComponentModel.Browsable(false)]
		public ushort SizeX { get { return FSizeX; } }

		[System.ComponentModel.Browsable(false)]
		public ushort SizeY { get { return FSizeY; } }

		[System.ComponentModel.Browsable(false)]
		public ushort ScaleX
		{
			get { return FScaleX; }
			set { SetScaleX(value); }
		}

		[System.ComponentModel.Browsable(false)]
		public ushort ScaleY
		{
			get { return FScaleY; }
			set { SetScaleY(value); }
		}

		[System.ComponentModel.Browsable(false)]
		public double SizeXmm
		{
			get { return FSizeXmm; }
			set { SetSizeXmm(value); }
		}

		[System.ComponentModel.Browsable(false)]
		public double SizeYmm
		{
			get { return FSizeYmm; }
			set { SetSizeYmm(value); }
		}

		[System.ComponentModel.Browsable(false)]
		public EkImageBorder Border { get { return FBorder; } }

		[System.ComponentModel.Browsable(false)]
		public byte BorderTwips { get { return FBorderTwips; } }


		[System.ComponentModel.Browsable(false)]
		public bool Proportional
		{
			get { return FProportional; }
			set { FProportional = value; }
		}

		// Constructor

		public EkImageFormat
		(
			ushort x, ushort y, double Xmm, double Ymm
		)
		{
			FSizeX = x;
			FSizeY = y;
			// A scale of 100 means the given pixel and millimetre sizes are taken as they are.
			FScaleX = 100;
			FScaleY = 100;
			FProportional = true;
			FSizeXmm = Xmm;
			FSizeYmm = Ymm;
			FBorder.BrType = EkImageBorderType.brNone;
			FBorder.Width = 0;
			FBorder.ColorIndex = 0;
		}

		// Protected methods

		protected internal void SetScaleX(ushort Value)
		{
			double ExtIncr;

			// The minimum of 1 keeps FScaleX nonzero, since later calls divide by it.
			if (Value < 1)
				Value = 1;

			// Example: FScaleX 100, FSizeX 200, Value 150 gives ExtIncr 1.5, so FSizeX becomes 300
			// and FSizeXmm grows by half.
			ExtIncr = (double)Value / FScaleX;
			FScaleX = Value;
			FSizeX = (ushort)Math.Round(FSizeX * ExtIncr);
			FSizeXmm = FSizeXmm * ExtIncr;

			// The Y scale is multiplied by the same ratio, not set to Value, so unequal X and Y
			// scales keep their ratio.
			if (FProportional)
			{
				FScaleY = (ushort)Math.Round(FScaleY * ExtIncr);
				FSizeY = (ushort)Math.Round(FSizeY * ExtIncr);
				FSizeYmm = FSizeYmm * ExtIncr;
			}
		}

		protected internal void SetScaleY(ushort Value)
		{
			double ExtIncr;

			if (Value < 1)
				Value = 1;

			ExtIncr = (double)Value / FScaleY;
			FScaleY = Value;
			FSizeY = (ushort)Math.Round(FSizeY * ExtIncr);
			FSizeYmm = FSizeYmm * ExtIncr;

			if (FProportional)
			{
				FScaleX = (ushort)Math.Round(FScaleX * ExtIncr);
				FSizeX = (ushort)Math.Round(FSizeX * ExtIncr);
				FSizeXmm = FSizeXmm * ExtIncr;
			}
		}

		protected internal void SetSizeXmm(double Value)
		{
			double Incr;
			// Zero, negative or unchanged values are ignored. If the stored size is zero, Incr is
			// 1, so only the millimetre value changes.
			if ((Value <= 0) || (Value == FSizeXmm))
				return;
			if (FSizeXmm > 0)
				Incr = Value / FSizeXmm;
			else
				Incr = 1;

			FSizeXmm = Value;
			FSizeX = (ushort)Math.Round(FSizeX * Incr);
			// The scale follows the same ratio as the size. For example, 50 mm to 100 mm doubles
			// both FSizeX and FScaleX.
			FScaleX = (ushort)Math.Round(FScaleX * Incr);

			if (FProportional)
			{
				FSizeYmm = FSizeYmm * Incr;
				FSizeY = (ushort)Math.Round(FSizeY * Incr);
				FScaleY = (ushort)Math.Round(FScaleY * Incr);
			}
		}

		protected internal void SetSizeYmm(double Value)
		{
			double Incr;
			if ((Value <= 0) || (Value == FSizeYmm))
				return;
			if (FSizeYmm > 0)
				Incr = Value / FSizeYmm;
			else
				Incr = 1;

			FSizeYmm = Value;
			FSizeY = (ushort)Math.Round(FSizeY * Incr);
			FScaleY = (ushort)Math.Round(FScaleY * Incr);

			if (FProportional)
			{
				FSizeXmm = FSizeXmm * Incr;
				FSizeX = (ushort)Math.Round(FSizeX * Incr);
				FScaleX = (ushort)Math.Round(FScaleX * Incr);
			}
		}

		protected internal void SetBorder(EkImageBorder Value)
		{
			double Temp;
			FBorder.BrType = Value.BrType;

            Temp = Value.Width;
            // The cap is written back into the caller's Value object as well.
            if (Temp > 3.5)
                Value.Width = 3.5F;
            // Example: a width of 3.5 gives 70, and anything that rounds above 75 is held at 75.
            byte temp2 = (byte)Math.Round(20 * Value.Width);
            if (temp2 > 75)
                temp2 = 75;
            FBorderTwips = temp2;
            // A width that rounds to zero, such as 0.02 giving 0.4, turns the border off
            // regardless of the requested type.
            if (FBorderTwips == 0)
                FBorder.BrType = EkImageBorderType.brNone;
            FBorder.ColorIndex = Value.ColorIndex;
		}

		// Public methods

		public void FitScaleToX(ushort x)
		{
			if (x < 1)
				x = 1;

            // Example: with FScaleX at 100 and FSizeX 200, x=300 gives ExtIncr 1.5, so a scale of
            // 150 is passed to SetScaleX.
            double ExtIncr = (double)x / FSizeX;
			ushort temp3 = (ushort)Math.Round(100 * ExtIncr);
			SetScaleX(temp3);
		}

		public void FitScaleToY(ushort y)
		{
			if (y < 1)
				y = 1;

            double ExtIncr = (double)y / FSizeY;
			ushort temp3 = (ushort)Math.Round(100 * ExtIncr);
			SetScaleY(temp3);
		}

		public void SetSizeXY
		(
			ushort x, ushort y, double Xmm, double Ymm
		)
		{
			// Scales reset to 100 without rescaling. Border and Proportional are left as they
			// were.
			FSizeX = x;
			FSizeY = y;
			FScaleX = 100;
			FScaleY = 100;
			FSizeXmm = Xmm;
			FSizeYmm = Ymm;
		}

		public void SetBorderType(EkImageBorderType BrType, float BrWidth, ushort ColorIndex)
		{
			// A temporary border is built so the values pass through SetBorder's capping and twips
			// conversion.
			EkImageBorder b = new EkImageBorder();
			b.BrType = BrType;
			b.Width = BrWidth;
			b.ColorIndex = ColorIndex;
			SetBorder(b);
		}
	}
}
