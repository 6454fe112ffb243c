/*
 * Builds REST-style URLs from a root path, a service name, optional path segments and a trailing
 * code, then sends GET or POST requests with HttpWebRequest and parses each response body as a
 * System.Json value. Both request methods follow the same pattern. They bypass the cache and load
 * the response stream with JsonValue.Load on a worker task. They turn any exception into a JSON
 * object with a single Error key instead of throwing. GenerateStreamFromString supplies the POST
 * body as a stream.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Json;
using Plugin.Settings.Abstractions;
using System.Net.Http;

namespace Dalrero
{
    public class CallWebServices
    {
        /// <summary>
        /// Base of every request URL; the service name and any segments are appended after it, each
        /// following a slash.
        /// </summary>
        public string sRootPath { get; set; }
        public string sCode { get; set; }

        public CallWebServices()
        {
            sRootPath = "http://services.example/ServiceV001"; //Rootpath for the the web service
            sCode = "";
        }

        public CallWebServices(string sPath, string vsCode)
        {
            sRootPath = sPath;
            sCode = vsCode;
        }

        /// <summary>
        /// Segments are appended in order and each empty one is skipped, so root R, service S,
        /// sParam1 a, sParam3 c and code K give R/S/a/c/K. A null segment throws on Length and ends
        /// in the catch block, just like a failed request.
        /// </summary>
        public async Task<JsonValue> CallServiceGet(string sServiceName, string vsCode , string sParam1 = "" , string sParam2="" , string sParam3 = "" , string sParam4 = "")
        {
            try
            {

                string sURL = String.Format("{0}/{1}", sRootPath, sServiceName);
                if (sParam1.Length > 0)
                {
                    sURL += String.Format("/{0}", sParam1);
                }
                if (sParam2.Length > 0)
                {
                    sURL += String.Format("/{0}", sParam2);
                }
                if (sParam3.Length > 0)
                {
                    sURL += String.Format("/{0}", sParam3);
                }
                if (sParam4.Length > 0)
                {
                    sURL += String.Format("/{0}", sParam4);
                }
                sURL += String.Format("/{0}", vsCode);

                //Call webmethid
                var request = (HttpWebRequest)WebRequest.Create(new Uri(sURL));
                request.ContentType = "application/json";
                request.Method = "GET";
                // BypassCache sends every call to the server rather than answering it from a local
                // cache.
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);

                //Get the response
                using (WebResponse response = await request.GetResponseAsync())
                {
                    //write the data to a stream
                    using (Stream stream = response.GetResponseStream())
                    {
                        //Load the JSON into object
                        var jsonDoc = await Task.Run(() => JsonValue.Load(stream));
                        return jsonDoc;//Return the data
                    }
                }
            }
            catch (Exception ex)
            {
                string sErr = ex.Message;
                // The message is URL-encoded before it goes into the literal, so quotes or
                // backslashes in it cannot break the JSON; for example Not found becomes
                // Not+found. Failures never throw from here, so callers must check for the Error
                // key.
                string vsJSON = "{\"Error\":\"" + WebUtility.UrlEncode(sErr) + "\"}";
                JsonValue jsonDoc = System.Json.JsonValue.Parse(vsJSON); //make an object from the error

                return jsonDoc; //Return the data
            }

        }
        /// <summary>
        /// The code is the last URL segment, giving root/service/code, and jPost is serialised with
        /// ToString to form the request body.
        /// </summary>
        public async Task<JsonValue> CallServicePost(string sServiceName, JsonValue jPost, string vsCode)
        {
            try
            {
                

                //Call webmethid
                string sURL = string.Format("{0}/{1}/{2}", sRootPath, sServiceName,vsCode);
                Stream postStream = GenerateStreamFromString(jPost.ToString());
                var request = (HttpWebRequest)WebRequest.Create(new Uri(sURL));
                request.ContentType = "application/json";
                request.Method = "POST";
                // The length is set from the encoded body bytes before GetRequestStream, since
                // headers cannot change once the body is being written.
                request.ContentLength = postStream.Length;
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);

                using (Stream newStream = request.GetRequestStream())
                {
                    postStream.Position = 0;
                    // Copies the body in 1024-byte chunks until Read returns zero at the end of
                    // the stream.
                    byte[] bytes = new byte[1024];
                    int numBytes;
                    while ((numBytes = postStream.Read(bytes, 0, bytes.Length)) != 0)
                        newStream.Write(bytes, 0, numBytes);
                    postStream.Close();
                    newStream.Close();
                }

                //Get the response
                using (WebResponse response = await request.GetResponseAsync())
                {
                    //write the data to a stream
                    using (Stream stream = response.GetResponseStream())
                    {
                        //Load the JSON into object
                        var jsonDoc = await Task.Run(() => JsonValue.Load(stream));
                        return jsonDoc;//Return the data
                    }
                }
            }
            catch (Exception ex)
            {
                string sErr = ex.Message;
                string vsJSON = "{\"Error\":\"" + WebUtility.UrlEncode(sErr) + "\"}";
                JsonValue jsonDoc = System.Json.JsonValue.Parse(vsJSON); //make an object from the error

                return jsonDoc; //Return the data
            }
        }

        /// <summary>
        /// Writes the string into a MemoryStream using StreamWriter's default UTF-8 encoding,
        /// flushes so the bytes reach the stream, and rewinds it to the start. The writer is not
        /// disposed because disposing it would close the returned stream; the caller owns that
        /// stream.
        /// </summary>
        public Stream GenerateStreamFromString(String s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }

}
