/*
 * Sends a JSON string as the body of a POST request through RestSharp and returns the response
 * body as text.
 */
using System;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using DBUtility;
using Model;
using RestSharp;

namespace BLL.ElveDor
{
    public class httpTools
    {
        public static string GenHttpJson(string postUrl, string paramData)
        {
            string result = string.Empty;
            try
            {
                RestClient client = new RestClient(postUrl);
                RestRequest request = new RestRequest(Method.POST);
                request.AddParameter("application/json", paramData, ParameterType.RequestBody);
                request.AddHeader("Content-Type",  "application/json");
                IRestResponse response = client.Execute(request);
                result = response.Content;
                return result;
            }
            catch (Exception ex)
            {
                // On an exception the message text is returned in place of a body, so callers get
                // a string either way and cannot tell the two apart by type.
                result = ex.Message;
            }
            return result;
        }
    }
}
