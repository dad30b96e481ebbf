/*
 * Draws a horizontal bar of buttons taken from a MainMenu's items and turns mouse presses on them
 * into item clicks and drop-down popups. Items are laid out left to right, each shifted by its
 * _offsetLeft, which ResizeCmdBarItems recomputes after the menu or its items change;
 * GetIndexPressed, UnPressButton and DrawCmdBarItems repeat that same accumulation, so they agree
 * on where each item lies. Every paint renders into a fresh off-screen bitmap: background, border,
 * then each item's pressed fill, arrow, image and text. Mouse handlers branch on each item's
 * Behaviour, while _lastCmdItem, _menu and _menuFormClosing carry state between a popup losing
 * focus and the next press.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;
using System.Resources;
using DRAVEVIO.Robotics.Diagnostics;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	public class CommandBar : TpsControl
	{
		/// <summary>
		/// How an item reacts to the mouse: Command shows pressed while held and clicks on release
		/// over itself, Menu clicks and opens a popup on press, Toggle clicks on press and stays
		/// pressed until pressed again.
		/// </summary>
		internal enum Behaviour
		{
			Command,
			Menu,
			Toggle
		}

		#region Fields

		/// <summary>
		/// Raised, with the sender of the collection's Change event, whenever the attached menu's
		/// items report a change.
		/// </summary>
		internal event EventHandler MenuItemChange;

		int _borderSize;
        int _arrowsize;
		Color _cmdBarBorderColor;
		Color _cmdBarBgColor;
		Color _cmdBarPressedColor;
		Color _cmdBarDisabledColor;
		Color _cmdBarImageTransparanceColor;
        ImageAttributes _imageAttribute;
        System.Drawing.Font _smallerFont;
		
		SolidBrush _solidBrush;
		Pen _pen;
		
		/// <summary>
		/// Index of the enabled item hit by the last mouse press, or -1; UnPressAllButtons resets
		/// it.
		/// </summary>
		int _lastCmdItem;
		/// <summary>
		/// Set when an open popup is closed, so the next press on that same Menu button closes
		/// rather than reopens; OnPaint clears it, so it only lasts until the next paint.
		/// </summary>
		bool _menuFormClosing;
		MainMenu _mainMenu;
		MenuFrm _menu;

		/// <summary>
		/// Set when the menu or its items change; the next paint calls ResizeCmdBarItems, which
		/// clears it.
		/// </summary>
		internal bool _needCalculateItems;

		TpsAlgorithms _tpsAlg;

		#endregion

		public MainMenu Menu
		{
			get { return _mainMenu; }
			set 
			{
				// Swapping menus moves the back-reference and the Change subscription from the old
				// menu to the new one, so only the current menu notifies this bar; assigning the
				// same menu does nothing.
				try
				{
					if (_mainMenu != value)
					{
						_needCalculateItems = true;

						if (_mainMenu != null)
						{
							_mainMenu._commandBar = null;
							_mainMenu.MenuItems.Change -= new EventHandler(MenuItems_Change);
						}
						_mainMenu = value;
						if (_mainMenu != null)
						{
							_mainMenu._commandBar = this;
							_mainMenu.MenuItems.Change += new EventHandler(MenuItems_Change);
						}
						Invalidate();
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.GenerateException(this, "set Menu", ex);
				}
			}
		}

		public MenuItemCollection MenuItems 
		{
			// Throws a NullReferenceException if Menu has been set to null.
			get { return Menu.MenuItems; }
		}
		
		Color BorderColor
		{
			get { return _cmdBarBorderColor; }
			set { _cmdBarBorderColor = value; }
		}
		
		Color BgColor 
		{
			get { return _cmdBarBgColor; }
			set 
			{
				_cmdBarBgColor = value;
				// ReCreateImage fills the bar with BackColor, so the colour only takes effect once
				// copied there.
				BackColor = _cmdBarBgColor;
			}
		}
		
		Color PressedColor
		{
			get { return _cmdBarPressedColor; }
			set { _cmdBarPressedColor = value; }
		}
		
		Color DisabledColor
		{
			get { return _cmdBarDisabledColor; }
			set { _cmdBarDisabledColor = value; }
		}

		int BorderSize
		{
			get { return _borderSize; }
			set { _borderSize = value; }
		}

		private void MenuItems_Change(object sender, EventArgs e)
		{
			try
			{
				_needCalculateItems = true;
				Invalidate();
				if (MenuItemChange != null)
				{
					MenuItemChange(sender, EventArgs.Empty);	
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(this, "MenuItems_Change", ex);
			}
		}

		public CommandBar() : base()
		{
            try
            {
                _lastCmdItem = -1;

                _borderSize = 1;
                _arrowsize = 8;
                _cmdBarBorderColor = Color.Black;
                _cmdBarBgColor = Color.Silver;
                _cmdBarPressedColor = Color.White;
                _cmdBarDisabledColor = Color.Gray;
                _cmdBarImageTransparanceColor = Color.Magenta;

                BackColor = _cmdBarBgColor;
                this.Width = 640;
                this.Height = 43;

                // Must follow the colour assignments above, because the image colour key is built
                // from _cmdBarImageTransparanceColor.
                _initDrawing();

                // Cleared before the menu is assigned; the Menu setter sets it again, so the first
                // paint lays out the new menu.
                _needCalculateItems = false;
                _tpsAlg = new TpsAlgorithms();

                this.Menu = new MainMenu();

                Name = "CmdBar";
            }
            catch (Exception ex)
            {
                ExceptionHandler.GenerateException(this, "CommandBar", ex);
            }
		}

		int GetIndexPressed(MouseEventArgs e, out MouseEventArgs argsItem, out int leftCorner) 
		{
			// Walks the items with the same left accumulation as the layout and returns the Index
			// of the first item whose full-height rectangle contains the point, with argsItem
			// holding the point relative to that item and leftCorner its left edge. Gaps made by
			// _offsetLeft belong to no item, so a press there, or any exception, yields -1, null
			// and 0.
			int Left = 0;
			try
			{
				Rectangle rect;

				foreach(MenuItem item in _mainMenu.MenuItems)
				{
					Left = Left + item._offsetLeft;
					rect = new Rectangle(Left, 0, item.Width, Height);
					if (rect.Contains(e.X, e.Y))
					{
						argsItem = new MouseEventArgs(MouseButtons.None, 1, e.X - Left, e.Y, -1);
						leftCorner = Left;
						return item.Index;
					}

					Left = Left + item.Width;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "GetIndexPressed", ex);
			}

			leftCorner = 0;
			argsItem = null;
			return -1;
		}

		void ResizeCmdBarItems() 
		{
			// Right-aligns the first DockToRight item and all items after it by giving that item
			// an offset equal to the bar's unused width; every other offset is reset to 0. width
			// sums the items up to and including that item, width2 those after it. Example: bar
			// 640 wide, items 100, 100 (DockToRight) and 120 give width 200, width2 120 and offset
			// 320, so the items start at 0, 420 and 520 and the last ends at 640. With no
			// DockToRight item all offsets stay 0.
			try
			{
				if (_mainMenu == null) 
				{
					return;
				}

				_needCalculateItems = false;

				int middle = -1;
				int width = 0;
				int width2 = 0;
				bool rightDock = false;
				int i;

				for (i = 0; i < _mainMenu.MenuItems.Count; i++)
				{
					MenuItem item = _mainMenu.MenuItems[i];

					item._offsetLeft = 0;

					if (rightDock)
					{
						width2 = width2 + item.Width;
					}
					else 
					{
						width = width + item.Width;
					}

					if (item.DockToRight && !rightDock) 
					{
						rightDock = true;
						middle = i;
					}
				}

				if (middle != -1) 
				{
					_mainMenu.MenuItems[middle]._offsetLeft = Width - width - width2;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "ResizeCmdBarItems", ex);
			}
		}

		private void _initDrawing()
		{
			// called inside the constructor, no need to call the inherited!
			try
			{
				// The brush and pen are shared and recoloured by each drawing step instead of
				// being created per paint.
				_solidBrush = new SolidBrush(Color.Black);
				_pen = new Pen(Color.Black);
                Font = TpsFont.CommandBarFont;
                // Fallback font for item text that wraps to more than two lines.
                _smallerFont = new System.Drawing.Font(Font.Name, 9.0f ,FontStyle.Bold);

                _imageAttribute = new ImageAttributes();
                // A key range of a single colour makes every magenta pixel of an item image
                // transparent when drawn with _imageAttribute.
                _imageAttribute.SetColorKey(_cmdBarImageTransparanceColor, _cmdBarImageTransparanceColor);

			}
			catch (Exception ex)
			{
                ExceptionHandler.GenerateException(this, "_initDrawing", ex);
			}
        }

		private void ReCreateImage(Graphics g)
		{
			try
			{
				// One pixel comes off width and height because DrawRectangle puts the right and
				// bottom edges at X+Width and Y+Height, which would otherwise fall outside the
				// client area.
				Rectangle myClientRect = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);

				_solidBrush.Color = BackColor;             
				g.FillRectangle(_solidBrush, ClientRectangle);
				_pen.Color = _cmdBarBorderColor;
				g.DrawRectangle(_pen, myClientRect);

				// Layout is recalculated here, just before drawing, rather than when the change is
				// reported.
				if (_needCalculateItems) 
				{
					ResizeCmdBarItems();
				}

				DrawCmdBarItems(g);
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "ReCreateImage", ex);
			}
		}

		void OpenMenu(int index, int x) 
		{
			try
			{
				// Creates a popup for the item at index, passing the button's left edge x and the
				// button's width, and raises the item's PopUp before showing it; _menu keeps it so
				// a later press on the bar or its focus loss closes it through MenuLostFocus.
				Point p = new Point(x, 0);

				MenuFrm menuFrm = new MenuFrm(this, _mainMenu.MenuItems[index], p, true, _mainMenu.MenuItems[index].Width);
                menuFrm.Font = Font;

				_mainMenu.MenuItems[index].PerformPopUp();
				menuFrm.Show();

				menuFrm.LostFocus += new EventHandler(MenuLostFocus);
				_menu = menuFrm;
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "OpenMenu", ex);
			}
		}

		private void MenuLostFocus(object sender, System.EventArgs e)
		{
			try
			{
				// _menu is cleared first, so a second call for the same popup only writes a trace
				// line; the handler is removed before Close so closing the form does not call back
				// in, and _menuFormClosing lets OnMouseDown tell that its press follows a close.
				if (_menu != null)
				{
					_menu = null;
					MenuFrm obj = (MenuFrm) sender;

					obj.LostFocus -= new EventHandler(MenuLostFocus);
					_menuFormClosing = true;
				
					if (_lastCmdItem >= 0) 
					{
						UnPressButton(_lastCmdItem);
					}

					obj.Close();
					obj.Dispose();
				}
				else 
				{
					Trace.WriteInternalDRAVEVIO(String.Format("[CommandBar] Menu already closed .... [{0}]\n", System.Environment.TickCount));
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(this, "MenuLostFocus", ex);
			}
		}

		private void UnPressAllButtons()
		{
			try
			{
				// Reset even when no menu is attached; only items whose Toggle is false are
				// released, and the bar is invalidated only if one actually changed.
				_lastCmdItem = -1;
				bool needRefresh = false;

				if (_mainMenu == null) 
				{
					return;
				}

				for (int i = 0; i < _mainMenu.MenuItems.Count; i++)
				{
					MenuItem item = _mainMenu.MenuItems[i];
					if (!item.Toggle && item.Pressed)
					{
						item.Pressed = false;
						needRefresh = true;
					}
				}

				if (needRefresh) 
				{
					Invalidate();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "UnPressAllButtons", ex);
			}
		}

		private void UnPressButton(int index)
		{
			try
			{
				// Only the released item's area is redrawn: its left edge is the sum of width and
				// offset of every earlier item plus its own offset, matching the layout. Example:
				// widths 100, 100 and offsets 0, 320 put item 1 at 100 + 320 = 420.
				int left = 0;
				int i;
				MenuItem item = _mainMenu.MenuItems[index];

				item.Pressed = false;

				for (i = 0; i < index; i++)
				{
					left = left + _mainMenu.MenuItems[i].Width + _mainMenu.MenuItems[i]._offsetLeft;
				}

				left = left + item._offsetLeft;

				Rectangle rect = new Rectangle(left, 0, item.Width, Height);

				Invalidate(rect);
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "UnPressButton", ex);
			}
		}

		#region Dispose
		protected override void Dispose( bool disposing )
		{
            try
            {
                // A second Dispose does nothing; buttons are released before the shared drawing
                // objects are freed.
                if (!IsDisposed)
                {
                    // Release the managed resources you added in  this derived class here.
                    if (disposing)
                    {
                        UnPressAllButtons();
                        _solidBrush.Dispose();
                        _pen.Dispose();
                        _smallerFont.Dispose();
                        _imageAttribute.Dispose();
                    }

                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.GenerateException(this, "Dispose", ex);
            }
        }
		#endregion

		#region UI Events Handling
		/// <summary>
		/// Left empty because OnPaint fills the background inside its off-screen bitmap, so
		/// painting it here as well would only draw the same area twice.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
            Bitmap drawBuffer = null;
			Graphics g = null;

			try
			{
                // Bitmap rejects a zero width or height, so a collapsed control paints into a 1 by
                // 1 bitmap instead.
                if (this.ClientSize.Width == 0 || this.ClientSize.Height == 0) 
				{
					drawBuffer = new Bitmap(1, 1);
				}
				else 
				{
					drawBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
				}
				g = Graphics.FromImage(drawBuffer);
				// Any popup-closing state from before this paint is dropped here.
				_menuFormClosing = false;
				ReCreateImage(g);
				e.Graphics.DrawImage(drawBuffer, 0, 0);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(this, "OnPaint", ex);
			}
			finally 
			{
				if (drawBuffer != null) 
				{
					drawBuffer.Dispose();
					drawBuffer = null;
				}
				if (g != null) 
				{
					g.Dispose();
					g = null;
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				// Closing open menu 
				if (_menu != null)
				{
					// Closing here sets _menuFormClosing and releases the popup's button, so
					// pressing that same Menu button again only closes the popup.
					MenuLostFocus(_menu, EventArgs.Empty);
				}

				MouseEventArgs argsItem;
				int rectLeft;
				int index = GetIndexPressed(e, out argsItem, out rectLeft);
				// A press outside every item goes to the base class; disabled items ignore it, and
				// an item with neither text nor image is never pressed.
				if (index == -1)
				{
					base.OnMouseDown(e);
				} 
				else 
				{
					MenuItem item = _mainMenu.MenuItems[index];
					if (item.Enabled)
					{
						// Toggle on current item pressed
						if (item.Pressed) 
						{
							// Pressing an already pressed item releases it without a click; for a
							// Menu item all non-toggle items are released as well.
							item.Pressed = false;
							switch (item.Behaviour) 
							{
								case Behaviour.Command:
								case Behaviour.Toggle:
									Refresh();
									break;

								case Behaviour.Menu:
									UnPressAllButtons();
									Refresh();
									break;
								default:
									break;
							}
						}
						else if (item.Text.Length != 0 || item.Image != null)
						{
							if (item.Enabled) 
							{
								switch (item.Behaviour) 
								{
									case Behaviour.Command:
										UnPressAllButtons();
										item.Pressed = true;
										Refresh();
										break;

									case Behaviour.Menu:
										// Do not open menu if menu was closed due to an outside mouse click
										if (_lastCmdItem == index && _menuFormClosing) 
										{
											// This press follows the popup of this same button
											// closing, so the flag is consumed and nothing opens.
											_menuFormClosing = false;
										} 
										else 
										{
											// Menu items raise their click first, then open the
											// popup at the button's left edge.
											UnPressAllButtons();
											item.Pressed = true;
											item.PerformClick();
											OpenMenu(index, rectLeft);
											Refresh();	
										}
										break;

									case Behaviour.Toggle:
										UnPressAllButtons();
										item.Pressed = true;
										Refresh();
										// The click comes after the synchronous Refresh, so the
										// pressed state is already drawn when click handlers run.
										item.PerformClick();
										break;

									default:
										break;
								}
							}
						}
						// Recorded for any press on an enabled item, even one that changed
						// nothing.
						_lastCmdItem = index;
					}
				}
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "OnMouseDown", ex);
            }
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				MouseEventArgs argsItem;
				int rectLeft;
				int index = GetIndexPressed(e, out argsItem, out rectLeft);
				if (index == -1)
				{
					base.OnMouseUp(e);
				} 
				else 
				{
					//Another button got pressed.  Making pressed state the same
					//since this is not a menu button.  Menu buttons is responsible
					//of pressed state.

					MenuItem item = _mainMenu.MenuItems[index];
					// A Command item clicks only when released over itself while still pressed;
					// UnPressAllButtons there sets _lastCmdItem to -1, so the final block is then
					// skipped.
					if (item.Pressed)
					{
						switch (item.Behaviour) 
						{
							case Behaviour.Command:
								item.Pressed = false;
								UnPressAllButtons();
								item.PerformClick();
								Refresh();
								break;

							default:
								break;
						}
					}
				}

				// Released anywhere else, the last pressed Command item is still let go, so it
				// never stays down without a click.
				if (_lastCmdItem != -1 && _mainMenu.MenuItems[_lastCmdItem].Behaviour == Behaviour.Command)
				{
					UnPressButton(_lastCmdItem);
					Refresh();
				}
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "OnMouseUp", ex);
            }
		}

		protected override void OnEnabledChanged(System.EventArgs e)
		{
			try
			{
				base.OnEnabledChanged(e);
				// Redrawn because text and arrows switch to the disabled colour while the bar is
				// disabled.
				Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "OnEnabledChanged", ex);
            }
        }
		#endregion

		private void DrawCmdBarItems(Graphics g)
		{
			try
			{
				int left = 0;

				if (_mainMenu == null) 
				{
					return;
				}

				if (_mainMenu.MenuItems.Count > 0)
				{
					Rectangle rect = new Rectangle(0, 0, 0, ClientRectangle.Height);
					int itemX;
					int itemY;
					int itemWidth;
					int itemHeight;
					int i;
					int arrowY;
					MenuItem item;
					for (i = 0; i < _mainMenu.MenuItems.Count; i++)
					{
						item = _mainMenu.MenuItems[i];
						left = left + item._offsetLeft;

						itemX = left;
						itemY = ClientRectangle.Y;
						itemWidth = item.Width;
						itemHeight = ClientRectangle.Height;

                        // With _arrowsize 8 the arrow's top sits 4 pixels below the item's top.
                        arrowY = itemY + _arrowsize / 2;

						// improve drawing performance
						item._left = left;
						item._height =itemHeight ;

						switch (item.Behaviour) 
						{
							case Behaviour.Command:
								if (item.Pressed) 
								{
									// A pressed item is filled in the border colour, then in the
									// pressed colour inset by _borderSize, leaving a frame.
									_solidBrush.Color = _cmdBarBorderColor;
									g.FillRectangle(_solidBrush, itemX, itemY, itemWidth, itemHeight);

									_solidBrush.Color = _cmdBarPressedColor;
									g.FillRectangle(_solidBrush, itemX + _borderSize, itemY + _borderSize, itemWidth - _borderSize * 2, itemHeight - _borderSize * 2);
								}
								break;

							case Behaviour.Menu:
								if (item.Pressed) 
								{
									_solidBrush.Color = _cmdBarBorderColor;
									g.FillRectangle(_solidBrush, itemX, itemY, itemWidth, itemHeight);

									_solidBrush.Color = _cmdBarPressedColor;
									// For Menu items the inner fill starts at the top edge, so the
									// frame stays open at the top.
									g.FillRectangle(_solidBrush, itemX + _borderSize, itemY, itemWidth - _borderSize * 2, itemHeight - _borderSize);                   
									// The arrow points down while pressed and up otherwise.
									DrawMenuIndicator(g, new Point(itemX + itemWidth - _arrowsize, arrowY), false, item.Enabled);
								} 
								else 
								{
									DrawMenuIndicator(g, new Point(itemX + itemWidth - _arrowsize, arrowY), true, item.Enabled);
								}
								break;

							case Behaviour.Toggle:
								if (item.Pressed) 
								{
									_solidBrush.Color = _cmdBarBorderColor;
									g.FillRectangle(_solidBrush, itemX, itemY, itemWidth, itemHeight);

									_solidBrush.Color = _cmdBarPressedColor;
									g.FillRectangle(_solidBrush, itemX + _borderSize, itemY + _borderSize, itemWidth - _borderSize * 2, itemHeight - _borderSize * 2);
									DrawMenuIndicator(g, new Point(itemX + itemWidth - _arrowsize, arrowY), false, item.Enabled);
								} 
								else 
								{
									DrawMenuIndicator(g, new Point(itemX + itemWidth - _arrowsize, arrowY), true, item.Enabled);
								}
								break;
						}
						// Images are centred horizontally in the item and vertically in the bar;
						// ImageSelected replaces the image while pressed if it is set.
						if (item.Image != null)
						{
							Image image;
							if (item.Pressed && item.ImageSelected != null) 
							{
								image = item.ImageSelected;
							} 
							else 
							{
								image = item.Image;
							}

							Rectangle srcRect = new Rectangle(itemX + ((itemWidth - image.Width) / 2), 
								(Height - image.Height) / 2,
								image.Width,
								image.Height);
							g.DrawImage(image, srcRect, 
								0, 
								0, 
								image.Width, 
								image.Height, 
								GraphicsUnit.Pixel,
								_imageAttribute);
						}

						rect.X = left;
						// Text wraps within the item's width minus the arrow size.
						rect.Width = itemWidth - _arrowsize;

						ArrayList textArrList = new ArrayList();

						SizeF size = _tpsAlg.TpsMeasureString(item.Text, this.Font, rect, g, ref textArrList);
                        
                        bool fontMadeSmallerToFit = false;
                        // More than two wrapped lines, or this particular item text, switches to
                        // _smallerFont and re-measures; DrawText is told which font was used.
                        if (textArrList.Count > 2 || item.Text.Equals("Boot-Anwendung starten")) 
                        {
                            textArrList.Clear();
                            size = _tpsAlg.TpsMeasureString(item.Text, _smallerFont, rect, g, ref textArrList);
                            fontMadeSmallerToFit = true;
                            
                        }
                        
                        // Centres the text block vertically; e.g. item height 43 and text height
                        // 30 give Y = 13 / 2 = 6.
                        rect.Y = (itemHeight - (int) size.Height)/2;

                        DrawText(g, rect, textArrList, size, i, itemWidth, fontMadeSmallerToFit);

                        left = left + itemWidth;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "DrawCmdBarItems", ex);
			}
		}

		private void DrawText(Graphics g, Rectangle rect, ArrayList textArrList, SizeF size, int i, int width, bool fontMadeSmallerToFit) 
		{
			try
			{
				int totHeight = 0;
				// Centres the measured text over the full item width, not the narrower wrap
				// rectangle, and clamps at 0 when the text is wider; e.g. item 120 and text 80
				// give 20.
				int offsetX = (width - (int) size.Width) / 2;
				if (offsetX < 0) 
				{
					offsetX = 0;
				}

				if (this.Enabled && _mainMenu.MenuItems[i].Enabled) 
				{
					_solidBrush.Color = ForeColor;
				} 
				else 
				{
					_solidBrush.Color = _cmdBarDisabledColor;
				}

				foreach (MeasureStringItem item in textArrList)
				{
                    if (fontMadeSmallerToFit)
                    {
                        g.DrawString(item.text, _smallerFont, _solidBrush, rect.X + offsetX, rect.Y + totHeight);
                    }
                    else
                    {
                        g.DrawString(item.text, this.Font, _solidBrush, rect.X + offsetX, rect.Y + totHeight);
                    }
                    
                    
                    // Each wrapped line goes at the same x, stacked by its own measured height.
                    totHeight += (int) item.size.Height;
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "DrawText", ex);
			}
        }

		private void DrawMenuIndicator(Graphics g, Point startPoint, bool up, bool itemEnabled)
		{
			try
			{
				//Drawing menu indicator
				Point pA = new Point(startPoint.X, startPoint.Y);
				Point pB = new Point(startPoint.X - _arrowsize * 2, startPoint.Y);
				Point pC = new Point(startPoint.X - _arrowsize, startPoint.Y + _arrowsize);

				if (up) 
				{
					pA.Y = startPoint.Y + _arrowsize;
					pB.Y = startPoint.Y + _arrowsize;
					pC.X = startPoint.X - _arrowsize;
					pC.Y = startPoint.Y;
				}

				Point [] points = new []{pA, pB, pC};

				if (this.Enabled && itemEnabled) 
				{
					_solidBrush.Color = _cmdBarBorderColor;
				} 
				else 
				{
					_solidBrush.Color = _cmdBarDisabledColor;
				}

				g.FillPolygon(_solidBrush, points);
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "DrawMenuIndicator", ex);
			}
		}
	}
}
