/*
 * Pops up a Menu's items as a bordered list: it works out where the list goes and how big it is,
 * paints the items, and turns a press and release on the same enabled item into that item's click.
 * CalcMenuRect measures every item's text and image and stores the row height (_menuHeight) and
 * the image column size (_imageSize). RecreateImage and DrawMenuItems paint from these values and
 * GetClickIndex hit-tests with them; until CalcMenuRect runs, they are 14 and zero. OnMouseDown
 * records the pressed row in _selectedIndex, which DrawMenuItems highlights and OnMouseUp checks
 * before calling PerformClick. In all of these calculations, separator rows (items whose _break is
 * set) are only _menuItemPadding tall.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Summary description for MenuFrm.
	/// </summary>
	internal class MenuFrm : BaseFrm
    {
        /// <summary>
        /// Caps the image column, whatever the size of the largest item image.
        /// </summary>
        const int IMAGE_MAX_WIDTH = 64;
        const int IMAGE_MAX_HEIGHT = 64;
		Menu _menu;
		
		int _borderSize;
		int _menuHeight;
		int _menuItemPadding;
		int _minWidth;
		int _menuXoffset;
		int _menuTextYOffset;
		
        System.Drawing.Color _cmdBarBorderColor;
		System.Drawing.Color _cmdBarBgColor;
		System.Drawing.Color _cmdBarPressedColor;
		System.Drawing.Color _cmdBarSelectedColor;
		/// <summary>
		/// Row pressed by the last mouse down, or -1 for none; DrawMenuItems and OnMouseUp read it.
		/// </summary>
		int _selectedIndex;
		/// <summary>
		/// True when the menu opens from a command bar: it then opens upward from the start point,
		/// and its fill covers the bottom border.
		/// </summary>
		bool _commandBar;
        /// <summary>
        /// Created on first use in DrawMenuItems together with _imageAttribute, and released
        /// together with it in Dispose.
        /// </summary>
        System.Drawing.Image _checkMark;
        /// <summary>
        /// Largest item image, capped at 64 by 64; zero when no item has an image.
        /// </summary>
        System.Drawing.SizeF _imageSize;

        System.Drawing.Imaging.ImageAttributes _imageAttribute;

		/// <summary>
		/// _minWidth is the narrowest the menu may be; the row height set here is replaced by
		/// CalcMenuRect.
		/// </summary>
		public MenuFrm(System.Windows.Forms.Control caller, Menu menu, System.Drawing.Point menuStartPoint, bool commandBar, int minWidth) : base(caller)
		{
			try
			{
				_solidBrush = new System.Drawing.SolidBrush(Color.Black);
				_pen = new Pen(Color.Black);
				_borderSize = 1;
				_menuHeight = 14;
				_menuItemPadding = 10;
				_menuXoffset = 15;
				_menuTextYOffset = 0;
				_cmdBarBorderColor = Color.Black;
				_cmdBarBgColor = Color.Silver;
				_cmdBarPressedColor = Color.White;
				_cmdBarSelectedColor = TpsControl.DRAVEVIO_BG_Head_B;
				_selectedIndex = -1;

				_menu=menu;
				_commandBar = commandBar;
				_minWidth = minWidth;
				_menuStartPoint = menuStartPoint;
				this.BackColor = Color.Black;

                _checkMark = null;
                _imageAttribute = null;
                _imageSize = new SizeF();
                
                this.Invalidate();
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "MenuFrm", exc);
			}
		}

		protected override void RecreateImage(System.Drawing.Graphics g)
		{
			try
			{
                System.Drawing.Rectangle rect;
				// Width and height are reduced by one, so the right and bottom lines fall on the
				// last pixel column and row inside the client area.
				rect = new System.Drawing.Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width-1, this.ClientRectangle.Height-1);

				_pen.Color = _cmdBarBorderColor;
				g.DrawLine(_pen, rect.X, rect.Y, rect.X + rect.Width, rect.Y);
				g.DrawLine(_pen, rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
				g.DrawLine(_pen, rect.X + rect.Width, rect.Y + rect.Height, rect.X, rect.Y + rect.Height);
				g.DrawLine(_pen, rect.X, rect.Y + rect.Height, rect.X, rect.Y);
            
                rect = new System.Drawing.Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width, this.ClientRectangle.Height);
				rect.X += _borderSize;
				rect.Y += _borderSize;
				rect.Width -= (_borderSize * 2);
				// For a command-bar menu only the top border comes off the height, so the fill
				// runs to the bottom edge and paints over the bottom border line.
				rect.Height -= _borderSize;
				if(!_commandBar)
					rect.Height -= _borderSize;
				
				_solidBrush.Color = _cmdBarPressedColor;
				g.FillRectangle(_solidBrush, rect);
				
				// Items are painted last, on top of the border and background.
				DrawMenuItems(g);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "RecreateImage", exc);
			}
		}

		protected override System.Drawing.Rectangle CalcMenuRect(System.Drawing.Graphics g)
		{
			// Starts at the requested point in the caller's client coordinates with no size; on
			// error, whatever has been computed so far is returned.
			System.Drawing.Rectangle menuRect = new System.Drawing.Rectangle(_menuStartPoint.X, _menuStartPoint.Y, 0, 0);
			try
			{
                System.Drawing.SizeF itemSize = new SizeF();
				int numBreaks=0;
				// First pass: finds the widest and tallest text over all items, separators
				// included, and counts the separators.
				for(int i=0; i<_menu.MenuItems.Count; i++)
				{
					itemSize = g.MeasureString(_menu.MenuItems[i].Text, this.Font);
                    //reduce width by 6% and height by 10% for Windows platform
                    if (Environment.OSVersion.Platform != PlatformID.WinCE)
                    {
                        itemSize.Height = 0.9f * itemSize.Height;
                        itemSize.Width = 0.94f * itemSize.Width;
                    }

					if((int)itemSize.Width > menuRect.Width)
						menuRect.Width = (int)itemSize.Width;
					if(itemSize.Height > menuRect.Height)
						menuRect.Height = (int)itemSize.Height;
					if(_menu.MenuItems[i]._break)
						numBreaks+=1;
				}
				// Second pass: finds the largest normal or selected image, over non-separator
				// items only.
				_imageSize.Width = 0;
				_imageSize.Height = 0;
				for(int i=0; i<_menu.MenuItems.Count; i++)
				{
					if(!_menu.MenuItems[i]._break)
					{
						if(_menu.MenuItems[i].Image != null)
						{
							if(_imageSize.Width < _menu.MenuItems[i].Image.Width)
								_imageSize.Width = _menu.MenuItems[i].Image.Width;
							if(_imageSize.Height < _menu.MenuItems[i].Image.Height)
								_imageSize.Height = _menu.MenuItems[i].Image.Height;
						}

						if(_menu.MenuItems[i].ImageSelected != null)
						{
							if(_imageSize.Width < _menu.MenuItems[i].ImageSelected.Width)
								_imageSize.Width = _menu.MenuItems[i].ImageSelected.Width;
							if(_imageSize.Height < _menu.MenuItems[i].ImageSelected.Height)
								_imageSize.Height = _menu.MenuItems[i].ImageSelected.Height;
						}
					}
				}
				if(_imageSize.Width > IMAGE_MAX_WIDTH)
					_imageSize.Width = IMAGE_MAX_WIDTH;
				if(_imageSize.Height > IMAGE_MAX_HEIGHT)
					_imageSize.Height = IMAGE_MAX_HEIGHT;
                
                menuRect.Width = menuRect.Width + (int)_imageSize.Width;
				if(menuRect.Height < _imageSize.Height)
					menuRect.Height = (int)_imageSize.Height;
				_menuTextYOffset = (menuRect.Height / 2) - (_menuItemPadding / 2);

				// Example: text 50 by 12, no images, padding 10, and three items of which one is a
				// separator: the row height is 22, the menu height is 22*2 + 10 = 54, and the
				// width is 50 + 15*2 = 80 before the minimum width applies.
				menuRect.Height += (_menuItemPadding);
				_menuHeight = menuRect.Height;
				menuRect.Height = (menuRect.Height * (_menu.MenuItems.Count - numBreaks)) + (_menuItemPadding * numBreaks);
				menuRect.Width += (_menuXoffset * 2);
				
				if(menuRect.Width < _minWidth)
					menuRect.Width = _minWidth;
				// A menu wider than the caller starts at its left edge. Otherwise a menu running
				// past the caller's right edge is moved left to end at that edge.
				if(menuRect.Width > _caller.Width)
					menuRect.X = 0;
				else if(menuRect.X + menuRect.Width > _caller.Width)
					menuRect.X = _caller.Width - menuRect.Width;

				// A command-bar menu is placed wholly above the start point; other menus are kept
				// within the caller's height, starting at 0 when they are taller than it.
				if(_commandBar)
					menuRect.Y = menuRect.Y - menuRect.Height;
				else if(menuRect.Height > _caller.Height)
					menuRect.Y = 0;
				else if(menuRect.Y + menuRect.Height > _caller.Height)
					menuRect.Y = _caller.Height - menuRect.Height;
				
				// Everything above is relative to the caller; the returned rectangle is in screen
				// coordinates.
				menuRect = _caller.RectangleToScreen(menuRect);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "CalcMenuRect", exc);
			}
			return menuRect;
		}

		/// <summary>
		/// Walks the rows from the top, using the same heights as drawing, and returns the Index of
		/// the first row whose bottom is at or below e.Y. Example with rows 22, 10 and 22 high: Y =
		/// 25 is past the first bottom (22) and stops at the separator (bottom 32). A Y beyond the
		/// last bottom returns -1.
		/// </summary>
		private int GetClickIndex(System.Windows.Forms.MouseEventArgs e)
		{
			int top,height;
			try
			{
				top=0;
				foreach(MenuItem menuItem in _menu.MenuItems)
				{
                    height = _menuHeight;
					if(menuItem._break)
						height = _menuItemPadding;

					if(e.Y <= top+height)
						return menuItem.Index;
					top += height;
				}
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "GetClickIndex", exc);
			}
			return -1;
		}

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
                if (_menu.MenuItems.Count > 0)
                {
                    int selectedMenuItemIndex = GetClickIndex(e);
                    // A disabled row, or a press below the last row, leaves the selection as it
                    // was.
                    if (selectedMenuItemIndex != -1 && _menu.MenuItems[selectedMenuItemIndex].Enabled)
                    {
                        _selectedIndex = selectedMenuItemIndex;
                        this.Invalidate();
                    }
                }
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "OnMouseDown", exc);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				int index=0;
                // A release at or beyond the left or right edge, or on an empty menu, skips the
                // click but still resets the selection below.
                if (_menu.MenuItems.Count > 0 && e.X > 0 && e.X < this.Width)
				{
					index = GetClickIndex(e);
				    if(index != -1)
				    {
					    MenuItem mi = _menu.MenuItems[index];
					    // Only a release on the same enabled row the mouse went down on counts as
					    // a click; separators never click.
					    if(mi.Enabled && index == _selectedIndex)
					    {
						    if(mi._break)
							    return; //nothing needs to be done, return
						    mi.PerformClick();
					    }
				    }
				}
				// Clears the highlight and then runs the lost-focus handling.
				_selectedIndex = -1;
				this.OnLostFocus(EventArgs.Empty);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "OnMouseUp", exc);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if( disposing )
				{
                    // _imageAttribute is created together with _checkMark, so a non-null check
                    // mark means both exist.
                    if (_checkMark!=null)
                    {
                        _checkMark.Dispose();
                        _checkMark = null;
                        _imageAttribute.Dispose();
                    }
                }
                base.Dispose(disposing);
			}
			catch(Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Dispose", exc);
			}
		}

		private void DrawMenuItems(System.Drawing.Graphics g)
		{
			try
			{
				int top = 0;
				Rectangle itemRect;
				
				// The row rectangle spans the client width minus _menuXoffset on each side; only
				// its Y changes from row to row.
				itemRect = new Rectangle(_menuXoffset, 0, this.ClientRectangle.Width - (_menuXoffset * 2), _menuHeight);
				
				foreach(MenuItem mi in _menu.MenuItems)
				{
					// Stores each row's position on the item as it is laid out.
					mi._top=top;
					mi._height=_menuHeight;

					itemRect.Y = top;
					// The pressed non-separator row gets a full-width highlight with its text in
					// _cmdBarPressedColor; otherwise enabled text uses ForeColor and disabled text
					// uses gray.
					if(mi.Index == _selectedIndex)
					{
						if(!mi._break)
						{
							_solidBrush.Color = _cmdBarSelectedColor;
							g.FillRectangle(_solidBrush, new Rectangle(0, itemRect.Y, this.Width, itemRect.Height));
							_solidBrush.Color = _cmdBarPressedColor;
						}
					}
					else if(mi.Enabled)
						_solidBrush.Color = this.ForeColor;
					else
						_solidBrush.Color = Color.Gray;

					if(mi._break)
					{
						_pen.Color = _cmdBarBorderColor;
						// The separator line runs across the middle of its padding-high row, from
						// the left offset to the client width.
						g.DrawLine(_pen, itemRect.X, itemRect.Y + (_menuItemPadding / 2), itemRect.Width + (_menuXoffset * 2), itemRect.Y + (_menuItemPadding / 2));
						top += _menuItemPadding;
					}
					else
					{
						//draw the checkmark image if the menuitem is checked
                        if (mi.Checked)
                        {
                            // Loaded from resources once and then reused; white pixels are treated
                            // as transparent.
                            if (_checkMark == null)
                            {
                                XResourceManager resMan = new XResourceManager();
                                _checkMark = new Bitmap(resMan.GetImage("checkmark.png"));
                                _imageAttribute = new System.Drawing.Imaging.ImageAttributes();
                                _imageAttribute.SetColorKey(Color.White, Color.White);
                            }
                            if (_checkMark != null)
                            {
                                Rectangle rect = new Rectangle();
                                
                                // Placed 3 pixels left of the image and text column and centred
                                // vertically in the row.
                                rect.X = _menuXoffset - _checkMark.Width - 3;
                                rect.Y = itemRect.Y + (_menuHeight - _checkMark.Height) / 2;
                                rect.Width = _checkMark.Width;
                                rect.Height = _checkMark.Height;

                                g.DrawImage(_checkMark, rect, 0, 0, rect.Width, rect.Height, 
                                    GraphicsUnit.Pixel, _imageAttribute);
                            }
                        }

						// A pressed item shows ImageSelected instead of Image; with no
						// ImageSelected it shows no image.
						if(!mi.Pressed)
						{
							//draw the image on the left if there is one
							if(mi.Image != null)
							{
								Rectangle rect = new Rectangle();
								rect.X=_menuXoffset;
								rect.Y=itemRect.Y + ((_menuHeight - mi.Image.Height) / 2);
								// Source and destination have the same column size, so the image
								// is drawn from its top-left corner without scaling, and a larger
								// image is cropped.
								rect.Width = (int)_imageSize.Width;
								rect.Height = (int)_imageSize.Height;
								
								// Icons use magenta as the transparent colour, in attributes of their
								// own, so the check mark keeps its white key.
								using (System.Drawing.Imaging.ImageAttributes iconAttribute = new System.Drawing.Imaging.ImageAttributes())
								{
									iconAttribute.SetColorKey(Color.Magenta, Color.Magenta);
									g.DrawImage(mi.Image, rect, 0, 0, rect.Width, rect.Height, 
										GraphicsUnit.Pixel, iconAttribute);
								}
							}
                        }
						else if(mi.ImageSelected != null)
                        {
							//draw the image on the left if there is one
							Rectangle rect = new Rectangle();
							rect.X=_menuXoffset;
							rect.Y=itemRect.Y + ((_menuHeight - mi.ImageSelected.Height) / 2);
							rect.Width = (int)_imageSize.Width;
							rect.Height = (int)_imageSize.Height;

							using (System.Drawing.Imaging.ImageAttributes iconAttribute = new System.Drawing.Imaging.ImageAttributes())
							{
								iconAttribute.SetColorKey(Color.Magenta, Color.Magenta);
								g.DrawImage(mi.ImageSelected, rect, 0, 0, rect.Width, rect.Height, 
									GraphicsUnit.Pixel, iconAttribute);
							}
						}

						//draw the text centered between the two items, but after pushing it right by XoffSet
						if(_imageSize.Width == 0)
							g.DrawString(mi.Text, this.Font, _solidBrush, itemRect.X, itemRect.Y + (_menuItemPadding / 2));
						else
						{
							// With an image column, the text is centred in the space to its right.
							// Example: a client width of 110 gives a row 80 wide; a 16-wide column
							// leaves 64 starting at x 31, so 40-wide text starts at 31 + 12 = 43.
							Rectangle rect = new Rectangle();
							rect.X=_menuXoffset+(int)_imageSize.Width;
							rect.Y=itemRect.Y;
							rect.Width = itemRect.Width-(int)_imageSize.Width;
							rect.Height = itemRect.Height;
							SizeF size = g.MeasureString(mi.Text, this.Font);
							g.DrawString(mi.Text, this.Font, _solidBrush, rect.X+(rect.Width-size.Width)/2, rect.Y+(rect.Height-size.Height)/2);
						}
						// Rows advance by _menuHeight and separators by padding, matching
						// CalcMenuRect's total and GetClickIndex.
						top += _menuHeight;
					}
                }
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "DrawMenuItems", exc);
			}
		}
	}
}
