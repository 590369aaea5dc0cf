namespace PriviNix.RadarUpdateTools.Protocols
{
    public enum CanBasicID : uint
    {
        E_RadarConfiguration = 0x00000200,      // 雷达设备配置请求消息
        E_RadarConfigurationOne = 0x00000210,      // 雷达设备配置请求消息
        /// <summary>
        /// E_RadarVersion and E_Resposed share 0x400. A switch can list only one of them, and
        /// ToString may print either name.
        /// </summary>
        E_RadarVersion = 0x00000400,            // 雷达版本
        E_RadarVersionOne = 0x00000410,            // 雷达版本
        E_RadarStatus = 0x0000060A,             // 雷达状态
        E_CAN1_Cluster_Status = 0x0000070B,     // CAN1 集群状态
        E_CAN1_Cluster_1 = 0x0000070C,          // CAN1集群1
        E_SpeedInformation = 0x00000300,        // 速度信息
        E_YawRateInformation = 0x00000301,      // 偏航速率信息
        E_Resposed = 0X00000400,                // 响应
        E_other = 0xFFFF,                       // 其他ID
    }

    public enum CanUpdateID : uint
    {
        E_GetDevieID = 0x000006E0, // 获取设备ID
        /// <summary>
        /// Stop, restore and enter-update all use 0x200, so the ID alone cannot tell these three
        /// requests apart.
        /// </summary>
        E_StopSample = 0x00000200, // 停止采样
        E_RestoreSample = 0x00000200, // 恢复采样
        E_EnterUpdate = 0x00000200, // 进入升级
        E_SendCSM = 0x00000101, // 发送校验和
        E_EraseFlash = 0x00000102, // 擦除FLASH
        E_SetAddress = 0x00000103, // 设置地址
        E_WriteData = 0x00000104, // 写入数据
        E_StartUpdate = 0x00000109, // 开始升级
        E_OverUPdate = 0x0000010A, // 升级完成
        E_Can150EnterUpdate = 0x00000001, // CAN150 进入升级
        E_Can150SendData = 0x00000002, // CAN150 Bootload 数据
    }
}
