/*
 * Stores vehicle passage history rows and the photos taken at each passage. The basic methods
 * forward straight to a DAL.tb_iocar_history instance. AddPic finds the newest history row whose
 * WebSerId starts with recordid, downloads imgUrl into a per-park dated folder under the photo
 * root, then writes the file name and relative path back through UpdateImage. SaveBase64Pic
 * decodes a base64 image into a similar folder, optionally nested under CustomCode, and hands back
 * its relative path without touching the database. Both check the target path with
 * IsUnderPhotoRoot before writing and report failure through a ref error string instead of
 * throwing.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using DAL;
using Model;
namespace BLL
{
	/// <summary>
	/// tb_iocar_history
	/// </summary>
	public class tb_iocar_history
	{
        // Create the singleton instance
        public static tb_iocar_history Instance = new tb_iocar_history();

		/// <summary>
		/// Shared by every method here; the public static Instance above lets callers reuse one
		/// object and so one DAL.
		/// </summary>
		private readonly DAL.tb_iocar_history dal=new DAL.tb_iocar_history();
		public tb_iocar_history()
		{}
		#region  BasicMethod

		/// <summary>
		/// 增加一条数据
		/// </summary>
		public void Add(Model.tb_iocar_history model)
		{
			dal.Add(model);
		}
        public void Update(Model.tb_iocar_history model)
        {
                dal.Update(model);         
        }

        public void UpdateImage(Model.tb_iocar_history model)
        {
            dal.UpdateImage(model);
        }

        /// <summary>
        /// In AddPic, dbNameStr is placed directly in front of the table name in the query, so
        /// these overloads take it as that prefix.
        /// </summary>
        public void Add(Model.tb_iocar_history model, string dbNameStr)
        {
            dal.Add(model,dbNameStr);
        }

        public void UpdateImage(Model.tb_iocar_history model, string dbNameStr)
        {
            dal.UpdateImage(model, dbNameStr);
        }
		#endregion
        #region iocarpark
        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="recordid">通行记录ID</param>
        /// <param name="parkid">车场ID</param>
        /// <param name="InOut">进出类别(0:出口 1:入口 2:内部点)</param>
        /// <param name="imgUrl">http://ip:port/.. 绝对路径</param>
        /// <param name="dbNameStr">库名</param>
        public void AddPic(string recordid, string parkid, int InOut, string imgUrl, string dbNameStr, ref string error)
        {
            // The method returns nothing, so callers must inspect error; any exception is caught
            // and replaced by a fixed message, dropping its details.
            try
            {
                //查询通行记录
                string nodeflag = "";
                // InOut 0 and 1 each filter on a matching nodeflag and keep their number, so the file
                // name ends in "_0" or "_1" for them. Other values, such as 2, add no filter and
                // keep their number. For example, parkid "P1", recordid "R9" and InOut 1 give
                // "P1_R9_1.jpg".
                if (InOut == 0)
                {
                    nodeflag = "and nodeflag = 0";
                    InOut = 0;
                }
                else if (InOut == 1)
                {
                    nodeflag = "and nodeflag = 1";
                    InOut = 1;
                }
                // Single quotes in recordid are doubled and null becomes empty; LIKE with a
                // trailing % is a prefix match, and sorting by ioTime descending puts the newest
                // match first.
                string strSql = string.Format("select ioTime,WebSerId from {0}tb_iocar_history where WebSerId like '{1}%' {2} Order by ioTime desc", dbNameStr, (recordid ?? "").Replace("'", "''"), nodeflag);
                DataTable dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    string recordName = parkid + "_" + recordid + "_" + InOut.ToString() + ".jpg";
                    //物理存储路径
                    string urlPath = "\\Resources\\RsEmpPhoto\\ParkingPhoto\\" + parkid + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\";
                    string saveFilePath = DBUtility.Util.BSPath + urlPath;
                    // Both the folder and the full file name are checked, so a parkid or recordid
                    // containing ".." cannot place the file outside the photo root.
                    if (!IsUnderPhotoRoot(saveFilePath) || !IsUnderPhotoRoot(saveFilePath + recordName))
                    {
                        error = "图片保存路径无效";
                        return;
                    }
                    // The folder must exist before UrlToSaveImage writes into it.
                    if (!Directory.Exists(saveFilePath))
                    {
                        Directory.CreateDirectory(saveFilePath);
                    }
                    bool isOk = DBUtility.Util.UrlToSaveImage(imgUrl, saveFilePath + recordName, ref error);
                    if (isOk)
                    {
                        Model.tb_iocar_history model = new Model.tb_iocar_history();
                        model.ID = 0;
                        // Row 0 is the newest match after the descending sort, so the photo is
                        // attached to that record; ID is set to 0.
                        model.WebSerId = dt.Rows[0]["WebSerId"].ToString();
                        model.ImgName = recordName;
                        // Stored with backslashes, unlike SaveBase64Pic, which returns the same
                        // kind of path with forward slashes.
                        model.ImgUrl = urlPath + recordName;
                        UpdateImage(model, dbNameStr);
                    }
                    else
                    {
                        error = "图片下载到本地失败:" + error;
                    }
                }
                else
                {
                    error = "图片上传失败，未找到该记录";
                }
            }
            catch (Exception)
            {
                error = "图片保存异常";
            }
        }

        /// <summary>
        /// 根据通行记录，并存储图片
        /// </summary>
        /// <param name="recordid">通行记录ID</param>
        /// <param name="parkid">车场ID</param>
        /// <param name="devID">固定设备编号</param>
        /// <param name="imgBase64">图片Base64字符</param>
        /// <param name="error">返回提示</param>
        public void SaveBase64Pic(string recordid, string parkid, int devID, string imgBase64, string  CustomCode,ref string physicalPath,ref string error)
        {
            try
            {
                // Cleared first so that every failure path below leaves physicalPath empty.
                physicalPath = "";
                // For example, parkid "P1", devID 3 and recordid "R9" give "P1_3_R9.jpg".
                string recordName = parkid + "_" + devID.ToString() + "_" + recordid + ".jpg";
                //物理存储路径
                string urlPath = "";
                // A non-empty CustomCode adds one folder level, e.g. "C1" gives
                // \Resources\RsEmpPhoto\ParkingPhoto\C1\P1\yyyy-MM-dd\.
                if (CustomCode == "")
                {
                    urlPath = "\\Resources\\RsEmpPhoto\\ParkingPhoto\\" + parkid + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\";
                }
                else
                {
                    urlPath = "\\Resources\\RsEmpPhoto\\ParkingPhoto\\" + CustomCode + "\\" + parkid + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\";
                }
                // Holds the absolute folder for now; on success it is overwritten with the
                // relative path.
                physicalPath = DBUtility.Util.BSPath + urlPath;
                if (!IsUnderPhotoRoot(physicalPath) || !IsUnderPhotoRoot(physicalPath + recordName))
                {
                    physicalPath = "";
                    error = "图片保存路径无效";
                    return;
                }
                // The helper gets both the folder and the full file path; a null Bitmap is taken
                // as failure.
                Bitmap isOk = DBUtility.Util.Base64StringToImage(imgBase64, physicalPath, physicalPath + recordName);
                if (isOk!=null)
                {
                    // Returned as a forward-slash relative path, e.g.
                    // "/Resources/RsEmpPhoto/ParkingPhoto/P1/yyyy-MM-dd/P1_3_R9.jpg".
                    physicalPath = urlPath.Replace("\\", "/") + recordName;
                }
                else
                {
                    physicalPath = "";
                    error = "图片下载到本地失败:" + error;
                }
            }
            catch (Exception)
            {
                physicalPath = "";
                error = "图片保存异常";
            }
        }

        private static bool IsUnderPhotoRoot(string path)
        {
            // GetFullPath resolves "." and ".." segments before the prefix test, so
            // "...\ParkingPhoto\..\x" becomes a path outside the root and is rejected; the
            // comparison ignores case.
            string root = Path.GetFullPath(DBUtility.Util.BSPath + "\\Resources\\RsEmpPhoto\\ParkingPhoto\\");
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

    }
}
