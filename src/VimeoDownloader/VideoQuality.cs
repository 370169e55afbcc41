namespace VimeoDownloader
{
	/// <summary>Represents the quality of the vimeo video</summary>
	public enum VideoQuality
	{
		/// <summary>Specifies a low quality (default)</summary>
		Low,

		/// <summary>Specifies a medium quality</summary>
		Medium,

		/// <summary>Specifies a high quality</summary>
		High
	}
}
