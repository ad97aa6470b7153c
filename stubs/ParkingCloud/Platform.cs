// Stand-in for the two parking platforms, for the tests only; it is neither platform.
// It answers the calls of DAL.ElveDor.GetCmd (/insideOpen/api/..., {"code","msg"}) and
// DAL.ElveDor.GetCmdAI (/public/..., signed bodies, {"state","errmsg"}) from the state it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ParkingCloud
{
    public class Platform
    {
        /// <summary>Park code to the park's token.</summary>
        public readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        /// <summary>Whitelisted plates, as "park/plate".</summary>
        public readonly HashSet<string> Plates = new HashSet<string>();
        /// <summary>Car groups, as "park/group", with their plates.</summary>
        public readonly Dictionary<string, List<string>> Groups = new Dictionary<string, List<string>>();
        /// <summary>The gates, as "park/lane", with the last operation (1 open, 2 closed).</summary>
        public readonly Dictionary<string, int> Gates = new Dictionary<string, int>();
        /// <summary>Each request as path + " " + body.</summary>
        public readonly List<string> Received = new List<string>();
        public string Url { get; private set; }
        readonly HttpListener listener = new HttpListener();

        public Platform Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string answer;
                Received.Add(c.Request.Url.AbsolutePath + " " + body);
                try { answer = Answer(c.Request.Url.AbsolutePath, JObject.Parse(body)); }
                catch (Exception e) { answer = "{\"code\":500,\"msg\":\"" + e.GetType().Name + "\",\"state\":0}"; }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                c.Response.ContentType = "application/json";
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        string Answer(string path, JObject b)
        {
            if (path.StartsWith("/public/"))
            {
                JObject d = (JObject)b["data"];
                string park = (string)b["park_id"], token;
                if (!Tokens.TryGetValue(park, out token)) return Ai("车场不存在");
                if ((string)b["sign"] != Md5(d.ToString(Formatting.None) + "key=" + token)) return Ai("签名错误");
                if (path == "/public/vip/white")
                {
                    string plate = park + "/" + d["car_number"];
                    int op = (int)d["operate_type"];
                    if (op == 1) return Ai(Plates.Add(plate) ? null : "车牌已存在");
                    if (op == 3) return Ai(Plates.Remove(plate) ? null : "车牌不存在");
                }
                else if (path == "/public/gate/liftrod")
                    return Ai(Gate(park + "/" + d["channel_id"], (int)d["operate"]) ? null : "道闸不存在");
                return Ai("未知操作");
            }
            string p = (string)b["parkingId"], t;
            if (!Tokens.TryGetValue(p, out t) || t != (string)b["token"]) return Cloud("token无效");
            switch (path)
            {
                case "/insideOpen/api/blackWhiteCar/whiteCar/add":
                    return Cloud(Plates.Add(p + "/" + b["plateNumber"]) ? null : "车牌已存在");
                case "/insideOpen/api/blackWhiteCar/whiteCar/delete":
                    return Cloud(Plates.Remove(p + "/" + b["plateNumber"]) ? null : "车牌不存在");
                case "/insideOpen/api/fixedCar/add":
                    string g = p + "/" + b["groupName"];
                    if (Groups.ContainsKey(g)) return Cloud("车辆组已存在");
                    Groups[g] = new List<string>();
                    foreach (JToken car in b["cars"]) Groups[g].Add((string)car["plateNumber"]);
                    return Cloud(null);
                case "/insideOpen/api/fixedCar/delete":
                    return Cloud(Groups.Remove(p + "/" + b["groupName"]) ? null : "车辆组不存在");
                case "/insideOpen/api/device/gateControl":
                    return Cloud(Gate(p + "/" + b["laneId"], int.Parse((string)b["operateType"])) ? null : "通道不存在");
            }
            return Cloud("接口不存在");
        }

        bool Gate(string gate, int operate)
        {
            if (!Gates.ContainsKey(gate)) return false;
            Gates[gate] = operate;
            return true;
        }

        static string Cloud(string refused) => JsonConvert.SerializeObject(new { code = refused == null ? 0 : 1, msg = refused ?? "成功" });

        static string Ai(string refused) => JsonConvert.SerializeObject(new { state = refused == null ? 1 : 0, errmsg = refused ?? "" });

        static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "");
        }
    }
}
