/*
 * Talks to one face-recognition device over its HTTP API, using a device host and credentials held
 * in fields. Login gets a session id by a challenge-and-response exchange and caches it for 60
 * minutes under a key built from the host, and the feature methods call Login(false) first so they
 * reuse that cached id. IniKeepAlive starts a 15-second timer that calls KeepAlive; when the
 * device answers with code 512, KeepAlive forces a fresh login. C4HAlarm subscribes to the alarm
 * stream and passes the stream id and handle to a SocketClient on a new thread, which later calls
 * Putalarm_type. Most methods return the raw response through a ref string and catch exceptions
 * rather than throwing them.
 */
using System.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Timers;
using System.Drawing;
using Model;
using static Model.C4H.Challenge;

namespace BLL
{
    public class C4HHttp
    {
        /// <summary>
        /// Read only in Login's error log message; when it is null, the message names the device by
        /// _macIp instead.
        /// </summary>
        Model.LTPCache mac;

        /// <summary>
        /// Device host used in the URLs built by the instance methods, in the session cache key,
        /// and as the WebSocket host passed to SocketClient.
        /// </summary>
        string _macIp = "192.168.8.222";
        /// <summary>
        /// Login name, sent in the challenge query string and again in the login body.
        /// </summary>
        string _macLoginName = "admin";
        /// <summary>
        /// Never sent as is: Login hashes it together with the salt and the challenge before
        /// posting.
        /// </summary>
        string _macLoginPsd = "<device-password>";

        /// <summary>
        /// Asks the device for a login challenge for _macLoginName. The raw body goes to retJson
        /// and the parsed Root is returned; if the request or the parsing throws, the result is
        /// null.
        /// </summary>
        public Model.C4H.Challenge.Root C4HChall(string jsonValue, ref string retJson)
        {

            Model.C4H.Challenge.Root ret = null;
            try
            {

                string url = string.Format("http://{0}/auth/login/challenge?username={1}", this._macIp, this._macLoginName);
                retJson = DBUtility.HttpHassTool.GetRequest(url);
                ret = JsonConvert.DeserializeObject<Model.C4H.Challenge.Root>(retJson);
                if (ret != null)
                {
                    int a = ret.code;
                }
            }
            catch (Exception ex)
            {

            }
            return ret;
        }


        /// <summary>
        /// Returns the login response only when a real login takes place. On a cache hit it returns
        /// null and sets only session_id, so callers must test session_id, not the return value.
        /// session_id stays "" when login fails.
        /// </summary>
        public Model.C4H.Challenge.RootLoginRet Login(bool fource, ref string session_id)
        {
            Model.C4H.Challenge.RootLoginRet ret = null;
            session_id = "";
            try
            {
                string k = "";
                // The key depends only on the device host, so every C4HHttp instance share one
                // cached session for the same device.
                string keyStr = String.Format("C4HRootLoginRet-{0}", this._macIp);

                Object sessionCache = LTP.Common.DataCache.GetCache(keyStr);
                // A true fource skips a cached id and logs in again; KeepAlive does this after
                // code 512.
                if (sessionCache != null && fource == false)
                {
                    session_id = sessionCache.ToString();
                }
                else
                {
                    //先获取challenge
                    Model.C4H.Challenge.Root C4HChallRet = C4HChall("", ref k);
                    if (C4HChallRet.code == 0)
                    {
                        Model.C4H.Challenge.RootLogin root = new Model.C4H.Challenge.RootLogin();

                        // The proof is the password, salt and challenge joined in that order, then
                        // hashed with DBUtility.Util.SHA256Encrypt; changing the order changes the
                        // hash.
                        root.password = string.Format("{0}{1}{2}", this._macLoginPsd, C4HChallRet.data.salt, C4HChallRet.data.challenge);
                        root.password = DBUtility.Util.SHA256Encrypt(root.password);
                        root.username = this._macLoginName;
                        // The session id issued with the challenge is sent back in the login body.
                        root.session_id = C4HChallRet.data.session_id;

                        string jsonValue = JsonConvert.SerializeObject(root);

                        string url = string.Format("http://{0}/auth/login", this._macIp);
                        k = DBUtility.HttpHassTool.PostRequest(url, jsonValue, "POST", true);

                        ret = JsonConvert.DeserializeObject<Model.C4H.Challenge.RootLoginRet>(k);
                        if (ret != null && ret.code == 0)
                        {
                            session_id = ret.data.session_id;
                            // The expiry is absolute, 60 minutes ahead, with no sliding
                            // (TimeSpan.Zero). After that, the next Login(false) misses the cache
                            // and runs the full exchange again.
                            LTP.Common.DataCache.SetCache(keyStr, session_id, DateTime.Now.AddMinutes(60), TimeSpan.Zero);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under the device SDK module type, naming the device by
                // mac.machine_sn when mac is set.
                LogManage.WriteLog(Model.AccessLog.AllLogType.eDeviceSdkModule.ToString(), String.Format("设备-{0} 查询人脸库异常：{1}", mac != null ? mac.machine_sn : this._macIp, ex.Message));
            }
            return ret;
        }

        public void IniKeepAlive()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread every 15 seconds.
            System.Timers.Timer timer = new System.Timers.Timer(15 * 1000); // 设置定时器间隔为15000毫秒（15秒）
            timer.Elapsed += KeepAliveEvent; // 绑定定时器事件处理方法
            timer.Enabled = true; // 启用定时器
            // The direct call sends the first keep-alive at once instead of after the first
            // 15-second interval.
            KeepAliveEvent(null, null);
        }

        private void KeepAliveEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            string k = "";
            KeepAlive(ref k);
        }

         

        /// <summary>
        /// Gets a session, cached or new, and PUTs an empty body to the keep-alive endpoint with
        /// it. Success and failure are logged through LogManage.WriteLog11. retJson ends up as the
        /// response followed by the session id.
        /// </summary>
        public void KeepAlive(ref string retJson)
        {

            try
            {
                string session_id = "";
                Login(false, ref session_id);
                if (!string.IsNullOrEmpty(session_id))
                {
                    string url = string.Format("http://{0}/login_manager/keep_alive", this._macIp);
                    string jsonValue = "";
                    retJson = DBUtility.HttpHassTool.PostRequest(url, jsonValue, "PUT", session_id, true);
                    Model.C4H.Challenge.RootBase ret = JsonConvert.DeserializeObject<Model.C4H.Challenge.RootBase>(retJson);
                    // The session id is appended only after parsing, so it does not affect the
                    // parsed result.
                    retJson = retJson + "   " + session_id;
                    if (ret != null && ret.code == 0)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.eDeviceSdkModule.ToString(), String.Format("设备-{0} 心跳保活成功", this._macIp));
                    }
                    else if (ret.code == 512)
                    {
                        //会话过期
                        Login(true, ref session_id);
                    }
                    else
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.eDeviceSdkModule.ToString(), String.Format("设备-{0} 心跳保活失败，retJson: {1}", this._macIp, retJson));
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Sends the caller's jsonValue unchanged as the body of the face-group POST; retJson
        /// receives the device response.
        /// </summary>
        public void AddFaceGroup(string jsonValue, ref string retJson)
        {
            List<Model.groupInfo_all.FaceGroupListItem> ret = new List<Model.groupInfo_all.FaceGroupListItem>();
            try
            {
                string session_id = "";
                Model.C4H.Challenge.RootLoginRet RootLoginRet = Login(false, ref session_id);
                if (!string.IsNullOrEmpty(session_id))
                {
                    string url = string.Format("http://{0}/face_manager/group", this._macIp);
                    retJson = DBUtility.HttpHassTool.PostRequest(url, jsonValue, "POST", session_id, true);

                    Model.groupInfo_all.Root ret2 = JsonConvert.DeserializeObject<Model.groupInfo_all.Root>(retJson);

                    if (ret2 != null && ret2.code == 0 && ret2.data != null)
                    {
                        if (ret2.data.faceGroupList != null)
                        {
                            List<Model.groupInfo_all.FaceGroupListItem> TempFaceGroupList = ret2.data.faceGroupList;
                        }
                    }
                }
                // RootLoginRet is non-null only after a fresh login attempt. So retJson gets
                // either the serialized login response or the cached session id appended, never
                // both. The same tail ends AddPerson, GetC4HAlarmType, C4HAlarm and Alarm_history.
                if (RootLoginRet != null)
                {
                    retJson = retJson + Newtonsoft.Json.JsonConvert.SerializeObject(RootLoginRet);
                }
                else
                {
                    retJson = retJson + session_id;
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Builds the person record in code (face-data description, group membership and person
        /// info), serializes it, and sends it together with the image file at path through an
        /// HttpHassTool.PostRequest overload that takes a file path.
        /// </summary>
        public void AddPerson(string jsonValue, ref string retJson)
        {
            try
            {
                string session_id = "";
                Model.C4H.Challenge.RootLoginRet RootLoginRet = Login(false, ref session_id);
                if (!string.IsNullOrEmpty(session_id))
                {
                    string url = string.Format("http://{0}/face_manager/person", this._macIp);

                    Model.C4H.Person.Root insert = new Model.C4H.Person.Root();
                    insert.face_data = new Model.C4H.Person.Face_data();
                    insert.face_data.data_type = 0;
                    insert.face_data.save_image = true;
                    insert.face_data.data = new List<Model.C4H.Person.DataItem>();
                    insert.face_data.data.Add(new Model.C4H.Person.DataItem() { data_size = 586160, image_type = "jpg", img_name = "sample2.jpg" });

                    insert.groups = new List<Model.C4H.Person.GroupsItem>();
                    // The same group id is listed both in groups and in person_info.face_groups.
                    insert.groups.Add(new Model.C4H.Person.GroupsItem() { group_id = "1234567890" });
                    insert.person_id = "000106";
                    insert.person_info = new Model.C4H.Person.Person_info();
                    insert.person_info.card_id = "";
                    insert.person_info.code = "000106";
                    insert.person_info.name = "示例人员";
                    insert.person_info.type = "staff";
                    insert.person_info.face_groups = new List<string>();
                    insert.person_info.face_groups.Add("1234567890");
                    insert.person_info.visit_time = "";
                    insert.person_info.visit_time_expire_delete = 1;
                    string jsonValue_str = Newtonsoft.Json.JsonConvert.SerializeObject(insert);

                    string path = @"E:\项目资料\需求文档\常用照片\sample2.jpg";
                    retJson = DBUtility.HttpHassTool.PostRequest(url, "106", jsonValue_str, path, null, session_id);
                    Model.groupInfo_all.Root ret2 = JsonConvert.DeserializeObject<Model.groupInfo_all.Root>(retJson);

                    if (ret2 != null && ret2.code == 0 && ret2.data != null)
                    {
                        if (ret2.data.faceGroupList != null)
                        {
                            List<Model.groupInfo_all.FaceGroupListItem> TempFaceGroupList = ret2.data.faceGroupList;
                        }
                    }
                }
                if (RootLoginRet != null)
                {
                    retJson = retJson + Newtonsoft.Json.JsonConvert.SerializeObject(RootLoginRet);
                }
                else
                {
                    retJson = retJson + session_id;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// GETs the device's alarm capability list with the session id and parses it into
        /// Root&lt;Data_Alarm_type&gt;.
        /// </summary>
        public void GetC4HAlarmType(string jsonValue, ref string retJson)
        {
            try
            {
                string session_id = "";
                Model.C4H.Challenge.RootLoginRet RootLoginRet = Login(false, ref session_id);
                if (!string.IsNullOrEmpty(session_id))
                {
                    string url = string.Format("http://{0}/device_alarm/alarm_cap", this._macIp);
                    retJson = DBUtility.HttpHassTool.GetRequest(url, session_id);

                    Model.C4H.device_alarm.Root<Model.C4H.device_alarm.Data_Alarm_type> ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.C4H.device_alarm.Root<Model.C4H.device_alarm.Data_Alarm_type>>(retJson);
                    if (ret != null && ret.code == 0)
                    {
                        var tem = ret.data;
                    }
                }
                if (RootLoginRet != null)
                {
                    retJson = retJson + Newtonsoft.Json.JsonConvert.SerializeObject(RootLoginRet);
                }
                else
                {
                    retJson = retJson + session_id;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Subscribes to the device alarm stream with an empty POST body. On code 0 with data, it
        /// starts a SocketClient that connects to the stream using the returned stream_id and
        /// handle.
        /// </summary>
        public void C4HAlarm(string jsonValue, ref string retJson)
        {
            try
            {
                string session_id = "";
                Model.C4H.Challenge.RootLoginRet RootLoginRet = Login(false, ref session_id);
                if (!string.IsNullOrEmpty(session_id))
                {
                    string url = string.Format("http://{0}/device_alarm/subscribe_stream", this._macIp);
                    string jsonValue_ = "";
                    retJson = DBUtility.HttpHassTool.PostRequest(url, jsonValue_, "POST", session_id, true);
                    Model.C4H.device_alarm.Root<Model.C4H.device_alarm.Data_device_alarm> ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.C4H.device_alarm.Root<Model.C4H.device_alarm.Data_device_alarm>>(retJson);
                    if (ret != null && ret.code == 0)
                    {
                        if (ret.data != null)
                        {
                            // Port 80 is fixed here. The same session id is used in the WebSocket
                            // URL and later in Putalarm_type.
                            SocketClient socketClient = new SocketClient(_macIp, 80, ret.data.stream_id, session_id, ret.data.handle);
                            ThreadStart childref = new ThreadStart(socketClient.IniClient);
                            // A new Thread is a foreground thread by default, and IniClient's loop
                            // does not return, so this thread runs for the life of the process.
                            Thread tt = new Thread(childref);
                            tt.Start();
                        }
                    }
                }
                if (RootLoginRet != null)
                {
                    retJson = retJson + Newtonsoft.Json.JsonConvert.SerializeObject(RootLoginRet);
                }
                else
                {
                    retJson = retJson + session_id;
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Returns a new array with every byte equal to cut removed; the input is not changed. It
        /// walks backwards so RemoveAt does not shift the indexes still to be checked. Example:
        /// {0x41,0,0x42,0} with cut 0 gives {0x41,0x42}; an empty input gives an empty array.
        /// </summary>
        public byte[] ByteCut(byte[] b, byte cut)
        {

            List<byte> temp = new List<byte>();
            temp.AddRange(b);
            for (int i = temp.Count - 1; i >= 0; i--)
            {
                if (temp[i] == cut)
                {
                    temp.RemoveAt(i);
                }
            }

            byte[] rr = new byte[temp.Count];

            for (int i = 0; i < temp.Count; i++)
            {
                rr[i] = temp[i];
            }
            return rr;
        }


        /// <summary>
        /// Tells the device which alarm types to push on a subscribed stream, identified by handle.
        /// SocketClient calls it once after its WebSocket is open.
        /// </summary>
        public void Putalarm_type(string session_id, int handle, string stream_id, ref string retJson)
        {

            try
            {

                string url = string.Format("http://{0}/device_alarm/subscribe_alarm_type", this._macIp);
                Model.C4H.device_alarm.Root_PutAlarm insert = new Model.C4H.device_alarm.Root_PutAlarm();
                // An empty list, which JsonConvert writes as [] rather than null.
                insert.alarm_type = new List<string>();

                insert.handle = handle;

                string jsonValue_ = Newtonsoft.Json.JsonConvert.SerializeObject(insert);
                // The stream id is joined to the session id as "session_id;stream_id=..." and
                // passed in the argument that the other calls use for the session id alone.
                retJson = DBUtility.HttpHassTool.PostRequest(url, jsonValue_, "PUT", session_id + ";stream_id=" + stream_id, true);
                Model.C4H.device_alarm.Root<Model.C4H.device_alarm.Data_device_alarm> retRoot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.C4H.device_alarm.Root<Model.C4H.device_alarm.Data_device_alarm>>(retJson);


                // The session, stream and handle details are appended only after the response has
                // been parsed.
                retJson = retJson + "  sessionID=" + session_id + ";stream_id=" + stream_id + "   " + handle.ToString() + "   ";

                if (retRoot != null && retRoot.code == 0)
                {
                    if (retRoot.data != null)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 查询设备抓拍记录
        /// </summary>
        /// <param name="jsonValue"></param>
        /// <param name="retJson"></param>
        public void Alarm_history(string jsonValue, ref string retJson)
        {
            //动态抓拍图像

            try
            {
                // Pages through the capture history between a fixed start timestamp and the
                // current time. Each request asks for 20 records. retJson holds only the last
                // page's response plus the login tail.
                string session_id = "";
                Model.C4H.Challenge.RootLoginRet RootLoginRet = Login(false, ref session_id);
                if (!string.IsNullOrEmpty(session_id))
                {
                    string url = string.Format("http://{0}/device_alarm/alarm_history", this._macIp);

                    Model.C4H.alarm_history.Root insert = new Model.C4H.alarm_history.Root();

                    long startTimeVal = DBUtility.DateTimeUtil.DateTimeToLongTimeStamp(new DateTime(2023, 11, 4));
                    // The end time is taken once before the loop, so every page queries the same
                    // time window.
                    long endTimeVal = DBUtility.DateTimeUtil.DateTimeToLongTimeStamp(DateTime.Now);

                    int offset = 0;
                    int total_count = 0;
                    int returnCount = 0;
                    do
                    {
                        insert = new Model.C4H.alarm_history.Root();
                        insert.size = 20;
                        // offset counts requests (0, 1, 2, ...), not records.
                        insert.offset = offset;
                        insert.query_condition = new Model.C4H.alarm_history.Query_condition();
                        insert.query_condition.start_time = startTimeVal.ToString();
                        insert.query_condition.end_time = endTimeVal.ToString();
                        string jsonValue_ = Newtonsoft.Json.JsonConvert.SerializeObject(insert);
                        retJson = DBUtility.HttpHassTool.PostRequest(url, jsonValue_, "POST", session_id, true);
                        Model.C4H.alarm_history_ret.RootBase retStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.C4H.alarm_history_ret.RootBase>(retJson);
                        // Any non-zero status code ends the paging.
                        if (retStatus.code != 0)
                        {
                            break;
                        }
                        else
                        {

                            Model.C4H.alarm_history_ret.Root ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.C4H.alarm_history_ret.Root>(retJson);
                            if (ret != null && ret.code == 0)
                            {
                                if (ret.data != null)
                                {
                                    string image_uri = " http://192.168.8.222/device_storage/get_image?image_uri=%2Frecord_CHN0%2F2023Y11M04D17H%2Fstranger_try_to_pass_26M21S750_2405229446_0_1.jpg";
                                    // Downloads an image from the device, sending the session id
                                    // as the cookie.
                                    UrlToImageBase64(image_uri, session_id);
                                }
                            }
                            offset++;
                            returnCount = returnCount + ret.data.return_count;
                            // The loop runs while the summed return_count is below total_count.
                            // Example: total 45 with pages of 20, 20 and 5 gives a running count
                            // of 20, 40 and 45, so it stops after offsets 0, 1 and 2.
                            total_count = ret.data.total_count;
                        }

                    } while (returnCount < total_count);
                }
                if (RootLoginRet != null)
                {
                    retJson = retJson + Newtonsoft.Json.JsonConvert.SerializeObject(RootLoginRet);
                }
                else
                {
                    retJson = retJson + session_id;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Downloads an image using the cookie "sessionID=&lt;cookieStr&gt;", decodes it with GDI+,
        /// re-encodes it as JPEG and returns it as base64. It returns "" if the download, decoding
        /// or encoding throws.
        /// </summary>
        public static string UrlToImageBase64(string url, string cookieStr)
        {
            string strRet = "";
            Bitmap bmp = null;
            Image image = null;
            try
            {
                WebClient wc = new WebClient();
                wc.Headers.Add("Cookie", "sessionID=" + cookieStr);
                byte[] imagebytes = wc.DownloadData(url);
                using (MemoryStream ms = new MemoryStream(imagebytes))
                {
                    image = Image.FromStream(ms);
                    // Copying into a new Bitmap separates the pixels from the memory stream that
                    // Image.FromStream reads from, before the JPEG is saved.
                    bmp = new Bitmap(image);
                    MemoryStream stream = new MemoryStream();
                    bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    byte[] bt = new byte[stream.Length];
                    // Rewinds and reads the whole JPEG into bt; Read on a MemoryStream fills the
                    // requested count in one call.
                    stream.Position = 0;
                    stream.Read(bt, 0, (int)stream.Length);
                    stream.Close();
                    strRet = Convert.ToBase64String(bt);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Both GDI+ objects are released here whether or not an exception was thrown.
                if (bmp != null)
                {
                    bmp.Dispose();
                }
                if (image != null)
                {
                    image.Dispose();
                }
            }
            return strRet;
        }
    }
}
