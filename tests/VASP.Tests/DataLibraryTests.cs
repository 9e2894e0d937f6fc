/*
 * Checks that remembered log-in data is stored and read back. Storage is pointed at a new
 * temporary directory through VASP_STORAGE, so nothing is found before
 * PCLStorageData.SaveLoginSettings, and Available and FromStorage see the saved values after it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DataLibrary.Common;
using DataLibrary.Security;
using Xunit;

namespace VASP.Tests
{
    [Collection("App")]
    public class DataLibraryTests
    {
        [Fact]
        public async Task RememberedCredentialsComeBackAndNoneBeforeASave()
        {
            // A new Guid directory per run keeps saves from other runs out of the test.
            Environment.SetEnvironmentVariable("VASP_STORAGE", Path.Combine(Path.GetTempPath(), "vasp-" + Guid.NewGuid()));
            Assert.False(await LoginCredentials.Available());
            Assert.False(await LoginCredentialsStorage.Current.LoadCredentials());

            var saved = new LoginCredentials { Server = "127.0.0.1:5080", User = "operator", Password = "vasp", SavePassword = true, AutoLogin = true };
            await PCLStorageData.SaveLoginSettings(saved);

            Assert.True(await LoginCredentials.Available());
            Assert.Equal(saved, await LoginCredentials.FromStorage());
        }
    }
}
