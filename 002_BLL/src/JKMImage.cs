/*
 * Reads and writes health-code pictures on disk. GetCache returns a stored picture as a Base64
 * string and keeps it in DataCache for an hour, so repeated requests skip the disk. SavePic
 * decodes an uploaded Base64 image into a new, uniquely named JPEG. The folder is chosen from the
 * device settings and the check date, and the method returns the picture's site-relative URL. Both
 * methods return an empty string on failure rather than throwing.
 */
using DBUtility;
using LTP.Common;
using Model;
using System;
using System.IO;
using System.Web;

namespace BLL
{
    /// <summary>
    /// 健康码照片
    /// </summary>
    public class JKMImage
    {
        /// <summary>
        /// 健康码照片
        /// </summary>
        public static string GetCache(string paicName)
        {
            string returnValue = "";
            // The key is JKMImage_ plus the file name, so each picture is cached separately.
            string cacheKey = string.Format("{0}_{1}", "JKMImage", paicName);
            object objModel = DataCache.GetCache(cacheKey);
            if (objModel == null)
            {
                try
                {
                    //取WEB应用程序根目录
                    string rootPath = System.Web.HttpContext.Current.Server.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath.ToString());

                    // Both paths go through GetFullPath so that segments such as ..\ are resolved
                    // before the prefix test below.
                    string picDir = Path.GetFullPath(rootPath + "Resources\\jkm\\");
                    string picfile = Path.GetFullPath(rootPath + "Resources\\jkm\\" + paicName);

                    // The file must resolve inside the jkm folder and must exist. A name that
                    // climbs out of the folder, or a missing file, leaves returnValue empty and
                    // caches nothing, so the next call checks the disk again.
                    if (picfile.StartsWith(picDir, StringComparison.OrdinalIgnoreCase) && File.Exists(picfile))
                    {

                        returnValue = DBUtility.Util.GetBase64FromImage(picfile);
                        // Cached for 60 minutes from now.
                        DataCache.SetCache(cacheKey, returnValue, DateTime.Now.AddMinutes(60), TimeSpan.Zero);
                    }

                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                returnValue = objModel.ToString();
            }
            return returnValue;
        }

        /// <summary>
        /// 保存健康码图片
        /// </summary>
        public static string SavePic(string image, string bsPath, DateTime checktime, LTPCache mac)
        {
            // Returns the site-relative URL of the saved JPEG, or an empty string when image is
            // empty, when saving fails or when anything throws, including a null mac.
            string picfile = "";
            try
            {
                if (!string.IsNullOrEmpty(image))
                {

                    string ImageSavePath = "";
                    string ImageFullNamePath = "";
                    string UploadPath = "";

                    Guid guid = Guid.NewGuid();
                    // Format N gives 32 hex digits without hyphens, and a new GUID per upload
                    // keeps uploads from overwriting each other.
                    string fileguidname = guid.ToString("N");


                    // The folder is chosen by CustomCode first, then by DeptID when
                    // SiteAndAttendance is 1, and otherwise by the date alone. For example,
                    // CustomCode A01 gives ...\JKM\A01\yyyyMMdd on disk and
                    // /Resources/RsEmpPhoto/JKM/A01/yyyyMMdd as the URL.
                    if (!string.IsNullOrEmpty(mac.CustomCode))
                    {
                        ImageSavePath = bsPath + @"\Resources\RsEmpPhoto\JKM\" + mac.CustomCode + "\\" + checktime.ToString("yyyyMMdd");
                        UploadPath = @"/Resources/RsEmpPhoto/JKM/" + mac.CustomCode + "/" + checktime.ToString("yyyyMMdd");
                    }
                    else if (mac.SiteAndAttendance == "1")
                    {
                        ImageSavePath = bsPath + @"\Resources\RsEmpPhoto\JKM\" + (mac.DeptID).ToString() + "\\" + checktime.ToString("yyyyMMdd");
                        UploadPath = @"/Resources/RsEmpPhoto/JKM/" + (mac.DeptID).ToString() + "/" + checktime.ToString("yyyyMMdd");
                    }
                    else
                    {
                        ImageSavePath = bsPath + @"\Resources\RsEmpPhoto\JKM\" + checktime.ToString("yyyyMMdd");
                        UploadPath = @"/Resources/RsEmpPhoto/JKM/" + checktime.ToString("yyyyMMdd");
                    }
                    // Creates the whole folder chain the first time a new code or day is seen.
                    if (!Directory.Exists(ImageSavePath))
                    {
                        Directory.CreateDirectory(ImageSavePath);
                    }
                    ImageFullNamePath = ImageSavePath + "\\" + fileguidname + ".jpg";
                    UploadPath = UploadPath + "/" + fileguidname + ".jpg";


                    bool IsSuccess = Util.Base64GenImagePath_Save(image, ImageSavePath, ImageFullNamePath);
                    if (IsSuccess)
                    {
                        // Only the URL form is returned; the disk path stays inside this method.
                        picfile = UploadPath;
                    }
                }

            }
            catch (Exception ex)
            {
                picfile = "";
            }

            return picfile;
        }

    }
}
