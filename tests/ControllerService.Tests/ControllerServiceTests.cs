/*
 * Checks the controller service in three ways. It runs a process and keeps its result per program
 * path. It rereads the cleanup time from the application config file. It reaches the Controller
 * over .NET Remoting from a second AppDomain. The remoting test configures the service in a new
 * domain through Serve, then asks for a proxy at a fixed TCP address on the local machine. That
 * TCP port has to be free. The processes run through /bin/sh, so the tests assume a Unix-like
 * host.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using Belronor.WiFiOwl.ControllerService;
using Controller;
using Xunit;

namespace ControllerService.Tests
{
    public class ControllerServiceTests
    {
        [Fact]
        public void ControllerRunsAProcessAndKeepsItsResult()
        {
            Controller.Controller controller = new Controller.Controller();
            // RunProcess returns the process's exit code. Results are kept per program path, so
            // "/bin/true", which never ran here, has none.
            Assert.Equal(3, controller.RunProcess("/bin/sh", "-c \"exit 3\""));
            Assert.True(controller.haveResult("/bin/sh"));
            ProcessResult result = controller.getResult("/bin/sh");
            Assert.Equal(3, result.exitCode);
            Assert.True(result.startTime <= result.finishTime);
            Assert.False(controller.haveResult("/bin/true"));
        }

        // The web application edits the file while the service runs; the watcher must see it.
        [Fact]
        public void CleanUpTimeIsReadAgainFromTheConfigFile()
        {
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string text = File.ReadAllText(file);
            // The config file starts out with 04:30. Only the time of day is compared, because
            // getCleanUpTime returns a full DateTime.
            Assert.Equal(new TimeSpan(4, 30, 0), new CleanUp().getCleanUpTime().TimeOfDay);
            try
            {
                File.WriteAllText(file, text.Replace("04:30", "05:15"));
                Assert.Equal(new TimeSpan(5, 15, 0), new CleanUp().getCleanUpTime().TimeOfDay);
            }
            finally
            {
                // Writes back the original text so later tests see 04:30 again.
                File.WriteAllText(file, text);
            }
        }

        // As OnStart does, in a domain of its own with the service's config.
        static void Serve()
        {
            // The false argument to Configure turns off ensureSecurity for the channels the file
            // sets up.
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
        }

        // Published by the service's own remoting section; Manager retries on the installer code 1618.
        [Fact]
        public void ControllerAnswersOverRemotingWithResultsAndInstallerCodes()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = Path.Combine(setup.ApplicationBase, "ControllerService.exe.config");
            // DoCallBack runs Serve inside the new domain, which reads
            // ControllerService.exe.config instead of the test's own config.
            AppDomain.CreateDomain("service", null, setup).DoCallBack(Serve);
            Controller.Controller proxy = (Controller.Controller)Activator.GetObject(typeof(Controller.Controller), "tcp://127.0.0.1:9100/Controller.rem");
            Assert.True(RemotingServices.IsTransparentProxy(proxy));
            proxy.RunProcess("/bin/sh", "-c \"exit 4\"");
            Assert.Equal(4, proxy.getResult("/bin/sh").exitCode);
            // The InstallationException thrown behind the proxy reaches the caller with its Code,
            // here 1601.
            Assert.Equal(1601, Assert.Throws<InstallationException>(() => proxy.InstallProduct("agent.msi", "")).Code);
        }
    }
}
