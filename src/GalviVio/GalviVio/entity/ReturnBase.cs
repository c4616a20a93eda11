namespace GalviVio.entity
{
    /// <summary>
    /// JSON shape sent to the bind page: a success flag plus a user-facing message.
    /// </summary>
    public class ReturnBase
    {
        /// <summary>
        /// 成功与否
        /// </summary>
        public virtual bool success { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public virtual string msg { get; set; }
    }
}
