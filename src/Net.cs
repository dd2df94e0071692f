/*
 * Collects form fields with Parm, posts them with SendData and keeps the UTF-8 decoded response in
 * Value. IsConnect separately probes whether a host answers HTTP at all. Fields accumulate across
 * calls, since nothing clears Data.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace LibNet
{
    /// <summary>
    /// 网络类
    /// </summary>
    public class Net
    {
        /// <summary>
        /// 返回的数据
        /// </summary>
        public string Value = "";
        /// <summary>
        /// 提交的参数
        /// </summary>
        private NameValueCollection Data = new NameValueCollection();
        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="value">值</param>
        public void Parm(string name, string value)
        {
            // Adding an existing name does not replace it; NameValueCollection joins the values,
            // so the field is sent as "a,b".
            Data.Add(name, value);
        }
        /// <summary>
        /// 以表单提交参数
        /// </summary>
        /// <param name="url">地址</param>
        /// <returns>是否成功</returns>
        public bool SendData(string url)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    // On failure Value keeps whatever the previous successful call stored.
                    Value = Encoding.UTF8.GetString(wc.UploadValues(url, "POST", Data));
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 检查网络是否连通
        /// </summary>
        /// <param name="host">主机</param>
        /// <returns>是否连通</returns>
        public bool IsConnect(string host)
        {
            try
            {
                using (WebRequest.Create("http://" + host).GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                // An HTTP error status still carries a Response, so a host answering 404 counts as
                // connected; DNS failures and timeouts leave Response null.
                return e.Response != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
