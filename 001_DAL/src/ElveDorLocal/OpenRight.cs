/*
 * Builds the JSON reply a parking-lane controller receives after a plate is read: LED text frames
 * and voice prompts go in rs485_data as "hex2string" entries, and a gpio_data entry of action "on"
 * on "io1" opens the barrier. Small helpers produce default frames, and GetJson is the shared
 * serializer that every path ends in. GetWhiteRight and GetRight decide access for a recognised
 * plate and fill the caller's history record through ref (employee fields, WebSerId). GetRight
 * also keeps the car's in/out record in t_carInOutBefore, asks CalFee for a fee on exit, and
 * reports the outcome through needJF and needBefore. Any exception in those two methods is logged
 * and answered with the default messages and an open barrier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBUtility.LED;
using Newtonsoft.Json;
using DAL;
using DAL.ElveDor;
using Model.ElveDor;
using static Model.ElveDorLocal.Gpio_dataItem;
using System.Web;
using DBUtility;
namespace DAL.ElveDorLocal
{
    /// <summary>
    /// Stateless helper class: every member is static and returns its result through ref
    /// parameters, so callers must pass variables they own and read them after the call.
    /// </summary>
    public class OpenRight
    {
        public static void GetGDDeafult(ref string ledshow1, ref string ledshow2)
        {
            ledshow1 = LedData.SendStrGD(25, 1, 5, "示例公司");
            ledshow2 = LedData.SendStrGD(25, 2, 6, "欢迎您");
        }
        public static void GetGDDeafultJson(ref string json)
        {
            string ledshow1 = "";
            string ledshow2 = "";
            GetGDDeafult(ref ledshow1, ref ledshow2);
            Model.ElveDorLocal.Gpio_dataItem.Root item = new Model.ElveDorLocal.Gpio_dataItem.Root();
            item.error_str = "";
            item.error_num = 0;
            item.gpio_data = new List<Gpio_dataItem1>();
            item.rs485_data = new List<rs485_data1>();
            item.rs485_data.Add(
                new rs485_data1()
                {
                    data = ledshow1,
                    encodetype = "hex2string"
                });
            item.rs485_data.Add(
                new rs485_data1()
                {
                    data = ledshow2,
                    encodetype = "hex2string"
                });
            json = JsonConvert.SerializeObject(item);
        }
        /// <summary>
        /// Returns a fixed hex frame as it stands, with no call to LedData.
        /// </summary>
        public static void GetGDQXDeafult(ref string ledshow1)
        {
            ledshow1 = "AA550164002100010FF537AF";
        }
        /// <summary>
        /// Same envelope as GetGDDeafultJson but with the single fixed frame from GetGDQXDeafult,
        /// again without any gpio action.
        /// </summary>
        public static void GetGDQXDeafultJson(ref string json)
        {
            string ledshow1 = "";
            GetGDQXDeafult(ref ledshow1);
            Model.ElveDorLocal.Gpio_dataItem.Root item = new Model.ElveDorLocal.Gpio_dataItem.Root();
            item.error_str = "";
            item.error_num = 0;
            item.gpio_data = new List<Gpio_dataItem1>();
            item.rs485_data = new List<rs485_data1>();
            item.rs485_data.Add(
                new rs485_data1()
                {
                    data = ledshow1,
                    encodetype = "hex2string"
                });
            json = JsonConvert.SerializeObject(item);
        }
        /// <summary>
        /// Convenience overload that passes a null device, which always falls through to the
        /// default greeting frames.
        /// </summary>
        public static void GetGDQXDeafultJson111(ref string json)
        {
            GetGDQXDeafultJson111(ref json, null);
        }
        /// <summary>
        /// Chooses the display text from the device: with no device, or when the park lookup fails
        /// or the lane is not an entry lane (inout other than 0), the default greeting is used.
        /// Only an entry lane with a found park gets a greeting plus the remaining-space count.
        /// Either way exactly two rs485 entries are emitted and no gpio action.
        /// </summary>
        public static void GetGDQXDeafultJson111(ref string json, Model.ElveDor.tb_iocar_dev devInfo)
        {
            string ledshow1 = "";
            string ledshow2 = "";
            if (devInfo == null)
            {
                GetGDDeafult(ref ledshow1, ref ledshow2);
            }
            else
            {
                
                // Park data is looked up in the device's own database (DBName) by the device's
                // park_id; a null result selects the default frames.
                Model.AllCategory park = ParkCarDetail.GetPark(devInfo.DBName, devInfo.park_id);
                if (park != null && devInfo.inout == 0)
                {
                    ledshow1 = LedData.SendStrGD(25, 1, 5, "示例公司欢迎您");
                    // LCLTotal is the value printed as remaining spaces, for example 12 gives the
                    // text 剩余车位12; no clamp is applied, so a negative count is printed as it is.
                    ledshow2 = LedData.SendStrGD(25, 2, 6, string.Format("剩余车位{0}", park.LCLTotal));
                }
                else
                {
                    GetGDDeafult(ref ledshow1, ref  ledshow2);
                }

            }
            Model.ElveDorLocal.Gpio_dataItem.Root item = new Model.ElveDorLocal.Gpio_dataItem.Root();
            item.error_str = "";
            item.error_num = 0;
            item.gpio_data = new List<Gpio_dataItem1>();
            item.rs485_data = new List<rs485_data1>();
            item.rs485_data.Add(
                new rs485_data1()
                {
                    data = ledshow1,
                    encodetype = "hex2string"
                });
            item.rs485_data.Add(
                new rs485_data1()
                {
                    data = ledshow2,
                    encodetype = "hex2string"
                });
            json = JsonConvert.SerializeObject(item);
        }
        /// <summary>
        /// Default two-line idle text built with SendStrLS; GetRight and GetWhiteRight load these
        /// before any decision so their catch blocks always have frames to send.
        /// </summary>
        public static void GetDeafult(ref string ledshow1, ref string ledshow2)
        {
            ledshow1 = LedData.SendStrLS(27, 1, 13, "示例公司", "");
            ledshow2 = LedData.SendStrLS(27, 2, 14, "欢迎您", "");
        }
        /// <summary>
        /// Default welcome voice prompt, used together with GetDeafult as the fallback audio.
        /// </summary>
        public static void GetDeafultVoic(ref string context)
        {
            context = LedData.SendVoicStrLS(22, 12, "", "欢迎光临");
        }
        /// <summary>
        /// Overload with no gpio action, so replies built through it never open the barrier.
        /// </summary>
        public static void GetJson(ref string json, string led1, string led2, string voice)
        {
            GetJson(ref json, led1, led2, voice, null);
        }
        public static void GetJson(ref string json, string led1, string led2, string voice, Gpio_dataItem1 openAction)
        {
            Model.ElveDorLocal.Gpio_dataItem.Root item = new Model.ElveDorLocal.Gpio_dataItem.Root();
            item.error_str = "";
            item.error_num = 0;
            item.gpio_data = new List<Gpio_dataItem1>();
            item.rs485_data = new List<rs485_data1>();
            // Empty or whitespace frames are dropped instead of sent, so a caller can leave a line
            // as "" to keep what the display already shows; for example led1 "" with led2 and
            // voice set yields two rs485 entries.
            if (!string.IsNullOrWhiteSpace(led1))
            {
                item.rs485_data.Add(
                    new rs485_data1()
                    {
                        data = led1,
                        encodetype = "hex2string"
                    });
            }
            if (!string.IsNullOrWhiteSpace(led2))
            {
                item.rs485_data.Add(
                    new rs485_data1()
                    {
                        data = led2,
                        encodetype = "hex2string"
                    });
            }
            if (!string.IsNullOrWhiteSpace(voice))
            {
                item.rs485_data.Add(
                   new rs485_data1()
                   {
                       data = voice,
                       encodetype = "hex2string"
                   });
            }
            // The barrier opens only when a gpio item is supplied; every refusal path passes null
            // here.
            if (openAction != null)
            {
                item.gpio_data.Add(openAction);
            }
            json = JsonConvert.SerializeObject(item);
        }
        /// <summary>
        /// Reply for an unregistered device: two LED lines plus a voice prompt, with no gpio
        /// action, so the gate stays closed.
        /// </summary>
        public static void NoDev(ref string responseText)
        {
            Model.ElveDorLocal.Gpio_dataItem.Root item = new Model.ElveDorLocal.Gpio_dataItem.Root();
            item.error_str = "";
            item.error_num = 0;
            item.gpio_data = new List<Gpio_dataItem1>();


            string led1 = "";
            string led2 = "";
            string led3 = "";
            // The frames are built here and sent through the four-argument GetJson, which has no
            // gpio action; that is why the gate stays closed.
            led1 = LedData.SendStrLS(27, 1, 10, "设备未注册", "");
            led2 = LedData.SendStrLS(27, 2, 11, "请联系管理员", "");
            led3 = LedData.SendVoicStrLS(22, 12, "", "未授权");

            GetJson(ref responseText, led1, led2, led3);
        }
       
        /// <summary>
        /// Whitelist-only decision: a null info refuses the car and marks the history record as a
        /// stranger. Any matched info opens io1, sets is_whitelist and copies the employee into
        /// DevregInfo. DevregInfo is passed by ref and changed in place for the caller to store. If
        /// an exception occurs, the gate is opened with the default frames.
        /// </summary>
        public static void GetWhiteRight(Model.tb_iocar_emp info, Model.ElveDor.tb_iocar_dev devInfo, Model.ElveDor.tb_iocar_dev devAll, ref Model.tb_iocar_history DevregInfo, ref string ledVoicJson)
        {
            ledVoicJson = "";

            string led1 = "";
            string led2 = "";
            string led3 = "";

            #region 初始化
            string ledevent1 = "";
            string ledevent2 = "";
            string ledevent3 = "";
            Model.ElveDorLocal.Gpio_dataItem.Root gourp_item = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gourp_item.error_str = "";
            gourp_item.error_num = 0;
            gourp_item.gpio_data = new List<Gpio_dataItem1>();
            Gpio_dataItem1 gpio_event = null;

            try
            {
                // Next(100, 1000) yields 100–999, always three digits, so the random part of
                // WebSerId has a fixed width between the timestamp and EmpID.
                Random r = new Random();
                int mis = r.Next(100, 1000);


                // Defaults are loaded first so the catch block can still answer with valid frames
                // if anything later throws.
                GetDeafult(ref led1, ref led2);
                GetDeafultVoic(ref led3);
                // No matching employee record: the car is refused with no gpio item, and the
                // history is tagged with the stranger markers EmpID -99 and Gonghao "Stranger"
                // instead of an employee.
                if (info == null)
                {
                    ledevent1 = LedData.SendStrLS(27, 1, 10, "外来车辆禁止入内", DevregInfo.CarPlate);
                    ledevent2 = LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                    ledevent3 = LedData.SendVoicStrLS(22, 12, "", "内部车场");

                    DevregInfo.EmpID = -99;
                    DevregInfo.Name = "陌生人";
                    DevregInfo.Gonghao = "Stranger";
                }
                else
                    #endregion
                {
                    #region 正常处理

                    // WebSerId is made by joining text, not by adding numbers: timestamp text,
                    // then the three random digits, then EmpID. For example "1700000000" + "345" +
                    // "12" gives 170000000034512. If the joined digits exceed the long range,
                    // long.Parse throws and the catch path opens the gate with the defaults.
                    long webserid = long.Parse(DateTimeUtil.DateTimeToTimeStamp(DevregInfo.ioTime).ToString() + mis.ToString() + info.EmpID.ToString());

                    DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.ElveDorDebug.ToString(), "GetWhiteRight-CarPlate:" + DevregInfo.CarPlate);

                    string context1 = "欢迎光临";
                    string context2 = "VIP车辆";

                    ledevent1 = LedData.SendStrLS(27, 1, 10, context1, DevregInfo.CarPlate);
                    ledevent2 = LedData.SendStrLS(27, 2, 11, context2, DevregInfo.CarPlate);
                    ledevent3 = LedData.SendVoicStrLSChePai(22, 12, DevregInfo.CarPlate);//语音
                    // The only gpio item in this method's normal path; it is created only for a
                    // matched employee.
                    gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };
                    DevregInfo.is_whitelist = 1;

                    DevregInfo.EmpID = info.EmpID;
                    DevregInfo.Name = info.Name;
                    DevregInfo.Gonghao = info.Gonghao;

                    DevregInfo.WebSerId = webserid.ToString();
                    #endregion
                }
                // Both branches end here; ledevent frames that were never set stay "" and are
                // skipped by GetJson.
                GetJson(ref ledVoicJson, ledevent1, ledevent2, ledevent3, gpio_event);
            }
            catch (Exception err)
            {
                // Any failure is logged with its stack trace and then answered with the default
                // frames and an open io1, so an error in this method lets the car through.
                DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.ElveDorDebug.ToString(), "白名单通行权限异常:" + err.Message + err.StackTrace);
                gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };
                GetJson(ref ledVoicJson, led1, led2, led3, gpio_event);
            }
        }
        /// <summary>
        /// Full access decision for a plate on a lane. needBefore reports the outcome: -1 refused,
        /// 0 answered with no in/out record, 1 entry recorded, 2 exit handled. needJF true means
        /// payment is expected. DevregInfo is filled in place, and ledVoicJson carries the reply.
        /// Checks run in order (stranger, park permission, expiry, car type, capacity), and each
        /// refusal returns early. Only the temporary/staff types reach the t_carInOutBefore
        /// bookkeeping and fee calculation.
        /// </summary>
        public static void GetRight(Model.tb_iocar_emp info, Model.ElveDor.tb_iocar_dev devInfo, Model.ElveDor.tb_iocar_dev devAll, ref Model.tb_iocar_history DevregInfo, ref string ledVoicJson, ref bool needJF, ref int needBefore)
        {
            // Both out values are reset first, so an early return leaves needBefore at its refusal
            // value or 0. needJF is not reset here, so it keeps whatever the caller passed in
            // until a branch assigns it.
            ledVoicJson = "";
            needBefore = 0;
            #region 初始化

            Model.ElveDorLocal.Gpio_dataItem.Root item = new Model.ElveDorLocal.Gpio_dataItem.Root();
            item.error_str = "";
            item.error_num = 0;
            item.gpio_data = new List<Gpio_dataItem1>();
            Gpio_dataItem1 gpio_event = null;

            string led1 = "";
            string led2 = "";
            string led3 = "";

            #endregion
            try
            {
                Random r = new Random();
                int mis = r.Next(100, 1000);

                long webserid = 0;

                GetDeafult(ref led1, ref led2);
                GetDeafultVoic(ref led3);

                // This snapshot of the three default frames is serialised without the error fields
                // or gpio list and saved as ledVoicAfterJson on new or updated in/out records.
                Model.ElveDorLocal.Gpio_dataItem.Root root = new Model.ElveDorLocal.Gpio_dataItem.Root();
                root.rs485_data = new List<rs485_data1>();
                root.rs485_data.Add(
                    new rs485_data1()
                    {
                        data = led1,
                        encodetype = "hex2string"
                    });
                root.rs485_data.Add(
                    new rs485_data1()
                    {
                        data = led2,
                        encodetype = "hex2string"
                    });
                root.rs485_data.Add(
                   new rs485_data1()
                   {
                       data = led3,
                       encodetype = "hex2string"
                   });
                string GourpItem1 = "";
                string GourpItem2 = "";
                GourpItem2 = JsonConvert.SerializeObject(root);
                string ledevent1 = "";
                string ledevent2 = "";
                string ledevent3 = "";
                //1、未知车
                if (info == null)
                {
                    // Unknown plate: the refusal is sent with the still-null gpio_event. WebSerId
                    // here is only timestamp plus random digits, because there is no EmpID to
                    // append.
                    ledevent1 = LedData.SendStrLS(27, 1, 10, "外来车辆禁止入内", DevregInfo.CarPlate);
                    ledevent2 = LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                    ledevent3 = LedData.SendVoicStrLS(22, 12, "", "此车无权限");
                    // -1 tells the caller the car was refused, and no in/out record is written on
                    // this path.
                    needBefore = -1;

                    GetJson(ref ledVoicJson, ledevent1, ledevent2, ledevent3, gpio_event);

                    DevregInfo.WebSerId = DateTimeUtil.DateTimeToTimeStamp(DevregInfo.ioTime).ToString() + mis.ToString();
                    DevregInfo.EmpID = -99;
                    DevregInfo.Name = "陌生人";
                    DevregInfo.Gonghao = "Stranger";
                }
                else //2、已登记车辆
                {
                    #region 已登记车辆
                    // Same concatenated id scheme as GetWhiteRight; the value is later reused as
                    // the prefix of inID and outID, so it must stay parseable as a long.
                    webserid = long.Parse(DateTimeUtil.DateTimeToTimeStamp(DevregInfo.ioTime).ToString() + mis.ToString() + info.EmpID.ToString());

                    DevregInfo.EmpID = info.EmpID;
                    DevregInfo.Name = info.Name;
                    DevregInfo.Gonghao = info.Gonghao;
                    DevregInfo.WebSerId = webserid.ToString();

                    #region 1、通用 权限认证相关
                    //（1）车场无权限 判定
                    if (devAll.park_code != "" && info.ParkTypeIDS != "")
                    {
                        #region
                        // Park permission needs an exact match of park_code against one
                        // comma-separated entry. For example ParkTypeIDS "A01,B02" admits
                        // park_code "B02", but "A01, B02" does not, because the entry keeps its
                        // leading space. The check is skipped entirely when either value is "".
                        if (!info.ParkTypeIDS.Split(',').Contains(devAll.park_code))
                        {
                            ledevent1 = LedData.SendStrLS(27, 1, 10, "该车场无权限", DevregInfo.CarPlate);
                            ledevent2 = LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            ledevent3 = LedData.SendVoicStrLS(22, 12, "", "此车无权限");
                         
                            GetJson(ref ledVoicJson, ledevent1, ledevent2, ledevent3, gpio_event);
                            needBefore = -1;
                            return;
                        }
                        #endregion
                    }

                    //（2）已过有效期判定
                    if (info.Status <= 0 || System.DateTime.Today > info.EndDate)
                    {
                        // Expired when Status is 0 or below, or when today is after EndDate. Today
                        // is midnight, so a midnight EndDate still admits the car for that whole
                        // day and refuses it from the next day.
                        ledevent1 = LedData.SendStrLS(27, 1, 10, "已过期无权限", DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent3 = LedData.SendVoicStrLS(22, 12, "", "已过期");
                        GetJson(ref ledVoicJson, ledevent1, ledevent2, ledevent3, gpio_event);
                        needBefore = -1;
                        return;
                    } 
                    #endregion

                   
                    #region 2、特殊认证
                    //（1）月租车、贵宾车、公司车、特殊车辆。不为车位满，不为无权限，不为黑名单、不为
                    if (info.chepaitype == "月租车")
                    {
                        // Monthly, guest, company and VIP types open io1 immediately and leave
                        // needBefore at 0, so the method returns at the needBefore check below
                        // without writing any in/out record or computing a fee. The voice prompt
                        // depends only on the lane direction: inout 1 gives the farewell and any
                        // other value the welcome.
                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, "月租车", DevregInfo.CarPlate);
                        ledevent3 = LedData.SendVoicStrLS(22, 12, "", devAll.inout == 1 ? "一路平安" : "欢迎光临");
                        gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };  //直接开闸
                     
                    }
                    else if (info.chepaitype == "贵宾车")
                    {
                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, "贵宾车", DevregInfo.CarPlate);
                        ledevent3 = LedData.SendVoicStrLS(22, 12, "", devAll.inout == 1 ? "一路平安" : "欢迎光临");
                        gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };  //直接开闸
                 
                    }
                    else if (info.chepaitype == "公司车辆" || info.chepaitype == "公司车")
                    {
                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, "公司车辆", DevregInfo.CarPlate);
                        ledevent3 = LedData.SendVoicStrLS(22, 12, "", devAll.inout == 1 ? "一路平安" : "欢迎光临");
                        gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };  //直接开闸
                      
                    }
                    else if (info.chepaitype == "VIP车")
                    {
                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, "VIP车", DevregInfo.CarPlate);
                        ledevent3 = LedData.SendVoicStrLS(22, 12, "", devAll.inout == 1 ? "一路平安" : "欢迎光临");
                        gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };  //直接开闸
                   
                    }
                    else if (info.chepaitype == "白名单")
                    {
                        // Whitelist opens like the VIP type and shows the same VIP text, and it
                        // also flags the history record through is_whitelist.
                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, "VIP车", DevregInfo.CarPlate);//白名单
                        ledevent3 = LedData.SendVoicStrLS(22, 12, "", devAll.inout == 1 ? "一路平安" : "欢迎光临");
                        gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };  //直接开闸
                        DevregInfo.is_whitelist = 1;
                    }                                                        
                    else if (info.chepaitype == "黑名单")
                    {
                        // Blacklist sets no gpio item and leaves needBefore at 0, so the refusal
                        // is returned by the needBefore check below.
                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, "黑名单禁止通行", DevregInfo.CarPlate);
                        ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "黑名单");
                        DevregInfo.is_whitelist = 0;
                    }
                    #endregion
                    #region 2、临时车、员工车
                    //(4)临时车辆、员工车辆
                    else if (info.chepaitype == "其他车辆" || info.chepaitype == "其他" || info.chepaitype.Trim() == "" ||
                        info.chepaitype == "临时车辆" || info.chepaitype == "临时车"
                        || info.chepaitype == "员工车辆" || info.chepaitype == "员工车"
                        )
                    {
                        //出
                        if (devAll.inout == 1)
                        {
                            // Temporary and staff types, including a blank type, are the only ones
                            // billed. On exit the method flags payment (needJF) and sets
                            // needBefore 2, which lets execution reach the fee section below.
                            ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            ledevent2 = LedData.SendStrLS(27, 2, 11, "请缴费", DevregInfo.CarPlate, "OpenRight1");
                            ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "请缴费");
                            needJF = true;
                            needBefore = 2;
                        }
                        else  //进
                        {                          
                            // Entry for a temporary or staff car: the welcome frames are prepared,
                            // and needBefore 1 routes the method into the entry-record branch
                            // further down.
                            ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            ledevent2 = LedData.SendStrLS(27, 2, 11, "员工车辆", DevregInfo.CarPlate);;
                            ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "欢迎光临");
                            needBefore = 1;
                            #region  临时车、员工车在进的处理  检测车场状态
                            // SetPark is called with +1 when inout is 0 and -1 otherwise; in this
                            // entry branch a lane with inout 0 therefore counts one more parked
                            // car before the fullness check.
                            Model.AllCategory park_new = ParkCarDetail.SetPark(devInfo.DBName, devAll.park_id, DevregInfo.CarPlate, DevregInfo.ioTime, devAll.inout == 0 ? 1 : -1);
                            // A negative LCLTotal after counting this car means the park is full.
                            // For example, 100 spaces with 100 already used leaves -1. needBefore
                            // goes back to 0 and gpio_event to null, so the car is refused at the
                            // needBefore check and no entry record is written.
                            if (park_new != null && park_new.LCLTotal < 0)
                            {
                                ledevent2 = LedData.SendStrLS(27, 2, 11, park_new.CategoryName + "车位已满", DevregInfo.CarPlate);
                                ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "车位已满");
                                needBefore = 0;
                                gpio_event = null;//不再开闸。

                                // Building the log text is wrapped separately, so a formatting
                                // failure is only logged and does not turn the refusal into the
                                // outer catch block, which would open the gate.
                                try
                                {
                                    string err = string.Format("车场-{0}，总车位：{1}，已停车位：{2}，剩余车位：{3},车位已满，车牌号:{4},进入时间：{5}"
                              , park_new.CategoryName
                              , park_new.CLTotal
                              , park_new.ZCLTotal
                              , park_new.LCLTotal
                              , DevregInfo.CarPlate
                              , DevregInfo.ioTime.ToString("yyyy-MM-dd HH:mm:ss")
                              );
                                    DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.ElveDorDebug.ToString(), "OpenRight-" + err);

                                }
                                catch (Exception err)
                                {
                                    DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.ElveDorDebug.ToString(), "OpenRight-emptMsg处理异常:" + err.Message);
                                }
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // Any other type string is refused without a gpio item and returned at the
                        // needBefore check.
                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledevent2 = LedData.SendStrLS(27, 2, 11, "无效车辆类型", DevregInfo.CarPlate);
                        ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "禁止通行");

                    }


                    #endregion

                    #region 返回led console 语音数据,确认开闸信息等
                    // needBefore 0 covers every direct-open type, the blacklist, an unknown type
                    // and a full park; they all end here with whatever gpio_event their branch
                    // left.
                    if (needBefore == 0)
                    {
                        GetJson(ref ledVoicJson, ledevent1, ledevent2, ledevent3, gpio_event);
                        return;
                    }
                    #endregion

                    #region 调用web计费接口

                    #region 车在入场记录表的时间    如果没发现车在出口进入则 进入记录最近有时间 设置为null
                    // The in/out table lives in the device's database (DBName), and the lookup
                    // returns only the most recent row for this plate.
                    t_carInOutBefore _car_inout = new t_carInOutBefore(devInfo.DBName);
                    Model.ElveDor.t_carInOutBefore car_last_model = _car_inout.GetLastModel(DevregInfo.CarPlate);
                    // Dates at or before this value are treated as unset, so comparisons against
                    // it stand in for "has a time".
                    DateTime cc00 = new DateTime(2000, 1, 1);
                    if (car_last_model != null)
                    {
                        // A previous row that is already paid (it has a payTime and both order
                        // ids) is dropped, so this pass opens a new session instead of reusing a
                        // settled one.
                        if (car_last_model.payTime > cc00 && !string.IsNullOrWhiteSpace(car_last_model.order_id) && !string.IsNullOrWhiteSpace(car_last_model.outer_order_id))
                        {
                            car_last_model = null;
                        }
                        else
                        {
                            // 说明 这个是出场数据 并且没有进场数据  人临时通过的数据
                            if (devAll.inout == 1 && string.IsNullOrWhiteSpace(car_last_model.inIDStr) && car_last_model.outTime > cc00)
                            {                            
                                // On exit, a previous row that has an exit time but no entry id
                                // was an exit-only pass, so it is also ignored.
                                car_last_model = null;
                            }
                            //还是 离开的时间1小时 ，
                            else if (devAll.inout == 1 && !string.IsNullOrWhiteSpace(car_last_model.outIDStr) && car_last_model.outTime > cc00)
                            {
                                #region
                                // A previous exit more than one hour before this read is treated
                                // as finished; a newer one is reused. For example, an exit at
                                // 10:00 read again at 10:40 gives 0.67 hours and is kept, while at
                                // 11:30 it gives 1.5 hours and is dropped. A null outTime fails
                                // the comparison above and never reaches this step.
                                TimeSpan time_span = new TimeSpan(DevregInfo.ioTime.Ticks - car_last_model.outTime.Value.Ticks);
                                double hours = time_span.TotalHours;
                                if (hours > 1)
                                {
                                    car_last_model = null;
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion

                   
                    // The new or updated in/out row always carries the employee identity copied
                    // from info.
                    Model.ElveDor.t_carInOutBefore car_model_info = new Model.ElveDor.t_carInOutBefore();
                    car_model_info.EmpID = info.EmpID;
                    car_model_info.Name = info.Name;
                    car_model_info.Gonghao = info.Gonghao;

                    #region 出
                    if (devAll.inout == 1)
                    {
                        needBefore = 2;
                        car_model_info.cam_id_out = devInfo.cam_id;
                        // The row id is the WebSerId digits followed by "1", for example
                        // 170000000034512 becomes 1700000000345121. This adds a digit, so it can
                        // overflow the long range sooner than WebSerId itself.
                        car_model_info.outID = long.Parse(webserid.ToString()+"1");
                        #region
                        if (car_last_model == null) //没找到 进场 记录
                        {
                            ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            if (needJF)//欠费
                            {
                                ledevent2 = LedData.SendStrLS(27, 2, 11, "员工车辆", DevregInfo.CarPlate);
                            }
                            else
                            {
                                ledevent2 = LedData.SendStrLS(27, 2, 11, "一路平安", DevregInfo.CarPlate);
                            }
                            ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "一路平安");
                            gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };
                            GetJson(ref GourpItem1, ledevent1, ledevent2, ledevent3, gpio_event);
                           
                            // The same JSON goes back to the caller and is also stored on the row
                            // as the "before" reply; the default snapshot is saved as the "after"
                            // reply.
                            ledVoicJson = car_model_info.ledVoicBeforeJson = GourpItem1;

                            car_model_info.outIDStr = car_model_info.outID.ToString();
                            car_model_info.outTime = DevregInfo.ioTime;
                            car_model_info.outLaneId = devAll.lane_code;
                            car_model_info.parkingId = devAll.park_code;
                            car_model_info.plateNumber = DevregInfo.CarPlate;
                            car_model_info.addtime2 = System.DateTime.Now;

                            car_model_info.ledVoicAfterJson = GourpItem2;
                            _car_inout.Add(car_model_info);
                        }
                        else
                        {
                            // Reusing the previous row: its identity and entry fields are copied
                            // so that Update overwrites that same ID instead of inserting a new
                            // row.
                            car_model_info.addtime1 = car_last_model.addtime1;
                            car_model_info.addtime2 = DateTime.Now;
                            car_model_info.cam_id_in = car_last_model.cam_id_in;
                            car_model_info.outTime = DevregInfo.ioTime;
                            car_model_info.plateNumber = DevregInfo.CarPlate;

                            // A row that already had an exit (a repeat read within the hour) is
                            // passed to CalFee.Deleted with its plate and ID before the row is
                            // reused.
                            if (!string.IsNullOrWhiteSpace(car_last_model.outIDStr))
                            {
                                CalFee.Deleted(devInfo.DBName, car_last_model.plateNumber, car_last_model.ID);
                            }

                            #region
                            car_model_info.cam_id_in = devInfo.cam_id;//临时修改
                                car_model_info.ID = car_last_model.ID;
                                car_model_info.inID = car_last_model.inID;
                                car_model_info.inIDStr = car_last_model.inIDStr;
                                car_model_info.inTime = car_last_model.inTime;
                                car_model_info.inLaneId = car_last_model.inLaneId;
                                car_model_info.parkingId = car_last_model.parkingId;
                                car_model_info.plateNumber = car_last_model.plateNumber;
                                car_model_info.token = devInfo.token;
                                car_model_info.outIDStr = car_model_info.outID.ToString();
                                car_model_info.outTime = DevregInfo.ioTime;
                                car_model_info.outLaneId = devAll.lane_code;
                                car_model_info.parkingId = devAll.park_code;
                                car_model_info.plateNumber = DevregInfo.CarPlate;




                                // The row is updated before the free-pass and fee checks run, so
                                // values assigned to car_model_info after this call are not part
                                // of this Update.
                                _car_inout.Update(car_model_info);

                                #region 处理免进免出权限判断,未拒绝狀態
                                // For one WebCustom setting, CalFee.HasMJF can grant a free exit;
                                // it only changes the in-memory applayMF value that the next check
                                // reads.
                                if (DBUtility.Util.WebCustom == Model.WebCustom.一威橙科技.ToString() && CalFee.HasMJF(devInfo.DBName, car_model_info))
                                {
                                    car_last_model.applayMF = "审核通过";
                                }

                                // An approved free pass opens io1 with the single-exemption text
                                // and clears needJF, so the fee lookup is skipped.
                                if (car_last_model.applayMF == "审核通过")
                                {
                                    ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                                    ledevent2 = LedData.SendStrLS(27, 2, 11, "单次免缴费车辆", DevregInfo.CarPlate);
                                    ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "一路平安");
                                    gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };
                                    GetJson(ref GourpItem1, ledevent1, ledevent2, ledevent3, gpio_event);
                                    ledVoicJson = car_model_info.ledVoicBeforeJson = GourpItem1;
                                    needJF = false;
                                }
                                else
                                {
                                    #region 后续计算逻辑
                                    // When HasInOut returns true, GetFee is not called and item1
                                    // keeps its freshly constructed values, so the fee branch is
                                    // taken only if those report a positive fee.
                                    bool isQX = CalFee.HasInOut(devInfo.DBName, car_model_info);//是白名单
                                    Model.ElveDorLocal.Gpio_dataItem.Root_feeCal item1 = new Model.ElveDorLocal.Gpio_dataItem.Root_feeCal();

                                    if (!isQX)
                                    {
                                        item1 = CalFee.GetFee(devInfo.DBName, car_last_model.plateNumber, car_model_info.outTime.Value);
                                    }
                                    // Only a fee lookup with no error and a positive fee blocks
                                    // the gate; an error result or a zero fee falls through to the
                                    // open branch below.
                                    if (item1.error_num == 0 && item1.fee > 0)
                                    {
                                        // The fee text is trimmed only when its string splits into
                                        // exactly two parts with the fraction "0". For example
                                        // "5.0" shows 5元, while "5.5" or "5.00" are shown
                                        // unchanged. ToString follows the current culture, so with
                                        // a comma separator nothing is split.
                                        string[] money = item1.fee.ToString().Split('.');
                                        string feeLedContext = "";
                                        if (money.Length == 2 && money[1] == "0")
                                        {
                                            feeLedContext = string.Format("{0}元", money[0]);
                                        }
                                        else
                                        {
                                            feeLedContext = string.Format("{0}元", item1.fee);
                                        }
                                        ledevent2 = LedData.SendStrLS(27, 2, 14, string.Format("请缴费{0}", feeLedContext), DevregInfo.CarPlate, "OpenRight2");
                                        // The fee frame is sent without a gpio item; the gate
                                        // stays closed and needJF tells the caller payment is due.
                                        gpio_event = null;
                                        ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "请缴费");

                                        GetJson(ref GourpItem1, ledevent1, ledevent2, ledevent3, gpio_event);

                                        ledVoicJson = car_model_info.ledVoicBeforeJson = GourpItem1;
                                        needJF = true;
                                        car_model_info.totalFee = item1.fee;
                                    }
                                    else
                                    {
                                        ledevent1 = LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                                        if (needJF)//员工车辆
                                        {
                                            ledevent2 = LedData.SendStrLS(27, 2, 11, "员工车辆", DevregInfo.CarPlate);
                                        }
                                        ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "一路平安");
                                        gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };
                                        GetJson(ref GourpItem1, ledevent1, ledevent2, ledevent3, gpio_event);
                                        ledVoicJson = car_model_info.ledVoicBeforeJson = GourpItem1;
                                        needJF = false;
                                    }
                                    #endregion                                   
                                } 
                                #endregion
                            #endregion
                        } 
                        #endregion
                    }
                    else// 进
                    {
                        // Entry uses the same id scheme as exit: WebSerId digits plus a trailing
                        // "1".
                        car_model_info.inID = long.Parse(webserid.ToString() + "1");
                        #region
                        ledevent3 = LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "欢迎光临");
                        gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };
                        // The LED lines are the ones set in the entry branch above; only the voice
                        // prompt is replaced before opening io1.
                        GetJson(ref GourpItem1, ledevent1, ledevent2, ledevent3, gpio_event);


                        ledVoicJson = car_model_info.ledVoicBeforeJson = GourpItem1;

                        car_model_info.inIDStr = car_model_info.inID.ToString();
                        car_model_info.inTime = DevregInfo.ioTime;
                        car_model_info.inLaneId = devAll.lane_code;
                        car_model_info.parkingId = devAll.park_code;
                        car_model_info.plateNumber = DevregInfo.CarPlate;
                        car_model_info.token = devInfo.token;

                        car_model_info.addtime1 = System.DateTime.Now;
                        car_model_info.ledVoicAfterJson = GourpItem2;
                        _car_inout.Add(car_model_info);
                        // Set again after the insert so the caller sees 1 (entry recorded) even
                        // though the entry branch had already set it.
                        needBefore = 1;
                        #endregion
                    }

                    #endregion

                   
                    #endregion
                    
                    #endregion
                }
            }
            catch (Exception err)
            {
                // Any exception in the decision or the bookkeeping, including id parsing and
                // database calls, is logged with its stack trace. The method then answers with the
                // default frames and an open io1, so a failure lets the car through, and
                // needBefore and needJF keep whatever they held when the exception occurred.
                DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.ElveDorDebug.ToString(), "通行权限异常:" + err.Message + err.StackTrace);
                gpio_event = new Gpio_dataItem1() { action = "on", ionum = "io1" };
                GetJson(ref ledVoicJson, led1, led2, led3, gpio_event);
            }
        }



    }
}
