using System;

namespace BatteryView.Utilities
{
    //语言
    public enum Language
    {
        EN,
        CHS
    }

    //传入存储数据类型
    public enum DataType
    {
        /// <summary>
        /// Members are numbered explicitly, so these values can be stored or used as indexes.
        /// </summary>
        TOLCOUNT = 0,       //总计数量
        NONE = 1,
        INDEX = 2,          //index
        SCANINDEX = 3,      //扫描index
        SCANTIME = 4,       //扫描时间
        ADDRINDEX = 5,      //addr
        DATETIME = 6,       //时间
        VOLT = 7,           //电压
        CURR = 8,           //电流
        TEMPR = 9,          //温度
        CELLDATA = 10,        //cell data
        LOWTEMPR = 11,      //最低温度
        HIGHTEMPR = 12,     //最高温度
        LOWVOLT = 13,       //最低电压
        HIGHVOLT = 14,      //最高电压
        LOWVOLTINDEX = 15,  //最低电压序号
        HIGHVOLTINDEX = 16, //最高电压序号
        BASICSTATE = 17,    //基本状态
        VOLTSTATE = 18,     //电压状态
        CURRSTATE = 19,     //电流状态
        TEMPRSTATE = 20,    //温度状态
        CAPA = 21,          //容量
        BVSTATE = 22,       //平衡状态
        BTSTATE = 23,       //平衡温度状态
        COULSTATE = 24,     //计电量状态
        PWREVENT = 25,      //电源事件
        BATEVENT = 26,      //电池事件
        SYSFAULT = 27,      //系统故障
        EVENT = 28,         //事件
        ERRORCODE = 29,     //状态码
        CYCLE = 30,         //循环次数
        ADVCHGCURR = 31,    //充电限流电流
        ADVDISCHGCURR = 32, //放电前激活电流
        BAL = 33            //平衡
    }

    public enum DevieInfoDataType
    {
        /// <summary>
        /// Valid addresses are 1 to 254.
        /// </summary>
        ADDR = 0,        //地址 范围1~254
       
        //专有硬件信息 硬件信息 只读取一次
        MANUFACTURER = 1,       //厂商信息        （硬件）
        NAME = 2,               //产品名称        （硬件）
        BOARDVER = 3,           //PCB版本信息      (硬件）
        
        MAINSOFTVER = 4,        //主软件版本信息    （软件）
        SOFTVER = 5,            //软件版本          (软件）

        BOOTVER = 6,            //BOOT版本          (软件）
        COMMVER = 7,            //通讯协议版本       (软件）

        RLSDATE = 8,            //发布时间    只读取一次
        BARCODE = 9,            //条码信息    只读取一次
        SPEC = 10,              //规格信息    只读取一次
        CELLNUM = 11,           //电芯数量    只读取一次

        MAXCHG = 12,            //充电电预期流
        MAXDISCHG = 13,         //放电电流预期

        /// <summary>
        /// Valid rates run from 2400 to 115200 baud.
        /// </summary>
        EPONRATE = 14,           //EPON波特率 range:2400-115200
        CONSOLERATE = 15,        //CONSOLE波特率 range:2400-115200

    }

    

    //电池状态常定义   StatID
    public enum StatusID
    {
        /// <summary>
        /// Only the first member is fixed at 0; the rest count up in declaration order, so each
        /// group sits in a fixed range: basic 0-7, current 8-15, voltage 16-22, temperature 23-28,
        /// cell voltage 29-35, cell temperature 36-41. Inserting a member shifts every later value.
        /// </summary>
        Basic_Idle = 0x0000,          //基本状态：静置
        Basic_Charge,                 //基本状态：充电
        Basic_Discharge,              //基本状态：放电
        Basic_Syserror,               //基本状态：系统故障
        Basic_Poweroff,               //基本状态：掉电           
        Basic_Sleep,                  //基本状态：休眠
        Basic_Unknown,                //基本状态：未知 
        Basic_Permanentprot,          //基本状态：永久保护

        Curr_Normal,                  //电流状态：正常 
        Curr_COCAlm,                  //电流状态：充电过电流 Active、
        Curr_COC,                     //电流状态：充电过电流 High 、
        Curr_COC2,                    //电流状态：充电过电流 Refuse、
        Curr_DOCAlm,                  //电流状态：放电过电流 Active、
        Curr_DOC,                     //电流状态：放电过电流 High、   
        Curr_DOC2,                    //电流状态：放电过电流 Refuse
        Curr_SC,                      //电流状态：短路   

        Volt_Normal,                  //电压状态：正常
        Volt_OV,                      //电压状态：过压
        Volt_High,                    //电压状态：高压
        Volt_Low,                     //电压状态：低压
        Volt_UV,                      //电压状态：欠压
        Volt_Sleep,                   //电压状态：休眠
        Volt_Unknown,                 //电压状态：未知

        Tempr_Normal,                 //温度状态：正常
        Tempr_OT,                     //温度状态：过温
        Tempr_High,                   //温度状态：高温
        Tempr_Low,                    //温度状态：低温
        Tempr_UT,                     //温度状态：欠温
        Tempr_Unknown,                //温度状态：未知

        CellVolt_Normal,              //电芯电压状态：正常
        CellVolt_OV,                  //电芯电压状态：过压
        CellVolt_High,                //电芯电压状态：高压
        CellVolt_Low,                 //电芯电压状态：低压
        CellVolt_UV,                  //电芯电压状态：欠压
        CellVolt_Sleep,               //电芯电压状态：休眠
        CellVolt_Unknown,             //电芯电压状态：未知     

        CellTempr_Normal,             //电芯温度状态：正常            
        CellTempr_OT,                 //电芯温度状态：过温
        CellTempr_High,               //电芯温度状态：高温
        CellTempr_Low,                //电芯温度状态：低温
        CellTempr_UT,                 //电芯温度状态：欠温
        CellTempr_Unknown             //电芯温度状态：未知

    }

    /// <summary>
    /// SubItemFinished = 3 marks the end of one sub-item, unlike Finish = 2 for the whole run.
    /// </summary>
    public enum Progress
    {
        Start = 0,
        Pause = 1,
        Finish = 2,
        SubItemFinished = 3
    }

    //历史数据类型
    public enum HistoryDataType
    {
        Event = 0,      //事件
        History = 1,    //历史数据
        Misc = 2,       //杂项数据
    }

    //历史数据类型
    public enum HistoryDataFieldType
    {
        Index = 0,            //序号
        DateTime = 1,         //事件日期
        Voltage = 2,          //电压
        Current = 3,          //电流
        Temperature = 4,      //温度
        LowTempr = 5,         //最低温度
        HighTempr = 6,        //最高温度
        LowVolt = 7,          //电芯最低电压
        HighVolt = 8,         //电芯最高电压        
        BasicStat = 9,        //基本状态
        VoltStat = 10,        //电压状态
        CurrStat = 11,        //电流状态
        TemprStat = 12,       //温度状态
        Percent = 13,         //百分比
        Event = 14            //历史事件
    }



    public enum StatusType
    {
        Baisc,
        Current,
        Voltage,
        Temprature
    }
}
