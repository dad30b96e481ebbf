/*
 * Paints a title strip: a background, an optional icon with magenta keyed out, the caption text
 * and, in form style, a one-pixel frame. Each setter and each text change only invalidates, so all
 * drawing happens in OnPaint. OnPaint picks its colors from FormAppearance: white text on the head
 * color with a border, or black text on white without one.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Title bar of a GTPUMasterDialog: an optional icon (magenta is transparent) and the title
    /// text. With FormAppearance it is drawn as a window caption framed with BorderPen.
    /// </summary>
    internal class TpsCtrlTitlePanel : Panel
    {
        private Image _icon;
        private bool _formAppearance;
        private Pen _borderPen = new Pen(TpsControl.DRAVEVIO_BG_Head_W);
        private ImageAttributes _imageAttribute = new ImageAttributes();

        public TpsCtrlTitlePanel()
        {
            // Pixels that are exactly Color.Magenta become transparent whenever the icon is drawn
            // with these attributes.
            _imageAttribute.SetColorKey(Color.Magenta, Color.Magenta);
        }

        public Image Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                Invalidate();
            }
        }

        public bool FormAppearance
        {
            get { return _formAppearance; }
            set
            {
                _formAppearance = value;
                Invalidate();
            }
        }

        public Pen BorderPen
        {
            get { return _borderPen; }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(_formAppearance ? TpsControl.DRAVEVIO_BG_Head_W : Color.White);
            int left = 4;
            if (_icon != null)
            {
                // The icon is drawn at its native size and centred vertically; a 24-pixel icon in
                // a 40-pixel panel, for example, starts at y = 8.
                g.DrawImage(_icon, new Rectangle(left, (Height - _icon.Height) / 2, _icon.Width, _icon.Height),
                    0, 0, _icon.Width, _icon.Height, GraphicsUnit.Pixel, _imageAttribute);
                // The text starts 4 pixels right of the icon, so with a 24-pixel icon it is drawn
                // at x = 4 + 24 + 4 = 32.
                left += _icon.Width + 4;
            }
            using (Brush brush = new SolidBrush(_formAppearance ? Color.White : Color.Black))
            {
                g.DrawString(Text, TpsFont.CaptionFont, brush, left, (Height - TpsFont.CaptionFont.Height) / 2);
            }
            if (_formAppearance)
            {
                // Width - 1 and Height - 1 keep the frame's right and bottom edges inside the
                // panel.
                g.DrawRectangle(_borderPen, 0, 0, Width - 1, Height - 1);
            }
            base.OnPaint(e);
        }
    }
}
