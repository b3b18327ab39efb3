/*
 * Turns alarm and face-recognition reports from AI camera boxes into database rows, saving any
 * Base64 images they carry as JPEG files first. Each public method asks BRINEZA.AIAlarm.GenMac for
 * a channel cache entry, built from the parent device entry and the report's channel fields, and
 * writes nothing when that comes back null. Otherwise it calls MacTime.AddMacTime and
 * KqJLDeal.AddDBTime, maps the vendor's alarm code to a Chinese label, builds a record, writes the
 * images and hands the record to a DAL object. Where images go depends on Util.SiteAndAttendance.
 * The face path also drops repeats of the same face on a channel within 30 seconds, using a static
 * dictionary shared by all calls.
 */
using System;
using System.Collections.Generic;
using Model;
using Model.BRINEZA;
using DBUtility;
using DAL.BRINEZA;
using DAL;

namespace BLL.BRINEZA
{
    /// <summary>
    /// Holds only static members; the one piece of state kept between calls is jlSpanTime.
    /// </summary>
    public class FaceReuest
    {
        /// <summary>
        /// 旷视算法编号转中文描述
        /// </summary>
        /// <param name="AlarmType"></param>
        /// <returns></returns>
        static string AIAlarmType_MegVii(string AlarmType)
        {
            // Maps a MegVii alertor_type code to the Chinese label that AddMegVii stores as
            // AlarmType; matching is exact and case-sensitive, so "Smoke" does not match "smoke".
            string result = "";

            switch (AlarmType)
            {
                case "park":
                    result = "车辆禁停";
                    break;
                case "exit":
                    result = "车辆离开";
                    break;
                case "call":
                    result = "打电话检测";
                    break;
                case "watch_phone":
                    result = "看手机";
                    break;
                case "smoke":
                    result = "吸烟检测";
                    break;
                case "flame":
                    result = "烟火检测";
                    break;
                case "smog":
                    result = "烟雾报警";
                    break;
                case "oil_spill":
                    result = "液体泄露检测";
                    break;
                case "person_off_duty_querying":
                    result = "离岗检测";
                    break;
                case "gathering":
                    result = "人员聚众";
                    break;
                case "fight":
                    result = "人员扭打";
                    break;
                case "intrusion":
                    result = "区域入侵";
                    break;
                case "tripwire":
                    result = "越界";
                    break;
                case "sleep":
                    result = "睡岗检测";
                    break;
                case "mask_area":
                    result = "屏蔽区域";
                    break;
                case "fall":
                    result = "跌倒检测";
                    break;
                case "mice":
                    result = "老鼠检测";
                    break;
                case "sundry_detect":
                    result = "杂物堆放";
                    break;
                case "trashbin":
                    result = "垃圾桶未盖";
                    break;
                case "head_count":
                    result = "区域人数统计";
                    break;
                case "cross_line":
                    result = "出入口人数统计";
                    break;
                case "person_over_querying":
                    result = "超员";
                    break;
                case "person_less_querying":
                    result = "少员";
                    break;
                case "no_safetybelt":
                    result = "未佩戴安全带";
                    break;
                case "no_safetycap":
                    result = "未戴安全帽";
                    break;
                case "no_uniform":
                    result = "未穿工服";
                    break;
                case "no_vest":
                    result = "未佩戴反光衣报警";
                    break;
                case "wander":
                    result = "人员徘徊";
                    break;
                // A null or unlisted code falls here and keeps the empty string, which is then
                // stored as the alarm type without any error.
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 华为AI算法
        /// </summary>
        /// <param name="AlarmType"></param>
        /// <returns></returns>
        static string AIAlarmType(int AlarmType)
        {
            // Maps the numeric alarm code of a behaviour report to its label for Add; the codes
            // are not contiguous (4–8, 16–22, 33, 35, 45, 62, 63, 65), and any other number,
            // including 0, leaves the empty string.
            string result = "";
            switch (AlarmType)
            {
                case 4:
                    result = "未戴安全帽";
                    break;
                case 5:
                    result = "未穿工服";
                    break;
                case 6:
                    result = "打电话检测";
                    break;
                case 7:
                    result = "吸烟检测";
                    break;
                case 8:
                    result = "烟火检测";
                    break;
                case 17:
                    result = "离岗检测";
                    break;
                case 20:
                    result = "区域入侵";
                    break;
                case 21:
                    result = "电动车禁入";
                    break;
                case 22:
                    result = "车辆违停占用";
                    break;
                case 16:
                    result = "睡岗检测";
                    break;
                case 18:
                    result = "逃生通道堵塞";
                    break;
                case 19:
                    result = "物品遗失";
                    break;
                case 33:
                    result = "口罩检测";
                    break;
                case 35:
                    result = "区域人数统计";
                    break;
                case 65:
                    result = "反光衣检测";
                    break;
                case 62:
                    result = "跌倒检测";
                    break;
                case 45:
                    result = "绊线统计";
                    break;
                case 63:
                    result = "人数异常检测";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps face report codes 11, 12 and 13 to their labels for Adds; any other code gives the
        /// empty string, so a face report with an unexpected code is still stored, but with a blank
        /// AlarmType.
        /// </summary>
        static string AIAlarmTypes(int AlarmType)
        {
            string result = "";
            switch (AlarmType)
            {
                case 11:
                    result = "人脸抓拍报警";
                    break;
                case 12:
                    result = "人脸比对成功报警";
                    break;
                case 13:
                    result = "人脸比对失败报警";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Last accepted recognition time per key, where AddFaceMegVii builds the key from device
        /// serial, video channel and face Description. It is static, so it lives as long as the
        /// process and every call shares it; this file only adds or overwrites entries and never
        /// removes them.
        /// </summary>
        static Dictionary<string, DateTime> jlSpanTime = new Dictionary<string, DateTime>();

        /// <summary>
        /// 将设备上报的名称转为单一文件名（去掉路径分隔符等非法字符）
        /// </summary>
        private static string ToFileName(string name)
        {
            // Replaces each character the platform forbids in a file name with an underscore, so a
            // slash in a device name stays inside the one file name instead of splitting it into
            // folders; for example "Gate/1_1700000000fa.JPEG" becomes "Gate_1_1700000000fa.JPEG".
            // The callers build the directory parts separately.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }
        /// <summary>
        /// 写入AB机上传的图片
        /// </summary>
        /// <param name="model"></param>
        /// <param name="macZJ"></param>
        /// <param name="rootPath"></param>
        public static void Add(BehaviorResults model, LTPCache macZJ, string rootPath)
        {
            DAL.BRINEZA.AIAlarm bll = new DAL.BRINEZA.AIAlarm();
            LTPCache macAbnormalStream = BRINEZA.AIAlarm.GenMac(macZJ,
                model.ChannelId.ToString(),
                System.Text.RegularExpressions.Regex.Unescape(model.ChannelName),
                model.IPCAddr.ToString());

            // With no channel entry the report is dropped: no record is written and no image is
            // saved.
            if (macAbnormalStream != null)
            {
                // These two calls receive the channel entry before any record is built, so they
                // have already run if a later step throws.
                MacTime.AddMacTime(macAbnormalStream);
                KqJLDeal.AddDBTime(macAbnormalStream);
                var SiteAndAttendance = Util.SiteAndAttendance;
                Model.BRINEZA.AIAlarm AIAlarmModel = new Model.BRINEZA.AIAlarm();
                AIAlarmModel.DeptID = macZJ.DeptID;
                AIAlarmModel.MachineID = macAbnormalStream.ID;
                // Timestamp is converted with Util.TicksToDateBySeconds; the same CheckTime also
                // picks the yyyyMMdd folder below, so the image folder and the record time agree.
                AIAlarmModel.CheckTime = Util.TicksToDateBySeconds(model.Timestamp);
                AIAlarmModel.AlarmType = AIAlarmType(model.AlarmType);
                // DataID joins device name and raw timestamp, e.g. DeviceName "Cam1" with
                // Timestamp 1700000000 gives "Cam1_1700000000". It also names the image file, so
                // two reports from one device in the same second map to the same file.
                AIAlarmModel.DataID = string.Format("{0}_{1}", model.DeviceName, model.Timestamp);
                // Empty strings, not null, are what gets stored when no picture is saved.
                AIAlarmModel.AlarmPicture1 = "";
                AIAlarmModel.AlarmPicture2 = "";

                //图片写入到文件
                if (model.BigImage != null
                    && !string.IsNullOrEmpty(model.BigImage.ImageType)
                    && !string.IsNullOrEmpty(model.BigImage.Image))
                {
                    //人脸图片后缀取值fa,人脸trace后缀取值fas
                    string flieName = ToFileName(AIAlarmModel.DataID + "fa.JPEG");
                    // savePath is the folder to create and _savePath the file path relative to
                    // rootPath; both start with a backslash, so rootPath is joined by plain
                    // concatenation. This block runs only when BigImage, its ImageType and its
                    // Image are all non-empty; ImageType's value is not otherwise used, and the
                    // name always ends in fa.JPEG.
                    string savePath = "";
                    string _savePath = "";

                    // SiteAndAttendance "1" files images by department and then day, "3" or "4" by
                    // the parent entry's CustomCode and then day, and any other value by day only.
                    // Example with DeptID 12: \Resources\AI\12\<yyyyMMdd>\Cam1_1700000000fa.JPEG.
                    if (SiteAndAttendance == "1")
                    {
                        //特殊版本，识图图片按单位号.日期 来存放
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else if(SiteAndAttendance=="3" || SiteAndAttendance == "4")
                    {
                        //自定义客商编码的方式
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        savePath = string.Format(@"\Resources\AI\{0}", AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\" + flieName, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    // rootPath is prefixed unchanged to both relative parts, giving the absolute
                    // folder to create and the absolute file to write.
                    string SaveFileName = rootPath + _savePath;
                    savePath = rootPath + savePath;
                    string s = Util.Base64StringToImage(model.BigImage.Image, savePath, SaveFileName);
                    // A non-null return from Base64StringToImage counts as a saved file. The
                    // record then stores the relative path with forward slashes, e.g.
                    // /Resources/AI/12/<yyyyMMdd>/Cam1_1700000000fa.JPEG, and uses that same path
                    // for both picture fields because a behaviour report carries one image.
                    if (s != null)
                    {
                        AIAlarmModel.AlarmPicture1 = _savePath.Replace(@"\", "/");
                        AIAlarmModel.AlarmPicture2 = AIAlarmModel.AlarmPicture1;
                    }
                }
                // The record is written even when no image was saved, in which case both picture
                // fields are empty. The target database name comes from the parent device entry,
                // not from the channel entry.
                bll.Add(AIAlarmModel, macZJ, macZJ.DBNameStr);
            }
        }


        /// <summary>
        /// Handles face-capture reports the same way as Add, but labels codes with AIAlarmTypes and
        /// saves two images: BigImage as the fa file into AlarmPicture1, and SmallImage as the fas
        /// file into AlarmPicture2.
        /// </summary>
        public static void Adds(FaceResults model, LTPCache macZJ, string rootPath)
        {
            DAL.BRINEZA.AIAlarm bll = new DAL.BRINEZA.AIAlarm();
            LTPCache macAbnormalStream = BRINEZA.AIAlarm.GenMac(macZJ,
                model.ChannelId.ToString(),
                System.Text.RegularExpressions.Regex.Unescape(model.ChannelName),
                model.IPCAddr.ToString());

            if (macAbnormalStream != null)
            {
                MacTime.AddMacTime(macAbnormalStream);
                KqJLDeal.AddDBTime(macAbnormalStream);
                var SiteAndAttendance = Util.SiteAndAttendance;
                Model.BRINEZA.AIAlarm AIAlarmModel = new Model.BRINEZA.AIAlarm();
                AIAlarmModel.DeptID = macZJ.DeptID;
                AIAlarmModel.MachineID = macAbnormalStream.ID;
                AIAlarmModel.CheckTime = Util.TicksToDateBySeconds(model.Timestamp);
                AIAlarmModel.AlarmType = AIAlarmTypes(model.AlarmType);
                AIAlarmModel.DataID = string.Format("{0}_{1}", model.DeviceName, model.Timestamp);
                AIAlarmModel.AlarmPicture1 = "";
                AIAlarmModel.AlarmPicture2 = "";
                //图片写入到文件
                if (model.BigImage != null
                    && !string.IsNullOrEmpty(model.BigImage.ImageType)
                    && !string.IsNullOrEmpty(model.BigImage.Image))
                {
                    //人脸图片后缀取值fa,人脸trace后缀取值fas
                    string flieName = ToFileName(AIAlarmModel.DataID + "fa.JPEG");
                    string savePath = "";
                    string _savePath = "";

                    if (SiteAndAttendance == "1")
                    {
                        //特殊版本，识图图片按单位号.日期 来存放
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else if (SiteAndAttendance == "3" || SiteAndAttendance == "4")
                    {
                        //自定义客商编码的方式
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        savePath = string.Format(@"\Resources\AI\{0}", AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\" + flieName, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    string SaveFileName = rootPath + _savePath;
                    savePath = rootPath + savePath;
                    string s = Util.Base64StringToImage(model.BigImage.Image, savePath, SaveFileName);
                    if (s != null)
                    {
                        // Unlike Add, AlarmPicture2 is not copied from here. Only the small-image
                        // block sets it, so a report with just a big image stores an empty second
                        // picture.
                        AIAlarmModel.AlarmPicture1 = _savePath.Replace(@"\", "/");
                    }
                }
                // The small image goes to the same folder as the big one and only the suffix
                // differs, e.g. Cam1_1700000000fas.JPEG beside Cam1_1700000000fa.JPEG. Each write
                // succeeds or fails on its own.
                if (model.SmallImage != null
                    && !string.IsNullOrEmpty(model.SmallImage.ImageType)
                    && !string.IsNullOrEmpty(model.SmallImage.Image))
                {
                    //人脸图片后缀取值fa,人脸trace后缀取值fas
                    string flieName = ToFileName(AIAlarmModel.DataID + "fas.JPEG");
                    string savePath = "";
                    string _savePath = "";

                    if (SiteAndAttendance == "1")
                    {
                        //特殊版本，识图图片按单位号.日期 来存放
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else if (SiteAndAttendance == "3" || SiteAndAttendance == "4")
                    {
                        //自定义客商编码的方式
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        savePath = string.Format(@"\Resources\AI\{0}", AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\" + flieName, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    string SaveFileName = rootPath + _savePath;
                    savePath = rootPath + savePath;
                    string s = Util.Base64StringToImage(model.SmallImage.Image, savePath, SaveFileName);
                    if (s != null)
                    {
                        AIAlarmModel.AlarmPicture2 = _savePath.Replace(@"\", "/");
                    }
                }
                // Written whether zero, one or both images were saved.
                bll.Add(AIAlarmModel, macZJ, macZJ.DBNameStr);
            }
        }

        /// <summary>
        /// 旷视AI报警写入
        /// </summary>
        /// <param name="model"></param>
        /// <param name="macZJ"></param>
        /// <param name="rootPath"></param>
        public static void AddMegVii(Model.MegVii.AIData.Root model, Model.MegVii.AIData.Alert_eventsItem events, LTPCache macZJ, string rootPath)
        {
            // Handles MegVii alert reports, one alert event per call. The channel is looked up by
            // stream_id and stream_name with an empty address.
            DAL.BRINEZA.AIAlarm bll = new DAL.BRINEZA.AIAlarm();
            LTPCache macAbnormalStream = BRINEZA.AIAlarm.GenMac(macZJ,
                model.stream_id.ToString(),
                model.stream_name.ToString(),
                "");

            if (macAbnormalStream != null)
            {
                MacTime.AddMacTime(macAbnormalStream);
                KqJLDeal.AddDBTime(macAbnormalStream);
                var SiteAndAttendance = Util.SiteAndAttendance;
                Model.BRINEZA.AIAlarm AIAlarmModel = new Model.BRINEZA.AIAlarm();
                AIAlarmModel.DeptID = macZJ.DeptID;
                AIAlarmModel.MachineID = macAbnormalStream.ID;
                // recv_ts goes through Util.GetTime rather than TicksToDateBySeconds, and the raw
                // value is also part of DataID.
                AIAlarmModel.CheckTime = Util.GetTime(model.recv_ts);
                AIAlarmModel.AlarmType = AIAlarmType_MegVii(events.alertor_type);
                // DataID uses the channel entry's machine_sn, the receive time and alertor_type,
                // e.g. "SN01_1700000000_smoke". Several events in one report therefore get
                // distinct IDs and distinct files as long as their types differ.
                AIAlarmModel.DataID = string.Format("{0}_{1}_{2}", macAbnormalStream.machine_sn, model.recv_ts, events.alertor_type);
                AIAlarmModel.AlarmPicture1 = "";
                AIAlarmModel.AlarmPicture2 = "";

                //特别注意：写入全屏图片给后台用

                //图片写入到文件
                if (!string.IsNullOrWhiteSpace(model.photo))
                {
                    // The single full-frame photo is stored without the fa suffix, e.g.
                    // SN01_1700000000_smoke.JPEG, in the same folder layout as Add.
                    string flieName = ToFileName(AIAlarmModel.DataID + ".JPEG");
                    string savePath = "";
                    string _savePath = "";

                    if (SiteAndAttendance == "1")
                    {
                        //特殊版本，识图图片按单位号.日期 来存放
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.DeptID, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else if (SiteAndAttendance == "3" || SiteAndAttendance == "4")
                    {
                        //自定义客商编码的方式
                        savePath = string.Format(@"\Resources\AI\{0}\{1}", macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\{1}\" + flieName, macZJ.CustomCode, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        savePath = string.Format(@"\Resources\AI\{0}", AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                        _savePath = string.Format(@"\Resources\AI\{0}\" + flieName, AIAlarmModel.CheckTime.ToString("yyyyMMdd"));
                    }
                    string SaveFileName = rootPath + _savePath;
                    savePath = rootPath + savePath;
                    string s = Util.Base64StringToImage(model.photo, savePath, SaveFileName);
                    // If the write reports failure but a file with that name already exists, for
                    // instance from an earlier report with the same DataID, the path of the
                    // existing file is still recorded.
                    if (s != null)
                    {
                        AIAlarmModel.AlarmPicture2 = _savePath.Replace(@"\", "/");
                    }
                    else if (System.IO.File.Exists(SaveFileName))
                    {
                        AIAlarmModel.AlarmPicture2 = _savePath.Replace(@"\", "/");
                    }
                    // Both fields end up with the same path. Both stay empty when the photo was
                    // neither written nor already present.
                    AIAlarmModel.AlarmPicture1 = AIAlarmModel.AlarmPicture2;
                }

                //写入到db
                bll.Add(AIAlarmModel, macZJ, macZJ.DBNameStr);
            }
        }

        /// <summary>
        /// 旷视人脸识别写入-识图目录存放方式
        /// </summary>
        /// <param name="model"></param>
        /// <param name="macZJ"></param>
        /// <param name="rootPath"></param>
        public static void AddFaceMegVii(Model.MegVii.FaceData.Root model, LTPCache macZJ, string rootPath)
        {
            // Handles MegVii face recognitions. The whole method sits in one try whose catch logs
            // the device serial and rethrows, so callers see any failure. The early returns, for a
            // repeat or for a Description without brackets, end quietly with no record.
            try
            {
                // The device timestamp, not the server clock, drives the 30-second filter and
                // becomes CheckTime.
                DateTime dtNow = Util.GetTime(model.timestamp);
                //30秒过滤，同表不同人脸打卡才写入
                try
                {
                    // The key joins machine_sn, video_number and the face's Description, so each
                    // face on a channel has its own timer.
                    string SNItemKey = string.Format("{0}_{1}_{2}", macZJ.machine_sn, model.video_number.ToString(), model.Description);
                    // Trace of the filter: a first sighting at t stores t and continues; a second
                    // at t+10 s returns early; one at t+40 s passes and moves the stored time to
                    // t+40. A time equal to or earlier than the stored one skips both inner
                    // branches, so it is written and the stored time does not change.
                    if (jlSpanTime.ContainsKey(SNItemKey))
                    {
                        DateTime pastTime = jlSpanTime[SNItemKey];
                        if (dtNow > pastTime)
                        {
                            //如果类里面没有，就加进去，如果有，判断时间，若差距30秒内就返回，不写db
                            TimeSpan ts = new TimeSpan(dtNow.Ticks - pastTime.Ticks);   //时间差
                            double difference = ts.TotalSeconds;
                            if (difference < 30) //30秒内
                            {
                                return;
                            }
                            else
                            {
                                jlSpanTime[SNItemKey] = dtNow;
                            }
                        }
                    }
                    else
                    {
                        // New keys are stored, and the event goes on to be written.
                        jlSpanTime.Add(SNItemKey, dtNow);
                    }
                }
                catch (Exception ex)
                {
                    // A failure inside the filter is only logged, and processing continues as if
                    // the event were new.
                    LogManage.WriteLog(Model.AccessLog.AllLogType.Exception.ToString(),
                        string.Format("设备120秒钟短时间同个人重复识别，结果集Description：{0}，打卡时间：{1},sn:{2},DateTime.Now：{3},异常:{4}",
                            model.Description,
                            dtNow.ToString("yyyy-MM-dd HH:mm:ss"),
                            macZJ.machine_sn + model.video_number.ToString(),
                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            ex.Message + ex.StackTrace));
                }

                // Here the channel is looked up by video_number with screen_token as its name. The
                // filter has already run at this point, so a first sighting is kept in jlSpanTime
                // even when this lookup returns null.
                LTPCache macAbnormalStream = BRINEZA.AIAlarm.GenMac(macZJ,
                    model.video_number.ToString(),
                    model.screen_token.ToString(),
                    "");
                if (macAbnormalStream != null)
                {
                    MacTime.AddMacTime(macAbnormalStream);
                    KqJLDeal.AddDBTime(macAbnormalStream);
                    // The snapshot DAL is bound to the parent device's DBName, while the visitor
                    // and employee lookups below use the channel entry's DBName.
                    DAL.MegVii.AISnapRec dalSnapRec = new DAL.MegVii.AISnapRec(macZJ.DBName);
                    var SiteAndAttendance = Util.SiteAndAttendance;
                    Model.MegVii.AISnapRec SnapRecModel = new Model.MegVii.AISnapRec();
                    SnapRecModel.DeptID = macZJ.DeptID;
                    SnapRecModel.MachineID = macAbnormalStream.ID;
                    // temperature is fixed at 0 for these reports.
                    SnapRecModel.temperature = 0;
                    SnapRecModel.CheckTime = dtNow;

                    //旷视AI获取brainId、methodAlias，填入AreaID
                    SnapRecModel.AreaID = int.Parse(macAbnormalStream.Area);

                    #region 特别处理
                    // The id is read from index 1 up to the first ']', so Description is expected
                    // to start with '['. Example: "[1001]Name" gives EmpId_Val "1001" and Name_Val
                    // "Name". A Description lacking either bracket ends the method with no record.
                    // An id that int.Parse cannot read throws to the outer catch, as does a
                    // channel Area that is not an integer.
                    string zhiming = model.Description;
                    string EmpId_Val = "";
                    string Name_Val = "";
                    bool isVisitor = false;//是否访客扫描
                    if (zhiming.IndexOf('[') >= 0 && zhiming.IndexOf(']') >= 0)
                    {
                        int EmpIdEndStr = zhiming.IndexOf(']');
                        EmpId_Val = zhiming.Substring(1, EmpIdEndStr - 1);
                        Name_Val = zhiming.Substring(EmpIdEndStr + 1, zhiming.Length - EmpIdEndStr - 1);
                    }
                    else
                    {
                        return;
                    }
                    // The HLFK prefix marks a visitor only when Util.WebCustom equals the LTP8
                    // value; then "HLFK1001" becomes 1001 and isVisitor is set. Otherwise any id
                    // containing FK has every FK removed, e.g. "FK1001" becomes 1001, but
                    // isVisitor stays false, so the employee branch below handles it.
                    if (EmpId_Val.IndexOf("HLFK") >= 0 && Util.WebCustom == ((int)Model.WebCustom.LTP8).ToString())
                    {
                        //这是访客记录
                        isVisitor = true;
                        EmpId_Val = EmpId_Val.Replace("HLFK", "");
                    }
                    else if (EmpId_Val.IndexOf("FK") >= 0)
                    {
                        //这是访客记录
                        EmpId_Val = EmpId_Val.Replace("FK", "");
                    }
                    SnapRecModel.EmpId = int.Parse(EmpId_Val);
                    SnapRecModel.Name = Name_Val;

                    //抓拍图片
                    if (!string.IsNullOrWhiteSpace(model.fullImage))
                    {
                        // The file name comes from photo_md5 and the device timestamp, e.g.
                        // "ab12_1700000000.JPEG". The folder sits under Util.HRServerPhotoPath
                        // with trailing backslashes trimmed, and the "1" branch gives the same
                        // day-only layout as the default branch.
                        string fileName = ToFileName(model.photo_md5 + "_" + model.timestamp.ToString() + ".JPEG");

                        string savePath;
                        if (SiteAndAttendance == "1")
                        {
                            //特殊版本，识图图片按日期存放
                            savePath = string.Format(@"{0}\{1}", Util.HRServerPhotoPath.TrimEnd('\\'), SnapRecModel.CheckTime.ToString("yyyyMMdd"));
                        }
                        else if (SiteAndAttendance == "3" || SiteAndAttendance == "4")
                        {
                            //自定义客商编码的方式
                            savePath = string.Format(@"{0}\{1}\{2}", Util.HRServerPhotoPath.TrimEnd('\\'), macZJ.CustomCode, SnapRecModel.CheckTime.ToString("yyyyMMdd"));
                        }
                        else
                        {
                            savePath = string.Format(@"{0}\{1}", Util.HRServerPhotoPath.TrimEnd('\\'), SnapRecModel.CheckTime.ToString("yyyyMMdd"));
                        }

                        // photopath keeps this full path, while photoname keeps only the file
                        // name, and only when the write returns non-null.
                        string savePathWh = string.Format(@"{0}\{1}", savePath, fileName);

                        string s = Util.Base64StringToImage(model.fullImage, savePath, savePathWh);
                        if (s != null)
                        {
                            SnapRecModel.photoname = fileName;
                            SnapRecModel.photopath = savePathWh;
                        }
                        else
                        {
                            SnapRecModel.photoname = "";
                            SnapRecModel.photopath = "";
                        }
                    }
                    else
                    {
                        // With no fullImage, both photo fields are empty strings.
                        SnapRecModel.photoname = "";
                        SnapRecModel.photopath = "";
                    }
                    //二、不管是访客或是员工，单位号+员工号作为字段写入数据库

                    DAL.FKUserDetail dalFKUserDetail = new DAL.FKUserDetail(macAbnormalStream.DBName);
                    // Visitor records get SourceTable FKInfo. The visitor's user id is looked up
                    // first, and only when that lookup yields a non-empty id is the visit detail
                    // for CheckTime filled into the record through the ref parameter. Lookup
                    // errors are logged, and the record is still written with whatever it already
                    // holds.
                    if (isVisitor)
                    {
                        //是访客
                        SnapRecModel.SourceTable = "FKInfo";
                        try
                        {
                            string UserID_FK = "";
                            bool FromCache = false;
                            dalFKUserDetail.GetFKUserDetailByCache(macAbnormalStream, EmpId_Val, ref UserID_FK, ref FromCache);
                            if (UserID_FK != "")
                            {
                                dalFKUserDetail.GetEmpHLFKByCache(macAbnormalStream, SnapRecModel.CheckTime, UserID_FK, ref SnapRecModel);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManage.WriteLog11("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入访客异常匹配处理:{1}", macAbnormalStream.machine_sn, ex.Message + ex.StackTrace));
                        }
                    }
                    else
                    {
                        // SourceTable is set only when exactly one alert group is reported. The
                        // two known library names map to EmpInfo and FKInfo, and any other name is
                        // stored as is; with zero or several groups, SourceTable keeps the
                        // record's initial value.
                        if (model.alertGroup != null && model.alertGroup.Count == 1)
                        {
                            if (model.alertGroup[0].groupName == "员工人脸库")
                            {
                                SnapRecModel.SourceTable = "EmpInfo";
                            }
                            else if (model.alertGroup[0].groupName == "访客人脸库")
                            {
                                SnapRecModel.SourceTable = "FKInfo";
                            }
                            else
                            {
                                SnapRecModel.SourceTable = model.alertGroup[0].groupName;
                            }
                        }

                        // Employee details are filled from cache for every non-visitor under LTP8,
                        // and otherwise only for EmpInfo matches.
                        if (Util.WebCustom == ((int)Model.WebCustom.LTP8).ToString() || SnapRecModel.SourceTable == "EmpInfo")
                        {
                            dalFKUserDetail.GetEmpByCache(macAbnormalStream, SnapRecModel.EmpId, ref SnapRecModel);
                        }
                    }
                    
                    #endregion
                    //写入到db
                    dalSnapRec.Add(SnapRecModel);
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11("MegViiAI人脸识别-AddFaceMegVii-数据", string.Format("设备-{0}预警记录写入异常:{1}", macZJ.machine_sn, ex.Message + ex.StackTrace));
                // Rethrows after logging, so the caller also sees the failure.
                throw ex;
            }
        }
    }
}
