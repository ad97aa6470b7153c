/*
 * Names the SysParam.ParaName keys for the payment settings. Each value is spelled exactly as its
 * field, and as const it is copied into calling assemblies at compile time.
 */
namespace Model.WelleTra
{
    /// <summary>SysParam.ParaName keys of the WeChat/Alipay settings (SysType 22).</summary>
    public static class ParaNames
    {
        /// <summary>
        /// The Cy_wx_ keys match weixinPara's six wx_ fields one for one. Likewise the Cy_zfb_ keys
        /// match zfbPara's five zfb_ fields.
        /// </summary>
        public const string Cy_wx_stop = "Cy_wx_stop";
        public const string Cy_wx_mode = "Cy_wx_mode";
        public const string Cy_wx_key = "Cy_wx_key";
        public const string Cy_wx_appid = "Cy_wx_appid";
        public const string Cy_wx_mch_id = "Cy_wx_mch_id";
        public const string Cy_wx_sub_mch_id = "Cy_wx_sub_mch_id";
        public const string Cy_zfb_stop = "Cy_zfb_stop";
        public const string Cy_zfb_mode = "Cy_zfb_mode";
        public const string Cy_zfb_app_id = "Cy_zfb_app_id";
        public const string Cy_zfb_rsa_private_key = "Cy_zfb_rsa_private_key";
        public const string Cy_zfb_sys_service_provider_id = "Cy_zfb_sys_service_provider_id";
    }
}
