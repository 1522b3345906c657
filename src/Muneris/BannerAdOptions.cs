namespace Muneris
{
	public enum BannerAdOrientation
	{
		TOP,
		BOTTOM
	}

	/// <summary>
	/// The orientation's int value is the alignment handed to the ad network.
	/// </summary>
	public class BannerAdOptions
	{
		public BannerAdOrientation orientation;
	}
}
