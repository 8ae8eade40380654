/*
 * Checks the lookup order of Loc.T: the registered lookup first, then the default text, then the
 * key.
 */
using BRAVANIA.Controls.Wpf.Localization;

namespace BRAVANIA.Controls.Wpf.Tests;

public class LocTests
{
    [Fact]
    public void T_uses_the_registered_lookup_then_the_default_then_the_key()
    {
        try
        {
            // Null clears the lookup. A blank key returns the default, or an empty string when
            // there is none.
            Loc.Initialize(null!);
            Assert.Equal("保存", Loc.T("Controls.Save", "保存"));
            Assert.Equal("Controls.Save", Loc.T("Controls.Save"));
            Assert.Equal("fallback", Loc.T(" ", "fallback"));
            Assert.Equal(string.Empty, Loc.T(""));

            // A lookup that returns the key itself counts as no translation, so the default wins.
            Loc.Initialize((key, _) => key == "Controls.Save" ? "Save" : key);
            Assert.Equal("Save", Loc.T("Controls.Save", "保存"));
            Assert.Equal("重置", Loc.T("Controls.Reset", "重置"));
            Assert.Equal("Controls.Reset", Loc.T("Controls.Reset"));
        }
        finally
        {
            // Loc is static, so the lookup is cleared for later tests.
            Loc.Initialize(null!);
        }
    }
}
