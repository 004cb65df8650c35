// A stand-in for the LAN I/O module that LANTICK polls (a device, not rebuilt here): it serves
// /stat.php on 127.0.0.1 with the text of a status file, read again at every request, behind
// Basic authentication.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

class LanTickDevice
{
    HttpListener listener = new HttpListener();
    string AUTHORIZATION;
    string FILE;

    public LanTickDevice(int port, string user, string password, string file)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        AUTHORIZATION = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
        FILE = file;
    }

    static void Main(string[] args)
    {
        LanTickDevice device = new LanTickDevice(int.Parse(args[0]), args[1], args[2], args[3]);
        device.Start();
        Console.WriteLine("Serving http://127.0.0.1:" + args[0] + "/stat.php from " + args[3] + "; Enter stops.");
        Console.ReadLine();
        device.Stop();
    }

    public void Start()
    {
        listener.Start();
        Thread thread = new Thread(Serve);
        thread.IsBackground = true;
        thread.Start();
    }

    public void Stop()
    {
        listener.Close();
    }
    //--------------------------------------------------------------------------------------
    // The listener takes every request as anonymous and checks the Authorization header itself:
    // under Mono, one set to AuthenticationSchemes.Basic stops answering when two clients ask at once.
    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return; // closed by Stop
            }

            HttpListenerResponse response = context.Response;
            if (context.Request.Headers["Authorization"] != AUTHORIZATION)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"LanTick\"");
            }
            else if (context.Request.Url.AbsolutePath != "/stat.php")
            {
                response.StatusCode = 404;
            }
            else
            {
                byte[] body = Encoding.ASCII.GetBytes(File.ReadAllText(FILE));
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }
    }
}
