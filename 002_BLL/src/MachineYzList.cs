/*
 * Builds verification records from what a device reports and saves them through DAL.MachineYzList.
 * Each overload fills a Model.MachineYzList with the caller's values plus DeptID, machine_sn, ID
 * and InSchool from the LTPCache passed to the constructor. It stores any photo through SavePhoto
 * and passes the model to Add(model). Add(model) copies health-code fields from modelAddHs and
 * calls dal.AddHS when a caller has set modelAddHs, and calls dal.Add otherwise. Several overloads
 * also split a trailing +number off the ID number into EmpID.
 */
using System;
using Model;

namespace BLL
{
    /// <summary>
    /// 机器验证记录表 --BLL层
    /// </summary>
    public class MachineYzList
    {
        /// <summary>
        /// Built from the same LTPCache as this object, so the DAL works on the same device.
        /// </summary>
        private readonly DAL.MachineYzList dal;
        /// <summary>
        /// Public and null by default. Once a caller sets it, every later Add on this instance goes
        /// through dal.AddHS with these values.
        /// </summary>
        public Model.MachineYzList modelAddHs=null;
        private Model.LTPCache mac;
        private string SiteAndAttendance;
        private string HRServerPhotoPath;
        public MachineYzList(Model.LTPCache _mac, string _SiteAndAttendance, string _HRServerPhotoPath)
        {
            this.mac = _mac;
            SiteAndAttendance = _SiteAndAttendance;
            HRServerPhotoPath = _HRServerPhotoPath;
            dal = new DAL.MachineYzList(_mac);
        }

        #region  BasicMethod

        #region  成员方法
       
        /// <summary>
        /// The status codes of modelAddHs are translated into model's own fields; modelAddHs is
        /// left as it came, so a second row of the same request translates the same codes.
        /// </summary>
        public int Add(Model.MachineYzList model)
        {
            if(modelAddHs!=null)
            {
                // The first seven fields are copied unchanged; only vaccineStatus and
                // nucleicAcidTest are translated below.
                model.guoKangCodeAddr = modelAddHs.guoKangCodeAddr;
                model.guoKangCodeDate = modelAddHs.guoKangCodeDate;
                model.region = modelAddHs.region;
                model.szAreaCode =modelAddHs.szAreaCode;
                model.szVersion = modelAddHs.szVersion;
                model.nucleicAcidOrgan = modelAddHs.nucleicAcidOrgan;
                model.nucleicAcidTime =modelAddHs.nucleicAcidTime;

                // Codes 0 to 3 become not vaccinated and one to three doses. Any other value, null
                // included, is recorded as vaccination complete.
                if (modelAddHs.vaccineStatus == "0")
                {
                    model.vaccineStatus = "未接种";
                }
                else if (modelAddHs.vaccineStatus == "1")
                {
                    model.vaccineStatus = "已接种1针";
                }
                else if (modelAddHs.vaccineStatus == "2")
                {
                    model.vaccineStatus = "已接种2针";
                }
                else if (modelAddHs.vaccineStatus == "3")
                {
                    model.vaccineStatus = "已接种3针";
                }
                else
                {
                    model.vaccineStatus = "完成接种";
                }
                // 0 becomes no record, 1 negative and 2 positive. Any other value, null included,
                // becomes expired.
                if (modelAddHs.nucleicAcidTest == "0")
                {
                    model.nucleicAcidTest = "无记录";
                }
                else if (modelAddHs.nucleicAcidTest == "1")
                {
                    model.nucleicAcidTest = "阴性";
                }
                else if (modelAddHs.nucleicAcidTest == "2")
                {
                    model.nucleicAcidTest = "阳性";
                }
                else
                {
                    model.nucleicAcidTest = "已过期";
                }
                return dal.AddHS(model);
            }
            return dal.Add(model);
        }
        /// <summary>
        /// 新加一条记录 弱智生体温机保存记录
        /// </summary>
        public int Add(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, int intJKM, string temperature, bool AllowOpen, string EmpPhotoNow)
        {
            // Only exact empty strings are masked; a null ID or name passes through unchanged.
            if (Shenfenzheng == "") Shenfenzheng = "******";
            if (Name == "") Name = "***";
            // An empty or null temperature is stored as -1. Any other text must parse as a
            // decimal, or decimal.Parse throws before anything is saved. CompareResult is fixed at
            // -1.
            Model.MachineYzList model = new Model.MachineYzList()
            {
                YzType = (int)eun,
                CheckTime = CheckTime,
                Shenfenzheng = Shenfenzheng,
                Name = Name,
                JKM = intJKM,
                temperature = string.IsNullOrEmpty(temperature)?(decimal)-1:decimal.Parse(temperature),
                DeptID = mac.DeptID,
                machine_sn = mac.machine_sn,
                MachineID = mac.ID,
                InSchool = mac.InSchool,
                AllowOpen = AllowOpen,
                CompareResult = -1,
                EmpPhotoNow = SavePhoto(CheckTime,EmpPhotoNow)
            };
            // Goes through Add(model), so the modelAddHs handling applies here as it does for
            // every overload.
            return Add(model); ;
        }
        /// <summary>
        /// 新加一条记录  生体温机保存记录
        /// </summary>
        public int Add(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, string temperature, bool AllowOpen, string EmpPhoto)
        {
            // EmpID stays at -100 when the ID has no usable +number suffix.
            int workno = -100;
            // Only an ID with exactly one + after its first character is split. ABC+45 gives ABC
            // and EmpID 45, and ABC+ gives ABC and -100. ABC+x gives ABC and 0, because
            // int.TryParse sets its out value to 0 on failure. A+B+C and +45 are left whole with
            // -100, and a null ID throws here.
            if (Shenfenzheng.IndexOf('+') > 0)
            {
                string[] badArray = Shenfenzheng.Split('+');
                if (badArray.Length == 2)
                {
                    string strworkno = badArray[1];
                    if (strworkno != "")
                        int.TryParse(strworkno, out workno);
                    Shenfenzheng = badArray[0];
                }
            }
            // JKM is fixed at -1 in this overload.
            Model.MachineYzList model = new Model.MachineYzList()
            {
                YzType = (int)eun,
                CheckTime = CheckTime,
                Shenfenzheng = Shenfenzheng,
                Name = Name,
                JKM = -1,
                temperature = string.IsNullOrEmpty(temperature) ? (decimal)-1 : decimal.Parse(temperature),
                EmpID = workno,
                DeptID = mac.DeptID,
                machine_sn = mac.machine_sn,
                MachineID = mac.ID,
                InSchool = mac.InSchool,
                AllowOpen = AllowOpen,
                CompareResult = -1,
            };
            // The one photo goes to EmpPhotoNow for 身份 and 二维码 and to EmpPhoto for 人脸; for any
            // other type it is not saved.
            if(eun==EnumYzType.身份||eun==EnumYzType.二维码)
                model.EmpPhotoNow = SavePhoto(CheckTime, EmpPhoto);
            else if(eun==EnumYzType.人脸)
                model.EmpPhoto = SavePhoto(CheckTime, EmpPhoto);
            return Add(model); ;
        }
        /// <summary>
        /// 新加一条记录(证件照和抓拍照),比对结果记 0,与回调处理在未读到证件、比对失败时所记相同
        /// </summary>
        public int Add(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, string temperature, bool AllowOpen, string EmpPhoto, string EmpPhotoNow)
        {
            return Add(eun, CheckTime, Shenfenzheng, Name, temperature, AllowOpen, EmpPhoto, EmpPhotoNow, 0);
        }
        /// <summary>
        /// 新加一条记录  生体温机保存记录
        /// </summary>
        public int Add(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, string temperature, bool AllowOpen, string EmpPhoto, string EmpPhotoNow, int CompareResult)
        {
            // Same + splitting as the seven-argument overload.
            int workno = -100;
            if (Shenfenzheng.IndexOf('+') > 0)
            {
                string[] badArray = Shenfenzheng.Split('+');
                if (badArray.Length == 2)
                {
                    string strworkno = badArray[1];
                    if (strworkno != "") 
                        int.TryParse(strworkno, out workno);
                    Shenfenzheng = badArray[0];
                }
            }
            // Each photo goes through SavePhoto on its own, so one may be stored while the other
            // ends up as an empty path.
            Model.MachineYzList model = new Model.MachineYzList()
            {
                YzType = (int)eun,
                CheckTime = CheckTime,
                Shenfenzheng = Shenfenzheng,
                Name = Name,
                JKM = -1,
                temperature = string.IsNullOrEmpty(temperature) ? (decimal)-1 : decimal.Parse(temperature),
                EmpID = workno,
                DeptID = mac.DeptID,
                machine_sn = mac.machine_sn,
                MachineID = mac.ID,
                InSchool = mac.InSchool,
                AllowOpen = AllowOpen,
                CompareResult = CompareResult,
                EmpPhoto = SavePhoto(CheckTime, EmpPhoto),
                EmpPhotoNow = SavePhoto(CheckTime, EmpPhotoNow),
            };
            return Add(model); ;
        }
        /// <summary>
        /// 新加一条记录  弱智生体温机保存记录
        /// </summary>
        public int AddJKM(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, string temperature, bool AllowOpen, string EmpPhoto ,EnumJKM intJKM)
        {
            // Same + splitting; JKM comes from the EnumJKM argument cast to int.
            int workno = -100;
            if (Shenfenzheng.IndexOf('+') > 0)
            {
                string[] badArray = Shenfenzheng.Split('+');
                if (badArray.Length == 2)
                {
                    string strworkno = badArray[1];
                    if (strworkno != "")
                        int.TryParse(strworkno, out workno);
                    Shenfenzheng = badArray[0];
                }
            }
            Model.MachineYzList model = new Model.MachineYzList()
            {
                YzType = (int)eun,
                CheckTime = CheckTime,
                Shenfenzheng = Shenfenzheng,
                Name = Name,
                JKM = (int)intJKM,
                temperature = string.IsNullOrEmpty(temperature) ? (decimal)-1 : decimal.Parse(temperature),
                DeptID = mac.DeptID,
                machine_sn = mac.machine_sn,
                MachineID = mac.ID,
                InSchool = mac.InSchool, 
                AllowOpen = AllowOpen, 
                CompareResult = -1,
                EmpID = workno
            };
            // Unlike the matching Add overload, 人脸比闸机脸凭证 also puts the photo into EmpPhotoNow.
            if (eun == EnumYzType.身份 || eun == EnumYzType.二维码 || eun == EnumYzType.人脸比闸机脸凭证)
                model.EmpPhotoNow = SavePhoto(CheckTime, EmpPhoto);
            else if (eun == EnumYzType.人脸)
                model.EmpPhoto = SavePhoto(CheckTime, EmpPhoto);
            return Add(model); ;
        }
        /// <summary>
        /// 新加一条记录  弱智生体温机保存记录
        /// </summary>
        public int AddJKM(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, string temperature, bool AllowOpen, string EmpPhoto, string EmpPhotoNow, int CompareResult, EnumJKM intJKM)
        {
            // Same + splitting, with both photos and the caller's CompareResult and JKM.
            int workno = -100;
            if (Shenfenzheng.IndexOf('+') > 0)
            {
                string[] badArray = Shenfenzheng.Split('+');
                if (badArray.Length == 2)
                {
                    string strworkno = badArray[1];
                    if (strworkno != "")
                        int.TryParse(strworkno, out workno);
                    Shenfenzheng = badArray[0];
                }
            }
            Model.MachineYzList model = new Model.MachineYzList()
            {
                YzType = (int)eun,
                CheckTime = CheckTime,
                Shenfenzheng = Shenfenzheng,
                Name = Name,
                JKM = (int)intJKM,
                temperature = string.IsNullOrEmpty(temperature) ? (decimal)-1 : decimal.Parse(temperature),
                EmpID = workno,
                DeptID = mac.DeptID,
                machine_sn = mac.machine_sn,
                MachineID = mac.ID,
                InSchool = mac.InSchool,
                AllowOpen = AllowOpen,
                CompareResult = CompareResult,
                EmpPhoto = SavePhoto(CheckTime, EmpPhoto),
                EmpPhotoNow = SavePhoto(CheckTime, EmpPhotoNow),
            };
            return Add(model); ;
        }
        /// <summary>
        /// 新加一条记录  弱智生体温机保存记录
        /// </summary>
        public int AddBlack(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, string temperature, bool AllowOpen, string EmpPhoto, bool IsBlack)
        {
            // No + splitting here: the ID is stored as given, and EmpID keeps the model's default.
            Model.MachineYzList model = new Model.MachineYzList()
            {
                YzType = (int)eun,
                CheckTime = CheckTime,
                Shenfenzheng = Shenfenzheng,
                Name = Name,
                JKM = -1,
                temperature = string.IsNullOrEmpty(temperature) ? (decimal)-1 : decimal.Parse(temperature),
                IsBlack = IsBlack,
                DeptID = mac.DeptID,
                machine_sn = mac.machine_sn,
                MachineID = mac.ID,
                InSchool = mac.InSchool,
                AllowOpen = AllowOpen,
                CompareResult = -1,
            };
            if (eun == EnumYzType.身份 || eun == EnumYzType.二维码)
                model.EmpPhotoNow = SavePhoto(CheckTime, EmpPhoto);
            else if (eun == EnumYzType.人脸)
                model.EmpPhoto = SavePhoto(CheckTime, EmpPhoto);
            return Add(model); ;
        }
        /// <summary>
        /// 新加一条记录  生体温机保存记录
        /// </summary>
        public int AddBlack(EnumYzType eun, DateTime CheckTime, string Shenfenzheng, string Name, string temperature, bool AllowOpen, string EmpPhoto, string EmpPhotoNow, int CompareResult, bool IsBlack)
        {
            // Two-photo form of AddBlack, taking the caller's CompareResult.
            Model.MachineYzList model = new Model.MachineYzList()
            {
                YzType = (int)eun,
                CheckTime = CheckTime,
                Shenfenzheng = Shenfenzheng,
                Name = Name,
                JKM = -1,
                temperature = string.IsNullOrEmpty(temperature) ? (decimal)-1 : decimal.Parse(temperature),
                IsBlack = IsBlack,
                DeptID = mac.DeptID,
                machine_sn = mac.machine_sn,
                MachineID = mac.ID,
                InSchool = mac.InSchool,
                AllowOpen = AllowOpen,
                CompareResult = CompareResult,
                EmpPhoto = SavePhoto(CheckTime, EmpPhoto),
                EmpPhotoNow = SavePhoto(CheckTime, EmpPhotoNow),
            };
            return Add(model); ;
        }

        /// <summary>
        /// Only a string longer than 500 characters is passed to JKMImage.SavePic, together with
        /// DBUtility.Util.BSPath and this device. Null, empty or shorter strings yield an empty
        /// path and nothing is written. The returned path is what the record stores.
        /// </summary>
        public string SavePhoto(DateTime recog_time, string basephotoes)
        {
            string path = "";
            if (!string.IsNullOrEmpty(basephotoes)&&basephotoes.Length>500)
            {
                path = JKMImage.SavePic(basephotoes, DBUtility.Util.BSPath, recog_time, mac);
            }
            return path;
        }
        #endregion  成员方法

        #endregion  BasicMethod
    }
}
