using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Text caret of a control: a thin bar in the owner's client area. A position off the page
    /// (negative) keeps it hidden; it hides when the owner loses the focus.
    /// </summary>
    internal class Caret
    {
        private Control _bar;
        private Point _position = Point.Empty;

        public Caret(Control owner)
        {
            _bar = new Control();
            _bar.BackColor = Color.Black;
            _bar.Enabled = false;
            _bar.Visible = false;
            owner.Controls.Add(_bar);
            owner.LostFocus += delegate { Hide(); };
        }

        public Size Size
        {
            get { return _bar.Size; }
            set { _bar.Size = value; }
        }

        public Point Position
        {
            get { return _position; }
            set
            {
                _position = value;
                _bar.Location = value;
            }
        }

        public void Show()
        {
            _bar.Visible = _position.X >= 0 && _position.Y >= 0;
        }

        public void Hide()
        {
            _bar.Visible = false;
        }
    }
}
