/*
 * Writes user data in two ways. One method appends a pending command to UserRecord. The other
 * inserts or updates a ProjectUser row keyed by UserID and CompanyCode. Both run through
 * DbHelperSQL.ExecuteSql and hand its result back to the caller.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using DBUtility;

namespace DAL.CountriesFace
{
    public class UserRecord
    {
      
        public int Add(Model.CountriesFace.UserRecord model)
        {


            StringBuilder strSql = new StringBuilder();
            // State is not among the columns, so new rows take whatever the table defines for it.
            strSql.Append("INSERT INTO UserRecord (CmdType,JsonText,DeviceNumber,AddTime,TaskID,Account)" +
                " VALUES(@CmdType,@JsonText,@DeviceNumber,@AddTime,@TaskID,@Account)");
            SqlParameter[] parameters = {
                new SqlParameter("@CmdType", model.CmdType),
                new SqlParameter("@JsonText", Convert.ToString(model.JsonText) ?? ""),
                new SqlParameter("@DeviceNumber", Convert.ToString(model.DeviceNumber) ?? ""),
                new SqlParameter("@AddTime", Convert.ToString(model.AddTime) ?? ""),
                new SqlParameter("@TaskID", Convert.ToString(model.TaskID) ?? ""),
                new SqlParameter("@Account", Convert.ToString(model.Account) ?? "")};
            // Passes ExecuteSql's result straight back to the caller.
            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }


        /// <summary>
        /// If no row with this UserID and CompanyCode exists, a new one is inserted with AddTime.
        /// Otherwise the existing row is updated: AddTime is left as it was and UpdateTime takes
        /// the server's current time.
        /// </summary>
        public int Add(int CompanyCode,string AddTime,string Name,string Ic,string IdCard,string UserID,int UserType,string PhotoPath
            
            ,string Account,string DeviceNumber)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"
if not exists(select * from ProjectUser where UserID=@UserID and CompanyCode=@CompanyCode)  begin
INSERT INTO [ProjectUser] ( 
[CompanyCode] ,
[AddTime] ,
[Name] ,
[Ic] ,
[IdCard] ,
[UserID] ,
[UserType],
PhotoPath,
Account,
DeviceNumber
) VALUES (@CompanyCode,@AddTime,@Name,@Ic,@IdCard,@UserID,@UserType,@PhotoPath,@Account,@DeviceNumber) 
end 
else

begin

update ProjectUser set CompanyCode=@CompanyCode,Name=@Name,Ic=@Ic,IdCard=@IdCard,UserID=@UserID,UserType=@UserType,UpdateTime=GETDATE(),PhotoPath=@PhotoPath,Account=@Account,DeviceNumber=@DeviceNumber
where UserID=@UserID and CompanyCode=@CompanyCode
end
");
            // Null strings become empty strings. A null UserID therefore matches, and updates, a
            // row in the same company whose UserID is ''.
            SqlParameter[] parameters = {
                new SqlParameter("@CompanyCode", CompanyCode),
                new SqlParameter("@AddTime", AddTime ?? ""),
                new SqlParameter("@Name", Name ?? ""),
                new SqlParameter("@Ic", Ic ?? ""),
                new SqlParameter("@IdCard", IdCard ?? ""),
                new SqlParameter("@UserID", UserID ?? ""),
                new SqlParameter("@UserType", UserType),
                new SqlParameter("@PhotoPath", PhotoPath ?? ""),
                new SqlParameter("@Account", Account ?? ""),
                new SqlParameter("@DeviceNumber", DeviceNumber ?? "")};

           
            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }
    }
}
