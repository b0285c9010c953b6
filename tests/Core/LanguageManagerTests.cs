using System.Drawing;
using etray_core;
using Xunit;

namespace etray.tests.Core
{
    [Collection(CoreSettings.Name)]
    public class LanguageManagerTests
    {
        /// <summary>
        /// The language screen's list: the shipped language with its native name and its flag.
        /// </summary>
        [Fact]
        public void ListsTheShippedLanguageWithItsFlag()
        {
            CoreSettings.Fresh();
            LanguageManager lm = LanguageManager.getInstance();
            Assert.Contains("en", lm.GetAvailableLocales());
            Assert.Equal("English", lm.GetNativeName("en"));
            using (Image flag = lm.GetLocaleSymbol("en"))
            {
                Assert.Equal(new Size(48, 32), flag.Size);
            }
        }
    }
}
