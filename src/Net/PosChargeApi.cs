using Zalvorio.Common;

namespace Zalvorio.Net
{
    /// <summary>
    /// 一码付 平台接口功能_v.1.0.0 
    /// </summary>
    public class PosChargeApi
    {
        /// <summary>
        /// 平台联调环境
        /// </summary>
        public const string Uat_Url = "http://203.0.113.36:8080/platform/api";

        /// <summary>
        /// 平台生产环境
        /// </summary>
        public const string Pro_Url = "https://api.pay.example/platform/api";

        /// <summary>
        /// 平台socket通讯的IP地址 --联调环境（废弃）
        /// </summary>
        public const string Socket_Ip_Uat = "203.0.113.35";

        /// <summary>
        /// 平台socket通讯的IP地址 --生产环境
        /// </summary>
        public const string Socket_Ip_Pro = "203.0.113.101";

        /// <summary>
        /// 平台socket通讯的端口
        /// </summary>
        public const int Socket_Port = 21580;

        /// <summary>
        /// 图片base地址 --联调
        /// </summary>
        public const string imageUrl_Uat = "http://203.0.113.36:8080/xd/media";

        /// <summary>
        /// 图片base地址 --生产
        /// </summary>
        public const string imageUrl_Pro = "http://api.pay.example/xd/media";

        /// <summary>
        /// 接口名称
        /// </summary>
        public const string Method = "method";

        /// <summary>
        /// The following constants are parameter names used in request strings, not values.
        /// </summary>
        public const string DeviceId = "deviceid";

        public const string ApiVersion = "api_version";

        /// <summary>
        /// 商户登陆
        /// </summary>
        public const string FuncLogin = "xd.merchant.auth.login";

        public const string UserName = "username";

        public const string Password = "password";

        /// <summary>
        /// Login uses the method name FuncLogin together with the username, password and merchant
        /// parameters.
        /// </summary>
        public const string MerchantID = "merchant_id";
    }
}
