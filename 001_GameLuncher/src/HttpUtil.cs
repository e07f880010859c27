/*
 * Fetches a URL with an HTTP GET and returns the response body as text, giving an empty string
 * when creating the request or reading the response throws.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace GameLuncher
{
    public class HttpUtil
    {
        public static string SendRequestByGet(string url)
        {
            HttpWebRequest request = null;
            // Stays empty unless the whole body is read, so callers check for an empty result
            // instead of catching exceptions.
            string result = string.Empty;

            //连接到目标URL
            try
            {
                 request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";

            }
            catch (Exception) {
                
            }

            // 获取结果
            try
            {
                // The body is decoded as ASCII and read to the end, and the response and reader
                // are disposed before the method returns.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
                {
                    result = sr.ReadToEnd();
                }
            }
            catch (Exception) {
            
            }
            return result;
        } 
    }
}
