/*
 * Swallows left and right mouse button presses, releases and double-clicks, and lets every other
 * message pass.
 */
using System.Windows.Forms;

namespace ParameterLoadingUtility
{
  public class MouseClickMessageFilter : IMessageFilter
  {
    /// <summary>
    /// These are the Win32 codes 513 to 518, WM_LBUTTONDOWN through WM_RBUTTONDBLCLK, so
    /// middle-button and wheel messages are not included.
    /// </summary>
    private const int LButtonDown = 513;
    private const int LButtonUp = 514;
    private const int LButtonDoubleClick = 515;
    private const int RButtonDown = 516;
    private const int RButtonUp = 517;
    private const int RButtonDoubleClick = 518;

    public bool PreFilterMessage(ref Message m)
    {
      switch (m.Msg)
      {
        case LButtonDown:
        case LButtonUp:
        case LButtonDoubleClick:
        case RButtonDown:
        case RButtonUp:
        case RButtonDoubleClick:
          // Returning true stops the message from being dispatched.
          return true;
        default:
          return false;
      }
    }
  }
}
