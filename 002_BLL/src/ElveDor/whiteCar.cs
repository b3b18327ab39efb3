using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace BLL.ElveDor
{
    /// <summary>
    /// 白名单车牌推送:取车牌命令队列 tb_iocar_cmd 中待处理的上传(101)或删除(103)命令,
    /// 以配置的车场ID和鉴权码推送到停车场平台,并回写命令状态
    /// </summary>
    public class whiteCar
    {
        public static string strAddUrl = "/insideOpen/api/blackWhiteCar/whiteCar/add";
        public static string strDeleteUrl = "/insideOpen/api/blackWhiteCar/whiteCar/delete";

        public static void AddwhiteCar()
        {
            Push("101", strAddUrl, "上传成功");
        }

        public static void DeletewhiteCar()
        {
            Push("103", strDeleteUrl, "车牌删除成功");
        }

        private static void Push(string CommandNum, string url, string okMsg)
        {
            DataTable dt = DbHelperSQL.Query("select ID,EmpName,Chepai from tb_iocar_cmd where CommandNum=@CommandNum and OperSing=0 order by ID",
                new SqlParameter("@CommandNum", SqlDbType.VarChar, 10) { Value = CommandNum }).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                Model.ElveDor.whiteCar car = new Model.ElveDor.whiteCar();
                car.parkingId = Util.MitenixParkID;
                car.token = Util.MitenixToken;
                car.plateNumber = dr["Chepai"].ToString().Trim();
                car.remark = dr["EmpName"].ToString().Trim() == "" ? "" : "车主:" + dr["EmpName"].ToString().Trim();
                string ret = httpTools.GenHttpJson(Util.MitenixUrl + url, Newtonsoft.Json.JsonConvert.SerializeObject(car));
                Model.ElveDor.PostResult post = null;
                try { post = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(ret); } catch (Exception) { }
                DAL.ElveDor.GetCmd.Updata(post != null && post.code == 0 ? 1 : -100, dr["ID"].ToString(), post == null ? ret : post.code == 0 ? okMsg : post.msg, "");
            }
        }
    }
}
