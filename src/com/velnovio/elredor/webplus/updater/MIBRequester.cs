using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace com.velnovio.elredor.webplus.updater
{
    [DataContract]
    public class SystemVersion
    {
        [DataMember]
        public string idsystemversion { get; set; }
        [DataMember]
        public int idsystem { get; set; }
        [DataMember]
        public int majorversion { get; set; }
        [DataMember]
        public int minorversion { get; set; }
        [DataMember]
        public string release { get; set; }
        [DataMember]
        public long releasedate { get; set; }
    }

    [DataContract]
    public class SystemVersionList
    {
        [DataMember]
        public int rc { get; set; }
        [DataMember]
        public List<SystemVersion> items { get; set; }
    }

    [DataContract]
    public class SystemVersionChange
    {
        [DataMember]
        public int idsystemversionchange { get; set; }
        [DataMember]
        public string description { get; set; }
    }

    [DataContract]
    public class SystemVersionChangeList
    {
        [DataMember]
        public int rc { get; set; }
        [DataMember]
        public List<SystemVersionChange> items { get; set; }
    }

    [DataContract]
    public class SystemVersionUrl
    {
        [DataMember]
        public int idsystemurl { get; set; }
        [DataMember]
        public string url { get; set; }
    }

    [DataContract]
    public class SystemVersionUrlList
    {
        [DataMember]
        public int rc { get; set; }
        [DataMember]
        public List<SystemVersionUrl> items { get; set; }
    }

    public class MIBRequester
    {

        private const string _URL = "http://mi.updates.example:8080/webplus/";
        private const string _SYSTEMID = "2";

        private const string _GETVERSIONID = "/system/version/id/" + _SYSTEMID + "/{majorversion}/{minorversion}/0";
        private const string _GETLATESTVERSION = "/system/version/latest/" + _SYSTEMID;
        private const string _GETVERSIONCHANGES = "/system/version/" + _SYSTEMID + "/{idsystemversion}";
        private const string _GETVERSIONURL = "/system/version/urls/" + _SYSTEMID + "/{idsystemversion}";


        private const string _FILELOGIN = "YOUR_FILE_LOGIN";
        private const string _FILEPASS = "YOUR_FILE_PASSWORD";


        #region REQUESTS

        private HttpWebRequest CreateWebRequest(string method)
        {
            HttpWebRequest oHttpWebRequest = (HttpWebRequest)WebRequest.Create(_URL + method);
            oHttpWebRequest.Method = "GET";
            return oHttpWebRequest;
        }

        public string hexsha(string s)
        {
            SHA256 sha = new SHA256Managed();
            string sb = String.Empty;
            byte[] hash = sha.ComputeHash(Encoding.ASCII.GetBytes(s));
            foreach (byte b in hash)
            {
                sb += b.ToString("x2");
            }
            return sb;
        }

        public HttpWebRequest addMIBHeaders(HttpWebRequest r)
        {
            long timestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string mibhash = hexsha(hexsha(_FILEPASS) + hexsha(timestamp.ToString()));
            r.Headers.Add("U", _FILELOGIN);
            r.Headers.Add("ST", timestamp.ToString());
            r.Headers.Add("SH", mibhash);
            return r;
        }

        #endregion

        #region system/version/*

        public SystemVersionUrlList getVersionUrls(SystemVersion V)
        {
            HttpWebRequest www = CreateWebRequest(_GETVERSIONURL.Replace("{idsystemversion}", V.idsystemversion));
            www = addMIBHeaders(www);
            HttpWebResponse resp = (HttpWebResponse)www.GetResponse();
            string s = "";
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                s = sr.ReadToEnd();
            }
            DataContractJsonSerializer des = new DataContractJsonSerializer(typeof(SystemVersionUrlList));
            Stream stream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(stream);
            streamWriter.Write(s);
            streamWriter.Flush();
            stream.Position = 0;
            return (SystemVersionUrlList)des.ReadObject(stream);
        }

        public SystemVersionList getVersionId(SystemVersion V)
        {
            HttpWebRequest www = CreateWebRequest(_GETVERSIONID.Replace("{majorversion}",V.majorversion.ToString()).Replace("{minorversion}",V.minorversion.ToString()));
            www = addMIBHeaders(www);
            HttpWebResponse resp = (HttpWebResponse)www.GetResponse();
            string s = "";
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                s = sr.ReadToEnd();
            }
            DataContractJsonSerializer des = new DataContractJsonSerializer(typeof(SystemVersionList));
            Stream stream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(stream);
            streamWriter.Write(s);
            streamWriter.Flush();
            stream.Position = 0;
            return (SystemVersionList)des.ReadObject(stream);

        }

        public SystemVersionChangeList getVersionChanges(SystemVersion V)
        {
            HttpWebRequest www = CreateWebRequest(_GETVERSIONCHANGES.Replace("{idsystemversion}", V.idsystemversion));
            www = addMIBHeaders(www);
            HttpWebResponse resp = (HttpWebResponse)www.GetResponse();
            string s = "";
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                s = sr.ReadToEnd();
            }
            DataContractJsonSerializer des = new DataContractJsonSerializer(typeof(SystemVersionChangeList));
            Stream stream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(stream);
            streamWriter.Write(s);
            streamWriter.Flush();
            stream.Position = 0;
            return (SystemVersionChangeList)des.ReadObject(stream);
        }

        public SystemVersionList getLatestVersion()
        {
            HttpWebRequest www = CreateWebRequest(_GETLATESTVERSION);
            www = addMIBHeaders(www);
            HttpWebResponse resp = (HttpWebResponse)www.GetResponse();
            string s = "";
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                s = sr.ReadToEnd();
            }
            DataContractJsonSerializer des = new DataContractJsonSerializer(typeof(SystemVersionList));
            Stream stream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(stream);
            streamWriter.Write(s);
            streamWriter.Flush();
            stream.Position = 0;
            return (SystemVersionList)des.ReadObject(stream);
        }

        #endregion

    }
}
