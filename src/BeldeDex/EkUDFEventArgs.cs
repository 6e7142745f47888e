/*
 * Event data holding an object array of arguments, their count and a result object for a UDF call.
 */
using System;
using System.Windows.Forms;
using BraviTo;
using AldaTec;
using BeldeDex;

namespace BeldeDex
{
	public class EkUDFEventArgs : System.EventArgs
	{
		public object[] Args;
		public int ArgCount;
		public object UDFResult;
	}
}
