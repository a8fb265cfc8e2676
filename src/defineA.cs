/*
 * Declares the shared enumerations and plain data structs of the SolneZo namespace; it holds no
 * methods, only named constants and field containers that other code fills and reads. Most enums
 * rely on implicit numbering from zero, so their order fixes their numeric values, while a few pin
 * values explicitly. The structs pair a string form of a register or OBIS code with its byte form,
 * and several have identical field layouts.
 */
namespace SolneZo
{
    //操作类型
    public enum _dataType
    {
        /// <summary>
        /// HEX is 0 and ASCII is 1, so an unset _dataType field holds HEX.
        /// </summary>
        HEX,
        ASCII
    };
    //数据长度类型
    public enum _dataLen
    {
        /// <summary>
        /// NULL is 0 and is the value of an unset _dataLen field; def ends up as 7.
        /// </summary>
        NULL,
        bit8,       //8bit
        bit16,      //16bit
        bit24,      //24bit
        bit32,      //32bit
        bit48,      //48bit
        bit64,      //64bit
        def         //装置定义
    };

    /// <summary>
    /// unsign is 0 and sign is 1, so the default is unsigned.
    /// </summary>
    public enum _dataSigned
    {
        unsign,
        sign
    };
    //命令类型
    public enum _cmdType
    {
        /// <summary>
        /// No member is 0, so default(_cmdType) matches no named value.
        /// </summary>
        _readOnly = 1,
        _readOnlyBlock = 2,
        _nextRead = 3,
        _reRead = 4,

        _readWrite = 5,
        _readWriteBlock = 6,

        /// <summary>
        /// _writeRead shares the value 2 with _readOnlyBlock, so the two compare equal and cannot
        /// be told apart at runtime.
        /// </summary>
        _writeRead = 2,
        /// <summary>
        /// _writeSpecial and _readSpecial are both 14 and are likewise indistinguishable once
        /// stored.
        /// </summary>
        _writeSpecial = 14,
        _readSpecial = 14,

        _readSpecialBlock = 15
    };
    //设备类型
    public enum _sDevice
    {
        _switchDevice,
        _tDevice,
        _conBDevice,
        _colDevice,
        _conADevice,
        _focDecice,
        _pcDevice,
        _serDevice
    };
    /// <summary>
    /// Has the same members in the same order as _sDevice, so an integer cast between the two enums
    /// maps each name to its namesake.
    /// </summary>
    public enum _rDevice
    {
        _switchDevice,
        _tDevice,
        _conBDevice,
        _colDevice,
        _conADevice,
        _focDecice,
        _pcDevice,
        _serDevice
    };
    //命令类型
    public enum _Com_Type
    {
        _unknow,
        _Rs485,
        _WlanOne,
        _WlanTwo,
        _IR

    };
    //命令执行步骤
    public enum _Cmd_Step
    {
        _exc_step_ready,
        _Step_Chain_InitConnect,
        _Step_Chain_RequestCon,
        _exc_step_ask,
        _exc_step_baud,
        _exc_step_pass,
        _exc_step_exc,
        _exc_step_finish,
        _exc_step_disc,
        _exc_step_wait_confirm
    }
    //命令执行状态
    public enum _Cmd_Status
    {
        _status_ready,
        _status_excute,
        _status_finish
    };
    //命令执行结果
    public enum _Cmd_Result
    {
        _result_unkown,
        _result_success,
        _result_fail
    };

    /// <summary>
    /// The members run from 0 to 5 with _Lanuage_Unknown last, so an unset field holds
    /// _Lanuage_Chinese, not _Lanuage_Unknown.
    /// </summary>
    public enum LANUAGESUPPORT
    {
        _Lanuage_Chinese,
        _Lanuage_English,
        _Lanuage_Persian,
        _Lanuage_German,
        _Lanuage_Russian,
        _Lanuage_Unknown
    };
    /// <summary>
    /// Backed by byte, with values 0 to 4 in order from A to E.
    /// </summary>
    public enum IPType : byte
    {
        A = 0,  // 0-127.0.0.0
        B,      // 128-191.0.0.0
        C,      // 192-223.0.0.0
        D,      // 224-239.0.0.0
        E,      // 240-255.0.0.0
    };

    //类型
    public enum _deviceLen
    {
        /// <summary>
        /// The values are 0 to 3 by position, not the byte counts in the names; _byte6 is 3.
        /// </summary>
        _byte1,
        _byte2,
        _byte4,
        _byte6,
    }
    //终端定义
    public enum _terminalType
    {
        /// <summary>
        /// Utility meters take 0x1 to 0x3 and environmental sensors 0x10 to 0x12, and no member is
        /// 0.
        /// </summary>
        _eleMeter = 0x1,
        _waterMeter = 0x2,
        _gasMeter = 0x3,

        _temMeter = 0x10,       //temperature
        _humMeter = 0x11,       //humidity
        _preMeter = 0x12,       //pressure
    }
    //数据字节长度
    public enum _dataByteLen
    {
        _byte1,
        _byte2
    }
    public enum TypeNum
    {
        /// <summary>
        /// Each value equals its position, from 0 up to typeSix at 6.
        /// </summary>
        typeZero = 0,
        typeOne,
        typeTwo,
        typeThree,
        typeFour,
        typeFive,
        typeSix
    }
    //判断字节位置
    public enum _dataBlock
    {
        Block1,
        Block2,
        Block3,
        Block4
    };
    //modbus命令类型
    public enum ModbusCmdType
    {
        /// <summary>
        /// The values are the Modbus function codes for reading holding registers, writing a single
        /// register and writing multiple registers.
        /// </summary>
        _read = 0x03,
        _write = 0x06,
        _writeBlock = 0x10
    }
    //单条报文
    public struct ReadReg
    {
        /// <summary>
        /// An unset struct leaves both fields null, so the string and byte forms must be filled
        /// separately.
        /// </summary>
        public string strReg;
        public byte[] byteReg;
    }
    /// <summary>
    /// Has the same fields as WriteReg, and ReadReg has the same fields as WriteValue.
    /// </summary>
    public struct ReadValue
    {
        public string strReg;
        public byte[] byteReg;
        public string strValue;
        public byte[] byteValue;
    }
    public struct WriteReg
    {
        public string strReg;
        public byte[] byteReg;
        public string strValue;
        public byte[] byteValue;
    }
    public struct WriteValue
    {
        public string strReg;
        public byte[] byteReg;
    }

    //数据项集合
    public struct DataItem
    {
        public byte[] Data;
        public int nDataLen;
        public byte[] OBIS;
        public string strOBIS;
        public byte DataLen;
    }
    /// <summary>
    /// Holds one OBIS code in byte and string form, together with its description, length, scale,
    /// unit and sort order.
    /// </summary>
    public struct OBISItem
    {
        public byte[] szOBIS;
        public string strOBIS;
        public string OptType;
        public string strExplain;
        public byte DataLen;//接data2
        public byte ScaleNum;//data3
        public string UnitName;//data4
        public ushort OrderIndex;//data5
        public string Cmd;
    }
    public enum WaitTime
    {
        /// <summary>
        /// Each value is the number of seconds in its name, so a cast to int gives the wait length.
        /// </summary>
        type3s = 3,
        type5s = 5,
        type10s = 10,
        type50s = 50,
        type100s = 100
    }

    public struct cmdBuild
    {
        public string reg;
        /// <summary>
        /// Declared as object, so a value-type option is boxed and must be cast back when it is
        /// read.
        /// </summary>
        public object strOpt;
        public byte[] cmdByte;
    }

    public struct ObisList
    {
        public byte[] OBIS;
        public string strOBIS;
        public byte[] byteOpt;
        public string strOpt;
        public byte[] byteData;
        public string strData;
    }

    /// <summary>
    /// Matches OBISItem from OptType to OrderIndex, but keys by register instead of OBIS and
    /// carries byteValue in place of Cmd.
    /// </summary>
    public struct RegItem
    {
        public string strReg;
        public byte[] byteReg;
        public string OptType;
        public string strExplain;
        public byte DataLen;//接data2
        public byte ScaleNum;//data3
        public string UnitName;//data4
        public ushort OrderIndex;//data5
        public byte[] byteValue;
    }
}
