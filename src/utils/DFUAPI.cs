namespace EvreLor.utils
{
    /// <summary>
    /// DfuSe SDK 的操作码（DFUThreadContext.Operation）
    /// </summary>
    public static class DFUAPI
    {
        public enum STATUS
        {
            /// <summary>读取 .dfu 文件：不是 SDK 的操作，由 LaunchUpgrate 在任何操作之前完成</summary>
            OPERATION_LOAD_FILE = 0,
            /// <summary>SDK 的 OPERATION_UPLOAD：读出设备内容</summary>
            OPERATION_UPLOAD = 2,
            /// <summary>SDK 的 OPERATION_ERASE：升级前的擦除</summary>
            OPERATION_LOAD_DEVICE = 3,
            /// <summary>SDK 的 OPERATION_UPGRADE：写入固件</summary>
            OPERATION_DOWNLOAD = 4,
        }
    }
}
