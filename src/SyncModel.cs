/*
 * Wraps a remote web service: each public method sends one request through CallWebServices and
 * turns the JSON reply into a typed result, such as a flag, a number, a Video, a Channel, a list
 * of them, a user record or an order. Every method builds its request once and then makes up to
 * iRedoTimes attempts. Each attempt uses a fresh CallWebServices whose call is raced against a
 * Task.Delay of iTimeout milliseconds. A reply that wins the race is read key by key through the
 * conversion helpers at the end of the class, which unquote strings and read flags and timestamps,
 * while Convert.ToInt32 reads numbers. The methods change no field, so they can be called in any
 * order. When no attempt succeeds, the caller gets the result object as first constructed, with no
 * error raised, while a value that fails to parse throws out of the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Json;
using System.Globalization;

namespace Dalrero
{
    public class SyncModel
    {
        /// <summary>
        /// Milliseconds each attempt may run before it counts as a timeout. AddCred multiplies it
        /// by five, giving 10000 ms with the default.
        /// </summary>
        int iTimeout;
        /// <summary>
        /// Most attempts a method makes, the first included: the loops run while the counter is
        /// below this value, so 7 means at most seven calls.
        /// </summary>
        int iRedoTimes;
        /// <summary>
        /// Pause in milliseconds before each retry, used only by IsConnected and IsShowPF. With the
        /// defaults, IsConnected can take up to 7 × 2000 + 6 × 500 = 17000 ms when every call times
        /// out.
        /// </summary>
        int iWaitInBetween;

        public string cWS { get; set; }

        /// <summary>
        /// Base addresses set by the constructor; as public writable fields they can be replaced by
        /// callers after construction.
        /// </summary>
        public string sImagePath;
        public string sVideoPath;

        /// <summary>
        /// Sets the retry policy that every request method reads. For the methods that retry
        /// without a pause, the worst case is 7 attempts × 2000 ms = 14000 ms when each one times
        /// out.
        /// </summary>
        public SyncModel()
        {
            iTimeout = 2000;
            iRedoTimes = 7;
            iWaitInBetween = 500;

            sImagePath = "http://services.example/Images/";
            sVideoPath = "http://media.example/dwn/";
        }


        /// <summary>
        /// Sends a GET check and returns the first reply that has content and no Error key. If all
        /// attempts time out or are rejected, the ConnectionResult is returned as newly
        /// constructed.
        /// </summary>
        public async Task<ConnectionResult> IsConnected()
        {
            // Lets the first attempt go out at once, so the pause applies only before the second
            // and later attempts.
            bool isFirstConnection = true;
            ConnectionResult isCon = new ConnectionResult();
            int iR = 0;

            while (iR < iRedoTimes)
            {

                if (isFirstConnection == false)
                {
                    await Task.Delay(iWaitInBetween);
                }

                isFirstConnection = false;

                // A new CallWebServices is created for each attempt, so no service object is
                // shared between attempts.
                CallWebServices cWebServices = new CallWebServices();
                Task<JsonValue> cWS = cWebServices.CallServiceGet("CheckConnection", "CCon", "", "", "", "");

                // Races the call against a timer and returns whichever task finishes first. A call
                // slower than iTimeout therefore counts as a failed attempt, and its reply is
                // never read.
                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    // WhenAny returned this task, so it has finished and Result does not block. If
                    // the call ended with an exception, Result throws it wrapped in an
                    // AggregateException, and the method exits with it.
                    JsonValue oMsg = cWS.Result;
                    // An empty reply object is treated like a timeout and leads to another
                    // attempt.
                    if (oMsg.Count > 0)
                    {
                        // A reply carrying an Error key is not read at all and is retried like a
                        // timeout.
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            // Each value arrives as its JSON text and is converted back by the
                            // helpers below. The flag is true only for text GetBoolFromString
                            // accepts, such as true or 1.
                            isCon.IsSuccess = GetBoolFromString(oMsg["iS"].ToString());
                            isCon.sCode = oMsg["sC"].ToString();
                            // Once its quotes are stripped, the text must have exactly the
                            // yyyy-MM-dd HH:mm:ss layout, or GetDateFromString throws and the
                            // method ends with that exception.
                            isCon.ServerDateTime = GetDateFromString(oMsg["dT"].ToString());

                            // Ends the loop without a break: the iR++ below raises the counter to
                            // 100001, far past iRedoTimes, so the while test fails and the filled
                            // result is returned.
                            iR = 100000;
                        }
                    }
                }
                // Counts the attempt whether it timed out, came back empty or carried an Error
                // key.
                iR++;
            }

            return isCon;
        }

        /// <summary>
        /// Uses the same retry scheme as IsConnected, pause included, but reads only the flag and
        /// the code from the reply.
        /// </summary>
        public async Task<PFResult> IsShowPF()
        {
            bool isFirstConnection = true;
            PFResult isShow = new PFResult();
            int iR = 0;

            while (iR < iRedoTimes)
            {

                if (isFirstConnection == false)
                {
                    await Task.Delay(iWaitInBetween);
                }

                isFirstConnection = false;

                CallWebServices cWebServices = new CallWebServices();
                // The GET call passes the fixed argument 3 in its third position, and the other
                // three arguments are empty strings.
                Task<JsonValue> cWS = cWebServices.CallServiceGet("CheckShowPF", "Show", "3", "", "", "");

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            isShow.IsShow = GetBoolFromString(oMsg["iS"].ToString());
                            isShow.sCode = oMsg["sC"].ToString();

                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return isShow;
        }

        /// <summary>
        /// Posts a search for the user and returns the videos of the reply's lV array in reply
        /// order. An empty list can mean either that nothing matched or that every attempt failed,
        /// because failures are not reported any other way.
        /// </summary>
        public async Task<List<Video>> GetSearchListOfVideos(int iUserID, string sSearchString)
        {
            // Stays empty unless a reply is read successfully, so it is also what the caller gets
            // after seven failed attempts.
            List<Video> pList = new List<Video>();
            string sCode = "FSList";
            string sCallBackString = "ID";

            var cg = new JsonObject
            {
                {"sSB", sCallBackString },
                {"sCode", sCode },
                {"iUID", iUserID},
                {"sS", sSearchString}

            };

            // Turns the request object into JSON text and parses it back into the JsonValue handed
            // to CallServicePost. It is built once and posted unchanged on every attempt.
            JsonValue cVal = JsonValue.Parse(cg.ToString());

            int iR = 0;

            // This loop has no pause between attempts, so a reply with an Error key is posted
            // again at once. The worst case, when every attempt times out, is 7 × 2000 = 14000 ms.
            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("GetVideoListForSearch", cVal, sCode);

                // ConfigureAwait(false) lets the rest of this method continue without returning to
                // the caller's synchronization context. The other methods await without it, so
                // they resume on the captured context when there is one.
                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout)).ConfigureAwait(false);
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            // The videos sit in the reply's lV array, and each element becomes one
                            // new Video read key by key.
                            JsonValue oMsg2 = oMsg["lV"];

                            for (int i = 0; i < oMsg2.Count; i++)
                            {
                                Video thisVid = new Video();
                                JsonValue ot = oMsg2[i];

                                // Numbers are read from their JSON text, so 42 becomes 42. A
                                // quoted, fractional or out-of-range value throws FormatException
                                // or OverflowException, which abandons the whole list.
                                thisVid.iID = Convert.ToInt32(ot["iV"].ToString());
                                thisVid.dtDate = GetDateFromString(ot["dtD"].ToString());
                                thisVid.iChannelID = Convert.ToInt32(ot["iCh"].ToString());
                                // Text fields go through GetStringFromJString, because the plain
                                // ToString of a JSON string keeps its surrounding quote
                                // characters.
                                thisVid.sChannelName = GetStringFromJString(ot["sCh"].ToString());
                                thisVid.iCatagoryID = Convert.ToInt32(ot["iCt"].ToString());
                                thisVid.sCatagoryName = GetStringFromJString(ot["sCt"].ToString());
                                thisVid.iOwnerID = Convert.ToInt32(ot["iO"].ToString());
                                thisVid.sOwnerName = GetStringFromJString(ot["sO"].ToString());
                                thisVid.iCreatorID = Convert.ToInt32(ot["iCr"].ToString());
                                thisVid.sCreatorName = GetStringFromJString(ot["sCr"].ToString());
                                thisVid.sVideoTitle = GetStringFromJString(ot["sT"].ToString());
                                thisVid.sDescription = GetStringFromJString(ot["sD"].ToString());
                                // Flags are read from the raw text, so a JSON true gives true, and
                                // anything outside the accepted list, false and 0 included, gives
                                // false.
                                thisVid.isActive = GetBoolFromString(ot["isA"].ToString());
                                thisVid.iDuration = Convert.ToInt32(ot["iDr"].ToString());
                                thisVid.sThumbnail = GetStringFromJString(ot["sIN"].ToString());
                                thisVid.sLiveLink = GetStringFromJString(ot["sLL"].ToString());
                                thisVid.sDemandLink = GetStringFromJString(ot["sDL"].ToString());
                                thisVid.isLive = GetBoolFromString(ot["isL"].ToString());
                                thisVid.isOnDemand = GetBoolFromString(ot["isD"].ToString());
                                thisVid.tLiveTime = GetDateFromString(ot["tL"].ToString());
                                thisVid.cCost = Convert.ToInt32(ot["cC"].ToString());
                                thisVid.isCanView = GetBoolFromString(ot["isV"].ToString());
                                thisVid.isAlreadyWatched = GetBoolFromString(ot["isW"].ToString());
                                thisVid.sTeaserLink = GetStringFromJString(ot["sTL"].ToString());
                                thisVid.sCode = GetStringFromJString(ot["sCode"].ToString());
                                thisVid.isCanDownload = GetBoolFromString(ot["isDwV"].ToString());
                                thisVid.sDownloadLink = GetStringFromJString(ot["sDwL"].ToString());
                                thisVid.cDownloadCost = Convert.ToInt32(ot["cDwC"].ToString());
                                thisVid.sHDLink = GetStringFromJString(ot["sHDL"].ToString());

                                pList.Add(thisVid);
                            }

                            // Set only after every element has been read. An element that throws
                            // ends the method with that exception, so a partly built list is never
                            // returned.
                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            // Holds the videos of the single reply that was read, or nothing if no attempt
            // succeeded.
            return pList;
        }

        /// <summary>
        /// Builds the same request as GetSearchListOfVideos without the search text, and parses the
        /// reply with the same element keys and retry rules.
        /// </summary>
        public async Task<List<Video>> GetFeaturedListOfVideos(int iUserID)
        {
            List<Video> pList = new List<Video>();
            string sCode = "FList";
            string sCallBackString = "ID";

            var cg = new JsonObject
            {
                {"sSB", sCallBackString },
                {"sCode", sCode },
                {"iUID", iUserID}

            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());

            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("GetFeaturedVideoList", cVal, sCode);

                // Awaited without ConfigureAwait, so each race resumes on the caller's captured
                // context if there is one.
                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            JsonValue oMsg2 = oMsg["lV"];

                            for (int i = 0; i < oMsg2.Count; i++)
                            {
                                Video thisVid = new Video();
                                JsonValue ot = oMsg2[i];

                                thisVid.iID = Convert.ToInt32(ot["iV"].ToString());
                                thisVid.dtDate = GetDateFromString(ot["dtD"].ToString());
                                thisVid.iChannelID = Convert.ToInt32(ot["iCh"].ToString());
                                thisVid.sChannelName = GetStringFromJString(ot["sCh"].ToString());
                                thisVid.iCatagoryID = Convert.ToInt32(ot["iCt"].ToString());
                                thisVid.sCatagoryName = GetStringFromJString(ot["sCt"].ToString());
                                thisVid.iOwnerID = Convert.ToInt32(ot["iO"].ToString());
                                thisVid.sOwnerName = GetStringFromJString(ot["sO"].ToString());
                                thisVid.iCreatorID = Convert.ToInt32(ot["iCr"].ToString());
                                thisVid.sCreatorName = GetStringFromJString(ot["sCr"].ToString());
                                thisVid.sVideoTitle = GetStringFromJString(ot["sT"].ToString());
                                thisVid.sDescription = GetStringFromJString(ot["sD"].ToString());
                                thisVid.isActive = GetBoolFromString(ot["isA"].ToString());
                                thisVid.iDuration = Convert.ToInt32(ot["iDr"].ToString());
                                thisVid.sThumbnail = GetStringFromJString(ot["sIN"].ToString());
                                thisVid.sLiveLink = GetStringFromJString(ot["sLL"].ToString());
                                thisVid.sDemandLink = GetStringFromJString(ot["sDL"].ToString());
                                thisVid.isLive = GetBoolFromString(ot["isL"].ToString());
                                thisVid.isOnDemand = GetBoolFromString(ot["isD"].ToString());
                                thisVid.tLiveTime = GetDateFromString(ot["tL"].ToString());
                                thisVid.cCost = Convert.ToInt32(ot["cC"].ToString());
                                thisVid.isCanView = GetBoolFromString(ot["isV"].ToString());
                                thisVid.isAlreadyWatched = GetBoolFromString(ot["isW"].ToString());
                                thisVid.sTeaserLink = GetStringFromJString(ot["sTL"].ToString());
                                thisVid.sCode = GetStringFromJString(ot["sCode"].ToString());
                                thisVid.isCanDownload = GetBoolFromString(ot["isDwV"].ToString());
                                thisVid.sDownloadLink = GetStringFromJString(ot["sDwL"].ToString());
                                thisVid.cDownloadCost = Convert.ToInt32(ot["cDwC"].ToString());
                                thisVid.sHDLink = GetStringFromJString(ot["sHDL"].ToString());

                                pList.Add(thisVid);
                            }

                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return pList;
        }

        /// <summary>
        /// Requests one page of a channel's videos. Besides the keys the other video lists read,
        /// each element here must also carry iMV.
        /// </summary>
        public async Task<List<Video>> GetListOfVideosForChannel(int iChannel, int iPage, int iUserID)
        {
            List<Video> pList = new List<Video>();
            string sCode = "VList";
            string sCallBackString = "ID";

            var cg = new JsonObject
            {
                {"sSB", sCallBackString },
                {"sCode", sCode },
                {"iUID", iUserID},
                {"iC", iChannel },
                {"iP", iPage}               //iPageNumber
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());

            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("GetVideoListForChannel", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            JsonValue oMsg2 = oMsg["lV"];

                            for (int i = 0; i < oMsg2.Count; i++)
                            {
                                Video thisVid = new Video();
                                JsonValue ot = oMsg2[i];

                                thisVid.iID = Convert.ToInt32(ot["iV"].ToString());
                                thisVid.dtDate = GetDateFromString(ot["dtD"].ToString());
                                thisVid.iChannelID = Convert.ToInt32(ot["iCh"].ToString());
                                thisVid.sChannelName = GetStringFromJString(ot["sCh"].ToString());
                                thisVid.iCatagoryID = Convert.ToInt32(ot["iCt"].ToString());
                                thisVid.sCatagoryName = GetStringFromJString(ot["sCt"].ToString());
                                thisVid.iOwnerID = Convert.ToInt32(ot["iO"].ToString());
                                thisVid.sOwnerName = GetStringFromJString(ot["sO"].ToString());
                                thisVid.iCreatorID = Convert.ToInt32(ot["iCr"].ToString());
                                thisVid.sCreatorName = GetStringFromJString(ot["sCr"].ToString());
                                thisVid.sVideoTitle = GetStringFromJString(ot["sT"].ToString());
                                thisVid.sDescription = GetStringFromJString(ot["sD"].ToString());
                                thisVid.isActive = GetBoolFromString(ot["isA"].ToString());
                                thisVid.iDuration = Convert.ToInt32(ot["iDr"].ToString());
                                thisVid.sThumbnail = GetStringFromJString(ot["sIN"].ToString());
                                thisVid.sLiveLink = GetStringFromJString(ot["sLL"].ToString());
                                thisVid.sDemandLink = GetStringFromJString(ot["sDL"].ToString());
                                thisVid.isLive = GetBoolFromString(ot["isL"].ToString());
                                thisVid.isOnDemand = GetBoolFromString(ot["isD"].ToString());
                                thisVid.tLiveTime = GetDateFromString(ot["tL"].ToString());
                                thisVid.cCost = Convert.ToInt32(ot["cC"].ToString());
                                thisVid.isCanView = GetBoolFromString(ot["isV"].ToString());
                                thisVid.isAlreadyWatched = GetBoolFromString(ot["isW"].ToString());
                                thisVid.sTeaserLink = GetStringFromJString(ot["sTL"].ToString());
                                thisVid.sCode = GetStringFromJString(ot["sCode"].ToString());
                                // Read only in this parser, so iMaxNumVideos is set only on videos
                                // that come from GetListOfVideosForChannel.
                                thisVid.iMaxNumVideos = Convert.ToInt32(ot["iMV"].ToString());
                                thisVid.isCanDownload = GetBoolFromString(ot["isDwV"].ToString());
                                thisVid.sDownloadLink = GetStringFromJString(ot["sDwL"].ToString());
                                thisVid.cDownloadCost = Convert.ToInt32(ot["cDwC"].ToString());
                                thisVid.sHDLink = GetStringFromJString(ot["sHDL"].ToString());

                                pList.Add(thisVid);
                            }

                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return pList;
        }

        /// <summary>
        /// Requests one page of channels. The reply holds the channels in lC and a separate
        /// top-level iNC count, which is copied into every channel returned.
        /// </summary>
        public async Task<List<Channel>> GetListOfChannels(int iUserID, int iPageNumber)
        {
            List<Channel> pList = new List<Channel>();
            string sCode = "CList";
            string sCallBackString = "ID";

            var cg = new JsonObject
            {
                {"sSB", sCallBackString },
                {"sCode", sCode },
                {"iUID", iUserID},
                {"iPN", iPageNumber}
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());

            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("GetChannelListWithPage", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            // Read once, before the loop, from the top of the reply, so each
                            // Channel gets the same iMaxChannels. With iNC 25 and three channels
                            // on the page, all three hold 25.
                            int itemCount = Convert.ToInt32(oMsg["iNC"].ToString());

                            JsonValue oMsg2 = oMsg["lC"];

                            for (int i = 0; i < oMsg2.Count; i++)
                            {
                                Channel thisChan = new Channel();
                                JsonValue oc = oMsg2[i];

                                thisChan.iID = Convert.ToInt32(oc["iC"].ToString());
                                thisChan.sName = GetStringFromJString(oc["sC"].ToString());
                                thisChan.iNumVideos = Convert.ToInt32(oc["iNV"].ToString());
                                thisChan.isSubscribed = GetBoolFromString(oc["isSub"].ToString());
                                thisChan.isCanSubscribe = GetBoolFromString(oc["isCanS"].ToString());
                                thisChan.iSubscriptionCost = Convert.ToInt32(oc["iSubCost"].ToString());
                                // Copied from the page-wide count rather than read per element, so
                                // it does not depend on how many channels this page holds.
                                thisChan.iMaxChannels = itemCount;
                                thisChan.sDesc = GetStringFromJString(oc["sD"].ToString());

                                pList.Add(thisChan);
                            }

                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return pList;
        }

        /// <summary>
        /// Fetches one video by id; its fields are read from the top level of the reply instead of
        /// from an array.
        /// </summary>
        public async Task<Video> GetVideo(int iID, int iUserID)
        {
            Video thisVid = new Video();
            string sCode = "GetVid";

            var cg = new JsonObject
            {
                {"iV", iID},
                {"sCode", sCode },
                {"iUID", iUserID}

            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                // The request body carries the video id under iV, the same key the reply uses for
                // the id that is read back.
                Task<JsonValue> cWS = cWebServices.CallServicePost("GetVideo", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            // Uses the same keys and conversions as the list parsers, read
                            // straight from the reply object.
                            thisVid.iID = Convert.ToInt32(oMsg["iV"].ToString());
                            thisVid.dtDate = GetDateFromString(oMsg["dtD"].ToString());
                            thisVid.iChannelID = Convert.ToInt32(oMsg["iCh"].ToString());
                            thisVid.sChannelName = GetStringFromJString(oMsg["sCh"].ToString());
                            thisVid.iCatagoryID = Convert.ToInt32(oMsg["iCt"].ToString());
                            thisVid.sCatagoryName = GetStringFromJString(oMsg["sCt"].ToString());
                            thisVid.iOwnerID = Convert.ToInt32(oMsg["iO"].ToString());
                            thisVid.sOwnerName = GetStringFromJString(oMsg["sO"].ToString());
                            thisVid.iCreatorID = Convert.ToInt32(oMsg["iCr"].ToString());
                            thisVid.sCreatorName = GetStringFromJString(oMsg["sCr"].ToString());
                            thisVid.sVideoTitle = GetStringFromJString(oMsg["sT"].ToString());
                            thisVid.sDescription = GetStringFromJString(oMsg["sD"].ToString());
                            thisVid.isActive = GetBoolFromString(oMsg["isA"].ToString());
                            thisVid.iDuration = Convert.ToInt32(oMsg["iDr"].ToString());
                            thisVid.sThumbnail = GetStringFromJString(oMsg["sIN"].ToString());
                            thisVid.sLiveLink = GetStringFromJString(oMsg["sLL"].ToString());
                            thisVid.sDemandLink = GetStringFromJString(oMsg["sDL"].ToString());
                            thisVid.isLive = GetBoolFromString(oMsg["isL"].ToString());
                            thisVid.isOnDemand = GetBoolFromString(oMsg["isD"].ToString());
                            thisVid.tLiveTime = GetDateFromString(oMsg["tL"].ToString());
                            thisVid.cCost = Convert.ToInt32(oMsg["cC"].ToString());
                            thisVid.isCanView = GetBoolFromString(oMsg["isV"].ToString());
                            thisVid.isAlreadyWatched = GetBoolFromString(oMsg["isW"].ToString());
                            thisVid.sTeaserLink = GetStringFromJString(oMsg["sTL"].ToString());
                            thisVid.sCode = GetStringFromJString(oMsg["sCode"].ToString());
                            thisVid.isCanDownload = GetBoolFromString(oMsg["isDwV"].ToString());
                            thisVid.sDownloadLink = GetStringFromJString(oMsg["sDwL"].ToString());
                            thisVid.cDownloadCost = Convert.ToInt32(oMsg["cDwC"].ToString());
                            thisVid.sHDLink = GetStringFromJString(oMsg["sHDL"].ToString());
                        }
                    }

                    // Unlike the list methods, any reply that arrives in time ends the loop, even
                    // an empty one or one with an Error key. In those cases no field is read and
                    // the Video is returned as newly constructed. Only timeouts lead to another
                    // attempt.
                    iR = 100000;
                }
                iR++;
            }

            // Callers cannot tell a missing video from a failed call except by the fields still
            // holding their constructed values.
            return thisVid;
        }

        /// <summary>
        /// Fetches one channel by id and stops on the first timely reply, as GetVideo does.
        /// iMaxChannels is not set here.
        /// </summary>
        public async Task<Channel> GetChannel(int iID, int iUserID)
        {
            Channel thisChan = new Channel();
            string sCode = "GetChannel";

            var cg = new JsonObject
            {
                {"iC", iID},
                {"sCode", sCode},
                {"iUID", iUserID}

            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("GetChannel", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            thisChan.iID = Convert.ToInt32(oMsg["iC"].ToString());

                            thisChan.sName = GetStringFromJString(oMsg["sC"].ToString());
                            thisChan.iNumVideos = Convert.ToInt32(oMsg["iNV"].ToString());
                            thisChan.isSubscribed = GetBoolFromString(oMsg["isSub"].ToString());
                            thisChan.isCanSubscribe = GetBoolFromString(oMsg["isCanS"].ToString());
                            thisChan.iSubscriptionCost = Convert.ToInt32(oMsg["iSubCost"].ToString());
                            thisChan.sDesc = GetStringFromJString(oMsg["sD"].ToString());
                        }
                    }

                    // Any timely reply ends the loop, so an Error reply returns the Channel as
                    // newly constructed, without retrying.
                    iR = 100000;
                }
                iR++;
            }

            return thisChan;
        }

        /// <summary>
        /// Posts the registration fields under short keys and fills a SuccessResponse from the
        /// reply's Successful, ID, ErrorMessage and sCode keys. A reply with an Error key is
        /// retried, so the same registration can be posted up to seven times.
        /// </summary>
        public async Task<SuccessResponse> RegisterUser(string sName, string sSurname, string sEmail, string sPhone, 
            string sUsername, string sPassHash, int iUType, int iForgotPassID, string sForgotPassAnswer, string sGender)
        {
            SuccessResponse sSuccess = new SuccessResponse();
            string sCode = "RegUser";

            var cg = new JsonObject
            {
                {"sN", sName },
                {"sS", sSurname },
                {"sE", sEmail},
                {"sP", sPhone},
                {"sU", sUsername},
                {"sPs", sPassHash},
                {"iUT", iUType },
                {"iFP", iForgotPassID},
                {"sFP", sForgotPassAnswer},
                {"sG", sGender},
                {"sCode", sCode }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("Register", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            // Successful is read as a flag and can be false in a reply with no
                            // Error key. Such a refusal is reported through IsSuccess and
                            // sErrorMessage and is not retried.
                            sSuccess.IsSuccess = GetBoolFromString(oMsg["Successful"].ToString());
                            sSuccess.iID = Convert.ToInt32(oMsg["ID"].ToString());
                            sSuccess.sErrorMessage = GetStringFromJString(oMsg["ErrorMessage"].ToString());
                            sSuccess.sCode = GetStringFromJString(oMsg["sCode"].ToString());

                            // Only a reply with content and no Error key stops the loop here;
                            // timeouts, empty replies and Error replies all lead to another post.
                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return sSuccess;
        }

        /// <summary>
        /// Posts the user name and hash and reads the same four keys as RegisterUser. The body has
        /// no sCode key; the code is passed only as CallServicePost's third argument.
        /// </summary>
        public async Task<SuccessResponse> LoginUser(string sUserName, string sPassHash)
        {
            SuccessResponse sSuccess = new SuccessResponse();
            string sCode = "LoginUser";

            var cg = new JsonObject
            {
                {"sU", sUserName },
                {"sPs", sPassHash }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("Login", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        // A reply with an Error key is treated like a timeout, so the login can be
                        // posted up to seven times in a row without a pause.
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            sSuccess.IsSuccess = GetBoolFromString(oMsg["Successful"].ToString());
                            sSuccess.iID = Convert.ToInt32(oMsg["ID"].ToString());
                            sSuccess.sErrorMessage = GetStringFromJString(oMsg["ErrorMessage"].ToString());
                            sSuccess.sCode = GetStringFromJString(oMsg["sCode"].ToString());

                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return sSuccess;
        }

        /// <summary>
        /// Loads a user's profile by id. The reply's iU and iUT keys are read as numbers into
        /// iUserID and iUserType, and every other key is read as text.
        /// </summary>
        public async Task<UserDetails> GetUser(int iUserID)
        {
            UserDetails uUser = new UserDetails();
            string sCode = "GetUser";

            var cg = new JsonObject
            {
                {"iID", iUserID },
                {"iDel", 0 },
                {"sSB", "ID" },
                {"sCode", sCode }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                // Retried on timeouts, empty replies and Error replies alike. After seven failures
                // the UserDetails comes back as newly constructed.
                Task<JsonValue> cWS = cWebServices.CallServicePost("GetDetails", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            uUser.sName = GetStringFromJString(oMsg["sN"].ToString());
                            uUser.sSurname = GetStringFromJString(oMsg["sS"].ToString());
                            uUser.sEmail = GetStringFromJString(oMsg["sE"].ToString());
                            uUser.sPhone = GetStringFromJString(oMsg["sP"].ToString());
                            uUser.sUserName = GetStringFromJString(oMsg["sU"].ToString());
                            uUser.iUserID = Convert.ToInt32(oMsg["iU"].ToString());
                            uUser.iUserType = Convert.ToInt32(oMsg["iUT"].ToString());
                            uUser.sUserType = GetStringFromJString(oMsg["sUT"].ToString());
                            uUser.sGender = GetStringFromJString(oMsg["sG"].ToString());

                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return uUser;
        }

        /// <summary>
        /// Returns the user's credit count from the reply's iC key.
        /// </summary>
        public async Task<int> GetCredits(int iUserID)
        {
            // Stays 0 unless a reply is read, so to the caller a zero balance and a failed lookup
            // look the same.
            int iCred = 0;
            string sCode = "GetCredits";

            var cg = new JsonObject
            {
                {"iUID", iUserID },
                {"sCode", sCode }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("CurrentCreditForUser", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            // A quoted or fractional iC throws here, which ends the method instead
                            // of returning 0.
                            iCred = Convert.ToInt32(oMsg["iC"].ToString());

                            iR = 100000;
                        }
                    }
                }
                iR++;
            }

            return iCred;
        }

        /// <summary>
        /// Posts a credit order and returns its order number, status code and pay link. As in
        /// GetVideo, any reply in time ends the retries, and an Error reply leaves the CreditOrder
        /// as newly constructed.
        /// </summary>
        public async Task<CreditOrder> NewOrder(int iUserID, int iCred, int iAmount)
        {
            CreditOrder thisOrder = new CreditOrder();
            string sCode = "NewOrder";

            var cg = new JsonObject
            {
                {"iUID", iUserID },
                {"iC", iCred },
                {"iCost", iAmount }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("NewOrder", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            thisOrder.iUserID = Convert.ToInt32(oMsg["iUID"].ToString());
                            thisOrder.sOrderNumber = GetStringFromJString(oMsg["sON"].ToString());
                            thisOrder.sStatusCode = GetStringFromJString(oMsg["sSC"].ToString());
                            thisOrder.sPayLink = GetStringFromJString(oMsg["sPL"].ToString());
                        }
                    }

                    // Stops after the first timely reply, so once the service has answered the
                    // order is not posted again, whatever the answer.
                    iR = 100000;
                }
                iR++;
            }

            return thisOrder;
        }

        /// <summary>
        /// Works like NewOrder, with the channel's iID added to the request. cChan is dereferenced
        /// while the request is built, so a null channel throws before any call is made.
        /// </summary>
        public async Task<CreditOrder> NewSubscription(int iUserID, int iCred, int iAmount, Channel cChan)
        {
            CreditOrder thisOrder = new CreditOrder();
            string sCode = "NewSubscription";

            var cg = new JsonObject
            {
                {"iUID", iUserID },
                {"iC", iCred },
                {"iCost", iAmount },
                {"iChan", cChan.iID }
            };

            // Built once, like every request here, so a retry after a timeout posts exactly the
            // same subscription data.
            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("NewSubscription", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            thisOrder.iUserID = Convert.ToInt32(oMsg["iUID"].ToString());
                            thisOrder.sOrderNumber = GetStringFromJString(oMsg["sON"].ToString());
                            thisOrder.sStatusCode = GetStringFromJString(oMsg["sSC"].ToString());
                            thisOrder.sPayLink = GetStringFromJString(oMsg["sPL"].ToString());
                        }
                    }

                    iR = 100000;
                }
                iR++;
            }

            return thisOrder;
        }

        /// <summary>
        /// Posts an unsubscribe for the given channel id and reads Successful, ErrorMessage and ID.
        /// The sCode of the result is not read, so it keeps its constructed value.
        /// </summary>
        public async Task<SuccessResponse> UnSubscribe(int iUserID, int iChan)
        {
            SuccessResponse sSuccess = new SuccessResponse();
            string sCode = "UnsubChan";

            var cg = new JsonObject
            {
                {"iUID", iUserID },
                {"iC", iChan }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                // As in LoginUser, the request body has no sCode key, and the code is passed only
                // as the third argument.
                Task<JsonValue> cWS = cWebServices.CallServicePost("UnSubscribe", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            sSuccess.IsSuccess = GetBoolFromString(oMsg["Successful"].ToString());
                            sSuccess.sErrorMessage = GetStringFromJString(oMsg["ErrorMessage"].ToString());
                            sSuccess.iID = Convert.ToInt32(oMsg["ID"].ToString());
                        }
                    }

                    // Any timely reply ends the loop; only timeouts cause the unsubscribe to be
                    // posted again.
                    iR = 100000;
                }
                iR++;
            }

            return sSuccess;
        }

        /// <summary>
        /// The request carries the user id, cChan.iID under iC, and the code. cChan is dereferenced
        /// before any call, so a null channel throws at once.
        /// </summary>
        public async Task<SuccessResponse> SubscribeWithCredits(int iUserID, int iCred, int iAmount, Channel cChan)
        {
            SuccessResponse sSuccess = new SuccessResponse();
            string sCode = "SubChanCred";

            var cg = new JsonObject
            {
                {"iUID", iUserID },
                {"iC", cChan.iID },
                {"sCode", sCode }
            };

            // Retried only after timeouts, because any reply in time ends the loop below.
            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("SubscribeWithCredits", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            sSuccess.IsSuccess = GetBoolFromString(oMsg["Successful"].ToString());
                            sSuccess.sErrorMessage = GetStringFromJString(oMsg["ErrorMessage"].ToString());
                            sSuccess.iID = Convert.ToInt32(oMsg["ID"].ToString());
                        }
                    }

                    iR = 100000;
                }
                iR++;
            }

            return sSuccess;
        }

        /// <summary>
        /// Posts a purchase of one video for the user and returns Successful, ErrorMessage and ID.
        /// It is retried only after timeouts, never after a reply.
        /// </summary>
        public async Task<SuccessResponse> BuyVideo(int iUserID, int iVideo)
        {
            SuccessResponse sSuccess = new SuccessResponse();
            string sCode = "BuyVideo";

            var cg = new JsonObject
            {
                {"iUID", iUserID },
                {"iV", iVideo }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("BuyVideo", cVal, sCode);

                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            sSuccess.IsSuccess = GetBoolFromString(oMsg["Successful"].ToString());
                            sSuccess.sErrorMessage = GetStringFromJString(oMsg["ErrorMessage"].ToString());
                            sSuccess.iID = Convert.ToInt32(oMsg["ID"].ToString());
                        }
                    }

                    iR = 100000;
                }
                iR++;
            }

            return sSuccess;
        }

        /// <summary>
        /// Adds credits for the user and reads the same three reply keys as BuyVideo. It alone
        /// waits iTimeout × 5 per attempt, 10000 ms with the defaults, so seven timeouts take up to
        /// 70000 ms.
        /// </summary>
        public async Task<SuccessResponse> AddCred(int iUserID, int iCred)
        {
            SuccessResponse sSuccess = new SuccessResponse();
            string sCode = "AddCred";

            var cg = new JsonObject
            {
                {"iUID", iUserID },
                {"iC", iCred },
                {"sCode", sCode }
            };

            JsonValue cVal = JsonValue.Parse(cg.ToString());
            int iR = 0;

            while (iR < iRedoTimes)
            {
                CallWebServices cWebServices = new CallWebServices();

                Task<JsonValue> cWS = cWebServices.CallServicePost("AddCred", cVal, sCode);

                // The wider race window means a reply taking up to 10000 ms is still read rather
                // than being counted as a timeout that leads to another AddCred post.
                var cTask = await Task.WhenAny(cWS, Task.Delay(iTimeout * 5));
                if (cTask == cWS)
                {
                    JsonValue oMsg = cWS.Result;
                    if (oMsg.Count > 0)
                    {
                        if (oMsg.ContainsKey("Error") == false)
                        {
                            sSuccess.IsSuccess = GetBoolFromString(oMsg["Successful"].ToString());
                            sSuccess.sErrorMessage = GetStringFromJString(oMsg["ErrorMessage"].ToString());
                            sSuccess.iID = Convert.ToInt32(oMsg["ID"].ToString());
                        }
                    }

                    // Any reply in time ends the loop, so credits are posted again only after a
                    // timeout.
                    iR = 100000;
                }
                iR++;
            }

            return sSuccess;
        }
        /// <summary>
        /// A JSON string gives its text, with the quotes taken off and the escapes read; any other
        /// value stays as it is.
        /// </summary>
        public string GetStringFromJString(string sjString)
        {
            // For example, the JSON text "a\"b" comes back as a"b, while text that does not start
            // with a quote, such as 42, is returned unchanged. A null argument throws
            // NullReferenceException.
            return sjString.StartsWith('"') ? System.Text.Json.JsonSerializer.Deserialize<string>(sjString) : sjString;
        }

        /// <summary>
        /// Parses a decimal from text that may use either a comma or a point as the separator, and
        /// returns 0 when parsing fails.
        /// </summary>
        public decimal GetDecimalFromString(string sDes)
        {
            decimal dOut;
            // Every comma becomes a point before the invariant-culture parse, so 12,50 reads as
            // 12.50. Text that already uses commas to group thousands, such as 1,234.50, turns
            // into 1.234.50, fails and gives 0.
            if (decimal.TryParse(sDes.Replace(',', '.'),
                                 System.Globalization.NumberStyles.Any,
                                 CultureInfo.InvariantCulture,
                                 out dOut))
            {
                return dOut;
            }
            // A failed parse and a real zero both return 0, so callers cannot tell them apart.
            return decimal.Zero;
        }

        /// <summary>
        /// Maps text to a flag using a fixed set of accepted words. A null argument gets past the
        /// first comparison and then throws NullReferenceException at ToLower.
        /// </summary>
        public bool GetBoolFromString(string sboolstring)
        {
            // 1 is compared exactly, while each word is compared after ToLower, so True, YES and T
            // all count as true. Text still in its JSON quotes, such as "true" with the quote
            // characters, matches none of them and gives false.
            if (sboolstring == "1" || sboolstring.ToLower() == "true"
                    || sboolstring.ToLower() == "yes" || sboolstring.ToLower() == "y"
                    || sboolstring.ToLower() == "accepted" || sboolstring.ToLower() == "positive" || sboolstring.ToLower() == "t")
            {
                return true;
            }

            // Everything else gives false rather than an error, including 0, false, no and the
            // empty string.
            return false;
        }
        /// <summary>
        /// Reads a timestamp in the fixed yyyy-MM-dd HH:mm:ss layout that every date key in these
        /// replies is parsed with.
        /// </summary>
        public DateTime GetDateFromString(string sDate)
        {
            // All double quotes are removed first, so the JSON text of a string can be passed
            // straight in. The result has DateTimeKind.Unspecified. Any other layout, such as one
            // with a T between date and time or with fractional seconds, throws FormatException,
            // and the null provider means the current culture's formatting data is used.
            DateTime dt = DateTime.ParseExact(sDate.Replace("\"", ""), "yyyy-MM-dd HH:mm:ss", null);

            return dt;
        }

    }
}
