/*
 * Runs a TCP server that talks JSON with connected parking clients and syncs plate whitelists and
 * visitors from SQL Server to them. OpenServer starts an accept loop, and each accepted socket
 * gets a MySession and its own receive thread. That thread hands every received chunk to dispose,
 * which splits the chunk into JSON objects and branches on their "service" value. checkKey and
 * heartbeat are answered with the result of getCloudSite; a heartbeat, at most once every four
 * seconds, also starts TheOnStartDeal, which reads pending rows and sends whitelist_sync or
 * visitor_sync commands. The client's replies come back through dispose and update status columns
 * or command rows. The col_* fields are empty until TheOnStartDeal has named them, and dispose
 * builds its update SQL from those same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using Model;
using Model.parking;

namespace BLL
{
    public class CpTcpServer
    {


        /// <summary>
        /// Listening socket created by OpenServer and read only by the ListenConnecting loop.
        /// </summary>
        private Socket ServerSocket;
        /// <summary>
        /// Shared database prefix: TheOnStartDeal writes it through getCloudSite, and the row-based
        /// StartSendChepai overload reads it for its timestamp update. It is empty or ends in
        /// ".dbo.", so table names can be appended directly.
        /// </summary>
        private string dbNameStr;//服务器对接数据库
        /// <summary>
        /// Keyed by the remote endpoint string "ip:port", the same text MySession.GetIpPort
        /// returns. Entries are added by the accept thread and removed by each receive thread when
        /// its connection ends.
        /// </summary>
        public Dictionary<string, MySession> dic_ClientSocket = new Dictionary<string, MySession>();//用来存放用户与Socket的对应关系
        /// <summary>
        /// Same keys as dic_ClientSocket; each value is the receive thread serving that endpoint.
        /// </summary>
        private Dictionary<string, Thread> dic_ClientThread = new Dictionary<string, Thread>();//用来存放客户端线程与Socket的对应关系
        /// <summary>
        /// Endpoint of the most recently accepted connection. It is overwritten on every accept and
        /// passed to SendData, which sends through the session it is given.
        /// </summary>
        private string stripaddress = "";
        /// <summary>
        /// Table that CreateUPCol and CreateUPChepaiCol extend with status, id and time columns.
        /// </summary>
        private string tableName = "EmpInfo";
        /// <summary>
        /// Names of the status, time, id and error columns for the first plate column. CreateUPCol
        /// or CreateUPChepaiCol fills them on each TheOnStartDeal pass, and they stay empty before
        /// the first pass.
        /// </summary>
        private string col_updatetime = "";
        private string col_status = "";
        private string col_id = "";
        /// <summary>
        /// EmpInfo column holding the first plate number, and also the suffix of the derived column
        /// names; for example, CreateUPCol turns it into UP_Status_chepai_1.
        /// </summary>
        private string callSoft = "chepai_1";
        private string col_error = "";
        /// <summary>
        /// Second set of column names, used exactly like the first set but for the chepai_2 plate
        /// column.
        /// </summary>
        private string col_updatetime2 = "";
        private string col_status2 = "";
        private string col_id2 = "";
        private string callSoft2 = "chepai_2";
        private string col_error2 = "";
        /// <summary>
        /// Read once from appSettings. A missing key gives false, while a present key that is not
        /// "true" or "false" makes bool.Parse throw when the class is first used. When true,
        /// per-park column names are used and dispose also writes the fixed UP_Status_chepai_1/2
        /// columns.
        /// </summary>
        public static bool isCheChangs = System.Configuration.ConfigurationManager.AppSettings["isCheChangs"] != null && bool.Parse(System.Configuration.ConfigurationManager.AppSettings["isCheChangs"]);
        //开启服务端监听

        #region 从佳顺视频推送的数据中查询车辆使用
        private static bool callback = false;
        /// <summary>
        /// Counts unrecognised messages; a heartbeat that arrives while callback is set also lands
        /// in that branch. Starting from 0, three such messages raise it to 3, and the fourth
        /// resets it to 0 and clears callback.
        /// </summary>
        private static int temps = 0;
        /// <summary>
        /// Earliest time the next heartbeat is acted on. It is static, so the 4-second throttle
        /// applies across all connections and instances together.
        /// </summary>
        private static DateTime heartbeatTime = DateTime.Now;

        /// <summary>
        /// Condition of the accept loop; OpenServer sets it to true before the loop thread starts.
        /// </summary>
        private bool Flag_Listen = true;

        /// <summary> 
        /// 启动监听服务端，并监听到客户端连接，返回客户端的Socket 
        /// </summary> 
        /// <param name="port">端口号</param> 
        public bool OpenServer(int port)
        {
            // Any failure, a Bind on an occupied port included, is logged and reported as false.
            // On success the accept loop runs on a background thread and the call returns at once.
            try
            {
                Flag_Listen = true;
                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint point = new IPEndPoint(IPAddress.Any, port);
                try
                {
                    // Binds to every local IPv4 interface on the given port.
                    ServerSocket.Bind(point);
                }
                catch (Exception e)
                {
                    LogManage.WriteLog("JS车牌", "启动服务-OpenServer异常：" + e.Message + e.StackTrace);
                    return false;
                }
                // At most 100 pending connections wait in the backlog before Accept takes them.
                ServerSocket.Listen(100);
                // A background thread does not keep the process alive once the foreground threads
                // have ended.
                Thread thread = new Thread(ListenConnecting) { IsBackground = true };
                thread.Start();
                return true;

            }
            catch (Exception e)
            {
                LogManage.WriteLog("JS车牌", "启动服务-OpenServer异常 1：" + e.Message + e.StackTrace);
                return false;
            }

        }

        ///   <summary>   
        ///   端口是否占用  
        ///   </summary>   
        ///   <param   name="port">端口号</param>   
        public bool PortInUse(int port)
        {

            bool inUse = false;
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();

            foreach (IPEndPoint endPoint in ipEndPoints)
            {

                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }

            }

            return inUse;
        }

        /// <summary>
        /// Accept loop: Accept blocks until a client connects. The new socket is wrapped in a
        /// MySession, a dedicated background thread starts ReceiveData for it, and both are
        /// registered under the "ip:port" string. Exceptions are logged, and the loop continues
        /// after a 200 ms pause.
        /// </summary>
        private void ListenConnecting()
        {
            while (Flag_Listen)
            {
                try
                {
                    Socket connSocket = ServerSocket.Accept(); //等待效验（接受客户端的Socket）
                    string RemoteEndPoint = connSocket.RemoteEndPoint.ToString();
                    MySession mySession = new MySession
                    {
                        TcpSocket = connSocket
                    };
                    Thread thrRece = new Thread(ReceiveData);//创建线程，传参为Socket
                    thrRece.IsBackground = true;
                    // Thread.Start takes a single object, so the whole session is passed and
                    // ReceiveData casts it back.
                    thrRece.Start(mySession);
                    dic_ClientThread.Add(RemoteEndPoint, thrRece);
                    dic_ClientSocket.Add(RemoteEndPoint, mySession);
                    // Later sends name this endpoint, whichever client they actually go to.
                    stripaddress = RemoteEndPoint;
                }
                catch (Exception exc)
                {

                    LogManage.WriteLog("JS车牌", "监听客户端请求-ListenConnecting：" + exc.Message + exc.StackTrace);
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// 接收信息
        /// </summary>
        private void ReceiveData(object sokConnectionparn)
        {
            // Stays true until the peer closes or Receive fails, and either case also breaks out
            // of the loop directly.
            bool bConnect = true;

            MySession myS = sokConnectionparn as MySession;

            Socket sokClient = myS.TcpSocket;


            while (bConnect)
            {
                try
                {

                    // A fresh 2 MiB buffer on every pass; one Receive returns at most that many
                    // bytes. TCP keeps no message boundaries, so a chunk can hold part of a JSON
                    // object, one object, or several run together.
                    byte[] buf = new byte[1024 * 1024 * 2];
                    int length = -1;
                    try
                    {
                        // Blocks until data arrives, and returns 0 once the peer has shut down its
                        // side.
                        length = sokClient.Receive(buf);
                    }
                    catch (Exception ex)
                    {
                        // On a receive error the endpoint is removed from both dictionaries and
                        // the loop ends. The dic_ClientThread entry for this endpoint is this same
                        // thread.
                        bConnect = false;

                        LogManage.WriteLog("JS车牌", "接收数据-ReceiveData1：" + ex.Message + ex.StackTrace);

                        var RemoteEndPoint = sokClient.RemoteEndPoint.ToString();
                        dic_ClientSocket.Remove(RemoteEndPoint);
                        dic_ClientThread[RemoteEndPoint].Abort();
                        dic_ClientThread.Remove(RemoteEndPoint);
                        myS = null;
                        sokClient = null;

                        LogManage.WriteLog("JS车牌", "接收数据-ReceiveData2：" + ex.Message + ex.StackTrace);

                        break;

                    }

                    // A zero-length read means the peer closed the connection normally, so the
                    // session is unregistered and the thread ends.
                    if (length == 0)
                    {
                        bConnect = false;
                        string closedEndPoint = sokClient.RemoteEndPoint.ToString();
                        dic_ClientSocket.Remove(closedEndPoint);
                        dic_ClientThread.Remove(closedEndPoint);
                        break;
                    }

                    // Only the bytes actually received are copied, so dispose never sees the
                    // unused zero tail of the 2 MiB buffer.
                    byte[] receivedBuf = new byte[length];
                    Array.Copy(buf, receivedBuf, length);

                    // Monitor.Enter with a ref flag sets lockTaken only once the lock is held, so
                    // finally releases it only in that case. The lock object is this session's
                    // m_Buffer, which serialises work per session only.
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(myS.m_Buffer, ref lockTaken);
                        myS.AddQueue(receivedBuf);
                        // dispose parses this chunk alone, not the bytes accumulated in m_Buffer.
                        dispose(receivedBuf, myS);
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(myS.m_Buffer);
                    }



                }
                catch (Exception exc)
                {
                    // Errors from buffering or parsing are logged, and the loop keeps reading from
                    // the same socket.
                    LogManage.WriteLog("JS车牌", "接收数据-ReceiveData：" + exc.Message + exc.StackTrace);
                }
                // 100 ms pause after each handled chunk.
                Thread.Sleep(100);

            }
        }

        /// <summary> 
        /// 发送消息 
        /// </summary> 
        /// <param name="_endPoint">服务器的IP地址和端口号</param> 
        public bool SendData(string _endPoint, byte[] _buf, MySession myT)
        {

            // The bytes go out on the given session's socket. The method returns true whenever
            // Send does not throw, and a socket exception reaches the caller.
            myT.Send(_buf);

            return true;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal; for example, a'b
        /// becomes a''b. A null stays null, and string.Format renders it as an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 客户端连接状态包
        /// </summary>
        private void dispose(byte[] bufData, MySession mySession)//拆包
        {

            // Receives the checkKey-style JSON reply that getCloudSite builds.
            string str = "";
            // This packet's own database prefix: the field is shared with the other clients and the heartbeat workers.
            string dbNameStr = "";
            // The whole chunk is decoded as UTF-8 text before any splitting.
            string result = System.Text.Encoding.UTF8.GetString(bufData);
            // "test" is the exact probe that StartClientListening sends. Here it is only logged;
            // it then fails JObject.Parse, and that error is swallowed below.
            if (result == "test")
            {
                if (DBUtility.Util.WriteDebugLog)
                    LogManage.WriteLog11("JS车牌", "tcp服务运行正常");
            }
            else
            {
                if (DBUtility.Util.WriteDebugLog)
                    LogManage.WriteLog11("JS车牌", "客户端数据：" + result);
            }

            // Objects sent back to back are separated before splitting. For example,
            // {"service":"heartbeat"}{"service":"checkKey"} becomes two items, and any '|' inside
            // a value also splits there.
            if (result.IndexOf("}{") != -1)
            {
                result = result.Replace("}{", "}|{");
            }

            string[] json_arry = result.Split('|');

            foreach (string item in json_arry)
            {
                try
                {
                    // break, not continue: an empty piece, such as one after a trailing '|', ends
                    // processing of the rest of this chunk.
                    if (item == "")
                    {
                        break;
                    }


                    // A piece that is not complete JSON, or that has no "service" member, throws
                    // here. The empty catch below drops that piece without logging.
                    JObject jo = JObject.Parse(item);

                    // Quote characters are stripped from the token text before it is compared with
                    // the service names.
                    if (jo["service"].ToString().Replace("\"", "") == "checkKey")
                    {
                        var heart = Newtonsoft.Json.JsonConvert.DeserializeObject<checkKey>(jo.ToString());
                        // The park is authenticated from the message's own parkid, and the JSON
                        // reply from getCloudSite goes straight back on this session.
                        getCloudSite(heart.parkid, ref dbNameStr, ref str);//每次都重新获取参数及账套
                        byte[] buf2 = System.Text.Encoding.UTF8.GetBytes(str);
                        SendData(stripaddress.ToString(), buf2, mySession);
                    }
                    else if (jo["service"].ToString().Replace("\"", "") == "whitelist_sync")//白名单同步命令回复
                    {
                        // Reply to a whitelist_sync command this server sent earlier.
                        callback = false;
                        var hartbeatBody = Newtonsoft.Json.JsonConvert.DeserializeObject<whitelist_sync>(jo.ToString());
                        #region 更新状态
                        // These replies carry no park id, so the park is looked up from the cache
                        // entry that StartSendChepai stores under this session's "ip:port" for
                        // three hours. Without that entry getCloudSite gets null, throws on Split,
                        // and the reply is dropped by the catch.
                        string jiashunRetIp = (string)LTP.Common.DataCache.GetCache(mySession.GetIpPort());
                        getCloudSite(jiashunRetIp, ref dbNameStr, ref str);//每次都重新获取参数及账套
                        // In command-table mode the command row is found by uuid. Result 0, or
                        // result 2 with the duplicate-plate message, counts as success (1);
                        // anything else is stored as -100 with the client's message.
                        if (DBUtility.Util.ChepaiUpType == 2)
                        {
                            if (DBUtility.Util.WriteDebugLog)
                                LogManage.WriteLog11("JS车牌", "客户端whitelist_sync回复：" + result);
                            DAL.PkModel.GetCmd jiashunVCNCBLL = new DAL.PkModel.GetCmd(dbNameStr);
                            if (!string.IsNullOrWhiteSpace(hartbeatBody.uuid))
                            {
                                var uuid = hartbeatBody.uuid;
                                if (hartbeatBody.result_code == 0 || (hartbeatBody.result_code == 2 && hartbeatBody.message == "注册固定车失败,车牌号重复"))
                                {
                                    jiashunVCNCBLL.Updata(1, uuid, "成功");
                                }
                                else
                                {
                                    jiashunVCNCBLL.Updata(-100, uuid, hartbeatBody.message);
                                }
                            }
                        }
                        else
                        {
                            // Column mode: check whether any employee has this plate in the first
                            // plate column. If the col_* names are still empty because no sync
                            // pass has run yet, the SQL is malformed, and the exception ends this
                            // piece.
                            string strSql = string.Format(@"select e.EmpId, c.ParkTypeNames,{3} from {0}EmpInfo e
                                inner join {0}tb_iocar_emp c on c.EmpID = e.EmpId where {2} = '{1}'", dbNameStr, SqlText(hartbeatBody.car_number), callSoft, col_id);
                            DataTable iocarEmpDt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                            if (iocarEmpDt.Rows.Count > 0)
                            {
                                // Status mapping applied to the first plate column: 1 on
                                // add/modify/delete success, -1 on duplicate plate, 0 when card_id
                                // is unknown, -2 for any other reply.
                                if ((hartbeatBody.result_code == 0 && hartbeatBody.message == "删除固定车成功") || (hartbeatBody.result_code == 0 && hartbeatBody.message == "注册固定车成功") || (hartbeatBody.result_code == 0 && hartbeatBody.message == "修改固定车成功"))//成功
                                {
                                    // Placeholders: {0} prefix, {1} card_id, {2} status column,
                                    // {3} time column, {4} plate, {5} plate column, {6} id column.
                                    // For example, it sets col_id='card', col_status=1 and the
                                    // time to getdate() where chepai_1 equals the plate.
                                    strSql = string.Format("update {0}EmpInfo set {6} = '{1}'," + (isCheChangs ? "UP_Status_chepai_1 = 1 ," : "") + "{2}=1, {3} = getdate() where  {5} = '{4}'", dbNameStr, SqlText(hartbeatBody.card_id), col_status, col_updatetime, SqlText(hartbeatBody.car_number), callSoft, col_id);
                                }
                                else if ((hartbeatBody.result_code == 0 && hartbeatBody.message == "注册固定车失败,车牌号重复") || (hartbeatBody.result_code == 2 && hartbeatBody.message == "注册固定车失败,车牌号重复"))//失败
                                {
                                    // Duplicate plate: the card_id is stored and status becomes
                                    // -1, but the time column is left alone.
                                    strSql = string.Format("update {0}EmpInfo set {6} = '{1}'," + (isCheChangs ? "UP_Status_chepai_1 =-1," : "") + "{2}=-1 where  {5} = '{4}'", dbNameStr, SqlText(hartbeatBody.card_id), col_status, col_updatetime, SqlText(hartbeatBody.car_number), callSoft, col_id);
                                }
                                else if ((hartbeatBody.result_code == 1 && hartbeatBody.message == "删除固定车失败,card_id 不存在") || (hartbeatBody.result_code == 1 && hartbeatBody.message == "修改固定车失败,card_id 不存在"))//card_id 不存在
                                {
                                    // card_id not found: only the status becomes 0; the stored id
                                    // and time stay as they were.
                                    strSql = string.Format("update {0}EmpInfo set " + (isCheChangs ? "UP_Status_chepai_1 =  0 ," : "") + "{1}=0 where  {4} = '{3}'", dbNameStr, col_status, col_updatetime, SqlText(hartbeatBody.car_number), callSoft);
                                }
                                else
                                {
                                    // Any other result_code/message pair is recorded as -2.
                                    strSql = string.Format("update {0}EmpInfo set " + (isCheChangs ? "UP_Status_chepai_1 = -2 ," : "") + "{1}=-2 where {4} = '{3}'", dbNameStr, col_status, col_updatetime, SqlText(hartbeatBody.car_number), callSoft);
                                }
                                // The update matches on the plate value, so every EmpInfo row with
                                // that plate in chepai_1 changes.
                                DBUtility.DbHelperSQL.ExecuteSql(strSql);

                            }



                            // The second plate column is checked independently, so a plate stored
                            // in both columns updates both sets of status columns.
                            strSql = string.Format(@"select e.EmpId, c.ParkTypeNames,{3} from {0}EmpInfo e
                                inner join {0}tb_iocar_emp c on c.EmpID = e.EmpId where {2} = '{1}'", dbNameStr, SqlText(hartbeatBody.car_number), callSoft2, col_id2);
                            iocarEmpDt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                            if (iocarEmpDt.Rows.Count > 0)
                            {
                                if ((hartbeatBody.result_code == 0 && hartbeatBody.message == "删除固定车成功") || (hartbeatBody.result_code == 0 && hartbeatBody.message == "注册固定车成功") || (hartbeatBody.result_code == 0 && hartbeatBody.message == "修改固定车成功"))//成功
                                {
                                    strSql = string.Format("update {0}EmpInfo set {6} = '{1}'," + (isCheChangs ? "UP_Status_chepai_2 = 1," : "") + "{2}=1, {3} = getdate() where  {5} = '{4}'", dbNameStr, SqlText(hartbeatBody.card_id), col_status2, col_updatetime2, SqlText(hartbeatBody.car_number), callSoft2, col_id2);
                                }
                                else if ((hartbeatBody.result_code == 0 && hartbeatBody.message == "注册固定车失败,车牌号重复") || (hartbeatBody.result_code == 2 && hartbeatBody.message == "注册固定车失败,车牌号重复"))//失败
                                {
                                    strSql = string.Format("update {0}EmpInfo set {6} = '{1}'," + (isCheChangs ? "UP_Status_chepai_2 = -1," : "") + "{2}=-1 where  {5} = '{4}'", dbNameStr, SqlText(hartbeatBody.card_id), col_status2, col_updatetime2, SqlText(hartbeatBody.car_number), callSoft2, col_id2);
                                }
                                else if ((hartbeatBody.result_code == 1 && hartbeatBody.message == "删除固定车失败,card_id 不存在") || (hartbeatBody.result_code == 1 && hartbeatBody.message == "修改固定车失败,card_id 不存在"))//card_id 不存在
                                {
                                    strSql = string.Format("update {0}EmpInfo set " + (isCheChangs ? "UP_Status_chepai_2 = 0," : "") + "{1}=0 where  {4} = '{3}'", dbNameStr, col_status2, col_updatetime2, SqlText(hartbeatBody.car_number), callSoft2);
                                }
                                else
                                {
                                    strSql = string.Format("update {0}EmpInfo set " + (isCheChangs ? "UP_Status_chepai_2 =-2, " : "") + "{1}=-2 where {4} = '{3}'", dbNameStr, col_status2, col_updatetime2, SqlText(hartbeatBody.car_number), callSoft2);
                                }
                                DBUtility.DbHelperSQL.ExecuteSql(strSql);

                            }

                        }
                        #endregion
                    }
                    else if (jo["service"].ToString().Replace("\"", "") == "visitor_sync")//访客同步命令回复
                    {
                        if (DBUtility.Util.WriteDebugLog)
                            LogManage.WriteLog11("JS车牌", "客户端visitor_sync回复：" + result);
                        // Visitor replies carry their own parkid, so no cache lookup is needed;
                        // success uses the same rule as command-table whitelist replies.
                        callback = false;
                        var hartbeatBody = Newtonsoft.Json.JsonConvert.DeserializeObject<visitor_sync>(jo.ToString());
                        #region 更新状态
                        string parkid = hartbeatBody.parkid;
                        getCloudSite(parkid, ref dbNameStr, ref str);//每次都重新获取参数及账套
                        DAL.PkModel.GetCmd jiashunVCNCBLL = new DAL.PkModel.GetCmd(dbNameStr);
                        // A reply without a uuid cannot be tied to a command row and changes
                        // nothing.
                        if (!string.IsNullOrWhiteSpace(hartbeatBody.uuid))
                        {
                            var uuid = hartbeatBody.uuid;
                            if (hartbeatBody.result_code == 0 || (hartbeatBody.result_code == 2 && hartbeatBody.message == "注册固定车失败,车牌号重复"))
                            {
                                jiashunVCNCBLL.Updata(1, uuid, "成功");
                            }
                            else
                            {
                                jiashunVCNCBLL.Updata(-100, uuid, hartbeatBody.message);
                            }
                        }
                        #endregion
                    }
                    else if (jo["service"].ToString().Replace("\"", "") == "heartbeat" && !callback)//接受客户端发过来的心跳数据
                    {
                        // The first heartbeat after heartbeatTime is handled, and later ones
                        // within four seconds fall through silently. Because the time is static,
                        // two clients beating together share one slot.
                        if (heartbeatTime < DateTime.Now)
                        {
                            var hartbeatBody = Newtonsoft.Json.JsonConvert.DeserializeObject<heartbeat>(jo.ToString());
                            getCloudSite(hartbeatBody.parkid, ref dbNameStr, ref str);//每次都重新获取参数及账套
                            byte[] buf = System.Text.Encoding.UTF8.GetBytes(str);
                            // The reply is built fresh by getCloudSite on each handled heartbeat.
                            SendData(stripaddress.ToString(), buf, mySession);//回复佳顺心跳发送数据，解决定期主动断线的问题
                            heartbeatTime = DateTime.Now.AddSeconds(4);
                            // The sync pass runs on a new foreground thread, so this receive
                            // thread goes back to reading at once; TheOnStartDeal guards against
                            // passes that overlap.
                            Thread thr = new Thread(TheOnStartDeal);
                            // Thread.Start accepts one object, so the session and the heartbeat
                            // travel together in this wrapper.
                            var par = new TClientRequest(mySession, hartbeatBody);
                            thr.Start(par);//开始连接到客户端的时候执行
                        }
                    }
                    else
                    {
                        // Unrecognised messages only advance this counter; every fourth one clears
                        // callback.
                        if (temps > 2)
                        {
                            temps = 0;
                            callback = false;
                        }
                        else
                        {
                            temps++;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

        }
        #endregion



        /// <summary>
        /// One sync pass per handled heartbeat. It authenticates the park, prepares column names,
        /// selects pending rows, and sends whitelist commands through the session that sent the
        /// heartbeat.
        /// </summary>
        private void TheOnStartDeal(object objck)//1，增加人员，修改人员，删除人员，2，增加人员权限，修人员权限，3，增加车辆，修改车辆，删除车辆。
        {
            // A pass that finds Processing set is logged and dropped rather than queued; the lock
            // serialises passes that got past the check.
            if (!CpTcpServerLock.Processing)
            {
                lock (CpTcpServerLock.objLock)
                {
                    CpTcpServerLock.Processing = true;
                    try
                    {
                        string str = "";
                        TClientRequest tq = (TClientRequest)objck;
                        heartbeat ck = tq.hartbeat;
                        // Writes the shared dbNameStr field, which the row-based StartSendChepai
                        // overload reads later in the pass.
                        getCloudSite(ck.parkid, ref dbNameStr, ref str);//每次都重新获取参数及账套
                        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<retCode>(str.ToString());
                        // result_code 0 comes only from a park code found among the ParkType
                        // categories.
                        if (data.result_code == 0)//认证车场成功
                        {
                            if (DBUtility.Util.ChepaiUpType == 2)
                            {
                                StartSendChepai(ck, dbNameStr, tq.myT);
                            }
                            else
                            {
                                if (isCheChangs)
                                {
                                    string NowMonth = "", NextMonth = "", NextNextMonth = "";
                                    // These CreateUPCol calls ensure the fixed UP_*_chepai_1 and
                                    // UP_*_chepai_2 columns exist, which dispose writes when
                                    // isCheChangs is set. Their name results go to locals, so the
                                    // fields keep the per-park names set next.
                                    CreateUPCol(tableName, dbNameStr, ref NowMonth, ref NextMonth, ref NextNextMonth, callSoft);
                                    CreateUPCol(tableName, dbNameStr, ref NowMonth, ref NextMonth, ref NextNextMonth, callSoft2);
                                    // Dashes become underscores in the column names. For example,
                                    // park "P001-A" with "chepai_1" gives
                                    // UP_Status_P001_A_chepai_1.
                                    CreateUPChepaiCol(dbNameStr, tableName, ck.parkid.Replace("-", "_"), ref col_updatetime, ref col_status, ref col_error, ref col_id, callSoft);
                                    CreateUPChepaiCol(dbNameStr, tableName, ck.parkid.Replace("-", "_"), ref col_updatetime2, ref col_status2, ref col_error2, ref col_id2, callSoft2);
                                }
                                else
                                {
                                    CreateUPCol(tableName, dbNameStr, ref col_updatetime, ref col_status, ref col_id, callSoft);
                                    CreateUPCol(tableName, dbNameStr, ref col_updatetime2, ref col_status2, ref col_id2, callSoft2);
                                }

                                // Placeholders: {0} prefix, {1} status, {2} time, {3} id, {4}
                                // plate column, {5} today. A row qualifies if its car record
                                // changed after the last push or its status is not 1, and the last
                                // push is over three minutes old or its status is 0. It must also
                                // have a plate, and the employee must be active (Status 1, FK 0)
                                // or an approved visitor whose M6..M8 range contains today. Oldest
                                // pushes come first, up to 10000 rows.
                                string cmdText = @"select top 10000 e.EmpId,e.Name,e.FK,e.M19,e.{4},e.{3},e.ShoujiHaoma,c.ParkTypeIDS,c.EndDate,e.status,
                                    c.UpdateTime,e.{1}, e.{2} from {0}tb_iocar_emp c
                                    inner join {0}EmpInfo e on  e.EmpId = c.EmpID
                                    where (CONVERT(varchar(19),c.UpdateTime,120) > CONVERT(varchar(19),{2},120) or {1} != 1 ) 
                                    and (datediff(MINUTE,{2},GETDATE())>3 or {1} = 0)
                                    and {4} is not null and {4} !=''
                                    AND ((e.Status=1 AND e.FK=0) OR (e.FK=1 AND e.M15='同意'  AND e.M6<='{5}'  AND '{5}'<=e.M8)) 
                                    order by {2} asc
                                    ";
                                // Example: a row with status 1, pushed ten minutes ago and with
                                // its car record updated since, qualifies; a row with status 1 and
                                // no later update does not.
                                string Sql = string.Format(cmdText, dbNameStr, col_status, col_updatetime, col_id, callSoft, DateTime.Today.ToString("yyyy-MM-dd"));
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("添加人员到佳顺车辆系统SQL1", Sql);
                                DataTable iocarEmpDt = DBUtility.DbHelperSQL.Query(Sql).Tables[0];
                                StartSendChepai(ck, iocarEmpDt, col_status, col_id, col_updatetime, callSoft, tq.myT);

                                // Same selection for the second plate column, with the join
                                // additionally requiring e.Status = 1.
                                Sql = string.Format(@"select top 10000 e.EmpId,e.Name,e.FK,e.M19,e.{4},e.{3},e.ShoujiHaoma,c.ParkTypeIDS,c.EndDate,e.status,
                                    c.UpdateTime,e.{1}, e.{2} from {0}tb_iocar_emp c
                                    inner join {0}EmpInfo e on  e.EmpId = c.EmpID  and e.Status = 1
                                    where (CONVERT(varchar(19),c.UpdateTime,120) > CONVERT(varchar(19),{2},120) or {1} != 1 ) 
                                    and (datediff(MINUTE,{2},GETDATE())>3 or {1} = 0)
                                    and {4} is not null and {4} !='' 
                                    AND ((e.Status=1 AND e.FK=0) OR (e.FK=1 AND e.M15='同意'  AND e.M6<='{5}'  AND '{5}'<=e.M8)) 
                                    order by {2} asc
                                    ", dbNameStr, col_status2, col_updatetime2, col_id2, callSoft2, DateTime.Today.ToString("yyyy-MM-dd"));
                                iocarEmpDt = DBUtility.DbHelperSQL.Query(Sql).Tables[0];
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("添加人员到佳顺车辆系统SQL2", Sql);
                                StartSendChepai(ck, iocarEmpDt, col_status2, col_id2, col_updatetime2, callSoft2,tq.myT);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors abort the rest of the pass. Processing is still cleared below
                        // because the exception is caught inside the lock.
                        LogManage.WriteLog("添加人员到佳顺车辆系统：异常，" + ex.Message);
                    }
                    CpTcpServerLock.Processing = false;
                }
            }
            else
            {
                LogManage.WriteLog("添加人员到佳顺车辆系统任务正在运行请勿重复操作");
            }
        }

        /// <summary>
        ///  sql2008模式
        /// </summary>
        private void StartSendChepai(heartbeat ck, DataTable iocarDt, string col_status_temp, string col_id_temp, string col_updatetime_temp, string callSoft_temp, MySession myT)
        {
            StringBuilder strtemp = new StringBuilder();
            byte[] buf = null;
            string temptype = "";
            int emp_statustemp = 0;
            bool FK = false;
            DateTime EndDate = new DateTime();
            // For each row, an employee counts as eligible with status 1 and FK false, or status 0
            // and FK true while EndDate is still ahead. Eligible rows whose ParkTypeIDS contain
            // this park get delandadd (-1), update (1) or add (0), depending on the per-column
            // status. Eligible rows for other parks get delete only when status is 1, and
            // ineligible rows always get delete.
            for (int u = 0; u < iocarDt.Rows.Count; u++)
            {
                temptype = "";
                // Exact comma split, so "P1,P2" matches park P2 while "P1, P2" with a space does
                // not.
                string[] parkids = iocarDt.Rows[u]["ParkTypeIDS"].ToString().Split(',');
                emp_statustemp = int.Parse(iocarDt.Rows[u]["status"].ToString());
                try
                {
                    // FK and EndDate must parse; a failure goes to the catch, which logs it and
                    // moves on to the next row.
                    FK = bool.Parse(iocarDt.Rows[u]["FK"].ToString());
                    EndDate = DateTime.Parse(iocarDt.Rows[u]["EndDate"].ToString());
                    if ((emp_statustemp == 1 && FK == false) || (emp_statustemp == 0 && FK != false && DateTime.Now < EndDate))
                    {
                        if (Array.IndexOf(parkids, ck.parkid) != -1)
                        {
                            //判断添加车牌及修改车牌操作
                            if (iocarDt.Rows[u][col_status_temp].ToString() == "-1")//添加车牌-1，他人删除原有的车牌
                            {
                                temptype = "delandadd";
                            }
                            else if (iocarDt.Rows[u][col_status_temp].ToString() == "1")
                            {
                                temptype = "update";
                            }
                            else if (iocarDt.Rows[u][col_status_temp].ToString() == "0")
                            {
                                temptype = "add";
                            }
                        }
                        else
                        {
                            //判断删除车牌操作
                            if (iocarDt.Rows[u][col_status_temp].ToString() == "1")
                                temptype = "delete";
                        }
                    }
                    else
                    {
                        temptype = "delete";
                    }

                    // Delete messages carry only the park, card id and plate, with operate_type 3.
                    if (temptype == "delete")
                    {
                        strtemp = new StringBuilder("");
                        strtemp.Append("{")
                            .Append("\"service\": \"whitelist_sync\",")
                            .Append("\"parkid\":\"" + ck.parkid + "\",")
                            .Append("\"card_id\":\"" + iocarDt.Rows[u][col_id_temp].ToString() + "\",")
                            .Append("\"operate_type\": 3,")
                            .Append("\"car_number\":\"" + iocarDt.Rows[u][callSoft_temp].ToString() + "\"")
                            .Append("}");
                    }
                    else if (temptype == "delandadd")
                    {
                        //1、先删除
                        strtemp = new StringBuilder("");
                        strtemp.Append("{")
                            .Append("\"service\": \"whitelist_sync\",")
                            .Append("\"parkid\":\"" + ck.parkid + "\",")
                            .Append("\"card_id\":\"" + iocarDt.Rows[u][col_id_temp].ToString() + "\",")
                            .Append("\"operate_type\": 3,")
                            .Append("\"car_number\":\"" + iocarDt.Rows[u][callSoft_temp].ToString() + "\"")
                            .Append("}");
                        // delandadd sends its delete right here; the add built next goes out
                        // through the common send below.
                        buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                        SendData(stripaddress.ToString(), buf, myT);//发送删除数据到佳顺系统
                        //2、再添加
                        strtemp = new StringBuilder("");
                        strtemp.Append("{\"service\":\"whitelist_sync\",")
                            .Append("\"parkid\":\"" + ck.parkid + "\",")
                            .Append("\"card_id\":\"" + iocarDt.Rows[u][col_id_temp].ToString() + "\",")
                            .Append("\"car_number\":\"" + iocarDt.Rows[u][callSoft_temp].ToString() + "\",")
                            .Append("\"car_type\":0,")
                            .Append("\"card_type\":1,")
                            .Append("\"startdate\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                            .Append("\"validdate\":\"" + DateTime.Parse(iocarDt.Rows[u]["EndDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                            .Append("\"cardmoney\":0,")
                            .Append("\"period\":\"月\",")
                            .Append("\"carusername\":\"" + iocarDt.Rows[u]["Name"].ToString() + "\",")
                            .Append("\"carusertel\":\"" + iocarDt.Rows[u]["ShoujiHaoma"].ToString() + "\",")
                            .Append("\"drive_no\":\"\",")
                            .Append("\"address\":\"\",")
                            .Append("\"carlocate\":\"\",")
                            .Append("\"hasmoreplate\":\"\",")
                            .Append("\"zmcarlocatecount\":\"\",")
                            .Append("\"zmcarinfo\":\"\",")
                            .Append("\"create_time\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                            .Append("\"modify_time\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                            .Append("\"operator\":\"\",")
                            .Append("\"limitdaytype\":\"\",")
                            .Append("\"remark\":\"\",")
                            .Append("\"operate_type\":\"1\"}");
                    }
                    else if (temptype == "add" || temptype == "update")
                    {
                        //1、再进行添加
                        strtemp = new StringBuilder("");
                        strtemp.Append("{\"service\":\"whitelist_sync\",")
                                .Append("\"parkid\":\"" + ck.parkid + "\",")
                                .Append("\"card_id\":\"" + iocarDt.Rows[u][col_id_temp].ToString() + "\",")
                                .Append("\"car_number\":\"" + iocarDt.Rows[u][callSoft_temp].ToString() + "\",")
                                .Append("\"car_type\":0,")
                                .Append("\"card_type\":1,")
                                .Append("\"startdate\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                                .Append("\"validdate\":\"" + DateTime.Parse(iocarDt.Rows[u]["EndDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                                .Append("\"cardmoney\":0,")
                                .Append("\"period\":\"月\",")
                                .Append("\"carusername\":\"" + iocarDt.Rows[u]["Name"].ToString() + "\",")
                                .Append("\"carusertel\":\"" + iocarDt.Rows[u]["ShoujiHaoma"].ToString() + "\",")
                                .Append("\"drive_no\":\"\",")
                                .Append("\"address\":\"\",")
                                .Append("\"carlocate\":\"\",")
                                .Append("\"hasmoreplate\":\"\",")
                                .Append("\"zmcarlocatecount\":\"\",")
                                .Append("\"zmcarinfo\":\"\",")
                                .Append("\"create_time\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                                .Append("\"modify_time\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                                .Append("\"operator\":\"\",")
                                .Append("\"limitdaytype\":\"\",")
                                .Append("\"remark\":\"\",");
                        if (temptype == "add")
                            strtemp.Append("\"operate_type\":\"1\"}");
                        else
                            strtemp.Append("\"operate_type\":\"1\"}");
                    }
                    else
                    {
                        // Rows with no chosen action are skipped without sending, stamping or
                        // sleeping.
                        continue;
                    }
                    buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                    SendData(stripaddress.ToString(), buf, myT);

                    //添加成功后更新状态
                    string str1 = string.Format("update {0}EmpInfo set {1} = getdate() where  {2} = '{3}'", dbNameStr, col_updatetime_temp, callSoft_temp, SqlText(iocarDt.Rows[u][callSoft_temp].ToString()));
                    DBUtility.DbHelperSQL.ExecuteSql(str1);


                    // The session's "ip:port" is mapped to this park for three hours, and only
                    // when no entry exists yet. dispose relies on this mapping to place
                    // whitelist_sync replies.
                    object ck1 = (string)LTP.Common.DataCache.GetCache(myT.GetIpPort());
                    if (ck1 == null)
                    {
                        LTP.Common.DataCache.SetCache(myT.GetIpPort(), ck.parkid, DateTime.Now.AddHours(3), new TimeSpan());
                    }
                    // Two seconds per sent row, so a full batch of 10000 rows keeps the pass, and
                    // the Processing flag, busy for about 20000 s, about 5.6 hours.
                    Thread.Sleep(2000);
                }
                catch (Exception ex)
                {
                    // A failing row is logged and the loop continues with the next row.
                    LogManage.WriteLog11(Model.AccessLog.AllLogType.JSVNC.ToString(), string.Format("佳顺车牌对接异常：{0}", ex.Message + ex.StackTrace));
                }
            }
        }

        #region 推送记录
        /// <summary>
        /// SQL2000模式中手动对接模式
        /// </summary>
        private void StartSendChepai(heartbeat ck, string dbNameStr, MySession myT)
        {
            byte[] buf = null;
            bool FK = false;

            // Command rows are marked through Updata: -100 with a reason here, while success or
            // failure arrives later with the client's reply, matched by uuid.
            DAL.PkModel.GetCmd jiashunVCNCBLL = new DAL.PkModel.GetCmd(dbNameStr);
            // Selects unprocessed commands (OperSing 0) numbered 101, 103, 104 or 105 for the park
            // whose code equals the full heartbeat parkid, limited to categories that are not
            // deleted. They are handled in ID order. EmpInfo is left-joined, so its columns can be
            // null.
            string str = string.Format(@"SELECT  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,'' AS cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}tb_iocar_cmd mp 
                    INNER JOIN  {0}AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN  {0}EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.park_code='{1}'  and mp.OperSing=0 and  mp.CommandNum in('101','104','103','105')
                    order by  mp.ID", dbNameStr, SqlText(ck.parkid));
            DataTable dtIn = DBUtility.DbHelperSQL.Query(str).Tables[0];


            string strtemp = "";
            string comid = "";

            string startdate = "";
            string enddate = "";
            string CommandNum = "";

            string RuzhiRq = "";
            string LiZhiRq = "";
            string blackguid = "";
            Model.parking.uploadwhitelist uploadwhitelist = null;
            Model.parking.visitor VisitorItem = null;
            DataRow dr = null;
            for (int u = 0; u < dtIn.Rows.Count; u++)
            {
                #region 推送访客信息
                {
                    dr = dtIn.Rows[u];
                    try
                    {

                        comid = dr["comid"].ToString();
                        // A null FK from an unmatched EmpInfo row makes bool.Parse throw, so the
                        // command is logged and stays unprocessed.
                        FK = bool.Parse(dr["FK"].ToString());
                        RuzhiRq = dr["RuzhiRq"].ToString().Trim();
                        LiZhiRq = dr["LiZhiRq"].ToString().Trim();
                        startdate = dr["Start_date"].ToString().Trim();
                        enddate = dr["End_date"].ToString().Trim();
                        CommandNum = dr["CommandNum"].ToString();
                        // Visitors (FK true) go out as visitor_sync, and everyone else as
                        // whitelist_sync.
                        if (FK)
                        {
                            VisitorItem = new Model.parking.visitor()
                            {
                                service = "visitor_sync",
                                parkid = ck.parkid,
                                uuid = comid,
                                visitor_id = int.Parse(dr["EmpID"].ToString()),
                                car_number = dr["Chepai"].ToString().Trim(),
                                mobile = dr["ShoujiHaoma"].ToString().Trim(),
                                remark = "",
                                state = 1,
                            };
                            // An empty plate is failed at once; continue inside the try also skips
                            // the two-second pause.
                            if (VisitorItem.car_number == "")
                            {
                                jiashunVCNCBLL.Updata(-100, comid, "车牌号不能为空");
                                continue;
                            }
                            // Start time falls back from the command's Start_date to RuzhiRq, then
                            // to a fixed 2020-01-01; the end time falls back the same way to
                            // 2050-01-01.
                            if (startdate != "")
                                VisitorItem.begin_time = DateTime.Parse(startdate).ToString("yyyy-MM-dd HH:mm:ss");
                            else if (RuzhiRq != "")
                                VisitorItem.begin_time = DateTime.Parse(RuzhiRq).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                VisitorItem.begin_time = "2020-01-01 00:00:00";

                            if (enddate != "")
                                VisitorItem.end_time = DateTime.Parse(enddate).ToString("yyyy-MM-dd HH:mm:ss");
                            else if (LiZhiRq != "")
                                VisitorItem.end_time = DateTime.Parse(LiZhiRq).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                VisitorItem.end_time = "2050-01-01 00:00:00";

                            // 101 and 104 send a delete, wait three seconds, then send an add, so
                            // with the pause below each such command takes about five seconds. An
                            // already expired end time fails the command without sending.
                            if (CommandNum == "101" || CommandNum == "104")//1，增加人员，修改人员，删除人员，2，增加人员权限，修人员权限，3，增加车辆，修改车辆，删除车辆。
                            {
                                if (DateTime.Parse(VisitorItem.end_time) < DateTime.Now)
                                {
                                    jiashunVCNCBLL.Updata(-100, comid, "访客时间已过");
                                    continue;
                                }
                                VisitorItem.operate_type = 3;
                                strtemp = Newtonsoft.Json.JsonConvert.SerializeObject(VisitorItem);
                                buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                                SendData(stripaddress.ToString(), buf, myT);
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("JS车牌", "添加访客人员-先删除到佳顺车辆系统1：" + strtemp);

                                System.Threading.Thread.Sleep(3000);

                                VisitorItem.operate_type = 1;
                                strtemp = Newtonsoft.Json.JsonConvert.SerializeObject(VisitorItem);
                                buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                                SendData(stripaddress.ToString(), buf, myT);
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("JS车牌", "添加访客人员到佳顺车辆系统2：" + strtemp);

                            }
                            else if (CommandNum == "103" || CommandNum == "105")
                            {
                                VisitorItem.operate_type = 3;
                                strtemp = Newtonsoft.Json.JsonConvert.SerializeObject(VisitorItem);
                                buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                                SendData(stripaddress.ToString(), buf, myT);
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("JS车牌", "删除佳顺车辆系统访客人员车牌2：" + strtemp);
                            }
                        }
                        else
                        {
                            #region 推送固定车辆或车类信息
                            uploadwhitelist = new Model.parking.uploadwhitelist();

                            uploadwhitelist.parkid = ck.parkid;
                            uploadwhitelist.uuid = comid;
                            uploadwhitelist.service = "whitelist_sync";
                            uploadwhitelist.car_number = dr["Chepai"].ToString();
                            if (uploadwhitelist.car_number == "")
                            {
                                jiashunVCNCBLL.Updata(-100, comid, "车牌号不能为空");
                                continue;
                            }
                            // Key for dicComid: the lowercase MD5 of "parkid_plate", for example
                            // of "P001_AB123".
                            blackguid = DBUtility.Util.GetMD5LowerCode(uploadwhitelist.parkid + "_" + uploadwhitelist.car_number);


                            uploadwhitelist.car_type = 0;
                            uploadwhitelist.card_type = 1;

                            if (startdate != "")
                                uploadwhitelist.startdate = DateTime.Parse(startdate).ToString("yyyy-MM-dd HH:mm:ss");
                            else if (RuzhiRq != "")
                                uploadwhitelist.startdate = DateTime.Parse(RuzhiRq).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                uploadwhitelist.startdate = "2020-01-01 00:00:00";

                            if (enddate != "")
                                uploadwhitelist.validdate = DateTime.Parse(enddate).ToString("yyyy-MM-dd HH:mm:ss");
                            else if (LiZhiRq != "")
                                uploadwhitelist.validdate = DateTime.Parse(LiZhiRq).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                uploadwhitelist.validdate = "2050-01-01 00:00:00";

                            uploadwhitelist.cardmoney = 0;
                            uploadwhitelist.period = "月";
                            uploadwhitelist.carusername = dr["name"].ToString().Trim();
                            uploadwhitelist.carusertel = dr["ShoujiHaoma"].ToString().Trim();
                            uploadwhitelist.drive_no = "";
                            uploadwhitelist.address = "";
                            uploadwhitelist.carlocate = "";
                            uploadwhitelist.create_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            uploadwhitelist.modify_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            uploadwhitelist.@operator = "E7HR";
                            uploadwhitelist.limitdaytype = 0;
                            uploadwhitelist.remark = "";

                            //唯一性
                            uploadwhitelist.operate_type = 0;
                            comid = dr["comid"].ToString();
                            // The latest command id is kept per park and plate pair, so a newer
                            // command overwrites the older entry.
                            if (!CpTcpServerLock.dicComid.ContainsKey(blackguid))
                            {
                                CpTcpServerLock.dicComid.Add(blackguid, comid);
                            }
                            else
                            {
                                CpTcpServerLock.dicComid[blackguid] = comid;
                            }

                            if (CommandNum == "101" || CommandNum == "104")//1，增加人员，修改人员，删除人员，2，增加人员权限，修人员权限，3，增加车辆，修改车辆，删除车辆。
                            {
                                // Same delete, three-second wait and add sequence as for visitors.
                                uploadwhitelist.operate_type = 3;
                                strtemp = Newtonsoft.Json.JsonConvert.SerializeObject(uploadwhitelist);
                                buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                                SendData(stripaddress.ToString(), buf, myT);
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("JS车牌", "添加人员-先删除到佳顺车辆系统1：" + strtemp);

                                System.Threading.Thread.Sleep(3000);

                                uploadwhitelist.operate_type = 1;
                                strtemp = Newtonsoft.Json.JsonConvert.SerializeObject(uploadwhitelist);
                                buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                                SendData(stripaddress.ToString(), buf, myT);
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("JS车牌", "添加人员到佳顺车辆系统2：" + strtemp);

                            }
                            else if (CommandNum == "103" || CommandNum == "105")
                            {
                                uploadwhitelist.operate_type = 3;
                                strtemp = Newtonsoft.Json.JsonConvert.SerializeObject(uploadwhitelist);
                                buf = System.Text.Encoding.UTF8.GetBytes(strtemp.ToString());
                                SendData(stripaddress.ToString(), buf, myT);
                                if (DBUtility.Util.WriteDebugLog)
                                    LogManage.WriteLog11("JS车牌", "删除佳顺车辆系统人员车牌2：" + strtemp);
                            }
                            #endregion
                        }


                        // Same three-hour "ip:port" to park mapping as in the other overload,
                        // which dispose reads for whitelist replies.
                        object ck1 = (string)LTP.Common.DataCache.GetCache(myT.GetIpPort());
                        if (ck1 == null)
                        {
                            LTP.Common.DataCache.SetCache(myT.GetIpPort(), ck.parkid, DateTime.Now.AddHours(3), new TimeSpan());
                        }
                        Thread.Sleep(2000);
                    }
                    catch (Exception ex)
                    {
                        // Errors skip only the current command, which keeps OperSing 0 and is
                        // selected again on the next pass.
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.JSVNC.ToString(), string.Format("佳顺车牌对接异常：{0}", ex.Message + ex.StackTrace));
                    }
                }
                #endregion
            }




        }
        #endregion


        /// <summary>
        /// Sets the three ref names to UP_Id_x, UP_Status_x and UP_Time_x for callSoft x. It then
        /// adds any of those columns that are missing, so repeated calls change nothing after the
        /// first. The ref variables are assigned before any SQL runs, so they hold the names even
        /// if a statement throws.
        /// </summary>
        public void CreateUPCol(string tableName, string dbNameStr, ref string col_updatetime, ref string col_status, ref string col_id, string callSoft)
        {
            col_id = string.Format("UP_Id_{0}", callSoft);
            col_status = string.Format("UP_Status_{0}", callSoft);
            col_updatetime = string.Format("UP_Time_{0}", callSoft);

            //检查更新stutas列是否新加车场目录下，如果是，执行添加列操作
            string strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(-1)
            end ", tableName, col_status, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);

            //检查更新ID列是否新加车场目录下，如果是，执行添加列操作
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            BEGIN
            ALTER TABLE {2}{0} ADD {1} varchar(50) 
            END", tableName, col_id, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);

            //检查更新updatetime列是否新加车场目录下，如果是，执行添加列操作
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} datetime default '2000-01-01 00:00:00.000'
            end ", tableName, col_updatetime, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);

            //如果空则初始化时间
            strSql = string.Format(@"IF EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             update {2}{0} set {1}='2000-01-01 00:00:00.000' where {1} is null
            end ", tableName, col_updatetime, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);
        }


        /// <summary>
        /// Same column setup as CreateUPCol, but the names include the park code and an error
        /// column is added too.
        /// </summary>
        public void CreateUPChepaiCol(string dbNameStr, string tableName, string chepaiNum, ref string col_updatetime, ref string col_status, ref string col_error, ref string col_id, string callSoft)
        {
            // A callSoft with no underscore gets one prepended. "chepai_1" stays as it is, giving
            // UP_Status_P001_A_chepai_1, while "abc" gives UP_Status_P001_A_abc, and an empty
            // value gives UP_Status_P001_A.
            if (callSoft != "" && callSoft.IndexOf("_") < 0)
            {
                callSoft = "_" + callSoft;
            }
            col_id = string.Format("UP_ID_{0}{1}", chepaiNum, callSoft);
            col_status = string.Format("UP_Status_{0}{1}", chepaiNum, callSoft);
            col_updatetime = string.Format("UP_Time_{0}{1}", chepaiNum, callSoft);
            col_error = string.Format("UP_Error_{0}{1}", chepaiNum, callSoft);
            //检查更新stutas列是否新加车场目录下，如果是，执行添加列操作
            string strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(-1)
            end ", tableName, col_status, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);

            //检查更新ID列是否新加车场目录下，如果是，执行添加列操作
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            BEGIN
            ALTER TABLE {2}{0} ADD {1} varchar(50) 
            END", tableName, col_id, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);

            //检查更新错误信息列是否新加车场目录下，如果是，执行添加列操作
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            BEGIN
            ALTER TABLE {2}{0} ADD {1} varchar(200) 
            END", tableName, col_error, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);

            //检查更新updatetime列是否新加车场目录下，如果是，执行添加列操作
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} datetime default '2000-01-01 00:00:00.000'
            end ", tableName, col_updatetime, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);

            //如果空则初始化时间
            strSql = string.Format(@"IF EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             update {2}{0} set {1}='2000-01-01 00:00:00.000' where {1} is null
            end ", tableName, col_updatetime, dbNameStr);
            DBUtility.DbHelperSQL.ExecuteSql(strSql);
        }




        /// <summary>
        /// Returns str itself when some element equals it exactly, otherwise an empty string. For
        /// example, ["a","b"] with "b" gives "b", and with "c" gives "".
        /// </summary>
        public string SearchStr(string[] strList, string str)
        {
            foreach (string mystr in strList)
            {
                if (str == mystr)
                {
                    return str;
                }
            }
            return "";
        }

        /// <summary>
        /// 监听服务端TCP
        /// </summary>
        public bool StartClientListening(int port)
        {
            // Makes at most three attempts, one after another with no delay. The local temps hides
            // the static counter of the same name.
            bool flag = false;
            int temps = 0;
            while (true)
            {
                // Trace: failures take temps to 1, 2 and 3; on the fourth pass temps is 4, the
                // loop breaks, and false is returned. A success on any attempt breaks with true.
                temps++;
                if (temps > 3)
                {
                    flag = false;
                    break;
                }
                try
                {
                    //设定服务器IP地址  
                    Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Connects to the server address from configuration, not to this machine's
                    // listener.
                    IPAddress ip = IPAddress.Parse(DBUtility.Util.ServeIP);
                    IPEndPoint point = new IPEndPoint(ip, port);
                    // The two-second limit applies to Send only; Connect keeps the system default
                    // timeout.
                    clientSocket.SendTimeout = 2000;
                    clientSocket.Connect(point);
                    // The receiving dispose logs "test" as a sign that the service is running.
                    byte[] buf = System.Text.Encoding.UTF8.GetBytes("test");
                    clientSocket.Send(buf);
                    clientSocket.Dispose();
                    flag = true;
                }
                catch (Exception ex)
                {
                    flag = false;
                    LogManage.WriteLog11(Model.AccessLog.AllLogType.JSVNC.ToString(), string.Format("【StartClientListening】监听服务端TCP异常，{0}", ex.Message));
                    continue;
                }
                break;
            }
            return flag;
        }

        /// <summary>
        /// Per-connection state: the accepted socket plus a byte list that ReceiveData locks on and
        /// appends each chunk to.
        /// </summary>
        public class MySession
        {
            public Socket TcpSocket;
            /// <summary>
            /// Also serves as the lock object for this session, so it must not be replaced after
            /// the session is created.
            /// </summary>
            public List<byte> m_Buffer = new List<byte>();

            public MySession()
            {

            }
            /// <summary>
            /// A null buffer is ignored; Socket.Send exceptions reach the caller.
            /// </summary>
            public void Send(byte[] buf)
            {
                if (buf != null)
                    TcpSocket.Send(buf);
            }


            /// <summary>
            /// Address only, without the port.
            /// </summary>
            public string GetIp()
            {
                var ip = (IPEndPoint)TcpSocket.RemoteEndPoint;
                var ipAddress = ip.Address.ToString();
                return ipAddress;
            }
            /// <summary>
            /// "ip:port" text, the same key used by the client dictionaries and by the park cache
            /// for this connection.
            /// </summary>
            public string GetIpPort()
            {
                var ip = (IPEndPoint)TcpSocket.RemoteEndPoint;
                return ip.ToString();
            }

            /// <summary>
            /// Disables sending and receiving in both directions; the socket object itself is not
            /// disposed here.
            /// </summary>
            public void Close()
            {
                TcpSocket.Shutdown(SocketShutdown.Both);
            }

            /// <summary>
            /// 获取包的写法
            /// </summary>
            public byte[] GetBuffer(int startIndex, int size)
            {
                byte[] buff = new byte[size];
                m_Buffer.CopyTo(startIndex, buff, 0, size);
                m_Buffer.RemoveRange(0, startIndex + size);
                return buff;
            }

            /// <summary>
            /// Appends the chunk to the end of the buffer.
            /// </summary>
            public void AddQueue(byte[] buffer)
            {
                m_Buffer.AddRange(buffer);
            }

            public void ClearQueue()
            {
                m_Buffer.Clear();
            }
        }


        /// <summary>
        /// Carries a session and its heartbeat through the single object argument of Thread.Start.
        /// </summary>
        private class TClientRequest
        {

            public TClientRequest(MySession _myT, heartbeat _heartbeat)
            {
                myT = _myT;
                hartbeat = _heartbeat;
            }
            public MySession myT { get; set; }

            public heartbeat hartbeat { get; set; }
        }

        /// <summary>
        /// Resolves the database prefix for a park id and builds the checkKey JSON reply. In cloud
        /// mode ("4") the part after the first '-' is an enterprise code mapped to a database name,
        /// giving a prefix such as "hr01.dbo."; otherwise the prefix is empty. The reply says
        /// success only when the part before the first '-' is a ParkType category code.
        /// </summary>
        public static void getCloudSite(string parkid, ref string dbNameStr, ref string retStr)
        {
            //从服务器取对接车牌数据

            //判断是否为云模式
            string attendAdvanceMode = DAL.cache.GetSiteAndAttendance();
            string ChepaiChannel = "eCodeDic";
            string sqlStr = "";
            string dbNameStr1 = "";
            // The part before the first '-' is what authenticates the park, for example "P001"
            // from "P001-E01". A null parkid throws here.
            string parkidNew = parkid.Split('-')[0].ToString();



            if (attendAdvanceMode == "4")//若为云模式车牌对接ID，从数据库中找出对应的账套取值
            {
                //拆分车场服务ID为两段

                //确定账套库
                if (parkid.Split('-').Length > 1)
                {

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // Code-to-database map cached for three hours under this key, so
                    // dbo.Enterprise is read only when the cache is empty.
                    var accountObj = LTP.Common.DataCache.GetCache(ChepaiChannel);
                    if (accountObj != null)
                    {
                        dic = (Dictionary<string, string>)accountObj;
                    }
                    else
                    {
                        sqlStr = string.Format("select dbName,Memo,Code from dbo.Enterprise");
                        DataTable dtaccount = DBUtility.DbHelperSQL.Query(sqlStr).Tables[0];

                        for (int k = 0; k < dtaccount.Rows.Count; k++)
                        {
                            // Duplicate Code values in dbo.Enterprise make Add throw.
                            dic.Add(dtaccount.Rows[k]["Code"].ToString(), dtaccount.Rows[k]["dbName"].ToString());
                        }
                        LTP.Common.DataCache.SetCache(ChepaiChannel, dic, System.DateTime.Now.AddHours(3), new TimeSpan());
                    }
                    // Uses the second dash segment, for example "E01" from "P001-E01"; a code
                    // missing from the map throws KeyNotFoundException to the caller.
                    dbNameStr1 = dic[parkid.Split('-')[1].ToString()];

                    dbNameStr = dbNameStr1 + ".dbo.";

                }
                else
                {
                    retStr = "{\"service\": \"checkKey\", \t\"result_code\": 1, \t\"message\": \"认证失败，云模式账套有误\" }";
                    return;
                }
            }
            else
            {
                dbNameStr = "";
            }

            //count为0则表示认证通过
            DAL.AllCategory allCategoryDAL = new DAL.AllCategory(dbNameStr1);
            var allCategoryList = allCategoryDAL.GetModelList("ParkType");//获取车场列表
            // The comparison is an exact, case-sensitive match on CategoryCode.
            var allCateItem = allCategoryList.Where(c => c.CategoryCode.Equals(parkidNew)).FirstOrDefault();//认证车场
            if (allCateItem != null)
            {
                retStr = "{\"service\": \"checkKey\", \t\"result_code\": 0, \t\"message\": \"认证成功\" }";
            }
            else
            {
                retStr = "{\"service\": \"checkKey\", \t\"result_code\": 1, \t\"message\": \"认证失败，无此车场\" }";
            }
            // Runs on every call, whether or not authentication succeeded, and adds the WebSerId
            // column to tb_iocar_history only if it is missing.
            string timeEmp = string.Format(@"IF NOT EXISTS (select * from {1}syscolumns where id=(select id from {1}sysobjects where name='{0}') and name= 'WebSerId' )
            begin
                alter table {1}{0} add WebSerId VARCHAR(50)
            end", "tb_iocar_history", dbNameStr);//添加时间列
            DBUtility.DbHelperSQL.ExecuteSql(timeEmp);
        }
    }
}
