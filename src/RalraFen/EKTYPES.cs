/*
 * Records held by the font, style and replacement tables, plus enums for keyword kinds and
 * actions.
 */
namespace RalraFen
{
  public struct EKFontStr
  {
    public uint n;
    public string text;
  }

  public struct EKReplCell
  {
    public int old;
    public int new_;
  }

  public struct EKStyleStr
  {
    public uint n;
    /// <summary>
    /// The style kind GetString turns back into a prefix: 1 \s, 2 \*\cs, 3 \ds, 4 \*\ts.
    /// </summary>
    public byte t;
    public string text;
    public bool isnew;
  }

  public enum EKkwActionMethod : byte
  {
    amSkip, amSave, amSaveChange, amSaveRun, amSkipRun,
    amSkipBlock, amSaveBlock, amReadBlockRun, amSkipInTable
  }

  public enum EKkwType : byte
  {
    kwNone, kwOpen, kwClose, kwKeyDest, kwKeyWord, kwKeyChar, kwHexChar, kwChar
  }

}
