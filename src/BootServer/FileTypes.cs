/*
 * Describes directory entries for the boot server as records of name, parent path, entry kind and
 * attributes. The full name joins path and name with one slash and is rebuilt whenever the path
 * changes. An extended record adds a size and timestamps that callers fill in after construction.
 * Two list types hold these records, expose a cached lock object and offer two sort orders through
 * the comparer classes at the end: case-insensitive by name, or directories first and then by
 * name. Failures inside members are passed to ExceptionHelp instead of being thrown directly.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.BootServer
{
    #region DclFileInfo
    public class DclFileInfo
    {
        protected string _name;
        protected string _path;
        protected FileType _type;
        protected bool _exists;
        /// <summary>
        /// Cached result of ComposeFullName; the constructor and the Path setter are the only
        /// places that write it, so it follows Path but never changes after construction through
        /// Name, which has no setter.
        /// </summary>
        protected string _fullName;
        /// <summary>
        /// Flag bits read by IsHidden; fixed once the constructor has run, because no member writes
        /// them afterwards.
        /// </summary>
        protected FileAttributes _attributes;

        public DclFileInfo(string name, string path, FileType type, System.IO.FileAttributes attributes)
        {
            try
            {
                _name = name;
                _path = path;
                _type = type;
                _attributes = attributes;
                // Depends on _path and _name having been assigned on the lines above; with a null
                // path, ComposeFullName reports the failure itself and returns an empty string if
                // that report returns.
                _fullName = ComposeFullName(_path, _name);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("FileTypes.cs", "DclFileInfo", e);
            }
        }

        public string FullName
        {
            get { return this._fullName;}
        }

        public string Extension
        {
            get
            {
                string extension = string.Empty;
                try
                {
                    // Directories and any other non-file kind report no extension, even when their
                    // name contains a dot.
                    if (_type != FileType.File) return string.Empty;

                    // Takes the first dot rather than the last, so the result keeps the dot and
                    // everything after it: "kernel.tar.gz" gives ".tar.gz", "README" gives "", and
                    // ".config" gives the whole name.
                    int index = _name.IndexOf('.');
                    if (index != -1)
                    {
                        extension = _name.Substring(index);
                    }
                    else
                    {
                        extension = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Get Extension", e);
                }
                return extension;
            }
        }

        public FileType Type
        {
            get { return this._type; }
            // Changing the kind also changes what Extension and IsDirectory report, but it leaves
            // the cached full name untouched.
            set { this._type = value; }
        }

        public string Path
        {
            get { return this._path; }
            set 
            {
                try
                {
                    this._path = value;
                    // Recomputed here so FullName matches the new path; without this step FullName
                    // would keep pointing at the old location.
                    this._fullName = ComposeFullName(_path, _name);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Set Path", e);
                }
            }
        }

        public string Name
        {
            get { return this._name; }
        }

        public bool Exists
        {
            get { return this._exists; }
        }

        public FileAttributes Attributes
        {
            get { return this._attributes; }
        }

        public bool IsHidden
        {
            // Bit test on the stored flags, so any combination that includes Hidden counts:
            // Hidden|ReadOnly gives true, ReadOnly alone gives false.
            get { return ((this._attributes & FileAttributes.Hidden) == FileAttributes.Hidden); }
        }

        public bool IsDirectory
        {
            get
            {
                return (Type== FileType.Directory);
            }
        }

        /// <summary>
        /// Adds a slash only when the path does not already end in one, so the result never
        /// contains a doubled separator: "/boot" and "img.bin" give "/boot/img.bin", and "/boot/"
        /// gives the same. Backslashes are not treated as separators.
        /// </summary>
        private static string ComposeFullName(string path, string name)
        {
            string strfullname = string.Empty;
            try
            {
                if (path.EndsWith("/"))
                {
                    strfullname = string.Format("{0}{1}", path, name);
                }
                else
                {
                    strfullname = string.Format("{0}/{1}", path, name);
                }
            }
            catch (Exception e)
            {
                // Reached when path is null; if the report returns, the caller receives an empty
                // string.
                ExceptionHelp.GenerateException("FileTypes.cs", "ComposeFullName", e);
            }

            return strfullname;
        }
    }
    #endregion

    #region DclFileInfoEx
    public class DclFileInfoEx : DclFileInfo
    {
        DateTime _creationTime;
        DateTime _lastAccessTime;
        DateTime _lastWriteTime;
        long _size;

        /// <summary>
        /// Size and the three timestamps are not set here; they stay 0 and DateTime.MinValue until
        /// a caller assigns them.
        /// </summary>
        public DclFileInfoEx(string name, string path, FileType type, System.IO.FileAttributes attributes)
            : base(name, path, type, attributes)
        {
        }

        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
            set { _creationTime = value; }
        }

        public DateTime LastAccessTime
        {
            get { return _lastAccessTime; }
            set { _lastAccessTime = value; }
        }

        public DateTime LastWriteTime
        {
            get { return _lastWriteTime; }
            set { _lastWriteTime = value; }
        }
    }
    #endregion

    #region DclFileInfoCollection
    public class DclFileInfoCollection : List<DclFileInfo>
    {
        /// <summary>
        /// Filled on the first read of SyncRoot and reused afterwards.
        /// </summary>
        private object _syncRoot;

        public DclFileInfoCollection() : base () {}
        public DclFileInfoCollection(int capacity) : base(capacity) {}

        public object SyncRoot
        {
            get
            {
                try
                {
                    // The list's own ICollection.SyncRoot is fetched once and cached, so every
                    // caller locking on this property uses the same object that List<T> exposes
                    // through ICollection.
                    if (_syncRoot == null)
                    {
                        ICollection collection = this;
                        if (collection != null)
                        {
                            _syncRoot = collection.SyncRoot;
                        }
                        else
                        {
                            _syncRoot = new Object();
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "SyncRoot", e
                        , "Failed to get collections SyncRoot object. Created own object.");
                }
                return _syncRoot;
            }
        }

        /// <summary>
        /// Replaces the list's default ordering with a case-insensitive name order; base.Sort with
        /// IComparer&lt;DclFileInfo&gt; selects that interface implementation of
        /// SortDclFileInfoColByName. List&lt;T&gt;.Sort is not stable, so entries whose names
        /// differ only in case may end up in either order.
        /// </summary>
        public void Sort()
        {
            try
            {
                base.Sort(new SortDclFileInfoColByName());
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "Sort", e);
            }
        }

        /// <summary>
        /// Puts every directory ahead of every other entry, and orders names case-insensitively
        /// within each group.
        /// </summary>
        public void SortDirFiles()
        {
            try
            {
                base.Sort(new SortDclFileInfoColDirFiles());
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "SortDirFiles", e);
            }
        }
    }
    #endregion
    #region DclFileInfoExCollection
    public class DclFileInfoExCollection : List<DclFileInfoEx>
    {
        /// <summary>
        /// Same lazily cached lock object as in DclFileInfoCollection, taken from this list's
        /// ICollection.SyncRoot.
        /// </summary>
        private object _syncRoot;

        public DclFileInfoExCollection():base(){}
        public DclFileInfoExCollection(int capacity):base(capacity) {}

        public object SyncRoot
        {
            get
            {
                try
                {
                    if (_syncRoot == null)
                    {
                        ICollection collection = this;
                        if (collection != null)
                        {
                            _syncRoot = collection.SyncRoot;
                        }
                        else
                        {
                            _syncRoot = new Object();
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "SyncRoot", e
                        , "Failed to get collections SyncRoot object. Created own object.");
                }
                return _syncRoot;
            }
        }

        public void Sort()
        {
            try
            {
                // Because the element type is DclFileInfoEx, this call uses the comparer's
                // IComparer<DclFileInfoEx> implementation, which orders by name just as the base
                // collection does.
                base.Sort(new SortDclFileInfoColByName());
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "Sort", e);
            }
        }

        public void SortDirFiles()
        {
            try
            {
                // Uses the IComparer<DclFileInfoEx> implementation, which delegates to the same
                // directory-first comparison as the base collection.
                base.Sort(new SortDclFileInfoColDirFiles());
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "SortDirFiles", e);
            }
        }
    }
    #endregion
    #region SortDclFileInfoColDirFiles
    /// <summary>
    /// Elements in the DclFileInfoCollection are sorted depending on the DclFileInfo.Type
    /// and the DclFileInfo.Name in the following order
    /// 1. Directories (... in case-insensitive order)
    /// 2. Files (... in case-insensitive order)
    /// </summary>
    class SortDclFileInfoColDirFiles : IComparer, IComparer<DclFileInfoEx>, IComparer<DclFileInfo>
    {
        #region IComparer members
        /// <summary>
        /// Non-generic entry point: both arguments must be DclFileInfo or a subclass. Any other
        /// type raises an ArgumentException that is caught and traced here, and the pair is then
        /// reported as equal (0).
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            try
            {
                DclFileInfo fix = x as DclFileInfo;
                DclFileInfo fiy = y as DclFileInfo;
                if ((fix!= null) && (fiy != null))
                {
                    return _compareDirectoryAndName(fix, fiy);
                }
                else
                {
                    throw new ArgumentException("At least one of the parameters are not of type DclFileInfo! ");
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer.Compare", e);
            }
            return 0;
        }
        #endregion

        #region IComparer<DclFileInfo> members
        /// <summary>
        /// Typed entry point used by DclFileInfoCollection.SortDirFiles; if the comparison fails
        /// and the trace returns, the pair counts as equal.
        /// </summary>
        int IComparer<DclFileInfo>.Compare(DclFileInfo x, DclFileInfo y)
        {
            try
            {
                return _compareDirectoryAndName(x, y);
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer<DclFileInfoEx>.Compare", e);
            }
           return 0;
        }
        #endregion

        #region IComparer<DclFileInfoEx> members
        /// <summary>
        /// Typed entry point used by DclFileInfoExCollection.SortDirFiles; DclFileInfoEx passes
        /// straight to the shared DclFileInfo comparison.
        /// </summary>
        int IComparer<DclFileInfoEx>.Compare(DclFileInfoEx x, DclFileInfoEx y)
        {
            try
            {
                return _compareDirectoryAndName(x, y);
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer<DclFileInfoEx>.Compare", e);
            }
           return 0;
        }
        #endregion

        /// <summary>
        /// Returns a negative value, zero or a positive value, as Sort expects. The kind check runs
        /// first, so a name only matters between entries of the same group.
        /// </summary>
        private int _compareDirectoryAndName(DclFileInfo x, DclFileInfo y)
        {
            try
            {
                // Directories, and all other entries among themselves, are compared by name alone,
                // using the current culture and ignoring case, so "Boot" and "boot" compare equal.
                if ((x.Type == FileType.Directory) == (y.Type == FileType.Directory))
                {
                    // When a name is null, CaseInsensitiveComparer ranks it before any non-null
                    // name, and two nulls compare equal.
                    CaseInsensitiveComparer ci= new CaseInsensitiveComparer();
                    return ci.Compare(x.Name, y.Name);
                }
                else
                {
                    // Only reached when exactly one side is a directory, and that side sorts
                    // first: a directory "zeta" against a file "alpha.bin" gives -1, and the
                    // reverse pairing gives 1.
                    if (x.Type==FileType.Directory) return(-1);
                    return (1);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_compareDirectoryAndName", e);
            }
            return 0;
        }
    }
    #endregion

    #region SortDclFileInfoColByName
    /// <summary>
    /// Elements in the DclFileInfoCollection are sorted depending on the DclFileInfo.Name
    /// in the following order
    /// 1. by Name (... in case-insensitive order)
    /// </summary>
    class SortDclFileInfoColByName : IComparer, IComparer<DclFileInfoEx>, IComparer<DclFileInfo>
	{
		#region IComparer members
		/// <summary>
		/// Orders by name alone, ignoring case, so directories and files are mixed together;
		/// arguments that are not DclFileInfo are traced and compared as equal.
		/// </summary>
		int IComparer.Compare(object x, object y)
		{
			try
			{
				DclFileInfo fix= x as DclFileInfo;
				DclFileInfo fiy= y as DclFileInfo;
				if ( (fix!= null) && (fiy != null) )
				{
					CaseInsensitiveComparer ci= new CaseInsensitiveComparer();
					return ci.Compare(fix.Name, fiy.Name);
				}
				else
				{
					throw new ArgumentException("At least one of the parameters are not of type DclFileInfo! ");
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer.Compare", e);
			}
			return 0;
		}
		#endregion

		#region IComparer<DclFileInfo> members
		/// <summary>
		/// Used by DclFileInfoCollection.Sort; a failed comparison that is traced and returns
		/// leaves the pair at 0, meaning equal.
		/// </summary>
		int IComparer<DclFileInfo>.Compare(DclFileInfo x, DclFileInfo y)
		{
			try
			{
				CaseInsensitiveComparer ci= new CaseInsensitiveComparer();
				return ci.Compare(x.Name, y.Name);
			}
			catch (Exception e)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer<DclFileInfo>.Compare", e);
			}
			return 0;
		}
		#endregion

		#region IComparer<DclFileInfoEx> members
		/// <summary>
		/// Used by DclFileInfoExCollection.Sort, and applies the same case-insensitive name rule as
		/// the DclFileInfo overload.
		/// </summary>
		int IComparer<DclFileInfoEx>.Compare(DclFileInfoEx x, DclFileInfoEx y)
		{
			try
			{
				CaseInsensitiveComparer ci= new CaseInsensitiveComparer();
				return ci.Compare(x.Name, y.Name);
			}
			catch (Exception e)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "IComparer<DclFileInfoEx>.Compare", e);
			}
			return 0;
		}
		#endregion
	}
    #endregion
}
