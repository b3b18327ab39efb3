/*
 * Maps integer result codes 400 through 425 to Chinese message texts that callers look up by code.
 */
using System.Collections.Generic;
using System.Data.SqlClient; 
using DBUtility; 
using System.Data.Common;
using Newtonsoft.Json;
namespace DAL.WelleTra
{
		public static  class CodeEnum
		{
			public static Dictionary<int,string> dicError{
				get{
					// The getter builds a new dictionary on every access, so a caller that changes
					// its copy affects no other caller. Codes 412 and 422 carry the same text.
					Dictionary<int,string> keyValues=new Dictionary<int,string>{
						{400,"成功"},{401,"没有个人相片"},{402,"没有检测到人脸"},{403,"人脸姿势不正确"},{404,"检测图片异常"},{405,"图片超过"},{406,"名单超出数量"},{407,"base64转图片出错"},{408,"文件写入失败"},{409,"bitmap转byte数组出错"},{410,"人脸已存在"},{411,"人脸模糊"},{412,"未定义"},{413,"脸部特征被遮挡"},{414,"人脸图片拍照环境偏暗"},{415,"人脸图片存在多张人脸"},{416,"人脸尺寸过小"},{417,"人脸在边缘位置"},{418,"人脸相似大于3个"},{419,"右脸过亮"},{420,"右脸过暗"},{421,"左脸过亮"},{422,"未定义"},{423,"左脸过暗"},{424,"下巴和嘴巴过亮"},{425,"下巴和嘴巴过暗"}};
				return keyValues;
			}
		}
	}
}
