/*
 * The ad networks, ad formats and banner positions. AdNetworks.cs parses the network names, so
 * Adfurikun and AppLovin must keep these exact names; Lottery means "draw a network by the
 * database's weights".
 */
namespace JALRERA.Manager
{
	public enum AdNetwork
	{
		Lottery,
		Adfurikun,
		AppLovin
	}

	public enum AdStyle
	{
		Banner,
		Interstitial,
		RewardMovie,
		InterstitialMovie
	}

	public enum BannerPosition
	{
		Top,
		Bottom
	}
}
