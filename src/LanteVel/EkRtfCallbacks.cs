/*
 * Handler signatures for the start, each record and the end of a scan, all passed an EkScanInfo,
 * plus one taking image format arguments.
 */
using System.Windows.Forms;
using BraviTo;
using AldaTec;


// Обработка событий нового формата

namespace LanteVel
{
	public delegate void EkOnScanBefore(EkScanInfo ScanInfo);
	public delegate void EkOnScanRecord(EkScanInfo ScanInfo);
	public delegate void EkOnScanEof(EkScanInfo ScanInfo);
	public delegate void EkOnImageFormat(EkImageFormatArgs e);

}
