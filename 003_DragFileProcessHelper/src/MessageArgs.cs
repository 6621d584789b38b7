/*
 * Holds one command deserialized from the XML in a WM_COPYDATA message: arg1 is the command code,
 * while arg2 and arg3 carry its values, such as an encoded path and a size.
 */
using System;

namespace DragFileProcessHelper
{
    [Serializable]
    public class MessageArgs
    {
        /// <summary>
        /// 参数1
        /// </summary>
        public string arg1 { get; set; }
        /// <summary>
        /// 参数2
        /// </summary>
        public string arg2 { get; set; }

        /// <summary>
        /// 0是下载到手机，1是到电脑
        /// </summary>
        public int type { get; set; }//0是下载到手机，1是到电脑
        public string arg3 { get; set; }
        public string fN { get; set; }
        public int nu { get; set; }
    }
}
