namespace MyToolkit.Multimedia {

	/// <summary>Represents the quality of a youtube video</summary>
	public enum YouTubeQuality : short
	{
		Quality144P,
		Quality240P,
		Quality270P,
		Quality360P,
		Quality480P,
		Quality520P,
		Quality720P,
		Quality1080P,
		Quality2160P,
		/// <summary>
		/// These three general levels follow the fixed resolutions, so adding a resolution above
		/// would shift their underlying short values.
		/// </summary>
		QualityLow,
		QualityMedium,
		QualityHigh,
		NotAvailable,
		Unknown
	}

	/// <summary>Represents the size of a youtube video thumbnail</summary>
	public enum YouTubeThumbnailSize : short
	{
		/// <summary>
		/// Values are ordered from smallest to largest thumbnail.
		/// </summary>
		Small,
		Medium,
		Large
	}
}
