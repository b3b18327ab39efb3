/*
 * Message shapes for a device websocket session: Login for the login reply, Mwebsocket for a
 * heartbeat reply with HTTP-style header fields and a body, and SnComid pairing a device serial
 * number with an ID and the time it was handled.
 */
using System;

namespace Model.MegVii
{
    #region 登录
    public class Login
    {
        public string serial_no { get; set; }
        public string random { get; set; }
        public string password { get; set; } //login_response = base64(SHA256(password + serial_no + random))
    }
    #endregion

    #region 心跳返回
    public class Mwebsocket
    {
        /// <summary>
        /// random is an int here but a string in Login.
        /// </summary>
        public int random { get; set; }
        public string PostMethod { get; set; }
        public string ContentType { get; set; }
        public string Connection { get; set; }
        public string UserAgent { get; set; }
        public string ContentLength { get; set; }
        public string Body { get; set; }
    }
    #endregion

    #region  设备端向服务端保存已下发人脸相似度范围成功

    public class SnComid
    {
        /// <summary>
        /// Stamps dealTime with the local clock at construction; the other constructor keeps a time
        /// supplied by the caller.
        /// </summary>
        public SnComid(string _serial_no, int _comid)
        {
            this.serial_no = _serial_no;
            this.comid = _comid;
            this.dealTime = DateTime.Now;
        }

        public SnComid(string _serial_no, int _comid, DateTime _dealTime)
        {
            this.serial_no = _serial_no;
            this.comid = _comid;
            this.dealTime = _dealTime;
        }
        public string serial_no { get; set; }
        public int comid { get; set; }
        public DateTime dealTime { get; set; }
    }
    #endregion
}
