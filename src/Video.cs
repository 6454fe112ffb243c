/*
 * Describes one video: its channel, category, owner and creator, title and description, and
 * duration. It also holds live, on-demand, teaser, download and HD links, viewing and download
 * costs, and flags for live, on-demand, viewable, watched and downloadable. Every property is
 * publicly settable and gets a default from the constructor.
 */
using System;

namespace Dalrero
{
    public class Video
    {
		public int iID { get; set; }
		public DateTime dtDate { get; set; }
		public int iChannelID { get; set; }
		public string sChannelName { get; set; }
		public int iCatagoryID { get; set; }
		public string sCatagoryName { get; set; }
		public int iOwnerID { get; set; }
		public string sOwnerName { get; set; }
		public int iCreatorID { get; set; }
		public string sCreatorName { get; set; }
		public string sVideoTitle { get; set; }
		public string sDescription { get; set; }
		public bool isActive { get; set; }
		public int iDuration { get; set; }
		public string sThumbnail { get; set; }
		public string sLiveLink { get; set; }
		public string sDemandLink { get; set; }
		public bool isLive { get; set; }
		public bool isOnDemand { get; set; }
		public DateTime tLiveTime { get; set; }
		public int cCost { get; set; }
		public bool isCanView { get; set; }
		public bool isAlreadyWatched { get; set; }
		public string sTeaserLink { get; set; }
		public string sCode { get; set; }
		public int iMaxNumVideos { get; set; }
		public bool isCanDownload { get; set; }
		public string sDownloadLink { get; set; }
		public int cDownloadCost { get; set; }
		public string sHDLink { get; set; }

        /// <summary>
        /// Sets strings to empty, numbers to zero and flags to false, so no field starts null.
        /// </summary>
        public Video()
        {
            this.iID = 0;
            // Both dtDate and tLiveTime take the local time at construction rather than
            // DateTime.MinValue, so an unset date looks like a real one and differs between
            // instances built at different moments.
            this.dtDate = DateTime.Now;	
            this.iChannelID = 0;	
            this.sChannelName = "";
            this.iCatagoryID = 0;	
            this.sCatagoryName = "";	
            this.iOwnerID = 0;	
            this.sOwnerName = "";	
            this.iCreatorID = 0;	
            this.sCreatorName = "";	
            this.sVideoTitle = "";	
            this.sDescription = "";	
            this.isActive = false;	
            this.iDuration = 0;	
            this.sThumbnail = "";	
            this.sLiveLink = "";	
            this.sDemandLink = "";	
            this.isLive = false;	
            this.isOnDemand = false;	
            this.tLiveTime = DateTime.Now;
            this.cCost = 0;	
            // Together with isLive and isOnDemand starting false, a new video counts as not
            // viewable and neither live nor on demand until these are set.
            this.isCanView = false;	
            this.isAlreadyWatched = false;	
            this.sTeaserLink = "";	
            this.sCode = "";	
            this.iMaxNumVideos = 0;	
            this.isCanDownload = false;	
            this.sDownloadLink = "";	
            this.cDownloadCost = 0;	
            this.sHDLink = "";	
        }
    }
}
