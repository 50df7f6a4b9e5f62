// Stand-in for the HslCommunication library (not served by NuGet): a small Modbus TCP client
// with only the members that Main's Modbus.cs calls.
using System;
using System.IO;
using System.Net.Sockets;

namespace HslCommunication.ModBus
{
    /// <summary>
    /// One TCP connection to one station. Requests are serialised, so a reading thread and the
    /// UI thread can share it. The address is the register number as sent on the wire; 32-bit
    /// values go high word first. Failures come back as IsSuccess == false, never as exceptions.
    /// </summary>
    public class ModbusTcpNet
    {
        private readonly string ipAddress;
        private readonly int port;
        private readonly byte station;
        private readonly object sync = new object();
        private TcpClient client;
        private ushort transaction;

        public ModbusTcpNet(string ipAddress, int port, byte station)
        {
            this.ipAddress = ipAddress;
            this.port = port;
            this.station = station;
        }

        /// <summary>Milliseconds allowed to open the connection.</summary>
        public int ConnectTimeOut { get; set; } = 10000;
        /// <summary>Milliseconds allowed for each answer.</summary>
        public int ReceiveTimeOut { get; set; } = 5000;

        public OperateResult ConnectServer()
        {
            lock (sync)
            {
                try
                {
                    Open();
                    return new OperateResult { IsSuccess = true };
                }
                catch (Exception ex)
                {
                    return Fail<bool>(ex);
                }
            }
        }

        public OperateResult<ushort[]> ReadUInt16(string address, ushort length)
        {
            OperateResult<byte[]> read = Request(3, address, new[] { (byte)(length >> 8), (byte)length });
            if (!read.IsSuccess) return new OperateResult<ushort[]> { Message = read.Message };
            ushort[] values = new ushort[read.Content[0] / 2];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = (ushort)(read.Content[1 + 2 * i] << 8 | read.Content[2 + 2 * i]);
            }
            return new OperateResult<ushort[]> { IsSuccess = true, Content = values };
        }

        public OperateResult<ushort> ReadUInt16(string address)
        {
            OperateResult<ushort[]> read = ReadUInt16(address, 1);
            return new OperateResult<ushort> { IsSuccess = read.IsSuccess, Message = read.Message, Content = read.IsSuccess ? read.Content[0] : (ushort)0 };
        }

        public OperateResult<float> ReadFloat(string address)
        {
            OperateResult<ushort[]> read = ReadUInt16(address, 2);
            if (!read.IsSuccess) return new OperateResult<float> { Message = read.Message };
            byte[] bytes = BitConverter.GetBytes((uint)(read.Content[0] << 16 | read.Content[1]));
            return new OperateResult<float> { IsSuccess = true, Content = BitConverter.ToSingle(bytes, 0) };
        }

        public OperateResult Write(string address, ushort value)
        {
            return Request(6, address, new[] { (byte)(value >> 8), (byte)value });
        }

        public OperateResult Write(string address, uint value)
        {
            return Request(16, address, new byte[] { 0, 2, 4, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        public OperateResult Write(string address, float value)
        {
            return Write(address, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0));
        }

        private void Open()
        {
            client?.Close();
            client = new TcpClient();
            if (!client.ConnectAsync(ipAddress, port).Wait(ConnectTimeOut))
            {
                client.Close();
                throw new TimeoutException("Connection to " + ipAddress + ":" + port + " timed out");
            }
            client.ReceiveTimeout = ReceiveTimeOut;
            client.SendTimeout = ReceiveTimeOut;
        }

        /// <summary>
        /// Sends function, start register and data; answers the bytes after the function code.
        /// </summary>
        private OperateResult<byte[]> Request(byte function, string address, byte[] data)
        {
            lock (sync)
            {
                try
                {
                    // This stub accepts only a plain register number; anything else fails with
                    // IsSuccess false. The library also accepts prefixed addresses such as a
                    // station setting before the register.
                    ushort register = ushort.Parse(address);
                    if (client == null || !client.Connected) Open();
                    transaction++;
                    byte[] frame = new byte[10 + data.Length];
                    frame[0] = (byte)(transaction >> 8);
                    frame[1] = (byte)transaction;
                    frame[4] = (byte)((4 + data.Length) >> 8);
                    frame[5] = (byte)(4 + data.Length);
                    frame[6] = station;
                    frame[7] = function;
                    frame[8] = (byte)(register >> 8);
                    frame[9] = (byte)register;
                    data.CopyTo(frame, 10);
                    NetworkStream stream = client.GetStream();
                    stream.Write(frame, 0, frame.Length);

                    byte[] header = ReadExactly(stream, 8);
                    byte[] body = ReadExactly(stream, (header[4] << 8 | header[5]) - 2);
                    if ((header[7] & 0x80) != 0)
                    {
                        return new OperateResult<byte[]> { Message = "Modbus exception code " + body[0] };
                    }
                    return new OperateResult<byte[]> { IsSuccess = true, Content = body };
                }
                catch (Exception ex)
                {
                    // A late answer must not be taken for the next one, so the connection goes.
                    client?.Close();
                    client = null;
                    return Fail<byte[]>(ex);
                }
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, got; read < count; read += got)
            {
                got = stream.Read(buffer, read, count - read);
                if (got == 0) throw new IOException("Connection closed by the device");
            }
            return buffer;
        }

        private static OperateResult<T> Fail<T>(Exception ex)
        {
            return new OperateResult<T> { Message = ex.GetBaseException().Message };
        }
    }
}
