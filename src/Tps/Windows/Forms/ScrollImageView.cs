using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms {
	/// <summary>
	/// Defines identifiers that indicate the size of image assigned to the base <see cref="ScrollViewControl"/> class.
	/// </summary>
	public enum ScrollImageSize {
		/// <summary>
		/// A small image is assigned.
		/// </summary>
		Small = 0,
		
		/// <summary>
		/// A medium image is assigned.
		/// </summary>
		Medium = 1,

		/// <summary>
		/// A large image is assigned.
		/// </summary>
		Large = 2,
	}

	/// <summary>
	/// Defines sort order constants for the <see cref="ScrollViewControl"/> class.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("DRAVEVIO.SDK.CodeAnalysis.Dotnet", "DRAVEVIO201:StatusEnumSuffixRule")]
	public enum SortOrder {
		/// <summary>
		/// Indicates an ascending sort order.
		/// </summary>
		Ascending = 0,
		
		/// <summary>
		/// Indicates a descending sort order.
		/// </summary>
		Descending = 1,

		/// <summary>
		/// Indicates that no sorting takes place.
		/// </summary>
		None = 2,
	}
}
