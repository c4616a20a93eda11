namespace GalviVio.entity
{
    public class ReplyType
    {
        /// <summary>
        /// 被动回复文本消息：{0} 接收方openid，{1} 公众号，{2} 创建时间，{3} 内容
        /// </summary>
        public const string Message_Text = @"<xml>
<ToUserName><![CDATA[{0}]]></ToUserName>
<FromUserName><![CDATA[{1}]]></FromUserName>
<CreateTime>{2}</CreateTime>
<MsgType><![CDATA[text]]></MsgType>
<Content><![CDATA[{3}]]></Content>
</xml>";
    }

    /// <summary>
    /// SimSimi 返回结果码
    /// </summary>
    public enum ResultType
    {
        success = 100
    }
}
