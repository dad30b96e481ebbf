/*
 * TpsFont hands out shared Font objects in thirteen sizes, 8 to 20 points, each regular and bold,
 * all in one selected family, plus a fixed Courier New font. Each getter creates its font on first
 * use through CreateFont, which rescales the size on non-WinCE platforms for the screen DPI, and
 * caches it in a static field. SetFont maps a culture to a family, and SetFontFamily switches to
 * it, disposing every cached sized font so later getters rebuild them. DesignerFont names one of
 * those getters and fetches its font by reflection on every read, so it follows the current
 * family.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.Reflection;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	// TPS [Must Know]
	public class TpsFont
	{
		#region private

		/// <summary>
		/// Used as the class tag in every ExceptionHandler report, and also as the method tag for
		/// the static constructor.
		/// </summary>
		private const string _THIS = "TpsFont";

		// Font Instances

		private static ArrayList _fontFamilies;
		/// <summary>
		/// Family that all sized fonts are built from; it starts as the default and changes only in
		/// SetFontFamily, after the new family has been found or probed.
		/// </summary>
		private static String _fontFamilySel;
		/// <summary>
		/// Set to "Tahoma" in the static constructor and used whenever a culture has no family of
		/// its own.
		/// </summary>
		private static String _defaultFontFamily;

		/// <summary>
		/// Cache fields: each is null until its getter first runs, and SetFontFamily resets it to
		/// null after disposal.
		/// </summary>
		private static Font _font8;
		private static Font _font8b;

		private static Font _font9;
		private static Font _font9b;

		private static Font _font10;
		private static Font _font10b;

		private static Font _font11;
		private static Font _font11b;

		private static Font _font12;
		private static Font _font12b;

		private static Font _font13;
		private static Font _font13b;

		private static Font _font14;
		private static Font _font14b;

		private static Font _font15;
		private static Font _font15b;

		private static Font _font16;
		private static Font _font16b;

		private static Font _font17;
		private static Font _font17b;

		private static Font _font18;
		private static Font _font18b;

		private static Font _font19;
		private static Font _font19b;

		private static Font _font20;
		private static Font _font20b;

		/// <summary>
		/// Built on the first RapidFont read and never touched by SetFontFamily, so a family switch
		/// leaves it as Courier New.
		/// </summary>
		private static Font _rapidFont;

		#endregion

		#region constructors

		/// <summary>
		/// Seeds the family list with the default and selects it before calling SetFont, because
		/// SetFontFamily compares against and searches these fields.
		/// </summary>
		static TpsFont()
		{
			_defaultFontFamily = "Tahoma";

			try
			{

				_fontFamilies = new ArrayList();

				_fontFamilies.Add(_defaultFontFamily);
				_fontFamilySel = _defaultFontFamily;

				// "en" matches no case in SetFont, so this passes an empty name, which returns
				// true at once with Tahoma still selected and no fonts created.
				SetFont("en");
			}
			catch(Exception ex)
			{
				// Catching here reports the failure instead of letting it escape the static
				// constructor.
				ExceptionHandler.GenerateException(_THIS, _THIS, ex);
			}
		}

		/// <summary>
		/// Private, so the class is only used through its static members.
		/// </summary>
		private TpsFont()
		{

		}

		#endregion // constructors

		#region properties

		/// <summary>
		/// Every sized getter follows this pattern: return the cached font, or build it once in the
		/// selected family; on an exception, report it and return null.
		/// </summary>
		public static Font Font8
		{
			get
			{
				try
				{
					return CreateFont(ref _font8, 8, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font8", ex);
				}

				return null;
			}
		}

		public static Font Font8b
		{
			get
			{
				try
				{
					return CreateFont(ref _font8b, 8, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font8b", ex);
				}

				return null;
			}
		}

		public static Font Font9
		{
			get
			{
				try
				{
					return CreateFont(ref _font9, 9, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font9", ex);
				}

				return null;
			}
		}

		public static Font Font9b
		{
			get
			{
				try
				{
					return CreateFont(ref _font9b, 9, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font9b", ex);
				}

				return null;
			}
		}

		public static Font Font10
		{
			get
			{
				try
				{
					return CreateFont(ref _font10, 10, FontStyle.Regular);
				}
				catch(Exception e)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font10", e);
				}

				return null;
			}
		}

		public static Font Font10b
		{
			get
			{
				try
				{
					return CreateFont(ref _font10b, 10, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font10b", ex);
				}

				return null;
			}
		}

		public static Font Font11
		{
			get
			{
				try
				{
					return CreateFont(ref _font11, 11, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font11", ex);
				}

				return null;
			}
		}

		public static Font Font11b
		{
			get
			{
				try
				{
					return CreateFont(ref _font11b, 11, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font11b", ex);
				}

				return null;
			}
		}
		
		public static Font Font12
		{
			get
			{
				try
				{
					return CreateFont(ref _font12, 12, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font12", ex);
				}

				return null;
			}
		}

		public static Font Font12b
		{
			get
			{
				try
				{
					return CreateFont(ref _font12b, 12, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font12b", ex);
				}

				return null;
			}
		}

		public static Font Font13
		{
			get
			{
				try
				{
					return CreateFont(ref _font13, 13, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font13", ex);
				}

				return null;
			}
		}

		public static Font Font13b
		{
			get
			{
				try
				{
					return CreateFont(ref _font13b, 13, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font13b", ex);
				}

				return null;
			}
		}

		public static Font Font14
		{
			get
			{
				try
				{
					return CreateFont(ref _font14, 14, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font14", ex);
				}

				return null;
			}
		}

		public static Font Font14b
		{
			get
			{
				try
				{
					return CreateFont(ref _font14b, 14, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font14b", ex);
				}

				return null;
			}
		}

		public static Font Font15
		{
			get
			{
				try
				{
					return CreateFont(ref _font15, 15, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font15", ex);
				}

				return null;
			}
		}

		public static Font Font15b
		{
			get
			{
				try
				{
					return CreateFont(ref _font15b, 15, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font15b", ex);
				}

				return null;
			}
		}

		public static Font Font16
		{
			get
			{
				try
				{
					return CreateFont(ref _font16, 16, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font16", ex);
				}

				return null;
			}
		}

		public static Font Font16b
		{
			get
			{
				try
				{
					return CreateFont(ref _font16b, 16, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font16b", ex);
				}

				return null;
			}
		}


		public static Font Font17
		{
			get
			{
				try
				{
					return CreateFont(ref _font17, 17, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font17", ex);
				}

				return null;
			}
		}

		public static Font Font17b
		{
			get
			{
				try
				{
					return CreateFont(ref _font17b, 17, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font17b", ex);
				}

				return null;
			}
		}

		public static Font Font18
		{
			get
			{
				try
				{
					return CreateFont(ref _font18, 18, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font18", ex);
				}

				return null;
			}
		}

		public static Font Font18b
		{
			get
			{
				try
				{
					return CreateFont(ref _font18b, 18, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font18b", ex);
				}

				return null;
			}
		}

		public static Font Font19
		{
			get
			{
				try
				{
					return CreateFont(ref _font19, 19, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font19", ex);
				}

				return null;
			}
		}

		public static Font Font19b
		{
			get
			{
				try
				{
					return CreateFont(ref _font19b, 19, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font19b", ex);
				}

				return null;
			}
		}

		public static Font Font20
		{
			get
			{
				try
				{
					return CreateFont(ref _font20, 20, FontStyle.Regular);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font20", ex);
				}

				return null;
			}
		}

		public static Font Font20b
		{
			get
			{
				try
				{
					return CreateFont(ref _font20b, 20, FontStyle.Bold);
				}
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "Font20b", ex);
				}

				return null;
			}
		}

		public static Font CommandBarFont
		{
			get
			{
				try
				{
					// Same cached object as Font12b, so a family switch changes it too.
					return Font12b;
				}
				catch(Exception e)
				{
                    ExceptionHandler.GenerateException(_THIS, "CommandBarFont", e);
				}

                return null;
			}
		}

		public static Font CaptionFont
		{
			get
			{
				try
				{
					// Same cached object as Font10b.
					return Font10b;
				}		
				catch(Exception e)
				{
                    ExceptionHandler.GenerateException(_THIS, "CaptionFont", e);
				}

                return null;
			}
		}

		public static System.Drawing.Font RapidFont 
		{
			get 
			{
				try
				{
					// Lazy creation; if CreateFont throws, the field stays null and null is
					// returned after the report.
					if(_rapidFont == null)
					{
						// Goes through the public CreateFont, so the size 16 is DPI-scaled like
						// the others, but the family is fixed.
						_rapidFont = CreateFont("Courier New", 16, FontStyle.Bold);
					}
				} 			
				catch(Exception ex)
				{
                    ExceptionHandler.GenerateException(_THIS, "RapidFont", ex);
				}

				return _rapidFont;
			}
		}

		#endregion // properties

		#region private functions
		
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hWnd);

		#endregion // private functions

		#region internal functions

		/// <summary>
		/// Builds a font in the named family. On WinCE the size is used as given; elsewhere it is
		/// scaled by 96 over the screen's horizontal DPI.
		/// </summary>
		internal static Font CreateFont(string name, float emSize, FontStyle style)
		{
			if(Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				// Graphics for the whole screen, fetched only to read its DPI.
				using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
				{
					// Example: 12 points at 120 DPI gives 12 * 96 / 120 = 9.6 points, which
					// renders as many pixels as 12 points at 96 DPI; at 96 DPI the size is
					// unchanged.
					emSize = (emSize * 96) / graphics.DpiX;
				}
			}

			// The name is passed to the Font constructor as is, without checking it against
			// _fontFamilies.
			return new Font(name, emSize, style);
		}

		/// <summary>
		/// The whole point size that CreateFont was asked for, before its DPI scaling.
		/// </summary>
		internal static int RequestedSize(float emSize)
		{
			// Inverse of the scaling in CreateFont, read from the same screen DPI, so a round trip
			// gives back the requested size while the DPI stays the same.
			if(Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
				{
					emSize = (emSize * graphics.DpiX) / 96;
				}
			}

			// Rounding to the nearest whole number absorbs float error left by the division and
			// multiplication.
			return (int)Math.Round(emSize);
		}

		/// <summary>
		/// Fills the passed cache field on the first call only; later calls return the same object
		/// until SetFontFamily disposes and clears the field.
		/// </summary>
		private static Font CreateFont(ref Font font, float emSize, FontStyle style)
		{
			try
			{
				if(font == null)
				{
					font = CreateFont(_fontFamilySel, emSize, style);
				}

				return font;
			}
			catch(Exception e)
			{
                ExceptionHandler.GenerateException(_THIS, "CreateFont", e);
			}
			
			return null;
		}

		/// <summary>
		/// Clears the field even when it held nothing, so the next getter call rebuilds the font in
		/// the current family.
		/// </summary>
		private static void DisposeFont(ref Font font)
		{
			try
			{
				if(font != null)
				{
					font.Dispose();
				}
			
				font = null;
			}
			catch(Exception ex)
			{
                ExceptionHandler.GenerateException(_THIS, "DisposeFont", ex);
			}
		}

		/// <summary>
		/// Maps a culture code, compared in lower case, to a family: ja, ko and zh have their own,
		/// and any other code gives an empty name, which SetFontFamily treats as the default. A
		/// null culture throws in ToLower and is reported, and the empty name is still passed on.
		/// </summary>
		private static bool SetFont(string culture)
		{
			string fontFamilyName = string.Empty;

			try
			{
				switch(culture.ToLower())
				{
					case "ja":
						fontFamilyName = "MS Gothic";
						break;
					case "ko":
						fontFamilyName = "Gulim";
						break;
					case "zh":
						fontFamilyName = "NSimSun";
						break;
				}
			}
			catch(Exception ex)
			{
				ExceptionHandler.GenerateException(_THIS, "SetFont", ex);
			}

			// Call SetFontFamily()

			return SetFontFamily(fontFamilyName);
		}

		/// <summary>
		/// Returns true when the requested family is, or becomes, the selected one, and false when
		/// it cannot be built. Cached fonts are disposed only when the selection actually changes.
		/// </summary>
		private static bool SetFontFamily(string fontFamilyName)
		{
			try
			{
				// Verify if the Font Family Name is equal to the selected Font Family

				if(String.Compare(_fontFamilySel, fontFamilyName, false) == 0)
				{
					// Case-sensitive, so a name that differs only in case is treated as a
					// different family.
					return true;
				}

				// Verify if the Font Family Name is equal to the default Font Family and _fontFamilySel == defaultFFN

				if(fontFamilyName.Length == 0 && _fontFamilySel == _defaultFontFamily)
				{
					// Empty request while the default is selected: nothing changes.
					return true;
				}

				// If FontFamilyName is empty, set to the default Font Family name

				if(fontFamilyName.Length == 0)
				{
					// Empty request while another family is selected: switch back to the default.
					fontFamilyName = _defaultFontFamily;
				}

				// Flag for Font Family Name on the list

				int familyIndex = -1;

				// Search the Name List, for the requested font family name

				for(int i = 0; i < _fontFamilies.Count; i++)
				{
					// Exact, case-sensitive match; the list never holds duplicates, because a name
					// is only added when this search finds nothing.
					if(_fontFamilies[i].ToString() == fontFamilyName)
					{
						familyIndex = i;
					}
				}

				// If Font Family Name is in the list, get it directly from the List, else, generate a new Font Family

				if(familyIndex != -1)
				{
					// Reuses a family that was probed before, skipping the probe.
					_fontFamilySel = (string) _fontFamilies[familyIndex];
				}
				else
				{
					// Generate a new Font Family 

					try
					{
						// A throwaway 5-point font probes whether the family can be built; it is
						// disposed at once.
						Font font = new Font(fontFamilyName, 5, FontStyle.Regular);
					
						if(font == null)
						{
							throw new Exception();
						}

						font.Dispose();
					}
					catch(Exception ex)
					{
						// The failure is traced, not raised, and the selection and cached fonts
						// stay as they were.
						ExceptionHandler.TraceHandledSystemExceptions(_THIS, "SetFontFamily", ex);
						return false;
					}

					// Save the Name of this new Font Family

					_fontFamilySel = fontFamilyName;
					// Remembered so that a later switch back skips the probe.
					_fontFamilies.Add(fontFamilyName);
				}

				// Dispose current fonts

				DisposeFont(ref _font8);
				DisposeFont(ref _font8b);

				DisposeFont(ref _font9);
				DisposeFont(ref _font9b);

				DisposeFont(ref _font10);
				DisposeFont(ref _font10b);

				DisposeFont(ref _font11);
				DisposeFont(ref _font11b);

				DisposeFont(ref _font12);
				DisposeFont(ref _font12b);

				DisposeFont(ref _font13);
				DisposeFont(ref _font13b);

				DisposeFont(ref _font14);
				DisposeFont(ref _font14b);

				DisposeFont(ref _font15);
				DisposeFont(ref _font15b);

				DisposeFont(ref _font16);
				DisposeFont(ref _font16b);

				DisposeFont(ref _font17);
				DisposeFont(ref _font17b);

				DisposeFont(ref _font18);
				DisposeFont(ref _font18b);

				DisposeFont(ref _font19);
				DisposeFont(ref _font19b);

				DisposeFont(ref _font20);
				DisposeFont(ref _font20b);

			
				// Reached only after all 26 sized caches have been disposed and cleared; RapidFont
				// keeps its object.
				return true;
			}
			catch(Exception ex)
			{
				// Any other exception is reported, and the method returns false.
				ExceptionHandler.GenerateException(_THIS, "SetFontFamily", ex);
			}

			return false;
		}

		#endregion // internal functions
	}// TpsFont

	#region DesignerFont
	/// <summary>
	/// Picks one TpsFont getter by its property name; the font itself is fetched fresh on each
	/// read.
	/// </summary>
	public class DesignerFont
	{
		/// <summary>
		/// Holds the font from the last Font read; each read overwrites it.
		/// </summary>
		private Font _font;
		private string _fontName;

		public Font Font
		{
			get
			{			
				Type type = typeof(TpsFont);
				// Looks up the public static property named by _fontName, such as "Font12b". With
				// a name that has no such property, GetProperty returns null and the next line
				// throws.
				PropertyInfo property = type.GetProperty(_fontName);
				// The target is null because the property is static; since this runs on every
				// access, a family switch in TpsFont shows up here.
				_font = (Font)property.GetValue(null, null);
				return _font;
			}
		}

		public string FontName
		{
			get {return _fontName;}
			set {_fontName = value;}
		}

		/// <summary>
		/// The name is not checked here; a wrong one fails only when Font is read.
		/// </summary>
		public DesignerFont(string fontName)
		{
			_fontName = fontName;
		}

		/// <summary>
		/// Builds a name such as "Font12b" from a 12-point bold font. The size is the whole one
		/// asked for before DPI scaling, so a 9.6-point font on a 120 DPI screen also gives
		/// "Font12", whatever the culture.
		/// </summary>
		internal DesignerFont(Font font) : this(string.Format("Font{0}{1}", TpsFont.RequestedSize(font.Size),
			((int) font.Style & (int)FontStyle.Bold) > 0 ? "b" : string.Empty))
		{}
	
		/// <summary>
		/// Collects every public TpsFont property whose name starts with "Font": the 26 sized
		/// getters, Font8 to Font20b. CommandBarFont, CaptionFont and RapidFont do not match.
		/// </summary>
		public static ArrayList GetFontNames()
		{
			Type type = typeof(TpsFont);
			PropertyInfo[] propertyInfos = type.GetProperties();
			ArrayList fontNames = new ArrayList();

			foreach(PropertyInfo pi in propertyInfos)
			{
				if(pi.Name.StartsWith("Font"))
				{
					fontNames.Add(pi.Name);
				}
			}
			return fontNames;
		}		

		public override string ToString()
		{
			// Returns the property name, not a font description.
			return FontName;
		}

		public float Size
		{
			// Reads the font through reflection each time and returns the DPI-scaled size, so on a
			// 120 DPI screen Font12 reports 9.6.
			get {return Font.Size;}
		}

		public bool Bold
		{
			// Tests only the Bold bit, so a bold font that is also italic or underlined still
			// counts.
			get {return (((int) this.Font.Style & (int)FontStyle.Bold) > 0);}
		}

	}
	#endregion
}
