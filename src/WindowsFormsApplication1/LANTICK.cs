/*
 * Polls a networked I/O module over HTTP on a background worker and turns each XML status reply
 * into public fields that callers read. These fields hold the module name, the input, output and
 * on bit strings, the temperature and the counters. The input and output bit strings are also
 * unpacked into eight-element boolean arrays, next to copies of the previous poll's values. Start
 * must run before Stop, because Stop cancels the worker that Start created. Successful and failed
 * polls are tallied in ReadGood and ReadBad.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Xml;
using System.Globalization;

namespace WindowsFormsApplication1
{
    class LANTICK
    {
        public string IP;
        public string ExceptionMessage;       
        /// <summary>
        /// ReadGood is incremented as soon as the HTTP read returns, before parsing. A reply that
        /// then fails to parse therefore increments both ReadGood and ReadBad.
        /// </summary>
        public decimal ReadGood;
        public decimal ReadBad;
        /// <summary>
        /// Set to 1 on any failure and not cleared by a later successful poll.
        /// </summary>
        public int Error;
        public string Msg;
        public XmlNodeList NodeList;
        /// <summary>
        /// Index 0 holds the rightmost character of the module's bit string; the Old arrays keep
        /// the previous poll's values so callers can compare.
        /// </summary>
        public bool[] DigitalIN = new bool[8];
        public bool[] DigitalOldIN = new bool[8];
        public bool[] DigitalOUT = new bool[8];
        public bool[] DigitalOldOUT = new bool[8];
        public int[] Channel = new int[8];
        public int[] ChannelOld = new int[8];
        public string ModuleName;
        public string ModuleON;
        public string ModuleOUT;
        public string ModuleIN;
        public double ModuleTemp;
        public int[] ModuleCounter = new int[8];
        string USERNAME;
        string PASSWORD;
        NamedBackgroundWorker bw;

        public LANTICK(string ip, string username, string password)
        {
            IP = ip;
            ReadGood = 0;
            ReadBad = 0;
            ExceptionMessage = "";
            Error = 0;
            Msg = "";
            USERNAME = username;
            PASSWORD = password;
            ModuleName = "";
            ModuleON = "";
            ModuleOUT = "";
            ModuleIN = "";
            ModuleCounter.Initialize();
            ModuleTemp = 0;
        }

        public void Start()
        {
            // Each call creates a new worker named after the IP; Stop reaches only the most recent
            // one.
            bw = new NamedBackgroundWorker(IP);
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            bw.RunWorkerAsync();
        }

        public void Stop()
        {
            // Only raises the flag; the loop sees it after the current request and sleep. Calling
            // this before Start throws because bw is still null.
            bw.CancelAsync(); 
        }
        //--------------------------------------------------------------------------------------
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!bw.CancellationPending)
            {
                try
                {                    
                    //http read 
                    Msg = GetDataFromLanTick(IP, USERNAME, PASSWORD).ToString();
                    ReadGood++;
                    
                    //  xml processing   
                    // Replies of ten characters or fewer skip parsing and keep the previous
                    // states.
                    if (Msg.Length > 10)
                    {                        
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(Msg);                       
                        XmlNodeList fileElementList = doc.GetElementsByTagName("response");
                        
                        foreach (XmlNode row in fileElementList)                        
                        {                                                        
                            // A missing child element indexes to null, so its InnerText throws and
                            // the poll counts as bad.
                            ModuleName = row["prod_name"].InnerText;
                            ModuleIN = row["in"].InnerText;
                            ModuleOUT = row["out"].InnerText;
                            ModuleON = row["on"].InnerText;
                            if (ModuleName.Contains("PE-DS"))
                            {
                                // Invariant culture makes '.' the decimal separator whatever the
                                // system locale; the counters use the current culture.
                                ModuleTemp = Double.Parse(row["temp1"].InnerText, CultureInfo.InvariantCulture);
                                ModuleCounter[0] = int.Parse(row["counter1"].InnerText);
                            }
                            // These models report counter1 to counter8, stored at indices 0 to 7.
                            if (ModuleName.Contains("PE-4-4") || ModuleName.Contains("PE-8-0") || ModuleName.Contains("PE-0-8"))
                            {
                                
                                for (int k = 1; k < 9; k++)
                                { 
                                    ModuleCounter[k-1] = int.Parse(row["counter"+k.ToString()].InnerText);
                                }
                            }
                        }
                        
                        // Copy to the Old arrays before overwriting so the previous states
                        // survive.
                        for (int j=0;j<8;j++) DigitalOldIN[j] = DigitalIN[j];
                        // Each character minus '0' is 0 or 1, then made bool. For "00000101",
                        // DigitalIN[0] and DigitalIN[2] become true. A string shorter than eight
                        // characters throws.
                        for (int j=0;j<8;j++) DigitalIN[j] = Convert.ToBoolean(ModuleIN[7-j]-'0');
                        for (int j=0;j<8;j++) DigitalOldOUT[j] = DigitalOUT[j];
                        for (int j = 0; j < 8; j++) DigitalOUT[j] = Convert.ToBoolean(ModuleOUT[7-j] - '0');
                        
                    }
                }
                catch (Exception ex)
                {
                    Error = 1;
                    ExceptionMessage = ex.Message;                    
                    // Together with the sleep after the catch, a failure waits about 4 seconds
                    // before the next attempt.
                    Thread.Sleep(2000);
                    ReadBad++;
                }

                Thread.Sleep(2000);
            }

            // Setting Cancel lets the worker's completion report the run as cancelled.
            if (bw.CancellationPending) e.Cancel = true;            
        }
        //--------------------------------------------------------------------------------------
        public StringBuilder GetDataFromLanTick(string IP, string USER, string PASS)
        {
            HttpWebRequest myHttpWebRequest;
            String host = "http://" + IP + "/stat.php";
            myHttpWebRequest = (HttpWebRequest)WebRequest.Create(host);            
            myHttpWebRequest.Credentials = new NetworkCredential(USER, PASS);            
            StringBuilder strB = new StringBuilder();
            byte[] buf = new byte[8192];            
            HttpWebResponse response = (HttpWebResponse)myHttpWebRequest.GetResponse();            
            Stream responseStream = response.GetResponseStream();            
            Thread.Sleep(200);            
            int count = 0;                       
            do
            {                
                // Read returns 0 at end of stream, which ends the loop; each chunk of up to 8192
                // bytes is decoded as ASCII.
                count = responseStream.Read(buf, 0, buf.Length);                
                if (count != 0)                
                {                    
                    strB.Append(Encoding.ASCII.GetString(buf, 0, count));                
                }                
                
                if (count <= 0)                   
                    break;                
            } 
            while (true);
            response.Close();
            
            return strB;
        }
    }
}
