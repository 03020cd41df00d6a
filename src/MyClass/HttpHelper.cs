/*
 * Talks to a remote licensing service and wraps plain HTTP calls. VerifyPCNew and RegPC first call
 * IsConnectedInternet. They then derive a machine code from a drive's physical serial and model
 * through EncryptClass.GetMC, send it with HttpGet, and read the JSON reply into JsonObject; a
 * verified reply fills the shared gVar.gLicense. CreateGetHttpResponse and CreatePostHttpResponse
 * return raw responses for GetResponseString to read. Errors are mostly reported with MessageBox
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;

namespace seltalor.MyClass
{
    class HttpHelper
    {
        /// <summary>
        /// Returns 1 as soon as the server verifies some drive's machine code. Otherwise it returns
        /// the value left by the last drive processed: -3 if that drive had no physical serial, -2
        /// if return_id was not an integer, otherwise the server's code. It returns -4 when a
        /// request came back null. Offline, or with an empty drive list, it stays -1.
        /// </summary>
        public static int VerifyPCNew(bool blnShowMsg = true)
         {
            int intResult = -1;
            try
            {
                
                if (IsConnectedInternet())
                {
                    string strURL = "http://www.license-host.example/api/biz/verify_v3.php";
                    string para, strRet;                    
                    string strSN, strModel, strMC;
                    var DriveList = MacClass.GetHardDriveInfo();

                    for (int i = 0; i < DriveList.Count; i++)
                    {
                        // Reset per drive, so a drive skipped for lacking a serial leaves -3 even
                        // after an earlier drive got a server answer.
                        intResult = -3;
                        if (DriveList[i].PhysicalSN == null || DriveList[i].PhysicalSN.Length <= 0)
                        {
                            continue;
                        }
                        strSN = DriveList[i].PhysicalSN;
                        strModel = DriveList[i].Model;
                        strMC = EncryptClass.GetMC(strSN, strModel);
                        para = "swid=YOUR_SOFTWARE_ID&mc=" + strMC;
                        strRet = HttpGet(strURL, para);
                        if (strRet == null)
                        {
                            // HttpGet has already shown the error; a null reply ends verification
                            // instead of trying further drives.
                            intResult = -4;
                            return intResult;
                        }
                        else
                        {
                            JavaScriptSerializer ser = new JavaScriptSerializer();
                            JsonObject obj = ser.Deserialize<JsonObject>(strRet);
                            string strresult = obj.return_id;
                            if (gFun.IsInt(strresult))
                            {
                                // Only code 1 updates the license; any other integer moves on to
                                // the next drive.
                                intResult = int.Parse(strresult);
                                //verify success
                                if(intResult==1)
                                {
                                    // gVar.gLicense is shared program state, created on first
                                    // success and otherwise overwritten field by field.
                                    if(gVar.gLicense == null)
                                    {
                                        gVar.gLicense = new LicenseClass();
                                    }
                                    gVar.gLicense.IsActived = 1;
                                    gVar.gLicense.CompanyName = obj.company_name;
                                    if (obj.activated_time != null)
                                    {
                                        // Dates pass through gFun.StrToDate and gFun.FormatDate
                                        // and stay unchanged on the license when the reply omits
                                        // them.
                                        gVar.gLicense.ActivatedTime = gFun.FormatDate(gFun.StrToDate(obj.activated_time));
                                    }
                                    if (obj.after_sales_service_time != null)
                                    {
                                        gVar.gLicense.AfterSalesServiceTime = gFun.FormatDate(gFun.StrToDate(obj.after_sales_service_time));
                                    }
                                    gVar.gLicense.MachineCode = obj.machine_code;
                                    gVar.gLicense.SN = obj.sn;
                                    gVar.gLicense.IsMultilanguage = obj.is_multilanguage;                                    
                                }
                                else
                                {
                                    continue;
                                }
                                return intResult;
                            }
                            else
                            {
                                // No return here: the loop continues, so -2 survives only if this
                                // was the last drive with a serial.
                                intResult = -2;//strRet is not a number
                            }
                            
                        }
                    }

                }
                else
                {
                    intResult = -1;
                }
            }
            catch (Exception ex)
            {
                // A malformed JSON reply or any other exception is shown, and the code reached so
                // far is returned.
                MessageBox.Show(ex.Message + "(VerifyPC)");
            }

            return intResult;
        }

        /// <summary>
        /// Returns true once a probe URL answers 200 OK. Up to two URLs are tried, read from the
        /// url_internet section of gVar.giniConfig. If neither succeeds and blnShowMsg is true, the
        /// text for language key 10000 is shown.
        /// </summary>
        public static bool IsConnectedInternet(bool blnShowMsg = true)
        {
            bool blnRet = false;
            int i = 1;
            try
            {
                
                for(i = 1;i<=2;i++)
                {
                    string _strTestUrl;
                    if (i==1)
                    {
                        // For language IDs 0 and 777 the first probe uses first_url, for others
                        // english_url; the second probe always uses second_url.
                        if (gVar.gintCurLanguageID == 0 || gVar.gintCurLanguageID == 777)
                        {
                            _strTestUrl = gVar.giniConfig.ReadString("url_internet", "first_url", "http://www.163.com");
                        }
                        else
                        {
                            _strTestUrl = gVar.giniConfig.ReadString("url_internet", "english_url", "https://www.bing.com");
                        }
                        
                    }
                    else
                    {
                        _strTestUrl = gVar.giniConfig.ReadString("url_internet", "second_url", "http://www.baidu.com");
                    }

                    // A configured value without "http" in it is replaced by the built-in default
                    // for that attempt, so a blank entry still gives a requestable URL.
                    if (!(_strTestUrl.Contains("http")))
                    {
                        if(i==1)
                        {
                            _strTestUrl = "http://www.163.com";
                        }
                        else
                        {
                            _strTestUrl = "http://www.baidu.com";
                        }
                        
                    }

                    try
                    {
                        HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(_strTestUrl);
                        // Milliseconds; a full failure can block the caller for two such timeouts.
                        myRequest.Timeout = 5000;
                        myRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                        HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
                        HttpStatusCode statusCode = myResponse.StatusCode;
                        myResponse.Close();

                        //return result OK
                        if (statusCode == HttpStatusCode.OK)
                        {
                            // Only 200 counts. GetResponse throws WebException for error statuses,
                            // and the inner catch records that as a failed attempt, so the second
                            // URL is still tried.
                            blnRet = true;
                            break;
                        }
                    }
                    catch
                    {
                        blnRet = false;
                    }
                }
                

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Shown from finally, so it also appears after an exception already reported by
                // the outer catch.
                if (!blnRet)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10000"));
                    }
                }
            }

            return blnRet;
        }

        /// <summary>
        /// Registers this computer under strSoftwareSN. Returns 1 on success, or the server's other
        /// code after optionally showing its msg. Returns -3 when no drive has a physical serial,
        /// and -1 when offline, when the reply is null or when return_id is not an integer.
        /// </summary>
        public static int RegPC(string strSoftwareSN, string strCompanyName, string strContact, string strMobile, bool blnShowMsg = true)
        {
            int intResult = -1;
            try
            {
                
                if (IsConnectedInternet())
                {
                    string strURL = "http://www.license-host.example/api/biz/reg.php";
                    string _strMC, _strVC;
                    string _strCPUID, _strCPUName, _strOSName, _strDS = "", _strDM = "", _strComputerName;
                    string para, strRet;

                    var DriveList= MacClass.GetHardDriveInfo();

                    // Unlike VerifyPCNew, registration uses only the first drive that reports a
                    // physical serial.
                    for (int i = 0; i < DriveList.Count; i++)
                    {
                        if (DriveList[i].PhysicalSN!=null && DriveList[i].PhysicalSN.Length > 0)
                        {
                            _strDS = DriveList[i].PhysicalSN;
                            _strDM = DriveList[i].Model;
                            break;
                        }
                    }

                    if (_strDS == null || _strDS.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30204"));
                        intResult = -3;
                        return intResult;
                    }

                    _strMC = EncryptClass.GetMC(_strDS, _strDM);
                    _strCPUID = MacClass.GetCPUID();
                    _strCPUName = MacClass.GetCPUName();
                    _strOSName = MacClass.GetOSName();
                    _strComputerName = MacClass.GetComputerName();
                    // Derived from the machine code, strSoftwareSN and drive serial through
                    // EncryptClass.GetVC, and sent beside those same values.
                    _strVC = EncryptClass.GetVC("YOUR_SOFTWARE_ID", _strMC, strSoftwareSN, _strDS);

                    para = "swid=YOUR_SOFTWARE_ID&mc=" + _strMC + "&software_sn=" + strSoftwareSN + "&vc=" + _strVC + "&cpuid=" + _strCPUID + "&cpu_name=" + _strCPUName + "&os=" + _strOSName + "&ds=" + _strDS + "&dm=" + _strDM ;
                    para += "&computer_name=" + _strComputerName + "&company_name=" + strCompanyName + "&contact=" + strContact + "&mobile=" + strMobile;

                    strRet = HttpGet(strURL, para);

                    if (strRet != null)
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer();
                        JsonObject obj = ser.Deserialize<JsonObject>(strRet);
                        string strresult = obj.return_id;
                        string strMsg = obj.msg;
                        if (gFun.IsInt(strresult))
                        {
                            intResult = int.Parse(strresult);
                            //reg success
                            if (intResult == 1)
                            {                             
                                return intResult;
                            }
                            else
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(strMsg);
                                }
                                return intResult;
                            }
                           
                        }
                        
                    }

                }
                else
                {
                    intResult = -1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }

        /// <summary>
        /// POSTs strParas as the body and returns the response text. On any exception it sets
        /// isSuccess to false and returns the exception message in place of a body. It never sets
        /// isSuccess to true, so callers must start it at true and test it before using the result.
        /// </summary>
        public static string HttpPost(string Url, string strParas, ref bool isSuccess)
        {
            try
            {
                HttpWebRequest WebReq;
                HttpWebResponse WebResp;

                WebReq = (HttpWebRequest)WebRequest.Create(Url);
                WebReq.Method = "POST";
                WebReq.ContentType = "application/json";
                // Counted with gb2312, the same encoding the writer uses, so ContentLength matches
                // the bytes actually written.
                WebReq.ContentLength = System.Text.Encoding.GetEncoding("gb2312").GetByteCount(strParas);
                System.IO.StreamWriter requestWriter = new System.IO.StreamWriter(WebReq.GetRequestStream(), System.Text.Encoding.GetEncoding("gb2312"));
                requestWriter.Write(strParas);
                requestWriter.Close();

                WebResp = (HttpWebResponse)WebReq.GetResponse();
                System.IO.Stream s;
                s = WebResp.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(s, System.Text.Encoding.GetEncoding("utf-8"));
                string ret = sr.ReadToEnd();
                sr.Close();
                s.Close();

                return ret;
            }
            catch (Exception ex)
            {
                isSuccess = false;
                System.Console.Write(ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// GETs Url with strParas as its query and returns the body decoded as UTF-8, or null after
        /// showing the exception.
        /// </summary>
        public static string HttpGet(string Url, string strParas)

        {

            string strResult = null;
            System.IO.Stream s=null;
            System.IO.StreamReader sr=null;
            try
            {
                
                HttpWebRequest WebReq;

                // A "?" is added only when strParas is non-empty, so strParas must be ready-formed
                // key=value pairs without a leading "?".
                WebReq = (HttpWebRequest)WebRequest.Create(Url + (strParas == "" ? "" : "?") + strParas);

                WebReq.Method = "GET";

                WebReq.ContentType = "application/json";

                HttpWebResponse WebResp = (HttpWebResponse)WebReq.GetResponse();
                
                s = WebResp.GetResponseStream();

                sr = new System.IO.StreamReader(s, System.Text.Encoding.GetEncoding("utf-8"));

                strResult = sr.ReadToEnd();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closed in finally so a failed read still releases them; both stay null when the
                // request itself fails.
                if (sr != null)
                {
                    sr.Close();
                }
                if(s!=null)
                {
                    s.Close();
                }
            }

            return strResult;

        }

        /// <summary>
        /// Returns the live response, which the caller must dispose. Unlike HttpGet it catches
        /// nothing: a connection failure or error status surfaces as a WebException.
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url)
        {
            HttpWebRequest request = null;
            //如果是发送HTTPS请求  
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // Process-wide: every later request in the application uses this callback.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;

                request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            request.Method = "GET";

            return request.GetResponse() as HttpWebResponse;
        }



        /// <summary>
        /// POSTs parameters as a form-urlencoded body and returns the live response for the caller
        /// to dispose; exceptions propagate. With null or empty parameters no body is written.
        /// </summary>
        public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters)
        {
            HttpWebRequest request = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                request = WebRequest.Create(url) as HttpWebRequest;                
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            
            
            if (parameters != null && parameters.Count != 0)
            {


                StringBuilder buffer = new StringBuilder();
                int i = 0;
                foreach (string key in parameters.Keys)
                {
                    // i only goes from 0 to 1, which suffices: the first pair has no separator and
                    // every later pair gets "&". For {a: "1 2", b: "x"} the body is a=1+2&b=x.
                    if (i > 0)
                    {
                        buffer.AppendFormat("&{0}={1}", WebUtility.UrlEncode(key), WebUtility.UrlEncode(parameters[key]));
                    }
                    else
                    {
                        buffer.AppendFormat("{0}={1}", WebUtility.UrlEncode(key), WebUtility.UrlEncode(parameters[key]));
                        i++;
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(buffer.ToString());
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            string[] values = request.Headers.GetValues("Content-Type");




            return request.GetResponse() as HttpWebResponse;
        }

        /// <summary>
        /// Reads the whole body as UTF-8 and disposes the response stream, so call it once per
        /// response.
        /// </summary>
        public static string GetResponseString(HttpWebResponse webresponse)
        {
            using (Stream s = webresponse.GetResponseStream())
            {
                StreamReader reader = new StreamReader(s, Encoding.UTF8);
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns true exactly when SslPolicyErrors is None, so any chain, name or availability
        /// error aborts the HTTPS request.
        /// </summary>
        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Shape of the licensing server's JSON reply. JavaScriptSerializer fills properties whose
    /// names match the JSON keys, so renaming one breaks the mapping.
    /// </summary>
    public class JsonObject
    {
        /// <summary>
        /// Kept as a string and checked with gFun.IsInt before parsing, so a non-numeric value
        /// yields -2 or -1 rather than throwing.
        /// </summary>
        public string return_id { get; set; }
        public string msg { get; set; }
        public string company_name { get; set; }//当return_id为1时有效
        public string activated_time { get; set; }//激活时间//当return_id为1时有效
        public string after_sales_service_time { get; set; }//免费售后服务时间//当return_id为1时有效
        public string machine_code { get; set; }//机器码
        public string sn { get; set; }//当return_id为1时有效
        public int is_multilanguage { get; set; }//当return_id为1时有效
        
    }

}
