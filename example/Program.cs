// Plays the part of the Windows program that creates GaldeTix.COM.CentralniInformacijskiSustav through COM:
// there is no COM here, so it calls the class as a .NET class, in the order a COM caller does.
// Usage: Example <token url> <client id> <client secret> <base url> <method> <product code> <serial> <batch> <expiry> [json body]
using System;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var cis = new GaldeTix.COM.CentralniInformacijskiSustav();
            Console.WriteLine("TestCOM: " + cis.TestCOM("GaldeTix.COM"));

            // The token is fetched first, because the next call is given the token read back from
            // Hub_Get_Token.
            Console.WriteLine("DobaviTokenCOM: " + cis.DobaviTokenCOM(args[0], args[1], args[2]));
            Console.WriteLine("Hub_Get_Token: " + cis.Hub_Get_Token);

            // The JSON body is an optional tenth argument; without it an empty string is passed.
            string body = args.Length > 9 ? args[9] : "";
            Console.WriteLine("PosaljiPorukuCOM: " + cis.PosaljiPorukuCOM(args[3], cis.Hub_Get_Token, args[4], args[5], args[6], args[7], args[8], body));
            // These report on the call just made, so they are printed after it.
            Console.WriteLine("Hub_Get_HttpResponse: " + cis.Hub_Get_HttpResponse);
            Console.WriteLine("Hub_Get_OperationCode: " + cis.Hub_Get_OperationCode);
            Console.WriteLine("Hub_Get_Information: " + cis.Hub_Get_Information);
            Console.WriteLine("Hub_Get_State: " + cis.Hub_Get_State);
            Console.WriteLine("Hub_Get_Warning: " + cis.Hub_Get_Warning);
            Console.WriteLine("Hub_Get_AlertId: " + cis.Hub_Get_AlertId);
        }
    }
}
