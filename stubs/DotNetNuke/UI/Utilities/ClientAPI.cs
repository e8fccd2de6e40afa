// Stand-in for DNN's ClientAPI: small client-side behaviours added to controls, and the control methods that the
// browser calls on a module control.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DotNetNuke.UI.Utilities
{
    public class ClientAPI
    {
        /// <summary>The button asks the user to confirm before it posts back.</summary>
        public static void AddButtonConfirm(WebControl objButton, string strText)
        {
            objButton.Attributes.Add("onclick", "return confirm('" + (strText ?? string.Empty).Replace("'", "\\'") + "');");
        }

        /// <summary>
        /// Answers a browser's call of one of the control's [ControlMethod] methods: a POST of the page whose form field
        /// "ControlMethod" names "&lt;class name of ControlMethodClass&gt;.&lt;method&gt;" and whose field "ControlMethodArgs"
        /// holds the arguments as a JSON object. The result is written as JSON ({"d": result}) and the request ends.
        /// </summary>
        public static void RegisterControlMethods(Control control)
        {
            HttpRequest request = HttpContext.Current.Request;
            string call = request.HttpMethod == "POST" ? request.Form["ControlMethod"] : null;
            ControlMethodClassAttribute methodClass = (ControlMethodClassAttribute)Attribute.GetCustomAttribute(control.GetType(), typeof(ControlMethodClassAttribute));
            if (call == null || methodClass == null || !call.StartsWith(methodClass.FriendlyNamespace + "."))
            {
                return;
            }
            MethodInfo method = control.GetType().GetMethod(call.Substring(methodClass.FriendlyNamespace.Length + 1));
            if (method == null || !Attribute.IsDefined(method, typeof(ControlMethodAttribute)))
            {
                throw new HttpException(404, "No control method " + call);
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> args = serializer.Deserialize<Dictionary<string, object>>(request.Form["ControlMethodArgs"] ?? "{}");
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = serializer.ConvertToType(args[parameters[i].Name], parameters[i].ParameterType);
            }
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["d"] = method.Invoke(control, values);
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/json";
            response.Write(serializer.Serialize(result));
            response.End();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ControlMethodClassAttribute : Attribute
    {
        public ControlMethodClassAttribute(string friendlyNamespace)
        {
            FriendlyNamespace = friendlyNamespace;
        }

        public string FriendlyNamespace { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ControlMethodAttribute : Attribute
    {
    }
}
