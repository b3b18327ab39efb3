/*
 * Holds request and reply shapes for health-code checks. JKM_JDD is a serializable request with
 * id, name, sn, photo and qrCode, and JKM_JDD_Ret is its reply with mixed string and int status
 * fields. JKM_FJM_SFZ and JKM_FJM_QrCode are two request forms, one by card number and name and
 * one by QR content, and both start with a preset userMobile. JKM_FJM_Ret nests Root, Response,
 * Data and Error, and its constructors build the whole chain.
 */
using System;

namespace Model.velvaRo
{
    [Serializable]
    public class JKM_JDD
    {
        /// <summary>
        /// The four-argument form sets qrCode to an empty string. Use the five-argument form to
        /// pass one.
        /// </summary>
        public JKM_JDD(string id,string name,string sn,string photo)
        {
            this.id = id;
            this.name = name;
            this.sn = sn;
            this.photo = "";
            this.qrCode = "";
        }
        public JKM_JDD(string id, string name, string sn, string photo, string qrCode)
        {
            this.id = id;
            this.name = name;
            this.sn = sn;
            this.photo = "";
            this.qrCode = qrCode;
        }

        public string id { get; set; }
        public string name { get; set; }
        public string sn { get; set; }
        public string photo { get; set; }
        public string qrCode { get; set; }
    }

    public class JKM_JDD_Ret
    {
        /// <summary>
        /// result and reason are strings, while healthCode, code and riskStatus are ints.
        /// </summary>
        public string result { get; set; }
        public string reason { get; set; }
        public int healthCode { get; set; }
        public int code { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string hsjcjgmc { get; set; }
        public string hsjcsj { get; set; }
        public string hsjcjg { get; set; }
        public int riskStatus { get; set; }
        public string riskMessage { get; set; }
    }
    public class JKM_FJM_SFZ
    {
        public JKM_FJM_SFZ()
        {
            // checkTemperature starts empty and userMobile starts at a fixed preset string.
            // authNo, userIdCard and userName stay null.
            checkTemperature = "";
            userMobile = "B4:77:48:64:69:B4";
        }

        public string checkTemperature { get; set; }
        public string authNo { get; set; }
        public string userMobile { get; set; }
        public string userIdCard { get; set; }
        public string userName { get; set; }
    }
    public class JKM_FJM_QrCode
    {
        public JKM_FJM_QrCode()
        {
            // Only userMobile is preset here, so checkTemperature stays null, unlike the empty
            // string in JKM_FJM_SFZ.
            userMobile = "B4:77:48:64:69:B4";
        }

        public string checkTemperature { get; set; }
        public string authNo { get; set; }
        public string userMobile { get; set; }
        public string qrCodeContent { get; set; }
    }

    public class JKM_FJM_Ret
    {
        public JKM_FJM_Ret()
        {
            
        }
        public class Data
        {
            public string CheckFlag { get; set; }
        }

        public class Error
        {
            public int Code { get; set; }
            public string Msg { get; set; }
        }

        public class Response
        {
            /// <summary>
            /// Creating Data and Error here means Response.Data and Response.Error are not null
            /// right after construction, and RequestId starts empty.
            /// </summary>
            public Response()
            {
                Data = new Data();
                Error = new Error();
                RequestId = "";
            }

            public string RequestId { get; set; }
            public Data Data { get; set; }
            public Error Error { get; set; }
        }

        public class Root
        {
            public Root()
            {
                // Because each constructor builds the next level, new Root().Response.Error.Code
                // reads 0 and Response.Data.CheckFlag reads null without throwing.
                Response = new Response();
            }

            public Response Response { get; set; }
        }
    }
}
