/*
 * Maps numeric result codes 400 to 425 to Chinese message texts, with 400 as the success entry and
 * the rest describing photo, face-detection, file and list-size failures, so a caller can look up
 * a code in dicError to get its text.
 */
using System.Collections.Generic;

namespace DAL.WelleTra
{
    /// <summary>
    /// CodeEnum 的摘要说明
    /// </summary>
    public static class CodeEnum
    {
        /// <summary>
        /// Error Code
        /// </summary>
        public static Dictionary<int, string> dicError
        {
            get
            {
                // Each read of the property builds a new dictionary, so a caller that adds or
                // removes entries changes only its own copy. Codes 412 and 422 share the same
                // text.
                return new Dictionary<int, string>()
                {
                   { 400 , "成功"},
                   { 401 , "没有个人相片"},
                   { 402 , "没有检测到人脸"},
                   { 403 , "人脸姿势不正确"},
                   { 404 , "检测图片异常"},
                   { 405 , "图片超过"},
                   { 406 , "名单超出数量"},
                   { 407 , "base64转图片出错"},
                   { 408 , "文件写入失败"},
                   { 409 , "bitmap转byte数组出错"},
                   { 410 , "人脸已存在"},
                   { 411 , "人脸模糊"},
                   { 412 , "未定义"},
                   { 413 , "脸部特征被遮挡"},
                   { 414 , "人脸图片拍照环境偏暗"},
                   { 415 , "人脸图片存在多张人脸"},
                   { 416 , "人脸尺寸过小"},
                   { 417 , "人脸在边缘位置"},
                   { 418 , "人脸相似大于3个"},
                   { 419 , "右脸过亮"},
                   { 420 , "右脸过暗"},
                   { 421 , "左脸过亮"},
                   { 422 , "未定义"},
                   { 423 , "左脸过暗"},
                   { 424 , "下巴和嘴巴过亮"},
                   { 425 , "下巴和嘴巴过暗"}
                };
            }
        }
    }
}
