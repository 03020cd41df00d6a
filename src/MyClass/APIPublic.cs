/*
 * Asks the ipinfo.io country endpoint for the caller's country code with an HTTP GET and returns
 * the first response line, or null if anything fails.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace seltalor.MyClass
{
    class APIPublic
    {
        /// <summary>
        /// 获取国家
        /// </summary>
        /// <returns></returns>
        public static string GetCountryCode()
        {
            string result = null;
            // Left empty, so no query string is appended and the URL stays bare.
            string parameters="";
            System.IO.Stream stream = null;
            StreamReader sr = null;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://ipinfo.io/country"
               + (parameters == "" ? "" : "?") + parameters);
                req.Method = "GET";
                req.ContentType = "application/json";
                stream = ((HttpWebResponse)req.GetResponse()).GetResponseStream();
                sr = new System.IO.StreamReader(stream, System.Text.Encoding.GetEncoding("utf-8"));
                result = sr.ReadLine();

               
            }
            catch (Exception)
            {
                
                //ignored as we will return null
            }
            finally {
                // The reader is closed before the stream under it; the null checks cover failures
                // before either was created.
                if (sr != null)
                    sr.Close();
                if (stream != null)
                    stream.Close();
            }

            return result;
        }
        
    
    }
}
