/*
 * Collects face-capture photos and saves them later. WriteData with arguments queues at most one
 * entry per Shenfenzheng in the static listLog. The parameterless WriteData drains that list: it
 * saves the inline Base64 image, downloads the device-hosted photo into a folder under
 * DBUtility.Util.BSPath, then stores both relative URLs through DAL.FKUserDetail. SavePic and
 * UrlToImageBase64 pick the folder the same way, and both refuse a file name that resolves outside
 * it. FKUserDetailLoack only holds a lock object and a Processing flag for callers.
 */
using DAL;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BLL
{
    public static class FKUserDetailLoack
    {
        public static object objLock = new object();
        public static bool Processing = false;
    }

    public static class FKUserDetail
    {
        //人脸采集历史数据缓存
        public static List<Model.FKUserDetail> listLog = new List<Model.FKUserDetail>();
        /// <summary>
        /// Queues a capture without touching disk or database; exceptions are logged and swallowed,
        /// so the caller never sees a failure.
        /// </summary>
        public static void WriteData(string ip, string idNumber, string name, string photoPath, string img, string dbName, Model.LTPCache mac)
        {
            try
            {
                // An entry already queued for the same Shenfenzheng wins: later captures for that
                // id are dropped until the drain removes it.
                Model.FKUserDetail info1 = listLog.Where(c => c.Shenfenzheng.Equals(idNumber)).FirstOrDefault();
                if (info1 == null)
                {
                    Model.FKUserDetail info = new Model.FKUserDetail();
                    info.Shenfenzheng = idNumber;
                    info.Name = name;
                    info.photoPath = photoPath;
                    info.img = img;
                    info.ip = ip;
                    info.mac = mac;
                    // A non-empty name becomes a three-part prefix, so "HR" is stored as
                    // "[HR].dbo."; null or empty is stored unchanged.
                    if (!string.IsNullOrEmpty(dbName)) dbName = string.Format("[{0}].dbo.", dbName);
                    info.dbName = dbName;
                    listLog.Add(info);
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog(Model.AccessLog.AllLogType.System.ToString(), string.Format("AI人脸识别照片采集异常:{0}", ex.Message + ex.StackTrace));
            }
        }
        /// <summary>
        /// Drains listLog one entry at a time; each entry is stamped with the current time, a fixed
        /// remark and IsBlack false before saving.
        /// </summary>
        public static void WriteData()
        {
            string guid2 = "";
            string url1 = "";
            string idNumber1 = "";
            Model.FKUserDetail info = new Model.FKUserDetail();
            DAL.FKUserDetail bll = new DAL.FKUserDetail();
            // Walks from the end so that removing the current entry never shifts an index still to
            // be visited; with 3 entries it visits indexes 2, 1, 0.
            for (int i = listLog.Count; i - 1 >= 0; i--)
            {
                try
                {
                    DateTime dtime = DateTime.Now;
                    url1 = "";
                    guid2 = "";
                    info = listLog[i - 1];
                    info.AddTime = dtime;
                    info.Remark = "自动采集";
                    info.IsBlack = false;
                    if (!string.IsNullOrWhiteSpace(info.img))
                    {
                        idNumber1 = info.Shenfenzheng;
                        // The inline image is saved as <Shenfenzheng>.jpg; guid2 stays "" if
                        // saving fails.
                        guid2 = SavePic(info.img, idNumber1, info.mac);
                    }
                    if (!string.IsNullOrWhiteSpace(info.photoPath))
                    {
                        // The "ZJ" suffix keeps the downloaded photo from overwriting the inline
                        // one in the same folder, e.g. <id>ZJ.jpg beside <id>.jpg.
                        idNumber1 = info.Shenfenzheng + "ZJ";
                        string sURL = string.Format("http://{0}:8090{1}", info.ip, info.photoPath);
                        url1 = UrlToImageBase64(sURL, idNumber1, info.mac);
                    }
                    // The record is written only when at least one of the two images was saved; an
                    // entry with neither is simply dropped.
                    if (url1 != "" || guid2 != "")
                    {
                        //写入图片Url
                        info.ImageZJUrl = url1;
                        info.ImageUrl = guid2;
                        //记录日志
                        bll.AddOrUpdate(info);
                    }
                }
                catch (Exception ex)
                {
                    LogManage.WriteLog(Model.AccessLog.AllLogType.System.ToString(), string.Format("AI人脸识别照片采集写入异常1:{0}", ex.Message + ex.StackTrace));

                }
                finally
                {
                    try
                    {
                        // Runs whether or not saving succeeded, so each entry is tried once and
                        // then leaves the cache.
                        if (listLog.Count > 0)
                        {
                            listLog.Remove(listLog[i - 1]);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog(Model.AccessLog.AllLogType.System.ToString(), string.Format("AI人脸识别照片采集写入异常2:{0}", ex.Message + ex.StackTrace));
                    }
                }

            }
        }

        /// <summary>
        /// Decodes a Base64 image into &lt;imgName&gt;.jpg and returns its site-relative URL. It
        /// returns "" when image is empty, when the name escapes the folder, when the save reports
        /// false, or when anything throws.
        /// </summary>
        private static string SavePic(string image, string imgName, LTPCache mac)
        {
            string path = "";
            try
            {
                string bsPath = DBUtility.Util.BSPath;
                if (!string.IsNullOrEmpty(image))
                {
                    //创建目录
                    string dir = "";
                    string file = "";
                    string urlpath = "";
                    // Folder choice: a CustomCode subfolder when one is set, else a DeptID
                    // subfolder in mode "1", else the FKUserDetail folder itself; urlpath mirrors
                    // dir with forward slashes.
                    if (!string.IsNullOrEmpty(mac.CustomCode))
                    {
                        dir = bsPath + "\\Resources\\RsEmpPhoto\\FKUserDetail" + "\\" + mac.CustomCode;
                        urlpath = "/Resources/RsEmpPhoto/FKUserDetail/" + mac.CustomCode;
                    }
                    else
                    {
                        if (mac.SiteAndAttendance == "1")
                        {
                            dir = bsPath + "\\Resources\\RsEmpPhoto\\FKUserDetail" + "\\" + mac.DeptID.ToString();
                            urlpath = "/Resources/RsEmpPhoto/FKUserDetail/" + mac.DeptID.ToString();

                        }
                        else
                        {
                            dir = bsPath + "\\Resources\\RsEmpPhoto\\FKUserDetail";
                            urlpath = "/Resources/RsEmpPhoto/FKUserDetail";
                        }
                    }
                    if (!System.IO.Directory.Exists(dir))
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    file = dir + "\\" + imgName + ".jpg";
                    urlpath = urlpath + "/" + imgName + ".jpg";
                    // A name such as "..\x" would resolve outside dir, so nothing is written and
                    // "" is returned.
                    if (!IsInFolder(dir, file))
                    {
                        return path;
                    }

                    // Only a true result from the helper publishes the URL.
                    var result = DBUtility.Util.Base64GenImagePath_Save(image, dir, file);
                    if (result)
                    {
                        path = urlpath;
                    }
                }
            }
            catch (Exception ex)
            {
                path = "";
            }
            return path;
        }
        /// <summary>
        /// 根据图片地址下载图片并保存为jpg，返回图片的相对路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string UrlToImageBase64(string url, string imgName, LTPCache mac)
        {
            // Downloads url with WebClient, decodes the bytes as an image, replaces any existing
            // file and re-encodes it as JPEG. The folder rules match SavePic. Any failure,
            // including a download error or undecodable data, yields "".
            string returnurl = "";
            try
            {
                string bsPath = DBUtility.Util.BSPath;

                //创建目录
                string dir = "";
                string file = "";
                string urlpath = "";
                if (!string.IsNullOrEmpty(mac.CustomCode))
                {
                    dir = bsPath + "\\Resources\\RsEmpPhoto\\FKUserDetail" + "\\" + mac.CustomCode;
                    urlpath = "/Resources/RsEmpPhoto/FKUserDetail/" + mac.CustomCode;
                }
                else
                {
                    if (mac.SiteAndAttendance == "1")
                    {
                        dir = bsPath + "\\Resources\\RsEmpPhoto\\FKUserDetail" + "\\" + mac.DeptID.ToString();
                        urlpath = "/Resources/RsEmpPhoto/FKUserDetail/" + mac.DeptID.ToString();

                    }
                    else
                    {
                        dir = bsPath + "\\Resources\\RsEmpPhoto\\FKUserDetail";
                        urlpath = "/Resources/RsEmpPhoto/FKUserDetail";
                    }
                }

                if (!System.IO.Directory.Exists(dir))
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                file = dir + "\\" + imgName + ".jpg";
                urlpath = urlpath + "/" + imgName + ".jpg";
                if (!IsInFolder(dir, file))
                {
                    return returnurl;
                }
                System.Net.WebClient wc = new System.Net.WebClient();
                byte[] bytes = wc.DownloadData(url); //获取图片字节对象
                System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                System.Drawing.Image img;
                using (ms)
                {
                    img = System.Drawing.Image.FromStream(ms);
                    // An earlier file of the same name is removed first, so a second capture for
                    // the same id replaces the first.
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                    // through a managed stream: native GDI+ would take the backslashes as part of the file name
                    using (var fs = System.IO.File.Create(file)) img.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                    img.Dispose();
                    // Set only after the save returns, so a failed save never reports a URL.
                    returnurl = urlpath;
                }
            }
            catch (Exception ex)
            {
            }
            return returnurl;
        }

        private static bool IsInFolder(string dir, string file)
        {
            try
            {
                // Appending the separator keeps C:\p2\a.jpg from counting as inside C:\p; any path
                // GetFullPath rejects counts as outside.
                string baseDir = System.IO.Path.GetFullPath(dir).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                return System.IO.Path.GetFullPath(file).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
