using System;
using System.Windows.Forms;
using EkRtfUtils;
using BraviTo;
using AldaTec;
using EkRtfScans;
using BeldeDex;
using EkFormat;

namespace BeldeDex
{
	public class EkUDFEventArgs : System.EventArgs
	{
		public object[] Args;
		public int ArgCount;
		public object UDFResult;
	}
}
