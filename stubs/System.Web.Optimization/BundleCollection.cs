// 替身（stand-in）：Microsoft.AspNet.Web.Optimization 包在此无法获取，这里只提供 BundleConfig 与启动时用到的成员。
namespace System.Web.Optimization {
    public class BundleCollection {
    }

    public static class BundleTable {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }
}
