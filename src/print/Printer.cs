/*
 * Drives one network receipt printer over a raw TCP socket. Open connects asynchronously with a
 * timeout in seconds, and OnConnect records the outcome and releases the waiting caller. Write
 * either sends bytes at once or, between StartWrite and EndWrite, collects them in a memory buffer
 * that EndWrite sends in one go. SendBitmap, PrintSpaceLine, CutPaper and Sound build command
 * bytes and route them through Write. Open must succeed before any unbuffered Write, or
 * checkConnect throws.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Drawing;
using System.Threading;

using Front.utils;
using Front.utils.entity;

namespace Front.print
{
    public class Printer:System.ComponentModel.Component
    {
        private string printerIp = "127.0.0.1";
        private int printerPort = 9100;
        private int printerWidth = 80;
        /// <summary>
        /// Timeout in seconds; Open multiplies it by 1000 for WaitOne.
        /// </summary>
        private int connectTimeout = 3;
        private DateTime startConnect = DateTime.Now;
        private IPAddress printerAddress;
        private IPEndPoint ipEndpoint;
        private Socket printerSocket;
        /// <summary>
        /// Signalled by OnConnect whether the connect succeeded or failed, so Open stops waiting as
        /// soon as the attempt ends.
        /// </summary>
        private ManualResetEvent waitConnect;
        private bool printerConnected;

        /// <summary>
        /// When true, Write appends to writerMemoryStream instead of sending.
        /// </summary>
        private bool isStartWrite;
        private MemoryStream writerMemoryStream = new MemoryStream();
        /// <summary>
        /// IPAddress.Parse throws FormatException if ip is not a literal address, so a bad ip fails
        /// here rather than in Open.
        /// </summary>
        public Printer(String ip,int port,int width,int timeout)
        {
            printerIp = ip;
            printerPort = port;
            printerWidth = width;
            connectTimeout = timeout;
            
            this.waitConnect = new ManualResetEvent(false);
            this.printerAddress = IPAddress.Parse(printerIp);
            this.ipEndpoint = new IPEndPoint(this.printerAddress, this.printerPort);
        }


        /// <summary>
        /// Returns true at once if already connected; otherwise it creates a new socket each time
        /// and reports failure by returning false and logging, not by throwing.
        /// </summary>
        public bool Open()
        {
            if (printerConnected)
            {
                return true;
            }
            try
            {
                printerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                waitConnect.Reset();
                startConnect = DateTime.Now;
                printerSocket.BeginConnect(ipEndpoint, new AsyncCallback(OnConnect), printerSocket);
                // Blocks for at most connectTimeout seconds, for example 3 → 3000 ms; the result
                // is read from printerConnected, not from WaitOne's return value.
                waitConnect.WaitOne(connectTimeout*1000);
                if (this.printerConnected)
                {
                    TimeSpan ts = DateTime.Now - startConnect;
                    LogMsg lm = UserConfig.getBaseLogMsg();
                    lm.content = "连接打印机用时:" + ts.TotalSeconds.ToString() + "秒";
                    UserConfig.globalSqlite.addLog("printer", (int)LogType.ERROR, lm);
                    return true;
                }
                else
                {
                    // On timeout or failed connect the socket is shut down and closed, each step
                    // with its own catch so one failure does not skip the other.
                    try
                    {
                        printerSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    try
                    {
                        printerSocket.Close();
                    }
                    catch { }
                }
            }
            catch(Exception e)
            {
                LogMsg lm = UserConfig.getBaseLogMsg();
                lm.content = "打印机连接失败:" + printerIp + ":" + Convert.ToString(printerPort) + " ====>" + e.ToString();
                UserConfig.globalSqlite.addLog("printer", (int)LogType.ERROR, lm);
            }

            return false;
        }

        /// <summary>
        /// Runs on the callback thread started by BeginConnect; EndConnect throws if the connect
        /// failed, leaving printerConnected false, and finally always sets waitConnect.
        /// </summary>
        private void OnConnect(IAsyncResult ia)
        {
            printerConnected = false;
            try
            {
                Socket client = (Socket)ia.AsyncState;
                client.EndConnect(ia);
                printerConnected = true;
            }
            catch (Exception e)
            {
                LogMsg lm = UserConfig.getBaseLogMsg();
                lm.content = "连接打印机发生异常:" + e.ToString();
                UserConfig.globalSqlite.addLog("printer", (int)LogType.ERROR, lm);
            }
            finally
            {
                waitConnect.Set();
            }
        }

        /// <summary>
        /// Shutdown is attempted only on a connected socket; Close runs on any existing socket, and
        /// the flag is cleared either way.
        /// </summary>
        public void Close()
        {
            if (printerSocket != null && printerSocket.Connected)
            {
                printerSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
            }
            if (printerSocket != null)
            {
                printerSocket.Close();
            }
            printerConnected = false;
        }

        protected override void Dispose(bool disposing)
        {
            this.Close();
            base.Dispose(disposing);
        }

        private void checkConnect()
        {
            if (printerConnected == false)
            {
                throw (new Exception("打印机未连接"));

            }
        }

        /// <summary>
        /// Always returns true; send errors surface as exceptions from checkConnect or Socket.Send.
        /// </summary>
        public bool Write(byte[] bytes)
        {
            if (isStartWrite)
            {
                this.writerMemoryStream.Write(bytes, 0, bytes.Length);
            }
            else {
                checkConnect();
                int sendTotal = 0;
                while (sendTotal < bytes.Length) {
                    // Send may accept fewer bytes than offered, so the loop resends from the
                    // offset reached until every byte has gone.
                    sendTotal+=printerSocket.Send(bytes, sendTotal, bytes.Length-sendTotal, SocketFlags.None);
                }
            }
            return true;
        }

        /// <summary>
        /// Empties the buffer by rewinding and truncating, so any bytes buffered before are
        /// dropped.
        /// </summary>
        public void StartWrite()
        {
            isStartWrite = true;
            this.writerMemoryStream.Seek(0, SeekOrigin.Begin);
            this.writerMemoryStream.SetLength(0);
        }
        public void EndWrite()
        {
            // The flag is cleared before the nested Write so the buffer is sent over the socket
            // instead of being appended to itself.
            isStartWrite = false;
            this.writerMemoryStream.Seek(0, SeekOrigin.Begin);
            this.Write(writerMemoryStream.ToArray());
            LogMsg lm = UserConfig.getBaseLogMsg();
            lm.content = "发送数据长度:" + Convert.ToString(writerMemoryStream.Length);
            UserConfig.globalSqlite.addLog("printer", (int)LogType.ERROR, lm);
        }

        /// <summary>
        /// width and height are clamped to the bitmap; a height that ends up zero or negative sends
        /// nothing. The whole image is buffered and sent by the final EndWrite.
        /// </summary>
        public void SendBitmap(Bitmap bitmap, int StartY, int width, int height)
        {
            if (width > bitmap.Width)
            {
                width = bitmap.Width;
            }

            if (StartY + height > bitmap.Height)
            {
                height = bitmap.Height - StartY;
            }

            if (height <= 0)
            {
                return;
            }

            StartWrite();

            byte[] cmdIntroduceRasterBits = new byte[8] { 0x1d, 0x76, 0x30, 0, 0, 0, 0, 0 };

            // Bytes per row, rounded up: width 100 → 100 / 8 = 12, and 12 * 8 < 100 so 13.
            int maxWidthSize = width / 8;
            if (maxWidthSize * 8 < width)
            {
                maxWidthSize++;
            }


            // Header bytes 4–5 carry the bytes per row and 6–7 the row count, each as low byte
            // then high byte; height 300 gives 44 and 1.
            cmdIntroduceRasterBits[4] = (byte)(maxWidthSize % 256);
            cmdIntroduceRasterBits[5] = (byte)(maxWidthSize / 256);
            cmdIntroduceRasterBits[6] = (byte)(height % 256);
            cmdIntroduceRasterBits[7] = (byte)(height / 256);
            this.Write(cmdIntroduceRasterBits);

            for (int y = StartY; y < StartY + height; y++)
            {
                for (int wi = 0; wi < maxWidthSize; wi++)
                {
                    byte bitstr = 0;
                    for (int w = 0; w < 8; w++)
                    {
                        if ((wi * 8 + w) < width)
                        {
                            Color c = bitmap.GetPixel(wi * 8 + w, y);
                            // A pixel is treated as dark, and printed, when any one channel is 150
                            // or lower.
                            if (c.R <= 150 || c.G <= 150 || c.B <= 150)
                            {
                                // Bits are packed leftmost pixel first: w = 0 sets 0x80, w = 7
                                // sets 0x01; bits past width stay 0 as padding.
                                bitstr = (byte)(bitstr + (0x80 >> w));
                            }
                        }
                    }
                    this.Write(new byte[] { bitstr });
                }
            }

            this.EndWrite();
        }
        /// <summary>
        /// Writes one 0x0A byte per line; zero or a negative count writes nothing.
        /// </summary>
        public void PrintSpaceLine(int line)
        {
            for (int i = 0; i < line; i++)
            {
                this.Write(new byte[] { 0x0A });
            }
        }

        /// <summary>
        /// Goes through Write, so inside StartWrite/EndWrite the command is buffered with the rest.
        /// </summary>
        public void CutPaper()
        {
            this.Write(PrinterCommand.GetPaperCuttingCmd());
        }
        public void Sound()
        {
            this.Write(PrinterCommand.GetSoundCmd());
        }
    }
}
