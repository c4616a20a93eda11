/*
 * Registration hook for script and style bundles; it registers no bundles.
 */
using System.Web;
using System.Web.Optimization;

namespace GalviVio {
    public class BundleConfig {
        // 有关绑定的详细信息，请访问 http://go.microsoft.com/fwlink/?LinkId=254725
        public static void RegisterBundles(BundleCollection bundles) {

        }
    }
}
