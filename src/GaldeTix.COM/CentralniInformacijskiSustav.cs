/*
 * Exposes GaldeTix.CentralniInformacijskiSustav to COM clients through plain string methods. Each
 * call builds a fresh inner instance, copies the arguments into its properties and runs its token
 * or message method. It then copies the result properties into the Hub_Get_* properties here,
 * which callers read after the call returns.
 */
using System.Runtime.InteropServices;

namespace GaldeTix.COM {
    [ComVisible(true)]  // Make this public class visible to COM
    public class CentralniInformacijskiSustav {
        
                
        /// <summary>
        /// Returns its argument unchanged, so a COM client can check that the object can be created
        /// and called.
        /// </summary>
        public string TestCOM(string test) {
            return test;
        }


        /// <summary>
        /// No token is kept between calls, so the caller reads Hub_Get_Token afterwards and passes
        /// it to PosaljiPorukuCOM as hub_token.
        /// </summary>
        public string DobaviTokenCOM(string hub_access_token_url, string hub_client_id, string hub_client_secret) {

            GaldeTix.CentralniInformacijskiSustav cis = new GaldeTix.CentralniInformacijskiSustav();

            cis.Hub_Access_Token_Url = hub_access_token_url;
            cis.Hub_Client_Id = hub_client_id;
            cis.Hub_Client_Secret = hub_client_secret;

            string response = cis.DobaviToken();

            Hub_Get_Token = cis.Hub_Token;
                 
            return response;
        }



        public string PosaljiPorukuCOM(string hub_base_url, string hub_token, string indev_requestmethod, string indev_productcode, string indev_serialnumber, string indev_batch, string indev_expiry, string indev_jsonbodydata) {

            GaldeTix.CentralniInformacijskiSustav cis = new GaldeTix.CentralniInformacijskiSustav();

            cis.Hub_Base_Url = hub_base_url;
            cis.Hub_Token = hub_token;
            cis.InDev_RequestMethod = indev_requestmethod;
            cis.InDev_ProductCode = indev_productcode;
            cis.InDev_SerialNumber = indev_serialnumber;
            cis.InDev_Batch = indev_batch;
            cis.InDev_Expiry = indev_expiry;
            cis.InDev_JsonBodyData = indev_jsonbodydata;

            string response = cis.PosaljiPoruku();

            // Only these six outputs are refreshed here, and Hub_Get_Token keeps its earlier
            // value.
            Hub_Get_HttpResponse = cis.Hub_HttpResponse;
            Hub_Get_OperationCode = cis.Hub_OperationCode;
            Hub_Get_Information = cis.Hub_Information;
            Hub_Get_State = cis.Hub_State;
            Hub_Get_Warning = cis.Hub_Warning;
            Hub_Get_AlertId = cis.Hub_AlertId;
            return response;
        }

        
        /// <summary>
        /// Each holds the last result of its method until that method runs again.
        /// </summary>
        public string Hub_Get_Token { get; set; }
        public string Hub_Get_HttpResponse { get; set; }
        public string Hub_Get_OperationCode { get; set; }
        public string Hub_Get_Information { get; set; }
        public string Hub_Get_State { get; set; }
        public string Hub_Get_Warning { get; set; }
        public string Hub_Get_AlertId { get; set; }
    }
}
