/*
 * An ASP.NET HTTP module that routes each request at BeginRequest. POST requests under /api send
 * the body text to the ApiBIZ dispatcher and write its JSON-serialized result. POST requests under
 * /plugins load a type from a plugin DLL named by the URL and run it with the STRIN value. Any
 * non-POST request whose app code matches a resource is rewritten to the app management page.
 */
using Dornelor;
using Model;
using System;
using System.Web;

namespace Business
{
    public class PathInterceptor : IHttpModule
    {
         /// <summary>
         /// One instance serves every request this module handles, and its _Qy_Dbcontext is also
         /// used for the resource lookup.
         /// </summary>
         ApiBIZ _ApiBIZ = new ApiBIZ();
  
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(OnBeginRequest); 
        }

        private void OnBeginRequest(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            HttpContext ctx = app.Context;
            string path = ctx.Request.Path;
            string output = string.Empty;
            HttpContext context = HttpContext.Current;
            if (context.Request.RequestType == "POST")
            {
                // Set for every POST, including paths matching neither prefix.
                context.Response.StatusCode = 200;
                if (path.StartsWith("/api"))
                {
                    try
                    {
                        string json = string.Empty;
                        using (var sr = new System.IO.StreamReader(ctx.Request.InputStream))
                        {
                            json = sr.ReadToEnd();
                        }
                        var result_base = _ApiBIZ.Dispatch(json);
                        output = JsonHelper.SerializeObject(result_base);//返回json字符串  
                    }
                    catch (Exception ex)
                    {
                        output = "异常 " + ex.ToString();
                    }
                    HttpHelper.ResponseJsonWrite(output);//返回json字符串  

                }
                else if (path.StartsWith("/plugins"))
                {
                    try
                    {
                        // For /plugins/Demo/Run the segments are "/", "plugins/", "Demo/", "Run",
                        // giving Demo.dll and type "Demo.Run".
                        string assemblyName = ctx.Request.Url.Segments[ctx.Request.Url.Segments.Length - 2];
                        if (!string.IsNullOrEmpty(assemblyName))
                        {
                            assemblyName = assemblyName.Replace("/", string.Empty);
                        }
                        string className = ctx.Request.Url.Segments[ctx.Request.Url.Segments.Length - 1];
                        string dllPath = System.Web.HttpContext.Current.Server.MapPath("~/plugins/" + assemblyName + ".dll");
                        string input = ctx.Request["STRIN"];
                        // If the type does not implement IExtendPlugin, the cast throws and the
                        // exception text is written instead.
                        var obj = (IPlugin.IExtendPlugin)ReflectHelper.GetObjectFromDll(dllPath, assemblyName + "." + className);
                        output = obj.Execute( input);
                    }
                    catch (Exception ex)
                    {
                        output = "异常 " + ex.ToString();
                    }
                    HttpHelper.ResponseJsonWrite(output);//返回json字符串  
                }
            }
            else
            {
                // A query-string appcode takes precedence over the last URL segment.
                string appcode = ctx.Request.QueryString["appcode"] ?? ctx.Request.Url.Segments[ctx.Request.Url.Segments.Length - 1];
                Org_resource appResource = _ApiBIZ._Qy_Dbcontext.Org_resource.Fetch(new Org_resource() { RESOURCETYPE = 1, CODE = appcode });
                // With no match, the request continues to its original path.
                if (appResource != null)
                {
                    HttpContext.Current.RewritePath("~/biz/app/manageforapp.aspx?appid=" + appResource.ID);
                }
            }
        }
        public void Dispose()
        {
        }

    }
}
