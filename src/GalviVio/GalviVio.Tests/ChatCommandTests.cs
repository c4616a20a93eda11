using Xunit;
using static GalviVio.Tests.ProgramFixture;

namespace GalviVio.Tests
{
    [Collection("program")]
    public class ChatCommandTests
    {
        static void Bind(string openid)
        {
            Sql("insert into student(id) values('" + openid + "'); insert into BindUser(wid,uid) values('" + openid + "','" + openid + "');");
        }

        [Fact]
        public void UnboundUserGetsTheBindLink()
        {
            string reply = Text("oUnbound", "查询");
            Assert.Contains("您似乎还没有绑定用户哦", reply);
            Assert.Contains("/home/index?fid=oUnbound\"", reply);
        }

        [Fact]
        public void QueryListsOnlyFreeLabs()
        {
            Bind("oQuery");
            Sql("insert into hdulab(id,name,[status]) values('q1','光学实验室','0'),('q2','力学实验室','1');");
            string reply = Text("oQuery", "查询");
            Assert.Contains("ID\t名称", reply);
            Assert.Contains("q1\t光学实验室", reply);
            Assert.DoesNotContain("q2", reply);
        }

        [Fact]
        public void BookedLabsAreListedOrNoneIsSaid()
        {
            Bind("oBooked");
            Sql("update hdulab set [status]='0';");
            Assert.Contains("没有被预约的实验室", Text("oBooked", "已预约"));
            Sql("insert into hdulab(id,name,[status],cname,num,ownerid) values('k1','电子实验室','1','电路','25','oOther');");
            Assert.Contains("k1\t电子实验室\t电路\t25", Text("oBooked", "已预约"));
        }

        [Fact]
        public void BookingTakesAFreeLabOnce()
        {
            Bind("oBook");
            Sql("insert into hdulab(id,name) values('b1','计算机实验室');");
            Assert.Contains("您输入的格式不正确", Text("oBook", "预约+b1+数学"));
            Assert.Contains("id不存在，预约失败", Text("oBook", "预约+b9+数学+30"));
            Assert.Contains("预约成功", Text("oBook", "预约+b1+数学+30"));
            Assert.Equal("1|数学|30|oBook", Sql("select [status],cname,num,ownerid from hdulab where id='b1'"));
            Assert.Contains("预约失败，该实验室已经被预约", Text("oBook", "预约+b1+语文+20"));
        }

        [Fact]
        public void CancelFreesOneLabOrAllOfTheSendersOwn()
        {
            Bind("oCancel");
            Sql("insert into hdulab(id,name,[status],ownerid) values('c1','生物实验室','1','oCancel'),('c2','化学实验室','1','oCancel'),('c3','物理实验室','1','oSomeone');");
            Assert.Contains("id不存在，取消失败", Text("oCancel", "取消+c9"));
            Assert.Contains("id不存在，取消失败", Text("oCancel", "取消+c3"));
            Assert.Contains("取消预约成功", Text("oCancel", "取消+c1"));
            Assert.Equal("0", Sql("select [status] from hdulab where id='c1'"));
            Assert.Contains("取消预约成功", Text("oCancel", "取消"));
            Assert.Equal("c1|0\nc2|0\nc3|1", Sql("select id,[status] from hdulab where id like 'c%' order by id"));
        }

        [Fact]
        public void OtherTextGetsSimSimisAnswer()
        {
            Bind("oChat");
            Assert.Contains("<Content><![CDATA[你说的是：今天有空吗]]></Content>", Text("oChat", "今天有空吗"));
        }

        [Fact]
        public void UnsubscribeDeletesTheBinding()
        {
            Bind("oLeaving");
            Assert.Equal("", Post("oLeaving", "event", "<Event><![CDATA[unsubscribe]]></Event>"));
            Assert.Equal("0", Sql("select count(*) from BindUser where wid='oLeaving'"));
        }
    }
}
