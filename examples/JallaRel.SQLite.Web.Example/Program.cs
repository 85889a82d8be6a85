using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace JallaRel.SQLite.Web.Example
{
    /// <summary>
    /// Serves the site's pages without a web server: hosts this folder in ASP.NET (Mono's
    /// System.Web) and prints each page that is named on the command line, or both pages. Debian's
    /// xsp4 4.2 does not start on Mono 6.8 (its Mono.Security has no Mono.Security.Protocol.Tls),
    /// so this program does the server's part.
    /// </summary>
    public class Program : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
            foreach (string page in args.Length > 0 ? args : new[] { "Default.aspx", "Roles.aspx" })
            {
                Console.WriteLine(host.Render(page));
            }
        }

        public string Render(string page)
        {
            var writer = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", writer));
            writer.Flush();
            return writer.ToString();
        }
    }
}
