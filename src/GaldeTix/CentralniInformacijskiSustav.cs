/*
 * Talks to a remote HTTP service in two steps: DobaviToken posts client credentials as a form to
 * Hub_Access_Token_Url and stores the returned access token in Hub_Token, then PosaljiPoruku sends
 * a request for one product pack, built from the InDev_ properties, with that token in a bearer
 * header. Callers set the Hub_ and InDev_ properties before each call and read results back from
 * the Hub_ properties afterwards, so DobaviToken has to run before PosaljiPoruku. Both methods
 * return the raw response text and pull fields out of it by splitting on commas and colons, not
 * with a JSON parser.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Collections.Generic;


namespace GaldeTix
{
    /// <summary>
    /// Configuration, inputs and results all live in mutable public properties, so one instance
    /// carries state from the token call to the pack request, and each call overwrites the result
    /// properties it sets.
    /// </summary>
    public class CentralniInformacijskiSustav
    {
        public string Hub_Base_Url { get; set; }
        public string Hub_Base_Report_Url { get; set; }
        public string Hub_Access_Token_Url { get; set; }
        public string Hub_Client_Id { get; set; }
        public string Hub_Client_Secret { get; set; }
        /// <summary>
        /// DobaviToken fills this with the token value stripped of its quotes, or leaves it empty
        /// when the request fails or no token is found; PosaljiPoruku sends it after "Bearer ".
        /// </summary>
        public string Hub_Token { get; set; }
        /// <summary>
        /// Holds the name of the HttpStatusCode value, such as OK or BadRequest. PosaljiPoruku sets
        /// it only when a response object is available.
        /// </summary>
        public string Hub_HttpResponse { get; set; }
        public string Hub_OperationCode { get; set; }
        public string Hub_Information { get; set; }
        public string Hub_State { get; set; }
        public string Hub_Warning { get; set; }
        public string Hub_AlertId { get; set; }
        /// <summary>
        /// Used verbatim as the HTTP method. POST, PUT and PATCH also send InDev_JsonBodyData as
        /// the body.
        /// </summary>
        public string InDev_RequestMethod { get; set; }
        public string InDev_ProductCode { get; set; }
        public string InDev_SerialNumber { get; set; }
        public string InDev_Batch { get; set; }
        public string InDev_Expiry { get; set; }
        /// <summary>
        /// Sent as the request body only for POST, PUT and PATCH.
        /// </summary>
        public string InDev_JsonBodyData { get; set; }

        /// <summary>
        /// Returns the raw token response. On a WebException it returns "error:" followed by the
        /// exception message, and it returns null when WebRequest.Create does not yield an
        /// HttpWebRequest.
        /// </summary>
        public  string DobaviToken()
        {
            string odgovor = null;

            try
            {
                // Enables TLS 1.1 and 1.2 process-wide through ServicePointManager before the
                // connection opens.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var httpWebRequest = WebRequest.Create(Hub_Access_Token_Url) as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    // Builds the form body by plain concatenation, so the id and secret go in
                    // exactly as given.
                    var body = "grant_type=client_credentials&client_id=" + Hub_Client_Id + "&client_secret=" + Hub_Client_Secret;
                    var data = Encoding.UTF8.GetBytes(body);

                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                    // Has to equal the number of bytes written to the request stream below.
                    httpWebRequest.ContentLength = data.Length;
                    httpWebRequest.UserAgent = "ITE Test client 1.3";
                    using (var stream = httpWebRequest.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    // Error statuses make GetResponse throw a WebException, which the catch turns
                    // into the "error:" string.
                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    if (httpResponse != null)
                    {
                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            odgovor = streamReader.ReadToEnd();
                            streamReader.Close();
                        }
                    }
                    httpResponse.Close();
                }
            }
            catch (WebException ex)
            {
                odgovor = "error:" + ex.Message;
            }

            // Cleared first so that a failed call never leaves an earlier token in place.
            Hub_Token = "";
            if(odgovor != null)
            {
                if (!odgovor.StartsWith("error:"))
                {
                    // For {"access_token":"abc","expires_in":3600} the comma split yields
                    // {"access_token":"abc" as the first piece. The colon split turns that into
                    // {"access_token" and "abc", and only the second piece lacks the key, so it
                    // becomes the token.
                    List<string> responses = odgovor.Split(',').ToList();
                    foreach (string x in responses)
                    {
                        if (x.Contains("access_token"))
                        {
                            List<string> tokenRes = x.Split(':').ToList();
                            foreach (string t in tokenRes)
                            {
                                if (!(t.Contains("access_token")))
                                {
                                    // Drops the first and last character, which removes the
                                    // quotes, so "abc" becomes abc.
                                    Hub_Token = t.Substring(1, t.Length - 2);
                                }
                            }
                        }
                    }
                }
            }
            return odgovor;
        }

        /// <summary>
        /// Requests the pack identified by InDev_ProductCode and InDev_SerialNumber and returns the
        /// response body. On a WebException it returns the error body when a response came back and
        /// the exception message otherwise.
        /// </summary>
        public  string PosaljiPoruku()
        {
            string odgovor = null;
            // Becomes manual when the batch or the expiry is empty, and goes out in the
            // emvs-data-entry-mode header.
            string dataEntryMode = "non-manual";

            // With product 123, serial S1, batch B1 and expiry 251231 the URL ends in
            // /product/gtin/123/pack/S1?batch=B1&expiry=251231. With no batch it ends in
            // /pack/S1?expiry=251231.
            string requestUrl = Hub_Base_Url + "/product/gtin/" + InDev_ProductCode + "/pack/" + InDev_SerialNumber;
            if (InDev_Batch != "")
            {
                requestUrl = requestUrl + "?batch=" + InDev_Batch;
            }
            else
            {
                dataEntryMode = "manual";
            }

            // The expiry parameter opens the query with ? only when no batch parameter was added
            // before it.
            if (InDev_Expiry != "")
            {
                if (InDev_Batch != "")
                {
                    requestUrl = requestUrl + "&expiry="+ InDev_Expiry;
                }
                else
                {
                    requestUrl = requestUrl + "?expiry=" + InDev_Expiry;
                }
            }
            else
            {
                dataEntryMode = "manual";
            }

            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var httpWebRequest = WebRequest.Create(requestUrl) as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + Hub_Token);
                    httpWebRequest.Headers.Add("emvs-data-entry-mode", dataEntryMode);
                    httpWebRequest.Headers.Add("Accept-Language","en");
                    httpWebRequest.Headers.Add("emvs-api-version", "3.1");

                    httpWebRequest.UserAgent = "ITE Test client 1.3";
                    httpWebRequest.Method = InDev_RequestMethod;
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                    // Stays zero unless a JSON body is written below, which replaces both the
                    // length and the content type.
                    httpWebRequest.ContentLength = 0;

                    // The connection is closed after the response, and no proxy is used.
                    httpWebRequest.KeepAlive = false;
                    httpWebRequest.Proxy = null;

                    if (InDev_RequestMethod == "POST" || InDev_RequestMethod == "PUT" || InDev_RequestMethod == "PATCH")
                    {
                        var dataJson = Encoding.ASCII.GetBytes(InDev_JsonBodyData);
                        httpWebRequest.ContentType = "application/json";
                        httpWebRequest.ContentLength = dataJson.Length;
                        using (var streamJson = httpWebRequest.GetRequestStream())
                        {
                            streamJson.Write(dataJson, 0, dataJson.Length);
                        }
                    }

                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    if (httpResponse != null)
                    {
                        Hub_HttpResponse = httpResponse.StatusCode.ToString();
                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            odgovor = streamReader.ReadToEnd();
                            streamReader.Close();
                        }
                    }
                    httpResponse.Close();
                }
            }
            catch (WebException ex)
            {
              
                // This message is kept when the exception carries no response, for example when
                // the connection itself fails.
                odgovor = ex.Message;

                // HTTP error statuses still carry a response here, so the status name and the
                // error body can be read from it.
                var httpWebResponse = (HttpWebResponse)ex.Response;
                if (httpWebResponse != null)
                {
                    Hub_HttpResponse = httpWebResponse.StatusCode.ToString();
                    using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        odgovor = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                    httpWebResponse.Close();
                }
                // For a BadRequest the return value reverts to the exception message instead of
                // the body that was just read.
                if (Hub_HttpResponse == "BadRequest")
                {
                    odgovor = ex.Message;
                }
            }

            // Cleared so that any field missing from this response reads as empty instead of
            // keeping its old value.
            Hub_OperationCode = "";
            Hub_Information = "";
            Hub_State = "";
            Hub_Warning = "";
            Hub_AlertId = "";
            if (odgovor != null)
            {
                // A piece such as "state":"ACTIVE"} splits on the colon into "state" and
                // "ACTIVE"}. The part without the key loses its quotes and brace, so Hub_State
                // becomes ACTIVE.
                List<string> responses = odgovor.Split(',').ToList();
                foreach (string x in responses)
                {
                    // The five key checks are independent. One piece can set several fields, and a
                    // later piece with the same key overwrites an earlier value.
                    if (x.Contains("operationCode"))
                    {
                        List<string> operationCodeRes = x.Split(':').ToList();
                        foreach (string oc in operationCodeRes)
                        {
                            if (!(oc.Contains("operationCode")))
                            {
                                Hub_OperationCode = oc.Replace("\"", "").Replace("}", "");
                            }
                        }
                    }
                    if (x.Contains("information"))
                    {
                        List<string> informationRes = x.Split(':').ToList();
                        foreach (string i in informationRes)
                        {
                            if (!(i.Contains("information")))
                            {
                                Hub_Information = i.Replace("\"", "").Replace("}", "");
                            }
                        }
                    }
                    if (x.Contains("state"))
                    {
                        List<string> stateRes = x.Split(':').ToList();
                        foreach (string s in stateRes)
                        {
                            if (!(s.Contains("state")))
                            {
                                Hub_State = s.Replace("\"", "").Replace("}", "");

                            }
                        }
                    }
                    if (x.Contains("warning"))
                    {
                        List<string> warningRes = x.Split(':').ToList();
                        foreach (string w in warningRes)
                        {
                            if (!(w.Contains("warning")))
                            {
                                Hub_Warning = w.Replace("\"", "").Replace("}", "");
                            }
                        }
                    }
                    if (x.Contains("alertId"))
                    {
                        List<string> alertIdRes = x.Split(':').ToList();
                        foreach (string a in alertIdRes)
                        {
                            if (!(a.Contains("alertId")))
                            {
                                Hub_AlertId = a.Replace("\"", "").Replace("}", "");
                            }
                        }
                    }
                }
            }
            // The body is returned unchanged, even when it was parsed into the fields above.
            return odgovor;
        }
    }
}
