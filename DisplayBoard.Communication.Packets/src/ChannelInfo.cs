using System;

namespace DisplayBoard.Communication.Packets
{
    /// <summary>
    /// 频道信息
    /// </summary>
    [Serializable]
    public class ChannelInfo
    {
        /// <summary>
        /// 频道ID
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// 频道名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 布局来源模式
        /// </summary>
        public int LayoutSourceMode { get; set; }

        /// <summary>
        /// 布局来源模式名称
        /// </summary>
        public string LayoutSourceModeName { get; set; }

        /// <summary>
        /// 是否为打包模式
        /// </summary>
        public bool IsLayoutPackage { get; set; }
    }

    /// <summary>
    /// 频道状态
    /// </summary>
    [Serializable]
    public class ChannelStatus
    {
        /// <summary>
        /// 频道ID
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// 频道名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 布局来源模式
        /// </summary>
        public int LayoutSourceMode { get; set; }

        /// <summary>
        /// 布局来源模式名称
        /// </summary>
        public string LayoutSourceModeName { get; set; }

        /// <summary>
        /// 是否为打包模式
        /// </summary>
        public bool IsLayoutPackage { get; set; }

        /// <summary>
        /// 当前布局名称
        /// </summary>
        public string CurrentLayoutName { get; set; }

        /// <summary>
        /// 是否已加载布局
        /// </summary>
        public bool IsLayoutLoaded { get; set; }

        /// <summary>
        /// 是否已显示布局
        /// </summary>
        public bool IsLayoutShown { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
