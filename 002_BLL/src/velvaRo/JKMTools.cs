/*
 * Decides whether an access device may open its relay for a face, ID-card or QR-code event. It
 * does this by identifying the person and checking a health-code result, then writing the verdict
 * into the caller's EventBackInfoJKM passed by ref: colour, spoken text, displayed text, relay
 * flag, status code and an optional image. The health result comes either from a provider call or,
 * in the _New methods, from healthInfo already carried by the event. Provider calls are
 * E7ZTFJM.PostSfzByCache or PostQrCode for JKMType.FJM, VilidZT or VilidZQRCode for ZT, and
 * E7SM4JDD in ValidSJFYFaceHS. Identity comes mainly from DAL.cache lookups when interType is 1
 * and from EmpInfo otherwise, and many paths also write an attendance record through KqJLUpload.
 * The checking methods build a fresh MachineYzList per call to log the attempt, and the only state
 * shared with the caller is ret, so ret fields are set before the Add or AddJKM call that reads
 * ret.isOpenRelay.
 */
using BLL;
using DAL.HL;
using Model.velvaRo;
using System;

namespace BLL.velvaRo
{
    using AccessLog = Model.AccessLog;
    /// <summary>
    /// Holds no fields, so nothing carries over between calls; every result leaves through the ref
    /// parameter ret or through the record and attendance calls made along the way.
    /// </summary>
    public class JKMTools
    {
        /// <summary>
        /// Convenience overload that passes canAddEmp as false, so events checked through it never
        /// reach EmpInfo.AddEmpByRZ for card holders who are not employees.
        /// </summary>
        public static void ValidFace(Model.LTPCache mac, JKMType JKMTType, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            ValidFace(mac, JKMTType, interType, HRServerPhotoPath, bakinfo, info, false, ref ret);
        }
        /// <summary>
        /// Handles only full_empty events; any other eventType returns with ret untouched and
        /// nothing recorded. Without card data the person is found by personId and checked
        /// afterwards; with card data the provider is asked first and the employee lookup runs only
        /// on a pass. The provider is picked by JKMTType: FJM posts to E7ZTFJM.PostSfzByCache, ZT
        /// goes through VilidZT, and any other value leaves retJKM null so the check-failed branch
        /// is taken.
        /// </summary>
        public static void ValidFace(Model.LTPCache mac, JKMType JKMTType,int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info,bool canAddEmp, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            // Request for the health provider; its fields are filled just before the provider
            // call, and userMobile is set only on the ZT path.
            JKM_FJM_SFZ jkmSfz = new JKM_FJM_SFZ();
            // Stays null unless a provider call assigns it; a null here, or a null Response.Data,
            // sends the later tests to the check-failed branch.
            JKM_FJM_Ret.Root retJKM = null;
            // Records the passage attempt; interType is passed as its decimal string, so interType
            // 1 becomes "1".
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(),HRServerPhotoPath);
            // Health outcome stored with the record: Pass on a green result, Hz on a non-TX flag,
            // and left at UnKnow when the check failed outright.
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            // An empty kaoqinhao means the person was not found; the lookups below fill it through
            // ref parameters.
            string kaoqinhao = "";
            string userId = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            bool isfk = false;
            // Taken once so all records made in this call carry the same time; the
            // KqJLUpload.AddJL calls read DateTime.Now again and can differ slightly.
            DateTime sj = DateTime.Now;
            string path = "";
            // Events of any other type skip the whole body and reach the end of the method with
            // ret unchanged.
            if (info.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {
                
                int empID = 0;
                // No card payload: the device matched a face, so identity rests on info.personId
                // alone.
                if (info.data == null)
                {
                    // An empty personId is treated exactly like the STRANGERBABY marker; no lookup
                    // or provider request is made and the record uses fixed stranger labels.
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {
                        
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客禁止通行";
                        ret.displayModContent = "访客禁止通行";
                        ret.isOpenRelay = false;
                        // Called after ret.isOpenRelay is set to false, so the stored record shows
                        // the refusal.
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    // For interType 1 the person is looked up in DAL.cache by department and
                    // personId and comes back as an integer empID; other interType values use
                    // EmpInfo.GetEmpByKaoqinhao, which fills kaoqinhao directly along with the ID
                    // in jztel and the name.
                    if(interType==1)
                    {
                        empID = 0;
                        DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name);
                        // Only a positive empID counts as found; 0 leaves kaoqinhao empty and the
                        // event ends in the illegal-user branch below.
                        if (empID > 0)
                        {
                            kaoqinhao = empID.ToString();
                        }
                    } else
                    {
                        EmpInfo.GetEmpByKaoqinhao(mac, info.personId, ref kaoqinhao, ref userId, ref jztel, ref name,ref isfk);
                    }
                    
                    

                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        ret.name = name;
                        // ret.idCard takes jztel, the value the lookup returned in that ref slot,
                        // which is also what the provider receives as userIdCard.
                        ret.idCard = jztel;
                        // Without an ID number no provider request can be built, so the method
                        // returns here; unlike the stranger branch, no MachineYzList record is
                        // written.
                        if (string.IsNullOrEmpty(jztel))
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = "无有效身份证号码";
                            ret.displayModContent = "无有效身份证号码";
                            ret.isOpenRelay = false;
                            return;
                        }
                        jkmSfz.userName = name;
                        jkmSfz.userIdCard = jztel;
                        jkmSfz.checkTemperature = info.temperature;
                        // The provider is chosen before the attendance write below; if JKMTType is
                        // neither FJM nor ZT, retJKM stays null and the failed branch follows.
                        if (JKMTType == JKMType.FJM)
                        {
                            retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                        }
                        else if(JKMTType== JKMType.ZT)
                        {
                            // The ZT request carries the device serial in userMobile.
                            jkmSfz.userMobile = mac.machine_sn;

                            VilidZT(jkmSfz, ref retJKM);
                        }
                        // The attendance record is written before the health result is inspected,
                        // so a known person gets one whether the result is green, non-TX or a
                        // failed check.
                        KqJLUpload.AddJL(mac, info.personId, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath,info.temperature, ref path);
                        // A pass needs retJKM, its Response.Data and a CheckFlag exactly equal to
                        // "TX"; Response itself is dereferenced without a null test.
                        if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                        {
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            // With temperature "36.5" the spoken text is "36.5度,绿码请通行"; with an
                            // empty temperature it starts with a bare comma, while the display
                            // text below simply drops the prefix.
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.qrCodeStatus = "00";

                            // The record key is the ID and kaoqinhao joined by a plus sign, so ID
                            // "A1" with kaoqinhao "57" gives "A1+57". The return keeps the shared
                            // record call after the branches from writing a second entry.
                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, string.Format("{0}+{1}", jztel, kaoqinhao), name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                            return;
                        } else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                        {
                            // Any CheckFlag other than "TX", including null or empty, counts as
                            // the non-TX result handled here.
                            ret.imgBase64 = JKMImage.GetCache("huangma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},黄码禁止通行", name);
                            ret.displayModContent = "黄码禁止通行";
                            // This second assignment wins, so the image sent is the hongma_1.png
                            // cache entry, not huangma_1.png. The colour sent is Red even though
                            // the text names the yellow code.
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            // qrCodeStatus "01" marks the non-TX outcome; the failed branch below
                            // sets no status at all.
                            ret.qrCodeStatus = "01";
                            
                        }
                        else
                        {
                            // Reached when retJKM or its Data is null, for example with an unknown
                            // JKMTType; openRelayJK stays UnKnow in the record.
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},健康码检验失败", name);
                            ret.displayModContent = "健康码检验失败";
                            ret.isOpenRelay = false;
                        }
                        // One record call serves both the non-TX and the failed branches, which
                        // both leave isOpenRelay false.
                        machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, string.Format("{0}+{1}", jztel, kaoqinhao), name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                        return;
                    }
                    else
                    {
                        // A personId that is not STRANGERBABY but matches nobody is still logged
                        // with the stranger labels; only the spoken text differs from the stranger
                        // case.
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }


                }
                else
                {
                    // Card payload present: the name and ID come from the card read, not from any
                    // lookup.
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType= Model.EnumYzType.FaceYz;
                    // The mode decides how the attempt is recorded and whether the face comparison
                    // is enforced. No idcardNum and no personId means a plain card read
                    // (IdcardYz); anything else is card plus face (IntChecksExamIdcardYz). Both
                    // arms copy the same idNumber and name.
                    if(string.IsNullOrEmpty(info.idcardNum)&& string.IsNullOrEmpty(info.personId))
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    } else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;
                    ret.idCard = jztel;
                    // An unreadable card ends here; the record stores the card photo and the
                    // captured image under the stranger labels.
                    if (string.IsNullOrEmpty(data.idNumber))
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IdcardYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    // The face comparison is enforced only in card-plus-face mode, where any
                    // result other than 成功 refuses entry. The record's name slot says "人证比对失败" for
                    // 失败 and "其他" for any other non-success value.
                    if(enumYzType== Model.EnumYzType.IntChecksExamIdcardYz && info.result != (int)velvaRo.FaceCompareResult.成功 
                        && data!=null && !string.IsNullOrEmpty(data.idNumber))
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "人证比对失败,禁止通行";
                        ret.displayModContent = "人证比对失败,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IntChecksExamIdcardYz, sj, "STRANGERBABY", info.result == (int)velvaRo.FaceCompareResult.失败 ? "人证比对失败" : "其他", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    jkmSfz.userName = name;
                    jkmSfz.userIdCard = jztel;
                    jkmSfz.checkTemperature = info.temperature;
                    // In the card branch the provider is asked before the person is identified, so
                    // the employee lookup below runs only when the result is green.
                    if (JKMTType == JKMType.FJM)
                    {
                        retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                    }
                    else if (JKMTType == JKMType.ZT)
                    {
                        jkmSfz.userMobile = mac.machine_sn;

                        VilidZT(jkmSfz, ref retJKM);
                    }
                    if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                        // Lookup by ID number: interType 1 uses
                        // DAL.cache.GetGongDiEmpByShenFenzheng with the department, and other
                        // values use EmpInfo.GetEmpByShenfenzheng. Both also return photoPath,
                        // which AddJL then receives.
                        if (interType == 1)
                        {
                            int empIDval = 0;

                            DAL.cache.GetGongDiEmpByShenFenzheng(mac.DeptID, jztel, ref empIDval, ref userId, ref photoPath, ref name);
                            if (empIDval > 0)
                            {
                                kaoqinhao = empIDval.ToString();
                            }
                        }
                        else
                        {
                            EmpInfo.GetEmpByShenfenzheng(mac, data.idNumber, ref kaoqinhao, ref userId, ref photoPath, ref name,ref isfk);
                        }

                        if (!string.IsNullOrEmpty(kaoqinhao))
                        {
                            
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            if (kaoqinhao != "")
                            {
                                // kaoqinhao must parse as an int here; for interType 1 it is built
                                // from empIDval.ToString(), so it does. The image stored is the
                                // card photo for a plain card read and the captured face
                                // otherwise.
                                KqJLUpload.AddJL(mac, int.Parse(kaoqinhao), jztel, name,
                                    photoPath, (enumYzType == Model.EnumYzType.IdcardYz
                                    ? info.data.photoPathBase64 : info.img), System.DateTime.Now, interType.ToString(),
                                HRServerPhotoPath, info.temperature, ref path);
                                openRelayJK = Model.EnumJKM.Pass;
                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            }
                            else
                            {
                                openRelayJK = Model.EnumJKM.Pass;

                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");                
                            }
                        }
                        else
                        {
                            // A green result opens the relay even for a card holder who is not an
                            // employee; no attendance record is written for them.
                            openRelayJK = Model.EnumJKM.Pass;

                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            //如果开启自动添加
                            if (canAddEmp && enumYzType== Model.EnumYzType.IntChecksExamIdcardYz)
                            {
                                // Auto-enrolment is reached only with canAddEmp true in
                                // card-plus-face mode. It further needs interType 2 or 4 and a
                                // non-empty captured image; only then are the card data and image
                                // handed to EmpInfo.AddEmpByRZ with the device cache entry.
                                if (interType == 2 || interType == 4)//工地不支持
                                {
                                    //添加人员
                                    if (!string.IsNullOrEmpty(info.img))
                                    {
                                        EmpInfo.AddEmpByRZ(data, info.img, mac);
                                    }
                                }
                            }
                        }
                        // Green outcomes in the card branch report "00" whether or not the person
                        // was found.
                        ret.qrCodeStatus = "00";
                        
                    }
                    else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                    {
                        // The card branch sends Yellow for a non-TX flag, while the face branch
                        // above sends Red for the same flag.
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = String.Format("{0},黄码禁止通行", data.name); ;
                        ret.displayModContent = "黄码禁止通行"; ;
                        ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                        ret.isOpenRelay = false;
                        openRelayJK = Model.EnumJKM.Hz;
                        ret.qrCodeStatus = "01";
                        
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                        ret.ttsModContent = String.Format("{0},健康码检验失败", data.name);
                        ret.displayModContent = "健康码检验失败";
                        ret.isOpenRelay = false;
                    }
                    // This is the final record for every card outcome that did not return early.
                    // kaoqinhao is empty unless the result was green and the lookup matched,
                    // giving keys like "A1+". A plain card read stores only the card photo; the
                    // other mode also stores the captured image and an open flag of 1 or 0.
                    if (enumYzType== Model.EnumYzType.IdcardYz)
                        machineYzList.AddJKM(enumYzType, sj, string.Format("{0}+{1}", data.idNumber, kaoqinhao), data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, openRelayJK);
                    else
                        machineYzList.AddJKM(enumYzType, sj, string.Format("{0}+{1}", data.idNumber, kaoqinhao), data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img, ret.isOpenRelay ? 1 : 0, openRelayJK);
                }

            }
        }

        public static void ValidFace_New(Model.LTPCache mac, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo,bool canAddEmp, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            JKM_FJM_SFZ jkmSfz = new JKM_FJM_SFZ();
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(), HRServerPhotoPath);
            // A missing @event and a missing healthInfo are treated alike: the method returns
            // before any lookup or record.
            Model.velvaRo.HealthInfoNew healthInfo =  (bakinfo.@event == null ? null : bakinfo.@event.healthInfo);
            if(healthInfo==null)
            {
                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                ret.ttsModContent = "健康码无效";
                ret.displayModContent = "健康码无效";
                ret.isOpenRelay = false;
                return;
            }
            long nucDateTime = 0;
            // TryParse leaves nucDateTime at 0 for blank or non-numeric text, and the date block
            // below is then skipped.
            if(!string.IsNullOrWhiteSpace(healthInfo.nucleicDateTime))
            {
                long.TryParse(healthInfo.nucleicDateTime, out nucDateTime);
            }
            Model.MachineYzList PutInModels = new Model.MachineYzList();
            if (nucDateTime > 0)
            {
                DateTime NucDateTime;

                // The value is divided by 1000 before TicksToDateBySeconds, so it is read as
                // milliseconds; integer division drops the remainder, turning 1650000000123 into
                // 1650000000.
                NucDateTime = DBUtility.Util.TicksToDateBySeconds(nucDateTime / 1000);
                // Minutes are kept, but the seconds are written as the literal 00 whatever the
                // source value held.
                healthInfo.nucleicDate = NucDateTime.ToString("yyyy-MM-dd HH:mm:00");
                ret.nucleicDate = healthInfo.nucleicDate;
                // ret.nucleicStatus is filled only when a nucleic time was parsed, although the
                // record model below gets the status either way.
                ret.nucleicStatus = healthInfo.nucleicStatus;
                PutInModels.nucleicAcidTime = NucDateTime;
            }
            if (!string.IsNullOrEmpty(healthInfo.vaccinate))
            {
                ret.vaccinate = healthInfo.vaccinate;
            }
                // These values come from healthInfo. The face branch below overwrites them with
                // lookup results once the person is found, and the card branch with the card read.
                ret.name = healthInfo.name;
            ret.idCard = healthInfo.idCard;
            PutInModels.vaccineStatus = healthInfo.vaccinate;
            PutInModels.nucleicAcidOrgan = "";
            PutInModels.nucleicAcidTest = healthInfo.nucleicStatus;
            
            // Attached before any Add or AddJKM call, so the nucleic and vaccine fields travel
            // with whichever record is written below.
            machineYzList.modelAddHs = PutInModels;
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            string kaoqinhao = "";
            string userId = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            bool isfk = false;
            DateTime sj = DateTime.Now;
            // bakinfo.@event is non-null here, since healthInfo was read from it and a null
            // healthInfo already returned.
            if (bakinfo.@event.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {

                EventInfo info = bakinfo.@event;
                int empID = 0;
                if (info.data == null)
                {
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客禁止通行";
                        ret.displayModContent = "访客禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    if (interType == 1)
                    {
                        empID = 0;
                        DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name);
                        if (empID > 0)
                        {
                            kaoqinhao = empID.ToString();
                        }
                    }
                    else
                    {
                        EmpInfo.GetEmpByKaoqinhao(mac, info.personId, ref kaoqinhao, ref userId, ref jztel, ref name,ref isfk);
                    }

                    // The ID from the lookup is replaced by the ID carried in the event, so the
                    // empty-ID test and the record key both use the event's value.
                    jztel = info.idNumber;
                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        ret.name = name;
                        ret.idCard = jztel;
                        if (string.IsNullOrEmpty(jztel))
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = "无有效身份证号码";
                            ret.displayModContent = "无有效身份证号码";
                            ret.isOpenRelay = false;
                            return;
                        }
                        jkmSfz.userName = name;
                        jkmSfz.userIdCard = jztel;
                        jkmSfz.checkTemperature = info.temperature;
                        
                        
                        // Status strings are compared exactly, and a null or unlisted status falls
                        // to the failed branch. That branch alone sets an image (hongma_1.png);
                        // the green branch here sets none.
                        if (healthInfo.qrCodeStatus == "00")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.qrCodeStatus = "00";

                           
                        }
                        else if (healthInfo.qrCodeStatus == "01")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},黄码禁止通行", name);
                            ret.displayModContent = "黄码禁止通行";
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.qrCodeStatus = "01";


                        }
                        else if (healthInfo.qrCodeStatus == "10")
                        {
                            // Status "10" is stored as EnumJKM.Red and echoed back as "10".
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},红禁止通行", name);
                            ret.displayModContent = "红禁止通行";
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Red;
                            ret.qrCodeStatus = "10";
                        }
                        else
                        {
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},健康码检验失败", name);
                            ret.displayModContent = "健康码检验失败";
                            ret.isOpenRelay = false;
                        }
                        // Here the record key is jztel on its own, without the +kaoqinhao suffix
                        // that ValidFace uses.
                        machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                        return;
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }


                }
                else
                {
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType = Model.EnumYzType.FaceYz;
                    if (string.IsNullOrEmpty(info.idcardNum) && string.IsNullOrEmpty(info.personId))
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;
                    ret.idCard = jztel;
                    if (string.IsNullOrEmpty(data.idNumber))
                    {

                        //不添加KQInfo，不计入打卡记录
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IdcardYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    if (enumYzType == Model.EnumYzType.IntChecksExamIdcardYz && info.result != (int)velvaRo.FaceCompareResult.成功
                    && data != null && !string.IsNullOrEmpty(data.idNumber))
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "人证比对失败,禁止通行";
                        ret.displayModContent = "人证比对失败,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IntChecksExamIdcardYz, sj, "STRANGERBABY", info.result == (int)velvaRo.FaceCompareResult.失败 ? "人证比对失败" : "其他", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    jkmSfz.userName = name;
                    jkmSfz.userIdCard = jztel;
                    jkmSfz.checkTemperature = info.temperature;
                    // Only status "00" triggers the employee lookup; other statuses skip it, so
                    // kaoqinhao stays empty in the record key.
                    if (healthInfo.qrCodeStatus == "00")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                        if (interType == 1)
                        {
                            int empIDval = 0;

                            DAL.cache.GetGongDiEmpByShenFenzheng(mac.DeptID, jztel, ref empIDval, ref userId, ref photoPath, ref name);
                            if (empIDval > 0)
                            {
                                kaoqinhao = empIDval.ToString();
                            }
                        }
                        else
                        {
                            EmpInfo.GetEmpByShenfenzheng(mac, data.idNumber, ref kaoqinhao, ref userId, ref photoPath, ref name,ref isfk);
                        }

                        if (!string.IsNullOrEmpty(kaoqinhao))
                        {

                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            if (kaoqinhao != "")
                            {
                                
                                openRelayJK = Model.EnumJKM.Pass;
                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                            }
                            else
                            {
                                openRelayJK = Model.EnumJKM.Pass;

                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                            }
                        }
                        else
                        {
                            openRelayJK = Model.EnumJKM.Pass;

                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            //如果开启自动添加
                            if (canAddEmp && enumYzType == Model.EnumYzType.IntChecksExamIdcardYz)
                            {
                                if (interType == 2 || interType == 4)//工地不支持
                                {
                                    //添加人员
                                    if (!string.IsNullOrEmpty(info.img))
                                    {
                                        EmpInfo.AddEmpByRZ(data, info.img, mac);
                                    }
                                }
                            }
                        }
                        ret.qrCodeStatus = "00";

                    }
                    else if (healthInfo.qrCodeStatus == "01")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = String.Format("{0},黄码禁止通行", data.name); ;
                        ret.displayModContent = "黄码禁止通行"; ;
                        ret.isOpenRelay = false;
                        openRelayJK = Model.EnumJKM.Hz;
                        ret.qrCodeStatus = "01";

                    }
                    else if (healthInfo.qrCodeStatus == "10")
                    {
                        // Status "10" in the card branch is sent with the Yellow colour, whereas
                        // the face branch sends Red for the same status.
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = String.Format("{0},红码禁止通行", data.name); ;
                        ret.displayModContent = "红码禁止通行"; ;
                        ret.isOpenRelay = false;
                        openRelayJK = Model.EnumJKM.Red;
                        ret.qrCodeStatus = "10";

                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                        ret.ttsModContent = String.Format("{0},健康码检验失败", data.name);
                        ret.displayModContent = "健康码检验失败";
                        ret.isOpenRelay = false;
                    }
                    if (enumYzType == Model.EnumYzType.IdcardYz)
                        machineYzList.AddJKM(enumYzType, sj, string.Format("{0}+{1}", data.idNumber, kaoqinhao), data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, openRelayJK);
                    else
                        machineYzList.AddJKM(enumYzType, sj, string.Format("{0}+{1}", data.idNumber, kaoqinhao), data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img, ret.isOpenRelay ? 1 : 0, openRelayJK);
                }

            }
        }

        /// <summary>
        /// QR-code check. Content containing "FJQRJKM" goes to a provider, and content containing
        /// "MZTJKM_" is refused with a prompt to present a different code. Anything else, including
        /// empty content, is reported as no QR data. Only the first case writes a record.
        /// </summary>
        public static void ValidQRCode(Model.LTPCache mac, JKMType JKMTType, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfoYf info, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(), HRServerPhotoPath);
            JKM_FJM_QrCode jkmQrCode = null;
            JKM_FJM_Ret.Root retJKM = null;
            DateTime sj = DateTime.Now;
            // The FJQRJKM test runs first, so content containing both markers takes the provider
            // path.
            if (!string.IsNullOrEmpty(info.QRdata) && info.QRdata.IndexOf("FJQRJKM") >= 0)
            {
               
                jkmQrCode = new JKM_FJM_QrCode();
                jkmQrCode.checkTemperature = info.temperature;
                jkmQrCode.qrCodeContent = info.QRdata;
                if (JKMTType == JKMType.FJM)
                {
                    retJKM = E7ZTFJM.PostQrCode(jkmQrCode);
                    
                }
                else if(JKMTType== JKMType.ZT)
                {
                    // For ZT the device serial is put in userMobile before VilidZQRCode forwards
                    // the request to E7ZTFJM.PostQrCode; any JKMTType other than FJM or ZT leaves
                    // retJKM null.
                    jkmQrCode.userMobile = mac.machine_sn;
                    VilidZQRCode(jkmQrCode, ref retJKM);
                }

                // Same pass rule as the face checks: a non-null result and Data with CheckFlag
                // exactly "TX".
                if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                {
                    ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();
                    ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                    ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                    ret.isOpenRelay = true;
                    ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                    ret.qrCodeStatus = "00";

                }
                else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                {
                    // Non-TX flags are sent here as Yellow with huangma_1.png, unlike the face
                    // branch of ValidFace, which ends on Red with hongma_1.png.
                    ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                    ret.ttsModContent = String.Format("黄码禁止通行");
                    ret.displayModContent = "黄码禁止通行";
                    ret.imgBase64 = JKMImage.GetCache("huangma_1.png");
                    ret.isOpenRelay = false;
                    ret.qrCodeStatus = "01";

                }
                else
                {
                    ret.ttsModContent = String.Format("健康码检验失败");
                    ret.displayModContent = "健康码检验失败";
                    ret.isOpenRelay = false;
                    ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                }
                // The record has an empty ID and name. Its integer argument is 0 when the relay
                // opens and 1 when it does not.
                machineYzList.Add(Model.EnumYzType.Qrc, sj, "", "", ret.isOpenRelay ? 0 : 1, info.temperature, ret.isOpenRelay, info.img);
            }
            else if (!string.IsNullOrEmpty(info.QRdata) && info.QRdata.IndexOf("MZTJKM_") >= 0)
            {
                // The MZTJKM_ marker is refused with no provider call and no record.
                ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                ret.ttsModContent = String.Format("请用福建健康码");
                ret.displayModContent = String.Format("请用福建健康码");
                ret.isOpenRelay = false;
            }
            else
            {
                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                ret.ttsModContent = String.Format("未读数到二维码数据");
                ret.displayModContent = String.Format("未读数到二维码数据");
                ret.isOpenRelay = false;
            }
        }
        public static void ValidQRCode_New(Model.LTPCache mac, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfoYf info, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(), HRServerPhotoPath);
            JKM_FJM_QrCode jkmQrCode = null;
            // A null event or healthInfo refuses entry before the QR content is examined.
            Model.velvaRo.HealthInfoNew healthInfo = (info.@event == null ? null : info.@event.healthInfo);
            if (healthInfo == null)
            {
                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                ret.ttsModContent = "健康码无效";
                ret.displayModContent = "健康码无效";
                ret.isOpenRelay = false;
                return;
            }
            long nucDateTime = 0;
            if (!string.IsNullOrWhiteSpace(healthInfo.nucleicDateTime))
            {
                long.TryParse(healthInfo.nucleicDateTime, out nucDateTime);
            }
            Model.MachineYzList PutInModels = new Model.MachineYzList();
            if (nucDateTime > 0)
            {
                DateTime NucDateTime;

                NucDateTime = DBUtility.Util.TicksToDateBySeconds(nucDateTime / 1000);
                healthInfo.nucleicDate = NucDateTime.ToString("yyyy-MM-dd HH:mm:00");
                ret.nucleicDate = healthInfo.nucleicDate;
                ret.nucleicStatus = healthInfo.nucleicStatus;
                PutInModels.nucleicAcidTime = NucDateTime;
            }
            if (!string.IsNullOrEmpty(healthInfo.vaccinate))
            {
                ret.vaccinate = healthInfo.vaccinate;
            }
            ret.name = healthInfo.name;
            ret.idCard = healthInfo.idCard;
            
            
            PutInModels.vaccineStatus = healthInfo.vaccinate;
            PutInModels.nucleicAcidOrgan = "";
            PutInModels.nucleicAcidTest = healthInfo.nucleicStatus;
            machineYzList.modelAddHs = PutInModels;

            DateTime sj = DateTime.Now;
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            if (!string.IsNullOrEmpty(info.QRdata) && info.QRdata.IndexOf("FJQRJKM") >= 0)
            {

                jkmQrCode = new JKM_FJM_QrCode();
                jkmQrCode.checkTemperature = info.temperature;
                jkmQrCode.qrCodeContent = info.QRdata;
                // Statuses "01", "10", null or anything else all collapse into one non-green
                // refusal with a single record.
                if(healthInfo.qrCodeStatus!= "00")
                {
                    ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                    ret.ttsModContent = String.Format("{0},非绿码禁止通行", healthInfo.name);
                    ret.displayModContent = "非绿码禁止通行";
                    ret.isOpenRelay = false;
                    openRelayJK = Model.EnumJKM.Hz;
                    ret.qrCodeStatus = "01";

                    // The record key is healthInfo.idCard and the name comes from healthInfo,
                    // since no lookup is done in this method.
                    machineYzList.AddJKM(Model.EnumYzType.Qrc, sj, healthInfo.idCard, healthInfo.name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                    return;
                }
                ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();
                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                ret.isOpenRelay = true;
                openRelayJK = Model.EnumJKM.Pass;
                ret.qrCodeStatus = "00";

               
                machineYzList.AddJKM(Model.EnumYzType.Qrc, sj, healthInfo.idCard, healthInfo.name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
            }
            else
            {
                // No record is written for missing or unrecognised content, but ret.name,
                // ret.idCard and the nucleic fields were already filled from healthInfo above.
                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                ret.ttsModContent = String.Format("未读数到二维码数据");
                ret.displayModContent = String.Format("未读数到二维码数据");
                ret.isOpenRelay = false;
            }
        }


        /// <summary>
        /// Variant of ValidFace without auto-enrolment. In the card branch the person is looked up
        /// first and the provider is asked only for a known person; an unknown card holder is
        /// refused as an illegal user and gets two records. Record keys are the bare ID number, and
        /// a non-TX result may show the provider's error text.
        /// </summary>
        public static void ValidFaceFK(Model.LTPCache mac, JKMType JKMTType, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            JKM_FJM_SFZ jkmSfz = new JKM_FJM_SFZ();
            JKM_FJM_Ret.Root retJKM = null;
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(),HRServerPhotoPath);
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            string kaoqinhao = "";
            string userId = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            bool isfk = false;
            DateTime sj = DateTime.Now;
            string path = "";
            if (info.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {
                int empID = 0;
                if (info.data == null)
                {
                    // Stranger handling matches ValidFace: fixed labels, no lookup and no provider
                    // call.
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客禁止通行";
                        ret.displayModContent = "访客禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    if (interType == 1)
                    {
                        empID = 0;
                        DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name);
                        if (empID > 0)
                        {
                            kaoqinhao = empID.ToString();
                        }
                    }
                    else
                    {
                        EmpInfo.GetEmpByKaoqinhao(mac, info.personId, ref kaoqinhao, ref userId, ref jztel, ref name,ref isfk);
                    }

                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        ret.name = name;
                        ret.idCard = jztel;
                        if (string.IsNullOrEmpty(jztel))
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = "无有效身份证号码";
                            ret.displayModContent = "无有效身份证号码";
                            ret.isOpenRelay = false;
                            return;
                        }
                        jkmSfz.userName = name;
                        jkmSfz.userIdCard = jztel;
                        jkmSfz.checkTemperature = info.temperature;
                        if (JKMTType == JKMType.FJM)
                        {
                            retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                        }
                        else if(JKMTType== JKMType.ZT)
                        {
                            jkmSfz.userMobile = mac.machine_sn;

                            VilidZT(jkmSfz, ref retJKM);
                        }
                        // As in ValidFace, attendance is written for a known face before the
                        // provider result is read.
                        KqJLUpload.AddJL(mac, info.personId, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath, info.temperature, ref path);

                        if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                        {
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.qrCodeStatus = "00";
                            
                            // The green record is keyed by the bare jztel; the return keeps the
                            // shared call below from adding a second record.
                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                            return;
                        } else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                        {
                            // As in ValidFace, the Red colour and the later hongma_1.png
                            // assignment are what the non-TX case finally sends.
                            ret.imgBase64 = JKMImage.GetCache("huangma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},黄码禁止通行", name); ;
                            ret.displayModContent = "黄码禁止通行"; ;
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.qrCodeStatus = "01";
                            

                        }
                        else
                        {
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},健康码检验失败", name); ;
                            ret.displayModContent = "健康码检验失败"; ;
                            ret.isOpenRelay = false;
                        }

                        machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                        return;
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;

                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }


                }
                else
                {
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType = Model.EnumYzType.FaceYz;
                    if (string.IsNullOrEmpty(info.idcardNum) && string.IsNullOrEmpty(info.personId))
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;
                    ret.idCard = jztel;
                    if (string.IsNullOrEmpty(data.idNumber))
                    {

                        //不添加KQInfo，不计入打卡记录
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IdcardYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    if (enumYzType == Model.EnumYzType.IntChecksExamIdcardYz && info.result != (int)velvaRo.FaceCompareResult.成功
                    && data != null && !string.IsNullOrEmpty(data.idNumber))
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "人证比对失败,禁止通行";
                        ret.displayModContent = "人证比对失败,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IntChecksExamIdcardYz, sj, "STRANGERBABY", info.result == (int)velvaRo.FaceCompareResult.失败 ? "人证比对失败" : "其他", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    jkmSfz.userName = name;
                    jkmSfz.userIdCard = jztel;
                    jkmSfz.checkTemperature = info.temperature;

                    // Green is set provisionally before the lookup; each branch that follows
                    // overwrites it with its own colour.
                    ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿

                    if (interType == 1)
                    {
                        int empIDval = 0;

                        DAL.cache.GetGongDiEmpByShenFenzheng(mac.DeptID, jztel, ref empIDval, ref userId, ref photoPath, ref name);
                        if (empIDval > 0)
                        {
                            kaoqinhao = empIDval.ToString();
                        }
                    }
                    else
                    {
                        EmpInfo.GetEmpByShenfenzheng(mac, data.idNumber, ref kaoqinhao, ref userId, ref photoPath, ref name,ref isfk);
                    }

                    
                        // The provider is called only after the lookup matched, so unknown card
                        // holders never reach it.
                        if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        if (JKMTType == JKMType.FJM)
                        {
                            retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                        }
                        else if(JKMTType == JKMType.ZT)
                        {
                            jkmSfz.userMobile = mac.machine_sn;

                            VilidZT(jkmSfz, ref retJKM);
                        }
                        if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            ret.qrCodeStatus = "00";
                                if (kaoqinhao != "")
                            {
                                KqJLUpload.AddJL(mac,int.Parse(kaoqinhao), jztel,name,
                                    photoPath,(enumYzType == Model.EnumYzType.IdcardYz
                                        ? info.data.photoPathBase64 : info.img), System.DateTime.Now,interType.ToString(), 
                                HRServerPhotoPath,info.temperature, ref path);
                                openRelayJK = Model.EnumJKM.Pass;
                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            }
                            else
                            {
                                openRelayJK = Model.EnumJKM.Pass;

                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            }
                        } else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                            // Data is already known non-null here. When CheckFlag is empty and the
                            // provider supplied an Error.Msg, that message is spoken and displayed
                            // instead of the yellow-code text. For example, CheckFlag "" with Msg
                            // "x" shows "x", while any non-empty flag other than TX shows the
                            // yellow text.
                            if (retJKM.Response.Data != null && string.IsNullOrEmpty(retJKM.Response.Data.CheckFlag)
                                && retJKM.Response.Error != null && !string.IsNullOrEmpty(retJKM.Response.Error.Msg))
                            {
                                ret.ttsModContent = retJKM.Response.Error.Msg;
                                ret.displayModContent = retJKM.Response.Error.Msg;
                            }
                            else
                            {
                                ret.ttsModContent = String.Format("{0},黄码禁止通行", data.name); ;
                                ret.displayModContent = "黄码禁止通行"; ;
                            }
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.qrCodeStatus = "01";
                            
                        }
                        else
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = String.Format("{0},健康码检验失败", data.name);
                            ret.displayModContent = "健康码检验失败";
                            ret.isOpenRelay = false;
                        }
                    }
                    else
                    {
                        // Unknown card holder: openRelayJK is set to Pass and qrCodeStatus to "00"
                        // although the relay stays closed. A stranger record is written here, and
                        // execution then falls through to the AddJKM call below, giving a second
                        // record.
                        openRelayJK = Model.EnumJKM.Pass;
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;
                        ret.qrCodeStatus = "00";
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                    }
                    // Both record calls use the bare ID number as key and receive ret.isOpenRelay
                    // as decided above.
                    if (enumYzType == Model.EnumYzType.IdcardYz)
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, openRelayJK);
                    else
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img, ret.isOpenRelay ? 1 : 0, openRelayJK);
                }

            }
        }

        /// <summary>
        /// Variant of ValidFaceFK that takes the verdict from info.healthInfo, the EventInfo
        /// argument, rather than from bakinfo. Status "00" passes, and every other status is
        /// refused as non-green with Hz and "01". The plain-card decision differs from the other
        /// methods: it needs an empty info.name together with personId "IDCARD".
        /// </summary>
        public static void ValidFaceFK_New(Model.LTPCache mac, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(), HRServerPhotoPath);
            // A null healthInfo refuses entry before the event type or any identity is looked at.
            Model.velvaRo.HealthInfoNew healthInfo = info.healthInfo ;
            if (healthInfo == null)
            {
                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                ret.ttsModContent = "健康码无效";
                ret.displayModContent = "健康码无效";
                ret.isOpenRelay = false;
                return;
            }
            long nucDateTime = 0;
            if (!string.IsNullOrWhiteSpace(healthInfo.nucleicDateTime))
            {
                long.TryParse(healthInfo.nucleicDateTime, out nucDateTime);
            }
            Model.MachineYzList PutInModels = new Model.MachineYzList();
            if (nucDateTime > 0)
            {
                DateTime NucDateTime;

                NucDateTime = DBUtility.Util.TicksToDateBySeconds(nucDateTime / 1000);
                // Unlike the other _New methods, the date is formatted without a seconds field.
                healthInfo.nucleicDate = NucDateTime.ToString("yyyy-MM-dd HH:mm");
                ret.nucleicDate = healthInfo.nucleicDate;
                ret.nucleicStatus = healthInfo.nucleicStatus;
                PutInModels.nucleicAcidTime = NucDateTime;
            }
            if (!string.IsNullOrEmpty(healthInfo.vaccinate))
            {
                ret.vaccinate = healthInfo.vaccinate;
            }
            ret.name = healthInfo.name;
            ret.idCard = healthInfo.idCard;


            PutInModels.vaccineStatus = healthInfo.vaccinate;
            PutInModels.nucleicAcidOrgan = "";
            PutInModels.nucleicAcidTest = healthInfo.nucleicStatus;

            machineYzList.modelAddHs = PutInModels;

            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            string kaoqinhao = "";
            string userId = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            bool isfk = false;
            DateTime sj = DateTime.Now;
            string path = "";
            if (info.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {
                int empID = 0;
                if (info.data == null)
                {
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客禁止通行";
                        ret.displayModContent = "访客禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    if (interType == 1)
                    {
                        empID = 0;
                        DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name);
                        if (empID > 0)
                        {
                            kaoqinhao = empID.ToString();
                        }
                    }
                    else
                    {
                        EmpInfo.GetEmpByKaoqinhao(mac, info.personId, ref kaoqinhao, ref userId, ref jztel, ref name,ref isfk);
                    }

                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        ret.name = name;
                        ret.idCard = jztel;
                        if (string.IsNullOrEmpty(jztel))
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = "无有效身份证号码";
                            ret.displayModContent = "无有效身份证号码";
                            ret.isOpenRelay = false;
                            return;
                        }
                        
                        // Attendance is written for a known face before the status is checked, so
                        // refused non-green entries still get one.
                        KqJLUpload.AddJL(mac, info.personId, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath, info.temperature, ref path);
                        // Any status other than "00", including "10", ends here with one record
                        // and an early return.
                        if (healthInfo.qrCodeStatus != "00")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = String.Format("{0},非绿码禁止通行", name);
                            ret.displayModContent = "非绿码禁止通行";
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.qrCodeStatus = "01";

                            // The non-green record is keyed by the bare jztel; the return keeps
                            // the green record below from being written as well.
                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                            return;
                        }
                        ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                        ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                        ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                        ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                        ret.isOpenRelay = true;
                        openRelayJK = Model.EnumJKM.Pass;
                        ret.qrCodeStatus = "00";

                        machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                        return;
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                }
                else
                {
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType = Model.EnumYzType.FaceYz;
                    // A plain card read here means an empty info.name and personId exactly
                    // "IDCARD". Other combinations are treated as card plus face, so the
                    // face-comparison check below applies to them.
                    if (string.IsNullOrEmpty(info.name) && info.personId == "IDCARD")
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;
                    ret.idCard = jztel;
                    if (string.IsNullOrEmpty(data.idNumber))
                    {

                        //不添加KQInfo，不计入打卡记录
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IdcardYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    if (enumYzType == Model.EnumYzType.IntChecksExamIdcardYz && info.result != (int)velvaRo.FaceCompareResult.成功
                    && data != null && !string.IsNullOrEmpty(data.idNumber))
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "人证比对失败,禁止通行";
                        ret.displayModContent = "人证比对失败,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IntChecksExamIdcardYz, sj, "STRANGERBABY", info.result == (int)velvaRo.FaceCompareResult.失败 ? "人证比对失败" : "其他", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    
                    // Provisional green, overwritten by each branch that follows.
                    ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿

                    if (interType == 1)
                    {
                        int empIDval = 0;

                        DAL.cache.GetGongDiEmpByShenFenzheng(mac.DeptID, jztel, ref empIDval, ref userId, ref photoPath, ref name);
                        if (empIDval > 0)
                        {
                            kaoqinhao = empIDval.ToString();
                        }
                    }
                    else
                    {
                        EmpInfo.GetEmpByShenfenzheng(mac, data.idNumber, ref kaoqinhao, ref userId, ref photoPath, ref name,ref isfk);
                    }

                    
                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        // A non-green status writes a FaceYz record here and then falls through,
                        // so the final record call below adds a second one.
                        if (healthInfo.qrCodeStatus != "00")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = String.Format("{0},非绿码禁止通行", name);
                            ret.displayModContent = "非绿码禁止通行";
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.qrCodeStatus = "01";

                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                        } else
                        {
                            ret.qrCodeStatus = "00";
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                                if (kaoqinhao != "")
                            {
                                // Matched employees with status "00" get an attendance record; the
                                // image is the card photo for a plain card read and the captured
                                // face otherwise.
                                KqJLUpload.AddJL(mac, int.Parse(kaoqinhao), jztel, name,
                                    photoPath, (enumYzType == Model.EnumYzType.IdcardYz
                                    ? info.data.photoPathBase64 : info.img), System.DateTime.Now, interType.ToString(),
                                HRServerPhotoPath, info.temperature, ref path);
                                openRelayJK = Model.EnumJKM.Pass;
                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            }
                            else
                            {
                                openRelayJK = Model.EnumJKM.Pass;

                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            }

                        }
                            
                    }
                    else
                    {
                        // As in ValidFaceFK, an unmatched card holder gets openRelayJK Pass and
                        // status "00" with the relay closed, plus a stranger record before the
                        // final one.
                        openRelayJK = Model.EnumJKM.Pass;
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;
                        ret.qrCodeStatus = "00";
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                    }
                    // A plain card read is recorded with the stranger labels and only the captured
                    // image, whatever the outcome. The other mode passes info.img in both image
                    // slots of AddJKM.
                    if (enumYzType == Model.EnumYzType.IdcardYz)
                        machineYzList.Add(enumYzType, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                    else
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.img,info.img, ret.isOpenRelay ? 1 : 0, openRelayJK);
                }

            }
        }


        /// <summary>
        /// Variant of ValidFaceFK whose body argument is logged when a face matches nobody.
        /// ret.idCard receives the output of DBUtility.Util.ReplaceWithSpecialChar rather than the
        /// raw ID. In the card branch, a green card holder who is not an employee may still pass
        /// through an entry found by DAL.HL.FKJKM.GetFkInfo.
        /// </summary>
        public static void ValidFaceFKHL(Model.LTPCache mac, JKMType JKMTType, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info, string body, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            JKM_FJM_SFZ jkmSfz = new JKM_FJM_SFZ();
            JKM_FJM_Ret.Root retJKM = null;
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(), HRServerPhotoPath);
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            string kaoqinhao = "";
            string userId = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            bool isfk = false;
            DateTime sj = DateTime.Now;
            string path = "";
            if (info.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {
                int empID = 0;
                
                if (info.data == null)
                {
                    
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客禁止通行";
                        ret.displayModContent = "访客禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    if (interType == 1)
                    {
                        empID = 0;
                        DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name);
                        if (empID > 0)
                        {
                            kaoqinhao = empID.ToString();
                        }
                    }
                    else
                    {
                        EmpInfo.GetEmpByKaoqinhao(mac, info.personId, ref kaoqinhao, ref userId, ref jztel, ref name,ref isfk);
                    }

                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        // This empty test must stay ahead of the Length tests below: it returns on
                        // null, so jztel is non-null there.
                        if (string.IsNullOrEmpty(jztel))
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = "无有效身份证号码";
                            ret.displayModContent = "无有效身份证号码";
                            ret.isOpenRelay = false;
                            return;
                        }
                        ret.name = name;
                        // Only lengths 15 and 18-or-more go through ReplaceWithSpecialChar (start
                        // 7 or 9, count 3, "*"); any other length leaves ret.idCard unset. The
                        // unmodified jztel is still what the provider and the record receive.
                        if (jztel.Length == 15)
                        {
                            ret.idCard = DBUtility.Util.ReplaceWithSpecialChar(jztel, 7, 3, "*");
                        } else if (jztel.Length >= 18)
                        {
                            ret.idCard = DBUtility.Util.ReplaceWithSpecialChar(jztel, 9, 3, "*");
                        }
                        jkmSfz.userName = name;
                        jkmSfz.userIdCard = jztel;
                        jkmSfz.checkTemperature = info.temperature;
                        if (JKMTType == JKMType.FJM)
                        {
                            retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                        }
                        else if (JKMTType == JKMType.ZT)
                        {
                            jkmSfz.userMobile = mac.machine_sn;

                            VilidZT(jkmSfz, ref retJKM);
                        }
                        KqJLUpload.AddJL(mac, info.personId, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath, info.temperature, ref path);

                        if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                        {
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.qrCodeStatus = "00";
                            
                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                            return;
                        } else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                        {
                            ret.imgBase64 = JKMImage.GetCache("huangma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},黄码禁止通行", name); ;
                            ret.displayModContent = "黄码禁止通行"; ;
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.qrCodeStatus = "01";
                            

                        }
                        else
                        {
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},健康码检验失败", name); ;
                            ret.displayModContent = "健康码检验失败"; ;
                            ret.isOpenRelay = false;
                        }

                        machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                        return;
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;
                        
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        // Writes the device serial and the raw body to the FK log, so an unmatched
                        // personId can be traced afterwards.
                        LogManage.WriteLog11(AccessLog.AllLogType.FK.ToString(),
                       string.Format("非法用户,禁止通行-callbackHealthFJM-{0}:{1}", mac.machine_sn,body));
                        return;
                    }


                }
                else
                {
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType = Model.EnumYzType.FaceYz;
                    if (string.IsNullOrEmpty(info.idcardNum) && string.IsNullOrEmpty(info.personId))
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;
                    
                    // The null tests are needed because the card read may lack an ID; the empty-ID
                    // refusal comes only after this step.
                    if (jztel != null && jztel.Length == 15)
                    {
                        ret.idCard = DBUtility.Util.ReplaceWithSpecialChar(jztel, 7, 3, "*");
                    }
                    else if(jztel != null && jztel.Length>=18)
                    {
                        ret.idCard = DBUtility.Util.ReplaceWithSpecialChar(jztel, 9, 3, "*");
                    }
                    if (string.IsNullOrEmpty(data.idNumber))
                    {

                        //不添加KQInfo，不计入打卡记录
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IdcardYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    if (enumYzType == Model.EnumYzType.IntChecksExamIdcardYz && info.result != (int)velvaRo.FaceCompareResult.成功
                    && data != null && !string.IsNullOrEmpty(data.idNumber))
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "人证比对失败,禁止通行";
                        ret.displayModContent = "人证比对失败,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IntChecksExamIdcardYz, sj, "STRANGERBABY", info.result == (int)velvaRo.FaceCompareResult.失败 ? "人证比对失败" : "其他", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    jkmSfz.userName = name;
                    jkmSfz.userIdCard = jztel;
                    jkmSfz.checkTemperature = info.temperature;
                    if (JKMTType == JKMType.FJM)
                    {
                        retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                    }
                    else if (JKMTType == JKMType.ZT)
                    {
                        jkmSfz.userMobile = mac.machine_sn;

                        VilidZT(jkmSfz, ref retJKM);
                    }
                    if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                        // Stays 0 unless the GetFkInfo lookup finds an entry; a positive value
                        // lets a non-employee pass below.
                        int idDFK = 0;
                        if (interType == 1)
                        {
                            int empIDval = 0;

                            DAL.cache.GetGongDiEmpByShenFenzheng(mac.DeptID, jztel, ref empIDval, ref userId, ref photoPath, ref name);
                            if (empIDval > 0)
                            {
                                kaoqinhao = empIDval.ToString();
                            }
                        }
                        else
                        {
                            EmpInfo.GetEmpByShenfenzheng(mac, data.idNumber, ref kaoqinhao, ref userId, ref photoPath, ref name,ref isfk);
                            // The GetFkInfo lookup runs only for interType values other than 1,
                            // and only when the employee lookup left kaoqinhao as the empty
                            // string; it may also replace name.
                            if(kaoqinhao=="")
                            {
                                DAL.HL.FKJKM.GetFkInfo(data.idNumber, ref idDFK, ref name);
                                if(idDFK>0)
                                {
                                    isfk = true;
                                }
                                
                            }
                            
                        }

                        if (!string.IsNullOrEmpty(kaoqinhao))
                        {
                            
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            // Matched employees get an attendance record keyed by
                            // int.Parse(kaoqinhao), which must therefore be numeric.
                            KqJLUpload.AddJL(mac,int.Parse(kaoqinhao), jztel,name,
                                photoPath,(enumYzType == Model.EnumYzType.IdcardYz
                                ? info.data.photoPathBase64 : info.img), System.DateTime.Now,interType.ToString(), 
                            HRServerPhotoPath,info.temperature, ref path);
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                        }
                        else if (idDFK>0)
                        {
                            // Pass through a GetFkInfo entry: the relay opens with a visitor text
                            // and the Green set above, and no attendance record is written.
                            openRelayJK = Model.EnumJKM.Pass;

                            ret.ttsModContent = String.Format("{0},访客绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}访客绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                        }
                        else
                        {
                            // Neither employee nor GetFkInfo entry: refused, yet qrCodeStatus
                            // below is still "00" and openRelayJK stays UnKnow in the record.
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("陌生人禁止进出"); 
                            ret.displayModContent = "陌生人禁止进出";
                            ret.isOpenRelay = false;
                        }

                        ret.qrCodeStatus = "00";
                    }
                    else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        
                        ret.ttsModContent = String.Format("{0},黄码禁止通行", data.name);
                        ret.displayModContent = "黄码禁止通行";
                        ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                        ret.isOpenRelay = false;
                        openRelayJK = Model.EnumJKM.Hz;
                        ret.qrCodeStatus = "01";
                        
                    }
                    else
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                        ret.ttsModContent = String.Format("{0},健康码检验失败", data.name);
                        ret.displayModContent = "健康码检验失败";
                        ret.isOpenRelay = false;
                        
                    }
                    // Final record keyed by the bare ID number, reached by every card outcome that
                    // did not return early.
                    if (enumYzType == Model.EnumYzType.IdcardYz)
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, openRelayJK);
                    else
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img, ret.isOpenRelay ? 1 : 0, openRelayJK);


                }
            }

        }
        /// <summary>
        /// Visitor-gate variant. A face event never calls a provider: known employees pass by name,
        /// people flagged by isfk get the 内部人员通道 refusal, and strangers are asked to swipe an ID
        /// card. A card event stores the visitor detail and calls the provider. On a pass it then
        /// requires a device area containing 厂区 and a matching, active, approved entry for that
        /// area before opening.
        /// </summary>
        public static void ValidFaceFKHL_BS(Model.LTPCache mac, JKMType JKMTType, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info,string body, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            JKM_FJM_SFZ jkmSfz = new JKM_FJM_SFZ();
            JKM_FJM_Ret.Root retJKM = null;
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(), HRServerPhotoPath);
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            string kaoqinhao = "";
            string userId = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            // isSB, area and isActive are strings and isCY is a bool; all four are filled by
            // GetFkInfo_BS and tested against "1", jzCode and "4" below.
            string isSB = "";
            string area = "";
            string isActive = "";
            bool isfk =false;
            bool isCY = false;
            // Used both for the records and as the lookup time passed to GetFkInfo_BS.
            DateTime sj = DateTime.Now;
            string path = "";
            if (info.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {
                int empID = 0;

                if (info.data == null)
                {

                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {

                        // Strangers are refused here without any record, unlike the other face
                        // checks.
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客请刷身份证";
                        ret.displayModContent = "访客请刷身份证";
                        ret.isOpenRelay = false;
                        return;
                    }
                    if (interType == 1)
                    {
                        empID = 0;
                        DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name);
                        if (empID > 0)
                        {
                            kaoqinhao = empID.ToString();
                        }
                    }
                    else
                    {
                        EmpInfo.GetEmpByKaoqinhao(mac, info.personId, ref kaoqinhao, ref userId, ref jztel, ref name,ref isfk);
                    }

                    // isfk is filled only by EmpInfo.GetEmpByKaoqinhao, so for interType 1 it
                    // stays false and this refusal cannot occur.
                    if (isfk)
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "内部人员通道";
                        ret.displayModContent = "内部人员通道";
                        ret.isOpenRelay = false;
                        return;
                    }
                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        ret.name = name;
                        // Here jztel itself is overwritten by the ReplaceWithSpecialChar result,
                        // so the value copied into jkmSfz below is the replaced one. Other lengths
                        // leave both jztel and ret.idCard untouched.
                        if (jztel.Length == 15)
                        {
                            jztel = DBUtility.Util.ReplaceWithSpecialChar(jztel, 7, 3, "*");
                            ret.idCard = jztel;
                        }
                        else if (jztel.Length >= 18)
                        {
                            jztel = DBUtility.Util.ReplaceWithSpecialChar(jztel, 9, 3, "*");
                            ret.idCard = jztel;
                        }
                        jkmSfz.userName = name;
                        jkmSfz.userIdCard = jztel;
                        jkmSfz.checkTemperature = info.temperature;
                        // Attendance is written and the relay opened without any health check.
                        KqJLUpload.AddJL(mac, info.personId, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath, info.temperature, ref path);

                        ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                        ret.ttsModContent = String.Format("{0},请通行", name);
                        ret.displayModContent = String.Format("{0}请通行", name);
                        ret.isOpenRelay = true;
                        openRelayJK = Model.EnumJKM.Pass;
                        ret.qrCodeStatus = "00";

                        
                        // This pass returns without a MachineYzList record; only AddJL logs it.
                        return;
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;

                        LogManage.WriteLog11(AccessLog.AllLogType.FK.ToString(),
                            string.Format("非法用户,禁止通行-callbackHealthFJM-{0}:{1}", mac.machine_sn, body));
                        return;
                    }


                }
                else
                {
                    // ID numbers longer than 18 characters are cut to their first 18, so a
                    // 20-character read keeps characters 1 to 18. The change is made on info.data
                    // itself, so the caller's object sees it too.
                    if (info != null && info.data != null && info.data.idNumber!=null && info.data.idNumber.Length>18)
                    {
                        info.data.idNumber = info.data.idNumber.Substring(0, 18);
                    }
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType = Model.EnumYzType.FaceYz;
                    if (string.IsNullOrEmpty(info.idcardNum) && string.IsNullOrEmpty(info.personId))
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;


                    // An unreadable card is refused with no record.
                    if (string.IsNullOrEmpty(data.idNumber))
                    {


                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        return;
                    }
                    jkmSfz.userName = name;
                    jkmSfz.userIdCard = jztel;
                    jkmSfz.checkTemperature = info.temperature;


                    // The visitor detail is stored before the provider call and whatever its
                    // outcome. The Base64 photo is preferred, the photo path alone is used only
                    // when no Base64 is present, and nothing is written when both are blank.
                    if (!string.IsNullOrWhiteSpace(data.photoPathBase64))
                    {
                        FKUserDetail.WriteData(bakinfo.ip, data.idNumber, data.name,
                        data.photoPath, data.photoPathBase64, mac.DBName, mac);
                    } else if (!string.IsNullOrWhiteSpace(data.photoPath))
                    {
                        FKUserDetail.WriteData(bakinfo.ip, data.idNumber, data.name,
                        data.photoPath, "", mac.DBName, mac);
                    }
                    
                    if (JKMTType == JKMType.FJM)
                    {
                        retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                    }
                    else if (JKMTType == JKMType.ZT)
                    {
                        jkmSfz.userMobile = mac.machine_sn;

                        VilidZT(jkmSfz, ref retJKM);
                    }
                    if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                        int idDFK = 0;
                        // jzCode is the parent area name for this device; if it lacks 厂区, the
                        // relay stays closed and the method returns without a record.
                        string jzCode = DAL.HL.FKJKM.GetAreaNameParent(mac.machine_sn);
                        if (jzCode.IndexOf("厂区") < 0)
                        {
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.ttsModContent = "设备不在厂区下面";
                            ret.displayModContent = "设备不在厂区下面";
                            ret.isOpenRelay = false;
                            return;
                        }
                        // Looks up an entry for this time, name, ID and area. Besides idDFK it
                        // replaces name, kaoqinhao and photoPath and fills isSB, isCY, area and
                        // isActive for the tests below.
                        DAL.HL.FKJKM.GetFkInfo_BS(sj,data.name,data.idNumber,jzCode, ref idDFK, ref name, ref kaoqinhao,ref photoPath,ref isSB,ref isCY,ref area,ref isActive);

                        if (idDFK > 0)
                        {
                            isfk = true;
                            // Entries are refused on devices whose EnableFk is not "1"; this
                            // refusal and the ones after it return early and write no record.
                            if (mac.EnableFk != "1")
                            {
                                openRelayJK = Model.EnumJKM.Pass;
                                ret.ttsModContent = String.Format("员工通道访客禁止通行");
                                ret.displayModContent = "员工通道访客禁止通行";
                                ret.isOpenRelay = false;
                                return;
                            }

                            if (isActive != "1")
                            {
                                
                                openRelayJK = Model.EnumJKM.Pass;
                                ret.ttsModContent = String.Format("访客记录已失效");
                                ret.displayModContent = "访客记录已失效";
                                ret.isOpenRelay = false;
                                return;
                            }
                            // The entry's area must be non-empty and equal to this device's
                            // jzCode; otherwise the person has no rights at this device.
                            if(area != "" && jzCode != "" && area == jzCode)
                            {
                                // isSB must be "1" and then isCY must be true before the relay
                                // opens; each failure returns with its own message.
                                if (isSB != "1")
                                {
                                    openRelayJK = Model.EnumJKM.Pass;
                                    ret.ttsModContent = String.Format("访客未审核禁止通行");
                                    ret.displayModContent = String.Format("访客未审核通过");
                                    ret.isOpenRelay = false;
                                    return;
                                }
                                if (!isCY)
                                {
                                    openRelayJK = Model.EnumJKM.Pass;
                                    ret.ttsModContent = String.Format("未发放访客卡禁止通行");
                                    ret.displayModContent = String.Format("请到保安处进行访客确认");
                                    ret.isOpenRelay = false;
                                    return;
                                }
                                else
                                {

                                    openRelayJK = Model.EnumJKM.Pass;
                                    ret.ttsModContent = String.Format("{0},请通行", name);
                                    ret.displayModContent = String.Format("{0}请通行", name);
                                    ret.isOpenRelay = true;

                                    // The pass is logged as an FKEmpInOut entry rather than
                                    // through KqJLUpload. EveryDay holds the date as an
                                    // eight-digit yyyyMMdd integer.
                                    Model.FKEmpInOut emp = new Model.FKEmpInOut();
                                    emp.EmpID = idDFK;
                                    emp.Checktime = sj;
                                    emp.Kaoqinhao = kaoqinhao;

                                    emp.inout = mac.inout;
                                    emp.MachineID = mac.ID;
                                    emp.EveryDay = int.Parse(sj.ToString("yyyyMMdd"));
                                    emp.Kaoqinhao = kaoqinhao;
                                    emp.addtime = DateTime.Now;
                                    // An empty temperature stores 0; a non-empty value that is not
                                    // a decimal makes decimal.Parse throw.
                                    emp.temperature = string.IsNullOrEmpty(info.temperature) ? 0 : decimal.Parse(info.temperature);
                                    emp.JKM = (int)openRelayJK;

                                    FKEmpInOut.AddJL(mac, emp, jztel, name,
                                   (enumYzType == Model.EnumYzType.IdcardYz
                                   ? info.data.photoPathBase64 : info.img), interType.ToString()
                                   , HRServerPhotoPath);
                                }

                            }
                            else
                            {
                                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                ret.ttsModContent = String.Format("无权限进出该厂区");
                                ret.displayModContent = "无权限进出该厂区";
                                ret.isOpenRelay = false;
                                return;
                            }
                        } else
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.isOpenRelay = false;
                            // isActive "4" from GetFkInfo_BS is reported as an ID registration
                            // error, and the card name, ID and raw body are logged.
                            if (isActive =="4")
                            {
                                ret.ttsModContent = String.Format("身份证登记有误");
                                ret.displayModContent = "身份证登记有误";
                                LogManage.WriteLog11(AccessLog.AllLogType.FK.ToString(),
                            string.Format("身份证登记有误-{0}:{1},body:{2} ", data.name, data.idNumber, body));
                            } else
                            {
                                ret.ttsModContent = String.Format("陌生人禁止进出");
                                ret.displayModContent = "陌生人禁止进出";
                                // The raw body is logged for this one device serial only.
                                if (mac.machine_sn == "E03C1CB2CAED5502")
                                {
                                    LogManage.WriteLog11(AccessLog.AllLogType.FK.ToString(),
                                        string.Format("ValidFaceFKHL_BS,body:{0} ", body));
                                }
                            }
                        }

                        // Reached by an entry pass and by a refusal without an entry; both then
                        // fall through to the final record.
                        ret.qrCodeStatus = "00";
                        
                    }
                    else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                    {
                        // A non-TX flag skips the area and entry checks entirely.
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();

                        ret.ttsModContent = String.Format("{0},黄码禁止通行", data.name);
                        ret.displayModContent = "黄码禁止通行";
                        ret.isOpenRelay = false;
                        openRelayJK = Model.EnumJKM.Hz;
                        ret.qrCodeStatus = "01";

                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                        ret.ttsModContent = String.Format("{0},健康码检验失败", data.name);
                        ret.displayModContent = "健康码检验失败";
                        ret.isOpenRelay = false;
                    }
                    if (enumYzType == Model.EnumYzType.IdcardYz)
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, openRelayJK);
                    else
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img, ret.isOpenRelay ? 1 : 0, openRelayJK);


                }
            }

        }

        /// <summary>
        /// Check for interType 1 only. The cache lookup returns a status in photoPath and a text in
        /// isfk. An empty status is refused as not reported, any status other than "1" is refused
        /// with the isfk text when present, and only "1" proceeds to the provider. In the card
        /// branch the same gate runs after the card checks and before the provider.
        /// </summary>
        public static void ValidSJFYFace(Model.LTPCache mac, JKMType JKMTType, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            JKM_FJM_SFZ jkmSfz = new JKM_FJM_SFZ();
            JKM_FJM_Ret.Root retJKM = null;
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(),HRServerPhotoPath);
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            // Any other interType is refused up front without a record.
            if (interType!=1)
            {
                //非工地不验证
                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                ret.ttsModContent = String.Format("仅限工地模式");
                ret.displayModContent = "仅限工地模式"; ;
                ret.isOpenRelay = false;
                return;
            }
            string kaoqinhao = "";
            string userId = "";
            string empPhotoPath = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            string isfk = "";
            DateTime sj = DateTime.Now;
            string path = "";
            if (info.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {
                int empID = 0;
                if (info.data == null)
                {
                    
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客禁止通行";
                        ret.displayModContent = "访客禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }

                    empID = 0;
                    // This overload also fills photoPath and isfk, which here carry a status
                    // compared with "" and "1" and a text shown on refusal, not a file path.
                    DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name,ref photoPath,ref isfk);
                    if (empID > 0)
                    {
                        kaoqinhao = empID.ToString();
                    }
                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        if (photoPath == "")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                            ret.ttsModContent = "防疫平台未上报";
                            ret.displayModContent = "防疫平台未上报";
                            ret.isOpenRelay = false;
                            // Gate refusals are recorded under the person's ID and name, not the
                            // stranger labels.
                            machineYzList.Add(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img);
                            return;
                        }
                        if (photoPath != "1" || photoPath == "")
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                            ret.ttsModContent = "不符合防疫规则禁止通行";
                            ret.displayModContent = string.IsNullOrEmpty(isfk) ? "不符合防疫规则" : isfk;
                            ret.isOpenRelay = false;
                            machineYzList.Add(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img);
                            return;
                        }
                        ret.name = name;
                        ret.idCard = jztel;
                        if (string.IsNullOrEmpty(jztel))
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = "无有效身份证号码";
                            ret.displayModContent = "无有效身份证号码";
                            ret.isOpenRelay = false;
                            return;
                        }
                        jkmSfz.userName = name;
                        jkmSfz.userIdCard = jztel;
                        jkmSfz.checkTemperature = info.temperature;
                        // The provider is called only after the gate and the ID check passed.
                        if (JKMTType == JKMType.FJM)
                        {
                            retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                        }
                        else if (JKMTType == JKMType.ZT)
                        {
                            jkmSfz.userMobile = mac.machine_sn;

                            VilidZT(jkmSfz, ref retJKM);
                        }
                        // As in ValidFace, attendance is written before the provider result is
                        // read.
                        KqJLUpload.AddJL(mac, info.personId, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath, info.temperature, ref path);
                        if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                        {
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png"); 
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.qrCodeStatus = "00";

                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                            return;
                        } else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                        {
                            ret.imgBase64 = JKMImage.GetCache("huangma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},黄码禁止通行", name);
                            ret.displayModContent = "黄码禁止通行";
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.isOpenRelay = false;
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.qrCodeStatus = "01";
                            

                        }
                        else
                        {
                            ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = string.Format("{0},健康码检验失败", name);
                            ret.displayModContent = "健康码检验失败"; 
                            ret.isOpenRelay = false;
                        }
                        machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                        return;
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;

                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }


                }
                else
                {
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType = Model.EnumYzType.FaceYz;
                    if (string.IsNullOrEmpty(info.idcardNum) && string.IsNullOrEmpty(info.personId))
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;
                    ret.idCard = jztel;
                    if (string.IsNullOrEmpty(data.idNumber))
                    {

                        //不添加KQInfo，不计入打卡记录
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IdcardYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    if (enumYzType == Model.EnumYzType.IntChecksExamIdcardYz && info.result != (int)velvaRo.FaceCompareResult.成功
                    && data != null && !string.IsNullOrEmpty(data.idNumber))
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "人证比对失败,禁止通行";
                        ret.displayModContent = "人证比对失败,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IntChecksExamIdcardYz, sj, "STRANGERBABY", info.result == (int)velvaRo.FaceCompareResult.失败 ? "人证比对失败" : "其他", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    jkmSfz.userName = name;
                    jkmSfz.userIdCard = jztel;
                    jkmSfz.checkTemperature = info.temperature;
                    
                    
                    int empIDval = 0;

                    // Card lookup by ID in DAL.cache: empPhotoPath receives the value later handed
                    // to AddJL, while photoPath again carries the gate status.
                    DAL.cache.GetGongDiEmpByShenFenzheng(mac.DeptID, jztel, ref empIDval, ref userId, ref empPhotoPath, ref name, ref photoPath, ref isfk);
                    if (empIDval > 0)
                    {
                        kaoqinhao = empIDval.ToString();
                    }
                    // If the lookup leaves photoPath at its initial empty value, the not-reported
                    // refusal applies, so such card holders never reach the provider.
                    if (photoPath == "")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = "防疫平台未上报";
                        ret.displayModContent = "防疫平台未上报";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    if (photoPath != "1" || photoPath == "")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = "不符合防疫规则禁止通行";
                        ret.displayModContent = string.IsNullOrEmpty(isfk) ? "不符合防疫规则" : isfk;
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    if (JKMTType == JKMType.FJM)
                    {
                        retJKM = E7ZTFJM.PostSfzByCache(jkmSfz);
                    }
                    else if (JKMTType == JKMType.ZT)
                    {
                        jkmSfz.userMobile = mac.machine_sn;

                        VilidZT(jkmSfz, ref retJKM);
                    }
                    if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag == "TX")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            // Green card holders not matched in the cache still pass, but get no
                            // attendance record.
                            if (!string.IsNullOrEmpty(kaoqinhao))
                        {

                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                                if (kaoqinhao != "")
                            {
                                KqJLUpload.AddJL(mac,int.Parse(kaoqinhao), jztel, name,
                                    empPhotoPath,(enumYzType == Model.EnumYzType.IdcardYz
                                    ? info.data.photoPathBase64 : info.img), System.DateTime.Now,interType.ToString(), 
                                HRServerPhotoPath,info.temperature, ref path);
                                openRelayJK = Model.EnumJKM.Pass;
                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            }
                            else
                            {
                                openRelayJK = Model.EnumJKM.Pass;

                                ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                                ret.isOpenRelay = true;
                                ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                            }
                        }
                        else
                        {
                            openRelayJK = Model.EnumJKM.Pass;

                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;
                            ret.imgBase64 = JKMImage.GetCache("lvma_1.png");
                        }
                        ret.qrCodeStatus = "00";
                    }
                    else if (retJKM != null && retJKM.Response.Data != null && retJKM.Response.Data.CheckFlag != "TX")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = String.Format("{0},黄码禁止通行", data.name);
                        ret.displayModContent = "黄码禁止通行";
                        ret.imgBase64 = JKMImage.GetCache("hongma_1.png");
                        ret.isOpenRelay = false;
                        openRelayJK = Model.EnumJKM.Hz;
                        ret.qrCodeStatus = "01";

                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                        ret.ttsModContent = String.Format("{0},健康码检验失败", data.name);
                        ret.displayModContent = "健康码检验失败";
                        ret.isOpenRelay = false;
                    }
                    // Final record; refusals from the gate or the card checks returned earlier and
                    // wrote their own.
                    if (enumYzType == Model.EnumYzType.IdcardYz)
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64, openRelayJK);
                    else
                        machineYzList.AddJKM(enumYzType, sj, data.idNumber, data.name, info.temperature, ret.isOpenRelay, info.data.photoPathBase64,info.img,ret.isOpenRelay?1:0, openRelayJK);
                }

            }
        }




        /// <summary>
        /// Like ValidSJFYFace, but the health data come from E7SM4JDD.SM4ExecuteByCache, called
        /// with a JKM_JDD built from the ID, name, device serial and an image. On success the
        /// nucleic and vaccine fields of its result are attached to the record and echoed in ret.
        /// In the face branch success alone opens the relay; in the card branch the photoPath gate
        /// applies and healthCode decides.
        /// </summary>
        public static void ValidSJFYFaceHS(Model.LTPCache mac, JKMType JKMTType, int interType, string HRServerPhotoPath, Model.velvaRo.BackInfo bakinfo, EventInfo info, ref Model.velvaRo.EventBackInfoJKM ret)
        {
            // Stays null until a person is found, so the provider is never called for people the
            // cache does not match.
            Model.velvaRo.JKM_JDD jkmSfz = null;
            BLL.velvaRo.E7SM4JDD E7SM4JDD = new E7SM4JDD();
            Model.velvaRo.JKM_JDD_Ret retJKM = null;
            // Set by SM4ExecuteByCache; retJKM is read only when this is true.
            bool isJKSuc = false;
            string message = "";
            MachineYzList machineYzList = new MachineYzList(mac, interType.ToString(), HRServerPhotoPath);
            Model.EnumJKM openRelayJK = Model.EnumJKM.UnKnow;
            if (interType != 1)
            {
                //非工地不验证
                ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                ret.ttsModContent = String.Format("仅限工地模式");
                ret.displayModContent = "仅限工地模式"; ;
                ret.isOpenRelay = false;
                return;
            }
            string kaoqinhao = "";
            string userId = "";
            string empPhotoPath = "";
            string name = "";
            string jztel = "";
            string photoPath = "";
            string isfk = "";
            // Replaced by a fresh instance on a successful provider call before being attached as
            // modelAddHs.
            Model.MachineYzList machineAddHs = new Model.MachineYzList();

            DateTime sj = DateTime.Now;
            string path = "";
            if (info.eventType == (int)velvaRo.EventTypeEnum.full_empty)
            {
                int empID = 0;
                if (info.data == null)
                {
                    
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))            //陌生人
                    {

                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "访客禁止通行";
                        ret.displayModContent = "访客禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    empID = 0;
                    // Face lookup also fills photoPath and isfk, but the face branch below does
                    // not test them.
                    DAL.cache.GetGongDiEmp(mac.DeptID, info.personId, ref empID, ref jztel, ref name,ref photoPath,ref isfk);
                    if (empID > 0)
                    {
                        kaoqinhao = empID.ToString();

                        ret.name = name;
                        ret.idCard = jztel;
                        // Face events send the captured image; card events below send the card
                        // photo.
                        jkmSfz = new Model.velvaRo.JKM_JDD(jztel, name,mac.machine_sn,info.img);
                        E7SM4JDD.SM4ExecuteByCache(jkmSfz, false, ref isJKSuc, ref message, ref retJKM);
                        if (isJKSuc)
                        {
                            machineAddHs = new Model.MachineYzList();
                            // hsjcjgmc goes to vaccineStatus and hsjcjg to nucleicAcidTest. A
                            // non-empty hsjcsj must parse as a DateTime, or DateTime.Parse throws.
                            machineAddHs.vaccineStatus = retJKM.hsjcjgmc;
                            machineAddHs.nucleicAcidTest = retJKM.hsjcjg;
                            machineAddHs.nucleicAcidOrgan = "";
                            if(!string.IsNullOrEmpty( retJKM.hsjcsj))
                                machineAddHs.nucleicAcidTime =
                                    System.DateTime.Parse(retJKM.hsjcsj);


                            machineYzList.modelAddHs = machineAddHs;
                        }
                    }



                    if (!string.IsNullOrEmpty(kaoqinhao))
                    {
                        ret.name = name;
                        ret.idCard = jztel;
                        if (string.IsNullOrEmpty(jztel))
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = "无有效身份证号码";
                            ret.displayModContent = "无有效身份证号码";
                            ret.isOpenRelay = false;
                            return;
                        }
                        // In the face branch a successful call passes without consulting
                        // healthCode.
                        if (isJKSuc)
                        {
                            KqJLUpload.AddJL(mac, info.personId, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath, info.temperature, ref path);
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;

                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                            ret.qrCodeStatus = "00";
                            // The same hsjcsj text fills both nucleicDate and vaccinateDate.
                            ret.nucleicDate = ret.vaccinateDate = retJKM.hsjcsj;
                            ret.nucleicStatus = retJKM.hsjcjg;
                            ret.vaccinate = retJKM.hsjcjgmc;
                            return;
                        }
                        else
                        {
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = string.Format("校验失败,禁止通行");
                            ret.displayModContent = string.Format("校验失败禁止通行");
                            ret.isOpenRelay = false;

                            // A failed call logs the provider message and returns without a
                            // record.
                            LogManage.WriteLog(AccessLog.AllLogType.FK.ToString(), "健康码请求失败:" + message);
                            return;
                        }


                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "非法用户,禁止通行";
                        ret.displayModContent = "非法用户,禁止通行";
                        ret.isOpenRelay = false;

                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }

                }
                else
                {
                    Model.velvaRo.EventInfo_IDCardFace data = info.data;
                    Model.EnumYzType enumYzType = Model.EnumYzType.FaceYz;
                    if (string.IsNullOrEmpty(info.idcardNum) && string.IsNullOrEmpty(info.personId))
                    {
                        enumYzType = Model.EnumYzType.IdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    else
                    {
                        enumYzType = Model.EnumYzType.IntChecksExamIdcardYz;

                        jztel = data.idNumber;
                        name = data.name;
                    }
                    ret.name = name;
                    ret.idCard = jztel;
                    if (string.IsNullOrEmpty(data.idNumber))
                    {

                        //不添加KQInfo，不计入打卡记录
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "未读取到身份证,禁止通行";
                        ret.displayModContent = "禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IdcardYz, sj, "STRANGERBABY", "陌生人", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);
                        return;
                    }
                    if (enumYzType == Model.EnumYzType.IntChecksExamIdcardYz && info.result != (int)velvaRo.FaceCompareResult.成功
                    && data != null && !string.IsNullOrEmpty(data.idNumber))
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = "人证比对失败,禁止通行";
                        ret.displayModContent = "人证比对失败,禁止通行";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.IntChecksExamIdcardYz, sj, "STRANGERBABY", info.result == (int)velvaRo.FaceCompareResult.失败 ? "人证比对失败" : "其他", info.temperature, ret.isOpenRelay, info.data.photoPathBase64, info.img);

                        return;
                    }
                    
                    int empIDval = 0;
                    ret.name = name;
                    ret.idCard = jztel;
                    // ret.name and ret.idCard keep the card values set just above, even though
                    // this lookup may replace name.
                    DAL.cache.GetGongDiEmpByShenFenzheng(mac.DeptID, jztel, ref empIDval, ref userId, ref empPhotoPath, ref name,ref photoPath,ref isfk);
                    if (empIDval > 0)
                    {
                        kaoqinhao = empIDval.ToString();
                        // The provider is called only for a matched person. For others isJKSuc
                        // stays false, so if the gate lets them through, the refusal at the end
                        // applies.
                        jkmSfz = new Model.velvaRo.JKM_JDD(data.idNumber, data.name, mac.machine_sn, info.data.photoPathBase64);
                        E7SM4JDD.SM4ExecuteByCache(jkmSfz, false, ref isJKSuc, ref message, ref retJKM);
                        if (isJKSuc)
                        {
                            machineAddHs = new Model.MachineYzList();
                            machineAddHs.vaccineStatus = retJKM.hsjcjgmc;
                            machineAddHs.nucleicAcidTest = retJKM.hsjcjg;
                            machineAddHs.nucleicAcidOrgan = "";
                            if (!string.IsNullOrEmpty(retJKM.hsjcsj))
                                machineAddHs.nucleicAcidTime =
                                    System.DateTime.Parse(retJKM.hsjcsj);


                            machineYzList.modelAddHs = machineAddHs;
                        }
                    }


                    // Same gate as ValidSJFYFace, run after the provider call but before its
                    // result is used.
                    if (photoPath == "")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = "防疫平台未上报";
                        ret.displayModContent = "防疫平台未上报";
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }
                    if (photoPath != "1" || photoPath == "")
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();
                        ret.ttsModContent = "不符合防疫规则禁止通行";
                        ret.displayModContent = string.IsNullOrEmpty(isfk) ? "不符合防疫规则" : isfk;
                        ret.isOpenRelay = false;
                        machineYzList.Add(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img);
                        return;
                    }

                    if (isJKSuc)
                    {
                        // A pass needs healthCode 1 together with code 99; healthCode 1 with
                        // another code falls to the final else as a failed check. The AddJL call
                        // below passes empPhotoPath where the face branch passes info.personId.
                        if (retJKM.healthCode == 1 && retJKM.code == 99)
                        {
                            //核酸通过
                            KqJLUpload.AddJL(mac, empPhotoPath, info.img, System.DateTime.Now, interType.ToString(), HRServerPhotoPath, info.temperature, ref path);
                            openRelayJK = Model.EnumJKM.Pass;
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();  //绿
                            ret.ttsModContent = String.Format("{0},绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.displayModContent = String.Format("{0}绿码请通行", string.IsNullOrEmpty(info.temperature) ? "" : info.temperature + "度");
                            ret.isOpenRelay = true;

                            machineYzList.AddJKM(Model.EnumYzType.FaceYz, sj, jztel, name, info.temperature, ret.isOpenRelay, info.img, openRelayJK);
                            ret.qrCodeStatus = "00";
                            ret.nucleicDate = ret.vaccinateDate = retJKM.hsjcsj;
                            ret.nucleicStatus = retJKM.hsjcjg;
                            ret.vaccinate = retJKM.hsjcjgmc;

                            return;
                        }
                        else if ((int)retJKM.healthCode == 3)
                        {
                            //红码
                            openRelayJK = Model.EnumJKM.Red;
                            // healthCode 3 gives Red and status "01". No refusal in this chain
                            // writes a record.
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                            ret.ttsModContent = string.Format("{0},红码禁止通行", name);
                            ret.displayModContent = "红码禁止通行";
                            ret.isOpenRelay = false;
                            ret.qrCodeStatus = "01";
                        }
                        else if ((int)retJKM.healthCode == 100)
                        {
                            // healthCode 100 maps to Hz and names the person from retJKM.name
                            // rather than the card name.
                            openRelayJK = Model.EnumJKM.Hz;
                            ret.displayModColor = Model.velvaRo.EnumColor.Yellow.ToString();  //橙
                            ret.ttsModContent = string.Format("{0},橙码禁止通行", retJKM.name);
                            ret.displayModContent = "橙码禁止通行";
                            ret.isOpenRelay = false;
                            ret.qrCodeStatus = "01";
                        }
                        else if ((int)retJKM.healthCode == 101)
                        {
                            // healthCode 101 keeps the relay closed but reports Green and "00",
                            // with a prompt to retry.
                            openRelayJK = Model.EnumJKM.UnKnow;
                            ret.displayModColor = Model.velvaRo.EnumColor.Green.ToString();
                            ret.ttsModContent = String.Format("健康码校验失败请重试");
                            ret.displayModContent = "健康码校验失败请重试";
                            ret.isOpenRelay = false;
                            ret.qrCodeStatus = "00";
                        }
                        else
                        {
                            //红
                            ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                            ret.ttsModContent = String.Format("{0},健康码检验失败", name);
                            ret.displayModContent = "健康码检验失败";
                            ret.isOpenRelay = false;
                        }
                    }
                    else
                    {
                        ret.displayModColor = Model.velvaRo.EnumColor.Red.ToString();  //红
                        ret.ttsModContent = string.Format("校验失败,禁止通行");
                        ret.displayModContent = string.Format("校验失败禁止通行");
                        ret.isOpenRelay = false;

                        // A failed provider call is logged with its message; no record is written.
                        LogManage.WriteLog(AccessLog.AllLogType.FK.ToString(), "健康码请求失败:" + message);
                    }

                }

            }
        }

        /// <summary>
        /// Replaces retJKM with a new result whose Response.Data.CheckFlag is "TX". Callers test
        /// exactly that value first, so the ZT path lands in their pass branch. Whatever retJKM
        /// held before is discarded.
        /// </summary>
        public static void VilidZT(Model.velvaRo.JKM_FJM_SFZ jkmSfz, ref Model.velvaRo.JKM_FJM_Ret.Root retJKM)
        {
            retJKM = new Model.velvaRo.JKM_FJM_Ret.Root();
            retJKM.Response = new Model.velvaRo.JKM_FJM_Ret.Response();
            retJKM.Response.Data = new Model.velvaRo.JKM_FJM_Ret.Data();
            retJKM.Response.Data.CheckFlag = "TX";
        }


        /// <summary>
        /// Forwards the QR request, already carrying userMobile, to E7ZTFJM.PostQrCode and hands
        /// back its result through retJKM.
        /// </summary>
        public static void VilidZQRCode(Model.velvaRo.JKM_FJM_QrCode jkmQrCode, ref Model.velvaRo.JKM_FJM_Ret.Root retJKM)
        {
            retJKM = E7ZTFJM.PostQrCode(jkmQrCode);
        }

    }
}
