/*
 * Answers the JSON commands a device sends and builds a JSON reply for each one. Each
 * DeviceRequest handler checks the request's openSecret by having Uti.checkSecret recompute its
 * sign. Where needed, it also loads the device's cached settings by serial number. It then sets an
 * error code and message, copies the incoming req_id into the reply headers, and serializes the
 * reply with Newtonsoft.Json. handleRegister hands out a token derived from the serial number, and
 * subscribe_group recomputes that token and compares. scan_qrcode turns a QR code into an employee
 * and records attendance, while handlePing answers with a plain acknowledgement or a pending open
 * or restart command.
 */
using System;
using System.IO; using Newtonsoft.Json.Converters; using System.Collections.Generic; using System.Data;
using System.Drawing; using System.Diagnostics; using System.Security.Cryptography; using System.Text;

namespace BLL.Alvotix
{ 
    public class DeviceRequest
    {
        /// <summary>
        /// The device must already be in the cache under openSecret.sn. If it is not, the reply is
        /// 600001 and the event goes both to the log file and to the system access log with code
        /// E1001. Because the cache is checked before the sign, an unknown device gets
        /// not-registered even when its sign is also wrong.
        /// </summary>
        public static string handleRegister(Model.Alvotix.RegisterResult.Root ret)
        {
            Model.Alvotix.CallBack.Root ack = new Model.Alvotix.CallBack.Root();
            string retJson = "";

            try
            {
                Model.GetRequest req = new Model.GetRequest();
                Model.LTPCache cache = DAL.cache.GetCache(ret.openSecret.sn);

                if (cache != null)
                {
                    bool checkSecretSess = Uti.checkSecret(ret.openSecret, ret.cmd);
                    if (checkSecretSess)
                    {
                        ack.errcode = 0;
                        ack.errmsg = Model.Alvotix.CallBack.EnuCode.ok.ToString();
                        ack.headers.req_id = ret.headers.req_id;
                        // The token comes only from the serial number, so a device gets the same
                        // token on every registration. subscribe_group recomputes it and compares
                        // instead of storing it.
                        ack.body.token = DBUtility.Util.YFEncode(ret.openSecret.sn);
                    }
                    else
                    {
                        ack.errcode = 600004;
                        ack.errmsg = Model.Alvotix.CallBack.EnuCode.sign_err.ToString();
                        ack.headers.req_id = ret.headers.req_id;
                    }
                }
                else
                {
                    ack.errcode = 600001;
                    ack.errmsg = Model.Alvotix.CallBack.EnuCode.BUSINESS_NOT_REGISTERED.ToString();
                    ack.headers.req_id = ret.headers.req_id;

                    LogManage.WriteLog11(Model.AccessLog.AllLogType.info.ToString(), string.Format("人脸获取指令时设备序列号为{0}的设备在系统中不存在！", ret.openSecret.sn));


                    AccessLog.Instance.AddModuleDoBySysServer(Model.AccessLog.AllLogType.err.ToString(),
                                            string.Format("人脸获取指令时设备序列号为{0}的设备在系统中不存在！", ret.openSecret.sn), "E1001");
                }
            }
            catch (Exception)
            {
                // Any exception raised during the lookup or the sign check is not passed on. It is
                // turned into the 600004 sign-failure reply.
                ack.errcode = 600004;
                ack.errmsg = "sign验证失败";
                ack.headers.req_id = ret.headers.req_id;
            }
            retJson = Newtonsoft.Json.JsonConvert.SerializeObject(ack);
            return retJson;
        }

        /// <summary>
        /// Checks the token first and the sign second, so a wrong token gives 600002 even if the
        /// sign is also bad. There is no cache lookup here: the token only has to match YFEncode of
        /// the serial number the request claims.
        /// </summary>
        public static string subscribe_group(Model.Alvotix.RegisterResult.Root ret)
        {
            Model.Alvotix.CallBack.Root_Header ack = new Model.Alvotix.CallBack.Root_Header();
            string retJson = "";
            try
            {
                string TokenSess = DBUtility.Util.YFEncode(ret.openSecret.sn);

                if (ret.body.token == TokenSess)
                {
                    bool checkSecretSess = Uti.checkSecret(ret.openSecret, ret.cmd);
                    if (checkSecretSess)
                    {
                        ack.errcode = 0;
                        ack.errmsg = Model.Alvotix.CallBack.EnuCode.ok.ToString();
                        ack.headers.req_id = ret.headers.req_id;
                    }
                    else
                    {
                        ack.errcode = 600004;
                        ack.errmsg = Model.Alvotix.CallBack.EnuCode.sign_err.ToString();
                        ack.headers.req_id = ret.headers.req_id;
                    }
                }
                else
                {
                    ack.errcode = 600002;
                    ack.errmsg = Model.Alvotix.CallBack.EnuCode.token_err.ToString();
                    ack.headers.req_id = ret.headers.req_id;
                }
            }
            catch (Exception)
            {
                // Exceptions in the token or sign checks end up here and are answered as 600004
                // rather than thrown to the caller.
                ack.errcode = 600004;
                ack.errmsg = "sign或token无效";
                ack.headers.req_id = ret.headers.req_id;
            }
            retJson = Newtonsoft.Json.JsonConvert.SerializeObject(ack);
            return retJson;
        }

        /// <summary>
        /// Runs its checks in this order: device cached, sign valid, QR code non-empty, employee
        /// found, visitor allowed. The first check that fails decides the error code, and every
        /// failure sets isOpenRelay to "0" with the same text for speech and display. Only the
        /// final success branch records attendance and sets isOpenRelay to "1". Every reply is
        /// logged before it is returned.
        /// </summary>
        public static string scan_qrcode(Model.Alvotix.RegisterResult.Root ret)
        {
            Model.Alvotix.CallBack.Root_Qrcode ack = new Model.Alvotix.CallBack.Root_Qrcode();
            string retJson = "";

            try
            {
                Model.GetRequest req = new Model.GetRequest();
                Model.LTPCache cache = DAL.cache.GetCache(ret.openSecret.sn);

                if (cache != null)
                {
                    bool checkSecretSess = Uti.checkSecret(ret.openSecret, ret.cmd);
                    if (checkSecretSess)
                    {
                        if (!string.IsNullOrEmpty(ret.body.qrcode))
                        {
                            string Empid = "";
                            string Ecode = "";
                            string EmpNo = "";
                            string EmpName = "";
                            string imgbase64 = "";
                            bool IsVisitor = false;

                            // The QR code text is looked up as a card number, and the ref
                            // arguments receive the employee fields. An Empid that is still empty
                            // after the call counts as no match.
                            EmpInfo.GetEmpByCardNum(cache, ret.body.qrcode, ref Empid, ref EmpNo, ref Ecode, ref imgbase64, ref EmpName, ref IsVisitor);

                            if (Empid != "")
                            {
                                // A visitor is refused unless the device's cached EnableFk is
                                // exactly the string "1". Any other value, including null, blocks
                                // visitors.
                                if (IsVisitor && cache.EnableFk != "1")
                                {

                                    ack.errcode = 600005;
                                    ack.errmsg = Model.Alvotix.CallBack.EnuCode.pass_err.ToString();
                                    ack.headers.req_id = ret.headers.req_id;
                                    ack.body.isOpenRelay = "0";
                                    ack.body.ttsModContent = "访客禁止进出";
                                    ack.body.displayModContent = "访客禁止进出";
                                }
                                else
                                {
                                    string siteAndAttendance = DAL.cache.GetSiteAndAttendance();
                                    string hrPhotoPath = DAL.cache.GetHRServerPhotoPath();

                                    List<Model.AcceptLogsItem> lsLogs = new List<Model.AcceptLogsItem>();
                                    // Builds one recognition entry: no photo, recog_type 1, the
                                    // current local time as yyyy-MM-dd HH:mm:ss, the cached
                                    // machine serial, and EmpNo as user_id.
                                    Model.AcceptLogsItem offLine = new Model.AcceptLogsItem()
                                    {
                                        photo = "",
                                        photoes = "",
                                        recog_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                        recog_type = 1,
                                        sn = cache.machine_sn,
                                        temperature = "",
                                        user_id = EmpNo
                                    };

                                    lsLogs.Add(offLine);
                                    string errinfo = "";
                                    // Empid must parse as an int. If it does not, int.Parse throws
                                    // and the outer catch sends the sign-exception reply with the
                                    // relay closed.
                                    KqJLUpload.AddJL(cache, lsLogs, int.Parse(Empid), Ecode, EmpName, siteAndAttendance, hrPhotoPath,ref errinfo);

                                    ack.errcode = 0;
                                    ack.errmsg = Model.Alvotix.CallBack.EnuCode.ok.ToString();
                                    ack.headers.req_id = ret.headers.req_id;
                                    ack.body.isOpenRelay = "1";
                                    ack.body.ttsModContent = "验证成功";
                                    ack.body.displayModContent = "验证成功";
                                }
                            }
                            else
                            {
                                ack.errcode = 600005;
                                ack.errmsg = Model.Alvotix.CallBack.EnuCode.pass_err.ToString();
                                ack.headers.req_id = ret.headers.req_id;
                                ack.body.isOpenRelay = "0";
                                ack.body.ttsModContent = "二维码不存在";
                                ack.body.displayModContent = "二维码不存在";
                                // The missing code is logged under the device's DBName, so the log
                                // entry is tied to that device's database.
                                AccessLog.Instance.AddModuleDoBySysServer(Model.AccessLog.AllLogType.err.ToString(),
                                             string.Format("二维码-{0} 不存在", ret.body.qrcode),cache.DBName);
                            }
                        }
                        else
                        {

                            ack.errcode = 600005;
                            ack.errmsg = Model.Alvotix.CallBack.EnuCode.pass_err.ToString();
                            ack.headers.req_id = ret.headers.req_id;
                            ack.body.isOpenRelay = "0";
                            ack.body.ttsModContent = "二维码无效";
                            ack.body.displayModContent = "二维码无效";
                        }
                    }
                    else
                    {
                        ack.errcode = 600004;
                        ack.errmsg = Model.Alvotix.CallBack.EnuCode.sign_err.ToString();
                        ack.headers.req_id = ret.headers.req_id;
                        ack.body.isOpenRelay = "0";
                        ack.body.ttsModContent = "sign无效";
                        ack.body.displayModContent = "sign无效";
                    }
                }
                else
                {
                    ack.errcode = 600001;
                    ack.errmsg = Model.Alvotix.CallBack.EnuCode.BUSINESS_NOT_REGISTERED.ToString();
                    ack.headers.req_id = ret.headers.req_id;
                    ack.body.isOpenRelay = "0";
                    ack.body.ttsModContent = "设备未注册";
                    ack.body.displayModContent = "设备未注册";
                }
            }
            catch (Exception)
            {
                ack.errcode = 600004;
                ack.errmsg = "sign验证异常";
                ack.headers.req_id = ret.headers.req_id;
                ack.body.isOpenRelay = "0";
                ack.body.ttsModContent = "sign验证异常";
                ack.body.displayModContent = "sign验证异常";
            }
            retJson = Newtonsoft.Json.JsonConvert.SerializeObject(ack);
            // Logs the serialized reply for every outcome, including the exception path, just
            // before it is returned.
            LogManage.WriteLog11("蓝桥二维码开门", retJson);
            return retJson;
        }

        /// <summary>
        /// Checks the sign first; only then does it look in the cache for the device. For a known
        /// device it looks for a pending row (OperSing=0) in MachineOperComm for this machine.
        /// CommandNum 201 is checked first and 114 only when no 201 row exists, so at most one
        /// command goes out per ping. If the device is not cached, or nothing is pending, the reply
        /// is a plain ok acknowledgement with errcode 0.
        /// </summary>
        public static string handlePing(Model.Alvotix.RegisterResult.Root ret)
        {
            Model.Alvotix.CallBack.Root_Header ack = new Model.Alvotix.CallBack.Root_Header();
            Model.Alvotix.CallBack.Root_Cmd ackToCmd = new Model.Alvotix.CallBack.Root_Cmd();
            string retJson = "";
            int hasCmd = 0;
            try
            {
                bool checkSecretSess = Uti.checkSecret(ret.openSecret, ret.cmd);
                if (checkSecretSess)
                {
                    Model.GetRequest req = new Model.GetRequest();
                    Model.LTPCache cache = DAL.cache.GetCache(ret.openSecret.sn);

                    if (cache != null)
                    {
                        DAL.GetRequest secretCheck = new DAL.GetRequest(cache, false);
                        // The database name is inserted into the SQL text from cache.DBName, while
                        // the machine serial is passed as a parameter.
                        string sql = string.Format("SELECT top 1 ID FROM [{0}].dbo.MachineOperComm WHERE machine_sn=@machine_sn AND CommandNum=201 AND OperSing=0", cache.DBName);
                        object resultSingle = DBUtility.DbHelperSQL.GetSingle(sql, new System.Data.SqlClient.SqlParameter("@machine_sn", cache.machine_sn));
                        if (resultSingle != null)
                        {
                            // hasCmd holds the row ID, and later it decides which object gets
                            // serialized. For example, ID 57 sets hasCmd to 57, so ackToCmd is
                            // sent. An ID of 0 would leave hasCmd at 0, and the plain ack would go
                            // out instead.
                            hasCmd = Convert.ToInt32(resultSingle);
                            ackToCmd.cmd = Alvotix.DeviceRequest.CmdEnum.open_door.ToString();
                            ackToCmd.headers.req_id = ret.headers.req_id;
                            // The outgoing command gets its own openSecret, signed with the
                            // machine serial and the command name. The device can then check it
                            // the same way checkSecret checks requests from the device.
                            ackToCmd.openSecret = Uti.getOpenSecret(cache.machine_sn, ackToCmd.cmd);



                            // The row is updated through Updata with its ID before the reply is
                            // serialized and returned.
                            secretCheck.Updata(1, hasCmd, "WebSocket执行成功");

                        }
                        else
                        {
                           sql = string.Format("SELECT  top 1 ID FROM [{0}].dbo.MachineOperComm WHERE machine_sn=@machine_sn AND CommandNum=114  AND OperSing=0", cache.DBName);
                            resultSingle = DBUtility.DbHelperSQL.GetSingle(sql, new System.Data.SqlClient.SqlParameter("@machine_sn", cache.machine_sn));
                            if (resultSingle != null)
                            {
                                hasCmd = Convert.ToInt32(resultSingle);
                                ackToCmd.cmd = Alvotix.DeviceRequest.CmdEnum.restart_device.ToString();
                                ackToCmd.headers.req_id = ret.headers.req_id;
                                ackToCmd.openSecret = Uti.getOpenSecret(cache.machine_sn, ackToCmd.cmd);

                                secretCheck.Updata(1, hasCmd, "WebSocket执行成功");
                            }
                        }
                    }

                    ack.errcode = 0;
                    ack.errmsg = Model.Alvotix.CallBack.EnuCode.ok.ToString();
                    ack.headers.req_id = ret.headers.req_id;

                }
                else
                {
                    ack.errcode = 600004;
                    ack.errmsg = Model.Alvotix.CallBack.EnuCode.sign_err.ToString();
                    ack.headers.req_id = ret.headers.req_id;
                }
            }
            catch (Exception)
            {
                ack.errcode = 600004;
                ack.errmsg = "sign验证失败";
                ack.headers.req_id = ret.headers.req_id;
            }

            // The choice depends only on hasCmd. If an exception occurs after hasCmd is set, for
            // example inside Updata, the command reply is still sent instead of the error
            // acknowledgement.
            if (hasCmd > 0)
            {
                retJson = Newtonsoft.Json.JsonConvert.SerializeObject(ackToCmd);
            }
            else
                retJson = Newtonsoft.Json.JsonConvert.SerializeObject(ack);
            return retJson;
        }

        /// <summary>
        /// Each member's name is sent as the cmd string through ToString and is also fed into the
        /// sign, so renaming a member changes what the device receives.
        /// </summary>
        public enum CmdEnum
        {
            open_door,
            restart_device,
        }
    }


    public class Uti
    {
        /// <summary>
        /// The sign key is read from DBUtility.Util.AlvotixSignKey once, when Uti is first used,
        /// and the same array is shared by every sign computation.
        /// </summary>
        public static char[] WEBSOCKET_ENCRYPT_PASSWORD = DBUtility.Util.AlvotixSignKey.ToCharArray();

        /// <summary>
        /// 加密算法
        /// </summary>
        /// <param name="data">sn cmd timestamp nonce</param>
        /// <returns></returns>
        public static string aesCrypto(string sn, string cmd, string timestamp, string nonce)
        {
            // Calling ToString on a null field throws, and the handlers' catch blocks turn that
            // into a sign-failure reply. Sorting with the ordinal comparer makes the sign
            // independent of which argument holds which value; digits sort before upper-case
            // letters and upper-case before lower-case. For example, sn "SN01", cmd "ping",
            // timestamp "987" and nonce "123456" sort to 123456, 987, SN01, ping.
            string[] aa = { sn.ToString(), cmd.ToString(), timestamp.ToString(), nonce.ToString() };
            Array.Sort(aa, StringComparer.Ordinal);

            byte[] key = Encoding.UTF8.GetBytes(WEBSOCKET_ENCRYPT_PASSWORD);
            string keyStr = Encoding.UTF8.GetString(key);

            // The sorted values go into a bracketed, comma-and-space separated string. Using the
            // example above, the text encrypted is "[123456, 987, SN01, ping]".
            string dataStr = string.Format("[{0}, {1}, {2}, {3}]", aa[0], aa[1], aa[2], aa[3]);


            // checkSecret compares signs by exact string equality. A match is therefore possible
            // only when AesEncrypt produces the same text for the same input and key.
            string ab = DBUtility.Util.AesEncrypt(dataStr, key);

            return ab;
        }

        public static Model.Alvotix.RegisterResult.OpenSecret getOpenSecret(string sn, string cmd)
        {
            // The timestamp is taken from the current local time through DateTimeToLongTimeStamp
            // and sent as its decimal string.
            string timestamp = DBUtility.DateTimeUtil.DateTimeToLongTimeStamp(DateTime.Now).ToString();
            string nonce;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] nonceBytes = new byte[4];
                rng.GetBytes(nonceBytes);
                // The random uint modulo 899999 lies between 0 and 899998, and adding 100000 gives
                // 100000 to 999998, which is always six digits. For example, 1000000 % 899999 is
                // 100001, which becomes nonce 200001.
                nonce = (BitConverter.ToUInt32(nonceBytes, 0) % 899999 + 100000).ToString();
            }
            string sign = aesCrypto(sn, cmd.ToString(), timestamp, nonce);

            return new Model.Alvotix.RegisterResult.OpenSecret()
            {
                nonce = nonce,
                timestamp = timestamp,
                sign = sign,
                sn = sn
            };
        }

        public enum Cmd
        {
            register,
            subscribe_group,
            ping,
            get_timestamp,
            open_door,
            restart_device,
            upgrade_software,
            update_configuration,
            report_device_status,
            excute_service_task

        }

        /// <summary>
        /// Takes the cmd from the request's top-level cmd field, not from openSecret. The sign is
        /// recomputed from the sent serial, timestamp and nonce, then compared case-sensitively and
        /// ordinally, and a null sign never matches.
        /// </summary>
        public static bool checkSecret(Model.Alvotix.RegisterResult.OpenSecret openSecret, string cmd)
        {
            string _timestamp = openSecret.timestamp;
            string _sn = openSecret.sn;
            string _nonce = openSecret.nonce;
            string _sign = openSecret.sign;

            string signTemp = aesCrypto(_sn, cmd, _timestamp, _nonce);
            return string.Equals(_sign, signTemp);
        }
    }
}
