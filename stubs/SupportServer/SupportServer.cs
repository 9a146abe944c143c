// Stand-in for the support server (https://support.example) that the program's update check and help and
// model downloads ask, which can't be had here. It answers DatabaseRefresh's three requests from the files of
// a data folder:
//   .../eJSONVersionInfo  {"swversion", "helpversion", "modelversion"}           from versions.txt (name=value lines)
//   .../eJSONFAQList      {"helpversion", "data": [{"topic", "data"}]}           one topic per help/<topic>.html, its HTML in base64
//   .../eJSONModelList    {"modelversion", "data": [{"model", "data"}]}          one model per line "model=link" of models.txt
// Start: dotnet run --project stubs/SupportServer -- <port> stubs/SupportServer/data
// and point the program's setting "SupportServer" at http://127.0.0.1:<port>.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace SupportServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public Server(int port, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("Support server on http://127.0.0.1:{0}/ from {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                object answer = ctx.Request.Url.AbsolutePath.Split('/').Last() switch
                {
                    "eJSONVersionInfo" => new { swversion = Version("swversion"), helpversion = Version("helpversion"), modelversion = Version("modelversion") },
                    "eJSONFAQList" => new
                    {
                        helpversion = Version("helpversion"),
                        data = Directory.GetFiles(Path.Combine(folder, "help"), "*.html").OrderBy(f => f)
                            .Select(f => new { topic = Path.GetFileNameWithoutExtension(f), data = Convert.ToBase64String(File.ReadAllBytes(f)) })
                    },
                    "eJSONModelList" => new
                    {
                        modelversion = Version("modelversion"),
                        data = Lines("models.txt").Select(l => new { model = l[0], data = l[1] })
                    },
                    _ => null
                };
                Console.WriteLine("{0} -> {1}", ctx.Request.Url, answer == null ? "404" : "200");
                byte[] body = Encoding.UTF8.GetBytes(answer == null ? "" : JsonSerializer.Serialize(answer));
                ctx.Response.StatusCode = answer == null ? 404 : 200;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        private string Version(string name)
        {
            return Lines("versions.txt").First(l => l[0] == name)[1];
        }

        private string[][] Lines(string file)
        {
            return File.ReadAllLines(Path.Combine(folder, file)).Where(l => l.Contains('='))
                .Select(l => l.Split('=', 2).Select(s => s.Trim()).ToArray()).ToArray();
        }
    }
}
