using HslCommunication.ModBus;
using System;
using System.Collections.Generic;

namespace Main
{
    public class Modbus
    {
        /// <summary>
        /// The host comes from the MODBUS_HOST setting, else 192.168.111.222; port and station are
        /// fixed here, and every method below shares this one connection.
        /// </summary>
        ModbusTcpNet modbus = new ModbusTcpNet(Environment.GetEnvironmentVariable("MODBUS_HOST") ?? "192.168.111.222", 502, 1);
        /// <summary>
        /// 打开
        /// </summary>
        /// <returns></returns>
        /// 
        public bool modbusOpen()
        {
            // Both timeouts are in milliseconds, so an unreachable device fails after about one
            // second.
            modbus.ConnectTimeOut = 1000;
            modbus.ReceiveTimeOut = 1000;
            // Connection exceptions become false, so callers only ever see true or false.
            try
            {
                HslCommunication.OperateResult operate = modbus.ConnectServer();
                if (operate.IsSuccess)
                {
                    return true;
                }
                else return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="location"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public ushort[] ReadData(String location, int length)
        {
            // length is the number of 16-bit registers to read. A failed read returns null, so
            // callers must check before indexing.
            HslCommunication.OperateResult<ushort[]> operate = modbus.ReadUInt16(location, (ushort)length);
            if (operate.IsSuccess)
            {
                return operate.Content;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="location"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool WriteData(string location, double value)
        {
            // The cast drops the fraction, so 12.7 is written as 12.
            HslCommunication.OperateResult operate = modbus.Write(location, (ushort)value);
            if (operate.IsSuccess)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 写入时间
        /// </summary>
        /// <param name="location"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool WriteTime(string location, double value)
        {
            // A uint spans two 16-bit registers, so this fills the given register and the one
            // after it.
            HslCommunication.OperateResult operate = modbus.Write(location, (uint)value);
            if (operate.IsSuccess)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 进入外控模式
        /// </summary>
        public bool WK_Initial()
        {
            //      0x017 功能开关     0x001-温度调节 
            //      0x111 功能开关     0x001-使用外控输出输出模拟量
            //      0x003 液晶设定值   0x000-液晶设定值
            if (WriteData("23", 1) & WriteData("273", 1) & WriteData("3", 0))
            {
                // Reached only if all three writes succeed. The single & still runs every write
                // even after one has failed.
                return true;
            }
            else return false;
        }
        /// <summary>
        /// 读取当前状态
        /// </summary>
        /// <param name="ZT"></param>
        public void Read_ZT(out double  ZT)
        {
            //     0x17    功能开关
            HslCommunication.OperateResult<UInt16> status = modbus.ReadUInt16("23");
            if (status.IsSuccess)
            { 
                // A failed read also yields 0, which looks the same as a real 0 in register 23.
                ZT = status.Content;   
            }
            else ZT = 0;
        }
        /// <summary>
        /// 读取测量值 PV
        /// </summary>
        /// <param name="PV"></param>
        public bool Read_PV(out double PV)
        {
            // The float occupies two registers starting at 32770. It is rounded to 3 decimals, and
            // a failed read gives 0 with false.
            HslCommunication.OperateResult<float> pv = modbus.ReadFloat("32770");
            if(pv.IsSuccess)
            {
                PV = Math.Round(pv.Content, 3);
                return true;
            }
            else 
            {
                PV = 0;
                return false;
            }
        }
        /// <summary>
        /// 读取内部温度
        /// </summary>
        /// <param name="Pv"></param>
        /// <returns></returns>
        public bool Read_SensorsPV(out double Pv)
        {
            HslCommunication.OperateResult<float> sensors = modbus.ReadFloat("1");
            if (sensors.IsSuccess)
            {
                // The internal temperature keeps only 1 decimal, unlike PV and SV.
                Pv = Math.Round(sensors.Content, 1);
                return true;
            }
            else
            {
                Pv = 0;
                return false;
            }
        }

        /// <summary>
        /// 读取 SV
        /// </summary>
        /// <param name="SV"></param>
        public bool Read_SV(out double SV)
        {
            HslCommunication.OperateResult<float> sv = modbus.ReadFloat("32772");
            if (sv.IsSuccess)
            {
                SV = Math.Round(sv.Content, 3);
                return true;
            }
            else
            {
                SV = 0;
                return false;
            }
        }
        /// <summary>
        /// 读取 OP
        /// </summary>
        /// <param name="OP"></param>
        /// <returns></returns>
        public bool Read_OP(out double OP)
        {
            HslCommunication.OperateResult<float> op = modbus.ReadFloat("32774");
            if (op.IsSuccess)
            {
                OP = Math.Round(op.Content, 2);
                return true;
            }
            else
            {
                OP = 0;
                return false;
            }
        }

        public void Write_OP(float OP)
        {
            modbus.Write("32774",OP);
        }
        /// <summary>
        /// 温度控制
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetPointControl(double value)
        {
            //写入设定值
            HslCommunication.OperateResult writeSV = modbus.Write("32772", (float)value);//32772
            // Register 273 is cleared only after the setpoint write succeeds, so a failed write
            // leaves the mode register untouched.
            if (writeSV.IsSuccess)
            {
                //外控模式输出温度  
                return WriteData("273", 0);
            } else return false;
        }
        /// <summary>
        /// 读取运行状态 1：  0：
        /// </summary>
        /// <returns></returns>
        public bool ReadStatus()
        {
            // True when register 273 holds 0, the value SetPointControl and Segment write to start
            // control.
            // A failed read gives false.
            ushort[] data = ReadData("273", 1);
            if (data != null && data[0] == 0)
            {
                return true;
            } else return false;
        }
        /// <summary>
        /// 单段测试
        /// </summary>
        /// <param name="set"></param>
        /// <param name="value"></param>
        /// <param name="parameter"></param>
        public bool Segment(double set,double value,double parameter)
        {
            // The mode code is set+1. So set 0 gives mode 1 with the parameter scaled by 10,
            // matching the Speed case in Formula_Control, and set 1 gives mode 2. The result of
            // this write is not checked.
            WriteData("8336", set+1);//模式
            HslCommunication.OperateResult writeSV = modbus.Write("49442", (float)value);//设定值
            if(writeSV.IsSuccess)
            {
                // Rate mode stores tenths: 2.5 becomes 25. Any further fraction is dropped by
                // WriteData.
                if (set == 0)
                {
                    WriteData("8338", parameter * 10);//参数
                }
                else
                {
                    WriteData("8338", parameter);//参数
                }
                //最后一段准备跳转
                //0x17    功能开关  xxxx_xx02  
                //0x111   功能开关  xxxx_0xxx   升温模式
                //0x003   外控测试
                return WriteData("8344", 0) & WriteData("23", 2) & WriteData("273", 0);
            }else return false;   
        }

        /// <summary>
        /// 自动模式
        /// </summary>
        /// <returns></returns>
        public void Stop()
        {
            // The function switch and register 273 are written first. The one-second pause, which
            // blocks the calling thread, comes before register 3 is reset.
            WriteData("23", 1);
            WriteData("273", 1);
            System.Threading.Thread.Sleep(1000);
            WriteData("3", 0);
        }
        /// <summary>
        /// 修改后的Formula_Control方法，實現半自動控溫控速升溫
        /// </summary>
        /// <param name="SV"></param>
        /// <param name="mode"></param>
        /// <param name="param"></param>
        public void Formula_Control(List<string> SV, List<string> mode, List<string> param)
        {
            // Register 23 stays at 1 while the segments are written and is set to 2 only at the
            // end, after every segment has been written.
            WriteData("23", 1);//系統關
            double timeAddress = 0;
            double modeAddress = 0;
            double svAddress = 0;
            double modeCode = 0;
            double paramValue = 0;
            // mode and param are indexed alongside SV, so they need at least SV.Count entries. An
            // unknown mode writes mode 0 and parameter 0.
            for (int i = 0; i <= SV.Count - 1; i++)
            {
                // Segment i uses mode at 8336+8i, setpoint float at 49442+16i and time at
                // 49444+16i. For i=2 that is 8352, 49474 and 49476.
                timeAddress = i * 16 + 49444;
                modeAddress = i * 8 + 8336;
                svAddress = i * 8 * 2 + 49442;
                modeCode = 0;
                paramValue = 0;
                switch (mode[i])
                {
                    case "Speed":
                        modeCode = 1;
                        // A rate is stored in tenths, so 1.5 becomes 15, written at mode address +
                        // 2.
                        paramValue = Convert.ToDouble(param[i]) * 10;
                        break;
                    case "Time":
                        modeCode = 2;
                        // Time is written as a 32-bit value at timeAddress, which is two registers
                        // past the setpoint.
                        paramValue = Convert.ToDouble(param[i]);
                        break;
                }
                // modeAddress <= 8456 holds for segments 0 to 15. From segment 16 on, the mode
                // moves by +1304 and the setpoint and time move by +2608. For i=16: mode 9768,
                // setpoint 52306, time 52308.
                if (modeAddress <= 8456)
                {
                    WriteData(modeAddress.ToString(), modeCode);//模式
                    modbus.Write(svAddress.ToString(), (float)Convert.ToDouble(SV[i]));//設定值
                }
                else
                {
                    WriteData((modeAddress + 1304).ToString(), modeCode);//模式
                    modbus.Write((svAddress + 2608).ToString(), (float)Convert.ToDouble(SV[i]));//設定值
                }
                if (modeAddress <= 8456)
                {
                    if (mode[i] == "Speed")
                    {
                        WriteData((modeAddress + 2).ToString(), (int)paramValue);//參數
                    }
                    else 
                    WriteTime(timeAddress.ToString(), paramValue);//參數
                }
                else
                {
                    if (mode[i] == "Speed")
                    {
                        WriteData((modeAddress + 1304 + 2).ToString(), (int)paramValue);//參數
                    }
                    else
                    {
                        if (timeAddress >= 49684)
                        {
                            WriteTime((timeAddress + 2640 - 32).ToString(), paramValue);
                        }
                    }
                }
            }
            // Writes mode 0 into the slot after the last segment, as Segment does with 8344 after
            // its single segment; from segment 16 on that slot moves by +1304 like the modes.
            if (modeAddress + 8 <= 8456)
            {
                WriteData((modeAddress + 8).ToString(), 0);
            }
            else if (modeAddress + 8 + 1304 < 9832)
            {
                WriteData((modeAddress + 8 + 1304).ToString(), 0);
            }
            WriteData("23", 2);//系統開
            WriteData("273", 0);//PID跳閘
        }

        /// <summary>
        /// 保持/继续
        /// </summary>
        /// <param name="hold"></param>
        /// <returns></returns>
        public void Hold(int hold)//1 0
        {
            // Writes the argument straight into register 23, the switch that Stop sets to 1 and a
            // program start sets to 2.
            WriteData("23", hold );
        }
    }
}
