/*
 * Form that paints only in its own paint handler through a double buffer, avoiding flicker.
 */
using System.Windows.Forms;

namespace Bridelia
{
    class DoublebufferedForm : Form
    {
        public DoublebufferedForm()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            UpdateStyles();
        }
    }
}
