// Заглушка вместо XML-RPC.NET (CookComputing.XmlRpc): ни один доступный реестр пакетов его не раздает.
// Здесь только то, что вызывает Core: XmlRpcUrlAttribute и XmlRpcProxyGen.Create<T>().
// Прокси посылает каждый вызов методом HTTP POST как XML-RPC methodCall и разбирает methodResponse.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Адрес сервера XML-RPC, к которому обращается интерфейс
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class XmlRpcUrlAttribute : Attribute
    {
        public XmlRpcUrlAttribute(string uri)
        {
            this.Uri = uri;
        }

        public string Uri { get; private set; }
    }

    /// <summary>
    /// Создает прокси, вызывающие методы интерфейса на сервере XML-RPC
    /// </summary>
    public static class XmlRpcProxyGen
    {
        private const string DateFormat = "yyyyMMdd'T'HH':'mm':'ss";

        public static T Create<T>()
        {
            // This gives a remoting transparent proxy that implements only T. The XML-RPC.NET
            // proxy derives from XmlRpcClientProtocol, so it also exposes Url, Timeout and other
            // client settings; this one has none of them.
            return (T)new XmlRpcRealProxy(typeof(T)).GetTransparentProxy();
        }

        #region Private classes and functions

        /// <summary>
        /// Прокси, превращающий вызов метода в запрос XML-RPC
        /// </summary>
        private sealed class XmlRpcRealProxy : RealProxy
        {
            private readonly string _url;

            public XmlRpcRealProxy(Type type) : base(type)
            {
                // The URL is taken only from XmlRpcUrl, so an interface without that attribute
                // fails here with NullReferenceException.
                this._url = ((XmlRpcUrlAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRpcUrlAttribute))).Uri;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    MethodInfo method = (MethodInfo)call.MethodBase;
                    XElement request = new XElement("methodCall",
                        new XElement("methodName", method.Name),
                        new XElement("params", call.InArgs.Select(a => new XElement("param", ToValue(a)))));

                    HttpWebRequest http = (HttpWebRequest)WebRequest.Create(this._url);
                    http.Method = "POST";
                    http.ContentType = "text/xml";
                    using (Stream stream = http.GetRequestStream())
                    {
                        request.Save(stream);
                    }

                    XElement response;
                    using (WebResponse answer = http.GetResponse())
                    using (Stream stream = answer.GetResponseStream())
                    {
                        response = XElement.Load(stream);
                    }

                    XElement fault = response.Element("fault");
                    if (fault != null)
                    {
                        XElement faultString = fault.Descendants("member").First(m => m.Element("name").Value == "faultString");
                        // A fault becomes InvalidOperationException carrying only faultString.
                        // XML-RPC.NET throws XmlRpcFaultException, which also carries faultCode.
                        throw new InvalidOperationException((string)FromValue(faultString.Element("value"), typeof(string)));
                    }
                    object result = FromValue(response.Element("params").Element("param").Element("value"), method.ReturnType);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex, call);
                }
            }
        }

        /// <summary>
        /// Записать значение как value XML-RPC
        /// </summary>
        private static XElement ToValue(object value)
        {
            XElement inner;
            if (value is int)
                inner = new XElement("int", value);
            else if (value is double)
                inner = new XElement("double", value);
            else if (value is bool)
                inner = new XElement("boolean", (bool)value ? 1 : 0);
            else if (value is string)
                inner = new XElement("string", value);
            else if (value is byte[])
                inner = new XElement("base64", Convert.ToBase64String((byte[])value));
            else if (value is DateTime)
                inner = new XElement("dateTime.iso8601", ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
            else if (value is Array)
                inner = new XElement("array", new XElement("data", ((Array)value).Cast<object>().Select(ToValue)));
            else
                inner = new XElement("struct", Members(value.GetType())
                    .Where(m => GetMember(m, value) != null)
                    .Select(m => new XElement("member", new XElement("name", m.Name), ToValue(GetMember(m, value)))));
            return new XElement("value", inner);
        }

        /// <summary>
        /// Прочитать value XML-RPC как значение заданного типа
        /// </summary>
        private static object FromValue(XElement value, Type type)
        {
            XElement inner = value.Elements().FirstOrDefault();
            if (inner == null)
                return value.Value;

            switch (inner.Name.LocalName)
            {
                case "int":
                case "i4":
                    return int.Parse(inner.Value, CultureInfo.InvariantCulture);
                case "double":
                    return double.Parse(inner.Value, CultureInfo.InvariantCulture);
                case "boolean":
                    return inner.Value.Trim() == "1";
                case "base64":
                    return Convert.FromBase64String(inner.Value);
                case "dateTime.iso8601":
                    return DateTime.ParseExact(inner.Value.Trim(), DateFormat, CultureInfo.InvariantCulture);
                case "array":
                    XElement[] items = inner.Element("data").Elements("value").ToArray();
                    Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++)
                    {
                        array.SetValue(FromValue(items[i], type.GetElementType()), i);
                    }
                    return array;
                case "struct":
                    object result = Activator.CreateInstance(type);
                    foreach (XElement member in inner.Elements("member"))
                    {
                        // Struct members are matched by their exact .NET names, and names with no
                        // match are skipped. XML-RPC.NET also honours names given by XmlRpcMember.
                        MemberInfo info = Members(type).FirstOrDefault(m => m.Name == member.Element("name").Value);
                        if (info is FieldInfo)
                            ((FieldInfo)info).SetValue(result, FromValue(member.Element("value"), ((FieldInfo)info).FieldType));
                        else if (info is PropertyInfo)
                            ((PropertyInfo)info).SetValue(result, FromValue(member.Element("value"), ((PropertyInfo)info).PropertyType));
                    }
                    return result;
                default:
                    return inner.Value;
            }
        }

        private static MemberInfo[] Members(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance)).ToArray();
        }

        private static object GetMember(MemberInfo member, object target)
        {
            return member is FieldInfo ? ((FieldInfo)member).GetValue(target) : ((PropertyInfo)member).GetValue(target);
        }

        #endregion
    }
}
