/*
 * Checks whether an event has handlers before it is raised.
 */
using System;

namespace AlviRo.Components
{
    public class EventHelper
    {

        /// <summary>
        /// 判断事件是否挂接代理方法
        /// </summary>
        public static bool EventExist(EventHandler handler)
        {
            return (handler != null && handler.GetInvocationList().Length > 0);
        }
    }
}
