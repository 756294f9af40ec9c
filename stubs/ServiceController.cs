// Stand-in for the Windows service manager's System.ServiceProcess.ServiceController, compiled
// into the program only off Windows (Mono's own throws when ServiceName is set). It knows one
// service, ScardSvr, the Smart Card service, which here is Debian's pcscd: Running while the
// process named in pcscd's pid file lives, Stopped otherwise.
namespace System.ServiceProcess
{
    using System.IO;

    public class ServiceController
    {
        public string MachineName { get; set; }

        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!string.Equals(this.ServiceName, "ScardSvr", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Service " + this.ServiceName + " was not found on computer '" + this.MachineName + "'.");
                }
                string pidFile = "/run/pcscd/pcscd.pid";
                if (File.Exists(pidFile) && Directory.Exists("/proc/" + File.ReadAllText(pidFile).Trim('\0', '\n')))
                {
                    return ServiceControllerStatus.Running;
                }
                return ServiceControllerStatus.Stopped;
            }
        }
    }
}
