/*
 * Callback signature taking a sender and an EkUDFEventArgs, the handler type for user-defined
 * function calculation.
 */
using BraviTo;


namespace BeldeDex
{
  public delegate void EkUDFOnCalculate(object Sender, EkUDFEventArgs e);
}
