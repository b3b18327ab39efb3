/*
 * Business-layer wrapper over a DAL.tb_iocar_emp instance: every method either forwards its
 * arguments unchanged to that instance or builds on another method here that does. GetModelList
 * fetches a DataSet through the DAL and turns its first table into model objects via
 * DataTableToList, which maps rows with dal.RowToModel. GetAllList reuses GetList with an empty
 * filter string.
 */
using System;
using System.Data;
using System.Collections.Generic;
using DAL;
using Model;
namespace BLL
{
	/// <summary>
	/// tb_iocar_emp
	/// </summary>
	public class tb_iocar_emp
	{
		/// <summary>
		/// Created with this object and used by every method below, so one BLL instance always
		/// talks to the same DAL instance.
		/// </summary>
		private readonly DAL.tb_iocar_emp dal=new DAL.tb_iocar_emp();
		public tb_iocar_emp()
		{}
		#region  BasicMethod
		/// <summary>
		/// 是否存在该记录
		/// </summary>
		public bool Exists(int EmpID)
		{
			return dal.Exists(EmpID);
		}
		/// <summary>
		/// 增加一条数据
		/// </summary>
		public void Add(Model.tb_iocar_emp model)
		{
			dal.Add(model);
		}
        /// <summary>
        /// Same as Add(model) but hands dbNameStr to the DAL overload exactly as given.
        /// </summary>
        public void Add(Model.tb_iocar_emp model,string dbNameStr)
        {
            dal.Add(model,dbNameStr);
        }
		/// <summary>
		/// 更新一条数据
		/// </summary>
		public bool Update(Model.tb_iocar_emp model)
		{
			return dal.Update(model);
		}

		/// <summary>
		/// 删除一条数据
		/// </summary>
		public bool Delete(int EmpID, string ParkTypeIDS, string ParkTypeNames, DateTime EndDate, string Remark, DateTime UpdateTime, int Flag, DateTime XFTime)
		{
			
			// Every argument, not just EmpID, is passed on to dal.Delete as received, and its bool
			// result is returned unchanged.
			return dal.Delete(EmpID, ParkTypeIDS, ParkTypeNames, EndDate, Remark, UpdateTime, Flag, XFTime);
		}
        
		/// <summary>
		/// 得到一个对象实体
		/// </summary>
		public Model.tb_iocar_emp GetModel(int EmpID)
		{
			
			return dal.GetModel(EmpID);
		}

		/// <summary>
		/// 获得数据列表
		/// </summary>
		public DataSet GetList(string strWhere)
		{
			return dal.GetList(strWhere);
		}
		/// <summary>
		/// 获得数据列表
		/// </summary>
		public List<Model.tb_iocar_emp> GetModelList(string strWhere)
		{
			DataSet ds = dal.GetList(strWhere);
			// Only the first table of the returned DataSet is converted; any further tables are
			// ignored.
			return DataTableToList(ds.Tables[0]);
		}
		/// <summary>
		/// 获得数据列表
		/// </summary>
		public List<Model.tb_iocar_emp> DataTableToList(DataTable dt)
		{
			List<Model.tb_iocar_emp> modelList = new List<Model.tb_iocar_emp>();
			int rowsCount = dt.Rows.Count;
			// With zero rows the loop is skipped and the empty list created above is returned,
			// never null.
			if (rowsCount > 0)
			{
				Model.tb_iocar_emp model;
				for (int n = 0; n < rowsCount; n++)
				{
					// Rows are mapped in table order, so the list keeps the query's row order.
					model = dal.RowToModel(dt.Rows[n]);
					modelList.Add(model);
				}
			}
			return modelList;
		}

		/// <summary>
		/// 获得全部数据列表
		/// </summary>
		public DataSet GetAllList()
		{
			// Goes through GetList rather than the DAL, so both share the same query path.
			return GetList("");
		}
        
		#endregion

        #region  iocarpark服务
        /// <summary>
        /// 获取虚地到期数据
        /// </summary>
        /// <param name="strParkType">车场类型标识</param>
        /// <param name="djsj">通行时间</param>
        /// <returns></returns>
        public DataTable GetXFData(string strParkType, string djsj)
        {
            return dal.GetXFData(strParkType, djsj);
        }

        /// <summary>
        /// 根据EmpID修改时间
        /// </summary>
        /// <param name="flag">时间类型0:更新时间；1:续费时间；2:注册时间</param>
        /// <returns></returns>
        public bool UpdateStatus(int flag, int EmpID)
        {
            return dal.UpdateStatus(flag, EmpID);
        }
        /// <summary>
        /// 根据车场类型修改时间
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="strParkType"></param>
        /// <returns></returns>
        public bool UpdateStatus(int flag, string strParkType)
        {
            // Overload keyed by a park type string instead of a single EmpID, with the same flag
            // meaning as the overload above.
            return dal.UpdateStatus(flag, strParkType);
        }
        #endregion

    }
}
