using System.Net;
using System.Net.Sockets;
using Xunit;

namespace GaldeTix.Tests
{
    // Each test starts its own stand-in hub (stubs/Hub) on a free loopback port and calls it as the COM caller does.
    public class HubTests
    {
        /// <summary>
        /// The tests expect packs.txt to hold this GTIN with serial SN0001, batch B1234, expiry
        /// 261231 and state ACTIVE, and to have no SN9999.
        /// </summary>
        const string Gtin = "05995327112239";
        readonly string url;
        readonly GaldeTix.COM.CentralniInformacijskiSustav com = new GaldeTix.COM.CentralniInformacijskiSustav();

        public HubTests()
        {
            // Port 0 makes the OS pick a free port, and the listener is stopped at once so the
            // hub's HttpListener can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // HttpListener prefixes must end in a slash, hence the added one; the hub keeps
            // serving on its background thread even though no reference to it is kept.
            new Stubs.Hub(url + "/", "client", "secret");
        }

        string Token()
        {
            com.DobaviTokenCOM(url + "/oauth/token", "client", "secret");
            return com.Hub_Get_Token;
        }

        [Fact]
        public void Right_credentials_give_a_token_the_hub_accepts_and_a_wrong_secret_gives_none()
        {
            com.PosaljiPorukuCOM(url, Token(), "GET", Gtin, "SN0001", "B1234", "261231", "");
            Assert.Equal("OK", com.Hub_Get_HttpResponse);

            // This runs after a successful Token() call, so an empty Hub_Get_Token shows that a
            // failed request clears the earlier token.
            Assert.StartsWith("error:", com.DobaviTokenCOM(url + "/oauth/token", "client", "wrong"));
            Assert.Equal("", com.Hub_Get_Token);
        }

        [Fact]
        public void Verify_finds_a_pack_with_or_without_batch_and_reports_an_unknown_one()
        {
            string token = Token();
            com.PosaljiPorukuCOM(url, token, "GET", Gtin, "SN0001", "B1234", "261231", "");
            Assert.Equal(("OK", "ACTIVE"), (com.Hub_Get_HttpResponse, com.Hub_Get_State));

            com.PosaljiPorukuCOM(url, token, "GET", Gtin, "SN9999", "B1234", "261231", "");
            Assert.Equal("NotFound", com.Hub_Get_HttpResponse);
            Assert.NotEqual("", com.Hub_Get_AlertId);

            // The hub checks the batch only when the query carries one, so an empty batch must
            // still find the pack.
            com.PosaljiPorukuCOM(url, token, "GET", Gtin, "SN0001", "", "261231", "");
            Assert.Equal(("OK", "ACTIVE"), (com.Hub_Get_HttpResponse, com.Hub_Get_State));
        }

        [Fact]
        public void Dispense_changes_the_state_warns_when_repeated_and_refuses_a_body_that_is_not_json()
        {
            string token = Token();
            const string supplied = "{\"state\":\"SUPPLIED\"}";
            com.PosaljiPorukuCOM(url, token, "PATCH", Gtin, "SN0001", "B1234", "261231", supplied);
            Assert.Equal(("OK", "SUPPLIED", ""), (com.Hub_Get_HttpResponse, com.Hub_Get_State, com.Hub_Get_Warning));

            com.PosaljiPorukuCOM(url, token, "GET", Gtin, "SN0001", "B1234", "261231", "");
            Assert.Equal("SUPPLIED", com.Hub_Get_State);

            // Sending the same state again leaves it unchanged and makes the hub return a warning.
            com.PosaljiPorukuCOM(url, token, "PATCH", Gtin, "SN0001", "B1234", "261231", supplied);
            Assert.Equal("SUPPLIED", com.Hub_Get_State);
            Assert.NotEqual("", com.Hub_Get_Warning);

            // The body is form text rather than JSON, so the hub cannot read a state from it and
            // answers 400.
            com.PosaljiPorukuCOM(url, token, "PATCH", Gtin, "SN0001", "B1234", "261231", "state=ACTIVE");
            Assert.Equal("BadRequest", com.Hub_Get_HttpResponse);
        }
    }
}
