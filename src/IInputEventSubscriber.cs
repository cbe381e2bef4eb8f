/*
 * Input callbacks that the image view forwards to the active tool. The tools here return true when
 * they act on an event, which is mostly for the left button.
 */
using System;
using System.Windows.Forms;

namespace HeightMapTweak
{
    public interface IInputEventSubscriber
    {
        bool OnMouseDown(MouseEventArgs e);
        bool OnMouseUp(MouseEventArgs e);
        bool OnMouseEnter(EventArgs e);
        bool OnMouseLeave(EventArgs e);
        bool OnMouseMove(MouseEventArgs e);
        bool OnMouseClick(MouseEventArgs e);
        bool OnMouseDoubleClick(EventArgs e);
        bool OnMouseWheel(MouseEventArgs e);
        bool OnKeyDown(KeyEventArgs e);
    }
}
