/*
 * Wraps a blocking System.Net WebRequest. The constructors create the request, check the method
 * and, when data is given, write a form-encoded body straight away. GetResponse then waits for the
 * server, keeps the status description in Status and returns the response body as a string.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using UnityEngine;

namespace Evvezo.ACM
{
    public class ApiRequest : MonoBehaviour
    {
        private WebRequest request;
        private Stream dataStream;

        private string status;
        public string Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public ApiRequest(string url)
        {

            request = WebRequest.Create(url);
        }

        public ApiRequest(string url, string method)
            : this(url)
        {

            // The comparison is exact, so "get" or "PUT" throws before any body is written.
            if (method.Equals("GET") || method.Equals("POST"))
            {
                request.Method = method;
            }
            else
            {
                throw new Exception("Invalid Method Type");
            }
        }

        public ApiRequest(string url, string method, string data)
            : this(url, method)
        {

            // ContentLength counts UTF-8 bytes rather than characters, so "a=é" is 4 bytes.
            byte[] byteArray = Encoding.UTF8.GetBytes(data);

            request.ContentType = "application/x-www-form-urlencoded";

            request.ContentLength = byteArray.Length;

            dataStream = request.GetRequestStream();

            dataStream.Write(byteArray, 0, byteArray.Length);

            dataStream.Close();

        }

        public string GetResponse()
        {

            WebResponse response = request.GetResponse();

            // Holds the HTTP status text, such as "OK", for callers to read after the call.
            Status = ((HttpWebResponse)response).StatusDescription;

            dataStream = response.GetResponseStream();

            StreamReader streamReader = new StreamReader(dataStream);
            string responseFromServer = streamReader.ReadToEnd();
            streamReader.Close();
            dataStream.Close();
            response.Close();

            return responseFromServer;
        }
    }
}
