/*
 * Holds a string together with a SizeF through read-write properties.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    class MeasureStringItem
    {
        private string _str;
        private SizeF  _size;
        
        public string text      { get { return _str; } set { _str = value;} }// end text
        public SizeF   size     { get { return _size; } set { _size = value;} }// end size
        
		/// <summary>
		/// Starts with an empty string and a zero size rather than null.
		/// </summary>
		public MeasureStringItem()
		{
            _str = "";
            _size = new SizeF(0,0);
		}// end MeasureStringItem

        public MeasureStringItem(string text, SizeF size)
        {
            _str    = text;
            _size   = size;
        }// end MeasureStringItem
    }
}
