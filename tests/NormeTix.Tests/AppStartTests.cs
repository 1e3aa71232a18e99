using System.IO;
using Xunit;

namespace NormeTix.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void TheLauncherOpensTheLoginScreenOnAFreshDataFolder()
        {
            var output = new StringWriter();
            DeviceHost.Program.Options(new[] { "--data", Directory.CreateTempSubdirectory().FullName });

            new DeviceHost.Device(new StringReader("quit"), output, true).Run();

            Assert.Contains("== LoginView (LoginViewModel)", output.ToString());
        }
    }
}
