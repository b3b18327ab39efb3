/*
 * Shape of a face-capture report from a camera. Root holds the images, pose, quality and
 * recognition fields, with nested lists for alert groups and bindings. FaceAttr groups age, gender
 * and appearance codes with Hat, Respirator and Glasses sub-objects. DetectionResult and
 * TargetResult are identical boxes given by top-left and bottom-right corners, so for either one
 * the width is right minus left: left 100 and right 180 give 80. Nothing here computes, and every
 * value comes straight from deserialization.
 */
using System;
using System.Collections.Generic;

namespace Model.MegVii
{
    public class FaceData
    {
        /// <summary>
        /// A one-field wrapper, so each alert group arrives as an object with groupName rather than
        /// as a bare string.
        /// </summary>
        public class AlertGroupItem
        {
            public string groupName { get; set; }
        }

        public class BindingInfoItem
        {
            public int bindingTrackId { get; set; }
            public int bindingType { get; set; }
        }
        /// <summary>
        /// Wear, colour and type are plain ints whose codes are not defined in this class.
        /// </summary>
        public class Hat
        {
            public int hatWear { get; set; }
            public int hatColor { get; set; }
            public int hatType { get; set; }
        }

        public class Respirator
        {
            public int respiratorWear { get; set; }
            public int respiratorType { get; set; }
        }

        /// <summary>
        /// Left and right lenses carry separate wear and type values.
        /// </summary>
        public class Glasses
        {
            public int glassLeftWear { get; set; }
            public int glassLeftType { get; set; }
            public int glassRightWear { get; set; }
            public int glassRightType { get; set; }
        }
        //1 有 0 没有
        public class FaceAttr
        {
            //年龄
            public int age { get; set; }
            //男性 0：女性1：男性
            public int gender { get; set; }
            //肤色 -1：未知0：浅1：中2：深3：暗
            public int skinColor { get; set; }
            //头发状态-1：未知0：无：1：有
            public int hair { get; set; }
            //胡子状态-1：未知0：无：1：有
            public int beard { get; set; }
            //帽子状态
            public Hat hat { get; set; }
            //口罩状态
            public Respirator respirator { get; set; }
            //眼镜状态
            public Glasses glasses { get; set; }
        }
        //人脸外接矩形信息
        public class DetectionResult
        {
            //方框左上角x坐标
            public int left { get; set; }
            //方框左上角y坐标
            public int top { get; set; }
            //方框右下角x坐标
            public int right { get; set; }
            //方框右下角y坐标
            public int bottom { get; set; }
        }
        // 抓算法返回人脸坐标值
        public class TargetResult
        {
            //方框左上角x坐标
            public int left { get; set; }
            //方框左上角y坐标
            public int top { get; set; }
            //方框右下角x坐标
            public int right { get; set; }
            //方框右下角y坐标
            public int bottom { get; set; }
        }
        /// <summary>
        /// Int fields that are missing from the incoming data default to 0, which for gender and
        /// access_pass equals a real coded value (female, not passed), so a missing value and a
        /// real 0 look the same. confidence, fmp and timestamp are 64-bit. Each image comes with an
        /// md5 string, but this class does not check one against the other.
        /// </summary>
        public class Root
        {
            //设备screen
            public string screen_token { get; set; }
            //抓拍图片  0
            public string photo { get; set; }
            //背景图md5  0
            public string photo_md5 { get; set; }
            //整图 1
            public string fullImage { get; set; }
            //整图md5 1
            public string fullImage_md5 { get; set; }
            //年龄
            public int age { get; set; }
            //性别1：男性 0：女性
            public int gender { get; set; }
            //短分类
            public int short_group { get; set; }
            //抓拍质量评估
            public double quality { get; set; }
            //横滚角
            public int roll { get; set; }
            //水平旋转角度
            public int yaw { get; set; }
            //俯仰角
            public int pitch { get; set; }
            //是否含有人脸是否模糊，模糊度越低越好
            public int blurness { get; set; }
            //概率值
            public Int64 confidence { get; set; }
            //事件类型 0:抓拍上传 1:注册入库 2:识别上传 3:陌生人上传 4:身份证
            public int event_type { get; set; }
            //唯一识别
            public string faceToken { get; set; }
            //用faceToken查找到的图片ID
            public string ImageID { get; set; }
            //精选图评价
            public Int64 fmp { get; set; }
            //精选图错误类型
            public int fmp_error { get; set; }
            //轨迹ID
            public int track_id { get; set; }
            //最优抓拍轨迹
            public string track_die { get; set; }
            //人脸抓拍的时间
            public Int64 timestamp { get; set; }
            //帧号
            public int video_number { get; set; }
            //上传的检测类型 0:抓拍上传 1:识别上传 2:识别图片ID不匹配
            public int chnDetectType { get; set; }
            //设备唯一识别码
            public string device_id { get; set; }
            //识别结果 1:识别通过 0:识别不通过
            public Int32 access_pass { get; set; }
            //陌生人标识
            public int stranger_flag { get; set; }
            //预警上传类型: face_recognition -预警上传 face_track -轨迹上传vehicle_recognition -车辆上传
            public string Description { get; set; }
            //算法任务类型  2:face_recognition 数据管理 3:face_track 轨迹
            public int algType { get; set; }
            //数据来源
            public List<AlertGroupItem> alertGroup { get; set; }
            //当上传告警数据时，需要判断上游是否关联人脸识别库值跟随人脸数据dateType跟随上游数据库值
            public string dataType { get; set; }
            //绑定的人脸对象信息
            public List<BindingInfoItem> bindingInfo { get; set; }
            //记录抓拍类型目标值为 "00"或null 都是人脸 1为人形 2非机动车 3汽车
            public string objType { get; set; }
        }

    }
}
