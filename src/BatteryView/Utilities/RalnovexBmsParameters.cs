using BatteryView;
using BatteryView.Communication;
using Ralnovex.Battery;

namespace BatteryView.Utilities
{
    /// <summary>
    /// 传入存储数据类型
    /// </summary>
    public enum SysStatusType
    {
        /// <summary>
        /// Cell conditions take 0-8, module conditions 9-17 and system faults 18-27, each group in
        /// the same order: over, high, low, under, sleep, then temperatures.
        /// </summary>
        CellOV = 0,     //电芯过压
        CellHV = 1,         //电芯高压
        CellLV = 2,         //电芯低压
        CellUV = 3,         //电芯欠压
        CellSlp = 4,        //电芯休眠
        CellOT = 5,         //电芯过温
        CellHT = 6,       //电芯高温
        CellLT = 7,        //电芯低温
        CellUT = 8,         //电芯欠温

        ModuleOV = 9,      //模块过压
        ModuleHV = 10,      //模块高压
        ModuleLV = 11,     //模块低压
        ModuleUV = 12,        //模块欠压
        ModuleSlp = 13,     //模块休眠
        ModuleOT = 14,     //模块过温
        ModuleHT = 15,     //模块高温
        ModuleLT = 16,     //模块低温
        ModuleUT = 17,     //模块欠温

        /// <summary>
        /// From here on the values are system-level faults, not threshold states.
        /// </summary>
        SysDCOV = 18, //直流母线电压输出过高故障
        SysRV = 19,   //反接故障
        SysCMosFail = 20,   //充电Mos故障
        SysDMosFail = 21,   //放电Mos故障
        SysComm = 22,   //系统通讯故障
        SysAddr = 23,   //系统地址故障
        SysVoltSensor = 24, //系统电压传感器故障
        SysCurrSensor = 25, //系统电流传感器故障
        SysIIC = 26,        //系统IIC EEPRM通讯故障
        SysBmic = 27        //BMIC异常
    }
}

namespace Ralnovex.Battery
{
    /// <summary>
    /// 事件源类型
    /// </summary>
    public enum EventSource
    {
        /// <summary>
        /// Fault sources take 0-6; 7-11 are events that are not faults, and UnKnown = 12 is the
        /// fallback.
        /// </summary>
        ModuleBasic = 0,               //基本故障
        ModuleCurrent = 1,             //电流故障
        ModuleVoltage = 2,             //电压故障
        ModuleTemperature = 3,         //温度故障
        CellVoltage = 4,               //电芯电压故障
        CellTemperature = 5,           //电芯温度故障       
        Sensor = 6,                    //传感器故障
        CycleAdded = 7,                //循环加一
        OnLine = 8,                    //上线
        OffLine = 9,                   //下线
        ModuleSoc = 10,                //模块SOC
        CellSoh = 11,                  //电芯SOH    
        UnKnown = 12
      
    }

    public enum ConnectState
    {
        /// <summary>
        /// Explicit values, with both console and smart-end link states in one enum.
        /// </summary>
        LastUpdataError = 0,
        ConsoleConnecting = 1,
        ConsoleConnected = 2,
        ConsoleDisconnected = 3,
        SmartEndConnected = 4,
        SmartEndDisconnected = 5
    }
}
