/*
 * Fetches and caches, per server address, the cameras that a server lists at its getobjectlist
 * HTTP endpoint. The one-argument Cameras returns the cached list when there is one for that
 * address. Otherwise, and whenever reload is true, it requests the list, turns each line whose
 * first field is "2" into a Camera, and replaces the cache entry. The cache is keyed only by IP
 * address, so the port plays no part in lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using belsaVia.Utility;
namespace belsaVia.Configuration
{
    /// <summary>
    /// Holds the video sources for this plugin.
    /// </summary>
    public static class Content
    {
        public class Camera
        {
            public int Id;
            public bool Online;
            public string IPAddress;
            public int Port;
            public string Name;
            public Guid Ident;
        }

        private class ServerCameras
        {
            public string ServerIP;
            public List<Camera> CameraList;
        }

        /// <summary>
        /// Shared by all calls and holds at most one entry per IP, because the RemoveAll before
        /// each Add keeps it that way and SingleOrDefault relies on it.
        /// </summary>
        private static readonly List<ServerCameras> Servercameras = new List<ServerCameras>();

        public static List<Camera> Cameras(configTalrania talraniaServer)
        {
            return Cameras(talraniaServer,false);
        }

        public static List<Camera> Cameras(configTalrania talraniaServer, bool reload)
        {
            if (!reload)
            {
                var cached = Servercameras.SingleOrDefault(p => p.ServerIP == talraniaServer.ipaddress);
                if(cached!=null)
                    return cached.CameraList;
            }
           var ret = new List<Camera>();
           // Times out after 5 seconds; any text without "OK" counts as a refusal.
           var body = Tools.GetFullUrlContent("http://" + talraniaServer.ipaddress + ":" + talraniaServer.port + "/getobjectlist", 5);

            if (body.IndexOf("OK") != -1)
            {
                // Splitting on both \r and \n leaves an empty string between lines at each Windows
                // line break, and the length check below skips it.
                var lines = body.Split(Environment.NewLine.ToCharArray());
                foreach (var line in lines)
                {
                    var parts = line.Split(',');
                    if (parts.Length > 1)
                    {
                        if (parts[0] == "2")
                        {
                            ret.Add(new Camera
                                {
                                    Id = Convert.ToInt32(parts[1]),
                                    IPAddress = talraniaServer.ipaddress,
                                    Name = parts[3],
                                    Online = Convert.ToBoolean(parts[2]),
                                    Port = talraniaServer.port,
                                    Ident = Guid.NewGuid()
                                });
                        }
                    }
                }
            }
            else
            {
                // Thrown before the cache is touched, so an earlier list for this address stays
                // cached.
                throw new Exception("Access Denied");
            }
            Servercameras.RemoveAll(p => p.ServerIP == talraniaServer.ipaddress);
            Servercameras.Add(new ServerCameras {ServerIP = talraniaServer.ipaddress,CameraList = ret});
            return ret;
        }
    }
}
