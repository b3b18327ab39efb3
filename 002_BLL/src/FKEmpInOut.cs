/*
 * Saves one entry/exit record through the data layer. First it writes an optional Base64 photo
 * into a dated folder and records where the photo landed, and IsInFolder checks that write target.
 */
using System;
using Model;

namespace BLL
{
   public class FKEmpInOut
    {
       public static void AddJL(Model.LTPCache mac,Model.FKEmpInOut info,string Shenfenzheng,string Name, string photoes, string SiteAndAttendance, string HRServerPhotoPath)
       {
            DAL.FKEmpInOut bll = new DAL.FKEmpInOut(mac);
            #region 生成照片
            string pats = "";
            string file = "";
            string spath = "";
            // For "1" and "3" nothing is written at all, not even the record; every other value
            // reaches bll.Add.
            switch (SiteAndAttendance)
            {
                case "1":
                case "3":
                    break;
                default:
                    if (photoes != "")
                    {
                        if (SiteAndAttendance == "4")
                        {
                            // Mode "4" adds a CustomCode level, giving root\CustomCode\yyyyMMdd;
                            // other modes use root\yyyyMMdd.
                            pats = HRServerPhotoPath.TrimEnd('\\') + "\\" + mac.CustomCode + "\\" + info.Checktime.ToString("yyyyMMdd");
                        }
                        else
                        {
                            pats = HRServerPhotoPath.TrimEnd('\\') + "\\" + info.Checktime.ToString("yyyyMMdd");
                        }

                        // Name pattern is DBName-yyyyMMddHHmmssfff-FK<Kaoqinhao>.JPEG.
                        file = mac.DBName + "-" + info.Checktime.ToString("yyyyMMddHHmmssfff") + "-FK" + info.Kaoqinhao + ".JPEG";
                        spath = pats + "\\" + file;
                        // When spath resolves outside pats, no decode is attempted and img stays
                        // null.
                        System.Drawing.Image img = IsInFolder(pats, spath) ? DBUtility.Util.Base64StringToImage(photoes, pats, spath) : null;
                        if (img != null)
                        {
                            info.Photopath = pats;
                            info.Photoname = file;
                        }
                        else
                        {
                            // A failed or refused photo clears both fields; an empty photoes
                            // leaves them as the caller set them.
                            info.Photopath = "";
                            info.Photoname = "";
                        }
                    }
                    bll.Add(info);
                    break;
            }
            #endregion
        }

       private static bool IsInFolder(string dir, string file)
       {
            try
            {
                // The trailing separator stops a sibling such as C:\p2\x.jpg from passing as
                // inside C:\p.
                string baseDir = System.IO.Path.GetFullPath(dir).TrimEnd('\\', '/') + "\\";
                return System.IO.Path.GetFullPath(file).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
       }
    }
}
