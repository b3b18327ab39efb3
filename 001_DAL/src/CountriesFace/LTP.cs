/*
 * Keeps two lookup lists in DataCache and answers lookups from them. One holds active users of
 * type 2 for 60 minutes; the other holds active devices joined with their project's URLs for 120
 * minutes. Each Get method reads the cached list. If the list is absent or the wanted entry is not
 * in it, the method reloads from the database through the matching Set method and searches once
 * more, returning null if the entry is still not found. ModelConvertHelper turns the query's
 * DataTable into the model list. The instance fields only hold the list last read, and every call
 * overwrites them.
 */
using DBUtility;
using static DBUtility.Util;
using LTP.Common;
using Model.CountriesFace;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DAL.CountriesFace
{
  public  class LTP
    {

        #region 用户数据到缓存
        /// <summary>
        /// 用户缓存key
        /// </summary>
        private static readonly string UserInformationCache = "UserInformationCache";
        /// <summary>
        /// Working copies that every call overwrites; no method relies on what they held from an
        /// earlier call.
        /// </summary>
        private List<UserInformation> UserInformationList;
        private Object ObjectUserInformation;
        //设置用户数据到缓存
        public void SetUserInformationCache()
        {
            // A failure in the query or the conversion is caught and ignored, which leaves the
            // cache entry as it was, so later lookups see the old list or none.
            try
            {
                UserInformationList = new List<UserInformation>();
                // Only users with DeleteState=1 and UserType=2 are loaded, so no other user can
                // ever match a lookup.
                string sqlstter = "SELECT  Account,Password,Token,CompanyId,CompanyCode  FROM dbo.UserInformation WHERE DeleteState=1 and  UserType=2";
                DataTable dtData = DbHelperSQL.Query(sqlstter).Tables[0];
                UserInformationList = ModelConvertHelper<UserInformation>.ConvertToModel(dtData);
                // The whole list is replaced for 60 minutes, and an empty result is cached as
                // well.
                DataCache.SetCache(UserInformationCache, UserInformationList, DateTime.Now.AddMinutes(60), TimeSpan.Zero);

            }
            catch (Exception)
            {


            }

        }
        //获取用户数据从缓存
        public UserInformation GetUserInformationCache(string Account, string Password)
        {
            UserInformation userInformation = null;
            UserInformationList = new List<UserInformation>();
            ObjectUserInformation = DataCache.GetCache(UserInformationCache);
            UserInformationList = (List<UserInformation>)ObjectUserInformation;
            //如果缓存中存在，直接数据返回，如果缓存中不存在就重新添加，然后重新读取
            if (UserInformationList != null)
            {
                // Matching is exact and case-sensitive on both Account and Password. A cached user
                // whose Account or Password is null makes Equals throw inside the Where.
                UserInformation user = UserInformationList.Where(user1 => user1.Account.Equals(Account) && user1.Password.Equals(Password))
                    .FirstOrDefault();
                // Example: a user added to the database after the list was cached is missed on the
                // first pass, SetUserInformationCache reloads, and the second pass finds it. A
                // wrong password therefore reloads from the database on every call.
                if (user != null)
                {
                    userInformation = user;
                }
                else
                {
                    //再次从数据库加载信息到缓存
                    SetUserInformationCache();
                    //重新读取用户信息 

                    ObjectUserInformation = DataCache.GetCache(UserInformationCache);
                    UserInformationList = (List<UserInformation>)ObjectUserInformation;
                    if (UserInformationList != null)
                    {
                        UserInformation _user = UserInformationList
                                               .Where(user1 => user1.Account.Equals(Account) && user1.Password.Equals(Password))
                                               .FirstOrDefault();
                        if (_user != null)
                        {
                            userInformation = _user;
                        }
                        else
                        {
                            userInformation = null;
                        }
                    }
                    else
                    {
                        userInformation = null;
                    }


                }
            }
            else
            {
                // The cache is empty or expired, so it is loaded first and then read. If loading
                // failed, the entry is still missing and null is returned.
                SetUserInformationCache();

                UserInformationList = new List<UserInformation>();
                ObjectUserInformation = DataCache.GetCache(UserInformationCache);
                UserInformationList = (List<UserInformation>)ObjectUserInformation;
                if (UserInformationList != null)
                {
                    UserInformation _user = UserInformationList
                                           .Where(user1 => user1.Account.Equals(Account) && user1.Password.Equals(Password))
                                           .FirstOrDefault();
                    if (_user != null)
                    {
                        userInformation = _user;
                    }
                    else
                    {
                        userInformation = null;
                    }
                }
            }

            return userInformation;
        }

        /// <summary>
        /// Same two-pass lookup, by Account alone, returning the first user with that account
        /// whatever the password.
        /// </summary>
        public UserInformation GetUserInformationCache(string Account)
        {
            UserInformation userInformation = null;
            UserInformationList = new List<UserInformation>();
            ObjectUserInformation = DataCache.GetCache(UserInformationCache);
            UserInformationList = (List<UserInformation>)ObjectUserInformation;
            //如果缓存中存在，直接数据返回，如果缓存中不存在就重新添加，然后重新读取
            if (UserInformationList != null)
            {
                UserInformation user = UserInformationList.Where(user1 => user1.Account.Equals(Account))
                    .FirstOrDefault();
                if (user != null)
                {
                    userInformation = user;
                }
                else
                {
                    //再次从数据库加载信息到缓存
                    SetUserInformationCache();
                    //重新读取用户信息 

                    ObjectUserInformation = DataCache.GetCache(UserInformationCache);
                    UserInformationList = (List<UserInformation>)ObjectUserInformation;
                    if (UserInformationList != null)
                    {
                        UserInformation _user = UserInformationList
                                               .Where(user1 => user1.Account.Equals(Account))
                                               .FirstOrDefault();
                        if (_user != null)
                        {
                            userInformation = _user;
                        }
                        else
                        {
                            userInformation = null;
                        }
                    }
                    else
                    {
                        userInformation = null;
                    }


                }
            }
            else
            {
                SetUserInformationCache();

                UserInformationList = new List<UserInformation>();
                ObjectUserInformation = DataCache.GetCache(UserInformationCache);
                UserInformationList = (List<UserInformation>)ObjectUserInformation;
                if (UserInformationList != null)
                {
                    UserInformation _user = UserInformationList
                                           .Where(user1 => user1.Account.Equals(Account))
                                           .FirstOrDefault();
                    if (_user != null)
                    {
                        userInformation = _user;
                    }
                    else
                    {
                        userInformation = null;
                    }
                }
            }

            return userInformation;
        }

        #endregion

        #region 设备数据写入到本地缓存
        /// <summary>
        /// 设备缓存key
        /// </summary>
        private static readonly string DeviceCache = "DeviceCache";
        private List<Device> DeviceInformationList;
        private Object ObjectDeviceInformation;
        public void SetDeviceInformationCache()
        {
            try
            {
                DeviceInformationList = new List<Device>();
                

                // The inner join keeps only devices whose CompanyId matches a ProjectInformation
                // ID and adds that project's HttpUrl and UnregisteredUrl. DeleteState and
                // DevicState are not qualified with a table alias, so each must exist in only one
                // of the two tables for the query to run.
                string sqlstter = @"select  D.DeviceName,D.DeviceNumber,D.DeviceAreaName,D.CompanyId,D.CompanyCode,P.HttpUrl 
,P.UnregisteredUrl
from ProjectInformation as P inner join  Device  as d ON P.ID=D.CompanyId
WHERE  DeleteState=1 AND DevicState=1  and d.DeleteFlag=0";
                DataTable dtData = DbHelperSQL.Query(sqlstter).Tables[0];
                DeviceInformationList = ModelConvertHelper<Device>.ConvertToModel(dtData);
                // Cached for 120 minutes, twice the lifetime of the user list.
                DataCache.SetCache(DeviceCache, DeviceInformationList, DateTime.Now.AddMinutes(120), TimeSpan.Zero);

            }
            catch (Exception)
            {

            }

        }
        //获取设备数据从缓存
        public Device GetDeviceInformationCache(string DeviceNumber)
        {
            Device device = null;

            DeviceInformationList = new List<Device>();
            ObjectDeviceInformation = DataCache.GetCache(DeviceCache);
            DeviceInformationList = (List<Device>)ObjectDeviceInformation;
            //如果缓存中存在，直接数据返回，如果缓存中不存在就重新添加，然后重新读取
            if (DeviceInformationList != null)
            {
                // Lookup by exact DeviceNumber; a cached device with a null DeviceNumber makes
                // Equals throw here.
                Device _device = DeviceInformationList
                    .Where(device1 => device1.DeviceNumber.Equals(DeviceNumber)
                    ).FirstOrDefault();
                if (_device != null)
                {
                    device = _device;
                }
                else
                {
                    //再次从数据库加载信息到缓存
                    SetDeviceInformationCache();
                    //重新读取设备信息 

                    ObjectDeviceInformation = DataCache.GetCache(DeviceCache);
                    DeviceInformationList = (List<Device>)ObjectDeviceInformation;
                    if (DeviceInformationList != null)
                    {
                        Device _device1 = DeviceInformationList
                           .Where(device1 => device1.DeviceNumber.Equals(DeviceNumber)
                           ).FirstOrDefault();
                        if (_device1 != null)
                        {
                            device = _device1;
                        }
                        else
                        {
                            device = null;
                        }


                    }
                    else
                    {
                        device = null;
                    }
                }
            }
            else
            {
                // The list is missing, so it is reloaded and then searched; a failed reload leaves
                // the result null.
                SetDeviceInformationCache();
                DeviceInformationList = new List<Device>();
                ObjectDeviceInformation = DataCache.GetCache(DeviceCache);
                DeviceInformationList = (List<Device>)ObjectDeviceInformation;
                if (DeviceInformationList != null)
                {
                    Device _device2 = DeviceInformationList
                       .Where(device1 => device1.DeviceNumber.Equals(DeviceNumber)
                       ).FirstOrDefault();
                    if (_device2 != null)
                    {
                        device = _device2;
                    }
                    else
                    {
                        device = null;
                    }
                }
            }

            return device;
        }

        #endregion

    }
}
