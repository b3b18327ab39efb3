/*
 * Builds the JSON replies sent back to a parking-gate device. Each reply is a Root object whose
 * rs485_data entries are LED and voice frames from the LedData builders, all tagged "hex2string".
 * An optional gpio_data entry switches io1 "on". GetDeafult-style helpers supply default welcome
 * lines, GetJson assembles most replies, and GetRight and GetWhiteRight decide for each passing
 * plate which texts to show, whether to add the io1 action, and which identity to write into the
 * history record. Every method is static and returns its results through ref parameters, so
 * callers read the variables they passed in.
 */
using DBUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DAL.ElveDorLocal
{
    /// <summary>
    /// The class holds no fields, so calls share no state apart from what ParkCarDetail and
    /// DeptInfo keep on their side.
    /// </summary>
    public class OpenRightBS
    {
        /// <summary>
        /// 默认左上角
        /// </summary>
        /// <param name="ledshow1"></param>
        /// <param name="ledshow2"></param>
        public static void GetGDDeafult(Model.ElveDor.tb_iocar_dev devInfo, ref string ledshow1, ref string ledshow2)
        {
            //获取停车场名称
            string rootDeptName = DeptInfo.GetRootDeptName(devInfo);
            //显示在第一行
            ledshow1 = DBUtility.LED.LedData.SendStrGD(25, 1, 5, rootDeptName );
            //显示在底部
            ledshow2 = DBUtility.LED.LedData.SendStrGD(25, 2, 6, "欢迎您");
        }
        /// <summary>
        /// Unlike GetJson, this adds both GD lines unconditionally, even when one of them is empty.
        /// It never adds a gpio entry, so the reply only repaints the display.
        /// </summary>
        public static void GetGDDeafultJson(Model.ElveDor.tb_iocar_dev devInfo, ref string json)
        {
            string ledshow1 = "";
            string ledshow2 = "";
            //默认左上角
            GetGDDeafult(devInfo, ref ledshow1, ref ledshow2);
            // The error fields are fixed at 0 and "" here and in every other builder in this
            // class, so callers cannot tell a denial from a pass by them.
            Model.ElveDorLocal.Gpio_dataItem.Root gpiodata = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gpiodata.error_str = "";
            gpiodata.error_num = 0;
            // Both lists are created even though gpio_data stays empty, so the serialized JSON
            // carries an empty array for it rather than null.
            gpiodata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
            gpiodata.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();

            gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
            {
                data = ledshow1,
                encodetype = "hex2string"
            });
            gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
            {
                data = ledshow2,
                encodetype = "hex2string"
            });

            // The JSON string is the only output; ledshow1 and ledshow2 are local and are not
            // handed back.
            json = Newtonsoft.Json.JsonConvert.SerializeObject(gpiodata);
        }
        /// <summary>
        /// 默认左上角
        /// </summary>
        /// <param name="ledshow1"></param>
        public static void GetGDQXDeafult(ref string ledshow1)
        {
            // The frame is a fixed literal rather than built through LedData, so it does not
            // depend on the device or on any department name.
            ledshow1 = "AA550164002100010FF537AF";
        }
        /// <summary>
        /// Same shape as GetGDDeafultJson but with a single rs485 entry holding the fixed frame.
        /// </summary>
        public static void GetGDQXDeafultJson(ref string json)
        {
            string ledshow1 = "";
            //默认左上角
            GetGDQXDeafult(ref ledshow1);
            Model.ElveDorLocal.Gpio_dataItem.Root gpiodata = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gpiodata.error_str = "";
            gpiodata.error_num = 0;
            gpiodata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
            gpiodata.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();
            gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
            {
                data = ledshow1,
                encodetype = "hex2string"
            });
            
            json = Newtonsoft.Json.JsonConvert.SerializeObject(gpiodata);
        }
        
        /// <summary>
        /// With a null device it falls back to the default GD lines. Otherwise it loads the park
        /// record through ParkCarDetail.GetPark and may show the remaining spaces. For example, an
        /// LCLTotal of 12 produces a second line of "剩余车位12".
        /// </summary>
        public static void GetGDQXDeafultJson111(ref string json,Model.ElveDor.tb_iocar_dev devInfo)
        {
            
            string ledshow1 = "";
            string ledshow2 = "";
            if (devInfo == null)
            {
                //默认左上角
                GetGDDeafult(null, ref ledshow1, ref ledshow2);
            }
            else {
                //获取车场信息单独获取免得影响某些设计更改会引起其他设备麻烦
                Model.AllCategory category = DAL.ElveDorLocal.ParkCarDetail.GetPark(devInfo.DBName, devInfo.park_id);
                // Only a device with inout equal to 0 and a park that was found gets the
                // remaining-space text; any other inout value, or a null category, uses the
                // default lines.
                if (category != null && devInfo.inout == 0)
                {
                    //获取停车场名称
                    string rootDeptName = DeptInfo.GetRootDeptName(devInfo);
                    //显示在第一行
                    ledshow1 = DBUtility.LED.LedData.SendStrGD(25, 1, 5, rootDeptName + "欢迎您");
                    //显示在底部
                    ledshow2 = DBUtility.LED.LedData.SendStrGD(25, 2, 6, string.Format("剩余车位{0}",category.LCLTotal));
                }
                else
                {
                    // The park lookup still ran before this fallback, even though its result is
                    // not used on this path.
                    GetGDDeafult(devInfo, ref ledshow1, ref ledshow2);
                }
            }
            // The reply is assembled the same way in every branch, so both lines are always
            // present even if one builder returned an empty string.
            Model.ElveDorLocal.Gpio_dataItem.Root gpiodata = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gpiodata.error_str = "";
            gpiodata.error_num = 0;
            gpiodata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
            gpiodata.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();
            gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
            {
                data = ledshow1,
                encodetype = "hex2string"
            });
            gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
            {
                data = ledshow2,
                encodetype = "hex2string"
            });
            json = Newtonsoft.Json.JsonConvert.SerializeObject(gpiodata);
        }



        /// <summary>
        /// 默认左上角
        /// </summary>
        /// <param name="ledshow1"></param>
        /// <param name="ledshow2"></param>
        public static void GetDeafult(Model.ElveDor.tb_iocar_dev devInfo, ref string ledshow1, ref string ledshow2)
        {

            //获取停车场名称
            string rootDeptName = DeptInfo.GetRootDeptName(devInfo);
            //显示在第一行
            ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 13, rootDeptName, "");
            //显示在底部
            ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 14, "欢迎您", "");



        }
        /// <summary>
        /// 欢迎光临
        /// </summary>
        /// <param name="context"></param>
        public static void GetDeafultVoic(ref string context)
        {
            // GetRight and GetWhiteRight below call OpenRight.GetDeafultVoic rather than this
            // method.
            context = DBUtility.LED.LedData.SendVoicStrLS(22, 12, "", "欢迎光临");
        }
        /// <summary>
        /// 获取Json
        /// </summary>
        /// <param name="json"></param>
        /// <param name="voice"></param>
        public static void GetJson(ref string json, string led1, string led2, string voice)
        {
            // Passing null for openAction means the reply carries no gpio entry, so io1 is not
            // switched.
            GetJson(ref json, led1, led2, voice, null);
        }
        /// <summary>
        /// Entries are appended in the fixed order led1, led2, voice, then the gpio action. Callers
        /// that pass every value, like NoDev, get three rs485 entries and an empty gpio_data list.
        /// </summary>
        public static void GetJson(ref string json, string led1, string led2, string voice, Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1 openAction)
        {
            Model.ElveDorLocal.Gpio_dataItem.Root gpiodata = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gpiodata.error_str = "";
            gpiodata.error_num = 0;
            gpiodata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
            gpiodata.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();
            // A null or whitespace-only frame is skipped rather than sent empty. The entries that
            // remain keep their relative order.
            if (!string.IsNullOrWhiteSpace(led1))
            {
                gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
                {
                    data = led1,
                    encodetype = "hex2string"
                });
            }
            if (!string.IsNullOrWhiteSpace(led2))
            {
                gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
                {
                    data = led2,
                    encodetype = "hex2string"
                });
            }
            if (!string.IsNullOrWhiteSpace(voice))
            {
                gpiodata.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
                {
                    data = voice,
                    encodetype = "hex2string"
                });
            }
            // A single action object is added at most once; the io number and state are whatever
            // the caller put into it.
            if (openAction != null)
            {
                gpiodata.gpio_data.Add(openAction);
            }

            json = Newtonsoft.Json.JsonConvert.SerializeObject(gpiodata);
        }


        public static void NoDev(ref string responseText)
        {
            Model.ElveDorLocal.Gpio_dataItem.Root gpiodata = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gpiodata.error_str = "";
            gpiodata.error_num = 0;
            gpiodata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
            string ledshow1 = "";
            string ledshow2 = "";
            string voice = "";
            // The reply for an unregistered device shows two LS lines and an "未授权" voice frame. It
            // goes through the four-argument GetJson overload, so no gpio action is included.
            ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, "设备未注册", "");
            //显示在底部
            ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "请联系管理员", "");

            voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, "", "未授权");

            GetJson(
                 ref responseText,
                 ledshow1,
                 ledshow2,
                 voice);
        }
        /// <summary>
        /// 获取白名单权限
        /// </summary>
        /// <param name="info"></param>
        /// <param name="devInfo"></param>
        /// <param name="devAll"></param>
        /// <param name="DevregInfo"></param>
        /// <param name="ledVoicJson"></param>
        public static void GetWhiteRight(Model.tb_iocar_emp info, Model.ElveDor.tb_iocar_dev devInfo, Model.ElveDor.tb_iocar_dev devAll, ref Model.tb_iocar_history DevregInfo, ref string ledVoicJson)
        {
            // The output is cleared first, so if the method ever returned without building a
            // reply, the caller would see an empty string rather than a stale one.
            ledVoicJson = "";
            string ledshow1 = "";
            string ledshow2 = "";
            string voice = "";
            string ledRight1 = "";
            string ledRight2 = "";
            string voiceRight = "";
            Model.ElveDorLocal.Gpio_dataItem.Root gpiodata = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gpiodata.error_str = "";
            gpiodata.error_num = 0;
            gpiodata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
            // openAction stays null on the stranger path, so only a matched record or the
            // exception path switches io1.
            Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1 openAction = null;
            try
            {
                //为了防止webserid重复
                int ranNum = new Random().Next(100, 1000);
                //欢迎光临
                GetDeafult(devInfo, ref ledshow1, ref ledshow2);
                // The default welcome lines and voice are prepared before any check. Only the
                // catch block uses them, so it still has something to display.
                OpenRight.GetDeafultVoic(ref voice);
                //无记录权限检测
                if (info == null)
                {
                    // With no employee record, the plate is shown under a no-entry line and no
                    // action is added. DevregInfo must be non-null here because its CarPlate is
                    // read.
                    ledRight1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, "外来车辆禁止入内", DevregInfo.CarPlate);
                    ledRight2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                    voiceRight = DBUtility.LED.LedData.SendVoicStrLS(22, 12, "", "内部车场");
                    // The fixed stranger markers (EmpID -99, "陌生人", "Stranger") are written into
                    // the history record the caller passed by ref.
                    DevregInfo.EmpID = -99;
                    DevregInfo.Name = "陌生人";
                    DevregInfo.Gonghao = "Stranger";
                }
                else
                {
                    // The id is built as text by joining the timestamp of ioTime, a three-digit
                    // random number (100 to 999) and EmpID, then parsed back. For example, 1000,
                    // 457 and 12 give 100045712. If the joined digits exceed the range of long,
                    // long.Parse throws and the catch block runs.
                    long webSerId = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(DevregInfo.ioTime).ToString() + ranNum.ToString() + info.EmpID.ToString());
                    ledRight1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, "欢迎光临", DevregInfo.CarPlate);
                    ledRight2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "VIP车辆", DevregInfo.CarPlate);
                    voiceRight = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, "欢迎光临");
                    // io1 "on" is the only gpio action any method in this class emits.
                    openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                    {
                        action = "on",
                        ionum = "io1"
                    };
                    // Matched records are flagged as whitelist passes and copy the employee's id,
                    // name and Gonghao into the history record.
                    DevregInfo.is_whitelist = 1;
                    DevregInfo.EmpID = info.EmpID;
                    DevregInfo.Name = info.Name;
                    DevregInfo.Gonghao = info.Gonghao;
                    DevregInfo.WebSerId = webSerId.ToString();
                }
                // On both branches the reply uses the right-specific texts, not the default
                // welcome lines built earlier.
                GetJson(ref ledVoicJson,
                ledRight1,
                ledRight2,
                voiceRight,
                openAction);
            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack trace, and the reply still switches io1
                // on, using the default welcome texts.
                DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.动作记录.ToString(), "白名单通行权限异常:" + ex.Message + ex.StackTrace);
                openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                {
                    action = "on",
                    ionum = "io1"
                };
                GetJson(ref ledVoicJson,
                ledshow1,
                ledshow2,
                voice,
                openAction);
            }
        }
        /// <summary>
        /// 通行权限
        /// </summary>
        /// <param name="info"></param>
        /// <param name="devInfo"></param>
        /// <param name="DevregInfo"></param>
        /// <param name="ledVoicJson"></param>
        public static void GetRight(Model.tb_iocar_emp info, bool hasfk, Model.ElveDor.tb_iocar_dev devInfo, Model.ElveDor.tb_iocar_dev devAll, ref Model.tb_iocar_history DevregInfo, ref string ledVoicJson, ref bool needJF, ref int needBefore)
        {

            // needBefore is reset to 0. Each denial path sets it to -1, builds its own reply and
            // returns; the final GetJson call runs only when it is still 0.
            ledVoicJson = "";
            needBefore = 0;
            Model.ElveDorLocal.Gpio_dataItem.Root gpiodata = new Model.ElveDorLocal.Gpio_dataItem.Root();
            gpiodata.error_str = "";
            gpiodata.error_num = 0;
            gpiodata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
            // A null openAction at the end means the reply repaints the display without switching
            // io1.
            Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1 openAction = null;

            string ledshow1 = "";
            string ledshow2 = "";
            string voice = "";
            try
            {
                //为了防止webserid重复
                int ranNum = new Random().Next(100, 1000);
                long webSerId = 0;
                // hasright only matters on the no-record path, where it separates an accepted
                // visitor from a stranger.
                bool hasright = false;
                //欢迎光临
                GetDeafult(devInfo, ref ledshow1, ref ledshow2);
                // These defaults remain in ledshow1, ledshow2 and voice until a branch overwrites
                // them, so the catch block shows whichever values were set last.
                OpenRight.GetDeafultVoic(ref voice);

                Model.ElveDorLocal.Gpio_dataItem.Root carled = new Model.ElveDorLocal.Gpio_dataItem.Root();

                carled.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();
                carled.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
                {
                    data = ledshow1,
                    encodetype = "hex2string"
                });
                carled.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
                {
                    data = ledshow2,
                    encodetype = "hex2string"
                });
                carled.rs485_data.Add(new Model.ElveDorLocal.Gpio_dataItem.rs485_data1()
                {
                    data = voice,
                    encodetype = "hex2string"
                });
                Newtonsoft.Json.JsonConvert.SerializeObject(carled);
                //如无记录权限
                if (info == null)
                {
                    // The && short-circuits, so the visitor lookup by plate runs only when hasfk
                    // is true.
                    hasright = false;
                    //查访客信息
                    if (hasfk && DAL.EmpInfo.GetEmpFKByChepai(devInfo, DevregInfo.CarPlate))
                    {
                        // The gate action is set before the direction check, so an exit always
                        // opens. An entry can later lose it when the park is full.
                        openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1() { action = "on", ionum = "io1" };
                        //如果是出场
                        if (devAll.inout == 1)
                        {
                            //----访客信息
                            ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "访客车辆", DevregInfo.CarPlate);
                            // The exit reply shows the plate with "访客车辆" and a "一路平安" voice, and
                            // does not touch the space count.
                            voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, "一路平安");
                        }
                        else
                        {
                            //----访客信息
                            ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "访客车辆", DevregInfo.CarPlate);
                            voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, "欢迎光临");

                            //修改车场剩余车位
                            Model.AllCategory category = DAL.ElveDorLocal.ParkCarDetail.SetPark(devInfo.DBName, devAll.park_id, DevregInfo.CarPlate, DevregInfo.ioTime, devAll.inout == 0 ? 1 : -1);
                            // SetPark is passed +1 when inout is 0 and -1 for any other value, and
                            // the full check reads the category it returns. If LCLTotal comes back
                            // as 0 or less, line two and the voice become the full message and
                            // openAction is cleared.
                            if (category != null && category.LCLTotal <= 0)
                            {
                                //---------车位满
                                ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, category.CategoryName + "车位已满", DevregInfo.CarPlate);
                                voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "车位已满");
                                openAction = null;
                            }
                        }
                        // hasright is set even when the park is full, so a visitor turned away for
                        // lack of space is not recorded as a stranger.
                        hasright = true;
                    }

                    // This is reached only without a record and without a visitor match;
                    // openAction is still null at this point.
                    if (!hasright)
                    {
                        //----无信息
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, "外来车辆禁止入内", DevregInfo.CarPlate);
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "此车无权限");
                        // The reply is built here and the method returns, so the shared GetJson
                        // call at the end is skipped for this path.
                        needBefore = -1;
                        GetJson(ref ledVoicJson,
                            ledshow1,
                            ledshow2,
                            voice,
                            openAction);
                        //添加陌生人
                        DevregInfo.EmpID = -99;
                        DevregInfo.Name = "陌生人";
                        DevregInfo.Gonghao = "Stranger";
                        return;
                    }
                }
                else
                {
                    // This follows the same id scheme as GetWhiteRight: timestamp, then the random
                    // three-digit number, then EmpID. A parse failure goes to the catch block.
                    webSerId = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(DevregInfo.ioTime).ToString() + ranNum.ToString() + info.EmpID.ToString());

                    // The identity is written before the park, status and type checks, so even
                    // denied registered vehicles leave their EmpID, name and WebSerId in the
                    // history record.
                    DevregInfo.EmpID = info.EmpID;
                    DevregInfo.Name = info.Name;
                    DevregInfo.Gonghao = info.Gonghao;
                    DevregInfo.WebSerId = webSerId.ToString();


                    //检测是否在车场权限下
                    if (devAll.park_code != "" && info.ParkTypeIDS != "")
                    {
                        // ParkTypeIDS is split on commas and matched exactly. For example, "A1,B2"
                        // admits park code "B2", but "A1, B2" does not, because of the leading
                        // space. When either value is empty, the check is skipped entirely.
                        if (!info.ParkTypeIDS.Split(',').Contains(devAll.park_code))
                        {

                            //----无权限
                            ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, "该车场无权限", DevregInfo.CarPlate);
                            ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "此车无权限");

                            // The denial uses the overload without an action, so io1 stays off.
                            GetJson(ref ledVoicJson,
                             ledshow1,
                             ledshow2,
                             voice);
                            needBefore = -1;
                            return;
                        }
                    }

                    //检测权限是否有效
                    if (info.Status <= 0 || Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd")) > info.EndDate)
                    {
                        //----过期
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, "已过期无权限", DevregInfo.CarPlate);
                        // Reached when Status is 0 or less, or when today's date at midnight is
                        // later than EndDate. An EndDate at midnight of a given day still passes
                        // on that day and fails from the next one.
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "已过期");

                        GetJson(ref ledVoicJson,
                            ledshow1,
                            ledshow2,
                            voice);
                        // needBefore is set only after the reply is built, but the return right
                        // after still prevents the final GetJson call.
                        needBefore = -1;
                        return;
                    }

                    // Types are matched as exact strings. 月租车, 贵宾车, 公司车辆 or 公司车, VIP车 and 白名单 open
                    // io1; 黑名单 does not; any other value falls through to the staff-car branch.
                    // None of the named types changes the park space count.
                    if (info.chepaitype == "月租车")
                    {
                        //----可用信息
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "月租车", DevregInfo.CarPlate);
                        voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, devAll.inout == 1 ? "一路平安" : "欢迎光临");

                        openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                        {
                            action = "on",
                            ionum = "io1"
                        };
                    }
                    else if (info.chepaitype == "贵宾车")
                    {
                        //----可用信息
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "贵宾车", DevregInfo.CarPlate);
                        // Unlike the other types, this voice call passes "" instead of the plate,
                        // so only the greeting text is handed to the builder.
                        voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, "", devAll.inout == 1 ? "一路平安" : "欢迎光临");

                        openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                        {
                            action = "on",
                            ionum = "io1"
                        };
                    }
                    else if (info.chepaitype == "公司车辆" || info.chepaitype == "公司车")
                    {
                        //----可用信息
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "公司车辆", DevregInfo.CarPlate);
                        voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, devAll.inout == 1 ? "一路平安" : "欢迎光临");


                        openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                        {
                            action = "on",
                            ionum = "io1"
                        };
                    }
                    else if (info.chepaitype == "VIP车")
                    {
                        //----可用信息
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "VIP车", DevregInfo.CarPlate);
                        voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, devAll.inout == 1 ? "一路平安" : "欢迎光临");

                        openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                        {
                            action = "on",
                            ionum = "io1"
                        };
                    }
                    else if (info.chepaitype == "白名单")
                    {
                        //----可用信息
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        // Whitelisted plates show the same "VIP车" label as VIP cars and are told
                        // apart only by is_whitelist being set to 1.
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "VIP车", DevregInfo.CarPlate);
                        voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, devAll.inout == 1 ? "一路平安" : "欢迎光临");

                        openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                        {
                            action = "on",
                            ionum = "io1"
                        };
                        DevregInfo.is_whitelist = 1;
                    }
                    else if (info.chepaitype == "黑名单")
                    {
                        //----可用信息
                        ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                        // The blacklist reply keeps openAction null and leaves needBefore at 0.
                        // The final GetJson therefore sends these texts without a gate action, and
                        // no -1 is reported.
                        ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "黑名单禁止通行", DevregInfo.CarPlate);
                        voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, "黑名单");

                        DevregInfo.is_whitelist = 0;
                    }
                    else
                    {
                        // Unmatched types are logged with the plate before being treated as staff
                        // cars.
                        DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.动作记录.ToString(), "GetRight-车牌1 : " + DevregInfo.CarPlate);
                        //----一般车辆信息
                        if (devAll.inout == 1)
                        {
                            ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "员工车辆", DevregInfo.CarPlate);
                            voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, "一路平安");

                            // On exit a staff car opens io1 without adjusting the space count.
                            openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                            {
                                action = "on",
                                ionum = "io1"
                            };
                        }
                        else
                        {
                            ledshow1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, DevregInfo.CarPlate, DevregInfo.CarPlate);
                            ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "员工车辆", DevregInfo.CarPlate);
                            voice = DBUtility.LED.LedData.SendVoicStrGDOrChePai(22, 12, DevregInfo.CarPlate, "欢迎光临");

                            // On entry the gate action is set first, then SetPark adjusts the
                            // count, +1 when inout is 0, and the action is withdrawn if the
                            // returned category shows no spaces left.
                            openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                            {
                                action = "on",
                                ionum = "io1"
                            };
                            //修改车场剩余车位
                            Model.AllCategory category = DAL.ElveDorLocal.ParkCarDetail.SetPark(devInfo.DBName, devAll.park_id, DevregInfo.CarPlate, DevregInfo.ioTime, devAll.inout == 0 ? 1 : -1);
                            if (category != null && category.LCLTotal <= 0)
                            {
                                // When the park is full, the plate is logged a second time, which
                                // separates full-park refusals from ordinary staff entries in the
                                // log.
                                DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.动作记录.ToString(), "GetRight-车牌2 : " + DevregInfo.CarPlate);
                                ledshow2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, category.CategoryName + "车位已满", DevregInfo.CarPlate);
                                voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, DevregInfo.CarPlate, "车位已满");
                                openAction = null;
                            }
                        }
                    }
                }


                // Every path that sets needBefore to -1 has already returned, so each path
                // reaching this point serializes the accumulated texts and openAction here.
                if (needBefore == 0)
                {
                    GetJson(ref ledVoicJson,
                    ledshow1,
                    ledshow2,
                    voice,
                    openAction);

                }
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and io1 is still switched on. The texts are
                // whatever ledshow1, ledshow2 and voice held when the exception was thrown, either
                // the defaults or a branch's partial values.
                DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.动作记录.ToString(), "通行权限异常:" + ex.Message + ex.StackTrace);
                openAction = new Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1()
                {
                    action = "on",
                    ionum = "io1"
                };
                GetJson(ref ledVoicJson,
                ledshow1,
                ledshow2,
                voice,
                openAction);
            }
        }
    }
}
