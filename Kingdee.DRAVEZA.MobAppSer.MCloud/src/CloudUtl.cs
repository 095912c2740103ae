/*
 * Turns the raw text of a cloud service response into a success flag and error text, for the HTTP
 * callers in this namespace. Both overloads follow one path: null or empty text fails with a fixed
 * message, otherwise MCloudResult's success field decides the outcome. Any exception, such as text
 * that is not a JSON object, is logged and its message returned as the error.
 */
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Kingdee.DRAVEZA.MobAppSer.MCloud
{
  public class CloudUtl
    {
      /// <summary>
      /// err stays empty on success; on failure it holds the service's error text, the fixed
      /// empty-input message or an exception message.
      /// </summary>
      public static bool GetCloudResult(string str, out string err)
      {
          
          err = "";
          bool bSuccess = false;
          try
          {
              if (!string.IsNullOrEmpty(str))
              {
                  MCloudResult result = new MCloudResult(str);
                  bSuccess = result.Success();
                  if (!bSuccess)
                  {
                      err = result.GetError();
                  }
              }
              else
              {
                  bSuccess = false;
                  err = "返回值不正确,网络异常或者服务器异常!";
              }
          }
          catch (Exception ex)
          {
              bSuccess = false;
              err = ex.Message;
              FileOperatorDAL.WriteManageLog("解析Cloud服务器结果出错:" + ex.Message);
          }
          return bSuccess;
      }


      public static bool GetCloudResult(string str,out string errCode, out string err)
      {

          errCode=err = "";
          bool bSuccess = false;
          MCloudResult result;
          try
          {
              if (!string.IsNullOrEmpty(str))
              {
              result  = new MCloudResult(str);
                  bSuccess = result.Success();
                  // Read before the success check, so the error code is returned whether the call
                  // succeeded or not; it stays empty on empty input.
                  errCode =result.GetErrorCode();
                  if (!bSuccess)
                  {
                      err = result.GetError();
                  }
              }
              else
              {
                  bSuccess = false;
                  err = "返回值不正确,网络异常或者服务器异常!";
              }
          }
          catch (Exception ex)
          {
              bSuccess = false;
              err = ex.Message;
              FileOperatorDAL.WriteManageLog("解析Cloud服务器结果出错:" + ex.Message);
          }
          return bSuccess;
      }
    }
}
