using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.OS;
using Plugin.DownloadManager;

namespace Dalrero
{
    public class AppController
    {
        public SyncModel sSync;

        public bool isConnected;
        public double dTimeDifference;
        public UserDetails CurrentUser;
        public bool isLoggedIn;
        public int iCurrentCredits;
        public bool isHD;
        public List<Channel> ChannelList;
        public int iChannelPage;
        public int iChannelMaxPage;
        public string sStorageDir;
        public bool isShowPF;

        public AppController()
        {
            dTimeDifference = 2;
            isConnected     = false;
            CurrentUser     = new UserDetails();
            isLoggedIn      = false;
            iCurrentCredits = 0;
            isShowPF        = false;
            isHD            = false;
            sStorageDir     = "";

            // GetExternalFilesDirs returns one Downloads directory per mounted storage volume,
            // primary first; entries can be null for a volume that is not currently available.
            Java.IO.File[] fileArr = Android.App.Application.Context.GetExternalFilesDirs(Android.OS.Environment.DirectoryDownloads);
            List<string> storageDirs = new List<string>() { };
            // Walks the array from last to first, so the list holds the directories in reverse
            // order and index 0 becomes the last volume returned, usually removable storage when
            // present. Volumes that are not available are skipped. If the call returns no
            // directories, the list is empty and the lookup below throws.
            for(int x = fileArr.Count(); x >= 1; x--)
            {
                if (fileArr[x-1] != null)
                {
                    storageDirs.Add(fileArr[x-1].ToString());
                }
            }
            sStorageDir = storageDirs[0];

            CrossDownloadManager.Current.PathNameForDownloadedFile = file =>
            {
                var name = Android.Net.Uri.Parse(file.Url).Path.Split('/').Last();
                return System.IO.Path.Combine(sStorageDir,name);
            };
        }

        /// <summary>
        /// Only "1", "true", "yes", "y", "accepted", "positive" and "t" are true, compared without
        /// regard to case; anything else is false. A null argument throws at ToLower.
        /// </summary>
        public bool GetBoolFromString(string sboolstring)
        {
            if (sboolstring == "1" ||
                sboolstring.ToLower() == "true" ||
                sboolstring.ToLower() == "yes" ||
                sboolstring.ToLower() == "y" ||
                sboolstring.ToLower() == "accepted" ||
                sboolstring.ToLower() == "positive" ||
                sboolstring.ToLower() == "t")
            {
                return true; 
            }

            return false;
        }
    }
}
