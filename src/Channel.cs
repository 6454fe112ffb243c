/*
 * Plain data holder for a channel: name, description, video count, ID and subscription settings,
 * all as public fields.
 */
namespace Dalrero
{
	public class Channel
	{
		public string sName;
		public int iNumVideos;
		public int iID;
		public int iMaxChannels;
		public bool isCanSubscribe;
		public int iSubscriptionCost;
		public bool isSubscribed;
		public string sDesc;

		public Channel()
		{
		}
	}
}
