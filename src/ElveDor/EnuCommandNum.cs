/*
 * Six named integer command codes: 101, 103, 104, 105, 200 and 201.
 */
using Model.ElveDor;
using LTP.Common;
using DBUtility;
using Model;
using Model.ConstantField;

namespace DAL.ElveDor
{
    public enum EnuCommandNum
    {
        上传车牌白名单 = 101,
        删除车牌白名单 = 103,
        下发车辆组 = 104,
        删除车辆组 = 105,
        远程关闸 = 200,
        远程开闸 = 201,
    }
}
